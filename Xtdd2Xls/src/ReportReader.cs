/*
 * Fills the control tree made by ReportGenerator with values from an xtdd file, using the paths
 * stored in each control's Tag. Read keeps the file in a field and hands FillEditValue to
 * ReportUtils.DoAction over the report's children, so it must be called after the tree is
 * generated. Simple edits get one value by absolute path. Grids either gain one row per repeating
 * node, or have their template rows filled and expanded in place.
 */
using System.Xml.XPath;
using torbetra.Common;
using torbetra.Common.ControlModel;

namespace Xtdd2Xls
{
    public class ReportReader
    {
        Report report;
        XtddFile xml;

        public ReportReader(Report report)
        {
            this.report = report;
        }

        public void Read(XtddFile xml)
        {
            this.xml = xml;
            ReportUtils.DoAction(report.Children, FillEditValue);
        }

        private void FillEditValue(BaseControl bc)
        {
            if (bc is Grid)
            {
                var gmi = bc.Tag as GridMetaInfo;
                Grid grid = bc as Grid;
                
                // Grids built for a repeating child start empty and get all their rows from the
                // file.
                if (gmi.Type == ControlType.GridAddedPage)
                {
                    FillGridAddedPage(grid);
                    return;
                }
                
                FillGrid(grid);
            }
            else if (bc is SimpleEdit)
            {
                // Controls that are neither grids nor simple edits, such as pages, get no value.
                bc.EditValue = xml.GetValue(bc.Tag.ToString());
            }
        }

        private void FillGridAddedPage(Grid grid)
        {
            var iter = xml.GetNodesIterator((grid.Tag as GridMetaInfo).XPath);
            // One row per node matched by the grid's path; each cell is read relative to that node
            // with its column's path.
            for (; iter.MoveNext();)
            {
                GridRow row = new GridRow();
                row.Grid = grid;
                foreach (var col in grid.Columns)
                {
                    var cmi = col.Tag as ColumnMetaInfo;
                    GridCellItem cell = new GridCellItem();
                    cell.Type = cmi.Type;
                    row.Cells.Add(cell);
                    cell.EditValue = xml.GetValue(cmi.XPath, iter.Current);
                }
                grid.Rows.Add(row);
            }
        }

        private void FillGrid(Grid grid)
        {
            XPathNavigator gridNode = xml.GetNode((grid.Tag as GridMetaInfo).XPath);



            for (int i = 0; i < grid.Rows.Count; i++)
            {
                // Rows without a Tag are fixed rows: string and number cells are read relative to
                // the grid node, while FixedValue cells keep the value from the schema.
                if (grid.Rows[i].Tag == null)
                {
                    for (int j = 0; j < grid.Columns.Count; j++)
                    {
                        if (grid.Rows[i].Cells[j].Type == GridCellType.CellString)
                        {
                            grid.Rows[i].Cells[j].EditValue = xml.GetValue(grid.Rows[i].Cells[j].Tag.ToString(), gridNode);
                        }
                        else if (grid.Rows[i].Cells[j].Type == GridCellType.CellNumber)
                        {
                            grid.Rows[i].Cells[j].EditValue = xml.GetValue(grid.Rows[i].Cells[j].Tag.ToString(), gridNode);
                        }
                    }
                }
                else
                {
                    var iterator = xml.GetNodesIterator((grid.Rows[i].Tag).ToString(), gridNode);
                    var gridRow = grid.Rows[i];
                    // A tagged row is a template: it is removed and replaced at the same index by
                    // one new row per node matched under the grid node. Each new cell takes the
                    // template cell's type by column index and its value from the column's path.
                    grid.Rows.RemoveAt(i);
                    if (iterator != null && iterator.Count != 0)
                    {
                        for (; iterator.MoveNext();)
                        {
                            GridRow newGridRow = new GridRow();
                            newGridRow.Grid = grid;
                            
                            for (int h = 0; h < grid.Columns.Count; h++)
                            {
                                GridCellItem newCell = new GridCellItem();
                                newCell.Type = gridRow.Cells[h].Type;
                                newCell.EditValue = xml.GetValue(grid.Columns[h].Tag.ToString(), iterator.Current);
                                newGridRow.Cells.Add(newCell);
                            }

                            grid.Rows.Insert(i, newGridRow);
                            i++;
                        }
                    }
                    // Cancels the loop's i++ so scanning resumes at the first row after the
                    // inserted ones. Example: a template at index 2 with three matches gives rows
                    // at 2, 3 and 4; i reaches 5, drops to 4, and the loop moves on to 5. With no
                    // matches i stays at 2, which now holds the former next row.
                    i--;
                }
            }
        }
    }
}
