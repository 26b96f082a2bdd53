/*
 * Описание элементов схемы: подпись (документация), последовательность дочерних элементов,
 * путь XPath элемента в файле отчета и имя элемента отчета, составленное из пути.
 */
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Xtdd2Xls
{
    public static class XmlElementHelper
    {
        /// <summary>Префикс пространства имен отчета в путях XPath (см. XtddFile)</summary>
        public const string Prefix = "av";

        public static string GetElementDocumentation(XmlSchemaElement element)
        {
            if (element.Annotation == null)
                return "";
            return string.Join("", element.Annotation.Items.OfType<XmlSchemaDocumentation>()
                .Where(d => d.Markup != null)
                .SelectMany(d => d.Markup)
                .Select(n => n.InnerText)).Trim();
        }

        public static XmlSchemaSequence GetElementSequence(XmlSchemaElement element)
        {
            XmlSchemaComplexType type = element.ElementSchemaType as XmlSchemaComplexType;
            return type == null ? null : type.ContentTypeParticle as XmlSchemaSequence;
        }

        /// <summary>Имя элемента отчета: путь без префиксов, шаги через "_"</summary>
        public static string GetFullName(string xpath)
        {
            return xpath.Replace(Prefix + ":", "").Replace('/', '_');
        }

        /// <summary>Путь дочернего элемента name; без пути родителя - относительный путь</summary>
        public static string GetXPath(string xpath, string name)
        {
            if (string.IsNullOrEmpty(xpath))
                return Prefix + ":" + name;
            return xpath + "/" + Prefix + ":" + name;
        }

        public static string GetXPath(string xpath, XmlSchemaElement element)
        {
            return GetXPath(xpath, element.Name);
        }
    }
}
