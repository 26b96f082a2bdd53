/*
 * Tests the Ionic-based engine's Sign and AddSign, CryptoProElectroSignatureModule's signing and
 * certificate picker, and SignCADES signing and verification. These share the "Certificates"
 * fixture and the rule that AnswerPicker is armed before each call that opens the certificate
 * dialog. SignCADES calls given a name or serial need no picker answer. Every produced signature
 * is checked as a detached CMS over the exact signed bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ionic.Zip;
using torbetra.ElectroSignature;
using Xunit;
using static torbetra.Tests.TestCertificates;

namespace torbetra.Tests
{
    [Collection("Certificates")]
    public class SignatureModuleTests
    {
        private readonly TestCertificates certs;
        /// <summary>
        /// Every entry made by this file's Zip helper holds these bytes.
        /// </summary>
        private static readonly byte[] Report = Encoding.UTF8.GetBytes("<Отчет Код=\"2\" />");

        public SignatureModuleTests(TestCertificates certs)
        {
            this.certs = certs;
        }

        [Fact]
        public void IonicSignWrapsLargeReportInZipAndSignsThatZip()
        {
            var body = new byte[300000];
            new Random(2).NextBytes(body);
            AnswerPicker(certs.First);
            var signed = new ElectroSignatureEngineIonic().Sign("pkg.xtdd", body);
            var package = ElectroSignatureEngine.LoadArchiveData(signed);
            // As with the other engine, the large body goes into pkg.zip, and the signature covers
            // that zip.
            Assert.Equal(new[] { "pkg.zip", "pkg.zip.sig1" }, package.Select(e => e.Filename));
            AssertVerifies(package[1].Data, package[0].Data);
            Assert.Equal(body, ElectroSignatureEngine.LoadArchiveData(package[0].Data).Single().Data);
            // AddSign takes the '.sig1' that Sign writes
            AnswerPicker(certs.Second);
            var added = ElectroSignatureEngine.LoadArchiveData(new ElectroSignatureEngineIonic().AddSign(signed));
            // The new signature is named with a counter after the zip name, pkg.zip1.sig1, and
            // covers the same inner zip.
            Assert.Equal(new[] { "pkg.zip", "pkg.zip.sig1", "pkg.zip1.sig1" }, added.Select(e => e.Filename));
            AssertVerifies(added[2].Data, package[0].Data);
        }

        [Fact]
        public void IonicAddSignAppendsSignatureNamedAfterFirst()
        {
            var body = new byte[300000];
            new Random(3).NextBytes(body);
            AnswerPicker(certs.First);
            // SignArchive without an extension gives r.xtdd and r.xtdd.sig, which the Ionic
            // AddSign then has to read.
            var package = new ElectroSignatureEngine().SignArchive("r.zip", body);
            AnswerPicker(certs.Second);
            var result = ElectroSignatureEngine.LoadArchiveData(new ElectroSignatureEngineIonic().AddSign(package));
            // The counter goes before the first signature's ".sig" suffix: r.xtdd.sig leads to
            // r.xtdd1.sig.
            Assert.Equal(new[] { "r.xtdd", "r.xtdd.sig", "r.xtdd1.sig" }, result.Select(e => e.Filename));
            AssertVerifies(result[2].Data, body);
        }

        [Fact]
        public void IonicAddSignNeedsSignatureAndBody()
        {
            var engine = new ElectroSignatureEngineIonic();
            // A .p7s entry is not taken as a signature.
            var noSig = Assert.Throws<InvalidOperationException>(() => engine.AddSign(Zip("r.xtdd", "r.xtdd.p7s")));
            Assert.Equal("Файл подписи .sigN не найден", noSig.Message);
            // Even with r.xtdd present, a signature named other.sig gives the report-not-found
            // error, so r.xtdd is not matched to it.
            var noBody = Assert.Throws<InvalidOperationException>(() => engine.AddSign(Zip("r.xtdd", "other.sig")));
            Assert.Equal("Файл отчета не найден", noBody.Message);
        }

        /// <summary>
        /// Built with Ionic's ZipFile, the reader the Ionic engine uses; saved to the stream before
        /// it is disposed.
        /// </summary>
        private static byte[] Zip(params string[] names)
        {
            var zip = new MemoryStream();
            using (var file = new ZipFile())
            {
                foreach (var name in names)
                    file.AddEntry(name, Report);
                file.Save(zip);
            }
            return zip.ToArray();
        }

        [Fact]
        public void ModuleSignsWithTheChosenCertificate()
        {
            var module = new CryptoProElectroSignatureModule();
            AnswerPicker(certs.Second);
            var signature = module.Sign(Report);
            AssertVerifies(signature, Report);
            var cms = new SignedCms();
            cms.Decode(signature);
            // The signer is the certificate the picker chose, not the first one in the store.
            Assert.Equal(certs.Second.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);

            AnswerPicker(certs.First);
            // With no earlier signature, AddSign makes a plain signature.
            AssertVerifies(module.AddSign(Report, null), Report);
            // a co-signature keeps the message's signer
            AnswerPicker(certs.First);
            var both = module.AddSign(Report, signature);
            AssertVerifies(both, Report);
            cms.Decode(both);
            // Both signers are compared sorted, so the test does not depend on the order of
            // SignerInfos.
            Assert.Equal(new[] { certs.First, certs.Second }.Select(c => c.Thumbprint).OrderBy(t => t), cms.SignerInfos.Cast<SignerInfo>().Select(s => s.Certificate.Thumbprint).OrderBy(t => t));
        }

        [Fact]
        public void PickerGivesChosenCertificates()
        {
            AnswerPicker(certs.Second);
            Assert.Equal(certs.Second.Thumbprint, CryptoProElectroSignatureModule.GetSignerCert().Thumbprint);
            // Selecting two certificates gives both in the collection; Cancel makes GetSignerCert
            // return null.
            AnswerPicker(certs.First, certs.Second);
            var chosen = CryptoProElectroSignatureModule.GetSignerCertCollection();
            Assert.Equal(new[] { certs.First, certs.Second }.Select(c => c.Thumbprint).OrderBy(t => t), chosen.Cast<X509Certificate2>().Select(c => c.Thumbprint).OrderBy(t => t));
            AnswerPicker();
            Assert.Null(CryptoProElectroSignatureModule.GetSignerCert());
        }

        [Fact]
        public void CadesSignByNameBySerialAndThroughPickerVerifies()
        {
            var cades = new SignCADES();
            string content = Convert.ToBase64String(Report);
            var byName = cades.Sign(Report, certs.Name);
            // The serial is passed in lower case, so the lookup must accept lower-case hex.
            var bySerial = cades.Sign(Report, certs.Second.SerialNumber.ToLower(), SignCADES.SignIDType.BySerialNumber);
            AnswerPicker(certs.Second);
            var picked = cades.Sign(Report);
            foreach (var signature in new[] { byName, bySerial, picked })
            {
                AssertVerifies(signature, Report);
                // Verify takes the signature and the content, both as base64.
                Assert.True(cades.Verify(Convert.ToBase64String(signature), content));
            }
            var cms = new SignedCms();
            cms.Decode(byName);
            Assert.Equal(certs.First.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);
        }

        [Fact]
        public void CadesVerifyAndLookupFailuresThrow()
        {
            var cades = new SignCADES();
            var signature = Convert.ToBase64String(cades.Sign(Report, certs.Name));
            // Changed content throws a plain Exception with this message prefix rather than
            // returning false.
            var changed = Assert.Throws<Exception>(() => cades.Verify(signature, Convert.ToBase64String(Encoding.UTF8.GetBytes("<Отчет Код=\"3\" />"))));
            Assert.StartsWith("Ошибка проверки подписи: ", changed.Message);
            // An unknown name throws, and the message starts with the name that was asked for.
            var missing = Assert.Throws<Exception>(() => cades.Sign(Report, "nobody " + Guid.NewGuid()));
            Assert.StartsWith("Сертификат для nobody", missing.Message);
        }
    }
}
