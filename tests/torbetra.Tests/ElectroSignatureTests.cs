/*
 * Tests ElectroSignatureEngine end to end: signing a report into a ZIP with a detached signature,
 * appending co-signatures with each AddSign variant, adding a power of attorney, and reading
 * archives back. Every call that opens the certificate dialog is preceded by AnswerPicker, which
 * answers that dialog from another thread. Results are read with a second ZIP reader through
 * Entries and checked with AssertVerifies against the exact signed bytes. The certificates come
 * from the shared collection fixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using torbetra.ElectroSignature;
using Xunit;
using static torbetra.Tests.TestCertificates;

namespace torbetra.Tests
{
    /// <summary>
    /// Shares one TestCertificates fixture with SignatureModuleTests. xUnit runs tests of one
    /// collection one at a time, so only one certificate dialog is open at once.
    /// </summary>
    [Collection("Certificates")]
    public class ElectroSignatureTests
    {
        private readonly TestCertificates certs;
        /// <summary>
        /// The XML declaration and CRLF make the byte comparisons show that the body is stored
        /// unchanged.
        /// </summary>
        private static readonly byte[] Report = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Отчет Код=\"1\" />");

        public ElectroSignatureTests(TestCertificates certs)
        {
            this.certs = certs;
        }

        /// <summary>
        /// Takes name/text pairs; an odd count throws on the missing text. The archive is disposed
        /// before ToArray so its central directory is written.
        /// </summary>
        private static byte[] Zip(params string[] namesAndTexts)
        {
            var m = new MemoryStream();
            using (var archive = new ZipArchive(m, ZipArchiveMode.Create))
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                    using (var w = new StreamWriter(archive.CreateEntry(namesAndTexts[i]).Open()))
                        w.Write(namesAndTexts[i + 1]);
            return m.ToArray();
        }

        /// <summary>
        /// The archive name "report_01.01.2024.zip" with extension ".xtdd" yields the body entry
        /// "report_01.01.2024.xtdd" and its signature "report_01.01.2024.xtdd.sig".
        /// </summary>
        private byte[] SignedPackage()
        {
            AnswerPicker(certs.First);
            return new ElectroSignatureEngine().SignArchive("report_01.01.2024.zip", Report, ".xtdd");
        }

        [Fact]
        public void SignArchivePacksBodyAndItsSignature()
        {
            var entries = TestCertificates.Entries(SignedPackage());
            Assert.Equal(new[] { "report_01.01.2024.xtdd", "report_01.01.2024.xtdd.sig" }, entries.Keys);
            Assert.Equal(Report, entries["report_01.01.2024.xtdd"]);
            AssertVerifies(entries["report_01.01.2024.xtdd.sig"], Report);
        }

        [Fact]
        public void SignWrapsLargeReportInZipAndSignsThatZip()
        {
            // The seeded random bytes are the same on every run.
            var body = new byte[300000];
            new Random(1).NextBytes(body);
            AnswerPicker(certs.First);
            var signed = new ElectroSignatureEngine().Sign("big.xtdd", body);
            var package = ElectroSignatureEngine.LoadArchiveData(signed);
            // The large body is wrapped in big.zip, and the signature is over that inner zip, not
            // over the body.
            Assert.Equal(new[] { "big.zip", "big.zip.sig1" }, package.Select(e => e.Filename));
            AssertVerifies(package[1].Data, package[0].Data);
            Assert.Equal(body, ElectroSignatureEngine.LoadArchiveData(package[0].Data).Single().Data);
            // the old AddSign signs it again
            AnswerPicker(certs.Second);
            // AddSign_OLD names its signature after the zip with a counter before the suffix:
            // big.zip1.sig1.
            var added = ElectroSignatureEngine.LoadArchiveData(new ElectroSignatureEngine().AddSign_OLD(signed));
            Assert.Equal(new[] { "big.zip", "big.zip.sig1", "big.zip1.sig1" }, added.Select(e => e.Filename));
            AssertVerifies(added[2].Data, package[0].Data);
        }

        [Fact]
        public void AddSignAppendsOneSignatureEachTime()
        {
            var engine = new ElectroSignatureEngine();
            var package = SignedPackage();
            // Each AddSign opens the dialog, so the picker is armed again before every call.
            AnswerPicker(certs.Second);
            var once = engine.AddSign(package);
            AnswerPicker(certs.First);
            var twice = TestCertificates.Entries(engine.AddSign(once));
            Assert.Equal(new[] { "report_01.01.2024.xtdd", "report_01.01.2024.xtdd.sig", "report_01.01.2024.xtdd.sig1", "report_01.01.2024.xtdd.sig2" }, twice.Keys);
            // Skip(1) passes over the body. All three signatures verify against the same Report
            // bytes, so each is over the body, not over the signature before it.
            foreach (var sig in twice.Keys.Skip(1))
                AssertVerifies(twice[sig], Report);
        }

        [Fact]
        public void AddSignNeedsSignatureAndXtddBody()
        {
            var engine = new ElectroSignatureEngine();
            // A body with no .sig entry fails first. A .sig without an .xtdd body fails next;
            // a.xml does not count as the report.
            var noSig = Assert.Throws<InvalidOperationException>(() => engine.AddSign(Zip("a.xtdd", "x", "a.xml", "y")));
            Assert.Equal("Не найдено ни одной подписи", noSig.Message);
            var noBody = Assert.Throws<InvalidOperationException>(() => engine.AddSign(Zip("a.xml", "x", "a.xml.sig", "y")));
            Assert.Equal("Файл отчета не найден", noBody.Message);
        }

        [Fact]
        public void CancelledPickerSignsNothing()
        {
            // With no certificate given the picker presses Cancel, and both calls return null
            // instead of throwing.
            AnswerPicker();
            Assert.Null(new ElectroSignatureEngine().SignArchive("r.zip", Report));
            AnswerPicker();
            Assert.Null(CryptoProElectroSignatureModule.GetSignerCertCollection());
        }

        [Fact]
        public void PowerOfAttorneyIsAddedToPackage()
        {
            // as the editor does it: the package has none, the chosen file is one, it and its signature go in
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string mchd = Path.Combine(dir, "mchd.xml");
            File.WriteAllText(mchd, "<?xml version=\"1.0\"?><Доверенность Номер=\"7\"/>");
            // The .sig bytes are arbitrary, and AddFilesToArchive stores them as they are.
            File.WriteAllBytes(mchd + ".sig", new byte[] { 1, 2, 3 });
            var package = SignedPackage();
            Assert.False(ElectroSignatureEngine.ArchiveContaintsPowerOfAttorney(package));
            Assert.True(ElectroSignatureEngine.FileContainsPowerOfAttorney(mchd));

            var result = ElectroSignatureEngine.AddFilesToArchive(package, new List<string> { mchd, mchd + ".sig" });

            var entries = TestCertificates.Entries(result);
            // Added files keep their bare names and follow the existing entries in the order
            // passed.
            Assert.Equal(new[] { "report_01.01.2024.xtdd", "report_01.01.2024.xtdd.sig", "mchd.xml", "mchd.xml.sig" }, entries.Keys);
            Assert.Equal(File.ReadAllBytes(mchd), entries["mchd.xml"]);
            Assert.True(ElectroSignatureEngine.ArchiveContaintsPowerOfAttorney(result));
            // a further signature keeps it
            foreach (var addSign in new Func<byte[], byte[]>[] { new ElectroSignatureEngine().AddSign, new ElectroSignatureEngine().AddSign_OLD, new ElectroSignatureEngineIonic().AddSign })
            {
                AnswerPicker(certs.Second);
                Assert.Equal(entries["mchd.xml"], TestCertificates.Entries(addSign(result))["mchd.xml"]);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PowerOfAttorneyIsFoundByItsElement()
        {
            // An element named ДоверенностьФЛ counts; the word found only in an attribute value
            // does not.
            Assert.True(ElectroSignatureEngine.SourceContainsPowerOfAttorney(Encoding.UTF8.GetBytes("<a><ДоверенностьФЛ/></a>")));
            Assert.False(ElectroSignatureEngine.SourceContainsPowerOfAttorney(Encoding.UTF8.GetBytes("<a Тип=\"Доверенность\"/>")));
            Assert.False(ElectroSignatureEngine.ArchiveContaintsPowerOfAttorney(Zip()));
            // A missing file throws an IOException subtype rather than returning false.
            Assert.ThrowsAny<IOException>(() => ElectroSignatureEngine.FileContainsPowerOfAttorney(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml")));
        }

        [Fact]
        public void LoadArchiveDataGivesFileEntriesByBareName()
        {
            // The directory entry "docs/" is dropped and "docs/a.xml" comes back as "a.xml". The
            // byte and path overloads must give the same list in the same order.
            var zip = Zip("docs/", "", "docs/a.xml", "<a/>", "b.xtdd.sig", "s");
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, zip);
            foreach (var data in new[] { ElectroSignatureEngine.LoadArchiveData(zip), ElectroSignatureEngine.LoadArchiveData(file) })
            {
                Assert.Equal(new[] { "a.xml", "b.xtdd.sig" }, data.Select(d => d.Filename));
                Assert.Equal("<a/>", Encoding.UTF8.GetString(data[0].Data));
            }
            File.Delete(file);
        }
    }
}
