/*
 * Редакторы таблиц формы. Значения таблицы лежат в Data модели (у Grid - строка Data на строку
 * таблицы, колонка на колонку, ячейки-надписи держат подпись; у GridAddedRow - колонка Data на
 * колонку таблицы с её типом), значения ячеек Grid - ещё и в EditValue ячеек: по ним считает
 * CalculationHelper. Каждый редактор заносит себя в Utils.dctWorkbook под ключом
 * "[страница]таблица", по которому формулы находят таблицы.
 * Ошибка таблицы - первая ошибка проверочных формул её ячеек (FormulaValidationItem), у таблицы с
 * добавлением строк - первый непустой результат проверочной формулы колонки в DataValidating.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using torbetra.Common.ControlModel;
using torbetra.Common.Validator;
using GridViewColumn = DevExpress.XtraGrid.Columns.GridColumn;

namespace torbetra.Common.Control
{
    public partial class torbetraGrid : XtraUserControl, IGrid
    {
        public Grid model;
        /// <summary>
        /// Re-entry guard. While true, RefreshAllFormulas returns at once, and Data changes only
        /// copy the written value into the cell's EditValue. Without it, each value a formula
        /// writes would mark the report changed and start another recalculation.
        /// </summary>
        private bool calculating;

        public CalculationHelper CalculationHelper { get; private set; }

        public torbetraGrid(Grid grid)
        {
            model = grid;
            CalculationHelper = new CalculationHelper();
            // Data is built only when the model has none, so values already held in Data are kept;
            // new Data starts from label captions and existing EditValues.
            if (model.Data == null) model.Data = TableHelper.NewGridData(model);
            model.gc = new GridControl();
            var view = new GridView();
            model.gc.MainView = view;
            // Model columns and Data columns are paired by position, and the loop stops at the
            // shorter list. With 5 model columns and 4 Data columns, the view gets 4 columns. A
            // width of zero or less falls back to 100.
            for (int i = 0; i < model.Columns.Count && i < model.Data.Columns.Count; i++)
                view.Columns.Add(new GridViewColumn { FieldName = model.Data.Columns[i].ColumnName, Name = model.Columns[i].Name, Caption = model.Columns[i].Caption, Width = model.Columns[i].WidthColumn > 0 ? model.Columns[i].WidthColumn : 100, Visible = true });
            model.gc.DataSource = model.Data;
            // Editing is refused outside the model's rows and cells, and for labels, fixed values
            // and calculated cells.
            model.gc.CellBeginEdit += (s, e) => e.Cancel = !IsEditable(e.RowIndex, e.ColumnIndex);
            // Cancelling validation keeps the user in the cell until the text parses for the
            // cell's type.
            model.gc.CellValidating += (s, e) => e.Cancel = !Fits(e.RowIndex, e.ColumnIndex, e.FormattedValue);
            TableHelper.Place(this, model, model.gc, model.Rows.Count);
            // Configure runs last because registration hands Data to the calculation and
            // subscribes to Data events, so Data and gc must already exist.
            Configure(this);
        }

        /// <summary>
        /// Заносит редактор grid в реестр таблиц и в проверку отчёта, готовит расчёт формул и
        /// связывает значения Data с ячейками модели
        /// </summary>
        public void Configure(torbetraGrid grid)
        {
            TableHelper.Register(model, grid, CalculationHelper);
            // Detaching before attaching means repeated Configure calls leave one handler each
            // instead of running the recalculation once per call.
            model.Data.ColumnChanged -= Data_ColumnChanged;
            model.Data.ColumnChanged += Data_ColumnChanged;
            model.Refreshing -= Model_Refreshing;
            model.Refreshing += Model_Refreshing;
            // The first recalculation fills calculated cells from the values Data holds at start.
            RefreshAllFormulas();
        }

        private bool IsEditable(int row, int column)
        {
            // Negative indexes, such as a header position, and indexes past the model's rows or a
            // row's cells all make the cell read-only.
            if (row < 0 || row >= model.Rows.Count || column < 0 || column >= model.Rows[row].Cells.Count) return false;
            var cell = model.Rows[row].Cells[column];
            return cell.Type != GridCellType.Label && cell.Type != GridCellType.FixedValue && cell.FormulaType != FormulaType.Calculate;
        }

        /// <summary>Значение годится ячейке (пустое - любой), как его пропускает редактор ячейки её типа</summary>
        private bool Fits(int row, int column, object value)
        {
            // Empty or whitespace text is always accepted, as are positions outside the model.
            string text = value == null ? "" : value.ToString().Trim();
            if (text == "" || row >= model.Rows.Count || column >= model.Rows[row].Cells.Count) return true;
            var type = model.Rows[row].Cells[column].Type;
            double number;
            long integer;
            DateTime date;
            // Double cells need a double, Integer cells a long, and Date cells a date; any other
            // type accepts any text. For example, "12.5" is rejected in an Integer cell because
            // long.TryParse fails.
            return type == GridCellType.Double ? double.TryParse(text, out number)
                : type == GridCellType.Integer ? long.TryParse(text, out integer)
                : type != GridCellType.Date || DateTime.TryParse(text, out date);
        }

        /// <summary>Значения Data - в EditValue ячеек</summary>
        private void ReadCells()
        {
            // Both loops stop at the smaller of the model's size and Data's size, so a shape
            // mismatch is skipped rather than indexed.
            for (int r = 0; r < model.Rows.Count && r < model.Data.Rows.Count; r++)
                for (int c = 0; c < model.Rows[r].Cells.Count && c < model.Data.Columns.Count; c++)
                    ReadCell(model.Rows[r].Cells[c], model.Data.Rows[r][c]);
        }

        private static void ReadCell(GridCellItem cell, object value)
        {
            // Labels keep their own caption; Data never overwrites it.
            if (cell.Type == GridCellType.Label) return;
            // Null, DBNull and blank text all become a null EditValue, so formulas see an empty
            // cell. For Integer cells the cast to long drops the fraction, so a converted 7.9
            // becomes 7.
            if (value == null || value == DBNull.Value || value.ToString().Trim() == "")
                cell.EditValue = null;
            else if (cell.Type == GridCellType.Double || cell.Type == GridCellType.CellNumber)
                cell.EditValue = Utils.Utils.ConvertToDoubleGl(value.ToString());
            else if (cell.Type == GridCellType.Integer)
                cell.EditValue = (long)Utils.Utils.ConvertToDoubleGl(value.ToString());
            else
                cell.EditValue = value;
        }

        private void Data_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // The row is located by IndexOf, so a row not in Data gives -1. That row, and any cell
            // outside the model, is ignored.
            int r = model.Data.Rows.IndexOf(e.Row);
            int c = e.Column.Ordinal;
            if (r < 0 || r >= model.Rows.Count || c >= model.Rows[r].Cells.Count) return;
            // During recalculation the value is read from ProposedValue and copied into EditValue,
            // so later formulas in the same pass see results written by earlier ones.
            if (calculating) ReadCell(model.Rows[r].Cells[c], e.ProposedValue);
            else
            {
                // A user edit marks the report changed and recalculates everything. The values
                // this writes come back here while calculating is true, so they only update cells.
                TableHelper.MarkChanged(model);
                RefreshAllFormulas();
            }
        }

        private void Model_Refreshing(object sender, EventArgs e)
        {
            // Refreshing only repaints the grid; no values are reread.
            model.gc.Invalidate();
        }

        public ErrorInfo GetErrorInfo()
        {
            if (model.Data == null) return null;
            for (int r = 0; r < model.Rows.Count && r < model.Data.Rows.Count; r++)
            {
                var cells = model.Rows[r].Cells;
                for (int c = 0; c < cells.Count && c < model.Data.Columns.Count; c++)
                {
                    // Only Validate cells are checked, row by row and left to right. The first
                    // non-empty message is returned as a critical error, and DBNull is passed to
                    // the formula as null.
                    if (cells[c].FormulaType != FormulaType.Validate) continue;
                    object value = model.Data.Rows[r][c];
                    string error = new FormulaValidationItem(cells[c]).Execute(value == System.DBNull.Value ? null : value);
                    if (!string.IsNullOrEmpty(error)) return new ErrorInfo(error, ErrorType.Critical);
                }
            }
            return null;
        }

        /// <summary>Пересчёт формул таблицы: расчётные ячейки и значения для проверки</summary>
        public void RefreshAllFormulas(bool refreshCurCellValue = false)
        {
            // A nested call returns without recalculating and without refreshing the data source;
            // the outer call does both.
            if (calculating) return;
            calculating = true;
            try
            {
                // EditValues are reread from Data before calculating, because CalculationHelper
                // reads the cells rather than Data.
                ReadCells();
                // Each pass gets a fresh CancellationTokenSource, and nothing here cancels it.
                CalculationHelper.UpdateTotal(model.Name, new CancellationTokenSource());
            }
            finally
            {
                // The flag is cleared in finally, so an exception in a formula does not stop later
                // edits from recalculating.
                calculating = false;
            }
            if (model.gc != null) model.gc.RefreshDataSource();
        }

        protected override void Dispose(bool disposing)
        {
            // Unregister removes the registry entry only if it still points at this editor.
            if (disposing) TableHelper.Unregister(model, this);
            base.Dispose(disposing);
        }
    }

    public partial class torbetraGridAddedRow : XtraUserControl, IGrid
    {
        public GridAddedRow model;
        public GridView gv;
        private bool calculating;

        public CalculationHelper CalculationHelper { get; private set; }

        public torbetraGridAddedRow(GridAddedRow grid)
        {
            model = grid;
            CalculationHelper = new CalculationHelper();
            if (model.Data == null)
            {
                model.Data = new DataTable();
                // Data gets one column per model column, named by the column's Name.
                foreach (var column in model.Columns) model.Data.Columns.Add(new DataColumn(column.Name, column.GetType()));
            }
            grid.gc = new GridControl();
            gv = new GridView();
            grid.gc.MainView = gv;
            // Grid columns are matched to Data by name, and model columns missing from Data get no
            // grid column.
            foreach (var column in model.Columns.Where(c => model.Data.Columns.Contains(c.Name)))
                gv.Columns.Add(new GridViewColumn { FieldName = column.Name, Name = column.Name, Caption = column.Caption, Width = column.WidthColumn > 0 ? column.WidthColumn : 100, Visible = true });
            grid.gc.DataSource = model.Data;
            grid.gc.CellBeginEdit += (s, e) =>
            {
                // The model column is found through the grid column's DataPropertyName; with no
                // match, editing is cancelled. A calculated column is read-only only when it has
                // formula text, while counters and labels are always read-only.
                var column = e.ColumnIndex >= 0 ? model.Columns.FirstOrDefault(c => c.Name == grid.gc.Columns[e.ColumnIndex].DataPropertyName) : null;
                e.Cancel = column == null || column.Type == GridCellType.Label || column.IsCounter || (column.FormulaType == FormulaType.Calculate && !string.IsNullOrEmpty(column.Formulae));
            };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 30 };
            var add = new SimpleButton { Text = "Добавить строку", AutoSize = true };
            var remove = new SimpleButton { Text = "Удалить строку", AutoSize = true };
            add.Click += (s, e) => AddRow();
            remove.Click += (s, e) => { if (grid.gc.CurrentRow != null) RemoveRow(grid.gc.CurrentRow.Index); };
            buttons.Controls.Add(add);
            buttons.Controls.Add(remove);
            // Place sizes the grid for 8 rows; the button panel's 30 pixels are then added to the
            // control's height.
            TableHelper.Place(this, model, grid.gc, 8);
            Controls.Add(buttons);
            Height += buttons.Height;

            // Registration waits until gc and Data exist, because it passes Data to the
            // calculation.
            TableHelper.Register(model, this, CalculationHelper);
            // Every cell change and row deletion goes through Changed, which ignores the changes
            // written during recalculation.
            model.Data.ColumnChanged += (s, e) => Changed();
            model.Data.RowDeleted += (s, e) => Changed();
            RefreshAllFormulas(this);
        }

        public DataTable DataSource
        {
            get { return model.Data; }
        }

        public bool IsMandatoryToFill
        {
            get { return model.IsMandatoryToFill; }
        }

        /// <summary>Добавляет пустую строку в конец таблицы</summary>
        public DataRow AddRow()
        {
            var row = model.Data.NewRow();
            // Label columns start with their fixed text; the other fields keep the column
            // defaults.
            foreach (var column in model.Columns.Where(c => c.Type == GridCellType.Label && model.Data.Columns.Contains(c.Name)))
                row[column.Name] = column.TextLabel;
            model.Data.Rows.Add(row);
            // Changed is called explicitly because no handler here listens for added rows.
            Changed();
            return row;
        }

        /// <summary>Правка таблицы: отчёт изменён, формулы пересчитаны</summary>
        private void Changed()
        {
            // Changes made by the recalculation itself neither mark the report nor start a new
            // pass.
            if (calculating) return;
            TableHelper.MarkChanged(model);
            RefreshAllFormulas(this);
        }

        /// <summary>Удаляет строку index</summary>
        public void RemoveRow(int index)
        {
            // An index outside Data is ignored, for example the -1 of no row.
            if (index < 0 || index >= model.Data.Rows.Count) return;
            // The DataValidating row at the same index goes first, so the remaining result rows
            // stay aligned with Data rows. Removing the Data row raises RowDeleted, which is
            // handled by Changed.
            if (index < model.DataValidating.Rows.Count) model.DataValidating.Rows.RemoveAt(index);
            model.Data.Rows.RemoveAt(index);
            RefreshAllFormulas(this);
        }

        /// <summary>
        /// Первый непустой результат проверочной формулы колонки (DataValidating)
        /// </summary>
        public ErrorInfo GetErrorInfo()
        {
            // DataValidating holds one string per Data row and column, and a non-empty string is
            // an error message. If row 0 is empty and row 1 holds "too large" in a Validate
            // column, that text is returned.
            var validating = model.DataValidating;
            foreach (DataRow row in validating.Rows)
                foreach (var column in model.Columns.Where(c => c.FormulaType == FormulaType.Validate && validating.Columns.Contains(c.Name)))
                {
                    string text = row[column.Name] == System.DBNull.Value ? null : row[column.Name].ToString();
                    if (!string.IsNullOrEmpty(text)) return new ErrorInfo(text, ErrorType.Critical);
                }
            return null;
        }

        /// <summary>Пересчёт формул колонок по всем строкам</summary>
        public void RefreshAllFormulas(object sender, bool refreshCurCellValue = false)
        {
            if (calculating) return;
            calculating = true;
            try
            {
                // строки для результатов проверочных формул - по строкам Data
                var validating = model.DataValidating;
                // Result columns are added as strings for every model column, not only Validate
                // ones. Rows are then matched to Data: with 5 Data rows and 3 result rows, 2 are
                // appended; with 7 result rows, the last 2 are dropped.
                foreach (var column in model.Columns.Where(c => !validating.Columns.Contains(c.Name)))
                    validating.Columns.Add(new DataColumn(column.Name, typeof(string)));
                while (validating.Rows.Count < model.Data.Rows.Count) validating.Rows.Add(validating.NewRow());
                while (validating.Rows.Count > model.Data.Rows.Count) validating.Rows.RemoveAt(validating.Rows.Count - 1);
                // The calculation runs with the guard set, so the values it writes into Data do
                // not re-enter Changed.
                CalculationHelper.UpdateTotalAsync_GridAddedRow(model, new CancellationTokenSource());
            }
            finally
            {
                calculating = false;
            }
            // The view is refreshed after the guard is cleared, once per outermost call.
            if (model.gc != null) model.gc.RefreshDataSource();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) TableHelper.Unregister(model, this);
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Группа страниц, добавляемых пользователем: список добавленных страниц со значениями полей
    /// колонок группы, кнопки добавления и удаления страниц. Новые страницы появляются в дереве.
    /// </summary>
    public partial class torbetraGridAddedPage : XtraUserControl
    {
        public GridAddedPage model;

        public torbetraGridAddedPage(GridAddedPage grid)
        {
            model = grid;
            // The list is read-only and selects whole rows; pages are added and removed only with
            // the buttons.
            grid.gc = new GridControl { ReadOnly = true, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
            RefreshPages();

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 30 };
            var add = new SimpleButton { Text = "Добавить страницу", AutoSize = true };
            var remove = new SimpleButton { Text = "Удалить страницу", AutoSize = true };
            add.Click += (s, e) => AddPage();
            remove.Click += (s, e) => { if (grid.gc.CurrentRow != null) RemovePage(grid.gc.CurrentRow.Index); };
            buttons.Controls.Add(add);
            buttons.Controls.Add(remove);
            // Place sizes the list for 6 rows before the button panel's height is added.
            TableHelper.Place(this, model, grid.gc, 6);
            Controls.Add(buttons);
            Height += buttons.Height;
        }

        /// <summary>Добавляет страницу в конец группы; дерево показывает её под страницей группы</summary>
        public BaseControl AddPage()
        {
            // The current node is set before NewPage so the new page lands under the group's page
            // in the tree; without a tree item the current node is left unchanged.
            if (model.ParentPage != null && model.ParentPage.tlItem != null) Utils.Utils.CurrentNode = model.ParentPage.tlItem;
            var page = model.NewPage();
            RefreshPages();
            return page;
        }

        /// <summary>Удаляет добавленную страницу index (0 - первая добавленная)</summary>
        public void RemovePage(int index)
        {
            var pages = model.Pages;
            // The index counts only the added pages, and an index outside them is ignored.
            if (index < 0 || index >= pages.Count) return;
            // The page removes itself; the list is then rebuilt from what remains in Pages.
            pages[index].Remove();
            RefreshPages();
        }

        /// <summary>Data группы: строка на добавленную страницу, значения полей колонок</summary>
        public void RefreshPages()
        {
            // Each call builds a new table and a new view, so the list always reflects Pages and
            // old rows are never patched.
            var dt = new DataTable();
            dt.Columns.Add("Страница");
            foreach (var column in model.Columns) dt.Columns.Add(column.FieldName);
            foreach (var page in model.Pages)
            {
                var row = dt.NewRow();
                row[0] = page.Caption;
                // A child fills the cell only when its name belongs to a group column and its
                // field name is a column of the table; fields with no such child stay empty.
                ReportUtils.DoAction(page.Children, x =>
                {
                    string field = Utils.Utils.GetFieldName(x.Name ?? "");
                    if (ReportUtils.IsNameInColumn(model, x.Name ?? "") && dt.Columns.Contains(field)) row[field] = x.Text;
                });
                dt.Rows.Add(row);
            }
            model.Data = dt;
            var view = new GridView();
            view.Columns.Add(new GridViewColumn { FieldName = "Страница", Name = "Страница", Caption = "Страница", Width = 150, Visible = true });
            foreach (var column in model.Columns)
                view.Columns.Add(new GridViewColumn { FieldName = column.FieldName, Name = column.FieldName, Caption = string.IsNullOrEmpty(column.Caption) ? column.FieldName : column.Caption, Width = column.WidthColumn > 0 ? column.WidthColumn : 150, Visible = true });
            model.gc.MainView = view;
            model.gc.DataSource = dt;
        }
    }

    /// <summary>
    /// Составная таблица: её таблицы одна под другой, каждая в своём редакторе
    /// </summary>
    public partial class torbetraMetaGrid : XtraUserControl
    {
        public torbetraMetaGrid(MetaGrid grid)
        {
            int top = 0;
            if (!grid.HideCaption)
            {
                // The caption is at least 100 wide, and the first table starts under its 20
                // pixels.
                var caption = new LabelControl { Text = grid.Caption, AutoSize = false, Left = 0, Top = 0, Width = Math.Max(grid.WidthCaption, 100), Height = 20 };
                Controls.Add(caption);
                top = caption.Height;
            }
            int width = 0;
            foreach (var table in grid.Tables)
            {
                System.Windows.Forms.Control editor = null;
                // Only Grid and GridAddedRow tables get an editor; other kinds are skipped and
                // take no space.
                if (table is Grid) editor = new torbetraGrid(table as Grid);
                else if (table is GridAddedRow) editor = new torbetraGridAddedRow(table as GridAddedRow);
                if (editor == null) continue;
                editor.Top = top;
                editor.Left = 0;
                // Tables are stacked by height. With a 20-pixel caption and tables of 150 and 200,
                // they start at 20 and 170, and the total height is 370.
                top += editor.Height;
                width = Math.Max(width, editor.Width);
                Controls.Add(editor);
            }
            // The width is that of the widest editor, but at least 100.
            Size = new Size(Math.Max(width, 100), top);
        }
    }

    /// <summary>Общее для редакторов таблиц</summary>
    internal static class TableHelper
    {
        /// <summary>Ключ таблицы в Utils.dctWorkbook: [страница]имя</summary>
        public static string Key(BaseGrid grid)
        {
            // A grid "T" on page "P1" gives "[P1]T"; a grid with no page gives "[]T".
            return string.Format("[{0}]{1}", grid.GridPage, grid.Name);
        }

        /// <summary>
        /// Заносит редактор таблицы в реестр таблиц, в расчёт формул и в проверку отчёта
        /// </summary>
        public static void Register(BaseGrid grid, IGrid editor, CalculationHelper calculation)
        {
            // GridPage is set before Key is built, so the key uses the current parent page name.
            grid.GridPage = grid.ParentPage == null ? "" : grid.ParentPage.Name;
            calculation.AddToCollection(grid, grid.Data);
            // The indexer overwrites any editor already under this key, so the latest registration
            // wins.
            Utils.Utils.dctWorkbook[Key(grid)] = editor;
            // Only grids whose root is a Report take part in the report's validation.
            if (grid.Root is Report) ValidationCollection.AddGrid(editor, grid);
        }

        public static void Unregister(BaseGrid grid, object editor)
        {
            object registered;
            string key = Key(grid);
            // The reference comparison keeps an older editor, disposed after a newer one took the
            // same key, from removing the newer entry.
            if (Utils.Utils.dctWorkbook.TryGetValue(key, out registered) && registered == editor)
                Utils.Utils.dctWorkbook.Remove(key);
        }

        /// <summary>Правка элемента (поля, таблицы) отмечает отчёт изменённым</summary>
        public static void MarkChanged(BaseControl control)
        {
            // Controls outside a Report are not marked.
            var report = control.Root as Report;
            if (report != null) report.ReportChange = true;
        }

        /// <summary>Data таблицы с постоянными строками: надписи - подписи ячеек, остальное пусто</summary>
        public static DataTable NewGridData(Grid grid)
        {
            var dt = new DataTable();
            foreach (var column in grid.Columns) dt.Columns.Add(column.Name);
            foreach (var row in grid.Rows)
                dt.Rows.Add(row.Cells.Take(dt.Columns.Count).Select(c => c.Type == GridCellType.Label ? c.Caption : (c.EditValue ?? DBNull.Value)).ToArray());
            // AcceptChanges makes the initial values the unchanged baseline.
            dt.AcceptChanges();
            return dt;
        }

        /// <summary>Подпись таблицы над самой таблицей, размеры из модели</summary>
        public static void Place(UserControl owner, BaseGrid model, GridControl gc, int rows)
        {
            int top = 0;
            // No caption is drawn when the caption is hidden or when Meta_Table is set.
            if (!model.HideCaption && !model.Meta_Table)
            {
                // A negative Interval adds nothing to the caption's 20-pixel height.
                var caption = new LabelControl { Text = model.Caption, AutoSize = false, Left = 0, Top = 0, Width = Math.Max(model.WidthCaption, 100), Height = 20 + Math.Max(model.Interval, 0) };
                owner.Controls.Add(caption);
                top = caption.Height;
            }
            gc.Left = 0;
            gc.Top = top;
            gc.Width = model.WidthGrid > 0 ? model.WidthGrid : 600;
            // The default height is a header of at least 24, plus 22 per row with at least one
            // row, plus 4. A header of 0 with 8 rows gives 24 + 176 + 4 = 204.
            gc.Height = model.HeightGrid > 0 ? model.HeightGrid : Math.Max(model.HeightHeaderGrid, 24) + 22 * Math.Max(rows, 1) + 4;
            owner.Controls.Add(gc);
            // The owner is sized to fit exactly the caption and the grid.
            owner.Size = new Size(gc.Width, top + gc.Height);
        }
    }
}
