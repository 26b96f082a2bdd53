// Jobs 8, 9 through the window's menu as the program's start joins it (EditorApp.Start), then the
// print template's branches of the sample model and FormatDoubleForPrint.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using torbetra.Common.ControlModel;
using torbetra.Common.View;
using Xunit;
using Page = torbetra.Common.ControlModel.Page;

namespace torbetra.Common.Tests
{
    /// <summary>
    /// Each test gets a new instance, so the PrintingAnswers timer and the views started by Start
    /// belong to one test only.
    /// </summary>
    public class PrintingTests : EditorWindows
    {
        private readonly PrintingAnswers answers = new PrintingAnswers();

        public override void Dispose()
        {
            // The answering timer is stopped and disposed before the base class disposes the
            // started windows.
            answers.Dispose();
            base.Dispose();
        }

        private EditorView Open(Action<Report> change = null)
        {
            // The models path is saved to the config before the program starts, because the
            // started program reads the config to find the model of the file passed as its
            // argument.
            AppGlobal.Instance.Config.ModelsPath = SampleModel.Dir;
            AppGlobal.Instance.Config.Save();
            return Start(PrintingAnswers.FilledFile(change));
        }

        /// <summary>Exports through the window's menu into a new file and returns its name</summary>
        private string Export(EditorView view, string item, string ext)
        {
            string file = PrintingAnswers.Temp(ext);
            // The file name is queued before the click; the file dialog that the menu item opens
            // takes it from the queue, and the click returns only after the export is done.
            answers.Files.Enqueue(file);
            Menu(view, item);
            // If no file was written, the failure message lists the texts of the message boxes and
            // error windows collected so far.
            Assert.True(File.Exists(file), string.Join("; ", answers.Messages));
            return file;
        }

        [Fact]
        public void Job8_ExportOfAllPagesUsesTheTemplateAndOfTheCurrentPageThePlainLayout()
        {
            var view = Open();

            // The same report is exported in three formats and checked for the same texts, with
            // numbers grouped by a space and a decimal comma.
            string pdf = PrintingAnswers.PdfText(Export(view, "Экспорт в PDF...", ".pdf"));
            string rtf = PrintingAnswers.RtfText(Export(view, "Экспорт в RTF...", ".rtf"));
            string xls = PrintingAnswers.Cells(Export(view, "Экспорт в Excel...", ".xls"));
            foreach (string text in new[] { pdf, rtf, xls })
            {
                Assert.Contains("Полное наименование организации: ООО \"Пример\"", text);
                Assert.Contains("1 400,75", text);
                Assert.Contains("7707083893 / 1027700132195", text);
                Assert.Contains("Тула, ул. Ленина, 1", text);
            }
            // Cells joins cells with " | "; the Replace removes padding that a cell may carry
            // after the separator.
            Assert.Contains("Иванов И.И. | 17.05.1980 | 55 000,5 | Руководитель", xls.Replace("|        ", "| "));
            // PrintingAnswers answers this message box "No", so the exported file is not opened.
            Assert.Contains("Вы хотите открыть этот файл?", answers.Messages);

            // With Selected set, the dialog's "selected section" option is used, and the focused
            // tree node decides which page is exported; that page is laid out plainly, without the
            // title page's fields.
            answers.Selected = true;
            view.tlControls.FocusedNode = SampleModel.Get<Page>(view.Report, "Показатели").tlItem;
            string page = PrintingAnswers.PdfText(Export(view, "Экспорт в PDF...", ".pdf"));
            Assert.Contains("Основные показатели", page);
            Assert.Contains("1 400,75", page);
            Assert.Contains("Специалист", page);
            Assert.DoesNotContain("ООО \"Пример\"", page);
        }

        [Fact]
        public void Job9_PrintShowsThePreviewOfTheTemplateOrOfTheCurrentPage()
        {
            var view = Open();

            // The first print covers the whole report through the template; the second covers only
            // the focused page; each preview is exported to .xls and kept in Previews in that
            // order.
            Menu(view, "Печать...");
            answers.Selected = true;
            view.tlControls.FocusedNode = SampleModel.Get<Page>(view.Report, "Титул").tlItem;
            Menu(view, "Печать...");

            Assert.Equal(2, answers.Previews.Count);
            Assert.Contains("ИНН / ОГРН | 7707083893 / 1027700132195", answers.Previews[0]);
            Assert.Contains("Филиал: Филиал в Твери; адрес:", answers.Previews[0]);
            Assert.Contains("Отчетная дата: 30.09.2026", answers.Previews[1]);
            Assert.DoesNotContain("Основные показатели", answers.Previews[1]);
        }

