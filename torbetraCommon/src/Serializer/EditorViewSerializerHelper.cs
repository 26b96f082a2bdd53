/*
 * Помощники записи отчёта: дата в формате xs:date и логическое значение словами Да/Нет.
 */
using System;
using System.Xml;

namespace torbetra.Common.Serializer
{
    public static class EditorViewSerializerHelper
    {
        /// <summary>Дата в формате xs:date (yyyy-MM-dd)</summary>
        public static string DateToStr(this object value)
        {
            if (value == null || value == DBNull.Value) return string.Empty;
            DateTime dt = value is DateTime ? (DateTime)value : Convert.ToDateTime(value);
            return dt.ToString("yyyy-MM-dd");
        }
    }

    /// <summary>
    /// Логическое значение, записываемое в отчёт как Да/Нет
    /// </summary>
    public class YesNoClass
    {
        public const string Yes = "Да";
        public const string No = "Нет";
        public YesNoClass(string ns)
        {
        }

        public YesNoClass(string ns, bool value) : this(ns)
        {
            EditValue = value;
        }

        public bool EditValue { get; set; }

        /// <summary>Читает элемент, на котором стоит reader, вместе с его закрывающим тегом</summary>
        public void ReadXml(XmlReader reader)
        {
            string text = reader.ReadElementContentAsString().Trim();
            EditValue = string.Equals(text, Yes, StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase)
                || text == "1";
        }

        /// <summary>Пишет значение внутрь открытого элемента</summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteString(EditValue ? Yes : No);
        }
    }
}
