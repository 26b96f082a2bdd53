/*
 * Converts objects to and from XML using XmlSerializer, with no state shared between calls: each
 * method creates its own serializer and stream. Loading methods open a file or wrap a byte array,
 * deserialize it into T, and in the LoadFromFile variants rethrow parse and serialization failures
 * as plain Exception with a prefixed message. The two Serialize overloads build a serializer for
 * the object's runtime type, write through an XmlTextWriter into a MemoryStream and return the
 * bytes. The longer overload writes code page 1251 and can also store the bytes in a file, while
 * the short one writes UTF-8 for transfer.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;
using System.Windows.Forms;
using System.Text;
using System.Linq;


namespace CryptoStream
{
    /// <summary>
    /// Сериализация объектов в XML и загрузка их из XML
    /// </summary>
    public class XmlFactory
    {
        /// <summary>
        /// Загружает объекты из XML-файла.
        /// </summary>
        public static T LoadFromFile<T>(string filename, string nspace = "") where T : class
        {
            T result = null;
            try
            {

                // FileMode.Open requires the file to exist; a missing file raises
                // FileNotFoundException, which neither catch block handles, so it reaches the
                // caller unchanged.
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer xmlser = new XmlSerializer(typeof(T));
                    result = (T)xmlser.Deserialize(fs);
                }

            }
            catch (XmlException e)
            {
                throw new Exception("XML Parse Error: " + e.Message);
            }
            catch (InvalidOperationException e)
            {
                // For InvalidOperationException the message is taken from the inner exception,
                // which is where XmlSerializer reports the element or type that failed.
                throw new Exception("XML Serialization Error: " + e.InnerException.Message);
            }

            return result;

        }

        public static T DeserializeObject<T>(string fileName)
        {
            // A null, empty or whitespace name yields default(T), null for reference types,
            // without touching the disk.
            if (string.IsNullOrWhiteSpace(fileName)) { return default(T); }
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Загружает объекты из XML, переданного массивом байтов.
        /// </summary>
        public T LoadFromFile<T>(byte[] file) where T : class
        {
            T result = null;
            try
            {
                // The byte array is read as-is, so its encoding is detected from the XML
                // declaration or byte order mark like a file would be.
                var xmlmemstr = new MemoryStream(file);
                var xmlser = new XmlSerializer(typeof(T));
                result = (T)xmlser.Deserialize(xmlmemstr);
                xmlmemstr.Close();
            }
            catch (XmlException e)
            {
                throw new Exception("XML Parse Error: " + e.Message);
            }
            catch (InvalidOperationException e)
            {
                // Unlike the file-based overload, this keeps the outer exception's own message.
                throw new Exception("XML Serialization Error: " + e.Message);
            }
            return result;

        }

        private void Xs_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
        }

        public static void WriteToFile<T>(T config, string filename)
        {
            // GetType() is used rather than typeof(T), so a derived object is written with its own
            // members and root name.
            XmlSerializer serializer = new XmlSerializer(config.GetType());
            StreamWriter writer = new StreamWriter(filename);
            serializer.Serialize(writer, config);
            writer.Close();
        }

        public static T Deserialize<T>(string path)
        {
            T config = default(T);
            XmlSerializer deserializer = new XmlSerializer(typeof(T));

            FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            // Reading through an XmlReader rather than the raw stream lets XmlSerializer use the
            // reader's settings.
            System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream);
            config = (T)deserializer.Deserialize(reader);
            stream.Close();

            return config;
        }

        private void SerializeElement(string filename)
        {
            XmlSerializer SerializerObj = new XmlSerializer(typeof(XmlElement));
            XmlDocument XmlDoc = new XmlDocument();
            // Writes a fixed element named MyElement in namespace "ns" with the text "Hello
            // World".
            XmlElement element = XmlDoc.CreateElement("MyElement", "ns");
            element.InnerText = "Hello World";
            TextWriter writer = new StreamWriter(filename);
            SerializerObj.Serialize(writer, element);
            writer.Close();
        }

        private void SerializeNode(string filename)
        {
            XmlSerializer SerializerObj = new XmlSerializer(typeof(XmlNode));
            XmlDocument XmlDoc = new XmlDocument();
            // Same pattern as SerializeElement, but builds the element through the generic
            // CreateNode and serializes it as XmlNode.
            XmlNode node = XmlDoc.CreateNode(XmlNodeType.Element, "MyNode", "ns");
            node.InnerText = "Hello Node";
            TextWriter writer = new StreamWriter(filename);
            SerializerObj.Serialize(writer, node);
            writer.Close();
        }

        /// <summary>
        /// Save XML to file
        /// </summary>
        /// <param name="DirPath"> Directory path</param>
        /// <param name="data"> Object to serialize</param>
        /// <param name="filename"> File name</param>
        /// <param name="SerToFile"> If True -Serialize data to file </param>
        /// <param name="encoding"> Not used, windows-1251 is always written</param>
        /// <param name="NameSpace"> Default namespace of the serializer</param>
        /// <returns> XML bytes, or null if the serializer could not be created</returns>
        public static byte[] Serialize(string DirPath, object data, string filename, bool SerToFile,
                                                         string encoding = "windows-1251", string NameSpace = "")
        {
            XmlSerializer xmlser = null;
            try
            {
                // Any failure to build the serializer, typically a type XmlSerializer cannot
                // handle, returns null instead of throwing, so callers must check the result.
                xmlser = new XmlSerializer(data.GetType(), NameSpace);
            }
            catch (Exception)
            {
                return null;
            }
            var xmlmemstr = new MemoryStream();

            System.Text.Encoding enc = System.Text.Encoding.GetEncoding(1251);
            XmlSerializerNamespaces ns = null;

            using (var xmlWriter = new System.Xml.XmlTextWriter(xmlmemstr, enc))
            {
                xmlWriter.Formatting = System.Xml.Formatting.Indented;
                // Indented formatting with zero indentation puts each element on its own line
                // without leading spaces.
                xmlWriter.Indentation = 0;

                ns = new XmlSerializerNamespaces(new[] {new XmlQualifiedName("xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                                                        new XmlQualifiedName("igr", "http://www.cbr.ru/igr/"),
                                                        new XmlQualifiedName("xs", "http://www.w3.org/2001/XMLSchema"),
                                                        new XmlQualifiedName("xs", "qqqqqq")});
                // With no namespace requested, the prefixed set is discarded; mapping the empty
                // prefix to the empty namespace stops the serializer from adding its default xsi
                // and xsd declarations on the root.
                if (string.IsNullOrEmpty(NameSpace))
                {
                    ns = new XmlSerializerNamespaces();
                    ns.Add("", "");
                }

                xmlser.Serialize(xmlWriter, data, ns);
            }

            // ToArray runs after the using block, because disposing the writer flushes its
            // buffered output into the stream; reading earlier could return truncated XML.
            byte[] outXml = xmlmemstr.ToArray();

            if (SerToFile)
            {
                try
                {

                    // File.Delete does not throw when the file is absent, so this only clears an
                    // existing copy before it is recreated.
                    System.IO.File.Delete(Path.Combine(DirPath, filename));


                    using (System.IO.FileStream fs = new System.IO.FileStream(Path.Combine(DirPath, filename), System.IO.FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(outXml, 0, outXml.Length);
                    }
                }
                catch (Exception e)
                {

                    // The message is printed and the original exception is rethrown with its stack
                    // trace intact.
                    Console.WriteLine(e.Message);
                    throw;
                }

            }

            return outXml;
        }



        /// <summary>
        /// Convert object to XML bytes[] for transfer
        /// </summary>
        /// <param name="data"> Object to serialize</param>
        /// <param name="NameSpace"> Default namespace of the serializer</param>
        /// <returns> UTF-8 XML bytes, or null if the serializer could not be created</returns>
        public static byte[] Serialize(object data, string NameSpace = "")
        {
            XmlSerializer xmlser = null;
            try
            {
                xmlser = new XmlSerializer(data.GetType(), NameSpace);
            }
            catch (Exception)
            {
                return null;
            }
            var xmlmemstr = new MemoryStream();

            // UTF-8 without a byte order mark, so the returned bytes begin directly with the XML
            // declaration; the second false means invalid characters are replaced rather than
            // raising an error.
            System.Text.Encoding enc = new UTF8Encoding(false, false);


            using (var xmlWriter = new System.Xml.XmlTextWriter(xmlmemstr, enc))
            {
                xmlWriter.Formatting = System.Xml.Formatting.Indented;
                // Each nesting level is indented by eight of the writer's indent characters,
                // spaces by default, so a child of the root starts with 8 and a grandchild with
                // 16.
                xmlWriter.Indentation = 8;

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Always suppresses the default xsi and xsd declarations, whatever NameSpace is.
                ns.Add("", "");

                xmlser.Serialize(xmlWriter, data, ns);
            }

            byte[] outXml = xmlmemstr.ToArray();


            return outXml;
        }



    }
}
