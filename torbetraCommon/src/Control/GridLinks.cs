/*
 * Печать таблиц отчёта без шаблона: таблица (Grid), таблица с добавляемыми строками (GridAddedRow),
 * группа добавляемых страниц (GridAddedPage) и блок подписи в конце отчёта.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using DevExpress.XtraPrinting;
using Link = DevExpress.XtraPrinting.Link;
using torbetra.Common.ControlModel;

namespace torbetra.Common.Control
{
    /// <summary>
    /// Таблица (Grid): заголовки колонок и строки из Data; значения ячеек по их типу
    /// </summary>
    public class GridLink : Link
    {
        Grid grid;
        Font font;
        /// <summary>
        /// Passed to DrawTable as its fill flag: true stretches the table to the page width.
        /// </summary>
        bool calcOptimal;

        public GridLink(Grid grid, Font font, bool calcOptimal)
        {
            this.grid = grid;
            this.font = font;
            this.calcOptimal = calcOptimal;
        }

        /// <summary>
        /// Высота строки: наибольшая высота текста ячеек при заданной ширине колонок
        /// </summary>
        public static float getMaxRowHeight(BrickGraphics graph, DataRow row, float[] columnwidth)
        {
            // The height of a space is the least a row gets, even when every cell is empty.
            float height = graph.MeasureString(" ").Height;
            // Stops at whichever is shorter, the column widths or the row's items.
            for (int i = 0; i < columnwidth.Length && i < row.ItemArray.Length; i++)
            {
                // The width is cut to an integer before the text is measured with wrapping.
                SizeF size = graph.MeasureString(row[i].ToString(), (int)columnwidth[i]);
                if (size.Height > height)
                    height = size.Height;
            }
            // Four points of padding: a tallest cell measuring 30 gives a row of 34.
            return height + 4;
        }

        protected override void CreateDetail(BrickGraphics graph)
        {
            // Without Data nothing is drawn, not even the header row.
            if (grid.Data == null)
                return;
            string[] captions = grid.Columns.Select(c => c.Caption).ToArray();
            int[] widths = grid.Columns.Select(c => c.WidthColumn).ToArray();
            List<string[]> rows = new List<string[]>();
            for (int r = 0; r < grid.Data.Rows.Count; r++)
            {
                string[] values = new string[captions.Length];
                // Cells beyond Data's columns stay null and print as empty.
                for (int c = 0; c < values.Length && c < grid.Data.Columns.Count; c++)
                {
                    // A cell model is used only where that row and column exist in Rows. Otherwise
                    // the raw value is printed as text.
                    GridCellItem cell = r < grid.Rows.Count && c < grid.Rows[r].Cells.Count ? grid.Rows[r].Cells[c] : null;
                    // Data is indexed by position, so its columns are taken in the order of
                    // Columns.
                    object value = grid.Data.Rows[r][c];
                    values[c] = cell == null
                        ? Convert.ToString(value)
                        : FormatValue(value, cell.Type, cell.FieldFormat, cell.MaxFloatLength, cell.Source);
                }
                rows.Add(values);
            }
            DrawTable(graph, font, captions, widths, rows, calcOptimal);
        }

        /// <summary>Значение ячейки для печати по её типу</summary>
        internal static string FormatValue(object value, GridCellType type, string fieldFormat, int maxFloatLength, DictionaryList source)
        {
            // Null, DBNull and empty text all print as empty.
            if (value == null || value == DBNull.Value)
                return "";
            string text = value.ToString();
            if (text.Length == 0)
                return text;
            switch (type)
            {
                case GridCellType.Double:
                    return Printing.FormatDoubleForPrint(text, fieldFormat, maxFloatLength);
                case GridCellType.Integer:
                    // Integers go through the same number formatter, but without a format or a
                    // length limit.
                    return Printing.FormatDoubleForPrint(text);
                case GridCellType.Date:
                    DateTime date;
                    // A date is parsed with the current culture. Text that does not parse is
                    // printed unchanged, as are Check and List values that fail their conversion.
                    return DateTime.TryParse(text, out date) ? date.ToShortDateString() : text;
                case GridCellType.Check:
                    bool b;
                    // "True" and "False" print as Да and Нет.
                    return bool.TryParse(text, out b) ? (b ? "Да" : "Нет") : text;
                case GridCellType.List:
                    // List values are looked up by code in the source. With no source or no match,
                    // the code itself is printed.
                    DictionaryListItem item = source == null ? null : ReportUtils.GetDictionaryItemDescription(source, text);
                    return item != null ? item.Description : text;
            }
            return text;
        }

        /// <summary>
        /// Рисует таблицу с рамками: строку заголовков и строки значений. Ширины колонок -
        /// пропорции; с fill таблица растягивается на всю ширину страницы, иначе только сжимается до неё.
        /// </summary>
        internal static void DrawTable(BrickGraphics graph, Font font, string[] captions, int[] widths, List<string[]> rows, bool fill)
        {
            // A table with no columns draws nothing.
            if (captions.Length == 0)
                return;
            // Widths of zero or less count as 100. Example: 200, 0, 200 becomes 200, 100, 200,
            // total 500. On a page 400 wide, the scale is 0.8, giving 160, 80, 160. With fill and
            // a page 1000 wide, the scale is 2, giving 400, 200, 400.
            float[] columnwidth = widths.Select(w => (float)(w > 0 ? w : 100)).ToArray();
            float total = columnwidth.Sum();
            float pageWidth = graph.ClientPageSize.Width - 1;
            if (fill || total > pageWidth)
                for (int i = 0; i < columnwidth.Length; i++)
                    columnwidth[i] = columnwidth[i] * pageWidth / total;

            // The untyped table only supplies DataRows for height measuring and drawing; captions
            // and values share its columns.
            DataTable dt = new DataTable();
            foreach (string caption in captions)
                dt.Columns.Add();
            graph.BorderColor = Color.Black;
            graph.BorderWidth = 1;
            float y = 0;
            graph.Font = new Font(font, FontStyle.Bold);
            graph.BackColor = Color.LightGray;
            graph.StringFormat = new BrickStringFormat(new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
            // The header is bold, grey and centred. Each row's height adds to y, so rows stack
            // down the page.
            y += DrawRow(graph, dt.Rows.Add(captions), columnwidth, y);
            graph.Font = font;
            graph.BackColor = Color.Transparent;
            // Body rows go back to the given font, no fill and left alignment.
            graph.StringFormat = new BrickStringFormat(StringAlignment.Near);
            foreach (string[] values in rows)
                y += DrawRow(graph, dt.Rows.Add(values), columnwidth, y);
        }

        static float DrawRow(BrickGraphics graph, DataRow row, float[] columnwidth, float y)
        {
            float height = getMaxRowHeight(graph, row, columnwidth);
            float x = 0;
            for (int i = 0; i < columnwidth.Length; i++)
            {
                // Cells sit side by side at the running x, each bordered on every side.
                graph.DrawString(row[i].ToString(), Color.Black, new RectangleF(x, y, columnwidth[i], height), BorderSide.All);
                x += columnwidth[i];
            }
            return height;
        }
    }

    /// <summary>
    /// Таблица с добавляемыми строками: заголовки колонок и строки из Data
    /// </summary>
    public class GridAddedRowLink : Link
    {
        GridAddedRow grid;
        Font font;
        bool calcOptimal;

        public GridAddedRowLink(GridAddedRow grid, Font font, bool calcOptimal)
        {
            this.grid = grid;
            this.font = font;
            this.calcOptimal = calcOptimal;
        }

        protected override void CreateDetail(BrickGraphics graph)
        {
            if (grid.Data == null)
                return;
            List<string[]> rows = new List<string[]>();
            foreach (DataRow row in grid.Data.Rows)
            {
                string[] values = new string[grid.Columns.Count];
                for (int c = 0; c < values.Length; c++)
                {
                    GridAddedRowColumn column = grid.Columns[c];
                    // A Label column prints its fixed text on every row instead of a value from
                    // Data.
                    object value = column.Type == GridCellType.Label ? column.TextLabel
                        : c < grid.Data.Columns.Count ? row[c] : null;
                    values[c] = GridLink.FormatValue(value, column.Type, column.FieldFormat, column.MaxFloatLength, column.Source);
                }
                rows.Add(values);
            }
            GridLink.DrawTable(graph, font, grid.Columns.Select(c => c.Caption).ToArray(),
                grid.Columns.Select(c => c.WidthColumn).ToArray(), rows, calcOptimal);
        }
    }

    /// <summary>
    /// Группа добавляемых страниц: по строке на страницу, в колонках - значения элементов
    /// страницы, названных в колонках группы (FieldName)
    /// </summary>
    public class GridAddedPageLink : Link
    {
        GridAddedPage grid;
        Font font;
        bool calcOptimal;

        public GridAddedPageLink(GridAddedPage grid, Font font, bool calcOptimal)
        {
            this.grid = grid;
            this.font = font;
            this.calcOptimal = calcOptimal;
        }

        protected override void CreateDetail(BrickGraphics graph)
        {
            List<string[]> rows = new List<string[]>();
            // The first child's name is the template. A page named "Лист$2" under the template
            // "Лист" has the postfix "$2".
            string template = grid.Children.Count > 0 ? grid.Children[0].Name : "";
            foreach (BaseControl page in grid.Pages)
            {
                // Removed pages get no row.
                if ((page as Page) != null && (page as Page).IsRemoved)
                    continue;
                // A page whose name does not start with the template has an empty postfix.
                string postfix = page.Name.StartsWith(template) ? page.Name.Substring(template.Length) : "";
                List<BaseControl> controls = new List<BaseControl>();
                // All descendants of the page are collected, so nested fields can be found.
                ReportUtils.DoAction(page.Children, x => controls.Add(x));
                rows.Add(grid.Columns.Select(column =>
                {
                    // The name with the page's postfix is tried first, then the bare field name.
                    // If neither is found, the cell is empty.
                    BaseControl ctrl = controls.FirstOrDefault(x => x.Name == column.FieldName + postfix)
                        ?? controls.FirstOrDefault(x => x.Name == column.FieldName);
                    return ctrl == null ? "" : Printing.PrintElementContext.GetValueBaseControl(ctrl);
                }).ToArray());
            }
            GridLink.DrawTable(graph, font, grid.Columns.Select(c => c.Caption).ToArray(),
                grid.Columns.Select(c => c.WidthColumn).ToArray(), rows, calcOptimal);
        }
    }

    /// <summary>
    /// Блок подписи в конце отчёта
    /// </summary>
    public class SignLink : Link
    {
        protected override void CreateDetail(BrickGraphics graph)
        {
            graph.Font = new Font("Times New Roman", 11);
            graph.BackColor = Color.Transparent;
            graph.StringFormat = new BrickStringFormat(StringAlignment.Near);
            // One line step is the text height plus 5. The signature line is placed at two steps
            // and the date line at four, leaving blank steps above each.
            float height = graph.MeasureString("Подпись").Height + 5;
            float width = graph.ClientPageSize.Width;
            graph.DrawString("Руководитель  ____________________ / ____________________ /", Color.Black, new RectangleF(0, height * 2, width, height), BorderSide.None);
            graph.DrawString("Дата  «____» ______________ 20___ г.", Color.Black, new RectangleF(0, height * 4, width, height), BorderSide.None);
        }
    }
}
