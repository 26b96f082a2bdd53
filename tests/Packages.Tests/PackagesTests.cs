// Package jobs 15-20 run from the editor's menu "Пакет" (EditorApp.Start: EditorView + EditorMediator):
// a signed package from an .xtdd, an archive of several, a power of attorney, a further signature,
// encryption up to its certificate checks, sending to the stand-in REST gateway; then the refusals.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using torbetra.Common;
using torbetra.Common.Tests;
using torbetra.Common.View;
using torbetra.DocumentsSubmitter;
using torbetra.DocumentsSubmitter.Views;
using torbetra.ElectroSignature;
using torbetra.Tests;
using Xunit;

namespace torbetra.Packages.Tests
{
    /// <summary>
    /// The run's own settings folder (XDG_CONFIG_HOME, also Mono's certificate store) set before the
    /// store is first read; the test certificates and an expired one in it.
    /// </summary>
    public class PackagesFixture : IDisposable
    {
        /// <summary>
        /// Holds the one folder shared by every test of the class. xUnit builds this fixture once
        /// for the class, and the process id in the name keeps concurrent test processes apart.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "packages_tests_" + Process.GetCurrentProcess().Id);
        public readonly TestCertificates Certs;
        public readonly X509Certificate2 Expired;

        public PackagesFixture()
        {
            Directory.CreateDirectory(Dir);
            // Both variables are set before Certs is built and before any X509Store is opened
            // here, so that every certificate added below lands in the run's own folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Dir); // the file dialogs' first folder
            Certs = new TestCertificates();
            // валиден с 01.01.2020 по 01.02.2020: openssl ca задаёт даты, req - нет
            File.WriteAllText(Path.Combine(Dir, "ca.cnf"), "[ca]\ndefault_ca=c\n[c]\ndatabase=index.txt\nserial=serial\nnew_certs_dir=.\ndefault_md=sha256\npolicy=p\n[p]\ncommonName=supplied\n");
            // The empty database file that ca.cnf names; openssl ca reads it before signing.
            File.WriteAllText(Path.Combine(Dir, "index.txt"), "");
            // Makes an unencrypted 2048-bit RSA key and a request whose subject is "expired "
            // followed by Certs.Name, in Dir.
            Run("openssl", "req -new -newkey rsa:2048 -nodes -subj \"/CN=expired " + Certs.Name + "\" -keyout old.key -out old.csr");
            // Self-signs the request with its own key. The start and end dates passed here both
            // lie in the past, so the certificate is expired whenever the tests run.
            Run("openssl", "ca -batch -selfsign -config ca.cnf -keyfile old.key -in old.csr -startdate 20200101000000Z -enddate 20200201000000Z -create_serial -notext -out old.pem");
            // Loaded from PEM alone, so this object holds the public certificate without the
            // private key.
            Expired = new X509Certificate2(Path.Combine(Dir, "old.pem"));
            // Added to the current user's personal store so the encryption's certificate picker
            // lists it. Job19 picks it there, and Answers fails a pick that the list does not
            // offer.
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(Expired);
        }

        private void Run(string file, string args) => TestCertificates.Run(file, args, Dir);

        /// <summary>
        /// The expired certificate is removed while Dir, which holds the store's config folder,
        /// still exists. The folder is deleted last.
        /// </summary>
        public void Dispose()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(Expired);
            Certs.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own dir and Answers, while
    /// fx is shared.
    /// </summary>
    public class PackagesTests : EditorWindows, IClassFixture<PackagesFixture>
    {
        private const int Port = 8769;
        /// <summary>
        /// The name the editor is expected to propose for a package of the sample report. Job15
        /// checks it as the zip name and as the body's entry name.
        /// </summary>
        private const string Standard = "ОтчетПример_30.09.2026";
        private readonly PackagesFixture fx;
        private readonly string dir;
        /// <summary>
        /// Queues of answers for the dialogs a test's menu commands open. It is disposed first in
        /// Dispose.
        /// </summary>
        private readonly Answers answers = new Answers();