        [Fact]
        public void TemplateBreaksPagesTurnsLandscapeForItsTablesAndPrintsEachAddedPage()
        {
            var view = Open();
            // Lines a template may hold: bold marks (the last one left open), a row in a larger size,
            // a table row's value from the organisation's data, a cell without a value.
            var items = view.Report.PrintingForm.PrintItems;
            // The last <b> is left open and is printed as it stands, which the check on the second
            // PDF page expects.
            items[0].TextTemplate = "<b>Отчетная дата:</b> {0}\\nИНН: {1}, <b>ОГРН: {2}";
            items[5].PrintItems[1].TextSize = 20;
            // A value starting with # is taken from the organisation's data.
            items[5].PrintItems[2].Values[0] = "#Телефон";
            items[7].PrintTableCollectionItems[0].Rows[3].Cells[0].Value = null;
            // The first added page's group holds a table of added pages before the page's fields; the template prints it too.
            var group = new MetaConrol { Name = "Группа$1" };
            var nested = new GridAddedPage { Name = "Вложенные$1" };
            nested.Children.AddRange(new BaseControl[] { new GridPage { Name = "Вложенная$1" }, new GridPage { Name = "Вложенная$1$1" } });
            group.Children.Add(nested);
            SampleModel.Get<GridAddedPage>(view.Report, "Филиалы").Pages[0].Children.Insert(0, group);
            // This item makes the template print the nested table of added pages.
            items[8].CollectionItems.Add(new PrintItem { ItemType = PrintItemType.CollectionItem, TableName = "Вложенные" });

            string pdf = Export(view, "Экспорт в PDF...", ".pdf");

            // The PDF has five pages, and only the fourth, which holds the tables, is landscape.
            Assert.Equal(new[] { "portrait", "portrait", "portrait", "landscape", "portrait" }, PrintingAnswers.PdfPages(pdf));
            // pdftotext ends each page with a form feed, so splitting on it gives one string per
            // page.
            string[] pages = PrintingAnswers.PdfText(pdf).Split('\f');
            Assert.Contains("ПРИМЕР ОТЧЁТА", pages[0]); // the title page
            Assert.DoesNotContain("Отчетная дата", pages[0]);
            Assert.Contains("30.09.2026", pages[1]);
            Assert.Contains("ИНН: 7707083893, <b>ОГРН: 1027700132195", pages[1]);
            Assert.Contains("Наименование организатора торговли: ПАО Биржа", pages[1]);
            Assert.Contains("Количество работников", pages[2]);
            Assert.Contains("Комментарий: Первая строка", pages[2]);
            Assert.Contains("Организатор торговли", pages[3]);
            Assert.Contains("Петров П.П.", pages[3]);
            Assert.Contains("Филиал: Филиал в Твери; адрес:", pages[4]);
            Assert.Contains("Филиал: ; адрес: Тула, ул. Ленина, 1", pages[4]);

            // A word's box on a page: 1 left, 2 top, 3 right, 4 bottom.
            Func<int, string, int, double> at = (page, word, k) => double.Parse(Regex.Match(PrintingAnswers.Run("pdftotext", "-bbox -f " + page + " -l " + page + " \"" + pdf + "\" -"),
                "xMin=\"([\\d.]+)\" yMin=\"([\\d.]+)\" xMax=\"([\\d.]+)\" yMax=\"([\\d.]+)\">" + word + "<").Groups[k].Value, CultureInfo.InvariantCulture);
            // Box part 2 is the top of "Вид" and part 4 is the bottom of "Сумма", so the later row
            // starts no higher than the larger row ends and the two do not overlap.
            Assert.True(at(3, "Вид", 2) >= at(3, "Сумма", 4)); // the larger row holds its text
            // The columns are kept last to first: the first has 40 of 60 + 40; the workers' second, 20 of 100 from 20, centres the date.
            double left = at(4, "Выручка", 1), width = at(4, "400,75", 3) - left;
            // Offsets are shares of the table's width, measured from the left of "Выручка" to the
            // right of "400,75": the second column starts at 40 of 100, so about 0.40.
            Assert.InRange((at(4, "7707083893", 1) - left) / width, 0.39, 0.41);
            // The date's centre is the mean of its left and right edges: 20 from the left plus
            // half of its 20 is 30 of 100, so about 0.30.
            Assert.InRange(((at(4, "17.05.1980", 1) + at(4, "17.05.1980", 3)) / 2 - left) / width, 0.29, 0.31);
        }

        [Fact]
        public void ElementsAndRowsOfAHiddenBlockAreLeftOut()
        {
            // Setting the flag to false before saving hides the block that depends on it.
            var view = Open(r => SampleModel.Get<SimpleEdit>(r, "ЯвляетсяЭмитентом").EditValue = false);

            Menu(view, "Печать...");

            // Single also checks that exactly one preview was shown.
            string preview = answers.Previews.Single();
            Assert.Contains("ИНН / ОГРН", preview);
            Assert.DoesNotContain("Наименование организатора торговли", preview);
            Assert.DoesNotContain("Организатор торговли", preview);
            Assert.DoesNotContain("ПАО Биржа", preview);
        }

        [Fact]
        public void FormatDoubleForPrintGroupsThousandsAndKeepsTheFieldsDecimals()
        {
            // With no decimals given, the number's own decimals are kept and its thousands are
            // grouped with spaces.
            Assert.Equal("1 234 567", Printing.FormatDoubleForPrint("1234567"));
            Assert.Equal("1 234 567,891", Printing.FormatDoubleForPrint("1234567,891"));
            Assert.Equal("", Printing.FormatDoubleForPrint(""));

            // Two decimals pad "1000,5" to "1 000,50"; the result is trimmed because padded output
            // may carry spaces around it.
            Assert.Equal("1 000,50", Printing.FormatDoubleForPrint("1000,5", null, 2).Trim());
            // Input that is already grouped comes back as written, so three decimals do not pad it
            // here.
            Assert.Equal("1 000,5", Printing.FormatDoubleForPrint("1 000,5", null, 3).Trim());
            // Zero decimals keep every decimal the input has.
            Assert.Equal("1 000,123456789", Printing.FormatDoubleForPrint("1000,123456789", null, 0).Trim());
            // A format string takes precedence over the decimals count and gives no thousands
            // grouping.
            Assert.Equal("1000,50", Printing.FormatDoubleForPrint("1000,5", "0.00", 0));
            // Text that is not a number is returned unchanged.
            Assert.Equal("н/д", Printing.FormatDoubleForPrint("н/д", null, 2));
            Assert.Equal("", Printing.FormatDoubleForPrint(null, null, 2));
        }
    }
}
