/*
 * Validates an OGRN string and colours the bound editor: white-on-black for empty or valid input,
 * and red-on-white with a message otherwise. Execute requires digits only, a length of 13 or 15,
 * and a value outside a fixed reject list. It then compares the last digit with the remainder of
 * the number formed by the digits before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


using torbetra.Common.Control;


namespace torbetra.Common.Validator
{
    [System.Runtime.Serialization.DataContract]
    public class OGRNValidationItem : IValidationItem
    {
        private torbetraBaseEdit editor = null;
        public OGRNValidationItem(torbetraBaseEdit xeditor)
        {
            editor = xeditor;
        }

        string IValidationItem.Execute(object value)
        {
            // Null or empty counts as valid. Unlike the INN check, spaces are not stripped, so any
            // space fails the digit test.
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
                string strOgrn = (string)value;
                foreach (var c in strOgrn.ToCharArray())
                    if (!int.TryParse(c.ToString(), out int tmp))
                    {
                        if (editor != null)
                        {
                            editor.Editor.BackColor = System.Drawing.Color.Red;
                            editor.Editor.ForeColor = System.Drawing.Color.White;
                        }
                        return "ОГРН должен содержать ТОЛЬКО ЦИФРЫ!";
                    }
                // These values are rejected before the checksum. "1000000000000", for example,
                // would pass it: 100000000000 mod 11 = 10, which becomes 0 and matches the last
                // digit.
                var cOgrnNotOk = new[] { "1000000000000", "2000000000000", "3000000000000", "4000000000000", "5000000000000"
                                        , "6000000000000" , "7000000000000" , "8000000000000" , "9000000000000" ,"0555555555555" };

                IEnumerable<string> wr = cOgrnNotOk.Where(e => e == strOgrn);
                if ((strOgrn.Length != 13 && strOgrn.Length != 15) || (wr != null && wr.Count() > 0))
                {
                    if (editor != null)
                    {
                        editor.Editor.BackColor = System.Drawing.Color.Red;
                        editor.Editor.ForeColor = System.Drawing.Color.White;
                    }
                    return "ОГРН указан неверно";
                }

                // The number without its last digit has at most 14 digits, so it fits in a long.
                var shortOGRN = strOgrn.Substring(0, strOgrn.Length - 1);

                var chk = int.Parse(strOgrn.ToCharArray()[strOgrn.Length - 1].ToString());

                // The divisor is 11 for 13 digits and 13 for 15 digits. A remainder from 10 to 12
                // keeps only its last digit, so a remainder of 12 is compared as 2.
                var small = Convert.ToInt32(long.Parse(shortOGRN) % (strOgrn.Length == 15 ? 13 : 11));

                if (small >= 10) small %= 10;
                if (small == chk)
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
                    return "ОГРН указан неверно!";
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
