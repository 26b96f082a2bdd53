/*
 * Attaches value checks to a SimpleEdit by replacing entries in its EditorValidators list
 * according to the field's mandatory flag, data type, name and serializing tag. The three-argument
 * AddValidation first binds the editor to the field and stops if a binding already exists;
 * otherwise it adds the validators and registers error providers for them. The one-argument
 * overload adds the same validators without an editor or error providers. The container, binding
 * source and editor are kept in static fields, so each call overwrites what the previous call left
 * there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using System.Windows.Forms;
using System.Linq;
using torbetra.Common.Control;
using torbetra.Common.ControlModel;

namespace torbetra.Common.Validator
{
    public static class SimpleEditorValidation
    {
        /// <summary>
        /// Set by each editor-based AddValidation call and handed to every error provider created
        /// afterwards.
        /// </summary>
        private static ContainerControl container;
        /// <summary>
        /// Holds the source created by the most recent successful addBinding; AddErrorBinding reads
        /// it, so binding must come first.
        /// </summary>
        private static BindingSource bindingSource;
        /// <summary>
        /// Passed to the INN, OGRN and OKATO validators; the overload without an editor sets it to
        /// null, so those validators receive null there.
        /// </summary>
        public static torbetraBaseEdit xeditor;

        public static void AddValidation(SimpleEdit se, XtraUserControl editor, ContainerControl container)
        {
            xeditor = editor as torbetraBaseEdit;
            SimpleEditorValidation.container = container;
            // When the editor already has any data binding, this returns false and no validators
            // or error providers are added at all.
            if (addBinding(se, editor as torbetraBaseEdit))
            {
                //валидация в связке со значением
                if (se.IsMandatoryToFill)
                {
                    AddValidationOnMandatoryFill(se, editor as torbetraBaseEdit);
                }
                if (se.DataType == SimpleDataType.DateTime)
                {
                    AddMaskValidation(se, editor as torbetraBaseEdit); //маска для даты
                }
                // Integer fields get a regex check only when a mask pattern is set, whereas
                // DateTime fields always get one.
                if (se.DataType == SimpleDataType.Integer && !string.IsNullOrEmpty(se.Mask.Mask))
                {
                    AddMaskValidation(se, editor as torbetraBaseEdit); //маска для целочисленных полей
                }
                if (se.DataType == SimpleDataType.String)
                {
                    AddINNOGRNOKATOValidation(se);
                }
                //валидация префиксом
                AddPrefixControlValidator(se);
                // Called even when the branches above already registered providers, so one field
                // can end up with several providers.
                AddErrorBinding(se, editor as torbetraBaseEdit);
            }
        }

        public static void AddValidation(SimpleEdit se)
        {
            xeditor = null;
            if (se.IsMandatoryToFill)
            {
                AddValidationOnMandatoryFill(se);
            }
            if (se.DataType == SimpleDataType.DateTime)
            {
                AddMaskValidation(se); //маска для даты
            }
            if (se.DataType == SimpleDataType.Integer && !string.IsNullOrEmpty(se.Mask.Mask))
            {
                AddMaskValidation(se); //маска для целочисленных полей
            }
            if (se.DataType == SimpleDataType.String)
            {
                AddINNOGRNOKATOValidation(se);
            }
            AddPrefixControlValidator(se);
        }

        /// <summary>
        /// The binding pushes the editor's EditValue into the field's EditValue on every property
        /// change, with formatting disabled.
        /// </summary>
        private static bool addBinding(SimpleEdit se, torbetraBaseEdit editor)
        {
            //привязка контролов к данным, так как df в розовый окрашивают
            //только компоненты ControlAttributeCtrl
            if (editor.Editor.DataBindings.Count == 0)
            {
                bindingSource = new BindingSource();
                // Typing the source to BaseControl before adding se makes the list accept se as a
                // BaseControl item.
                bindingSource.DataSource = typeof(BaseControl);
                bindingSource.Add(se);
                editor.Editor.DataBindings.Add(new Binding("EditValue", bindingSource, "EditValue", false, DataSourceUpdateMode.OnPropertyChanged));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Besides the regex check, the mask description becomes both the empty-field prompt and
        /// the tooltip of the underlying TextEdit.
        /// </summary>
        private static void AddMaskValidation(SimpleEdit se, torbetraBaseEdit editor)
        {
            AddMaskValidation(se);
            (editor.Editor as TextEdit).Properties.NullValuePrompt = se.Mask.Description;
            (editor.Editor as TextEdit).ToolTip = se.Mask.Description;
            AddErrorBinding(se, editor);
        }

        private static void AddMaskValidation(SimpleEdit se)
        {
            // Existing regex validators are removed first, so repeated calls leave exactly one;
            // the other Add methods follow the same pattern for their own validator types.
            var remove = se.EditorValidators.Where(x => x is RegexValidationItem).ToList();
            foreach (var item in remove)
            {
                se.EditorValidators.Remove(item);
            }
            se.EditorValidators.Add(new RegexValidationItem(se.Mask));
        }

        private static void AddValidationOnMandatoryFill(SimpleEdit se, torbetraBaseEdit editor)
        {
            AddValidationOnMandatoryFill(se);
            AddErrorBinding(se, editor);
        }

        private static void AddValidationOnMandatoryFill(SimpleEdit se)
        {
            var remove = se.EditorValidators.Where(x => x is EmptyValidationItem).ToList();
            foreach (var item in remove)
            {
                se.EditorValidators.Remove(item);
            }
            se.EditorValidators.Add(new EmptyValidationItem());
        }

        private static void AddPrefixControlValidator(SimpleEdit se)
        {
            // The match needs a word boundary before PFX, in any letter case: "PFX1" and "a_b.pfx"
            // match, but "MyPFX" does not.
            if (Regex.IsMatch(se.Name.ToString(), @"\bPFX.*", RegexOptions.IgnoreCase))
            {
                var remove = se.EditorValidators.Where(x => x is PFXValidationItem).ToList();
                foreach (var item in remove)
                {
                    se.EditorValidators.Remove(item);
                }
                // The validator is built from the field's ParentPage.
                se.EditorValidators.Add(new PFXValidationItem(se.ParentPage));
            }

        }

        /// <summary>
        /// The three tag checks are independent, so a tag matching more than one pattern gets each
        /// matching validator.
        /// </summary>
        private static void AddINNOGRNOKATOValidation(SimpleEdit se)
        {
            if (Regex.IsMatch(se.SerializingTag.ToString(), "\\bИНН.*", RegexOptions.IgnoreCase))
            {
                AddINNValidation(se);
            }
            if (Regex.IsMatch(se.SerializingTag.ToString(), "\\bОГРН.*", RegexOptions.IgnoreCase))
            {
                AddOGRNValidation(se);
            }
            if (Regex.IsMatch(se.SerializingTag.ToString(), "\\bОКАТО.*", RegexOptions.IgnoreCase))
            {
                AddOKATOValidation(se);
            }
        }
        private static void AddINNValidation(SimpleEdit se)
        {
            var remove = se.EditorValidators.Where(x => x is INNValidationItem).ToList();
            foreach (var item in remove)
            {
                se.EditorValidators.Remove(item);
            }
            se.EditorValidators.Add(new INNValidationItem(xeditor));
        }

        private static void AddOGRNValidation(SimpleEdit se)
        {
            var remove = se.EditorValidators.Where(x => x is OGRNValidationItem).ToList();
            foreach (var item in remove)
            {
                se.EditorValidators.Remove(item);
            }
            se.EditorValidators.Add(new OGRNValidationItem(xeditor));
        }
        private static void AddOKATOValidation(SimpleEdit se)
        {
            var remove = se.EditorValidators.Where(x => x is OKATOValidationItem).ToList();
            foreach (var item in remove)
            {
                se.EditorValidators.Remove(item);
            }
            se.EditorValidators.Add(new OKATOValidationItem(xeditor));
        }

        private static void AddErrorBinding(SimpleEdit se, torbetraBaseEdit editor)
        {
            // A new provider is created on every call and wired to the shared binding source and
            // container from the static fields.
            var provider = new DXErrorProvider();
            provider.DataSource = bindingSource;
            provider.ContainerControl = container;
            ValidationCollection.AddProvider(se, provider);
        }
    }
}
