/*
 * Builds DevExpress print links that draw tables and text onto a report page through
 * BrickGraphics. Each table link overrides CreateDetail and works in three steps: it precomputes
 * fonts, string formats and background colors per row or per cell, then scales the configured
 * column widths so they fill the printable width, then draws one brick per cell left to right and
 * row by row, advancing a running x and y offset. Row heights come from GridLink.getMaxRowHeight,
 * which measures with the font already set on the graphics. GridAddedRowLinkTemplate turns a
 * GridAddedRow into a DataTable of display values when it is constructed. TextLink splits text on
 * <b> tags into TextLinkItem segments that are drawn one below another.
 */
using torbetra.Common.ControlModel;
using DevExpress.XtraPrinting;
using Link = DevExpress.XtraPrinting.Link;
using System;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

namespace torbetra.Common.Control {
	/// <summary>
	/// Summary description for TableLinkTemplate.
	/// </summary>
	public class TableLinkTemplate : Link
	{
		DataTable dt;
        /// <summary>
        /// Filled in CreateDetail with one entry per DataTable row, so every cell of a row shares
        /// the same font, format and background.
        /// </summary>
        Font[] font;
        float[] columnwidth;
        Color[] backgroundColor;
        BrickStringFormat[] brickSFormat;
        /// <summary>
        /// Supplies the border mode, the two column widths and, through list_table, one formatting
        /// option per table row.
        /// </summary>
        Printing.PrintElementContext item;

		public TableLinkTemplate(Printing.PrintElementContext item, DataTable dt )
		{
            this.item = item;
			this.dt = dt;
		}
        /// <summary>  
        /// Переопредление метода для создания заголовка  
        /// </summary>  
        /// <param name="graph"></param>  
        protected override void CreateReportHeader(DevExpress.XtraPrinting.BrickGraphics graph)
            {
                // Adds no header bricks of its own; only the base behaviour runs.
                base.CreateReportHeader(graph);
            }

