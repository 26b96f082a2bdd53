/*
 * Binds a SimpleRichEdit model to its rich-text editor and, when the model is mandatory, adds an
 * empty-value validator and an error provider. As with the other editor helpers, the container and
 * BindingSource are static fields overwritten on each call.
 */
using torbetra.Common.ControlModel;
using torbetra.Common.Validator;
using System.Windows.Forms;
using DevExpress.XtraEditors.DXErrorProvider;
using torbetra.Common.Control;

namespace torbetra.Common.Validator
{
  public static class RichEditorValidation
  {
    static ContainerControl container;
    static BindingSource bindingSource;

    static public void AddValidation(SimpleRichEdit se, DevExpress.XtraEditors.XtraUserControl editor, ContainerControl container)
    {
      RichEditorValidation.container = container;

      //Добавляем Binding для передачи данных из компонента в редактор
      if (addBinding(se, (editor as torbetraRichEdit)))
      {
        //Добавляем валидацию
        if (se.IsMandatoryToFill) AddValidationOnMandatoryFill(se, (editor as torbetraRichEdit));
      }
    }

    /// <summary>
    /// Unlike the combo and memo helpers, this binds the editor's Text property and uses
    /// SimpleRichEdit as the item type. It returns false, skipping validation, when the editor is
    /// already bound.
    /// </summary>
    static private bool addBinding(SimpleRichEdit se, torbetraRichEdit editor)
    {
      if (editor.Editor.DataBindings.Count == 0)
      {
        bindingSource = new BindingSource();
        bindingSource.DataSource = typeof(SimpleRichEdit); //Задаем тип
        bindingSource.Add(se);
        editor.Editor.DataBindings.Add(new System.Windows.Forms.Binding("Text", bindingSource, "EditValue", false, DataSourceUpdateMode.OnPropertyChanged));
        return true;
      }
      else return false;
    }

    static private void AddValidationOnMandatoryFill(SimpleRichEdit se, torbetraRichEdit editor)
    {
      se.EditorValidators.Add(new EmptyValidationItem());
      AddErrorBinding(se, editor);
    }
    
    /// <summary>
    /// The provider reads the BindingSource just created by addBinding and is stored under the
    /// model in ValidationCollection.
    /// </summary>
    static private void AddErrorBinding(SimpleRichEdit se, torbetraRichEdit editor)
    {
      //Добавляем сервис ошибок
      DXErrorProvider errorCut = new DXErrorProvider();
      errorCut.DataSource = bindingSource;
      errorCut.ContainerControl = container;
      ValidationCollection.AddProvider(se, errorCut);
    }
  }
}
