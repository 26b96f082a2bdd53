/*
 * Describes an input mask as a regex pattern with an error message and a description, shown as an
 * expandable object in a property grid. Choosing a MaskType copies the pattern, description and
 * message from the entry of that name in AppGlobal.Instance.MaskConfig.ListMaskInfo. Editing the
 * pattern, message or description by hand sets the type back to the user-defined one. MaskChanged
 * tells listeners that the pattern or type has changed.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;
using torbetra.Common.ControlModel.TypeConverters;

namespace torbetra.Common.Validator
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("Маска")]
    public class MaskItem
    {
        private string _maskType;
        private string _mask;
        private string _errorMsg;
        private string _description;

        public MaskItem()
        {
            // Setting the type reads the global mask config, so AppGlobal.Instance must be set up
            // before a MaskItem is created.
            MaskType = "Пользовательский";
        }

        public string ToXSDPattern()
        {
            if (string.IsNullOrEmpty(Mask)) return Mask;
            // The balancing-group regex matches only when one outer pair of brackets encloses the
            // whole mask. For example, "((a)|b)" becomes "(a)|b", while "(a)(b)" stays as it is
            // instead of turning into "a)(b".
            string res = Mask; Regex regex = new Regex("^\\((?>[^()]|(?<o>\\()|(?<-o>\\)))*(?(o)(?!))\\)$");
            if (regex.IsMatch(res))
            {
                res = res.Substring(1);
                res = res.Remove(res.Length - 1);
            }

            return res;
        }

        [DisplayName("Тип маски")]
        [TypeConverter(typeof(MaskConverter))]
        public string MaskType
        {
            get { return _maskType; }
            set
            {
                _maskType = value;
                // There is no equality check here. When no entry has this name, the previous
                // pattern, description and message are kept; when several entries share the name,
                // the last one wins.
                foreach (MaskConfig.MaskInfo mi in AppGlobal.Instance.MaskConfig.ListMaskInfo)
                {
                    if (mi.Name == value)
                    {
                        _mask = mi.Mask;
                        _description = mi.Description;
                        _errorMsg = mi.ErrorMessage;
                    }
                }

                RaiseMaskChanged();
            }
        }
        private void resetToUserMaskType()
        {
            MaskType = "Пользовательский";
        }
        [DisplayName("Маска")]
        public string Mask
        {
            get { return _mask; }
            set
            {
                // Returning on an equal value keeps a re-assignment from resetting the type to
                // user-defined.
                if (_mask == value) return;
                _mask = value;
                resetToUserMaskType();
                RaiseMaskChanged();
            }
        }

        public event EventHandler MaskChanged;
        protected void RaiseMaskChanged()
        {
            if (MaskChanged != null)
                MaskChanged(this, null);
        }

        [DisplayName("Сообщение при ошибке")]
        public string ErrorMsg
        {
            get { return _errorMsg; }
            set
            {
                if (_errorMsg == value) return;
                _errorMsg = value;
                resetToUserMaskType();
            }
        }

        [DisplayName("Строка описания")]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description == value) return;
                _description = value;
                resetToUserMaskType();
            }
        }


        /// <summary>
        /// Gives the text shown for the collapsed object in the property grid.
        /// </summary>
        public override string ToString()
        {
            return Mask;
        }
    }
}
