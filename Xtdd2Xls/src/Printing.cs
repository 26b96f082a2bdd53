/*
 * Turns the filled report control tree into a DevExpress document, then either exports it to an
 * Excel file or shows it in a print preview. CreateDocument builds a fresh PrintingSystem and
 * CompositeLink on each call. It appends a title block, then one link per control in pre-order
 * over pages, then a SignLink, and only then generates the pages. The order in which links are
 * added is the order in which they appear on paper. Grids are converted into DataTables before
 * being handed to the shared grid printer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraPrinting.Localization;
using DevExpress.XtraPrinting;
using System.Drawing;
using torbetra.Common.Control;
using System.Drawing.Printing;
using DevExpress.XtraPrintingLinks;
using torbetra.Common;
using torbetra.Common.ControlModel;
using Page = torbetra.Common.ControlModel.Page;

namespace Xtdd2Xls
{
    public class Printing
    {
        Report report;
        /// <summary>
        /// ps and MainPage are replaced on every CreateDocument call, so each export or preview
        /// starts from an empty document.
        /// </summary>
        PrintingSystem ps;
        CompositeLink MainPage;
        /// <summary>
        /// Text placed in the page footer.
        /// </summary>
        string footer = "[Страница # из # страниц]";

        public Printing(Report report)
        {
            this.report = report;
            // Sets the preview localizer globally for the process, not just for this instance.
            PreviewLocalizer.Active = new RussianPrintLocalizer();
        }

        private void CreateDocument()
        {
            this.ps = new PrintingSystem();
            MainPage = new CompositeLink(this.ps);

            MainPage.Landscape = false;

            MainPage.PaperKind = PaperKind.A4;
            AddHeader();

            DoAction(report.Children, AddLink);
            
            MainPage.Links.Add(new SignLink());
            // Generates pages from the links collected so far, so every link must be added before
            // this call.
            MainPage.CreateDocument();
        }

        public void ExportToXls(string fileName)
        {
            CreateDocument();
            // Rebuilds the document before exporting, so the file reflects the report's current
            // values.
            ps.ExportToXls(fileName);
        }

        public void Print()
        {
            CreateDocument();
            // Modal: blocks until the preview window is closed.
            ps.PreviewRibbonFormEx.ShowDialog();
        }

        private void AddHeader()
        {
            string reportName = report.Caption.ToUpper();
            // The page header repeats the upper-cased caption on each page.
            // AddMainPageHeaderFooter also puts it in the body as a large title.
            DevExpress.XtraPrinting.PageHeaderFooter phf = MainPage.PageHeaderFooter as DevExpress.XtraPrinting.PageHeaderFooter;
            phf.Header.Content.Clear();
            phf.Header.Content.Add(reportName);
            // Five newlines above and below a 16-point title.
            AddMainPageHeaderFooter(MainPage, reportName, 5, 16f);

            phf.Footer.Content.Clear();
            phf.Footer.Content.Add(footer);
            phf.Footer.LineAlignment = DevExpress.XtraPrinting.BrickAlignment.Far;
        }

        private void AddMainPageHeaderFooter(CompositeLink MainPage, string reportName, int paragraph, float size)
        {
            // Adds three links in order: a spacer of paragraph newlines, the bold centred caption
            // at the given size, and another spacer of the same height; with paragraph 0 both
            // spacers are empty strings.
            TextLink paragraphSplit = new TextLink(new string('\n', paragraph), "Times New Roman", 11f);
            MainPage.Links.Add(paragraphSplit);

            TextLink headerLink = new TextLink(reportName, "Times New Roman", 11f);
            headerLink.FontStyle = FontStyle.Bold;
            headerLink.emSize = size;
            headerLink.HAlignment = StringAlignment.Center;

            MainPage.Links.Add(headerLink);

            paragraphSplit = new TextLink(new string('\n', paragraph), "Times New Roman", 11f);
            MainPage.Links.Add(paragraphSplit);
        }

        /// <summary>
        /// Pre-order walk: a control is emitted before its children, and only Page children are
        /// descended into, so a grid's own children are never visited.
        /// </summary>
        private void DoAction(List<BaseControl> ctrls, Action<BaseControl> action)
        {
            foreach (var ctrl in ctrls)
            {
                action(ctrl);
                if (ctrl is Page)
                {
                    DoAction(ctrl.Children, action);
                }
            }
        }

        private void AddLink(BaseControl bc)
        {
            if (bc is Grid)
            {
                Grid g = bc as Grid;
                // A grid with no rows is skipped together with its caption, so empty tables leave
                // no trace in the output.
                if (g.Rows.Count == 0)
                    return;
                Font f = new Font("Times New Roman", 12f, FontStyle.Regular);
                // Grid captions get no spacer lines and 12-point text, smaller than page captions,
                // which get one line and 14 points.
                AddMainPageHeaderFooter(MainPage, bc.Caption, 0, 12f);
                MainPage.Links.Add(torbetra.Common.Printing.PrintGrid(GetDataTable(g), f, false, g));
            }
            else if (bc is Page)
            {
                AddMainPageHeaderFooter(MainPage, bc.Caption, 1, 14f);
            }
            else
            {
                // Any other control becomes one line "Caption: value", e.g. caption "Name" and
                // value "X" give "Name: X".
                MainPage.Links.Add(
                    new TextLink(
                        string.Format("{0}: {1}",bc.Caption,bc.EditValue), "Times New Roman", 11 
                    )
                );
            }
        }

        private torbetraGrid GetGrid(Grid grid)
        {
            torbetraGrid printGrid = new torbetraGrid(grid);
            printGrid.Configure(printGrid);
            return printGrid;
        }

        /// <summary>
        /// Columns are named after the grid columns' Name and filled by position, so every row is
        /// expected to have at least as many cells as the grid has columns.
        /// </summary>
        private DataTable GetDataTable(Grid grid)
        {
            DataTable dt = new DataTable();
            for (int i = 0; i < grid.Columns.Count; i++)
            {
                dt.Columns.Add(new DataColumn(grid.Columns[i].Name));
            }

            for (int i = 0; i < grid.Rows.Count; i++)
            {
                DataRow dr = dt.NewRow();

                for (int j = 0; j < grid.Columns.Count; j++)
                {
                    // Non-null numeric cells are stored as text with '.' replaced by ',', e.g. a
                    // value "12.5" becomes "12,5"; other cells are copied unchanged.
                    if (grid.Rows[i].Cells[j].Type == GridCellType.CellNumber 
                        && grid.Rows[i].Cells[j].EditValue != null)
                    {
                        dr[j] = grid.Rows[i].Cells[j].EditValue.ToString().Replace(".", ",");
                    }
                    else
                    {
                        dr[j] = grid.Rows[i].Cells[j].EditValue;
                    }
                }

                dt.Rows.Add(dr);
            }

            return dt;
        }
    }
}