        public PackagesTests(PackagesFixture fx)
        {
            this.fx = fx;
            // A fresh subfolder per test, so tests that reuse names such as отчет.xtdd or
            // пакет.zip don't collide in fx.Dir.
            dir = Path.Combine(fx.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        public override void Dispose()
        {
            // Answers is disposed before the forms, which are then taken down. The SessionForm
            // list is copied with ToList because disposing a form can take it out of OpenForms
            // while it is enumerated.
            answers.Dispose();
            foreach (var f in Application.OpenForms.OfType<SessionForm>().ToList())
                f.Dispose();
            base.Dispose();
        }

        /// <summary>An .xtdd of the sample model with its report date</summary>
        private string Xtdd(string name)
        {
            string file = Path.Combine(dir, name);
            // The sample report has the root av:ОтчетПример, with Титул holding the report date
            // and an INN.
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<av:ОтчетПример appVersion=\"1.0\" xmlns:av=\"urn:torbetra:anketa:ОтчетПример\">" +
                "<av:Титул><av:ОтчетнаяДата>2026-09-30</av:ОтчетнаяДата><av:ИНН1>7707083893</av:ИНН1></av:Титул></av:ОтчетПример>");
            return file;
        }

        /// <summary>
        /// Takes name/text pairs. For example, Zip(f, "r.xtdd", "&lt;r/&gt;", "r.xtdd.sig", "s")
        /// gives two entries, each written as UTF-8 text. An odd count fails on the missing text,
        /// and Create mode fails if the file already exists.
        /// </summary>
        private static string Zip(string file, params string[] namesAndTexts)
        {
            using (var archive = ZipFile.Open(file, ZipArchiveMode.Create))
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                    using (var w = new StreamWriter(archive.CreateEntry(namesAndTexts[i]).Open()))
                        w.Write(namesAndTexts[i + 1]);
            return file;
        }

        /// <summary>Job 15 from the window: the .xtdd chosen, the proposed name taken, signed with the first certificate</summary>
        private string SavePacket(EditorView view, string xtdd)
        {
            string package = Path.Combine(dir, Standard + ".zip");
            // Files is one queue for all dialogs, so the order matters: the open dialog takes the
            // .xtdd, the save dialog takes the package path, and the certificate picker takes
            // First.
            answers.Files.Enqueue(xtdd);
            answers.Files.Enqueue(package);
            answers.Picks.Enqueue(new[] { fx.Certs.First });
            Menu(view, "Сформировать пакет...");
            return package;
        }

        [Fact]
        public void Job15_PacketGetsTheStandardNameTheSignedBodyAndTheTaskId()
        {
            string xtdd = Xtdd("отчет.xtdd");
            string package = SavePacket(Start(), xtdd);

            // Proposed holds what the save dialog's name box showed before it was overwritten.
            Assert.Equal(Standard + ".zip", answers.Proposed.Last());
            var entries = TestCertificates.Entries(File.ReadAllBytes(package));
            Assert.Equal(new[] { Standard + ".xtdd", Standard + ".xtdd.sig" }, entries.Keys);
            // Only the roots are compared, so the XML declaration and the bytes of the packed copy
            // may differ as long as the elements match.
            Assert.True(XNode.DeepEquals(XDocument.Load(xtdd).Root, XDocument.Parse(Encoding.UTF8.GetString(entries[Standard + ".xtdd"])).Root));
            TestCertificates.AssertVerifies(entries[Standard + ".xtdd.sig"], entries[Standard + ".xtdd"]);
            // The task id is recorded under the standard name without ".zip".
            Assert.Equal("Zadacha_28", DSGlobal.Instance.TaskIdentifiers[Standard].TaskIdentifier);
            Assert.Equal("Пакет '" + package + "' сохранен успешно.", answers.Messages.Last());
        }

        /// <summary>
        /// The first path's certificate dialog fails with InvalidOperationException and the DotNetZip
        /// signer takes over. Under Mono a dialog that follows an exception out of a modal loop closes at
        /// once, so its certificate dialog gives no certificate and it ends in its own error message.
        /// </summary>
        [Fact]
        public void Job15_WhenTheFirstSignerFailsTheDotNetZipSignerTakesOver()
        {
            string xtdd = Xtdd("отчет.xtdd");
            var view = Start(xtdd);
            string package = Path.Combine(dir, Standard + ".zip");
            answers.Files.Enqueue(xtdd);
            answers.Files.Enqueue(package);
            // A null pick tells Answers to fail the certificate dialog with
            // InvalidOperationException.
            answers.Picks.Enqueue(null);
            Menu(view, "Сформировать пакет...");

            // Single() also checks that this error is the only message box of the run.
            Assert.Equal("Произошла ошибка при сохранении пакета '" + Standard + "'.", answers.Messages.Single());
            Assert.Equal("Сохранение отчета", answers.Captions.Single());
            Assert.False(File.Exists(package));
        }

        [Fact]
        public void Job16_ArchiveOfSeveralReportsHoldsEveryFileAndIsSigned()
        {
            string a = Xtdd("a.xtdd"), b = Xtdd("b.xtdd"), archive = Path.Combine(dir, "архив.zip");
            // Both reports go in one answer, each quoted, as one multi-select entry of the file
            // name box.
            answers.Files.Enqueue("\"" + a + "\" \"" + b + "\"");
            answers.Files.Enqueue(archive);
            answers.Picks.Enqueue(new[] { fx.Certs.First });
            Menu(Start(), "Сформировать архив из нескольких отчётов...");

            var entries = TestCertificates.Entries(File.ReadAllBytes(archive));
            // The outer archive holds one inner archive named after the chosen file plus
            // "_Archive.xtdd", and its signature.
            Assert.Equal(new[] { "архив_Archive.xtdd", "архив_Archive.xtdd.sig" }, entries.Keys);
            TestCertificates.AssertVerifies(entries["архив_Archive.xtdd.sig"], entries["архив_Archive.xtdd"]);
            var inner = TestCertificates.Entries(entries["архив_Archive.xtdd"]);
            // Sorted because only the inner names, not their order, are checked.
            Assert.Equal(new[] { "a.xtdd", "b.xtdd" }, inner.Keys.OrderBy(k => k));
            Assert.Equal(File.ReadAllBytes(b), inner["b.xtdd"]);
        }

        private string Mchd(string name, string xml, bool sig = true)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, xml);
            // Three arbitrary bytes. Job17 only checks that they are copied into the package
            // unchanged.
            if (sig) File.WriteAllBytes(file + ".sig", new byte[] { 1, 2, 3 });
            return file;
        }

