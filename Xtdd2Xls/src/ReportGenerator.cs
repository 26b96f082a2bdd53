/*
 * Builds the report's control tree from an XML schema, starting at the first global element.
 * iterateOverElement classifies each element through ElementInfo, and addControl creates the
 * matching control and attaches it under its parent. Recursion continues only below Page controls,
 * while grids and lookup fields are built in one step from their own sequences. Every control gets
 * an XPath in its Tag, or a GridMetaInfo or ColumnMetaInfo for grids and their columns;
 * ReportReader later uses these to pull values from the document. The report field is shared
 * state: it is null until the first element is processed and then serves as the root.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.XPath;
using torbetra.Common.ControlModel;
using torbetra.Common.Control;

namespace Xtdd2Xls
{   
    public class ReportGenerator
    {
        XmlSchema schema;
        Report report;

        public ReportGenerator(XmlSchema schema)
        {
            this.schema = schema;
        }

        public Report Generate()
        {
            // Resetting to null makes the first addControl call create the root Report, whatever
            // the root element's type.
            report = null;
            XmlSchemaElement root = schema.Elements.Values.OfType<XmlSchemaElement>().First();
            // Starts with a null parent and an empty path prefix, because the root has no
            // ancestors.
            iterateOverElement(new ElementInfo(schema, root, ""), report);
            return report;
        }

        public void iterateOverElement(ElementInfo elementInfo, BaseControl parent)
        {   
            BaseControl next = addControl(elementInfo, parent);

            XmlSchemaSequence xss = elementInfo.Sequence;
            // Only Page controls get children; a null next (a skipped element) drops the whole
            // subtree.
            if (xss != null && elementInfo.Type == ControlType.Page && next != null)
            {
                foreach (XmlSchemaObject xso in xss.Items)
                {
                    // The hard cast expects every sequence item to be an element; any other
                    // particle throws InvalidCastException.
                    XmlSchemaElement xse = (XmlSchemaElement)xso;
                    iterateOverElement(new ElementInfo(schema,xse,elementInfo.XPath), next);
                }
            }
        }

        private bool ValidElement(ElementInfo elementInfo)
        {
            // Elements named "SourceLink" are left out of the report together with everything
            // under them.
            if (elementInfo.Element.Name == "SourceLink")
            {
                return false;
            }
            return true;
        }


        private BaseControl addControl(ElementInfo elementInfo, BaseControl parent)
        {
            if (!ValidElement(elementInfo))
                return null;
            BaseControl last = parent;


            // The first element processed becomes the Report itself and is never added as a child.
            if (report == null)
            {
                report = GetReport(elementInfo);
                last = report;
                parent = report;
            }
            else if (elementInfo.Type == ControlType.Simple)
            {
                last = GetSimpleEdit(elementInfo);
            }
            else if (elementInfo.Sequence != null)
            {
                if (elementInfo.Type == ControlType.GridAddedPage)
                {
                    last = GetGridAddedPage(elementInfo);
                }
                else if (elementInfo.Type == ControlType.ComboBoxOrCheckBox)
                {
                    last = GetSimpleEdit(elementInfo);
                    // A lookup field shows its description child, so its Tag points there instead
                    // of at the element; the null check below then leaves it as set.
                    last.Tag = XmlElementHelper.GetXPath(elementInfo.XPath, "Описание");
                }
                else if (elementInfo.Type == ControlType.Grid)
                {
                    last = GetGrid(elementInfo);
                }
                else
                {
                    last = GetPage(elementInfo);
                }
            }

            try
            {
                last.Name = elementInfo.FullName;
            }
            catch
            {
                // If assigning the name throws, a generated one is used: "a" plus a GUID with
                // hyphens turned into underscores, so it starts with a letter and holds only
                // letters, digits and underscores.
                last.Name = "a" + Guid.NewGuid().ToString().Replace("-", "_");
            }

            if (last.Tag == null)
            {
                last.Tag = elementInfo.XPath;
            }

            last.Caption = elementInfo.Documentation;

            if (!(last is Report))
            {
                // The root report is passed along with each child being attached.
                parent.AddChildren(last, report);
            }

            return last;
        }

        public Report GetReport(ElementInfo elementInfo)
        {
            return new Report();
        }

        private SimpleDataType GetDataType(ElementInfo elementInfo)
        {
            // Compares only the local name of the declared type; an anonymous type has an empty
            // name and maps to String.
            string type = elementInfo.TypeName;
            if (type == "Double")
            {
                return SimpleDataType.Double;
            }
            return SimpleDataType.String;
        }

        private GridCellType GetCellType(ElementInfo elementInfo)
        {
            // A fixed value takes precedence over the type, so a fixed Double element becomes a
            // FixedValue cell.
            if (elementInfo.IsFixedValue)
            {
                return GridCellType.FixedValue;
            }

            string type = elementInfo.TypeName;
            if (type == "Double")
            {
                return GridCellType.CellNumber;
            }
            return GridCellType.CellString;
        }

        public BaseControl GetSimpleEdit(ElementInfo elementInfo)
        {
            return new SimpleEdit
            {
                DataType = GetDataType(elementInfo)
            };
        }

        public Page GetPage(ElementInfo elementInfo)
        {
            return new Page();
        }

        private void ProcessCellElement(GridRow row, ElementInfo elementInfo, ElementInfo parentElementInfo)
        {
            GridCellItem gci = new GridCellItem();
            // Leaf elements become cells; an element with its own sequence adds further rows to
            // the same grid, so nested groups are flattened into rows.
            if (elementInfo.Sequence == null)
            {
                // Under a repeating parent the cell keeps only the element name, to be resolved
                // against each occurrence; otherwise it keeps the full path.
                if (parentElementInfo.IsMultiple)
                {
                    gci.Tag = elementInfo.Name;
                }
                else
                {
                    gci.Tag = elementInfo.XPath;
                }
                if (elementInfo.IsFixedValue)
                {
                    gci.EditValue = elementInfo.FixedValue;
                }
                gci.Type = GetCellType(elementInfo);

                row.Cells.Add(gci);
            }
            else
            {
                ProcessRowElement(row.Grid, elementInfo);
            }
        }

        private void ProcessRowElement(Grid grid, ElementInfo elementInfo)
        {
            GridRow row = new GridRow();
            row.Grid = grid;
            // The row joins the grid before its cells are built, so rows produced by nested
            // sequences in ProcessCellElement come after it.
            grid.Rows.Add(row);

            // ReportReader treats a non-null row Tag as a template, expanded once per matching
            // node, and a null Tag as a fixed row filled in place.
            if (elementInfo.IsMultiple)
            {
                row.Tag = elementInfo.XPath;
            }
            else
            {
                row.Tag = null;
            }

            foreach (XmlSchemaObject xso in elementInfo.Sequence.Items)
            {
                XmlSchemaElement xse = (XmlSchemaElement)xso;
                ElementInfo ei = new ElementInfo(this.schema, xse, elementInfo.XPath);
                ProcessCellElement(row, ei, elementInfo);
            }
        }                

        public Grid GetGrid(ElementInfo elementInfo)
        {
            Grid g = new Grid();
            g.Root = report;

            // The first child defines the columns; its sequence is read without a null check, so a
            // grid's first child must be complex.
            XmlSchemaElement xmlSequenceItem = elementInfo.Sequence.Items[0] as XmlSchemaElement;
            ElementInfo firstRow = new ElementInfo(this.schema, xmlSequenceItem, elementInfo.XPath);

            

            g.Tag = new GridMetaInfo(elementInfo.XPath, ControlType.Grid);


            foreach (XmlSchemaObject xso in firstRow.Sequence.Items)
            {
                XmlSchemaElement xse = (XmlSchemaElement)xso;
                // Columns come only from children that are single leaves; their paths are built
                // with a null parent path, unlike cell paths, which include the parent.
                ElementInfo ei = new ElementInfo(this.schema, xse, null);
                if (!ei.IsMultiple && ei.Sequence == null)
                {
                    GridColumn gc = new GridColumn();
                    gc.Caption = ei.Documentation;
                    gc.Tag = ei.XPath;
                    gc.Name = ei.FullName;
                    g.Columns.Add(gc);
                }
            }

            foreach (XmlSchemaObject xso in elementInfo.Sequence.Items)
            {
                XmlSchemaElement xse = (XmlSchemaElement)xso;
                // Each child of the grid becomes one or more rows, built with an empty parent
                // path.
                ElementInfo ei = new ElementInfo(this.schema, xse, "");
                ProcessRowElement(g, ei);
            }
            return g;
        }




        /// <summary>
        /// No rows are made here; ReportReader adds one row per occurrence of the repeating child,
        /// whose path goes into the GridMetaInfo.
        /// </summary>
        public Grid GetGridAddedPage(ElementInfo elementInfo)
        {
            Grid g = new Grid();
            g.Root = report;
            XmlSchemaElement xmlSequenceItem = elementInfo.Sequence.Items[0] as XmlSchemaElement;
            ElementInfo firstRow = new ElementInfo(this.schema, xmlSequenceItem, elementInfo.XPath);

            g.Tag = new GridMetaInfo(firstRow.XPath, ControlType.GridAddedPage);



            foreach (XmlSchemaObject xso in firstRow.Sequence.Items)
            {
                XmlSchemaElement xse = (XmlSchemaElement)xso;
                GridColumn gc = new GridColumn();
                ElementInfo ei = new ElementInfo(this.schema, xse, null);
                gc.Caption = ei.Documentation;
                
                // A lookup column reads its description child rather than the element itself.
                if (ei.Type == ControlType.ComboBoxOrCheckBox)
                {
                    gc.Tag = new ColumnMetaInfo(
                        XmlElementHelper.GetXPath(ei.XPath, "Описание"),
                        GetCellType(ei)
                    );
                }
                else
                {
                    gc.Tag = new ColumnMetaInfo(ei.XPath, GetCellType(ei));
                }

                gc.Name = ei.FullName;
                g.Columns.Add(gc);
            }

            return g;
        }
    }

    /// <summary>
    /// Kept in a grid's Tag: the XPath to read from, and the grid kind, which decides how
    /// ReportReader fills it.
    /// </summary>
    public class GridMetaInfo
    {
        public string XPath;
        public ControlType Type;
        public GridMetaInfo(string xpath, ControlType type)
        {
            this.XPath = xpath;
            this.Type = type;
        }
    }

    /// <summary>
    /// Kept in a column's Tag for repeating-child grids: the XPath read under each occurrence and
    /// the cell type given to new cells.
    /// </summary>
    public class ColumnMetaInfo
    {
        public string XPath;
        public GridCellType Type;
        public ColumnMetaInfo(string xpath, GridCellType type)
        {
            this.XPath = xpath;
            this.Type = type;
        }
    }
}
