/*
 * Tests of XmlFactory and of the crypto entry point. XmlFactory must round-trip a small Settings
 * object through a file and through bytes, by several load methods, also while another handle
 * holds the file open for reading. Broken XML must fail with a wrapped message, and so must an
 * unwritable target. Encrypt must fail before any output is written when the native crypto library
 * cannot be loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using CryptoStream;
using Xunit;

namespace torbetra.Utils.Tests
{
    public class CryptoStreamTests
    {
        public class Settings
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// A new GUID name on each call, so tests never share a file.
        /// </summary>
        private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        [Fact]
        public void XmlFactoryRoundTrips()
        {
            var data = new Settings { Name = "Отчёт", Count = 3 };
            string file = TempFile();

            XmlFactory.WriteToFile(data, file);
            Assert.Equal("Отчёт", XmlFactory.LoadFromFile<Settings>(file).Name);
            Assert.Equal(3, XmlFactory.DeserializeObject<Settings>(file).Count);
            Assert.Equal("Отчёт", XmlFactory.Deserialize<Settings>(file).Name);
            // A blank path gives null rather than an exception.
            Assert.Null(XmlFactory.DeserializeObject<Settings>(" "));
            using (File.OpenRead(file)) // held open for reading elsewhere (as root a read-only file can't show it): loading only reads
            {
                Assert.Equal(3, XmlFactory.LoadFromFile<Settings>(file).Count);
                Assert.Equal(3, XmlFactory.DeserializeObject<Settings>(file).Count);
                Assert.Equal(3, XmlFactory.Deserialize<Settings>(file).Count);
            }

            string dir = Path.GetDirectoryName(file);
            // The overload that takes a folder and a file name both writes the file and returns
            // the same bytes.
            byte[] written = XmlFactory.Serialize(dir, data, Path.GetFileName(file), true);
            Assert.Equal(written, File.ReadAllBytes(file));
            Assert.Equal(3, new XmlFactory().LoadFromFile<Settings>(written).Count);
            Assert.Equal("Отчёт", new XmlFactory().LoadFromFile<Settings>(XmlFactory.Serialize(data)).Name);
            // a file that can't be written is an error, not the bytes as if saved
            Assert.ThrowsAny<IOException>(() => XmlFactory.Serialize(Path.Combine(dir, Guid.NewGuid().ToString()), data, "x.xml", true));
            File.Delete(file);
        }

        [Fact]
        public void XmlFactoryReportsBrokenXml()
        {
            string file = TempFile();
            File.WriteAllText(file, "<Settings><Name>");
            // Assert.Throws wants exactly Exception, not a subclass, so the wrapping exception
            // must be of the base type.
            var ex = Assert.Throws<Exception>(() => XmlFactory.LoadFromFile<Settings>(file));
            Assert.StartsWith("XML Serialization Error", ex.Message);
            File.Delete(file);
        }

        [Fact]
        public void EncryptDecryptSignatureReachesCryptoApi()
        {
            var destination = new MemoryStream();
            // With an empty certificate list, the call still reaches the native library and fails
            // because it cannot be loaded.
            Assert.Throws<DllNotFoundException>(() => EncryptDecryptSignature.MainClass.Encrypt(
                new MemoryStream(new byte[] { 1 }), destination, new List<X509Certificate2>()));
            // Nothing is written to the destination before the failure.
            Assert.Equal(0, destination.Length);
        }
    }
}