        [Fact]
        public void Job17_PowerOfAttorneyAndItsSignatureGoIntoThePackage()
        {
            // An existing package: a report and its signature entry.
            string package = Zip(Path.Combine(dir, "пакет.zip"), "r.xtdd", "<r/>", "r.xtdd.sig", "s");
            string mchd = Mchd("мчд.xml", "<?xml version=\"1.0\"?><Доверенность Номер=\"7\"/>");
            // The dialogs come in this order: the package first, then the power-of-attorney file.
            answers.Files.Enqueue(package);
            answers.Files.Enqueue(mchd);
            Menu(Start(), "Добавить доверенность (МЧД)...");

            Assert.Equal("Доверенность к отчету успешно добавлена", answers.Messages.Last());
            var entries = TestCertificates.Entries(File.ReadAllBytes(package));
            Assert.Equal(new[] { "r.xtdd", "r.xtdd.sig", "мчд.xml", "мчд.xml.sig" }, entries.Keys);
            Assert.Equal(File.ReadAllBytes(mchd + ".sig"), entries["мчд.xml.sig"]);
            // The package is now marked as holding a power of attorney, keyed by its file name
            // without ".zip".
            Assert.True(DSGlobal.Instance.TaskIdentifiers["пакет"].ContainsPowerOfAttorney);
        }

        [Fact]
        public void PowerOfAttorneyIsRefusedForAPackageHoldingOneANonMchdXmlAndAMissingSignature()
        {
            var view = Start();
            // This archive already holds an XML whose root is Доверенность. Only the package is
            // queued, and the refusal names the archive.
            string holding = Zip(Path.Combine(dir, "с_мчд.zip"), "r.xtdd", "<r/>", "m.xml", "<Доверенность/>");
            answers.Files.Enqueue(holding);
            Menu(view, "Добавить доверенность (МЧД)...");
            Assert.Equal("Архив [" + holding + "] уже содержит МЧД файл", answers.Messages.Last());

            string package = Zip(Path.Combine(dir, "пакет.zip"), "r.xtdd", "<r/>");
            // Kept to show that neither of the two refusals below changes the package.
            byte[] before = File.ReadAllBytes(package);
            // Has a signature file, but its root is Письмо, so it is refused as not a power of
            // attorney.
            string other = Mchd("письмо.xml", "<Письмо/>");
            answers.Files.Enqueue(package);
            answers.Files.Enqueue(other);
            Menu(view, "Добавить доверенность (МЧД)...");
            Assert.Equal("Файл [" + other + "] не является МЧД", answers.Messages.Last());

            answers.Files.Enqueue(package);
            // The right root but no .sig beside it; the refusal names the folder it looked in.
            answers.Files.Enqueue(Mchd("мчд.xml", "<Доверенность/>", sig: false));
            Menu(view, "Добавить доверенность (МЧД)...");
            Assert.Equal("Не найден файл подписи для МЧД в папке [" + dir + "]", answers.Messages.Last());
            Assert.Equal(before, File.ReadAllBytes(package));
        }

