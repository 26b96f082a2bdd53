/*
 * Binds a model MemoEdit's EditValue to the editor's EditValue. It adds an empty-value validator
 * when the memo is mandatory and a regex mask validator when a mask is set. Each of those
 * validators registers its own error provider, so a memo that is both mandatory and masked gets
 * two providers. The container and BindingSource live in static fields shared across memos and are
 * set before the helpers use them.
 */
using torbetra.Common.ControlModel;
using torbetra.Common.Validator;
using System.Windows.Forms;
using DevExpress.XtraEditors.DXErrorProvider;
using torbetra.Common.Control;

namespace torbetra.Common.Validator
{
  public static class MemoEditorValidation
  {
    static ContainerControl container;
    static BindingSource bindingSource;

    static public void AddValidation(MemoEdit se, DevExpress.XtraEditors.XtraUserControl editor, ContainerControl container)
    {
      MemoEditorValidation.container = container;

      //Добавляем Binding для передачи данных из компонента в редактор
      if (addBinding(se, (editor as torbetraBaseEdit)))
      {

        //Добавляем валидацию
        if (se.IsMandatoryToFill) AddValidationOnMandatoryFill(se, (editor as torbetraBaseEdit));
        // se.Mask must be non-null here, because only its Mask string is tested for emptiness.
        if (!string.IsNullOrEmpty(se.Mask.Mask)) AddMaskValidation(se, (editor as torbetraBaseEdit));
      }
    }

    /// <summary>
    /// Same pattern as the combo binding: it returns false and skips validation when the editor is
    /// already bound.
    /// </summary>
    static private bool addBinding(MemoEdit se, torbetraBaseEdit editor)
    {
      if (editor.Editor.DataBindings.Count == 0)
      {
        bindingSource = new BindingSource();
        bindingSource.DataSource = typeof(ControlModel.BaseControl); //Задаем тип
        bindingSource.Add(se);
        editor.Editor.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", bindingSource, "EditValue", false, DataSourceUpdateMode.OnPropertyChanged));
        return true;
      }
      else return false;
    }

    static private void AddMaskValidation(MemoEdit se, torbetraBaseEdit editor)
    {
      se.EditorValidators.Add(new RegexValidationItem(se.Mask));
      (editor.Editor as DevExpress.XtraEditors.MemoEdit).Properties.NullValuePrompt = se.Mask.Description;
      AddErrorBinding(se, editor);
    }

    static private void AddValidationOnMandatoryFill(MemoEdit se, torbetraBaseEdit editor)
    {
      se.EditorValidators.Add(new EmptyValidationItem());
      AddErrorBinding(se, editor);
    }
    
    static private void AddErrorBinding(MemoEdit se, torbetraBaseEdit editor)
    {
      //Добавляем сервис ошибок
      DXErrorProvider errorCut = new DXErrorProvider();
      errorCut.DataSource = bindingSource;
      errorCut.ContainerControl = container;
      ValidationCollection.AddProvider(se, errorCut);
    }
  }
}
