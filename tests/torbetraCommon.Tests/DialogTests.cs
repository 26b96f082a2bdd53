// Jobs 21-25 through the window's menu as the program's start joins it (EditorApp.Start): models'
// update from the stand-in server, proxy settings, about/policy/help, organization data, packet
// conversion. Modal dialogs are answered by a timer of the test thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using torbetra.Common.Control;
using torbetra.Common.ControlModel;
using torbetra.Common.Properties;
using torbetra.Common.Serializer;
using torbetra.Common.View;
using torbetra.Common.View.Dialog;
using Xunit;
using XtddSerializer = torbetra.Common.Mediator.EditorViewSerializer;

namespace torbetra.Common.Tests
{
    public class DialogTests : EditorWindows
    {
        /// <summary>
        /// Fixed local port for the server in Job21; the unreachable-address test uses Port + 1,
        /// where no server is started by this class.
        /// </summary>
        private const int Port = 8768;

        /// <summary>Models folder for a test; the saved one is put back after it</summary>
        private static void WithModelsPath(string path, Action act)
        {
            var config = AppGlobal.Instance.Config;
            string kept = config.ModelsPath;
            try
            {
                config.ModelsPath = path;
                // Saving before act persists the changed folder while act runs; the finally block
                // restores and saves the kept value even when act throws, so the next test starts
                // from the original folder.
                config.Save();
                act();
            }
            finally
            {
                config.ModelsPath = kept;
                config.Save();
            }
        }

        private static string TempDir() => PrintingAnswers.TempDir();

        /// <summary>
        /// When a visible form matching <paramref name="match"/> opens, runs <paramref name="answer"/> on it;
        /// if none opens in 10 s, closes the modal forms open then (an unexpected error window) and gives up.
        /// </summary>
        private static void WhenOpen(Func<Form, bool> match, Action<Form> answer)
        {
            // A Windows Forms timer ticks on the test thread's message loop, so the lookup can run
            // while the menu command below is blocked inside a modal dialog's own message loop.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form == null)
                {
                    // 200 ticks of 50 ms make the 10 s limit; until then a missing form only means
                    // waiting for the next tick.
                    if (++ticks < 200) return;
                    timer.Stop();
                    timer.Dispose();
                    // ToList takes a snapshot first, because closing a form changes
                    // Application.OpenForms while the loop would still be walking it.
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList()) f.Close();
                    return;
                }
                // The timer is stopped and disposed before answer runs, so one WhenOpen answers at
                // most one form even if answer pumps messages or opens another dialog.
                timer.Stop();
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }

        private static void WhenOpen<T>(Action<T> answer) where T : Form
        {
            // The match is by runtime type, so a form derived from T is answered as well.
            WhenOpen(f => f is T, f => answer((T)f));
        }

