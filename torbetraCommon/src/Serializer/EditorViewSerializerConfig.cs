/*
 * Настройки записи отчёта (.xtdd) из модели: версия модели, пространства имён и кодировка.
 */
using System.Runtime.Serialization;
using System.Text;

namespace torbetra.Common.Serializer
{
    /// <summary>
    /// The public DataMember fields are the data contract. If an instance is read back with
    /// DataContractSerializer, this constructor is not run, so any field absent from the data stays
    /// null instead of getting these defaults.
    /// </summary>
    [DataContract]
    public class EditorViewSerializerConfig
    {
        public EditorViewSerializerConfig()
        {
            appVersion = "1.0";
            namespace_av_prefix = "av";
            namespace_av = "urn:torbetra:anketa";
            namespace_xsi = "http://www.w3.org/2001/XMLSchema-instance";
            namespace_xserializer = "urn:torbetra:xserializer";
            namespace_schemaLocation = "urn:torbetra:anketa";
            encoding = "utf-8";
        }

        /// <summary>Версия модели, пишется в атрибут appVersion</summary>
        [DataMember] public string appVersion;
        [DataMember] public string namespace_av;
        [DataMember] public string namespace_av_prefix;
        [DataMember] public string namespace_xsi;
        [DataMember] public string namespace_xserializer;
        [DataMember] public string namespace_schemaLocation;
        [DataMember] public string encoding;

        /// <summary>
        /// Picks the encoding for writing. A null or empty encoding falls back to utf-8. An unknown
        /// name makes Encoding.GetEncoding throw ArgumentException; for example, "" gives UTF-8 and
        /// "windows-1251" gives that code page.
        /// </summary>
        public Encoding GetEncoding()
        {
            return Encoding.GetEncoding(string.IsNullOrEmpty(encoding) ? "utf-8" : encoding);
        }
    }
}