        /// <summary>
        /// Maps the print font option to a system family name: Courier and Arial get their own
        /// names and any other value falls back to Times New Roman.
        /// </summary>
        public static string GetFont(PrintingFont font)
        {
            string fontF = string.Empty;
            if (font == PrintingFont.Courier)
               fontF = "Courier New";
            else if (font == PrintingFont.Arial)
                fontF = "Arial";
            else fontF = "Times New Roman";
            return fontF;
        }
          protected override void CreateDetail(BrickGraphics graph)
            {
                // IsNoBorder removes every cell border; otherwise each cell gets a full box.
                BorderSide borders = BorderSide.All;
                if (item.IsNoBorder)
                    borders = BorderSide.None;
                // Only two widths exist, and the draw loop indexes columnwidth by column number,
                // so the table must have at most two columns.
                columnwidth = new float[2];
                columnwidth[0] = item.Option.WidthFirstColumn;
                columnwidth[1] = item.Option.WidthLastColumn;
                // These arrays are sized by the DataTable rows but filled from item.list_table[i],
                // so list_table needs at least as many entries as dt has rows.
                backgroundColor = new Color[dt.Rows.Count];
                font = new Font[dt.Rows.Count];
                brickSFormat = new BrickStringFormat[dt.Rows.Count];
                float containerWidth = columnwidth[0] + columnwidth[1];
                float scale;
                float heigthThisRow;//высота ряда
                float heigthRows=0;
                float widthForStringIndex;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    StringFormat stringFormat = new StringFormat();
                    // Top, Center and Bottom map to Near, Center and Far; any other value keeps
                    // the StringFormat default of Near.
                    switch (item.list_table[i].Option.VAlignment)
                    {
                        case VerticalAlignment.Bottom:
                            stringFormat.LineAlignment = StringAlignment.Far;
                            break;
                        case VerticalAlignment.Center:
                            stringFormat.LineAlignment = StringAlignment.Center;
                            break;
                        case VerticalAlignment.Top:
                            stringFormat.LineAlignment = StringAlignment.Near;
                            break;
                    }
                    stringFormat.Alignment = item.list_table[i].Option.Alignment;
                    brickSFormat[i] = new BrickStringFormat(stringFormat);
                    backgroundColor[i] = item.list_table[i].Option.IsBackGround ? Color.LightGray : Color.Transparent;
                    FontStyle f = FontStyle.Regular;
                    if (item.list_table[i].Option.IsItalic) f = FontStyle.Italic;
                    // Only italic or regular is supported here, and the text size is converted to
                    // an integer before the font is built.
                    font[i] = new Font(GetFont(item.list_table[i].Option.Font), Convert.ToInt32(item.list_table[i].Option.TextSize), f);
                }
                // Example: widths 30 and 70 with a client width of 501 give scale (501 - 1) / 100
                // = 5, so the columns become 150 and 350 and together span the client width minus
                // one unit.
                scale = (graph.ClientPageSize.Width - 1) / containerWidth;
                for (int j = 0; j < columnwidth.Length; j++)
                { 
                    columnwidth[j] = columnwidth[j] * scale;
                }
                graph.BorderColor = Color.Black;
                graph.BorderWidth = 1;
                heigthThisRow = 0;
                heigthRows = 0;

                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    widthForStringIndex = 0;
                    // The row font is set before measuring, so getMaxRowHeight sizes the row with
                    // the same font its cells are drawn in.
                    graph.Font = font[j];
                    heigthThisRow = GridLink.getMaxRowHeight(graph, dt.Rows[j], columnwidth);
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        graph.StringFormat = brickSFormat[j];
                        graph.BackColor = backgroundColor[j];
                        graph.Font = font[j];
                        // Each cell is a separate brick at the running x and y with the row's
                        // height, so all cells of a row line up and share one height.
                        graph.DrawString(dt.Rows[j][i].ToString(), Color.Black, new RectangleF(widthForStringIndex, heigthRows, columnwidth[i], heigthThisRow), borders);
                        widthForStringIndex = widthForStringIndex + columnwidth[i]; //переход к след. колонке               
                    }
                    heigthRows = heigthRows + heigthThisRow; //переход к след. строке
                }
            }
	}

    /// <summary>
    /// Draws a DataTable with per-cell formatting from a PrintTableCollectionItem, with vertical
    /// merging of whole columns and optional horizontal merging of equal neighbouring cells.
    /// item.Columns runs in the reverse of the DataTable's column order: DataTable column i matches
    /// item.Columns[Count - 1 - i]. item.Rows[r].Cells is indexed in DataTable order.
    /// </summary>
    public class TableCollectionLinkTemplate : Link
    {
        DataTable dt;
        /// <summary>
        /// Indexed as [row, DataTable column] and filled from item.Rows and their Cells.
        /// </summary>
        Font[,] font;
        float[] columnwidth;
        BrickStringFormat[,] brickSFormat;
        Color[,] backgroundColor;
        PrintTableCollectionItem item;
        public TableCollectionLinkTemplate(PrintTableCollectionItem item, DataTable dt)
        {
            this.dt = dt;
            this.item = item;
        }
        /// <summary>  
        /// Переопредление метода для создания заголовка  
        /// </summary>  
        /// <param name="graph"></param>  
        protected override void CreateReportHeader(DevExpress.XtraPrinting.BrickGraphics graph)
        {
            base.CreateReportHeader(graph);
        }

        public static string GetFont(PrintingFont font)
        {
            string fontF = string.Empty;
            if (font == PrintingFont.Courier)
                fontF = "Courier New";
            else if (font == PrintingFont.Arial)
                fontF = "Arial";
            else fontF = "Times New Roman";
            return fontF;
        }

        /// <summary>
        /// Builds a detached copy of a row that is used only for height measurement. In merged
        /// columns the text is kept for row index 0 and blanked for later rows, because a merged
        /// column prints its text only in the first row. Example: if a merged column holds a long
        /// text, row 3 is measured as if that cell were empty and is not made taller by text it
        /// never prints. NewRow creates the copy but it is never added to dt.
        /// </summary>
        private DataRow GetDataRowHeight(DataRow dr, int index)
        {
            DataRow copy = dt.NewRow();
            for (int j = 0; j < dt.Columns.Count; j++)
            {
                // DataTable column j maps to item.Columns in reverse order.
                if (item.Columns[dt.Columns.Count - j - 1].IsMerge)
                {
                    if (index == 0)
                    {
                       copy[j] = dr[j]; 
                    }
                    else
                    {
                        copy[j] = "";
                    }
                }
                else copy[j] = dr[j];
            }
            return copy;
        }
        protected override void CreateDetail(BrickGraphics graph)
        {
            columnwidth = new float[item.Columns.Count];
            // These arrays are sized from item rows and columns but read with DataTable row and
            // column indexes, so item must have at least as many rows and columns as dt.
            brickSFormat = new BrickStringFormat[item.Rows.Count, item.Columns.Count];
            backgroundColor = new Color[item.Rows.Count, item.Columns.Count];
            font = new Font[item.Rows.Count, item.Columns.Count];

            float containerWidth = 0, scale;
            for (int i = 0; i < item.Rows.Count; i++)
            {
                // j indexes Cells in DataTable order; each [i, j] slot is written independently,
                // so the descending loop direction does not change the result.
                for (int j = item.Columns.Count - 1; j > -1; j--)
                {

                    StringFormat stringFormat = new StringFormat();
                    switch (item.Rows[i].Cells[j].VAlignment)
                    {
                        case VerticalAlignment.Bottom:
                            stringFormat.LineAlignment = StringAlignment.Far;
                            break;
                        case VerticalAlignment.Center:
                            stringFormat.LineAlignment = StringAlignment.Center;
                            break;
                        case VerticalAlignment.Top:
                            stringFormat.LineAlignment = StringAlignment.Near;
                            break;
                    }
                    stringFormat.Alignment = item.Rows[i].Cells[j].Alignment;
                    brickSFormat[i, j] = new BrickStringFormat(stringFormat);

                    backgroundColor[i, j] = item.Rows[i].Cells[j].IsBackGround ? Color.LightGray : Color.Transparent;

                    FontStyle fs = FontStyle.Regular;
                    // In the first row the style starts from the matching column's configured font
                    // style. The cell's bold and italic flags replace it only when at least one of
                    // them is set, and underline is not applied.
                    if (i == 0)
                    {
                        fs = item.Columns[item.Columns.Count - 1 - j].Font == null ? FontStyle.Regular : item.Columns[item.Columns.Count - 1 - j].Font.Font.Style;
                        if (item.Rows[i].Cells[j].IsItalic && item.Rows[i].Cells[j].IsBold)
                            fs = FontStyle.Bold | FontStyle.Italic;
                        else if (!item.Rows[i].Cells[j].IsItalic && item.Rows[i].Cells[j].IsBold)
                            fs = FontStyle.Bold;
                        else if (item.Rows[i].Cells[j].IsItalic && !item.Rows[i].Cells[j].IsBold)
                            fs = FontStyle.Italic;
                    }
                    else
                    {


                        // Later rows start from Regular and each flag toggles its bit once; every
                        // bit starts clear, so the XOR works as setting it. Example: IsItalic with
                        // IsUnderLine gives Italic | Underline.
                        if (item.Rows[i].Cells[j].IsItalic)
                            fs ^= FontStyle.Italic;
                        if (item.Rows[i].Cells[j].IsBold)
                            fs ^= FontStyle.Bold;
                        if (item.Rows[i].Cells[j].IsUnderLine)
                            fs ^= FontStyle.Underline;
                    }
                    // TextSize is used directly as the em size, without the integer conversion
                    // used in TableLinkTemplate.
                    font[i, j] = new Font(GetFont(item.Rows[i].Cells[j].Font), item.Rows[i].Cells[j].TextSize, fs);
                }
            }
            // i walks forward while j walks backward, which puts columnwidth in DataTable order;
            // item widths [10, 20, 30] become columnwidth [30, 20, 10].
            for (int i = 0, j = item.Columns.Count - 1; j > -1; j--, i++)
            {
                columnwidth[i] = item.Columns[j].Width;
                containerWidth = containerWidth + item.Columns[j].Width;
            }
            // Same scaling as the other templates: the total configured width is stretched or
            // shrunk to the client width minus one unit.
            scale = (graph.ClientPageSize.Width - 1) / containerWidth;
            for (int j = 0; j < columnwidth.Length; j++)
            {
                columnwidth[j] = columnwidth[j] * scale;
            }
            graph.BorderColor = Color.Black;
            graph.BorderWidth = 1;

            float heigthThisRow = 0;
            float height_rows = 0;
            float widthForStringIndex;
            // Every branch that draws with borders assigns it first, so this initial None is never
            // used as is.
            BorderSide borders = BorderSide.None;
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                widthForStringIndex = 0;
                // The whole row is measured with its first cell's font and then gets 5 units of
                // padding; merged-column text in later rows is excluded through GetDataRowHeight.
                graph.Font = font[j, 0];
                heigthThisRow = GridLink.getMaxRowHeight(graph, GetDataRowHeight(dt.Rows[j], j), columnwidth) + 5;
                string nextCellText = string.Empty;
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // In a horizontally merged row, the next cell's text is remembered so it can
                    // be compared with the current cell below.
                    if (item.Rows[j].IsMerge && i + 1 < dt.Columns.Count)
                    {
                        nextCellText = dt.Rows[j][i+1].ToString();
                    }
                    graph.StringFormat = brickSFormat[j, i];
                    graph.BackColor = backgroundColor[j, i];
                    graph.Font = font[j, i];
                    // An invisible column still takes its width and draws an empty, borderless
                    // brick, so the columns after it keep their positions.
                    if (!item.Columns[dt.Columns.Count - 1 - i].IsInVisible)
                    {
                        // A vertically merged column is built from overlapping bricks in the same
                        // rectangle, each with one border side. The top border appears only in the
                        // first row and the bottom only in the last, with side borders in every
                        // row, so the column reads as one tall cell.
                        if (item.Columns[dt.Columns.Count - 1 - i].IsMerge)
                        {
                            List<BorderSide> listBorder = new List<BorderSide>();
                            // Side borders: the first column gets Right, the last gets Left
                            // instead, and middle columns get both. In a single-column table the
                            // last-column test wins, giving Left.
                            listBorder.Add(BorderSide.Right);//начальный стиль

                            if (item.IsHideLines)
                            {
                                //устанавливаются скрытыые границы
                                listBorder[0] = BorderSide.None;
                            }
                            else
                            {
                                if (i == dt.Columns.Count - 1)
                                    listBorder[0] = BorderSide.Left;
                                else if (i > 0 && i < dt.Columns.Count - 1)
                                {
                                    listBorder.Add(BorderSide.Left);
                                }

                            }
                            // Only the first row prints the merged column's text; later rows draw
                            // empty bricks for borders only.
                            if (j == 0)
                            {
                                //в первой строке дорисовывается верх
                                if (item.IsHideLines)
                                    borders = BorderSide.None;
                                else
                                    borders = BorderSide.Top;
                                DrawString(graph, heigthThisRow, dt.Rows[j][i].ToString(), columnwidth[i], widthForStringIndex, height_rows, borders);
                                foreach (BorderSide bs in listBorder)
                                {
                                    DrawString(graph, heigthThisRow, "", columnwidth[i], widthForStringIndex, height_rows, bs);
                                }

                            }
                            else if (j == dt.Rows.Count - 1)
                            {
                                //в последней строке дорисовывается низ
                                if (item.IsHideLines)
                                    borders = BorderSide.None;
                                else
                                    borders = BorderSide.Bottom;
                                DrawString(graph, heigthThisRow, "", columnwidth[i], widthForStringIndex, height_rows, borders);
                                foreach (BorderSide bs in listBorder)
                                {
                                    DrawString(graph, heigthThisRow, "", columnwidth[i], widthForStringIndex, height_rows, bs);
                                }
                            }
                            else
                            {
                                foreach (BorderSide bs in listBorder)
                                {
                                    DrawString(graph, heigthThisRow, "", columnwidth[i], widthForStringIndex, height_rows, bs);
                                }
                            }
                            widthForStringIndex = widthForStringIndex + columnwidth[i];
                        }
                        else
                        {
                            if (item.IsHideLines)
                                borders = BorderSide.None;
                            else
                                borders = BorderSide.All;
                            //объединение ячеек
                            if (item.Rows[j].IsMerge && i + 1 < dt.Columns.Count && nextCellText == dt.Rows[j][i].ToString())
                            {
                                DrawString(graph, heigthThisRow, dt.Rows[j][i].ToString(), columnwidth[i] + columnwidth[i + 1], widthForStringIndex, height_rows, borders);
                                widthForStringIndex = widthForStringIndex + columnwidth[i] + columnwidth[i + 1];
                                //пропускаем столбец из-за объединения с предыдущим 
                                i++;
                            }
                            else
                            {
                                DrawString(graph, heigthThisRow, dt.Rows[j][i].ToString(), columnwidth[i], widthForStringIndex, height_rows, borders);
                                widthForStringIndex = widthForStringIndex + columnwidth[i];
                            }

                        }

                    }
                    else
                    {
                        // Invisible column: empty brick with no border, width still consumed.
                        DrawString(graph, heigthThisRow, "", columnwidth[i], widthForStringIndex, height_rows, BorderSide.None);
                        widthForStringIndex = widthForStringIndex + columnwidth[i]; //переход к след. колонке  

                    }

                }
                height_rows = height_rows + heigthThisRow; //переход к след. строке
            }
        }

        /// <summary>
        /// The argument order is height, text, width, x, y; each call adds one brick with black
        /// text and the given border side.
        /// </summary>
        public void DrawString(BrickGraphics graph, float height, string text, float width, float x, float y, BorderSide borderSide)
        {
            graph.DrawString(text, Color.Black, new RectangleF(x, y, width, height), borderSide);
        }
    }

    /// <summary>
    /// Draws a placeholder table: one row of empty, fully bordered cells 20 units high, one per
    /// item column, using the font passed in.
    /// </summary>
    public class EmptyGridLinkTemplate : Link
    {
        float[] columnwidth;
        PrintTableCollectionItem item;
        Font font;

        public EmptyGridLinkTemplate(PrintTableCollectionItem item, Font font)
        {
            
            this.item = item;
            this.font = font;
        }
        /// <summary>  
        /// Переопредление метода для создания заголовка  
        /// </summary>  
        /// <param name="graph"></param>  
        protected override void CreateReportHeader(DevExpress.XtraPrinting.BrickGraphics graph)
        {
            base.CreateReportHeader(graph);
        }

        
       
        protected override void CreateDetail(BrickGraphics graph)
        {
            columnwidth = new float[item.Columns.Count];
            
            float containerWidth = 0, scale;
            // Widths are read from item.Columns in reverse, as in the other templates, then scaled
            // to the client width.
            for (int i = 0, j = item.Columns.Count - 1; j > -1; j--, i++)
            {
                columnwidth[i] = item.Columns[j].Width;
                containerWidth = containerWidth + item.Columns[j].Width;
            }
            scale = (graph.ClientPageSize.Width - 1) / containerWidth;
            for (int j = 0; j < columnwidth.Length; j++)
            {
                columnwidth[j] = columnwidth[j] * scale;
            }
            graph.BackColor = Color.Transparent;
            graph.Font = font;
            graph.BorderColor = Color.Black;
            graph.BorderWidth = 1;

            float heigthThisRow = 0;
            float height_rows = 0;
            float widthForStringIndex;
            // The loop runs exactly once, producing a single row.
            for (int j = 0; j < 1; j++)
            {
                widthForStringIndex = 0;
                heigthThisRow = 20;
                for (int i = 0; i < item.Columns.Count; i++)
                {
                    graph.DrawString("", Color.Black, new RectangleF(widthForStringIndex, height_rows, columnwidth[i], heigthThisRow), BorderSide.All);
                    widthForStringIndex = widthForStringIndex + columnwidth[i]; //переход к след. колонке        

                }
                height_rows = height_rows + heigthThisRow; //переход к след. строке
            }


        }
    }

    /// <summary>
    /// Prints GridAddedRow data through a DataTable of display values. Formatting comes only from
    /// item.Rows[0] and is applied per column to every printed row.
    /// </summary>
    public class GridAddedRowLinkTemplate : Link
    {
        GridAddedRow grid;
        DataTable dt;
        Font[] font;
        float[] columnwidth;
        BrickStringFormat[] brickSFormat;
        Color[] backgroundColor;
        PrintTableCollectionItem item;
        public GridAddedRowLinkTemplate(GridAddedRow grid, PrintTableCollectionItem pitem)
        {
            // Each construction adds one more listener that writes Debug output to the console.
            System.Diagnostics.TextWriterTraceListener writer = new System.Diagnostics.TextWriterTraceListener(Console.Out);
            System.Diagnostics.Debug.Listeners.Add(writer);
            this.grid = grid;
            item = pitem;
            // The DataTable is built once here, so later changes to the grid's data do not reach
            // the printout unless a new instance is created.
            dt = PrepareDataTableFromGridAddedRow(grid, pitem);
        }
        /// <summary>  
        /// Переопредление метода для создания заголовка  
        /// </summary>  
        /// <param name="graph"></param>  
        protected override void CreateReportHeader(DevExpress.XtraPrinting.BrickGraphics graph)
        {
            base.CreateReportHeader(graph);
        }

        public static string GetFont(PrintingFont font)
        {
            string fontF = string.Empty;
            if (font == PrintingFont.Courier)
                fontF = "Courier New";
            else if (font == PrintingFont.Arial)
                fontF = "Arial";
            else fontF = "Times New Roman";
            return fontF;
        }

        protected override void CreateDetail(BrickGraphics graph)
        {
            columnwidth = new float[item.Columns.Count];
            brickSFormat = new BrickStringFormat[item.Columns.Count];
            backgroundColor = new Color[item.Columns.Count];
            font = new Font[item.Columns.Count];

            float containerWidth = 0, scale;
            // Widths are stored at i (reversed item order), while format, background and font are
            // stored at the cell index j. Drawing column i therefore reads cell i's format with
            // the width of item.Columns[Count - 1 - i].
            for (int i = 0, j = item.Columns.Count - 1; j > -1; j--, i++)
            {

                StringFormat stringFormat = new StringFormat();
                // Requires item.Rows[0] to have at least as many cells as item has columns.
                switch (item.Rows[0].Cells[j].VAlignment)
                {
                    case VerticalAlignment.Bottom:
                        stringFormat.LineAlignment = StringAlignment.Far;
                        break;
                    case VerticalAlignment.Center:
                        stringFormat.LineAlignment = StringAlignment.Center;
                        break;
                    case VerticalAlignment.Top:
                        stringFormat.LineAlignment = StringAlignment.Near;
                        break;
                }
                stringFormat.Alignment = item.Rows[0].Cells[j].Alignment;
                brickSFormat[j] = new BrickStringFormat(stringFormat);

                backgroundColor[j] = item.Rows[0].Cells[j].IsBackGround? Color.LightGray: Color.Transparent;

                // Bold and italic combine; underline is not applied in this template.
                FontStyle fs = FontStyle.Regular;
                if (item.Rows[0].Cells[j].IsItalic && item.Rows[0].Cells[j].IsBold)
                    fs = FontStyle.Bold | FontStyle.Italic;
                else if (!item.Rows[0].Cells[j].IsItalic && item.Rows[0].Cells[j].IsBold)
                     fs = FontStyle.Bold;
                else if (item.Rows[0].Cells[j].IsItalic && !item.Rows[0].Cells[j].IsBold)
                    fs = FontStyle.Italic;
                font[j] = new Font(GetFont(item.Rows[0].Cells[j].Font), item.Rows[0].Cells[j].TextSize, fs);
                columnwidth[i] = item.Columns[j].Width;
                 containerWidth = containerWidth + item.Columns[j].Width;
            }
            scale = (graph.ClientPageSize.Width - 1) / containerWidth;
            for (int j = 0; j < columnwidth.Length; j++)
            {
                columnwidth[j] = columnwidth[j] * scale;
            }
            graph.BorderColor = Color.Black;
            graph.BorderWidth = 1;

            float heigthThisRow = 0;
            float height_rows = 0;
            float widthForStringIndex;
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                widthForStringIndex = 0;
                // The row height is measured with the first column's font.
                graph.Font = font[0];
                heigthThisRow = GridLink.getMaxRowHeight(graph, dt.Rows[j], columnwidth);
                // Each row draws item.Columns.Count cells, so dt must have at least that many
                // columns.
                for (int i = 0; i < columnwidth.Length; i++)
                {
                    graph.StringFormat = brickSFormat[i];
                    graph.BackColor = backgroundColor[i];
                    graph.Font = font[i];
                    graph.DrawString(dt.Rows[j][i].ToString(), Color.Black, new RectangleF(widthForStringIndex, height_rows, columnwidth[i], heigthThisRow), BorderSide.All);
                    widthForStringIndex = widthForStringIndex + columnwidth[i]; //переход к след. колонке        

                }
                height_rows = height_rows + heigthThisRow; //переход к след. строке
            }


        }

        /// <summary>
        /// Builds an untyped table with one column per grid column and fills it with formatted
        /// display values from grid.Data, one output row per source row.
        /// </summary>
        private static DataTable PrepareDataTableFromGridAddedRow(GridAddedRow grid, PrintTableCollectionItem item)
        {
            //  Подготавливаем данные для печати.

            DataTable dt = new DataTable();

            //Создаем колонки.
            for (int i = 0; i < grid.Columns.Count; i++)
            {
                // A DataColumn created without a type uses string, so every stored value is kept
                // as a string.
                DataColumn dc = new DataColumn();
                dc.ColumnName = grid.Columns[i].Name;
                dt.Columns.Add(dc);
            }

            // These early exits return the columns with no rows, so nothing is printed in the
            // detail loop.
            if (grid.Data == null)
                return dt;

            if (item.Rows.Count == 0)
                return dt;

            PrintTableItemCellCollection cells = item.Rows[0].Cells;
            if (cells == null || cells.Count == 0)
                return dt;
             
            // The first cell's Value chooses the mode. If it is non-empty, each cell names a
            // source grid column and output column pos takes that column's value. If it is empty,
            // the columns are copied by position.
            if (!string.IsNullOrEmpty(cells[0].Value))
            {
                //Заполняем данными.
                for (int i = 0; i < grid.Data.Rows.Count; i++)
                {
                    DataRow row = dt.NewRow();

                    //Заполняем все колонки строки.
                    int pos = 0;
                    foreach (PrintTableCollectionItemCell cell in cells)
                    {
                        // A missing name throws outside the try block, so the error propagates out
                        // of the constructor. Duplicate column names make SingleOrDefault throw
                        // InvalidOperationException, also uncaught here.
                        GridAddedRowColumn column = grid.Columns.Where(ic => ic.Name == cell.Value).SingleOrDefault();
                        if (column == null)
                            throw new Exception("Неверное имя поля \"" + cell.Value + "\"");
                        int n = -1;

                        try
                        {
                            n = grid.Columns.IndexOf(column);

                            // Label columns write TextLabel into the source grid's data row, which
                            // changes grid.Data; the label then goes through the normal formatting
                            // below.
                            if (grid.Columns[n].Type == GridCellType.Label)
                            {
                                grid.Data.Rows[i][n] = grid.Columns[n].TextLabel;
                            }

                            // A DBNull value converts to an empty string, so it is handled by the
                            // empty-value branch.
                            if (grid.Data.Rows[i][n] != null && !string.IsNullOrEmpty(grid.Data.Rows[i][n].ToString()))
                            {
                                if (grid.Columns[n].Type == GridCellType.Double)
                                {
                                    // Doubles are formatted with the column's field format and
                                    // maximum fractional length.
                                    row[pos] = Printing.FormatDoubleForPrint(grid.Data.Rows[i][n].ToString(), grid.Columns[n].FieldFormat, grid.Columns[n].MaxFloatLength);
                                }

                                else if (grid.Columns[n].Type == GridCellType.Date)
                                    row[pos] = Convert.ToDateTime(grid.Data.Rows[i][n].ToString()).ToShortDateString();

                                else if (grid.Columns[n].Type == GridCellType.Check)
                                {
                                    // Convert.ToBoolean accepts "True" or "False" in any letter
                                    // case; any other text throws and is reported by the catch
                                    // below.
                                    bool b = Convert.ToBoolean(grid.Data.Rows[i][n].ToString());
                                    if (b)
                                        row[pos] = "Да";
                                    else
                                        row[pos] = "Нет";
                                }
                                else if (grid.Columns[n].Type == GridCellType.List)
                                {
                                    // The stored code is replaced by its dictionary description;
                                    // if no entry is found the cell stays empty.
                                    DictionaryListItem dictItem = ReportUtils.GetDictionaryItemDescription(grid.Columns[n].Source, grid.Data.Rows[i][n].ToString());
                                    if (dictItem != null)
                                        row[pos] = dictItem.ToString();
                                }
                                else if (grid.Columns[n].Type == GridCellType.Integer)
                                {
                                    // Integers are formatted with the single-argument overload of
                                    // the double formatter.
                                    row[pos] =  grid.Data.Rows[i][n];
                                    row[pos] = Printing.FormatDoubleForPrint(row[pos].ToString());
                                }
                                else
                                    row[pos] = grid.Data.Rows[i][n];


                            }
                            else
                            {
                                // For an empty source value, a date is written only if it still
                                // parses, and a list column looks up the empty code, so the
                                // dictionary can supply a description for it.
                                if (grid.Columns[n].Type == GridCellType.Date)
                                {
                                    DateTime date;
                                    if (grid.Data.Rows[i][n] != null && DateTime.TryParse(grid.Data.Rows[i][n].ToString(), out date))
                                        row[pos] = date.ToString("dd.MM.yyyy");
                                    
                                }
                                else if (grid.Columns[n].Type == GridCellType.List)
                                {
                                    DictionaryListItem dictItem = ReportUtils.GetDictionaryItemDescription(grid.Columns[n].Source, grid.Data.Rows[i][n].ToString());
                                    if (dictItem != null)
                                        row[pos] = dictItem.ToString();
                                }
                            }


                        }
                        catch (Exception e)
                        {
                            // A conversion error shows a message box with the error and the raw
                            // value, leaves this cell as it is and moves on to the next cell.
                            System.Windows.MessageBox.Show(e.Message + "! Значение: " + grid.Data.Rows[i][n].ToString());
                        }
                        pos++;
                    }

                    dt.Rows.Add(row);
                }
            }
            else
            {
                //Заполняем данными.
                for (int i = 0; i < grid.Data.Rows.Count; i++)
                {
                    DataRow row = dt.NewRow();

                    //Заполняем все колонки строки.

                    for (int pos = 0; pos < grid.Columns.Count; pos++)
                    {

                        try
                        {

                            if (grid.Columns[pos].Type == GridCellType.Label)
                            {
                                grid.Data.Rows[i][pos] = grid.Columns[pos].TextLabel;
                            }

                            if (grid.Data.Rows[i][pos] != null && !string.IsNullOrEmpty(grid.Data.Rows[i][pos].ToString()))
                            {
                                if (grid.Columns[pos].Type == GridCellType.Double)
                                {
                                    row[pos] = Printing.FormatDoubleForPrint(grid.Data.Rows[i][pos].ToString(), grid.Columns[pos].FieldFormat, grid.Columns[pos].MaxFloatLength);
                                }

                                else if (grid.Columns[pos].Type == GridCellType.Date)
                                    row[pos] = Convert.ToDateTime(grid.Data.Rows[i][pos].ToString()).ToShortDateString();

                                else if (grid.Columns[pos].Type == GridCellType.Check)
                                {
                                    bool b = Convert.ToBoolean(grid.Data.Rows[i][pos].ToString());
                                    if (b)
                                        row[pos] = "Да";
                                    else
                                        row[pos] = "Нет";
                                }
                                else if (grid.Columns[pos].Type == GridCellType.List)
                                {
                                    DictionaryListItem dictItem = ReportUtils.GetDictionaryItemDescription(grid.Columns[pos].Source, grid.Data.Rows[i][pos].ToString());
                                    if (dictItem != null)
                                        row[pos] = dictItem.ToString();
                                }
                                else if (grid.Columns[pos].Type == GridCellType.Integer)
                                {
                                    row[pos] = grid.Data.Rows[i][pos];
                                    row[pos] = Printing.FormatDoubleForPrint(row[pos].ToString());
                                }
                                else
                                    row[pos] = grid.Data.Rows[i][pos];


                            }
                            else
                            {
                                if (grid.Columns[pos].Type == GridCellType.Date)
                                {
                                    DateTime date;
                                    if (grid.Data.Rows[i][pos] != null && DateTime.TryParse(grid.Data.Rows[i][pos].ToString(), out date))
                                        row[pos] = date.ToString("dd.MM.yyyy");

                                }
                                else if (grid.Columns[pos].Type == GridCellType.List)
                                {
                                    DictionaryListItem dictItem = ReportUtils.GetDictionaryItemDescription(grid.Columns[pos].Source, grid.Data.Rows[i][pos].ToString());
                                    if (dictItem != null)
                                        row[pos] = dictItem.ToString();
                                }
                            }


                        }
                        catch (Exception e)
                        {
                            // Same error handling as the mapping branch: report the problem and
                            // continue.
                            System.Windows.MessageBox.Show(e.Message + "Значение" + grid.Data.Rows[i][pos].ToString());
                        }
                        
                    }

                    dt.Rows.Add(row);
                }
            }

            return dt;
        }
    }

    /// <summary>
    /// Prints one text block with optional &lt;b&gt;...&lt;/b&gt; bold markup across the full page
    /// width.
    /// </summary>
    public class TextLink : Link
    {
        public string Text { get; set; }
        public StringAlignment HAlignment { get; set; }
        /// <summary>
        /// Values of zero or less are replaced by 8 when drawing.
        /// </summary>
        public float emSize { get; set; }
        public FontStyle FontStyle { get; set; }
        private string Fontfamily { get; set; }

        /// <summary>
        /// Starts with left (Near) alignment and regular style, with 11 as the default size.
        /// </summary>
        public TextLink(string text, string font, float size = 11)
        {
            Text = text;
            HAlignment = StringAlignment.Near;
            emSize = size;
            FontStyle = FontStyle.Regular;
            Fontfamily = font;
        }

        public override void CreateDocument(PrintingSystem ps)
        {
            // Empty text adds nothing to the document because the base call is skipped.
            if (Text == "") return;
            base.CreateDocument(ps);
        }

        protected override void CreateDetail(BrickGraphics graph)
        {
            List<TextLinkItem> list = new List<TextLinkItem>();

            string text = Text;
            // Example: "Total: <b>42</b> items" gives the plain segment "Total: ", the bold
            // segment "42" and the plain segment " items". Text that starts with <b> produces an
            // empty plain segment first. An opening tag with no later closing tag ends the loop
            // and stays in the trailing plain text literally.
            if (text.Contains("<b>"))
            {
                while (text.Contains("<b>") && text.IndexOf("</b>", text.IndexOf("<b>")) > -1)
                {
                    string plainText = text.Substring(0, text.IndexOf("<b>"));
                    list.Add(new TextLinkItem(plainText, false));
                    // The bold text starts just after the three-character "<b>" and ends before
                    // the matching "</b>".
                    string boldText = text.Substring(text.IndexOf("<b>") + 3, text.IndexOf("</b>", text.IndexOf("<b>")) - text.IndexOf("<b>") - 3);
                    list.Add(new TextLinkItem(boldText, true));
                    // Parsing resumes after the four-character "</b>".
                    text = text.Substring(text.IndexOf("</b>", text.IndexOf("<b>")) + 4);
                }
                if (text.Length > 0)
                    list.Add(new TextLinkItem(text, false));
            }
            else
            {
                list.Add(new TextLinkItem(Text, false));
            }

            float height = 0;
            foreach (TextLinkItem t in list)
            {
                // The base detail is created again before each segment is drawn.
                base.CreateDetail(graph);
                if (emSize <= 0)
                    emSize = 8f;
                graph.StringFormat = new BrickStringFormat(HAlignment);
                graph.BackColor = Color.Transparent;
                graph.BorderWidth = 0;
                var font = new Font(Fontfamily, emSize, (t.Bold) ? FontStyle.Bold : FontStyle.Regular);
                graph.Font = font;
                // Each segment is measured wrapped to the page width and drawn in a full-width
                // rectangle 5 units taller than it needs. Segments stack vertically, so a bold
                // piece appears on its own line rather than inline.
                SizeF sizeF = graph.MeasureString(t.Text, (int)graph.ClientPageSize.Width);
                RectangleF rect = new RectangleF(0, height, graph.ClientPageSize.Width, sizeF.Height + 5);
                graph.DrawString(t.Text, rect);
                height += rect.Height;
            }
        }
    }

    /// <summary>
    /// One parsed segment of TextLink text together with whether it is drawn bold.
    /// </summary>
    public class TextLinkItem
    {
        private string text;
        private bool bold;
        public TextLinkItem(string text, bool bold)
        {
            this.text = text;
            this.bold = bold;
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public bool Bold
        {
            get { return bold; }
            set { bold = value; }
        }
    }
}
