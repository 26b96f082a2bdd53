/*
 * Validates an OKATO code and colours the bound editor: white-on-black when the value is empty or
 * acceptable, and red-on-white with a message otherwise. Execute only checks that every character
 * is a digit and that the value is not made up of zeros alone. Neither length nor a checksum is
 * tested.
 */
using System.Windows.Forms;
using System.Text.RegularExpressions;

using torbetra.Common.Control;



namespace torbetra.Common.Validator
{
    [System.Runtime.Serialization.DataContract]
    public class OKATOValidationItem : IValidationItem
    {
        private torbetraBaseEdit editor = null;
        public OKATOValidationItem(torbetraBaseEdit xeditor)
        {
            editor = xeditor;
        }

        string IValidationItem.Execute(object value)
        {
            // A non-string value makes the cast throw; a null or empty value passes.
            if (value == null || ((string)value).Length == 0)
            {
                if (editor != null)
                {
                    editor.Editor.BackColor = System.Drawing.Color.White;
                    editor.Editor.ForeColor = System.Drawing.Color.Black;
                }
                return null;
            }
            else
            {
                var strOkato = (string)value;
                // Each character must parse as a single digit, so spaces or separators fail here
                // with the digits-only message.
                foreach (var c in strOkato.ToCharArray())
                    if (!int.TryParse(c.ToString(), out int tmp))
                    {
                        if (editor != null)
                        {
                            editor.Editor.BackColor = System.Drawing.Color.Red;
                            editor.Editor.ForeColor = System.Drawing.Color.White;
                        }
                        return "ОКАТО должен содержать ТОЛЬКО ЦИФРЫ!";
                    }

                bool b = true;

                // The pattern covers 1 to 12 zeros, so "00000000" is rejected, while a run of 13
                // or more zeros does not match and passes.
                var okatoReg = new Regex("^0{1,12}$");
                if (okatoReg.IsMatch((string)value))
                {
                    b = false;
                }

                if (b)
                {
                    if (editor != null)
                    {
                        editor.Editor.BackColor = System.Drawing.Color.White;
                        editor.Editor.ForeColor = System.Drawing.Color.Black;
                    }
                    return null;
                }
                else
                {
                    if (editor != null)
                    {
                        editor.Editor.BackColor = System.Drawing.Color.Red;
                        editor.Editor.ForeColor = System.Drawing.Color.White;
                    }
                    return "ОКАТО указан неверно!";
                }
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy recolours the same editor.
        /// </summary>
        object IValidationItem.Clone()
        {
            return MemberwiseClone();
        }
        /// <summary>
        /// Проверка редактируемости при работе с плитками.
        /// </summary>
        bool IValidationItem.Editable
        {
            get
            {
                return true;
            }
        }
    }
}
