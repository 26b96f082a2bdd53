using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace torbetra.Common.Validator
{
    /// <summary>
    /// Представляет правило валидации, проверяющее значение на соответствие регулярному выражению
    /// </summary>
    [DataContract]
    public class RegexValidationItem : IValidationItem
    {
        [DataMember]
        private MaskItem mask;
        [DataMember]
        private Regex regex;

        /// <summary>
        /// Признак активности правила
        /// </summary>
        public bool Editable
        {
            get { return true; }
        }

        /// <summary>
        /// Конструктор объекта
        /// </summary>
        /// <param name="mask">Регулярное выражение для проверки</param>
        public RegexValidationItem(MaskItem mask)
        {
            regex = new Regex(mask.Mask == null ? "\\.*" : mask.Mask, RegexOptions.IgnoreCase);
            this.mask = mask;
        }

        /// <summary>
        /// Выполняет проверку на соответствие регулярному выражению
        /// </summary>
        /// <param name="value">Значение для проверки</param>
        /// <returns>Возвращает null, если проверка прошла успешно, иначе текст ошибки валидации</returns>
        public string Execute(object value)
        {
            if (value != null && value.ToString() != "" && !this.regex.IsMatch(value.ToString()))
                return mask.ErrorMsg;
            return null;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
