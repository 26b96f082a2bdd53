/*
 * Wraps one validation source of a page, either a DXErrorProvider or a grid, together with its
 * model control. HasError gives a quick answer and GetError builds a CustomErrorInfo, or null.
 */
using System.Collections.Generic;
using DevExpress.XtraEditors.DXErrorProvider;

using torbetra.Common.ControlModel;
using torbetra.Common.Control;

namespace torbetra.Common.Validator
{
  public class ValidationItem
  {
    ValidationItemType _t;
    public ValidationItemType type
    {
      get { return _t; }
      set { _t = value; }
    }
    public DXErrorProvider provider { get; set; }
    public BaseControl control { get; set; }
    public Page page { get; set; }
    public IGrid grid { get; set; }

    /// <summary>
    /// A hidden MetaConrol parent means no error. The provider type reports provider.HasErrors. Any
    /// other type, grid included, reports true, and GetError then finds whether a real error
    /// exists. control must not be null.
    /// </summary>
    public bool HasError()
    {
      if ((control.Parent is MetaConrol) && (!(control.Parent as MetaConrol).Visible)) return false;
      else if (type == ValidationItemType.provider)
        return provider.HasErrors;
      else return true;
    }

    /// <summary>
    /// GetError does not check MetaConrol visibility. For the grid type, the grid's own error comes
    /// first. Then a mandatory torbetraGridAddedRow with zero rows yields "Не добавлены строки в
    /// таблице", and that CustomErrorInfo keeps the default type.
    /// </summary>
    public CustomErrorInfo GetError()
    {
      if (type == ValidationItemType.provider)
      {
        if (!provider.HasErrors) return null;
        // Only the first control with an error is reported, even if several have one.
        IList<System.Windows.Forms.Control> controlWithError = provider.GetControlsWithError();
        if (controlWithError.Count > 0)
        {
          CustomErrorInfo CustomError = new CustomErrorInfo();
          CustomError.control = controlWithError[0];
          CustomError.error = provider.GetError(CustomError.control);
          CustomError.type = provider.GetErrorType(CustomError.control);
          CustomError.bs = control;
          CustomError.page = page;
          return CustomError;
        }
      }
      else if (type == ValidationItemType.grid)
      {
        ErrorInfo error = grid.GetErrorInfo();
        if (error != null && !string.IsNullOrEmpty(error.ErrorText))
        {
          CustomErrorInfo CustomError = new CustomErrorInfo();
          CustomError.bs = control;
          CustomError.error = error.ErrorText;
          CustomError.type = error.ErrorType;
          CustomError.page = page;
          CustomError.control = grid as System.Windows.Forms.Control;
          return CustomError;
        }
        //Проверяем обязательность наличия записей
        if (grid is torbetraGridAddedRow)
        {
          if ((grid as torbetraGridAddedRow).IsMandatoryToFill)
            if ((grid as torbetraGridAddedRow).DataSource.Rows.Count == 0)
            {
              CustomErrorInfo CustomError = new CustomErrorInfo();
              CustomError.bs = control;
              CustomError.error = "Не добавлены строки в таблице";
              CustomError.page = page;
              CustomError.control = grid as System.Windows.Forms.Control;
              return CustomError;
            }
        }
      }
      return null;
    }
  }

}
