// Tables and formulas: the table editors over the sample model's tables, values saved to .xtdd and
// read back; CalculationHelper's rules over tables made here; sections, CSV, the 550-P import and
// attachments through the editor's window as its start joins it, the dialogs answered.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using torbetra.Common.Control;
using torbetra.Common.ControlModel;
using torbetra.Common.Mediator;
using torbetra.Common.View;
using Xunit;
using Page = torbetra.Common.ControlModel.Page;
using XtddSerializer = torbetra.Common.Mediator.EditorViewSerializer;

namespace torbetra.Common.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so each test gets its
    /// own captured setting.
    /// </summary>
    public class TablesTests : IDisposable
    {
        /// <summary>
        /// Read at construction, before any Start in the test overwrites it.
        /// </summary>
        private readonly string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public void Dispose()
        {
            // Puts back the value Start replaced; if it was unset, null removes the variable
            // again.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }

        [Fact]
        public void Job3_TableValuesLandInTheModelFollowFormulasAndTravelInTheXtdd()
        {
            string dir = TempDir();
            string saved = Path.Combine(dir, "таблицы.xtdd");
            using (var answers = new Answers())
            {
                // The report is saved to a temp .xtdd first, and the window opens that file the
                // way a user's start would, on the Показатели page.
                var view = Start(SaveReport(Fresh(), dir), "Показатели");
                var page = view.CurrentPage;
                var gridEditor = Editor<torbetraGrid>(view, page);
                var grid = gridEditor.model;
                // Writing rows 0 and 1 of the data table drives the formula of row 2: 1000,5 +
                // 400,25 gives the double 1400.75 in the model cell and the string "1400,75" back
                // in the table.
                grid.Data.Rows[0][1] = "1000,5";
                grid.Data.Rows[1][1] = "400,25";
                Assert.Equal(1400.75, grid.Rows[2].Cells[1].EditValue);
                Assert.Equal("1400,75", grid.Data.Rows[2][1]);

                var rowsEditor = Editor<torbetraGridAddedRow>(view, page);
                // AddRow returns the new DataRow; removing index 1 drops the middle row "Лишний",
                // so two rows are left.
                rowsEditor.AddRow()[0] = "Иванов И.И.";
                rowsEditor.AddRow()[0] = "Лишний";
                rowsEditor.AddRow()[0] = "Петров П.П.";
                rowsEditor.RemoveRow(1);
                Assert.Equal(2, rowsEditor.gv.RowCount);

                var meta = Editor<torbetraMetaGrid>(view, page);
                // Single throws unless the composite editor holds exactly one child of each table
                // kind.
                meta.Controls.OfType<torbetraGrid>().Single().model.Data.Rows[0][0] = "77";
                meta.Controls.OfType<torbetraGridAddedRow>().Single().AddRow()[0] = "примечание";

                var branches = SampleModel.Get<GridAddedPage>(view.Report, "Филиалы");
                // The branch table's page is shown first, because Editor looks only among the
                // controls of the page the view has built.
                view.ShowPage(branches.ParentPage);
                var pagesEditor = Editor<torbetraGridAddedPage>(view, branches.ParentPage);
                // Three pages added and index 2 removed leave two, and each of them must still
                // have a visible tree node.
                pagesEditor.AddPage();
                pagesEditor.AddPage();
                pagesEditor.AddPage();
                pagesEditor.RemovePage(2);
                Assert.Equal(2, branches.Pages.Count);
                Assert.All(branches.Pages, p => Assert.True(p.tlItem != null && p.tlItem.Visible));
                // The field of the second branch page reaches row 1 of branches.Data only after
                // RefreshPages.
                SampleModel.Get<SimpleEdit>(view.Report, "НаименованиеФилиала$2").EditValue = "Филиал в Туле";
                pagesEditor.RefreshPages();
                Assert.Equal("Филиал в Туле", branches.Data.Rows[1]["НаименованиеФилиала"]);

                // The path is queued before the menu runs; the Answers timer puts it into the Save
                // As dialog while that dialog is modal.
                answers.Paths.Enqueue(saved);
                Menu(view, "Сохранить как...");
                view.Close();
            }

            // Read back with no mediator, so only the saved file is checked and not the window's
            // state.
            var copy = new XtddSerializer().Deserialize(saved, (EditorMediator)null);
            var gridCopy = SampleModel.Get<Grid>(copy, "ТаблицаПоказателей");
            // The saved cell holds text, so it is parsed back with ConvertToDoubleGl before
            // comparing.
            Assert.Equal(1400.75, Utils.Utils.ConvertToDoubleGl(gridCopy.Data.Rows[2][1].ToString()));
            Assert.Equal(new[] { "Иванов И.И.", "Петров П.П." }, SampleModel.Get<GridAddedRow>(copy, "ТаблицаРаботников").Data.Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal("Филиал в Туле", SampleModel.Get<SimpleEdit>(copy, "НаименованиеФилиала$2").EditValue);
            var metaCopy = SampleModel.Get<MetaGrid>(copy, "СоставнаяТаблица");
            Assert.Equal(77, Utils.Utils.ConvertToDoubleGl(((Grid)metaCopy.Tables[0]).Data.Rows[0][0].ToString()));
            Assert.Equal("примечание", ((GridAddedRow)metaCopy.Tables[1]).Data.Rows[0][0]);
        }

        [Fact]
        public void Job3_ValuesTypedIntoAFixedTableAreCommittedWithEnterAndSavedWithTheirTotal()
        {
            string saved = Path.Combine(TempDir(), "введено.xtdd");
            using (var answers = new Answers())
            {
                var view = Start(SaveReport(Fresh(), TempDir()), "Показатели");
                var gc = SampleModel.Get<Grid>(view.Report, "ТаблицаПоказателей").gc;
                // Run takes steps in order. The click makes cell (column 1, row 0) current, and
                // each ENTER commits and moves down, so after two entries CurrentCellAddress is X
                // = 1, Y = 2.
                EditorWindows.Run(view, Click(gc, 1, 0), "1000,5{ENTER}400,25{ENTER}",
                    (Action)(() => Assert.Equal(new System.Drawing.Point(1, 2), gc.CurrentCellAddress)),
                    (Action)(() => answers.Paths.Enqueue(saved)), (Action)(() => Menu(view, "Сохранить как...")));
            }
            var grid = SampleModel.Get<Grid>(new XtddSerializer().Deserialize(saved, (EditorMediator)null), "ТаблицаПоказателей");
            // The total row is saved as well, computed from the two typed values.
            Assert.Equal(new object[] { "1000,5", "400,25", "1400,75" }, grid.Data.Rows.Cast<DataRow>().Select(r => r[1]));
        }

        [Fact]
        public void Job3_ARowAddedToWorkersIsTypedCellByCellAndTheEnabledSaveWritesIt()
        {
            string dir = TempDir();
            string saved = Path.Combine(dir, "работники.xtdd");
            bool saveEnabled = false;
            using (var answers = new Answers())
            {
                var view = Start(SaveReport(Fresh(), dir), "Показатели");
                var rows = Editor<torbetraGridAddedRow>(view, view.CurrentPage);
                // The add-row button is found by its caption among the editor's controls. TAB
                // moves across name, date, double and integer, and ENTER commits. The date is
                // typed day first.
                EditorWindows.Run(view, (Action)(() => ModalAnswers.All(rows).OfType<Button>().First(b => b.Text == "Добавить строку").PerformClick()),
                    Click(rows.model.gc, 0, 0), "Ivanov{TAB}17.05.1980{TAB}55000,5{TAB}12{ENTER}",
                    (Action)(() => saveEnabled = view.SaveButton.Enabled), (Action)(() => answers.Paths.Enqueue(saved)), (Action)(() => view.SaveButton.PerformClick()));
            }
            Assert.True(saveEnabled);
            var people = SampleModel.Get<GridAddedRow>(new XtddSerializer().Deserialize(saved, (EditorMediator)null), "ТаблицаРаботников");
            // The two columns left untyped come back as DBNull; the typed ones come back as
            // DateTime, double and long.
            Assert.Equal(new object[] { "Ivanov", new DateTime(1980, 5, 17), 55000.5, 12L, DBNull.Value, DBNull.Value }, people.Data.Rows.Cast<DataRow>().Single().ItemArray);
        }

        [Fact]
        public void Job3_ANonNumberTypedIntoADoubleCellIsRefused()
        {
            var view = Start(SaveReport(Fresh(), TempDir()), "Показатели");
            var grid = SampleModel.Get<Grid>(view.Report, "ТаблицаПоказателей");
            bool editing = false;
            // "abc" is not accepted on ENTER, so the cell is still in edit mode when checked; ESC
            // then cancels the edit.
            EditorWindows.Run(view, Click(grid.gc, 1, 0), "abc{ENTER}", (Action)(() => editing = grid.gc.IsCurrentCellInEditMode), "{ESC}");
            Assert.True(editing);
            // The refused text never reaches the data table.
            Assert.Equal(DBNull.Value, grid.Data.Rows[0][1]);
        }

        [Fact]
        public void Job3a_AClearedFixedTableKeepsItsRowsAndCaptionsAndIsSaved()
        {
            string saved = Path.Combine(TempDir(), "очищено.xtdd");
            using (var answers = new Answers())
            {
                var view = Start(SaveReport(SampleModel.Filled(), TempDir()), "Показатели");
                // Clearing the page empties values but keeps the fixed table's three rows.
                Menu(view, "Очистить лист");
                Assert.Equal(3, SampleModel.Get<Grid>(view.Report, "ТаблицаПоказателей").gc.RowCount);
                answers.Paths.Enqueue(saved);
                Menu(view, "Сохранить как...");
                view.Close();
            }
            var grid = SampleModel.Get<Grid>(new XtddSerializer().Deserialize(saved, (EditorMediator)null), "ТаблицаПоказателей");
            // Row captions survive both the clearing and the save.
            Assert.Equal(new object[] { "Выручка", "Расходы", "Итого" }, grid.Data.Rows.Cast<DataRow>().Select(r => r[0]));
            // Only the two input rows are checked to be empty.
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, grid.Data.Rows.Cast<DataRow>().Select(r => r[1]).Take(2));
        }

        [Fact]
        public void Job3_TheInsurerPageUnderAMetaControlFollowsTheOrganizationKindInTheTree()
        {
            // Started with no file; Dialogs answers what Создать asks before the new report
            // exists.
            var view = Start(null, null);
            using (new Dialogs()) Menu(view, "Создать");
            view.ShowPage(SampleModel.Get<Page>(view.Report, "Титул"));
            var node = SampleModel.Get<Page>(view.Report, "СведенияСтраховщика").tlItem;
            // The combo is found by its name among the shown page's controls, and its DevExpress
            // editor is taken so EditValue goes through the control as a user's pick would.
            var kind = (DevExpress.XtraEditors.ComboBoxEdit)ModalAnswers.All(view.GetPage(view.CurrentPage)).OfType<torbetraBaseEdit>().Single(e => e.Name == "ВидОтчитывающейсяОрганизации").Editor;
            var items = kind.Properties.Items.Cast<torbetraComboBoxItem>().ToList();
            // The insurer page's node is hidden for the default kind, shown for ID 6 and hidden
            // again for ID 2.
            Assert.False(node.Visible);
            kind.EditValue = items.Single(i => i.ID == "6");
            Assert.True(node.Visible);
            kind.EditValue = items.Single(i => i.ID == "2");
            Assert.False(node.Visible);
            view.Close();
        }

        /// <summary>A click on the table's cell: it becomes current and the table takes the focus</summary>
        private static Action Click(DataGridView gc, int column, int row) => () =>
        {
            // Returned as a deferred action, so it runs inside EditorWindows.Run once the window
            // is up; setting CurrentCell alone would leave the focus elsewhere.
            gc.CurrentCell = gc[column, row];
            gc.Focus();
        };

        /// <summary>The table editor the window placed on the page</summary>
        private static T Editor<T>(EditorView view, Page page) where T : System.Windows.Forms.Control
        {
            // The first control of type T among those ModalAnswers.All yields for the page's view;
            // the page must already be shown.
            return ModalAnswers.All(view.GetPage(page)).OfType<T>().First();
        }

        // ---- CalculationHelper's rules over tables made here: one column, rows Cell_1..Cell_n ----

        private static Grid Table(Page page, string name, params (string formula, int digits)[] cells)
        {
            // The table has one column "Значение" and rows Row_1..Row_n, each with one Double cell
            // Cell_1..Cell_n. A null formula means FormulaType.None, and digits becomes
            // MaxFloatLength.
            var grid = new Grid { Name = name };
            var column = new GridColumn { Name = "Значение", grid = grid };
            grid.Columns.Add(column);
            for (int i = 0; i < cells.Length; i++)
            {
                var row = new GridRow { Name = "Row_" + (i + 1), Grid = grid };
                row.Cells.Add(new GridCellItem
                {
                    Name = "Cell_" + (i + 1), Type = GridCellType.Double, Grid = grid, Row = row, Column = column,
                    MaxFloatLength = cells[i].digits,
                    FormulaType = cells[i].formula == null ? FormulaType.None : FormulaType.Calculate,
                    FormulaForCalculating = cells[i].formula
                });
                grid.Rows.Add(row);
            }
            // The owning report is page.Root, or the page itself when a Report is passed as the
            // page.
            page.AddChildren(grid, page.Root as Report ?? page as Report);
            return grid;
        }

        private static Page NewPage()
        {
            // dctWorkbook and ReportPages are static, so they are reset for each made report;
            // otherwise tables left by earlier tests would stay visible to formulas.
            Utils.Utils.dctWorkbook.Clear();
            var report = new Report { Name = "Отчет" };
            var page = new Page { Name = "Стр" };
            report.AddChildren(page, report);
            ReportUtils.ReportPages = ReportUtils.GetAllPages(report);
            return page;
        }

        private static object Value(Grid grid, int cell)
        {
            // Cells are numbered from 1 as in the formulas, and the model cell's EditValue is
            // read, not the table's text.
            return grid.Rows[cell - 1].Cells[0].EditValue;
        }

        [Fact]
        public void FormulasSumRangesAndColumnsReferToOtherTablesAndRound()
        {
            var page = NewPage();
            var rows = new GridAddedRow { Name = "Работники" };
            rows.Columns.Add(new GridAddedRowColumn { Name = "Оклад", Type = GridCellType.Double, MaxFloatLength = 1, Grid = rows });
            rows.Columns.Add(new GridAddedRowColumn { Name = "Премия", Type = GridCellType.Double, MaxFloatLength = 1, Grid = rows });
            page.AddChildren(rows, page.Root as Report);
            // The editor is needed for AddRow; the two rows are 100/1 and 250,5/2.
            var rowsEditor = new torbetraGridAddedRow(rows);
            rowsEditor.AddRow().ItemArray = new object[] { 100.0, 1.0 };
            rowsEditor.AddRow().ItemArray = new object[] { 250.5, 2.0 };

            var other = Table(page, "Вторая", (null, 2));
            // Built only for what its constructor does to the model, before other.Data is written.
            new torbetraGrid(other);
            other.Data.Rows[0][0] = "10";

            // With Cell_1..3 = 1, 2,5 and 3, the formulas give: 4: SUM = 6,5; 5: 2,5*3 = 7,5,
            // rounded with 0 digits to 8; 6: 10+1 = 11; 7: Оклад column 100+250,5 = 350,5; 8:
            // reversed range, still 6,5; 9: AVG, no value; 10: column number 2, 1+2 = 3; 11: as 5,
            // 8; 12: MUL 1*2,5*3 = 7,5.
            var grid = Table(page, "Первая",
                (null, 2), (null, 2), (null, 2),
                ("SUM(Cell_1:Cell_3)", 2),
                ("Cell_2*3", 0),
                ("Вторая!Cell_1+Cell_1", 2),
                ("SUM(Работники!$Оклад)", 2),
                ("SUM(Cell_3:Cell_1)", 2),
                ("AVG(Работники!Cell_1:Cell_2)", 2),
                ("SUM(Работники!$2)", 2),
                ("Cell_2*3", 0),
                ("MUL(Cell_1:Cell_3)", 2));
            var editor = new torbetraGrid(grid);
            grid.Data.Rows[0][0] = "1";
            grid.Data.Rows[1][0] = "2,5";
            grid.Data.Rows[2][0] = "3";

            Assert.Equal(6.5, Value(grid, 4));
            Assert.Equal(8.0, Value(grid, 5));
            Assert.Equal(11.0, Value(grid, 6));
            Assert.Equal(350.5, Value(grid, 7));
            // The formula result is also written into the data table as text with a decimal comma.
            Assert.Equal("6,5", grid.Data.Rows[3][0]);
            Assert.Equal(6.5, Value(grid, 8));
            Assert.Null(Value(grid, 9));
            Assert.Equal(3.0, Value(grid, 10));
            Assert.Equal(8.0, Value(grid, 11));

            other.Data.Rows[0][0] = "20";
            // A change in the other table is picked up after RefreshAllFormulas: 20 + 1 = 21.
            editor.RefreshAllFormulas();
            Assert.Equal(21.0, Value(grid, 6));
            grid.Data.Rows[0][0] = "0";
            // With Cell_1 set to 0 the product becomes 0.
            Assert.Equal(0.0, Value(grid, 12));
        }

        [Fact]
        public void IfChoosesItsBranchAndAFailedFormulaLeavesTheCellAlone()
        {
            var page = NewPage();
            // IF picks 200 when Cell_1 = 1 and 100 when it is 3,5. Cell_4 goes from 0 to 3,5*2 =
            // 7. The references to a missing table, the bare comparison and the name shared by two
            // tables all leave their cells without a value.
            var grid = Table(page, "Первая",
                (null, 2),
                ("IF(Cell_1>2,100,200)", 0),
                ("Нет!Cell_1+1", 2),
                ("IF(Cell_1>2,Cell_1*2,0)", 0),
                ("Cell_1>2", 0),
                ("Общая!Cell_1+1", 2));
            // Two pages each get a table named "Общая", so the reference "Общая!Cell_1" has two
            // candidates.
            foreach (var name in new[] { "Стр2", "Стр3" })
            {
                var other = new Page { Name = name };
                (page.Root as Report).AddChildren(other, page.Root as Report);
                new torbetraGrid(Table(other, "Общая", (null, 2)));
            }
            var editor = new torbetraGrid(grid);

            grid.Data.Rows[0][0] = "1";
            Assert.Equal(200.0, Value(grid, 2));
            Assert.Equal(0.0, Value(grid, 4));
            grid.Data.Rows[0][0] = "3,5";
            Assert.Equal(100.0, Value(grid, 2));
            Assert.Equal(7.0, Value(grid, 4));

            Assert.Null(Value(grid, 3));
            // A formula that fails leaves the cell's text DBNull, not an error string.
            Assert.Equal(DBNull.Value, grid.Data.Rows[2][0]);
            Assert.Null(Value(grid, 5));
            Assert.Null(Value(grid, 6));
        }

        [Fact]
        public void RowFormulasOfAnAddedRowTableFollowEachRowAndValidateIt()
        {
            var page = NewPage();
            var rows = new GridAddedRow { Name = "Работники" };
            rows.Columns.Add(new GridAddedRowColumn { Name = "Оклад", Type = GridCellType.Integer, Grid = rows });
            rows.Columns.Add(new GridAddedRowColumn { Name = "Премия", Type = GridCellType.Integer, Grid = rows });
            // Column formulas use $n for column n of the same row: Всего = $1+$2, a check that
            // yields its message unless it gives 'NOP', a product through the table's own name,
            // and a range sum.
            rows.Columns.Add(new GridAddedRowColumn { Name = "Всего", Type = GridCellType.Integer, Grid = rows, FormulaType = FormulaType.Calculate, Formulae = "$1+$2" });
            rows.Columns.Add(new GridAddedRowColumn { Name = "Проверка", Type = GridCellType.String, Grid = rows, FormulaType = FormulaType.Validate, Formulae = "IF($2>$1,'Премия больше оклада','NOP')" });
            rows.Columns.Add(new GridAddedRowColumn { Name = "Произведение", Type = GridCellType.Integer, Grid = rows, FormulaType = FormulaType.Calculate, Formulae = "MUL(Работники!$1,$2)" });
            rows.Columns.Add(new GridAddedRowColumn { Name = "Сумма", Type = GridCellType.Integer, Grid = rows, FormulaType = FormulaType.Calculate, Formulae = "SUM($1:$2)" });
            page.AddChildren(rows, page.Root as Report);
            var editor = new torbetraGridAddedRow(rows);

            var first = editor.AddRow();
            first[0] = 100L;
            first[1] = 20L;
            var second = editor.AddRow();
            second[0] = 10L;
            second[1] = 5L;

            // Rows 100/20 and 10/5 give totals 120 and 15, a product of 2000 and a range sum of
            // 120; both premiums are below the salaries, so there is no error.
            Assert.Equal(120L, first[2]);
            Assert.Equal(15L, second[2]);
            Assert.Equal(2000L, first[4]);
            Assert.Equal(120L, first[5]);
            Assert.Null(editor.GetErrorInfo());

            // Raising the second premium to 50 gives 60, and with 50 > 10 the check's message
            // becomes the error.
            second[1] = 50L;
            Assert.Equal(60L, second[2]);
            Assert.Equal("Премия больше оклада", editor.GetErrorInfo().ErrorText);
            second[0] = 0L;
            // The product follows the changed salary: 0*50 = 0.
            Assert.Equal(0L, second[4]);
        }

        // ---- Through the window: the editor started on a saved report, dialogs answered ----

        /// <summary>
        /// Answers the dialogs the program opens: a file dialog gets the next path and is accepted,
        /// a folder dialog the next path, a message box is answered Yes/OK (or No when told), any
        /// other window (the error form) is closed; the captions seen are kept.
        /// </summary>
        private sealed class Answers : IDisposable
        {
            /// <summary>
            /// A WinForms timer ticks on the UI thread, and its ticks are still handled inside a
            /// modal dialog's own message loop, which is how a dialog that blocks the test's call
            /// gets answered.
            /// </summary>
            private readonly Timer timer = new Timer { Interval = 50 };
            public readonly Queue<string> Paths = new Queue<string>();
            public readonly List<string> Seen = new List<string>();
            public bool SayNo;

            public Answers()
            {
                timer.Tick += (s, e) =>
                {
                    // Snapshotted with ToList because closing forms changes OpenForms during the
                    // loop; the editor window itself is never touched.
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !(f is EditorView)).ToList())
                    {
                        Seen.Add(form.Text);
                        var controls = ModalAnswers.All(form).ToList();
                        var buttons = controls.OfType<Button>().ToList();
                        // Dialogs are recognised by their type's full name. A file dialog has an
                        // editable name combo and a folder dialog a tree; Dequeue throws if the
                        // test queued no path.
                        if (form.GetType().FullName.Contains("CommonDialog"))
                        {
                            var name = controls.OfType<System.Windows.Forms.ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                            var tree = controls.OfType<TreeView>().FirstOrDefault();
                            if (name != null) name.Text = Paths.Dequeue();
                            else if (tree != null) SelectFolder(form, Paths.Dequeue());
                            buttons.First(b => b.Text == "Open" || b.Text == "Save" || b.Text == "OK").PerformClick();
                        }
                        else if (form.GetType().FullName.Contains("MessageBox"))
                            (buttons.FirstOrDefault(b => b.Text == (SayNo ? "No" : "Yes")) ?? buttons.First(b => b.Text == "OK")).PerformClick();
                        else
                            form.Close();
                    }
                };
                timer.Start();
            }

            private static void SelectFolder(Form form, string path)
            {
                // the folder dialog takes its answer from its SelectedPath when accepted
                var dialog = form.GetType().GetField("owner", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(form) as FolderBrowserDialog;
                if (dialog != null) dialog.SelectedPath = path;
            }

            public void Dispose()
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        private static string TempDir() => PrintingAnswers.TempDir();

        private static string SaveReport(Report report, string dir) => PrintingAnswers.Save(report, Path.Combine(dir, "отчет.xtdd"));

        private static Report Fresh() => SampleModel.Fresh();

        /// <summary>The editor started on the file, as EditorApp.Main starts it, showing the page</summary>
        private static EditorView Start(string file, string page)
        {
            // settings of its own (not those of other runs on this machine), the models folder set to the shipped models
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "tables_tests_config_" + System.Diagnostics.Process.GetCurrentProcess().Id));
            AppGlobal.Instance.Config.ModelsPath = SampleModel.Dir;
            // Saved so that EditorApp.Start reads the shipped models folder.
            AppGlobal.Instance.Config.Save();
            // No file means empty arguments, a start without a report.
            var view = EditorApp.Start(file == null ? new string[0] : new[] { file });
            view.Show();
            if (page != null) view.ShowPage(SampleModel.Get<Page>(view.Report, page));
            return view;
        }

        private static void Menu(EditorView view, string item) => EditorWindows.Menu(view, item);

        [Fact]
        public void Job13_PageTablesGoToCsvAndBackIntoAnEmptiedPage()
        {
            string dir = TempDir();
            string csv = Path.Combine(dir, "таблицы.csv");
            using (var answers = new Answers())
            {
                var view = Start(SaveReport(SampleModel.Filled(), dir), "Показатели");
                answers.Paths.Enqueue(csv);
                Menu(view, "Выгрузить таблицы в CSV...");
                // The CSV is read in code page 1251. A page line comes first, and each table line
                // carries name, row count and column count.
                var lines = File.ReadAllLines(csv, System.Text.Encoding.GetEncoding(1251));
                Assert.Equal("Страница;Показатели", lines[0]);
                Assert.Contains("Таблица;ТаблицаРаботников;2;6", lines);

                var grid = SampleModel.Get<Grid>(view.Report, "ТаблицаПоказателей");
                var people = SampleModel.Get<GridAddedRow>(view.Report, "ТаблицаРаботников");
                // The page's tables are emptied so the load alone must bring the values back.
                grid.Data.Rows[0][1] = DBNull.Value;
                people.Data.Rows.Clear();

                answers.Paths.Enqueue(csv);
                Menu(view, "Загрузить таблицы из CSV...");
                Assert.Equal("1000,5", grid.Data.Rows[0][1]);
                Assert.Equal(new object[] { "Иванов И.И.", "Петров П.П." }, people.Data.Rows.Cast<DataRow>().Select(r => r[0]));
                // The typed double of the salary column survives the round trip.
                Assert.Equal(55000.5, people.Data.Rows[0][2]);

                // the rows of a table that is not on the page go nowhere, not into the table before it
                File.WriteAllLines(csv, new[] { lines[0], "Таблица;ТаблицаРаботников;1;6", "CDATA;Сидоров С.С.", "Таблица;Чужая;1;1", "CDATA;Лишний" }, System.Text.Encoding.GetEncoding(1251));
                answers.Paths.Enqueue(csv);
                Menu(view, "Загрузить таблицы из CSV...");
                Assert.Equal(new object[] { "Сидоров С.С." }, people.Data.Rows.Cast<DataRow>().Select(r => r[0]));
                view.Close();
            }
        }

        [Fact]
        public void CsvOfAnotherPageIsRefusedWhenTheUserSaysNoAndAnEmptyTableWritesItsColumns()
        {
            string dir = TempDir();
            string csv = Path.Combine(dir, "таблицы.csv");
            using (var answers = new Answers())
            {
                var view = Start(SaveReport(Fresh(), dir), "Показатели");
                answers.Paths.Enqueue(csv);
                Menu(view, "Выгрузить таблицы в CSV...");
                var lines = File.ReadAllLines(csv, System.Text.Encoding.GetEncoding(1251));
                // An empty table is still written, with 0 rows and its 6 columns.
                int at = Array.IndexOf(lines, "Таблица;ТаблицаРаботников;0;6");
                // The line after it numbers the columns with their names.
                Assert.StartsWith("CDATA;1:ФИО;2:", lines[at + 1]);

                // The file names page Титул while Показатели is shown; the question that follows
                // is answered No, so nothing is loaded.
                File.WriteAllLines(csv, new[] { "Страница;Титул", "Таблица;ТаблицаРаботников;1;6", "CDATA;Чужой" }, System.Text.Encoding.GetEncoding(1251));
                answers.SayNo = true;
                answers.Paths.Enqueue(csv);
                Menu(view, "Загрузить таблицы из CSV...");
                Assert.Empty(SampleModel.Get<GridAddedRow>(view.Report, "ТаблицаРаботников").Data.Rows);
                view.Close();
            }
        }

        [Fact]
        public void Job14_A550PNoticeFillsThePageAndSchemaErrorsGoToTheErrorTable()
        {
            string dir = TempDir();
            string good = Path.Combine(dir, "уведомление.xml");
            string bad = Path.Combine(dir, "ошибка.xml");
            // The good notice has two records, the second without Содержание; the bad one has a
            // non-numeric record number.
            File.WriteAllText(good, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<СообщОтказ_115ФЗ>\n  <Запись><НомерЗаписи>1</НомерЗаписи><Содержание>Отказ</Содержание></Запись>\n  <Запись><НомерЗаписи>2</НомерЗаписи></Запись>\n</СообщОтказ_115ФЗ>\n");
            File.WriteAllText(bad, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<СообщОтказ_115ФЗ>\n  <Запись><НомерЗаписи>1</НомерЗаписи></Запись>\n  <Запись><НомерЗаписи>второй</НомерЗаписи></Запись>\n</СообщОтказ_115ФЗ>\n");
            using (var answers = new Answers())
            {
                var view = Start(SaveReport(Fresh(), dir), "Уведомление550П");
                var records = SampleModel.Get<GridAddedRow>(view.Report, "ERRORS_ES");
                var errors = SampleModel.Get<GridAddedRow>(view.Report, "Таблица_Ошибка");

                answers.Paths.Enqueue(good);
                Menu(view, "Уведомление по 550-П из XML...");
                Assert.Equal(new object[] { "1", "2" }, records.Data.Rows.Cast<DataRow>().Select(r => r["Кол1_ИдентЗаписи"]));
                Assert.Empty(errors.Data.Rows);
                // REZ_ES gets the record count, ES the file's name and SIZE_ES its length in
                // bytes.
                Assert.Equal("2", SampleModel.Get<SimpleEdit>(view.Report, "REZ_ES").EditValue);
                Assert.Equal("уведомление.xml", SampleModel.Get<SimpleEdit>(view.Report, "ES").EditValue);
                Assert.Equal(new FileInfo(good).Length, SampleModel.Get<SimpleEdit>(view.Report, "SIZE_ES").EditValue);

                answers.Paths.Enqueue(bad);
                Menu(view, "Уведомление по 550-П из XML...");
                // The bad notice adds one error row giving the line and position in the file, yet
                // both records are still loaded.
                Assert.Equal("строка 4 - позиция 32", errors.Data.Rows.Cast<DataRow>().Single()["Кол1_Ошибка"]);
                Assert.Equal(new object[] { "1", "второй" }, records.Data.Rows.Cast<DataRow>().Select(r => r["Кол1_ИдентЗаписи"]));

                // a file of another kind is refused after the tables are emptied; the fields stay
                string other = Path.Combine(dir, "другое.xml");
                File.WriteAllText(other, "<?xml version=\"1.0\"?><Другое><НомерЗаписи>7</НомерЗаписи></Другое>");
                answers.Paths.Enqueue(other);
                Menu(view, "Уведомление по 550-П из XML...");
                // A notice of another kind empties the tables and is then refused, while REZ_ES
                // keeps the value from before.
                Assert.Empty(records.Data.Rows);
                Assert.Equal("2", SampleModel.Get<SimpleEdit>(view.Report, "REZ_ES").EditValue);
                view.Close();
            }
        }

        [Fact]
        public void Job12_APageSavedAsASectionLoadsIntoANewReportThatIsSavedToAFileOfItsOwn()
        {
            string dir = TempDir();
            string section = Path.Combine(dir, "раздел.xtdd");
            using (var answers = new Answers())
            {
                var view = Start(SaveReport(SampleModel.Filled(), dir), "Показатели");
                answers.Paths.Enqueue(section);
                Menu(view, "Сохранить раздел...");
                // Сохранить asks for the report's own path, so a second path is queued.
                answers.Paths.Enqueue(Path.Combine(dir, "отчет2.xtdd")); // Сохранить asks for the report's file, not the section's
                Menu(view, "Сохранить");
                view.Close();
                Assert.Contains("ТаблицаПоказателей", File.ReadAllText(section));
                // The section carries the page's table and not a field of the title page.
                Assert.DoesNotContain("ПолноеНаименованиеОрганизации", File.ReadAllText(section));
            }

            // The model's bytes are kept to prove that creating, loading a section and saving
            // leave the model file unchanged.
            byte[] model = File.ReadAllBytes(SampleModel.Path_);
            var created = Start(null, null);
            using (new Dialogs()) Menu(created, "Создать");
            created.ShowPage(SampleModel.Get<Page>(created.Report, "Показатели"));
            string saved = Path.Combine(dir, "новый.xtdd");
            using (var answers = new Answers())
            {
                answers.Paths.Enqueue(section);
                Menu(created, "Загрузить раздел...");
                answers.Paths.Enqueue(saved);
                created.SaveButton.PerformClick();
                created.Close();
            }
            Assert.Equal(model, File.ReadAllBytes(SampleModel.Path_));
            var report = new XtddSerializer().Deserialize(saved, (EditorMediator)null);
            // The new report carries the section's total and its second worker.
            Assert.Equal("1400,75", SampleModel.Get<Grid>(report, "ТаблицаПоказателей").Data.Rows[2][1]);
            Assert.Equal("Петров П.П.", SampleModel.Get<GridAddedRow>(report, "ТаблицаРаботников").Data.Rows[1][0]);
        }

        [Fact]
        public void Job11_AnAttachedFileTravelsInTheXtddIsOpenedSavedElsewhereAndDeleted()
        {
            string dir = TempDir();
            string attached = Path.Combine(dir, "справка.txt");
            File.WriteAllText(attached, "приложение к отчёту");
            string file = SaveReport(SampleModel.Filled(), dir);
            using (var answers = new Answers())
            {
                var view = Start(file, "Титул");
                var mediator = MediatorOf(view);
                answers.Paths.Enqueue(attached);
                // The attach button opens a file dialog answered with the text file, whose name
                // appears in the attachments list.
                view.AttachFileButton.PerformClick();
                Assert.Equal("справка.txt", mediator.lv.Items.Cast<ListViewItem>().Single().Text);
                string saved = Path.Combine(dir, "с вложением.xtdd");
                answers.Paths.Enqueue(saved);
                view.SaveButton.PerformClick();
                view.Close();

                // Reopened from the saved file, so the attachment must have travelled in the
                // .xtdd.
                view = Start(saved, "Титул");
                mediator = MediatorOf(view);
                mediator.lv.Items.Cast<ListViewItem>().Single().Selected = true;
                string elsewhere = TempDir();
                answers.Paths.Enqueue(elsewhere);
                // Saving the selected attachment asks for a folder, answered through SelectFolder,
                // and the file is written there under its own name.
                Invoke(mediator, "menu_save_Click");
                Assert.Equal("приложение к отчёту", File.ReadAllText(Path.Combine(elsewhere, "справка.txt")));

                string opened = Path.Combine(Utils.Config.GetAppPath(), "temp", "справка.txt");
                // Deleted first, so the check below proves that the open command wrote it into the
                // app's temp folder.
                File.Delete(opened);
                Invoke(mediator, "menu_open_Click");
                Assert.Equal("приложение к отчёту", File.ReadAllText(opened));

                Invoke(mediator, "menu_delete_Click");
                // Deleting removes the attachment from both the report and the list.
                Assert.Empty(view.Report.File);
                Assert.Empty(mediator.lv.Items);
                view.Close();
            }
        }

        /// <summary>The mediator the start joined to the window (it handles the window's events)</summary>
        private static EditorMediator MediatorOf(EditorView view)
        {
            // Reads the private AttachFile event field; its delegate's Target is the object
            // subscribed to it, taken as the mediator.
            var handler = (EventHandler)typeof(EditorView).GetField("AttachFile", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(view);
            return (EditorMediator)handler.Target;
        }

        /// <summary>A command of the attachments' context menu, as its item runs it</summary>
        private static void Invoke(EditorMediator mediator, string handler)
        {
            // The private handler is called with a null sender and empty arguments.
            typeof(EditorMediator).GetMethod(handler, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(mediator, new object[] { null, EventArgs.Empty });
        }
    }
}
