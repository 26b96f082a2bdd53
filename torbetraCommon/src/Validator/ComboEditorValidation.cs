/*
 * Wires a model ComboBox to its DevExpress editor. It binds the combo's EditValue to the editor
 * through a BindingSource. When the combo is mandatory, it also adds an empty-value validator, a
 * prefix validator and dictionary validators, and registers an error provider in
 * ValidationCollection. The container and the latest BindingSource are kept in static fields
 * shared by every combo, so AddValidation stores the container before the helpers read it, and
 * addBinding must run before AddErrorBinding. Nothing is added when the editor already has data
 * bindings, so a repeated call for the same editor changes nothing.
 */
using System.Collections.Generic;
using System.Linq;

using torbetra.Common.ControlModel;
using torbetra.Common.Validator;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraEditors.DXErrorProvider;
using torbetra.Common.Control;
using ComboBox = torbetra.Common.ControlModel.ComboBox;

namespace torbetra.Common.Validator
{
  public static class ComboEditorValidation
  {
    /// <summary>
    /// Overwritten on each AddValidation call and read later by AddErrorBinding.
    /// </summary>
    static ContainerControl container;
    /// <summary>
    /// Holds the BindingSource created by the latest successful addBinding; AddErrorBinding gives
    /// it to the new provider as its data source.
    /// </summary>
    static BindingSource bindingSource;

    static public void AddValidation(ComboBox se, DevExpress.XtraEditors.XtraUserControl editor, ContainerControl container)
    {
      ComboEditorValidation.container = container;

      //Добавляем Binding для передачи данных из компонента в редактор
      if (addBinding(se, (editor as torbetraBaseEdit)))
      {
        //Добавляем валидацию
        if (se.IsMandatoryToFill)
        {
          AddValidationOnMandatoryFill(se, (editor as torbetraBaseEdit));

          AddPrefixDControlValidator(se);

          // Dictionary validators, like the prefix validator, are added only for mandatory combos.
          AddDictionariesValidation(se, editor);

          //Добавляем отображение ошибки
        AddErrorBinding(se, (editor as torbetraBaseEdit));
        
        }
      }
    }

    /// <summary>
    /// Acts only for two combo names, and only when the report metadata contains the matching
    /// dictionary list. For "ОснованиеНаправления" the first list takes precedence, and the second
    /// is looked up only when the first is absent. SingleOrDefault throws if a list name appears
    /// twice in the metadata.
    /// </summary>
    static private void AddDictionariesValidation(ComboBox se, DevExpress.XtraEditors.XtraUserControl editor)
    {
        if (se.Name == "ПоСостояниюКвартал")
        {
            DictionaryList dict = (se.Root as Report).MetaData.Dictionarys.Where(d => d.Name == "КварталыСКПК").SingleOrDefault();
            if (dict != null)
            {
                // ToList copies the matches first, so removing items does not change the
                // collection being enumerated. Removing before adding leaves exactly one
                // Dictionaries validator, even if this runs again for the same combo.
                List<IValidationItem> validationItems = se.EditorValidators.Where(x => x is Dictionaries).ToList();
                foreach (IValidationItem IV in validationItems)
                {
                    se.EditorValidators.Remove(IV);
                }
                se.EditorValidators.Add(new Dictionaries(se.Root as Report,"4", "Не прикреплён ни один файл к отчёту"));
            }
        }

        if (se.Name == "ОснованиеНаправления")
        {
            DictionaryList dictCPK = (se.Root as Report).MetaData.Dictionarys.Where(d => d.Name == "ОснованияНаправленияСправочникСРО_КПК").SingleOrDefault();
            if (dictCPK != null)
            {
                List<IValidationItem> validationItems = se.EditorValidators.Where(x => x is Dictionaries).ToList();
                foreach (IValidationItem IV in validationItems)
                {
                    se.EditorValidators.Remove(IV);
                }
                se.EditorValidators.Add(new Dictionaries(se.Root as Report, "2", "Не прикреплён ни один файл к отчёту"));
            }
            else
            {
                DictionaryList dictSPF = (se.Root as Report).MetaData.Dictionarys.Where(d => d.Name == "ОснованияНаправленияСправочникСРО_СФР").SingleOrDefault();
                if (dictSPF != null)
                {
                    List<IValidationItem> validationItems = se.EditorValidators.Where(x => x is Dictionaries).ToList();
                    foreach (IValidationItem IV in validationItems)
                    {
                        se.EditorValidators.Remove(IV);
                    }
                    se.EditorValidators.Add(new Dictionaries(se.Root as Report, "2", "Не прикреплен электронный документ с перечнем неверных и(или) неактуальных значений показателей и описанием причин их отражения"));
                }
            }

        }


    }

    /// <summary>
    /// Because case is ignored and \b allows any word boundary, a name such as "dpfxDept" matches,
    /// as does "Code DPFX1". Old PFXDValidationItem entries are removed first so only one remains.
    /// </summary>
    static private void AddPrefixDControlValidator(ComboBox se)
    {
      if (System.Text.RegularExpressions.Regex.IsMatch(se.Name.ToString(), @"\bDPFX.*", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
      {
        List<IValidationItem> validationItems = se.EditorValidators.Where(x => x is PFXDValidationItem).ToList();
        foreach(IValidationItem IV in validationItems)
        {
          se.EditorValidators.Remove(IV);
        }
        // PFXDValidationItem looks for the prefix control among the children of this page.
        se.EditorValidators.Add(new PFXDValidationItem(se.ParentPage));
      }
    }

    /// <summary>
    /// Returns false, and so skips every validator, when the editor already has bindings. Setting
    /// DataSource to the type first gives the list its item schema, and the combo is then its only
    /// item. OnPropertyChanged pushes each editor change to the model immediately.
    /// </summary>
    static private bool addBinding(ComboBox cb, torbetraBaseEdit editor)
    {
      if (editor.Editor.DataBindings.Count == 0)
      {
        bindingSource = new BindingSource();
        bindingSource.DataSource = typeof(ControlModel.BaseControl); //Задаем тип
        bindingSource.Add(cb);
        editor.Editor.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", bindingSource, "EditValue", false, DataSourceUpdateMode.OnPropertyChanged));
        return true;
      }
      else return false;
    }

    static private void AddValidationOnMandatoryFill(ComboBox se, torbetraBaseEdit editor)
    {
      se.EditorValidators.Add(new EmptyValidationItem());
    }
    
    /// <summary>
    /// Creates a separate DXErrorProvider for each combo, using the shared bindingSource and
    /// container. It sets a fixed error text on the editor and stores the provider under the combo
    /// in ValidationCollection.
    /// </summary>
    static private void AddErrorBinding(ComboBox se, torbetraBaseEdit editor)
    {
      //Добавляем сервис ошибок
      DXErrorProvider errorCut = new DXErrorProvider();
      errorCut.DataSource = bindingSource;
      errorCut.ContainerControl = container;
      errorCut.SetError(editor, "kwtrjb2ktjbgk24jtgk2jbgkj34t"); 
      ValidationCollection.AddProvider(se, errorCut);
    }
  }
}
