/*
 * Holds one validation error for display: the WinForms control, the model control, its page, the
 * entered value, the error type and the text.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors.DXErrorProvider;


namespace torbetra.Common.Validator
{
  public class CustomErrorInfo
  {
    public System.Windows.Forms.Control control { get; set; }
    public torbetra.Common.ControlModel.BaseControl bs { get; set; }
    public ErrorType type { get; set; }
    public string error { get; set; }
    public torbetra.Common.ControlModel.Page page { get; set; }
    public string sEditValue { get; set; }

    /// <summary>
    /// For a grid, the metagrid's caption is used when present. A null page, control or value
    /// prints as empty text, e.g. page "A", element "B", value null and error "E" give "Раздел:
    /// A;\nЭлемент B значение ;\nОшибка: E;".
    /// </summary>
    public override string ToString()
    {
      string NameMeta="";
      if (bs != null)
      {
        if (bs is ControlModel.BaseGrid)
        {
          if ((bs as ControlModel.BaseGrid).metagrid != null)
            NameMeta = (bs as ControlModel.BaseGrid).metagrid.Caption;
          else NameMeta = bs.Caption;
        }
        else NameMeta = bs.Caption;
      }
      return string.Format("Раздел: {0};\nЭлемент {1} значение {2};\nОшибка: {3};", 
        page == null ? "" : page.Caption,
        bs == null ? "" : NameMeta,
        sEditValue==null ? "" : sEditValue,
        error);
    }
  }
}
