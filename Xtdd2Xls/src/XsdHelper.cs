/*
 * Схема файла отчета: файл .xsd модели, названный в xsi:schemaLocation отчета; ищется рядом
 * с файлом отчета, затем в папке Models программы.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Schema;

namespace Xtdd2Xls
{
    public static class XsdHelper
    {
        public static XmlSchema GetSchema(XtddFile xtdd)
        {
            // XsdModel is the last token of xsi:schemaLocation, so a report without that attribute
            // stops here.
            if (string.IsNullOrEmpty(xtdd.XsdModel))
                throw new InvalidOperationException("В файле отчета не указана схема модели (xsi:schemaLocation)");
            // The report's own folder is tried before the program's Models folder, and
            // FirstOrDefault(File.Exists) takes the first candidate that exists.
            string[] places =
            {
                Path.Combine(Path.GetDirectoryName(xtdd.FileName), xtdd.XsdModel),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", xtdd.XsdModel),
            };
            string path = places.FirstOrDefault(File.Exists);
            if (path == null)
                throw new FileNotFoundException("Не найдена схема модели " + xtdd.XsdModel, xtdd.XsdModel);
            XmlSchemaSet set = new XmlSchemaSet();
            XmlSchema schema = set.Add(null, path);
            // Compile fills post-compilation properties such as ElementSchemaType, which
            // XmlElementHelper.GetElementSequence reads.
            set.Compile();
            return schema;
        }
    }
}
