// Job 27: Xtdd2Xls's Program writes a report's values to .xls or shows them in the preview; job 10: the
// editor's "Экспорт XTDD в Excel" runs it from its dialog.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torbetra.Common.View;
using Xunit;

namespace torbetra.Common.Tests
{
    /// <summary>
    /// Both tests check their output by substrings only, so the cell layout of the .xls or preview
    /// can change without breaking them.
    /// </summary>
    public class Xtdd2XlsTests : IDisposable
    {
        /// <summary>
        /// Collects the preview texts the program shows, and hands any other opened form to Other;
        /// it is disposed after each test.
        /// </summary>
        private readonly PrintingAnswers answers = new PrintingAnswers();

        // settings of its own: the other test runs write theirs at the same time
        static Xtdd2XlsTests() =>
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "xtdd2xls_tests_config_" + System.Diagnostics.Process.GetCurrentProcess().Id));

        public void Dispose() => answers.Dispose();

        /// <summary>
        /// Program.Main is non-public, so it is found by reflection in the assembly holding
        /// XtddFile. The args array is wrapped in object[] so it reaches Main as its single
        /// string[] parameter.
        /// </summary>
        private static void Main(params string[] args) =>
            typeof(Xtdd2Xls.XtddFile).Assembly.GetType("Xtdd2Xls.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });

        /// <summary>
        /// One value from each kind of place in the filled report: heading, scalar fields, a grid
        /// row joined by " | ", an address and a file name.
        /// </summary>
        private static void AssertValues(string text)
        {
            Assert.Contains("ПРИМЕР ОТЧЁТА", text);
            Assert.Contains("ИНН: 7707083893", text);
            Assert.Contains("Сумма активов, тыс. руб.: 1234.5", text);
            Assert.Contains("Показатель: Итого", text);
            Assert.Contains("Значение, тыс. руб.: 1400,75", text);
            Assert.Contains("Иванов И.И. | 1980-05-17 | 55000,5 | 12 | Да", text);
            Assert.Contains("Тула, ул. Ленина, 1", text);
            Assert.Contains("Имя загруженного файла: уведомление.xml", text);
            Assert.Contains("17 | 0", text);
        }

        [Fact]
        public void Job27_TheReportsValuesGoToTheXlsOrWithoutItToThePreview()
        {
            string xtdd = PrintingAnswers.FilledFile();
            string xls = PrintingAnswers.Temp(".xls");

            Main(xtdd, xls);
            AssertValues(PrintingAnswers.Cells(xls));

            // Without an output path the same values go to a preview instead; Single requires
            // exactly one preview.
            Main(xtdd);
            AssertValues(answers.Previews.Single());

            // a page whose first field's name ends in _1 is no grid: its fields reach the .xls
            string dir = PrintingAnswers.TempDir();
            File.WriteAllText(Path.Combine(dir, "Разделы.xsd"), "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns='urn:t' targetNamespace='urn:t' elementFormDefault='qualified'>"
                + "<xs:element name='Отчет'><xs:complexType><xs:sequence><xs:element name='Раздел_1' type='xs:string'/><xs:element name='Итог' type='xs:string'/></xs:sequence></xs:complexType></xs:element></xs:schema>");
            // schemaLocation names the .xsd without a folder, so it is written beside the .xtdd in
            // the same temp folder.
            xtdd = Path.Combine(dir, "р.xtdd");
            File.WriteAllText(xtdd, "<Отчет xmlns='urn:t' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:schemaLocation='urn:t Разделы.xsd'><Раздел_1>сорок два</Раздел_1><Итог>сто</Итог></Отчет>");
            // The earlier .xls path is reused and overwritten.
            Main(xtdd, xls);
            Assert.Contains("сорок два", PrintingAnswers.Cells(xls));
        }

        [Fact]
        public void Job10_TheEditorExportsAnXtddToExcelThroughXtdd2Xls()
        {
            // The editor reads the models path from its saved settings at start, so they are saved
            // first.
            AppGlobal.Instance.Config.ModelsPath = SampleModel.Dir;
            AppGlobal.Instance.Config.Save();
            string xtdd = PrintingAnswers.FilledFile();
            string xls = PrintingAnswers.Temp(".xls");
            string log = null;
            // The handler runs while the export dialog is open. It fills both paths, presses
            // export and reads the log before the dialog closes, so log is set once the menu call
            // returns.
            answers.Other = form =>
            {
                form.Controls.Find("tbXtdd", true).Single().Text = xtdd;
                form.Controls.Find("tbXls", true).Single().Text = xls;
                ((Button)form.Controls.Find("btnExport", true).Single()).PerformClick();
                log = form.Controls.Find("tbLog", true).Single().Text;
            };
            using (EditorView view = EditorApp.Start(new string[0]))
            {
                view.Show();
                EditorWindows.Menu(view, "Экспорт XTDD в Excel...");
            }

            // The log must hold the success line the dialog writes, and the file it made must
            // carry the report's values.
            Assert.Contains("Successfuly exported", log);
            AssertValues(PrintingAnswers.Cells(xls));
        }
    }
}
