/*
 * Checks a supplier INN string and colours the bound editor: white-on-black when the value is
 * empty, the phrase "не присвоен" or passes the checksum, and red-on-white with a message
 * otherwise. Execute strips spaces, then tests the length and that every character is a digit. It
 * rejects a fixed bad value, then computes the 10-digit or 12-digit control digits from
 * per-position weights. A null result means the value is accepted; any string returned is the
 * error text to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using torbetra.Common.Control;

namespace torbetra.Common.Validator
{
    /// <summary>
    /// Вспомогательный класс, предоставляющий возможность простой проверки переданной строки на пригодность в качестве ИНН поставщика
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class INNValidationItem : IValidationItem
    {
        /// <summary>
        /// Optional editor whose inner Editor control is recoloured on each Execute; when it is
        /// null, only the message is returned.
        /// </summary>
        private torbetraBaseEdit editor = null;
        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="xeditor">редактор, по которому производится проверка</param>
        public INNValidationItem(torbetraBaseEdit xeditor)
        {
            editor = xeditor;
        }
        string IValidationItem.Execute(object value)
        {
            string strInn;

            int parsedInt;
            decimal parsedDec;
            // The value must be a string or null; any other type makes this cast throw
            // InvalidCastException.
            string localValue = (string)value;
            // Spaces are removed first, so digits entered in groups are accepted, and "не
            // присвоен" written apart becomes "неприсвоен", which matches the check below in any
            // letter case.
            if (localValue != null) localValue = localValue.Replace(" ", "");
            if (string.IsNullOrEmpty(localValue))
            {
                if (editor != null)
                {
                    editor.Editor.BackColor = System.Drawing.Color.White;
                    editor.Editor.ForeColor = System.Drawing.Color.Black;
                }
                return null;
            }
            else if (localValue.ToUpper() == "НЕПРИСВОЕН")
            {
                if (editor != null)
                {
                    editor.Editor.BackColor = System.Drawing.Color.White;
                    editor.Editor.ForeColor = System.Drawing.Color.Black;
                }
                return null;
            }            
            else if (localValue.Length != 10 && localValue.Length != 12)
            {
                // Length is tested before content, so a 10- or 12-character string with letters
                // goes on to the digit test, while any other length fails here with the same
                // message.
                if (editor != null)
                {
                    editor.Editor.BackColor = System.Drawing.Color.Red;
                    editor.Editor.ForeColor = System.Drawing.Color.White;
                }
                return "ИНН должен содержать либо 10 либо 12 цифр или фразу \"не присвоен\" в любом регистре слитно или раздельно";
            }
            else if (!decimal.TryParse(localValue, out parsedDec) || !localValue.All(char.IsDigit))
            {
                // decimal.TryParse together with char.IsDigit rejects signs, separators and
                // letters, so only pure digit strings reach the checksum.
                if (editor != null)
                {
                    editor.Editor.BackColor = System.Drawing.Color.Red;
                    editor.Editor.ForeColor = System.Drawing.Color.White;
                }
                return "ИНН должен содержать либо 10 либо 12 цифр или фразу \"не присвоен\" в любом регистре слитно или раздельно";

            }
            else
            {
                strInn = localValue;

                // Digits go into a fixed 12-slot array; a 10-digit INN leaves slots 10 and 11 at
                // zero, and the 10-digit branch never reads them.
                int[] arrInn = new int[12];
                var cInnNotOk = new[] { "5000000000" };
                IEnumerable<string> wr;
                int r;
                int s;

                for (int i = 0; i < strInn.Length; i++)
                {

                    if (int.TryParse(strInn[i].ToString(), out parsedInt))
                    {
                        arrInn[i] = parsedInt;

                    }
                }

                // A listed value fails even if its checksum would hold.
                wr = cInnNotOk.Where(e => e == strInn);
                if (wr != null && wr.Count() > 0)
                {
                    if (editor != null)
                    {
                        editor.Editor.BackColor = System.Drawing.Color.Red;
                        editor.Editor.ForeColor = System.Drawing.Color.White;
                    }
                    return "ИНН указан неверно";
                }


                r = 0;
                s = 0;
                if (strInn.Length == 10)
                {
                    // Weights for the 10-digit form. The last weight is 0, so the check digit adds
                    // nothing to the sum. The sum is taken mod 11, and a remainder of 10 becomes
                    // 0. Example: for 1234567894 the sum is 2+8+30+12+25+54+28+48+72+0 = 279, and
                    // 279 mod 11 = 4, which equals the last digit, so the value passes; 1234567890
                    // fails.
                    int[] arrMult = new[] { 2, 4, 10, 3, 5, 9, 4, 6, 8, 0 };
                    for (int i = 0; i < strInn.Length; i++)
                    {
                        r += arrInn[i] * arrMult[i];
                    }
                    var rr = r % 11;
                    if (rr > 9) rr %= 10;

                    if (arrInn[9] == rr)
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
                        return "ИНН указан неверно";
                    }
                }
                else if (strInn.Length == 12)
                {
                    // In the 12-digit form, the first control digit (slot 10) is computed from the
                    // first 11 digits with these weights, using the same mod 11 and 10-to-0 rule.
                    int[] arrMult = new[] { 7, 2, 4, 10, 3, 5, 9, 4, 6, 8, 0 };
                    s = 1;
                    for (int i = 0; i < 11; i++)
                    {
                        r += arrInn[i] * arrMult[i];
                        s++;
                    }
                    var rr = r % 11;
                    if (rr > 9) rr %= 10;

                    // The second control digit (slot 11) uses the weights shifted by one over all
                    // 12 digits, so the first control digit takes part in it; both control digits
                    // must match for the value to pass.
                    arrMult = new[] { 3, 7, 2, 4, 10, 3, 5, 9, 4, 6, 8, 0 };
                    s = 0;
                    r = 0;
                    for (int i = 0; i < 12; i++)
                    {
                        r += arrInn[i] * arrMult[i];
                        s++;
                    }
                    int checksum = r % 11;
                    if (checksum > 9) checksum %= 10;

                    if ((rr == arrInn[10]) &&
                        (checksum == arrInn[11]))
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
                        return "ИНН указан неверно";
                    }
                }
                else
                {
                    if (editor != null)
                    {
                        editor.Editor.BackColor = System.Drawing.Color.White;
                        editor.Editor.ForeColor = System.Drawing.Color.Black;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy keeps the same editor reference and recolours
        /// the same control.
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