        [Fact]
        public void Job18_AddSignPutsOneMoreSignatureThatVerifies()
        {
            byte[] body = Encoding.UTF8.GetBytes("<r/>");
            // This first pick is used by SignArchive itself, which is called before any window
            // opens, so r.zip starts with r.xtdd and r.xtdd.sig signed by First.
            answers.Picks.Enqueue(new[] { fx.Certs.First });
            string package = Path.Combine(dir, "r.zip");
            File.WriteAllBytes(package, new ElectroSignatureEngine().SignArchive("r.zip", body));
            answers.Files.Enqueue(package);
            // The second certificate is for the signature the menu command adds.
            answers.Picks.Enqueue(new[] { fx.Certs.Second });
            var view = Start();
            Menu(view, "Добавить подпись...");

            Assert.Equal("Подпись к сообщению успешно добавлена", answers.Messages.Last());
            var entries = TestCertificates.Entries(File.ReadAllBytes(package));
            Assert.Equal(new[] { "r.xtdd", "r.xtdd.sig", "r.xtdd.sig1" }, entries.Keys);
            // The added signature, under the next free name sig1, verifies against the original
            // body.
            TestCertificates.AssertVerifies(entries["r.xtdd.sig1"], body);

            byte[] signed = File.ReadAllBytes(package);
            answers.Files.Enqueue(package);
            // An empty pick makes Answers press Cancel in the picker.
            answers.Picks.Enqueue(new X509Certificate2[0]); // the choice is cancelled
            Menu(view, "Добавить подпись...");
            Assert.Equal("Невозможно добавить подпись к пакету", answers.Messages.Last());
            // The cancelled addition leaves the package byte for byte as it was.
            Assert.Equal(signed, File.ReadAllBytes(package));
        }

        /// <summary>
        /// Encryption is followed up to its certificate checks: under Mono its CryptoAPI half reads a
        /// CERT_CONTEXT from X509Certificate2.Handle and the process dies, so no certificate that
        /// passes the checks is chosen here.
        /// </summary>
        [Fact]
        public void Job19_EncodeStopsWithoutAFolderAndRefusesAnExpiredCertificate()
        {
            var view = Start();
            string package = Zip(Path.Combine(dir, "пакет.zip"), "r.xtdd", "<r/>");
            // Files then runs empty, so Answers cancels the folder dialog.
            answers.Files.Enqueue(package); // the folder dialog is cancelled
            Menu(view, "Зашифровать...");
            Assert.Equal("Вы не указали каталог для сохранения зашифрованного файла", answers.Messages.Last());

            // Answers in order: the package, the folder, an empty pick for the own certificate,
            // Cancel to the refusal prompt so the picker opens again, and then the expired
            // certificate.
            answers.Files.Enqueue(package);
            answers.Files.Enqueue(dir);
            answers.Picks.Enqueue(new X509Certificate2[0]);
            answers.Replies.Enqueue(DialogResult.Cancel); // refused the own certificate: choose again
            answers.Picks.Enqueue(new[] { fx.Expired });
            Menu(view, "Зашифровать...");
            // The second-to-last caption belongs to the prompt about the refused own certificate,
            // which comes before the final error.
            Assert.StartsWith("Вы отказались", answers.Captions[answers.Captions.Count - 2]);
            Assert.Equal("Ошибка: Срок сертификата истёк.\nЗапросите и установите новый", answers.Messages.Last());
            Assert.False(File.Exists(package + ".enc"));

            // a folder that is gone: the error is shown and the encryption stops (it was tried again without end)
            answers.Files.Enqueue(package);
            // A folder that does not exist under dir.
            answers.Files.Enqueue(Path.Combine(dir, "нет"));
            answers.Replies.Enqueue(DialogResult.OK); // the bank's certificate alone
            Menu(view, "Зашифровать...");
            // Only the prefix is checked.
            Assert.StartsWith("Ошибка: ", answers.Messages.Last());
        }

