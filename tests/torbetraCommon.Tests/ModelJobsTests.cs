/*
 * Tests of the sample model's loading, the models-folder scan, the writing and reading of .xtdd
 * files through the current reader and the older-version reader, and the copying of a dependent
 * control's value. The tests share static state: AppGlobal.Instance.Config, the static config,
 * oldReport and newReport fields of the serializers, and EditorMediator.dependantControls. The
 * assembly attribute below turns off parallel test runs so that no two tests change this state at
 * once. Tests that read a file without giving a model call ScanModels first, so the config's model
 * list holds the sample model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DevExpress.XtraEditors.DXErrorProvider;
using torbetra.Common.ControlModel;
using torbetra.Common.Mediator;
using torbetra.Common.Validator;
using Xunit;
using XtddSerializer = torbetra.Common.Mediator.EditorViewSerializer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torbetra.Common.Tests
{
    public class ModelJobsTests
    {
        /// <summary>
        /// Writes the report to a new temporary .xtdd file through PrintingAnswers.Save, which
        /// takes the XmlWriter's encoding from the report's serializer config.
        /// </summary>
        private static string Save(Report report) => PrintingAnswers.Save(report, PrintingAnswers.Temp(".xtdd"));

        /// <summary>The sample report saved with its memo and rich text as empty elements (&lt;av:Комментарий /&gt;)</summary>
        internal static string EmptyNotesFile()
        {
            // Both elements are rewritten in place; the backreference \1 makes the closing tag
            // match the opening name, and [^<]* limits the match to plain-text content, so an
            // element with content becomes a self-closing element with the same name.
            string file = PrintingAnswers.FilledFile();
            File.WriteAllText(file, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), @"<av:(Комментарий|Пояснения)>[^<]*</av:\1>", "<av:$1 />"));
            return file;
        }

        private static void ScanModels()
        {
            // The models path must point at the sample folder before the refresh, because the
            // refresh rebuilds ListModelInfo from that folder and the config file is expected to
            // list the model afterwards.
            AppGlobal.Instance.Config.ModelsPath = SampleModel.Dir;
            ReportUtils.RefreshModelsList();
        }

        [Fact]
        public void ModelLoadsAndTheScanListsItInModelConfig()
        {
            var report = SampleModel.Load();
            var grid = SampleModel.Get<Grid>(report, "ТаблицаПоказателей");
            // After loading, cells and columns must refer back to the very grid instance that
            // holds them, not to a copy.
            Assert.Same(grid, grid.Rows[2].Cells[1].Grid);
            Assert.Same(grid, grid.Columns[0].grid);

            ScanModels();

            var info = AppGlobal.Instance.Config.ListModelInfo.Single(m => m.Name == "ОтчетПример");
            Assert.Equal(SampleModel.Path_, info.Path);
            Assert.Equal("1.0", info.Version);
            Assert.Contains("<Name>ОтчетПример</Name>", File.ReadAllText(AppGlobal.Instance.Config.GetConfigFilePath()));
        }

        [Fact]
        public void FilledReportIsWrittenAndReadBackWithEveryControlKind()
        {
            ScanModels();
            string file = Save(SampleModel.Filled());

            // A null mediator makes the reader work from the file alone; it finds the model
            // through the scanned config list and returns a new Report.
            var copy = new XtddSerializer().Deserialize(file, (EditorMediator)null);

            Assert.NotNull(copy);
            Assert.Equal(new DateTime(2026, 9, 30), copy.Get<SimpleEdit>("ОтчетнаяДата").EditValue);
            Assert.Equal("ООО \"Пример\"", copy.Get<SimpleEdit>("ПолноеНаименованиеОрганизации").EditValue);
            Assert.Equal("7707083893", copy.Get<SimpleEdit>("ИНН1").EditValue);
            // The reader restores typed values: a long for the integer field, a double for the sum
            // and a bool for the flag, not their strings.
            Assert.Equal(25L, copy.Get<SimpleEdit>("КоличествоРаботников").EditValue);
            Assert.Equal(1234.5, copy.Get<SimpleEdit>("СуммаАктивов").EditValue);
            Assert.Equal(true, copy.Get<SimpleEdit>("ЯвляетсяЭмитентом").EditValue);
            Assert.Equal("ПАО Биржа", copy.Get<SimpleEdit>("НаименованиеОргТорг").EditValue);
            // A combo box value is read back as a torbetraComboBoxItem, so only its ID is
            // compared.
            Assert.Equal("1", ((torbetraComboBoxItem)copy.Get<ComboBox>("ВидОтчитывающейсяОрганизации").EditValue).ID);
            Assert.Equal("3947", copy.Get<SimpleEdit>("РегНомерСтраховщика").EditValue);
            Assert.Equal("Первая строка\r\nВторая строка", copy.Get<MemoEdit>("Комментарий").EditValue);
            // Rich text is compared after Trim, so the whitespace around its text is not part of
            // the check.
            Assert.Equal("Пояснения к отчёту", copy.Get<SimpleRichEdit>("Пояснения").EditValue.ToString().Trim());
            // The $1 and $2 suffixes name the same field on the first and second added page.
            Assert.Equal("Филиал в Твери", copy.Get<SimpleEdit>("НаименованиеФилиала$1").EditValue);
            Assert.Equal("Тула, ул. Ленина, 1", copy.Get<SimpleEdit>("АдресФилиала$2").EditValue);

            var grid = copy.Get<Grid>("ТаблицаПоказателей");
            Assert.Equal("Расходы", grid.Data.Rows[1][0].ToString());
            // The grid cell is parsed with ConvertToDoubleGl, so the check does not depend on how
            // the number is written as text.
            Assert.Equal(1400.75, Utils.Utils.ConvertToDoubleGl(grid.Data.Rows[2][1].ToString()));

            var people = copy.Get<GridAddedRow>("ТаблицаРаботников").Data;
            Assert.Equal(2, people.Rows.Count);
            Assert.Equal(new object[] { "Иванов И.И.", new DateTime(1980, 5, 17), 55000.5, 12L, true, "01" }, people.Rows[0].ItemArray);
            Assert.Equal(false, people.Rows[1]["Штатный"]);

            var meta = copy.Get<MetaGrid>("СоставнаяТаблица");
            // Tables of the meta grid hold a Grid first and a GridAddedRow second, so each is cast
            // to its own kind.
            Assert.Equal("77", ((Grid)meta.Tables[0]).Data.Rows[0][0].ToString());
            Assert.Equal("примечание", ((GridAddedRow)meta.Tables[1]).Data.Rows[0][0]);
        }

        [Fact]
        public void PageIsWrittenAndReadAlone()
        {
            var filled = SampleModel.Filled();
            var title = filled.Get<Page>("Титул");
            string file = PrintingAnswers.Temp(".xtdd");
            // Only the page "Титул" is written, so fields on other pages must stay empty after it
            // is read back.
            new XtddSerializer().Serialize(XmlWriter.Create(file), title, filled.SerialaizerConfig);

            var fresh = SampleModel.Load();
            // Meta-control handlers must be set up, and the static config set to the fresh
            // report's config, before a page is read into it.
            fresh.InitSouceMetaControlHandler();
            XtddSerializer.config = fresh.SerialaizerConfig;
            new XtddSerializer().Deserialize(file, fresh.Get<Page>("Титул"));
            // The /proc fd listing shows the files this process holds open; the file's absence
            // there shows the reader has closed it.
            Assert.DoesNotContain(file, PrintingAnswers.Run("ls", "-l /proc/" + System.Diagnostics.Process.GetCurrentProcess().Id + "/fd"));

            Assert.Equal("ООО \"Пример\"", fresh.Get<SimpleEdit>("ПолноеНаименованиеОрганизации").EditValue);
            Assert.Equal("1027700132195", fresh.Get<SimpleEdit>("ОГРН1").EditValue);
            Assert.Equal("Первая строка\r\nВторая строка", fresh.Get<MemoEdit>("Комментарий").EditValue);
            // This field is not on the page that was written, so it stays null.
            Assert.Null(fresh.Get<SimpleEdit>("РегНомерСтраховщика").EditValue);
        }

        [Fact]
        public void OlderModelVersionReaderLoadsTheReport()
        {
            ScanModels();
            string file = Save(SampleModel.Filled());

            var older = SampleModel.Load();
            var current = SampleModel.Load();
            // The older reader takes its reports and config from static fields, so all of them are
            // set before Deserialize runs.
            DeSerializer.EditorViewSerializer.oldReport = older;
            DeSerializer.EditorViewSerializer.newReport = current;
            var reader = new DeSerializer.EditorViewSerializer();
            DeSerializer.EditorViewSerializer.config = older.SerialaizerConfig;
            // Whitespace and comments are skipped, and MoveToContent puts the reader on the root
            // element before Deserialize reads it.
            var xml = XmlReader.Create(file, new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true });
            xml.MoveToContent();
            reader.Deserialize(xml, older, file);

            Assert.Equal("7707083893", older.Get<SimpleEdit>("ИНН1").EditValue);
            Assert.Equal(true, older.Get<SimpleEdit>("ЯвляетсяЭмитентом").EditValue);
            Assert.Equal("Филиал в Твери", older.Get<SimpleEdit>("НаименованиеФилиала$1").EditValue);
            Assert.Equal(2, older.Get<GridAddedRow>("ТаблицаРаботников").Data.Rows.Count);
            // The reader records each control's parents in controlParentsList, keyed by control
            // name.
            Assert.Contains(DeSerializer.EditorViewSerializer.controlParentsList, d => d.ContainsKey("ОтчетнаяДата"));

            // the reader's own entry point finds the model by the file, empty memo and rich text elements read past
            DeSerializer.EditorViewSerializer.newReport = null;
            // PrintingAnswers answers any modal window that comes up while the file is being read.
            using (new PrintingAnswers())
                current = new DeSerializer.EditorViewSerializer().Deserialize(EmptyNotesFile(), (EditorMediator)null);
            // An empty memo element is read as null, not as an empty string.
            Assert.Null(current.Get<MemoEdit>("Комментарий").EditValue);
            Assert.Equal(2, current.Get<GridAddedRow>("ТаблицаРаботников").Data.Rows.Count);
        }

        [Fact]
        public void DependentControlCopiesItsSourceValue()
        {
            var report = SampleModel.Filled();
            // The dependent controls are registered before the source field is changed; the new
            // value is then checked on the dependent field.
            EditorMediator.dependantControls.Init(report);

            report.Get<SimpleEdit>("ПолноеНаименованиеОрганизации").EditValue = "АО \"Новое\"";

            Assert.Equal("АО \"Новое\"", report.Get<SimpleEdit>("НаименованиеДляПодписи").EditValue);
        }
    }
}
