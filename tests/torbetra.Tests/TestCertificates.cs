using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace torbetra.Tests
{
    [CollectionDefinition("Certificates")]
    public class CertificatesCollection : ICollectionFixture<TestCertificates> { }

    /// <summary>
    /// Two RSA certificates with private keys made with openssl and put into the current user's "My"
    /// store with Mono's certmgr (under Mono: ~/.config/.mono/certs/My); "MY", the name the engines
    /// open, is linked to it. They and their keys (~/.config/.mono/keypairs) are taken out at the end.
    /// </summary>
    public class TestCertificates : IDisposable
    {
        public readonly string Name = "torbetra test " + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly X509Certificate2 First, Second;
        private readonly string[] keys;
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private static readonly string Mono = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono");

        private static string[] KeyFiles() =>
            Directory.Exists(Path.Combine(Mono, "keypairs")) ? Directory.GetFiles(Path.Combine(Mono, "keypairs")) : new string[0];

        public TestCertificates()
        {
            Directory.CreateDirectory(dir);
            string[] keysBefore = KeyFiles();
            First = Make(dir, Name);
            Second = Make(dir, "second " + Name);
            keys = KeyFiles().Except(keysBefore).ToArray();
            string certs = Path.Combine(Mono, "certs");
            if (!Directory.Exists(Path.Combine(certs, "MY")))
                Run("ln", "-s My \"" + Path.Combine(certs, "MY") + "\"");
        }

        /// <summary>
        /// Mono leaves out a private key whose RSA numbers are a byte shorter than usual (a leading
        /// zero), a few keys in a hundred; such a certificate is taken out and made anew.
        /// </summary>
        private static X509Certificate2 Make(string dir, string cn)
        {
            string key = Path.Combine(dir, "key.pem"), pem = Path.Combine(dir, "cert.pem"), pfx = Path.Combine(dir, "cert.pfx");
            for (int attempt = 0; ; attempt++)
            {
                Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 30 -subj \"/CN={cn}\" -keyout \"{key}\" -out \"{pem}\"");
                Run("openssl", $"pkcs12 -export -in \"{pem}\" -inkey \"{key}\" -out \"{pfx}\" -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
                Run("certmgr", $"-add -c -p test My \"{pfx}\"");
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                var cert = store.Certificates.Find(X509FindType.FindByThumbprint, new X509Certificate2(pem).Thumbprint, false)[0];
                if (cert.HasPrivateKey || attempt == 5)
                    return cert;
                store.Remove(cert);
            }
        }

        internal static void Run(string file, string args, string workingDirectory = "")
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = workingDirectory, RedirectStandardOutput = true, RedirectStandardError = true });
            var errors = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd() + errors.Result;
            p.WaitForExit();
            if (p.ExitCode != 0)
                throw new InvalidOperationException(file + " " + args + ": " + output);
        }

        public void Dispose()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(First);
            store.Remove(Second);
            foreach (var key in keys)
                File.Delete(key);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Answers the next certificate dialog from another thread: selects the given certificates
        /// and presses OK, or presses Cancel when none is given.
        /// </summary>
        public static void AnswerPicker(params X509Certificate2[] chosen)
        {
            new Thread(() =>
            {
                for (int i = 0; i < 300; i++)
                {
                    Thread.Sleep(100);
                    try
                    {
                        var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.IsHandleCreated && f.Controls.OfType<ListView>().Any());
                        if (form == null)
                            continue;
                        form.Invoke(new Action(() =>
                        {
                            foreach (ListViewItem item in form.Controls.OfType<ListView>().Single().Items)
                                item.Selected = chosen.Any(c => c.Thumbprint == ((X509Certificate2)item.Tag).Thumbprint);
                            var result = chosen.Length > 0 ? DialogResult.OK : DialogResult.Cancel;
                            form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.DialogResult == result).PerformClick();
                        }));
                        return;
                    }
                    catch (InvalidOperationException)
                    {
                        // the form list changed or the dialog was still opening: look again
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Checks a detached CMS signature against the bytes it signs.
        /// </summary>
        public static void AssertVerifies(byte[] signature, byte[] content)
        {
            var cms = new SignedCms(new ContentInfo(content), true);
            cms.Decode(signature);
            cms.CheckSignature(true);
        }

        /// <summary>Entries of an archive read by another ZIP reader (System.IO.Compression).</summary>
        public static Dictionary<string, byte[]> Entries(byte[] zip)
        {
            using (var archive = new ZipArchive(new MemoryStream(zip)))
                return archive.Entries.ToDictionary(e => e.FullName, e =>
                {
                    using (var s = e.Open()) { var m = new MemoryStream(); s.CopyTo(m); return m.ToArray(); }
                });
        }
    }
}
