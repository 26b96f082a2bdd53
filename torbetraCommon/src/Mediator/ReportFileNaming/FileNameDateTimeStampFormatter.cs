/*
 * Custom formatter that turns a report date into a file name. GetFormat hands out this object for
 * ICustomFormatter requests. Format reads the argument as a date and writes it into the first date
 * mask found in the format string; that mask and everything after it are replaced. Any other value
 * goes to a fallback that formats a formattable value with the format string, re-renders numeric
 * strings and returns other text unchanged.
 */
using System;
using System.Globalization;

namespace torbetra.Common.Mediator.ReportFileNaming
{
    /// <summary>
    /// Обработка формата имени файла даты отчета, наличия вложенных в дату форматов
    /// </summary>
    internal class FileNameDateTimeStampFormatter : IFormatProvider, ICustomFormatter
    {
        public Object GetFormat(Type formatType)
        {
            // Returning null for any other format type leaves formatting to the default behaviour.
            if (formatType == typeof(ICustomFormatter))
                return this;
            return null;
        }

        public String Format(string fmt, Object arg,
                             IFormatProvider formatProvider)
        {
            if (arg == null)
            {
                return "";
            }
            DateTime dt;
            var argValue = arg.ToString();
            // The argument is parsed from its string form under the current culture, so whether a
            // string counts as a date depends on that culture.
            if (DateTime.TryParse(argValue, out dt))
            {
                return FileNameMaskHandler(fmt, dt);
            }

            return HandleOtherFormats(fmt, arg is IFormattable ? arg : argValue);
        }

        /// <summary>
        /// Обработка короткого формата с полной датой, дд_ММ_ГГГГ
        /// </summary>
        /// <param name="fmt"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        private string FileNameMaskHandler(string fmt, DateTime arg)
        {
            string result = "";
            // Adding one turns a miss (-1) into 0, and a hit into the length of the prefix
            // including the underscore. For "ABC_DD.MM.YYYY" the result keeps "ABC_" and appends
            // the date as dd.MM.yyyy. Matching ignores case, and the masks are tried in this
            // order, so the first one found wins.
            int idx = fmt.IndexOf("_DD.MM.YYYY", StringComparison.InvariantCultureIgnoreCase);
            idx++;
            if (idx > 0)
            {
                result = fmt.Substring(0, idx) + string.Format("{0:dd.MM.yyyy}",arg);
                return result;
            }

            idx = fmt.IndexOf("_MM.YYYY", StringComparison.InvariantCultureIgnoreCase);
            idx++;
            if (idx > 0)
            {
                result = fmt.Substring(0, idx) + string.Format("{0:MM.yyyy}", arg);
                return result;
            }
            idx = fmt.IndexOf("_YYYY", StringComparison.InvariantCultureIgnoreCase);
            idx++;
            if (idx > 0)
            {
                result = fmt.Substring(0, idx) + string.Format("{0:yyyy}", arg);
                return result;
            }

            // When no mask is found, the format string is ignored and the date is returned in the
            // current culture's short form.
            return arg.ToShortDateString();
        }

        /// <summary>
        ///     Метод для обработки остальных форматов.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        private string HandleOtherFormats(string format, object arg)
        {
            if (arg is IFormattable)
                return ((IFormattable) arg).ToString(format, CultureInfo.CurrentCulture);
            if (arg is string)
            {
                // TryParse always overwrites this initial value, and a numeric string is
                // re-rendered, so "007" becomes "7".
                double number = 0xF;
                if (Double.TryParse(((string)arg), out number))
                {
                    return number.ToString();
                    
                }

                else
                {
                    return ((string)arg);
                }
            }
            if (arg != null)
                return "Формат имени файла произвольный";
            return string.Empty;
        }
    }
}
