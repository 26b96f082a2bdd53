/*
 * Keeps the mapping between report models and standard file names and moves it between formats.
 * ReportNamesMapping owns a list of ReportName entries, which XmlSerializer writes and reads under
 * Russian element names. Convert reads a semicolon-separated CSV file and builds one entry per
 * line from normalized fields. It then writes the mapping as indented UTF-8 XML, and
 * UploadDocument deserializes such a file back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace torbetra.Common.Mediator.ReportFileNaming
{
    [Serializable]
    public class ReportName
    {
        [XmlElement(ElementName = "Модель")]
        public string ModelType { get; set; }

        [XmlElement(ElementName = "ИмяФайла")]
        public string FileName { get; set; }

        [XmlElement(ElementName = "Описание")]
        public string Description { get; set; }

        /// <summary>
        /// The date and period element fields hold the literal "#Н/Д" until they are set; Convert
        /// sets ElementReportDate to "." for every row it recognizes.
        /// </summary>
        [XmlElement(ElementName = "ЭлементДатыОтчета", IsNullable = false)]
        public string ElementReportDate { get; set; } = "#Н/Д";

        [XmlElement(ElementName = "ЭлементДень")]
        public string ElementDay { get; set; } = "#Н/Д";

        [XmlElement(ElementName = "ЭлементМесяц")]
        public string ElementMonth { get; set; } = "#Н/Д";

        [XmlElement(ElementName = "ЭлементГод")]
        public string ElementYear { get; set; } = "#Н/Д";

        [XmlElement(ElementName = "ЭлементКвартал")]
        public string ElementQuarter { get; set; } = "#Н/Д";

        [XmlElement(ElementName = "ID")]
        public string TaskID { get; set; } = "Zadacha_28";
    }

    /// <summary>
    /// Сопоставление имен
    /// </summary>
    [Serializable]
    public class ReportNamesMapping
    {
        /// <summary>
        /// The setter is private, so the constructor creates the list; deserialization then adds
        /// its items to that same list through the getter.
        /// </summary>
        [XmlElement(ElementName = "Отчет")]
        public List<ReportName> ReportList { get; private set; }

        public ReportNamesMapping()
        {
            ReportList = new List<ReportName>();
        }

        /// <summary>
        /// Creates an entry with its default values, appends it to the list and returns it so the
        /// caller can fill it in place.
        /// </summary>
        public ReportName AddReportName()
        {
            var item = new ReportName();
            ReportList.Add(item);
            return item;
        }
    }

    public static class Utils
    {
        /// <summary>
        /// Десериализация соответствий имен файлов отчетов
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static ReportNamesMapping UploadDocument(string path)
        {
            try
            {
                
                var ser = new XmlSerializer(typeof(ReportNamesMapping));
                using (var readerSource = new XmlTextReader(new StreamReader(path, Encoding.GetEncoding(1251))))
                {
                    // A null resolver keeps the reader from fetching external DTDs or entities
                    // that the document references.
                    readerSource.XmlResolver = null;
                    return (ReportNamesMapping)ser.Deserialize(readerSource);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.ReadLine();
            }

            return null;
        }

       

        /// <summary>
        /// Временный метод для конвертации между собой документов
        /// </summary>
        /// <param name="sPath"></param>
        public static void Convert(string sPath)
        {
            var result = new ReportNamesMapping();
            using (var sr = new StreamReader(string.Format("{0}УслОбозначОтч.csv", sPath), Encoding.GetEncoding(866)))
            {
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    Console.WriteLine(line);
                    var elements = line.Split(';');
                    // The entry is appended before the field count is checked, so a line with four
                    // or more fields still yields an entry holding only default values.
                    var item = result.AddReportName();
                    // Fields fill ModelType, FileName and Description in that order; "M;F" sets
                    // the first two and leaves Description null.
                    switch(elements.Count())
                    {
                        case 1:            
                            item.ModelType = Normalize(elements[0]);
                            item.ElementReportDate = ".";
                            break;
                        case 2:
                            item.ModelType = Normalize(elements[0]);
                            item.FileName = Normalize(elements[1]);
                            item.ElementReportDate = ".";
                            break;
                        case 3:
                            item.ModelType = Normalize(elements[0]);
                            item.FileName = Normalize(elements[1]);
                            item.Description = Normalize(elements[2]);
                            item.ElementReportDate = ".";
                            break;
                    }
            
                }
            }

            XmlSerializer ser = null;
            try
            {
                ser = new XmlSerializer(typeof(ReportNamesMapping));
            }
            catch (Exception)
            {
                // If the serializer cannot be built, the method returns without writing any XML.
                return;
            }



            var fileName = Path.Combine(sPath, "AnketaReportNaming.xml");
            using (var writer = new XmlTextWriter(fileName, Encoding.GetEncoding("UTF-8")))
            {
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 8;
                // An empty prefix and namespace keep the default xsi and xsd declarations off the
                // root element.
                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                ser.Serialize(writer, result, ns);

            }

        }


        /// <summary>
        /// The order of steps matters. " A__MM_B " loses its spaces to give "A__MM_B", the doubled
        /// underscore then gives "A_MM_B", and "_MM_" then collapses to give "A_B".
        /// </summary>
        private static string Normalize(string s)
        {
            s = s.Replace(" ", "");
            s = s.Replace("__", "_");
            s = s.Replace("_MM_", "_");
            s = s.Trim();
            return s;
        }


    }
}