        [Fact]
        public void Job20_ThePackageIsSentFromTheManagerAndTheReportFromTheWindow()
        {
            // No models folder is given, so the server answers only SOAP and REST requests. It
            // keeps received files under dir\received as <id>\<name>.
            var server = new StandInServer.Server(Path.Combine(dir, "received"));
            server.Start(Port);
            try
            {
                DSGlobal.Instance.Config.RestAPIServer = "http://127.0.0.1:" + Port + StandInServer.Server.RestBase;
                var view = Start();
                string package = SavePacket(view, Xtdd("отчет.xtdd"));

                Menu(view, "Менеджер отправки");
                var form = Application.OpenForms.OfType<SessionForm>().Single();
                answers.Files.Enqueue(package);
                // The "..." button opens a file dialog, which Answers fills with the saved
                // package.
                form.Controls[0].Controls.OfType<Button>().Single(b => b.Text == "...").PerformClick();
                // The task id is read back from the package, which Job15 shows is recorded as
                // Zadacha_28.
                Assert.Equal("Zadacha_28", form.TaskIdentifier);
                form.UserName = "user";
                form.Password = "password";
                // Send's result is checked, with Outcome as the failure text.
                Assert.True(form.Send(), form.Outcome);
                // Server.Gateway keeps the begin request's JSON as message.json, so the task id
                // must travel in that body.
                string message = File.ReadAllText(Directory.GetFiles(server.Folder, "message.json", SearchOption.AllDirectories).Single());
                Assert.Contains("Zadacha_28", message);
                // Each file PUT is kept by Server.Keep under its entry name, so the received
                // signature must equal the one inside the package.
                Assert.Equal(TestCertificates.Entries(File.ReadAllBytes(package))[Standard + ".xtdd.sig"],
                    File.ReadAllBytes(Directory.GetFiles(server.Folder, Standard + ".xtdd.sig", SearchOption.AllDirectories).Single()));
                form.Dispose();

                Menu(view, "Отправить пакет...");
                // With no report open in the editor, the form starts with no file.
                Assert.Equal("", Application.OpenForms.OfType<SessionForm>().Single().FileName);
                Application.OpenForms.OfType<SessionForm>().Single().Dispose();

                var withReport = Start(Xtdd("открытый.xtdd"));
                Menu(withReport, "Отправить пакет...");
                form = Application.OpenForms.OfType<SessionForm>().Single();
                // With a report open, the form's file holds that report's content, which Xtdd
                // writes.
                Assert.Contains("2026-09-30", File.ReadAllText(form.FileName));
                form.UserName = "user";
                form.Password = "password";
                // The task id is set by hand here, since no package supplies one.
                form.TaskIdentifier = "Zadacha_28";
                Assert.True(form.Send(), form.Outcome);
                // Exactly one file of that name reached the server.
                Assert.Single(Directory.GetFiles(server.Folder, Path.GetFileName(form.FileName), SearchOption.AllDirectories));
            }
            finally
            {
                // Stopped in finally so that the listener and port are freed even when an
                // assertion fails.
                server.Stop();
            }
        }
    }

    /// <summary>
    /// Answers the modal dialogs once shown for a tick: file dialogs get the next of Files (or are
    /// cancelled; the proposed name kept), folder dialogs the next path, the certificate picker the next of
    /// Picks (empty: Cancel; null: its dialog fails with InvalidOperationException), message boxes the next
    /// of Replies (else Yes, Cancel or OK; captions kept), other windows are closed. Past a minute or 40
    /// dialogs the test fails.
    /// </summary>
    internal sealed class Answers : ModalAnswers
    {
        /// <summary>
        /// Time since this Answers was built. Past one minute the next answered dialog fails the
        /// test.
        /// </summary>
        private readonly Stopwatch watch = Stopwatch.StartNew();
        /// <summary>
        /// The number of Respond calls seen for each form. Its count of keys is the number of
        /// distinct dialogs shown.
        /// </summary>
        private readonly Dictionary<Form, int> ages = new Dictionary<Form, int>();
        /// <summary>
        /// The path given to each file or folder dialog, so it can be given again.
        /// </summary>
        private readonly Dictionary<Form, string> given = new Dictionary<Form, string>();
        public readonly Queue<X509Certificate2[]> Picks = new Queue<X509Certificate2[]>();
        public readonly Queue<DialogResult> Replies = new Queue<DialogResult>();
        /// <summary>
        /// Captions gets every message box's caption in order. Proposed gets a file dialog's name
        /// box text as it was before the answer.
        /// </summary>
        public readonly List<string> Captions = new List<string>(), Proposed = new List<string>();

