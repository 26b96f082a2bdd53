// Answers the modal windows of printing and export while a test runs (a timer of the test thread),
// and reads back what was written: PDF text (pdftotext), RTF text, .xls cells (NPOI).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraPrinting;
using NPOI.HSSF.UserModel;
using XtddSerializer = torbetra.Common.Mediator.EditorViewSerializer;

namespace torbetra.Common.Tests
{
    internal sealed class PrintingAnswers : ModalAnswers
    {
        /// <summary>The .xls cells of each preview shown (the preview's document exported)</summary>
        public readonly List<string> Previews = new List<string>();
        /// <summary>Pick "selected section" in the export and print dialogs</summary>
        public bool Selected;
        /// <summary>Answers any other window (e.g. ExportXTDDtoExcelDialog); the window is closed after it</summary>
        public Action<Form> Other;

        protected override void Respond(Form form, string kind)
        {
            if (kind == "MessageBoxForm")
            {
                Message(form, "No").PerformClick();
            }
            else if (kind == "DialogForm")
            {
                var name = FileName(form);
                if (Files.Count == 0) { ButtonOf(form, "Cancel").PerformClick(); return; }
                name.Text = Files.Dequeue();
                ButtonOf(form, "Save").PerformClick();
            }
            else if (kind == "ExportDialog" || kind == "PrintDialog")
            {
                ((RadioButton)form.Controls.Find(Selected ? "rbSelected" : "rbAll", true).Single()).Checked = true;
                ButtonOf(form, kind == "ExportDialog" ? "Экспорт" : "Печать").PerformClick();
            }
            else if (kind == "PrintPreviewRibbonFormEx")
            {
                var ps = (PrintingSystem)form.GetType().GetField("ps", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                string xls = Temp(".xls");
                ps.ExportToXls(xls);
                Previews.Add(Cells(xls));
                form.Close();
            }
            else
            {
                if (kind == "ErrorForm") Messages.Add(string.Join(" ", new[] { "teMessage", "meStackTrace" }.Select(f => ((System.Windows.Forms.Control)form.GetType().GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text)));
                Other?.Invoke(form);
                form.Close();
            }
        }

        public static string Temp(string ext) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ext);

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The report written to file as the editor writes it</summary>
        public static string Save(torbetra.Common.ControlModel.Report report, string file)
        {
            var settings = new XmlWriterSettings { Encoding = report.SerialaizerConfig.GetEncoding(), Indent = true };
            using (var writer = XmlWriter.Create(file, settings))
                new XtddSerializer().Serialize(writer, report, report.SerialaizerConfig);
            return file;
        }

        /// <summary>The sample report filled in and written as the editor writes it</summary>
        public static string FilledFile(Action<torbetra.Common.ControlModel.Report> change = null)
        {
            var report = SampleModel.Filled();
            change?.Invoke(report);
            return Save(report, Temp(".xtdd"));
        }

        public static string Run(string program, string args)
        {
            var info = new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            using (var p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public static string PdfText(string file) => Run("pdftotext", "-layout \"" + file + "\" -");

        /// <summary>The orientation of each page of a PDF: "portrait" or "landscape"</summary>
        public static string[] PdfPages(string file) =>
            Regex.Matches(Run("pdfinfo", "-f 1 -l 99 \"" + file + "\""), @"Page\s+\d+ size:\s+([\d.]+) x ([\d.]+)")
                .Cast<Match>().Select(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)
                    > double.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture) ? "landscape" : "portrait").ToArray();

        /// <summary>The text of an RTF file, its \uN escapes decoded</summary>
        public static string RtfText(string file) =>
            Regex.Replace(File.ReadAllText(file), @"\\u(-?\d+)(\\'[0-9a-f]{2}|\?)?", m => ((char)(short)int.Parse(m.Groups[1].Value)).ToString());

        /// <summary>All the cells of an .xls file, row by row</summary>
        public static string Cells(string file)
        {
            using (var fs = File.OpenRead(file))
            {
                var sheet = new HSSFWorkbook(fs).GetSheetAt(0);
                var sb = new StringBuilder();
                for (int r = 0; r <= sheet.LastRowNum; r++)
                {
                    var row = sheet.GetRow(r);
                    if (row == null) continue;
                    sb.AppendLine(string.Join(" | ", row.Cells.Select(c => c.ToString())));
                }
                return sb.ToString();
            }
        }
    }
}