        private static T Find<T>(Form form, string name) where T : System.Windows.Forms.Control
        {
            // Passing true searches nested containers too; Single throws when no control or more
            // than one control has the name, failing the test instead of acting on an arbitrary
            // control.
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void Job21_AfterTheNetworkSettingsAreSavedModelsAreFetchedFromTheStandInAndRescanned()
        {
            string root = TempDir();
            string served = Path.Combine(root, "served");
            // The served folder holds one copy of the sample model under the name the update is
            // expected to fetch.
            Directory.CreateDirectory(served);
            File.Copy(SampleModel.Path_, Path.Combine(served, "ОтчетПример.aff"));
            var server = new StandInServer.Server(Path.Combine(root, "received"), served);
            server.Start(Port);
            var view = Start();
            try
            {
                // the models' address by default at the stand-in, not read yet as after a start
                Settings.Default.Properties["ModelsUrl"].DefaultValue = server.Prefix + "models/";
                Settings.Default.Reload();
                // The answer is registered before the menu call, because that call does not return
                // while the dialog is modal; clicking OK saves the network settings before the
                // update is run.
                WhenOpen<ProxyServerDialog>(f => Find<Button>(f, "btnOk").PerformClick());
                Menu(view, "Сервис", "Настройки сети...");
                // The title is put into the network-error state first, so the last assertion shows
                // that a successful update takes that marker away.
                view.SetTitleNetworkError();
                using (new Dialogs()) // an error window, if any, is closed
                    WithModelsPath(Path.Combine(root, "models"), () => Menu(view, "Сервис", "Обновить модели"));

                string fetched = Path.Combine(root, "models", "ОтчетПример.aff");
                // Byte equality shows the file reached the models folder set for the command
                // unchanged.
                Assert.Equal(File.ReadAllBytes(SampleModel.Path_), File.ReadAllBytes(fetched));
                // The fetched path must appear in the config's model list, which shows the folder
                // was rescanned after the download.
                Assert.Contains(AppGlobal.Instance.Config.ListModelInfo, m => m.Path == fetched);
                Assert.DoesNotContain("нет связи", view.Title);
            }
            finally
            {
                // Stopping the server in finally frees the port even when an assertion above
                // fails.
                server.Stop();
                Settings.Default.Reload();
            }
        }

        [Fact]
        public void Job21_UnreachableModelsAddressThrowsWebExceptionAndTheProxyDialogOpens()
        {
            var view = Start();
            // Nothing in this class listens on Port + 1, so every request to this address fails to
            // connect.
            Settings.Default.ModelsUrl = "http://127.0.0.1:" + (Port + 1) + "/models/";
            try
            {
                // Called directly, the updater lets the WebException through; the menu command
                // below handles the same failure by opening the proxy dialog and marking the
                // title.
                Assert.Throws<WebException>(() => AnketFormUpdaterFromWeb.Update());

                bool proxyAsked = false;
                // The dialog is closed without OK, so no proxy settings are saved by this test.
                WhenOpen<ProxyServerDialog>(f => { proxyAsked = true; f.Close(); });
                Menu(view, "Сервис", "Обновить модели");
                Assert.True(proxyAsked);
                Assert.EndsWith("(нет связи с сервером обновлений моделей)", view.Title);
            }
            finally
            {
                // Reload discards the unsaved ModelsUrl assigned above, putting back the stored
                // value.
                Settings.Default.Reload();
            }
        }

        [Fact]
        public void Job22_ProxySettingsAreSavedAndUsedForWebRequests()
        {
            var view = Start();
            try
            {
                // All four fields are filled before OK so that each stored setting can be checked
                // separately below.
                WhenOpen<ProxyServerDialog>(f =>
                {
                    Find<TextBox>(f, "txtAddress").Text = "proxy.example";
                    Find<NumericUpDown>(f, "numPort").Value = 3128;
                    Find<TextBox>(f, "txtUser").Text = "ivanov";
                    Find<TextBox>(f, "txtPassword").Text = "secret";
                    Find<Button>(f, "btnOk").PerformClick();
                });
                Menu(view, "Сервис", "Настройки сети...");

                // Reload reads the stored values back, so the assertions show OK saved them rather
                // than only changing them in memory.
                Settings.Default.Reload();
                Assert.Equal("proxy.example", Settings.Default.ProxyAddress);
                Assert.Equal(3128, Settings.Default.ProxyPort);
                Assert.Equal("ivanov", Settings.Default.ProxyUser);
                Assert.Equal("secret", Settings.Default.ProxyPassword);

                var target = new Uri("http://models.example/models/");
                // The saved settings are checked through the process-wide
                // WebRequest.DefaultWebProxy: a request to the target is routed via the saved host
                // and port.
                Assert.Equal(new Uri("http://proxy.example:3128/"), WebRequest.DefaultWebProxy.GetProxy(target));
                Assert.Equal("ivanov", WebRequest.DefaultWebProxy.Credentials.GetCredential(target, "Basic").UserName);
            }
            finally
            {
                // Clearing and saving the fields and then calling ApplyProxySettings re-applies
                // the cleared settings to the process-wide default proxy that OK changed above.
                Settings.Default.ProxyAddress = "";
                Settings.Default.ProxyUser = "";
                Settings.Default.ProxyPassword = "";
                Settings.Default.Save();
                DialogHelper.ApplyProxySettings();
            }
        }

        [Fact]
        public void Job23_AboutPolicyAndHelpAreShown()
        {
            var view = Start();
            string version = null;
            WhenOpen<AboutProgram>(f => { version = Find<Label>(f, "lblVersion").Text; f.Close(); });
            Menu(view, "Справка", "О программе");
            // The label must read the word Версия, a space and the version of the assembly that
            // defines AboutProgram.
            Assert.Equal("Версия " + typeof(AboutProgram).Assembly.GetName().Version, version);

            bool helpShown = false;
            // The help form counts as shown only when its text box holds some text.
            WhenOpen<HelpForm>(f => { helpShown = Find<TextBox>(f, "txtHelp").Text.Length > 0; f.Close(); });
            Menu(view, "Справка", "Справка");
            Assert.True(helpShown);

            // the system's viewer: an xdg-open of the test that notes the file it is given
            string bin = TempDir();
            string opened = Path.Combine(bin, "opened.txt");
            // A shell script named xdg-open writes its first argument to opened.txt, so the path
            // the program hands to the system viewer can be read back.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + opened + "\"\n");
            // The script needs the execute bit, otherwise the PATH lookup cannot run it.
            Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepending the folder makes this script win over any xdg-open found later on PATH.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                Menu(view, "Справка", "Политика обработки ПД");
                // Waits at most 100 × 50 ms = 5 s, because the viewer runs as a separate process
                // and may write the file after the menu call has returned.
                for (int i = 0; i < 100 && !File.Exists(opened); i++) Thread.Sleep(50);
                // Trim removes the newline that echo adds after the path.
                string pdf = File.ReadAllText(opened).Trim();
                Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Политика обработки ПД (ОД-950).pdf"), pdf);
                // The opened file must begin with the PDF header, so the program pointed the
                // viewer at an actual PDF document.
                Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void Job24_OrganizationDataAreKeptBetweenRunsAndFillTheTemplatesNameFields()
        {
            var view = Start();
            // ToList copies the current entries, so the finally block can put them back after the
            // dialog has changed the list.
            var kept = AppGlobal.Instance.OrganizationConfig.ListOrganizationDataInfo.ToList();
            try
            {
                WhenOpen<Organization>(f =>
                {
                    Find<DataGridView>(f, "grid").Rows.Add("Руководитель", "Смирнова А.В.");
                    Find<DataGridView>(f, "grid").Rows.Add("Телефон", "+7 495 111-22-33");
                    // The save button is found by its text among all nested controls of the form.
                    ModalAnswers.All(f).OfType<Button>().Single(b => b.Text == "Сохранить").PerformClick();
                });
                Menu(view, "Сервис", "Данные организации...");

                // Clearing the in-memory list means the export below can only get the organization
                // data from what the dialog's save stored, as after a new run.
                AppGlobal.Instance.OrganizationConfig.ListOrganizationDataInfo.Clear();
                WithModelsPath(SampleModel.Dir, () =>
                {
                    // A filled report is opened with the models folder set to the sample's folder,
                    // so its model and template are found there.
                    var printed = Start(PrintingAnswers.FilledFile());
                    using (var answers = new PrintingAnswers())
                    {
                        string pdf = PrintingAnswers.Temp(".pdf");
                        // The export's save dialog is answered with this path, so the PDF text can
                        // be read back from it.
                        answers.Files.Enqueue(pdf);
                        Menu(printed, "Файл", "Экспорт в PDF...");
                        // The template's name fields must carry both saved rows, joined in the one
                        // sentence checked here.
                        Assert.Contains("Руководитель: Смирнова А.В., телефон: +7 495 111-22-33", PrintingAnswers.PdfText(pdf));
                    }
                });
            }
            finally
            {
                // The kept entries are restored and saved even when the test fails, so later runs
                // see the original organization data.
                AppGlobal.Instance.OrganizationConfig.ListOrganizationDataInfo = kept;
                AppGlobal.Instance.OrganizationConfig.Save();
            }
        }

        private const string OldModel = "ОтчетОДеятельностиСельхозКПК_2_16_3_1.aff";
        private const string NewModel = "ОКУД0420816_ОтчетОДеятельностиСельхозКПК_2_16_3_1.aff";

        /// <summary>An .xtdd of the old model version, filled in.</summary>
        private static string OldPacket(string dir)
        {
            // A fresh report is built from the old model copied beside the test binaries.
            var old = SampleModel.Fresh(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, OldModel));
            SampleModel.Get<SimpleEdit>(old, "ОтчетнаяДата").EditValue = new DateTime(2026, 9, 30);
            SampleModel.Get<SimpleEdit>(old, "НаименованиеКооператива").EditValue = "СКПК \"Нива\"";
            SampleModel.Get<SimpleEdit>(old, "ИНН").EditValue = "7707083893";
            // Телефон is filled in the old packet only; the converter test checks that the new
            // file has no such field.
            SampleModel.Get<SimpleEdit>(old, "Телефон").EditValue = "+7 495 000-00-00";
            SampleModel.Get<SimpleEdit>(old, "ЧислоЧленов").EditValue = 120L;
            var loans = SampleModel.Get<GridAddedRow>(old, "Займы");
            // The table's Data is assigned before rows are added to it, and the two rows fix the
            // order the converter test checks.
            loans.Data = SampleModel.RowsData(loans);
            loans.Data.Rows.Add("Петров П.П.", 150000.5);
            loans.Data.Rows.Add("Сидоров С.С.", 80000.0);
            // The packet is saved as отчет.xtdd; the conversion writes отчет_конверт.xtdd beside
            // it, as both conversion tests read.
            return PrintingAnswers.Save(old, Path.Combine(dir, "отчет.xtdd"));
        }

        /// <summary>
        /// The converter reads its two models beside the program (Application.StartupPath, the test host's
        /// folder under the test runner): they are put there for the conversion and taken away after it.
        /// </summary>
        private static void Converting(Action convert)
        {
            // Only models not already beside the program are listed, so the finally block deletes
            // just the files this helper copied and leaves existing ones alone.
            var placed = new[] { OldModel, NewModel }.Select(m => Path.Combine(Application.StartupPath, m)).Where(p => !File.Exists(p)).ToList();
            // Each model is copied from the test binaries' folder under its own file name.
            foreach (string p in placed) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(p)), p);
            try { convert(); }
            finally { foreach (string p in placed) File.Delete(p); }
        }

        [Fact]
        public void Job25_OldPacketIsConvertedAndOpensInTheEditor()
        {
            string dir = TempDir();
            string packet = OldPacket(dir);
            string models = Path.Combine(dir, "models");
            Directory.CreateDirectory(models);
            // a fresh install: its models folder empty, the editor takes the models shipped with it
            WithModelsPath(models, () =>
            {
                var view = Start();
                Converting(() =>
                {
                    // Typing the path and clicking Convert happen inside the answer, while the
                    // converter dialog is modal.
                    WhenOpen<ConvertPacket>(f =>
                    {
                        Find<TextBox>(f, "txtFile").Text = packet;
                        // The message box that Convert opens is answered by a second timer started
                        // before the click, since the click may not return while that box is
                        // modal; closing the box and then the converter dialog lets the menu call
                        // return.
                        WhenOpen(m => m.GetType().Name == "MessageBoxForm", m => { m.Close(); f.Close(); });
                        Find<Button>(f, "btnConvert").PerformClick();
                    });
                    Menu(view, "Пакет", "Конвертировать пакет...");
                });

                using (var dialogs = new Dialogs())
                {
                    // The converted file, named from the packet with the _конверт suffix, is
                    // opened through the ordinary open dialog.
                    dialogs.Files.Enqueue(Path.Combine(dir, "отчет_конверт.xtdd"));
                    Menu(view, "Файл", "Открыть...");
                }
                // appVersion 2.16.3 shows the opened report was written for the new model.
                Assert.Equal("2.16.3", view.Report.SerialaizerConfig.appVersion);
                // ИНН is read from the editor in the window, so the carried value reached the view
                // and not only the file.
                Assert.Equal("7707083893", ((torbetraBaseEdit)EditorOf(view, "ИНН")).Editor.Text);
            });
        }

        [Fact]
        public void ConverterCarriesFieldsByNameDropsRemovedAndLeavesNewEmpty()
        {
            string dir = TempDir();
            string packet = OldPacket(dir);
            Converting(() =>
            {
                using (var converter = new XtddVersionConverterMy.XtddConverterDialogForm { oldReportPath = packet, newReportPath = packet })
                {
                    converter.ConvertOneFile();
                    // currentAffreport holds the converted report after ConvertOneFile, so its
                    // fields can be checked without reading the file back.
                    Report converted = converter.currentAffreport;

                    Assert.Equal(new DateTime(2026, 9, 30), Convert.ToDateTime(SampleModel.Get<SimpleEdit>(converted, "ОтчетнаяДата").EditValue));
                    Assert.Equal("СКПК \"Нива\"", SampleModel.Get<SimpleEdit>(converted, "НаименованиеКооператива").EditValue);
                    Assert.Equal(120L, Convert.ToInt64(SampleModel.Get<SimpleEdit>(converted, "ЧислоЧленов").EditValue));
                    // ОГРН was never filled in the old packet, so it stays null in the converted
                    // report.
                    Assert.Null(SampleModel.Get<SimpleEdit>(converted, "ОГРН").EditValue);
                    var loans = SampleModel.Get<GridAddedRow>(converted, "Займы").Data;
                    // The second row keeps both its text and its number, so rows are carried in
                    // their order and with their values.
                    Assert.Equal(new object[] { "Сидоров С.С.", 80000.0 }, loans.Rows[1].ItemArray);
                }
            });

            // The converted file is written beside the packet under the _конверт name.
            string xml = File.ReadAllText(Path.Combine(dir, "отчет_конверт.xtdd"));
            Assert.Contains("appVersion=\"2.16.3\"", xml);
            // The field removed in the new model does not appear anywhere in the written XML.
            Assert.DoesNotContain("Телефон", xml);
        }
    }
}