        /// <summary>Clicked after the tick, so that a dialog the click opens is answered too</summary>
        private static void Click(Form form, params string[] texts) =>
            form.BeginInvoke((Action)texts.Select(t => All(form).OfType<Button>().FirstOrDefault(b => b.Text == t)).First(b => b != null).PerformClick);

        /// <summary>Raised out of the dialog's loop by a timer of its own (raised in the answering tick, it would stop that timer for good)</summary>
        private static void Fail(Exception ex)
        {
            // A one-shot timer of 10 ms that disposes itself before throwing, so it fires once.
            var once = new Timer { Interval = 10 };
            once.Tick += (s, e) => { once.Dispose(); throw ex; };
            once.Start();
        }

        private static void Give(Form form, string path)
        {
            // A TreeView marks a folder dialog, whose FolderBrowserDialog is read through
            // reflection from the form's private field "owner". Other dialogs get the path in
            // their file name box.
            if (All(form).OfType<TreeView>().Any())
                ((FolderBrowserDialog)form.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).SelectedPath = path;
            else
                FileName(form).Text = path;
            // Presses the first of Open, Save or OK that the dialog has.
            Click(form, "Open", "Save", "OK");
        }

        protected override void Respond(Form form, string kind)
        {
            int age;
            ages.TryGetValue(form, out age);
            // Counts this form's ticks. For example, ticks 30, 60 and so on re-give the stored
            // path, while only tick 2 gives the answer itself.
            ages[form] = ++age;
            string path;
            if (age % 30 == 0 && given.TryGetValue(form, out path)) // the file dialog put back its own name while opening
                Give(form, path);
            // A form with no buttons is never answered.
            if (age != 2 || !All(form).OfType<Button>().Any()) return;
            if (watch.Elapsed.TotalMinutes > 1 || ages.Count > 40) { Fail(new TimeoutException("too many dialogs: " + form.Text)); return; }
            // A ListView marks the certificate picker.
            var list = All(form).OfType<ListView>().FirstOrDefault();
            if (kind == "MessageBoxForm")
            {
                Captions.Add(form.Text);
                // A queued reply's enum name is the button text, so DialogResult.Cancel clicks
                // "Cancel". With no reply, Yes is preferred, then Cancel, then OK.
                string reply = Replies.Count > 0 ? Replies.Dequeue().ToString() : null;
                Message(form, null);
                Click(form, reply ?? "Yes", reply ?? "Cancel", reply ?? "OK");
            }
            else if (kind == "DialogForm")
            {
                // Only file dialogs record a proposal, and it is read before Give overwrites the
                // box.
                if (!All(form).OfType<TreeView>().Any()) Proposed.Add(FileName(form).Text);
                // With no queued path the dialog is cancelled.
                if (Files.Count == 0) { Click(form, "Cancel"); return; }
                given[form] = Files.Dequeue();
                Give(form, given[form]);
            }
            else if (list != null)
            {
                // With no queued pick the choice is empty, which ends in Cancel.
                var chosen = Picks.Count > 0 ? Picks.Dequeue() : new X509Certificate2[0];
                if (chosen == null) { Fail(new InvalidOperationException("the certificate dialog fails")); return; }
                foreach (ListViewItem item in list.Items)
                    item.Selected = chosen.Any(c => c.Thumbprint == ((X509Certificate2)item.Tag).Thumbprint);
                // Fails when a wanted certificate is not in the list, for example when it is
                // missing from the store.
                if (list.SelectedItems.Count != chosen.Length) { Fail(new ArgumentException("the certificate is not offered")); return; }
                // Set after the tick: OK if any certificate was chosen, otherwise Cancel.
                form.BeginInvoke((Action)(() => form.DialogResult = chosen.Length > 0 ? DialogResult.OK : DialogResult.Cancel));
            }
            else
                form.BeginInvoke((Action)form.Close);
        }
    }
}
