/*
 * Turns a report's controls into DevExpress printing links and then shows a preview or exports the
 * result to PDF, RTF or XLS. Print and Export follow one of two paths. When the form is a template
 * and the user picks all pages, the template path runs: PreparePrint builds one
 * PrintElementContext per configured PrintItem, finds each item's report controls by name in a
 * flattened control list, and then PrintOnSettings walks those contexts through AddPageElement.
 * Otherwise the plain path runs: PrintSetting prints the shown pages control by control through
 * the static GetLink. The nested PrintElementContext formats values and builds the text,
 * name/value table, table-collection and grid links for one item. PreparePrint must run before the
 * template path because it fills printContext, report_children and the cell-to-control bindings
 * that the link builders read later.
 */
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Localization;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraPrintingLinks;
using Link = DevExpress.XtraPrinting.Link;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using torbetra.Common.ControlModel;
using torbetra.Common.Control;
using torbetra.Common.Mediator;
using torbetra.Common.Print;
using torbetra.Common.View;
using torbetra.Utils;


namespace torbetra.Common
{
    /// <summary>
    /// Each instance holds one mediator plus per-run state (printContext, report_children,
    /// list_meta and the helper lists). That state is cleared or rebuilt at the start of each
    /// print, so every run overwrites what the previous one left.
    /// </summary>
    public class Printing
    {
        /// <summary>
        /// Holds one PrintItem together with the report controls and formatted values it prints.
        /// The constructor sets only the members that the item's ItemType needs, so callers check
        /// the type before they touch the type-specific lists.
        /// </summary>
        public class PrintElementContext
        {
            /// <summary>
            /// Controls bound to this item. Element items use only slot 0. Template items have one
            /// slot per entry of Option.Values, filled by the ActionPrepareReport methods when a
            /// control with that exact name exists.
            /// </summary>
            public BaseControl[] ctrls;
            public PrintItem Option;
            /// <summary>
            /// Formatted text for each template placeholder, kept parallel to Option.Values and
            /// Values[i] is passed as argument {i} to string.Format. It is null when the item has
            /// no Values.
            /// </summary>
            public string[] Values;
            public bool IsNoBorder;
            /// <summary>
            /// Text written into the name column when this context is a template row inside a
            /// two-column table; AddPrintElementContextTable copies it from TemplateHeader.
            /// </summary>
            public string TableHeader;
            public PrintTableCollection table_collection;
            /// <summary>
            /// For Table items, the sub-item contexts that become the rows of the name/value table.
            /// For CollectionItem items, the child contexts added by PreparePrint.
            /// </summary>
            public List<PrintElementContext> list_table;
            public List<PrintElementContext> list_subtable;
            /// <summary>
            /// The GridAddedPage whose pages a CollectionItem repeats its children over.
            /// ActionPrepareReportMy replaces the constructor's empty instance when a control
            /// matching TableName is found.
            /// </summary>
            public GridAddedPage ctrl_collection;

            /// <summary>
            /// For example, a Template item with three Values gets Values and ctrls of length 3. A
            /// Template item with null Values gets a single ctrls slot and Values stays null.
            /// </summary>
            public PrintElementContext(PrintItem option)
            {
                Option = option;
                if (option.ItemType == PrintItemType.Table)
                {
                    list_table = new List<PrintElementContext>();
                    list_subtable = new List<PrintElementContext>();
                    // Only Table items copy IsNoBorder. For every other type the field keeps its
                    // default of false.
                    IsNoBorder = option.IsNoBorder;
                }
                else if (option.ItemType == PrintItemType.Template || option.ItemType == PrintItemType.Element)
                {
                    // Both arrays are sized from the configured value list, so indexes into Values
                    // and ctrls match indexes into Option.Values.
                    if (option.Values != null)
                    {
                        Values = new string[option.Values.Length];
                        ctrls = new BaseControl[option.Values.Length];
                    }
                    else

                        ctrls = new BaseControl[1];
                }
                else if (option.ItemType == PrintItemType.CollectionItem)
                {
                    // Starts with an empty placeholder grid. AddPageElement reads
                    // ctrl_collection.Pages, so the field is never left null by the constructor.
                    ctrl_collection = new GridAddedPage();
                    list_table = new List<PrintElementContext>();
                }
                else
                {
                    // Any other type, TableCollection included, gets an empty collection. For
                    // TableCollection items, PreparePrint later swaps it for the item's configured
                    // PrintTableCollectionItems.
                    table_collection = new PrintTableCollection();
                }
            }

            /// <summary>
            /// Returns the printable text of a control's EditValue. A control counts as hidden when
            /// its parent MetaConrol is invisible, or when it has a ParentPage whose tlItem is
            /// missing or invisible, and a hidden control gives "". Bool editors map true and false
            /// to two fixed words, DateTime editors give a short date, and everything else gives
            /// EditValue.ToString(). A null or DBNull value on a Bool or DateTime editor gives "".
            /// </summary>
            public static string GetValueBaseControl(BaseControl ctr)
            {
                string strval = "";
                // && binds tighter than ||, so the test reads as (parent MetaConrol hidden) or
                // (owning page has no tlItem or a hidden one).
                if (ctr != null && ctr.Parent is MetaConrol && !(ctr.Parent as MetaConrol).Visible ||
                    (ctr != null && ctr.ParentPage != null && (ctr.ParentPage.tlItem == null || !ctr.ParentPage.tlItem.Visible)))
                {
                    strval = "";
                } else
                {
                    if (ctr is SimpleEdit)
                    {
                        if ((ctr as SimpleEdit).DataType == SimpleDataType.Bool)
                        {
                            if ((ctr as SimpleEdit).EditValue != null && (ctr as SimpleEdit).EditValue != DBNull.Value)
                            {
                                // The direct cast assumes that a Bool editor stores a boxed bool.
                                // Null and DBNull were ruled out just above.
                                bool b = (bool)(ctr as SimpleEdit).EditValue;
                                if (b)
                                    strval = "Да";
                                else
                                    strval = "Нет";
                            }
                        }
                        else if ((ctr as SimpleEdit).DataType == SimpleDataType.DateTime)
                        {
                            if ((ctr as SimpleEdit).EditValue != null &&
                                (ctr as SimpleEdit).EditValue != DBNull.Value)
                            {
                                // Convert.ToDateTime accepts a DateTime or a parsable string.
                                // ToShortDateString follows the current culture.
                                strval = Convert.ToDateTime((ctr as SimpleEdit).EditValue).ToShortDateString();
                            }
                        }
                        else if (ctr.EditValue != null)
                        {
                            strval = ctr.EditValue.ToString();
                        }
                    }
                    else if (ctr.EditValue != null)
                    {
                        strval = ctr.EditValue.ToString();
                    }
                }
                return strval;
            }

            /// <summary>
            /// Uses the same hidden-control test as GetValueBaseControl and returns false for a
            /// null control. Callers use it to skip whole links, table rows or lookup results.
            /// </summary>
            public static bool ControlInHideMetaControl(BaseControl ctrl)
            {
                if (ctrl != null && ctrl.Parent is MetaConrol && !(ctrl.Parent as MetaConrol).Visible ||
                    (ctrl != null && ctrl.ParentPage != null && (ctrl.ParentPage.tlItem == null || !ctrl.ParentPage.tlItem.Visible))) return true; else return false;
            }

            /// <summary>
            /// Builds the links for an Element or Template item. Elements: inside a grid page, find
            /// the control by name and suffix; outside one, use the control already in ctrls[0];
            /// then delegate to the static Printing.GetLink. Templates outside a grid format
            /// TextTemplate with the precomputed Values. Templates inside a grid look up each
            /// "$name" value among the current page's controls. Any exception is caught and gives
            /// an empty list, so a faulty item prints nothing rather than stopping the document.
            /// </summary>
            public List<LinkBase> GetLink(GridAddedPage grid, int index_page, EditorView View, string sCurrentPage = null)
            {
                List<LinkBase> links = new List<LinkBase>();
                try
                {
                    if (Option.ItemType == PrintItemType.Element)
                    {
                        if (grid != null)
                        {
                            bool isFind = false;
                            // Collects the candidate controls of the grid page whose name ends
                            // with sCurrentPage, or "-1" when none is given.
                            List<BaseControl> ctrl_list = GetChildrenGridAddedPage(grid, index_page, sCurrentPage);
                            foreach (BaseControl ctr in ctrl_list)
                            {
                                // Matches by prefix. With ElementName "$Sum" and index_page 2 the
                                // prefix is "Sum$2", which also matches "Sum$21". The second test
                                // tries "Sum" followed by the page suffix, for example "Sum$1$3".
                                if (!isFind && ctr.Name.StartsWith(Option.ElementName.Trim('$') + "$" + index_page))
                                {
                                    // Overwrites the shared slot, so after this call the context
                                    // points at the control of the page printed last.
                                    ctrls[0] = ctr;
                                    isFind = true;
                                    break;
                                }
                                else if (!isFind && ctr.Name.StartsWith(Option.ElementName.Trim('$') + sCurrentPage))
                                {
                                    ctrls[0] = ctr;
                                    isFind = true;
                                    break;
                                }
                            }
                        }
                        // A hidden control gives no links at all, so neither its caption nor its
                        // value appears.
                        if (ControlInHideMetaControl(ctrls[0])) return new List<LinkBase>();
                        // Uses a Times-based default size inside GetLink. The loop below then
                        // applies the item's alignment and size to each text link.
                        List<LinkBase> ctrl_links = Printing.GetLink(ctrls[0], Option.TextSize, Option.Font);
                        foreach (LinkBase ctrl_link in ctrl_links)
                        {
                            if (ctrl_link is TextLink)
                            {
                                (ctrl_link as TextLink).HAlignment = Option.Alignment;
                                (ctrl_link as TextLink).emSize = Option.TextSize;
                            }
                        }
                        return ctrl_links;
                    }
                    else if (grid == null)
                    {
                        // Rewrites the shared PrintItem's template in place, turning the
                        // two-character sequence backslash-n into a real line break. Later calls
                        // find nothing left to replace.
                        Option.TextTemplate = Option.TextTemplate.Replace(@"\n", Environment.NewLine);
                        if (Option.Values != null)
                        {
                            // Values has the same length as Option.Values from the constructor.
                            // Blank configured entries force an empty printed value even if a
                            // control was bound.
                            for (int i = 0; i < Values.Length; i++)
                            {
                                Option.Values[i] = Option.Values[i].Trim();
                                if (Option.Values[i].Length == 0)
                                {
                                    Values[i] = "";
                                }
                            }
                            // Values are passed as the format arguments, so "Total: {0}" with
                            // Values ["15"] prints "Total: 15". Null entries print as empty. A
                            // placeholder beyond the array length throws FormatException, which
                            // the catch turns into an empty list.
                            TextLink l = new TextLink(string.Format(Option.TextTemplate, Values), Printing.GetFont(Option.Font), 11);
                            l.HAlignment = Option.Alignment;
                            l.emSize = Option.TextSize;
                            links.Add(l);
                        }
                        else
                        {
                            TextLink l = new TextLink(Option.TextTemplate, Printing.GetFont(Option.Font), 11);
                            l.emSize = Option.TextSize;
                            l.HAlignment = Option.Alignment;
                            links.Add(l);
                        }
                    }
                    else
                    {
                        if (Option.Values != null)
                        {
                            // Entries that do not start with "$" stay null here and so format as
                            // empty text.
                            string[] sValues = new string[Option.Values.Length];
                            for (int i = 0; i < Option.Values.Length; i++)
                            {
                                if (Option.Values[i].StartsWith("$"))
                                {
                                    string sName = string.Empty;
                                    // Page 0 adds no index suffix. For example "$Name" on
                                    // index_page 3 becomes "Name$3", which is then compared
                                    // exactly with the control name plus sCurrentPage, such as
                                    // "Name$3$2".
                                    if (index_page != 0)
                                    {
                                        sName = Option.Values[i].Trim('$') + "$" + index_page;
                                    }
                                    else
                                    {
                                        sName = Option.Values[i].Trim('$');
                                    }
                                    bool isFind = false;
                                    List<BaseControl> ctrl_list = GetChildrenGridAddedPage(grid, index_page, sCurrentPage);
                                    foreach (BaseControl ctr in ctrl_list)
                                    {
                                        // Until a match is found each non-matching control resets
                                        // the value to "". So the result is the first exact
                                        // match's text, or "" when nothing matches.
                                        if (!isFind)
                                        {
                                            if (ctr.Name == sName + sCurrentPage)
                                            {
                                                sValues[i] = GetValueBaseControl(ctr);
                                                isFind = true;
                                            }
                                            else
                                            {
                                                sValues[i] = "";
                                            }
                                        }
                                    }
                                }
                            }
                            TextLink l = new TextLink(string.Format(Option.TextTemplate, sValues), Printing.GetFont(Option.Font), 11);
                            l.HAlignment = Option.Alignment;
                            l.emSize = Option.TextSize;
                            links.Add(l);
                        }
                        else
                        {
                            TextLink l = new TextLink(Option.TextTemplate, Printing.GetFont(Option.Font), 11);
                            l.HAlignment = Option.Alignment;
                            l.emSize = Option.TextSize;
                            links.Add(l);
                        }
                    }
                    return links;
                }
                catch
                {
                    return new List<LinkBase>();
                }
            }

            /// <summary>
            /// Gives the text shown for a control in table cells. Hidden controls give "". DateTime
            /// editors are re-parsed from their value text and shown as a short date, and give ""
            /// if parsing fails. Grid cells that have a Source show the Description of the source
            /// item whose Code equals the value. All other controls give their displayed Text.
            /// </summary>
            public static string GetTextElement(BaseControl bs, string bsname = null)
            {
                string value = string.Empty;
                if (ControlInHideMetaControl(bs)) return "";
                if (bs is SimpleEdit && bs.EditValue != null && (bs as SimpleEdit).DataType == SimpleDataType.DateTime)
                {
                    DateTime dateTime;
                    bool tryParse = DateTime.TryParse((bs as SimpleEdit).EditValue.ToString(), out dateTime);
                    if (tryParse)
                    {
                        value = dateTime.ToShortDateString();
                    }
                }
                else if (bs is GridCellItem && (bs as GridCellItem).Source != null)
                {
                    if (bs.EditValue != null)
                    {
                        // SingleOrDefault gives null when no code matches and throws when two
                        // source items share the same code.
                        value = (bs as GridCellItem).Source.Items
                            .Where(item => item.Code == bs.EditValue.ToString())
                            .Select(item => item.Description)
                            .SingleOrDefault();
                    }
                    else
                    {
                        value = "";
                    }
                }
                else
                {
                    // Uses Text rather than EditValue, so the result is whatever the control
                    // currently displays.
                    value = bs.Text;
                }
                return value;
            }

            /// <summary>
            /// Builds the placeholder link for a table that has no rows to print, using the item's
            /// font family at the given point size.
            /// </summary>
            public LinkBase GetLinkEmptyTableAddedRow(PrintTableCollectionItem item, float text_size, PrintingFont font_item)
            {
                Font font = new Font(Printing.GetFont(font_item), text_size, FontStyle.Regular);
                return new EmptyGridLinkTemplate(item, font);
            }

            /// <summary>
            /// Flattens one page of a GridAddedPage by index: its direct children plus one level of
            /// the children of any Page or MetaConrol among them.
            /// </summary>
            public static List<BaseControl> GetChildrenGridAddedPage_OLD(GridAddedPage grid, int index_page)
            {
                List<BaseControl> ctrl_list = new List<BaseControl>();
                foreach (BaseControl ctrl in grid.Children[index_page].Children)
                {
                    ctrl_list.Add(ctrl);
                    if (ctrl is Page || ctrl is MetaConrol)
                    {
                        foreach (BaseControl c in ctrl.Children)
                        {
                            ctrl_list.Add(c);
                        }
                    }
                }
                return ctrl_list;
            }

            /// <summary>
            /// Collects the controls of one page of a GridAddedPage, where the page is chosen by
            /// its name suffix rather than by index. Inside Page and MetaConrol children it adds
            /// MetaGrid tables, recurses into each page of nested GridAddedPages, and keeps other
            /// controls whose names end with the suffix. Top-level MetaGrids add their tables, and
            /// other top-level controls are kept when their "$n" suffix starts with sCurrentPage.
            /// index_page is only forwarded to the recursive calls.
            /// </summary>
            public static List<BaseControl> GetChildrenGridAddedPage(GridAddedPage grid, int index_page, string sCurrentPage=null)
            {
                List<BaseControl> ctrl_list = new List<BaseControl>();

                // SingleOrDefault throws when several pages end with the same suffix. An empty
                // suffix matches every page, so it works only when the grid has a single page.
                BaseControl CurrenGridpage = grid.Pages
                    .Where(p => p.Name.EndsWith(sCurrentPage == null ? "-1" : sCurrentPage))
                    .SingleOrDefault<BaseControl>();
                if (CurrenGridpage != null)
                {
                    foreach (BaseControl ctrl in CurrenGridpage.Children)
                    {
                        if (ctrl is Page || ctrl is MetaConrol)
                        {
                            foreach (BaseControl c in ctrl.Children)
                            {
                                if (c is MetaGrid)
                                {
                                    foreach (BaseGrid metaItem in (c as MetaGrid).Tables)
                                    {
                                        ctrl_list.Add(metaItem);
                                    }
                                }
                                else if (c is GridAddedPage)
                                {
                                    foreach (BaseControl p in (c as GridAddedPage).Pages)
                                    {
                                        string pname = p.Name;
                                        // Captures the first run of "$" plus one to three digits,
                                        // so "Row$12$3" gives "$12$3". When there is no match the
                                        // group is an empty string.
                                        Match pgrid = Regex.Match(pname, "(?<page>(\\$\\d{1,3})+)", RegexOptions.IgnoreCase);
                                        string sGridPage = pgrid.Groups["page"].ToString();
                                        // Each nested page is expanded with its own suffix, so the
                                        // controls of all nested pages are added to the list. A
                                        // Page container passes its own Index down and other
                                        // containers pass the caller's index.
                                        ctrl_list.AddRange(GetChildrenGridAddedPage(c as GridAddedPage, ctrl is Page ? (ctrl as Page).Index : index_page, sGridPage));
                                    }
                                }
                                else
                                {
                                    Match pc = Regex.Match(ctrl.Name, "(?<page>(\\$\\d{1,3})+)", RegexOptions.IgnoreCase);
                                    if (c.Name.EndsWith(sCurrentPage))
                                    {
                                        ctrl_list.Add(c);
                                    }
                                }
                            }
                        }
                        else if (ctrl is MetaGrid)
                        {
                            Match pm = Regex.Match(ctrl.Name, "(?<page>(\\$\\d{1,3})+)", RegexOptions.IgnoreCase);
                            foreach (BaseGrid metaItem in (ctrl as MetaGrid).Tables)
                            {
                                ctrl_list.Add(metaItem);
                            }
                        }
                        else
                        {
                            Match m = Regex.Match(ctrl.Name, "(?<page>(\\$\\d{1,3})+)", RegexOptions.IgnoreCase);
                            string sPage = m.Groups["page"].ToString();
                            // A control without a "$n" suffix gives an empty sPage, which starts
                            // only with an empty sCurrentPage.
                            if (sPage.StartsWith(sCurrentPage))
                            {
                                ctrl_list.Add(ctrl);
                            }
                        }
                    }
                }
                return ctrl_list;
            }

            /// <summary>
            /// Builds the table for one page (index_page) of an added-page grid. It makes one
            /// string column per configured column (dt_col0, dt_col1, ...) and one row per visible
            /// configured row. Each cell is filled from a template, a "$page_index" substitution, a
            /// "$name" control lookup or a literal. Controls are looked up on the grid's
            /// "-1"-suffixed page because no suffix is passed.
            /// </summary>
            public LinkBase GetLinkTableCollectionGridAddedPage(PrintTableCollectionItem item, int index_page, int index_parent_page)
            {
                DataTable table = new DataTable("newTable");
                if (item.Columns != null)
                {
                    int i = 0;
                    foreach (PrintTableCollectionItemColumn col in item.Columns)
                    {
                        DataColumn column = new DataColumn("dt_col" + i, typeof(string));
                        table.Columns.Add(column);
                        i++;
                    }
                }
                List<BaseControl> ctrl_list = GetChildrenGridAddedPage(item.ctrl as GridAddedPage, index_page);
                if (item.Rows != null)
                {
                    foreach (PrintTableCollectionItemRow row in item.Rows)
                    {
                        // Rows marked IsInVisible are dropped when their VisibilityElement is
                        // hidden. A null VisibilityElement counts as shown.
                        bool isVisiible = true;
                        if (row.IsInVisible)
                        {
                            if (ControlInHideMetaControl(row.VisibilityElement)) isVisiible = false;
                        }
                        if (isVisiible)
                        {
                            DataRow newrow = table.NewRow();
                            int i = 0;
                            foreach (DataColumn column in table.Columns)
                            {
                                // Only the first Columns.Count table columns are filled from
                                // row.Cells, so each configured row needs at least that many
                                // cells.
                                if (i < item.Columns.Count)
                                {
                                    if (row.Cells[i].IsTemplate)
                                    {
                                        string[] values_template = new string[row.Cells[i].ValuesTemplate.Length];
                                        for (int ii = 0; ii < row.Cells[i].ValuesTemplate.Length; ii++)
                                        {
                                            values_template[ii] = "";
                                        }
                                        for (int ii = 0; ii < row.Cells[i].ValuesTemplate.Length; ii++)
                                        {
                                            // "$page_index" is replaced textually, so "No.
                                            // $page_index" on page 2 becomes "No. 2".
                                            if (row.Cells[i].ValuesTemplate[ii].Contains("$page_index"))
                                            {
                                                values_template[ii] = row.Cells[i].ValuesTemplate[ii].Replace("$page_index", index_page.ToString());
                                            }
                                            else if (row.Cells[i].ValuesTemplate[ii].StartsWith("$"))
                                            {
                                                // GetRowValue strips the leading and trailing "$"
                                                // and matches the control name exactly, giving ""
                                                // when nothing matches.
                                                values_template[ii] = GetRowValue(index_parent_page, index_page, row.Cells[i].ValuesTemplate[ii], ctrl_list);
                                            }
                                            else
                                            {
                                                values_template[ii] = row.Cells[i].ValuesTemplate[ii];
                                            }
                                        }
                                        // Trim(',') removes commas only at the ends. Template
                                        // "{0},{1}" with values "A" and "" gives "A," and prints
                                        // "A".
                                        newrow[column] = string.Format(row.Cells[i].TextTemplate, values_template).Trim(',');
                                    }
                                    else
                                    {
                                        if (row.Cells[i].Value != null && row.Cells[i].Value.Contains("$page_index"))
                                        {
                                            newrow[column] = row.Cells[i].Value.Replace("$page_index", index_page.ToString());
                                        }
                                        else if (row.Cells[i].Value != null && row.Cells[i].Value.StartsWith("$"))
                                        {
                                            newrow[column] = GetRowValue(index_parent_page, index_page, row.Cells[i].Value, ctrl_list);
                                        } else
                                        {
                                            newrow[column] = row.Cells[i].Value;
                                        }
                                    }
                                }
                                i++;
                            }
                            table.Rows.Add(newrow);
                        }
                    }
                }
                return new TableCollectionLinkTemplate(item, table);
            }

            /// <summary>
            /// Builds a configured table. Outside a grid page, cells read the controls bound
            /// earlier by InitializeTableCollection. Inside one, they look controls up by name plus
            /// sCurrentPage. Non-template cell values have four forms: "$name" (with a fallback to
            /// reading the same row and column of a matching Grid), "$cell:grid" (text precomputed
            /// into ValuesCells), "table!cell" (a numeric grid cell) and plain literal text. The
            /// result is wrapped in a TableCollectionLinkTemplate under TableCaption.
            /// </summary>
            public LinkBase GetLinkTableCollection(PrintTableCollectionItem item, GridAddedPage grid, int index_page, string sCurrentPage = null)
            {
                List<BaseControl> ctrl_list = new List<BaseControl>();
                if (grid != null)
                {
                    ctrl_list = GetChildrenGridAddedPage(grid, index_page, sCurrentPage);
                }

                // TableCaption, when set, is both the DataTable name and the caption used to find
                // source grids in the fallback below.
                DataTable table = new DataTable(item.TableCaption ?? "newTable");
                if (item.Columns != null)
                {
                    int i = 0;
                    foreach (PrintTableCollectionItemColumn col in item.Columns)
                    {
                        DataColumn column = new DataColumn("dt_col" + i, typeof(string));
                        table.Columns.Add(column);
                        i++;
                    }
                }
                if (item.Rows != null)
                {
                    // irow counts every configured row, hidden ones included, so it stays equal to
                    // the row's position in the configuration when it is used to index source grid
                    // rows.
                    int irow = 0;
                    foreach (PrintTableCollectionItemRow row in item.Rows)
                    {
                        bool isVisiible = true;
                        if (row.IsInVisible)
                        {
                            if (ControlInHideMetaControl(row.VisibilityElement))
                            {
                                isVisiible = false;
                            }
                        }
                        if (isVisiible)
                        {
                            DataRow newrow = table.NewRow();
                            int i = 0;
                            foreach (DataColumn column in table.Columns)
                            {
                                if (i < item.Columns.Count)
                                {
                                    if (row.Cells[i].IsTemplate)
                                    {
                                        string[] values_template = new string[row.Cells[i].ValuesTemplate.Length];
                                        for (int ii = 0; ii < row.Cells[i].ValuesTemplate.Length; ii++)
                                        {
                                            values_template[ii] = "";
                                        }
                                        for (int ii = 0; ii < row.Cells[i].ValuesTemplate.Length; ii++)
                                        {
                                            // Template entries without a leading "$" keep the
                                            // empty string set above, so literal values print
                                            // nothing in this builder.
                                            if (row.Cells[i].ValuesTemplate[ii].StartsWith("$"))
                                            {
                                                if (grid == null)
                                                {
                                                    if (row.Cells[i].ctrl != null && row.Cells[i].ctrl[ii] != null)
                                                    {
                                                        values_template[ii] = GetTextElement(row.Cells[i].ctrl[ii]);
                                                    }
                                                    else values_template[ii] = "";
                                                }
                                                else
                                                {
                                                    values_template[ii] = GetRowValue(0, index_page, row.Cells[i].ValuesTemplate[ii], ctrl_list, sCurrentPage);
                                                }
                                            }
                                        }
                                        // Template cells turn the two-character sequence
                                        // backslash-n into a real line break before formatting.
                                        string text_template = row.Cells[i].TextTemplate.Replace(@"\n", Environment.NewLine);
                                        newrow[column] = string.Format(text_template, values_template);
                                    }
                                    else
                                    {
                                        // Values that contain ':' are excluded here because the
                                        // "$cell:grid" form is handled in the next branch.
                                        if (row.Cells[i].Value != null && row.Cells[i].Value.StartsWith("$") && !row.Cells[i].Value.Contains(':'))
                                        {
                                            if (grid == null)
                                            {
                                                if (row.Cells[i].ctrl != null && row.Cells[i].ctrl[0] != null)
                                                {
                                                    string text = GetTextElement(row.Cells[i].ctrl[0], row.Cells[i].Value);
                                                    GridCellItem cellItem = row.Cells[i].ctrl[0] as GridCellItem;
                                                    if (cellItem != null)
                                                    {
                                                        // Double grid cells are reformatted with the cell's
                                                        // own FieldFormat and MaxFloatLength. Date cells are
                                                        // re-parsed and shown as a short date, and text that
                                                        // fails to parse is printed unchanged.
                                                        if (!string.IsNullOrEmpty(text) && cellItem.Type == GridCellType.Double)
                                                        {
                                                            text = Printing.FormatDoubleForPrint(text, cellItem.FieldFormat, cellItem.MaxFloatLength);
                                                        }
                                                        else if (cellItem.Type == GridCellType.Date)
                                                        {
                                                            DateTime date;
                                                            bool parsed = DateTime.TryParse(text, out date);
                                                            if (parsed)
                                                            {
                                                                text = date.ToShortDateString();
                                                            }
                                                        }
                                                    }
                                                    newrow[column] = text;
                                                }
                                                else newrow[column] = "";
                                            }
                                            else
                                            {
                                                string t = GetRowValue(0, index_page, row.Cells[i].Value, ctrl_list, sCurrentPage);
                                                // When the name lookup finds nothing, the value is
                                                // read directly from row irow, column i of a Grid
                                                // whose name equals TableCaption plus the suffix, or
                                                // equals TableCaption with a parent page prefix
                                                // equal to the suffix.
                                                if (string.IsNullOrEmpty(t))
                                                {
                                                    string tablename = item.TableCaption;
                                                    string cellvalue = row.Cells[i].Value;
                                                    if (!string.IsNullOrEmpty(tablename) && !string.IsNullOrEmpty(cellvalue))
                                                    {
                                                        BaseControl[] tables = ctrl_list
                                                            .Where(t1 => (t1.Name == tablename + sCurrentPage) || (t1.Name == tablename && t1.ParentPage.ParentPrefix == sCurrentPage))
                                                            .ToArray<BaseControl>();
                                                        if (tables != null && tables.Count() > 0)
                                                        {
                                                            string computeValue = "";
                                                            // index_page is used as a position in the matched
                                                            // grids, and irow and i as row and cell positions,
                                                            // so the source grid has to line up with the print
                                                            // table's layout.
                                                            if ((tables[index_page] as Grid).Rows[irow].Cells[i].Type == GridCellType.Date)
                                                            {
                                                                computeValue = (tables[index_page] as Grid).Rows[irow].Cells[i].EditValue != null ? (tables[index_page] as Grid).Rows[irow].Cells[i].EditValue.ToString() : "";
                                                                DateTime dateTime;
                                                                bool tryParse = DateTime.TryParse(computeValue, out dateTime);
                                                                if (tryParse)
                                                                {
                                                                    computeValue = dateTime.ToShortDateString();
                                                                }
                                                            }
                                                            else if ((tables[index_page] as Grid).Rows[irow].Cells[i].Source != null)
                                                            {
                                                                if ((tables[index_page] as Grid).Rows[irow].Cells[i].EditValue != null)
                                                                {
                                                                    // Cells that have a Source print the Description of
                                                                    // the item whose Code equals the cell value, and
                                                                    // null when no code matches.
                                                                    computeValue = (tables[index_page] as Grid).Rows[irow].Cells[i].Source.Items
                                                                   .Where(it => it.Code == (tables[index_page] as Grid).Rows[irow].Cells[i].EditValue.ToString())
                                                                   .Select(it => it.Description)
                                                                   .SingleOrDefault();
                                                                }
                                                                else
                                                                {
                                                                    computeValue = "";
                                                                }
                                                            }
                                                            else
                                                            {
                                                                computeValue = (tables[index_page] as Grid).Rows[irow].Cells[i].EditValue != null ? (tables[index_page] as Grid).Rows[irow].Cells[i].EditValue.ToString() : "";
                                                            }
                                                            newrow[column] = computeValue;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                     newrow[column] = t;
                                                }
                                            }

                                        }
                                        else if (row.Cells[i].Value != null && row.Cells[i].Value.StartsWith("$") && row.Cells[i].Value.Contains(':'))
                                        {
                                            if (grid == null)
                                            {
                                                // The display text was computed into ValuesCells by
                                                // InitializeTableCollection. Inside a grid page the
                                                // column is not assigned and keeps the DataTable
                                                // default.
                                                newrow[column] = row.ValuesCells[i];
                                            }
                                        }
                                        else if (row.Cells[i].Value != null && row.Cells[i].Value.Contains("!"))
                                        {
                                            // Splits on both '!' and space with empty parts
                                            // removed, so "Items!Price" and "Items ! Price" both
                                            // give ["Items", "Price"].
                                            string[] sTableName_sCellName = row.Cells[i].Value.Split("! ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                            string tablename = sTableName_sCellName[0] ?? "";
                                            string cellvalue = sTableName_sCellName[1] ?? "";
                                            if (!string.IsNullOrEmpty(tablename) && !string.IsNullOrEmpty(cellvalue))
                                            {
                                                // Finds the grids whose names start with the table
                                                // name, picks the one at position index_page, and
                                                // reads cell [irow][i].
                                                BaseControl[] tables = ctrl_list
                                                .Where(t => t.Name.StartsWith(tablename))
                                                .ToArray<BaseControl>();
                                                if (tables != null && tables.Count() > 0)
                                                {
                                                    string cell_value = (tables[index_page] as Grid).Rows[irow].Cells[i].EditValue.ToString();
                                                    // The raw value is reformatted as a number with the
                                                    // cell's format settings. Text that is not a number
                                                    // is returned with its spaces removed.
                                                    cell_value = FormatDoubleForPrint((tables[index_page] as Grid).Rows[irow].Cells[i].EditValue.ToString(), 
                                                    (tables[index_page] as Grid).Rows[irow].Cells[i].FieldFormat, (tables[index_page] as Grid).Rows[irow].Cells[i].MaxFloatLength);
                                                    newrow[column] = cell_value;
                                                }
                                            }
                                        }
                                        else if (row.Cells[i].Value !=null)
                                        {
                                            // Literal cell text, with backslash-n sequences turned
                                            // into line breaks.
                                            string cell_value = row.Cells[i].Value.Replace(@"\n", Environment.NewLine);
                                            newrow[column] = cell_value;
                                        }
                                        else
                                        {
                                            newrow[column] = "";
                                        }
                                    }
                                }
                                i++;
                            }
                            table.Rows.Add(newrow);
                        }
                        irow++;
                    }
                }
                return new TableCollectionLinkTemplate(item, table);
            }

            /// <summary>
            /// Wraps the GridAddedRow bound to the item. If item.ctrl is of another type, the
            /// template receives null.
            /// </summary>
            public LinkBase GetLinkTableAddedRow(PrintTableCollectionItem item)
            {
                GridAddedRow grid = item.ctrl as GridAddedRow;
                return new GridAddedRowLinkTemplate(grid, item);
            }

            /// <summary>
            /// Builds a two-column (dt_name, dt_value) table from the sub-items in list_table.
            /// Outside a grid page, Element sub-items become caption/value rows (hidden ones are
            /// skipped) and Template sub-items become TableHeader/formatted-text rows. Inside a
            /// grid page, only Template sub-items are printed, with "$name" values resolved on that
            /// page.
            /// </summary>
            public LinkBase GetLinkTable(PrintElementContext collection, GridAddedPage parent_grid, int index_page)
            {
                DataTable table = new DataTable("newTable");
                DataColumn[] columns = new DataColumn[2];
                columns[0] = new DataColumn("dt_name", typeof(string));
                columns[1] = new DataColumn("dt_value", typeof(string));
                table.Columns.AddRange(columns);
                foreach (PrintElementContext context in collection.list_table)
                {
                    string name = string.Empty;
                    string value = string.Empty;
                    if (parent_grid == null)
                    {
                        if (context.Option.ItemType == PrintItemType.Element)
                        {
                            // Uses the same hidden-control test as ControlInHideMetaControl. A
                            // hidden element adds no row at all.
                            if (context.ctrls[0] != null && context.ctrls[0].Parent is MetaConrol && !(context.ctrls[0].Parent as MetaConrol).Visible ||
                    (context.ctrls[0] != null && context.ctrls[0].ParentPage != null && (context.ctrls[0].ParentPage.tlItem == null || !context.ctrls[0].ParentPage.tlItem.Visible))) continue;
                            if (context.ctrls[0] != null)
                            {
                                name = context.ctrls[0].Caption;
                                value = GetTextElement(context.ctrls[0]);
                            }
                            if (string.IsNullOrEmpty(value.Trim())) value = "";
                            // An Element with no bound control still adds a row, with empty name
                            // and value.
                            table.Rows.Add(name, value);
                        }
                        else if (context.Option.ItemType == PrintItemType.Template)
                        {
                            context.Option.TextTemplate = context.Option.TextTemplate.Replace(@"\n", Environment.NewLine);
                            string textvalue;
                            if (context.Values != null)
                            {
                                for (int i = 0; i < context.Values.Length; i++)
                                {
                                    // Blanks values that contain only whitespace, and writes them
                                    // back into the context's Values.
                                    if (context.Values[i] != null && context.Values[i].Trim().Length == 0) context.Values[i] = "";
                                }
                                textvalue = string.Format(context.Option.TextTemplate, context.Values);
                            }
                            else textvalue = context.Option.TextTemplate;
                            table.Rows.Add(context.TableHeader, textvalue);
                        }
                    }
                    else
                    {
                        if (context.Option.ItemType == PrintItemType.Template)
                        {
                            context.Option.TextTemplate = context.Option.TextTemplate.Replace(@"\n", Environment.NewLine);
                            string textvalue;
                            if (context.Values != null)
                            {
                                string[] sValues = new string[context.Values.Length];
                                for (int i = 0; i < context.Values.Length; i++)
                                {
                                    if (context.Option.Values[i].StartsWith("$"))
                                    {
                                        // The page index is appended, so "$City" with index_page 1
                                        // looks for "City$1" among the controls of the grid's "-1"
                                        // page.
                                        string sName = context.Option.Values[i].Trim('$') + "$" + index_page;
                                        List<BaseControl> ctrl_list = GetChildrenGridAddedPage(parent_grid, index_page);
                                        foreach (BaseControl ctr in ctrl_list)
                                        {
                                            if (ctr.Name == sName)
                                            {
                                                // There is no break, so if several controls share
                                                // the name the last one wins.
                                                sValues[i] = GetValueBaseControl(ctr);
                                            }
                                        }
                                    }
                                    // Non-"$" values stay null in sValues and print empty. Blank
                                    // precomputed values also force "".
                                    if (context.Values[i] != null && context.Values[i].Trim().Length == 0) sValues[i] = "";
                                }
                                textvalue = string.Format(context.Option.TextTemplate, sValues);
                            }
                            else textvalue = context.Option.TextTemplate;
                            table.Rows.Add(context.TableHeader, textvalue);
                        }
                    }
                }
                return new TableLinkTemplate(collection, table);
            }

            /// <summary>
            /// Resolves a "$name" reference. Leading and trailing "$" are removed and sCurrentPage
            /// is appended, so "$Total" with "$2" becomes "Total$2". The first control with exactly
            /// that name gives its GetValueBaseControl text, which is already "" for hidden
            /// controls. No match gives "".
            /// </summary>
            public string GetRowValue(int index_parent_page, int index_page, string cell_value, List<BaseControl> list, string sCurrentPage = null)
            {
                string cellValue = "";
                string sName = cell_value.Trim('$') + sCurrentPage;
                foreach (BaseControl ctrl in list)
                {
                    if ((ctrl.Name == sName))
                    {
                        if (ControlInHideMetaControl(ctrl)) cellValue = "";
                        cellValue = GetValueBaseControl(ctrl);
                        break;
                    }
                }
                return cellValue;
            }
        }
        #region Fields

        /// <summary>
        /// The mediator supplies the current View and Report each time one of them is read, so both
        /// always reflect the mediator's current state.
        /// </summary>
        EditorMediator mediator;
        EditorView View { get { return mediator.View as EditorView; } }
        Report Report { get { return mediator.Report; } }
        /// <summary>
        /// Names of invisible MetaConrols on the page being printed, filled by
        /// FindHiddenMetaControl and read by GetAllControls. It is created at the start of
        /// PrintSetting.
        /// </summary>
        List<string> list_meta;
        /// <summary>
        /// Flattened list of every report control, parents before their children. PreparePrint
        /// rebuilds it, and name lookups in ActionPrepareReportMy and AddPageElement search it.
        /// </summary>
        List<BaseControl> report_children = new List<BaseControl>();
        /// <summary>
        /// Footer text that both print paths put at the centre of the bottom of each page.
        /// </summary>
        string footer = "[Страница # из # страниц]";
        #endregion

        #region Methods
        public Printing(EditorMediator mediator)
        {
            this.mediator = mediator;
            // PreviewLocalizer.Active is static, so installing this localizer affects every
            // DevExpress preview in the process, not just this instance.
            PreviewLocalizer.Active = new RussianPrintLocalizer();
        }

        /// <summary>
        /// Callback for ReportUtils.DoAction. It records the names of invisible MetaConrols and
        /// needs list_meta to exist already.
        /// </summary>
        void FindHiddenMetaControl(BaseControl ctrl)
        {
            if (ctrl is MetaConrol)
                if (!(ctrl as MetaConrol).Visible) list_meta.Add(ctrl.Name);
        }

        /// <summary>
        /// Adds a title block made of paragraph newlines, the caption in bold and centred at the
        /// given emSize, and the same number of newlines again. PrintSetting uses 5 and 16 for the
        /// report title and 1 and 12 for nested page captions.
        /// </summary>
        private void AddMainPageHeaderFooter(CompositeLink MainPage, string reportName, int paragraph, float size)
        {
            MainPage.Links.Add(new TextLink(new string('\n', paragraph), "Times New Roman", 11));
            TextLink link = new TextLink(reportName, "Times New Roman", 11);
            link.FontStyle = FontStyle.Bold;
            link.emSize = size;
            link.HAlignment = StringAlignment.Center;
            MainPage.Links.Add(link);
            MainPage.Links.Add(new TextLink(new string('\n', paragraph), "Times New Roman", 11));
        }

        /// <summary>
        /// Plain print path. It builds one portrait A4 CompositeLink with the upper-cased report
        /// caption as page header. For each shown page it prints every non-hidden control through
        /// the static GetLink, with grid captions as headings. It then builds the document and
        /// previews or exports it. AddHeaderFooter adds the large title block at the start and a
        /// SignLink at the end.
        /// </summary>
        private void PrintSetting(List<Page> PagePanels, ExportEnum export_option, string filename, bool AddHeaderFooter)
        {
            string reportName = Report.Caption.ToUpper();
            PrintingSystem printingSystem = new PrintingSystem();
            CompositeLink MainPage = new CompositeLink(printingSystem);
            MainPage.Landscape = false;
            MainPage.PaperKind = PaperKind.A4;
            List<BaseControl> controls = new List<BaseControl>();
            List<BaseControl> allControls = new List<BaseControl>();
            list_meta = new List<string>();

            // In this path the header always shows the report name. The template path shows it
            // only when ShowHeader is set.
            PageHeaderFooter headerFooter = MainPage.PageHeaderFooter as PageHeaderFooter;
            headerFooter.Header.Content.Clear();
            headerFooter.Header.Content.Add(reportName);

            if (AddHeaderFooter)
            {
                AddMainPageHeaderFooter(MainPage, reportName, 5, 16);
            }

            foreach (Page p in PagePanels)
            {
                // Both lists are reused for each page, so only the current page's controls and
                // hidden names are considered.
                controls.Clear();
                list_meta.Clear();
                if (p.IsShownPanel)
                {
                    ReportUtils.DoAction(p.Children, FindHiddenMetaControl);

                    // GetAllControls skips hidden MetaConrols and does not descend into nested
                    // Pages, so a nested page's controls are printed only through its own entry in
                    // PagePanels.
                    controls.AddRange(GetAllControls(p.Children, list_meta));
                    // Only pages that have a parent get a small caption heading. A root page
                    // relies on the report title.
                    if (p.Parent != null)
                    {
                        AddMainPageHeaderFooter(MainPage, p.Caption, 1, 12);
                    }
                    foreach (BaseControl c in controls)
                    {
                        if (c is BaseGrid)
                        {
                            string mainHeaderTable = string.Empty;
                            if (c is BaseGrid && !(c as BaseGrid).HideCaption)
                            {
                                mainHeaderTable = ((BaseGrid)c).Caption;
                            }
                            // Grids with HideCaption or a blank caption get no heading line.
                            if (mainHeaderTable.Trim().Length != 0)
                            {
                                LinkBase headerTable = GetLinkHeaderTable(mainHeaderTable);
                                if (headerTable != null)
                                {
                                    // Each link goes into both the printing system's collection
                                    // and the composite link that lays out the document.
                                    printingSystem.Links.Add(headerTable);
                                    MainPage.Links.Add(headerTable);
                                    MainPage.Links.Add(new TextLink("\n", "Times New Roman", 11));
                                }
                            }
                        }
                        List<LinkBase> links = GetLink(c, 11, PrintingFont.TNR);
                        foreach (LinkBase bl in links)
                        {
                            if (bl != null)
                            {
                                printingSystem.Links.Add(bl);
                                MainPage.Links.Add(bl);
                            }
                        }
                    }
                    // A newline and an empty Link close each page's block.
                    Link nullLink = new Link();
                    MainPage.Links.Add(new TextLink("\n", "Times New Roman", 11));
                    MainPage.Links.Add(nullLink);
                }
            }
            if (AddHeaderFooter)
                MainPage.Links.Add(new SignLink());
            headerFooter.Footer.Content.Clear();
            headerFooter.Footer.Content.Add(footer);
            headerFooter.Footer.LineAlignment = BrickAlignment.Center;
            // The document has to be built before it is shown or exported.
            MainPage.CreateDocument();
            switch (export_option)
            {
                case ExportEnum.Preview:
                    printingSystem.PreviewRibbonFormEx.ShowDialog();
                    break;
                case ExportEnum.Pdf:
                    printingSystem.ExportToPdf(filename);
                    OpenFileExport(filename);
                    break;
                case ExportEnum.Rtf:
                    printingSystem.ExportToRtf(filename);
                    OpenFileExport(filename);
                    break;
                case ExportEnum.Excel:
                    // XLS export writes cell values as text.
                    printingSystem.ExportOptions.Xls.TextExportMode = TextExportMode.Text;
                    printingSystem.ExportToXls(filename);
                    OpenFileExport(filename);
                    break;
            }
        }

        /// <summary>
        /// Heading link for a table caption in Times New Roman.
        /// </summary>
        public static LinkBase GetLinkHeaderTable(string caption)
        {
            return new TextLink(string.Format("{0}", caption), "Times New Roman", 11);
        }

        /// <summary>
        /// Maps the font option to a font family name. Every value other than Courier or Arial
        /// falls back to Times New Roman.
        /// </summary>
        public static string GetFont(PrintingFont font)
        {
            string font_type = string.Empty;
            if (font == PrintingFont.Courier)
                font_type = "Courier New";
            else if (font == PrintingFont.Arial)
            {
                font_type = "Arial";
            }
            else
                font_type = "Times New Roman";
            return font_type;
        }

        /// <summary>
        /// Prints a DataTable through a detached GridControl built by GetGrid. Column captions and
        /// widths are copied by position from the source grid's columns, so the source must have at
        /// least as many columns as dt. Any gc that is neither Grid nor GridAddedRow is treated as
        /// GridAddedPage.
        /// </summary>
        public static LinkBase PrintGrid(DataTable dt, Font font, bool hide_header, BaseGrid gc)
        {
            PrintableComponentLink link = new PrintableComponentLink();
            GridControl grid = GetGrid(dt, font, hide_header);
            GridView view = grid.MainView as GridView;
            Grid g = null;
            GridAddedRow gridRow = null;
            GridAddedPage gridPage = null;
            // HeightHeaderGrid is read before the type checks, so gc must not be null.
            view.ColumnPanelRowHeight = gc.HeightHeaderGrid;
            if (gc is Grid)
            {
                g = gc as Grid;
            }
            else if (gc is GridAddedRow)
            {
                gridRow = gc as GridAddedRow;
            }
            else
            {
                gridPage = gc as GridAddedPage;
            }
            for (int i = 0; i < view.Columns.Count; i++)
            {
                if (g != null)
                {
                    view.Columns[i].Caption = g.Columns[i].Caption;
                    view.Columns[i].Width = g.Columns[i].WidthColumn;
                }
                else if (gridRow != null)
                {
                    view.Columns[i].Caption = gridRow.Columns[i].Caption;
                    view.Columns[i].Width = gridRow.Columns[i].WidthColumn;
                }
                else if (gridPage != null)
                {
                    view.Columns[i].Caption = gridPage.Columns[i].Caption;
                    view.Columns[i].Width = gridPage.Columns[i].WidthColumn;
                }
            }
            link.Component = grid;
            return link;
        }

        /// <summary>
        /// Builds an off-screen grid for printing. Rows use a wrapping memo editor, automatic row
        /// height and fixed column widths, and a printed header is shown only when hide_header is
        /// false. One grid column is created per data column and bound by the data column's
        /// caption.
        /// </summary>
        static GridControl GetGrid(DataTable dt, Font font, bool hide_header)
        {
            GridControl grid = new GridControl();
            GridView view = new GridView();
            grid.Name = "grid";
            grid.MainView = view;
            grid.ViewCollection.AddRange(new BaseView[] { view });
            grid.BindingContext = new BindingContext();
            // The memo editor lets long cell text wrap over several lines. ExportMode.Value
            // exports the underlying values rather than the displayed text.
            DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit repo = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
            repo.Appearance.Options.UseTextOptions = true;
            repo.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            repo.ExportMode = DevExpress.XtraEditors.Repository.ExportMode.Value;
            repo.Name = "repo1";
            grid.RepositoryItems.Add(repo);
            view.OptionsView.ColumnAutoWidth = false;
            view.OptionsView.RowAutoHeight = true;
            view.Name = "view";
            view.Appearance.Row.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            view.Appearance.Row.Font = font;
            view.OptionsView.ShowColumnHeaders = !hide_header;
            view.OptionsPrint.PrintHeader = !hide_header;
            view.Appearance.HeaderPanel.Font = font;
            view.AppearancePrint.HeaderPanel.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            view.AppearancePrint.HeaderPanel.BackColor = Color.Transparent;
            view.AppearancePrint.HeaderPanel.ForeColor = Color.Transparent;
            // These assignments replace the Transparent colours set just above, so the printed
            // header ends up white text on black.
            view.AppearancePrint.HeaderPanel.BackColor = Color.Black;
            view.AppearancePrint.HeaderPanel.BorderColor = Color.White;
            view.AppearancePrint.HeaderPanel.ForeColor = Color.White;
            view.AppearancePrint.HeaderPanel.Options.UseTextOptions = true;
            view.Appearance.HeaderPanel.TextOptions.HAlignment = HorzAlignment.Center;
            view.AppearancePrint.Row.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            view.Appearance.HeaderPanel.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            view.OptionsView.ColumnAutoWidth = false;
            int i = 0;
            foreach (DataColumn col in dt.Columns)
            {
                DevExpress.XtraGrid.Columns.GridColumn column = new DevExpress.XtraGrid.Columns.GridColumn();
                column.Name = col.Caption;
                // DataColumn.Caption defaults to ColumnName when it is not set, so FieldName
                // normally matches the data column.
                column.FieldName = col.Caption;
                column.ColumnEdit = repo;
                view.Columns.Add(column);
                view.Columns[i].Visible = true;
                view.Columns[i].VisibleIndex = i;
                i++;
            }
            grid.Width = 1200;
            view.GridControl = grid;
            // The grid is initialised before the data source is attached.
            grid.ForceInitialize();
            grid.DataSource = dt;
            return grid;
        }

        /// <summary>
        /// Inserts a space every three digits to the left of the first comma, or of the end of the
        /// text, working from right to left so earlier insert positions stay valid. "1234567,89"
        /// gives "1 234 567,89", and "12345" gives "12 345". A dot is not treated as a separator,
        /// so callers replace it with a comma first.
        /// </summary>
        public static string FormatDoubleForPrint(string value)
        {
            string cell_value = value;
            if (!string.IsNullOrEmpty(value))
            {
                int i = value.Length - 3;
                cell_value = value;
                if (value.Contains(","))
                {
                    i = value.IndexOf(',') - 3;
                }
                while (i > -1)
                {
                    cell_value = cell_value.Insert(i, " ");
                    i = i - 3;
                }
            }
            // Trim removes the space inserted at index 0 when the integer part has a multiple of
            // three digits, so "123" stays "123".
            return cell_value.Trim();
        }

        /// <summary>
        /// Reformats numeric text with a custom .NET pattern. Spaces are removed and the text is
        /// parsed with the current culture, and text that does not parse is returned as it is. A
        /// non-empty FieldFormat is used directly. Otherwise the pattern is a space-grouped integer
        /// part ending in "0." followed by the decimal part.
        /// </summary>
        public static string FormatDoubleForPrint(string value, string FieldFormat, int MaxFloatLength)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            double res;
            value = value.Replace(" ", "");
            bool TryParse = Double.TryParse(value, out res);
            if (!TryParse)
            {
                return value;
            }
            string displayFormat = "# ### ### ### ### ### ### ### ##0.";
            // Pattern choice: MaxFloatLength 2 appends "00" (always two decimals), 3 appends "###"
            // (up to three, trailing zeros dropped), and zero or less appends eleven "#".
            if (string.IsNullOrEmpty(FieldFormat))
            {
                if (MaxFloatLength == 2)
                {
                    for (int i = 0; i < MaxFloatLength; i++)
                    {
                        displayFormat += "0";
                    }
                }
                else if (MaxFloatLength > 0)
                {
                    for (int i = 0; i < MaxFloatLength; i++)
                    {
                        displayFormat += "#";
                    }
                }
                else
                {
                    displayFormat += "###########";
                }
            }
            else
            {
                displayFormat = FieldFormat;
            }
            // In a custom pattern the "." stands for the culture's decimal separator and the
            // spaces are literal group separators.
            return string.Format("{0:" + displayFormat + "}", res);
        }

        /// <summary>
        /// Builds the links for one report control. Grid, GridAddedRow and GridAddedPage give a
        /// single grid link when Data is set, and otherwise an empty list. A MetaGrid gives the
        /// links of each table, with optimal width calculation turned off. Any other control gives
        /// one text link: the caption alone for a SimpleLabel, "caption: value" when there is a
        /// caption, or a bold value when there is none.
        /// </summary>
        public static List<LinkBase> GetLink(BaseControl control, float text_size, PrintingFont font_item, bool calcOptimal = true)
        {
            Font font = new Font(Printing.GetFont(font_item), text_size, FontStyle.Regular);
            List<LinkBase> Links = new List<LinkBase>();
            if (control is Grid)
            {
                Grid g = control as Grid;
                if (g.Data != null)
                {
                    Links.Add(new GridLink(g, font, calcOptimal)); 
                }
                return Links;
            }
            else if (control is GridAddedRow)
            {
                GridAddedRow g = control as GridAddedRow;
                if (g.Data != null)
                    Links.Add(new GridAddedRowLink(g, font, calcOptimal));
                return Links;
            }
            else if (control is GridAddedPage)
            {
                GridAddedPage g = control as GridAddedPage;
                if (g.Data != null)
                    Links.Add(new GridAddedPageLink(g, font, calcOptimal));
                return Links;
            }
            else if (control is MetaGrid)
            {
                foreach (BaseGrid b in (control as MetaGrid).Tables)
                {
                    Links.AddRange(Printing.GetLink(b, text_size, font_item, false));
                }
                return Links;
            }
            else
            {
                string caption = control.Caption;
                string value = string.Empty;
                LinkBase link;
                if (control is SimpleEdit && (control as SimpleEdit).EditValue != null && (control as SimpleEdit).EditValue != DBNull.Value)
                {
                    if ((control as SimpleEdit).DataType == SimpleDataType.Bool)
                    {
                        bool b = (bool)(control as SimpleEdit).EditValue;
                        if (b)
                            value = "Да";
                        else
                            value = "Нет";
                    }
                    else if ((control as SimpleEdit).DataType == SimpleDataType.Double)
                    {
                        // Dots become commas before digit grouping, so 1234.5 becomes "1234,5" and
                        // prints as "1 234,5".
                        value = control.EditValue.ToString().Replace('.', ',');
                        value = FormatDoubleForPrint(value);
                    }
                    else if ((control as SimpleEdit).DataType == SimpleDataType.DateTime)
                    {
                        value = Convert.ToDateTime((control as SimpleEdit).EditValue).ToShortDateString();
                    }
                    else if ((control as SimpleEdit).DataType == SimpleDataType.Integer)
                    {
                        value = control.EditValue.ToString();
                        // Integer values are also grouped, so "25000" prints as "25 000".
                        value = FormatDoubleForPrint(value);
                    }
                    else if (control.EditValue != null)
                    {
                        value = control.EditValue.ToString();
                    }
                }
                else if (control.EditValue != null)
                {
                    value = control.EditValue.ToString();
                }
                if (control is SimpleLabel)
                {
                    link = new TextLink(string.Format("{0}", caption), GetFont(font_item), 11);
                }
                else
                {
                    if (value.Trim().Length == 0)
                        value = "";
                    // A control with a blank caption prints only its value, wrapped in <b> tags.
                    if (caption.Trim() == string.Empty)
                        link = new TextLink(string.Format("<b>{0}</b>", value), GetFont(font_item), 11);
                    else
                        link = new TextLink(string.Format("{0}: {1}", caption, value.Trim()), GetFont(font_item), 11);
                }
                Links.Add(link);
                return Links;
            }
        }
        #endregion

        /// <summary>
        /// Handler for the empty Link that AddPageElement adds for page-break templates. It inserts
        /// a page break at the start of that link's detail area.
        /// </summary>
        private void NewPage_CreateDetailArea(object sender, CreateAreaEventArgs e)
        {
            e.Graph.PrintingSystem.InsertPageBreak(0);
        }

        /// <summary>
        /// Flattens page children for printing. Controls named in hiddenNames are skipped together
        /// with their contents. A MetaConrol is replaced by its own flattened children, and a
        /// nested Page is left out along with everything inside it.
        /// </summary>
        List<BaseControl> GetAllControls(List<BaseControl> children, List<string> hiddenNames)
        {
            List<BaseControl> res = new List<BaseControl>();
            foreach (BaseControl p in children)
            {
                bool find = false;
                foreach (string s in hiddenNames)
                {
                    if (p.Name == s)
                    {
                        find = true;
                        break;
                    }
                }
                if (!find)
                {
                    if (!(p is Page) && !(p is MetaConrol))
                    {
                        res.Add(p);
                    }
                    if (p is MetaConrol)
                    {
                        res.AddRange(GetAllControls(p.Children, hiddenNames));
                    }
                }
            }
            return res;
        }

        public void PrintOnSettings()
        {
            // PreparePrint has to run first so that printContext and the control bindings reflect
            // the current report.
            PreparePrint();
            PrintOnSettings(printContext, ExportEnum.Preview, "");
        }

        public void ExportOnSettings(ExportEnum export_option, string filter)
        {
            // The contexts are rebuilt before the save dialog opens, so they are rebuilt even if
            // the user cancels. A filter of "pdf" gives the dialog filter "(*.pdf)|*.pdf".
            PreparePrint();
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = string.Format("(*.{0})|*.{0}", filter);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    PrintOnSettings(printContext, export_option, dialog.FileName);
                }
                catch (Exception ex)
                {
                    ErrorHelper.Show(ex);
                }
            }
        }

        /// <summary>
        /// Turns each sub-entry of a Table item into its own Element or Template context, copying
        /// its display settings and TemplateHeader, and adds it to list_table. The Values array is
        /// shared by reference with the configured entry, not copied.
        /// </summary>
        private void AddPrintElementContextTable(PrintElementContext item)
        {
            for (int j = 0; j < item.Option.PrintItems.Count; j++)
            {
                List<PrintElementContext> sublist = new List<PrintElementContext>();
                PrintItem pi = new PrintItem();
                pi.Alignment = item.Option.PrintItems[j].Alignment;
                pi.VAlignment = item.Option.PrintItems[j].VAlignment;
                pi.ElementName = item.Option.PrintItems[j].ElementName;
                pi.TextTemplate = item.Option.PrintItems[j].TextTemplate;
                pi.Values = item.Option.PrintItems[j].Values;
                pi.TextSize = item.Option.PrintItems[j].TextSize;
                pi.IsItalic = item.Option.PrintItems[j].IsItalic;
                pi.IsBackGround = item.Option.PrintItems[j].IsBackGround;
                // Any TableItemType other than Element or Template leaves pi with PrintItem's
                // default ItemType.
                if (item.Option.PrintItems[j].TableItemType == PrintTableItemType.Element)
                {
                    pi.ItemType = PrintItemType.Element;
                }
                else if (item.Option.PrintItems[j].TableItemType == PrintTableItemType.Template)
                {
                    pi.ItemType = PrintItemType.Template;
                }
                PrintElementContext el = new PrintElementContext(pi);
                el.TableHeader = item.Option.PrintItems[j].TemplateHeader;
                el.list_subtable = sublist;
                item.list_table.Add(el);
            }
        }

        /// <summary>
        /// Top-level contexts, one per entry of Report.PrintingForm.PrintItems in configuration
        /// order. The non-Excel branch of PrintOnSettings appends an extra "end" item to it.
        /// </summary>
        List<PrintElementContext> printContext;

        /// <summary>
        /// Resets the helper lists and rebuilds printContext from the form's print items. It fills
        /// "#" placeholders, expands tables and collections, flattens the report into
        /// report_children and binds every context to its controls.
        /// </summary>
        private void PreparePrint()
        {
            listPrintItems.Clear();
            liPTItems.Clear();
            liPTItemsGrid.Clear();
            listPrintCollections.Clear();
            // Clearing printContext first means the rebuild branch below runs on every call.
            if (printContext != null) printContext.Clear();
            if (printContext == null || printContext.Count == 0)
            {
                printContext = new List<PrintElementContext>();
                foreach (PrintItem option in Report.PrintingForm.PrintItems)
                {
                    printContext.Add(new PrintElementContext(option));
                }
                foreach (PrintElementContext context in printContext)
                {
                    if (context.Option.ItemType == PrintItemType.Template && context.Values != null)
                    {
                        for (int i = 0; i < context.Values.Length; i++)
                        {
                            // "#version" is replaced by this assembly's version. Any other "#name"
                            // takes the Data of the organization entry whose Name matches, and a
                            // value with no match stays null.
                            if (context.Option.Values[i].StartsWith("#"))
                            {
                                if (context.Option.Values[i] == "#version")
                                {
                                    context.Values[i] = GetType().Assembly.GetName().Version.ToString();
                                }
                                else
                                {
                                    foreach(OrganizationDataConfig.OrganizationDataInfo organizationDataInfo in AppGlobal.Instance.OrganizationConfig.ListOrganizationDataInfo)
                                    {
                                        if ("#" + organizationDataInfo.Name == context.Option.Values[i]) context.Values[i] = organizationDataInfo.Data;
                                    }
                                }
                            }
                        }
                    }
                    else if (context.Option.ItemType == PrintItemType.Table)
                    {
                        AddPrintElementContextTable(context);
                    }
                    else if (context.Option.ItemType == PrintItemType.TableCollection)
                    {
                        context.table_collection = context.Option.PrintTableCollectionItems;
                    }
                    else if (context.Option.ItemType == PrintItemType.CollectionItem)
                    {
                        // Collections are expanded two levels deep. Children are turned into
                        // contexts and added to list_table. Grandchildren are turned into
                        // contexts, and their Element items are recorded in listPrintItems.
                        listPrintCollections.Add(context);
                        foreach (PrintItem pitem in context.Option.CollectionItems)
                        {
                            PrintElementContext item = new PrintElementContext(pitem);
                            if (item.Option.ItemType == PrintItemType.Table)
                            {
                                AddPrintElementContextTable(item);
                            }
                            else if (item.Option.ItemType == PrintItemType.TableCollection)
                            {
                                item.table_collection = pitem.PrintTableCollectionItems;
                            }
                            else if (item.Option.ItemType == PrintItemType.Element)
                            {
                                listPrintItems.Add(pitem);
                            }
                            else if (item.Option.ItemType == PrintItemType.CollectionItem)
                            {
                                listPrintCollections.Add(item);
                                foreach (PrintItem pitem2 in item.Option.CollectionItems)
                                {
                                    PrintElementContext item2 = new PrintElementContext(pitem2);
                                    if (item2.Option.ItemType == PrintItemType.Table)
                                    {
                                        AddPrintElementContextTable(item2);
                                    }
                                    else if (item2.Option.ItemType == PrintItemType.TableCollection)
                                    {
                                        item2.table_collection = pitem.PrintTableCollectionItems;
                                    }
                                    else if (item2.Option.ItemType == PrintItemType.Element)
                                    {
                                        listPrintItems.Add(pitem2);
                                    }
                                }
                            }
                            context.list_table.Add(item);
                        }
                    }
                }
                report_children.Clear();
                GetAllChildrenReport(Report.Children, report_children);
                // Runs after report_children is filled, because every binding is a name lookup in
                // that list.
                ActionPrepareReportMy(printContext);
            }
            else
            {
                ReCalcPrintContext();
            }
        }
        /// <summary>
        /// Depth-first flattening that adds each control before its contents. It goes into pages,
        /// grid pages, meta controls and added-page grids, MetaGrid tables, Grid columns, rows and
        /// cells, and the columns of GridAddedRow.
        /// </summary>
        private void GetAllChildrenReport(List<BaseControl> children, List<BaseControl> list)
        {
            foreach (BaseControl ctrl in children)
            {
                list.Add(ctrl);
                if ((ctrl is Page) || (ctrl is GridPage) || ctrl is MetaConrol || ctrl is GridAddedPage) GetAllChildrenReport(ctrl.Children, list);
                if (ctrl is MetaGrid) GetAllChildrenReport((ctrl as MetaGrid).Tables.ToList<BaseControl>(), list);
                if (ctrl is Grid)
                {
                    GetAllChildrenReport((ctrl as Grid).Columns.ToList<BaseControl>(), list);
                    GetAllChildrenReport((ctrl as Grid).Rows.ToList<BaseControl>(), list);
                    foreach(GridRow row in (ctrl as Grid).Rows)
                    GetAllChildrenReport(row.Cells.ToList<BaseControl>(), list);
                }
                if (ctrl is GridAddedRow)
                {
                    GetAllChildrenReport((ctrl as GridAddedRow).Columns.ToList<BaseControl>(), list);
                }
            }
        }

        /// <summary>
        /// Replaces the list with all cells of the grid, row by row. InitializeTableCollection uses
        /// it to cache the grid that a "$cell:grid" reference points to.
        /// </summary>
        private void GetAllChildrenGrid(Grid grid, List<BaseControl> list)
        {
            list.Clear();
            foreach (var row in grid.Rows)
            {
                list.AddRange(row.Cells);
            }
        }

        /// <summary>
        /// Sets A4 paper and the centred footer. The header shows the report name only when
        /// ShowHeader is set.
        /// </summary>
        private void SetPageHeaderFooter(CompositeLink MainPage, string reportName)
        {
            MainPage.PaperKind = PaperKind.A4;
            PageHeaderFooter headerFooter = MainPage.PageHeaderFooter as PageHeaderFooter;
            headerFooter.Footer.Content.Clear();
            headerFooter.Footer.Content.Add(footer);
            headerFooter.Footer.LineAlignment = BrickAlignment.Center;
            if (Report.PrintingForm.ShowHeader)
            {
                headerFooter.Header.Content.Clear();
                headerFooter.Header.Content.Add(reportName);
            }
        }

        /// <summary>
        /// Template print path. Excel output uses a single composite link with a fixed title and
        /// every visible item, without orientation changes. Other outputs build an optional title
        /// page in the main printing system. Visible items are then grouped into runs that share
        /// the same orientation, each run getting its own CompositeLink and PrintingSystem, and
        /// their pages are appended to the main system with continuous page numbers.
        /// </summary>
        private void PrintOnSettings(List<PrintElementContext> printContext, ExportEnum export_option, string filename)
        {
            string reportName = Report.Caption.ToUpper();
            PrintingSystem printingSystem = new PrintingSystem();
            if (export_option == ExportEnum.Excel)
            {
                CompositeLink MainPage = new CompositeLink(printingSystem);
                MainPage.Landscape = false;
                MainPage.PaperKind = PaperKind.A4;
                PageHeaderFooter headerFooter = MainPage.PageHeaderFooter as PageHeaderFooter;
                if (Report.PrintingForm.ShowHeader)
                {
                    headerFooter.Header.Content.Clear();
                    headerFooter.Header.Content.Add(reportName);
                }
                MainPage.Links.Add(new TextLink(new string('\n', 5), "Times New Roman", 11));
                TextLink link1 = new TextLink(reportName, Printing.GetFont(Report.PrintingForm.Font), 11);
                link1.FontStyle = FontStyle.Bold;
                link1.emSize = 16;
                link1.HAlignment = StringAlignment.Center;
                MainPage.Links.Add(link1);
                MainPage.Links.Add(new TextLink(new string('\n', 5), "Times New Roman", 11));
                foreach (PrintElementContext item in printContext)
                {
                    bool visible = false;
                    if (item.Option.IsInVisible)
                    {
                        if (item.Option.VisibilityElementName != null)
                            GetVisiblePage(Report.Children, item.Option.VisibilityElementName, ref visible);
                    }
                    else visible = true;
                    if (visible)
                    {
                        AddPageElement(item, MainPage, null, 0);
                    }
                }
                MainPage.CreateDocument();
            }
            else
            {
                CompositeLink MPage = new CompositeLink(printingSystem);
                MPage.Landscape = false;
                MPage.PaperKind = PaperKind.A4;
                if (Report.PrintingForm.ShowTitle)
                {
                    MPage.Links.Add(new TextLink(new string('\n', 5), "Times New Roman", 11));
                    TextLink link1 = new TextLink(reportName, Printing.GetFont(Report.PrintingForm.Font), 11);
                    link1.FontStyle = FontStyle.Bold;
                    link1.emSize = 16;
                    link1.HAlignment = StringAlignment.Center;
                    MPage.Links.Add(link1);
                    MPage.Links.Add(new TextLink(new string('\n', 5), "Times New Roman", 11));
                }
                // The title link is built in the main printing system, so its pages come before
                // every appended run.
                MPage.CreateDocument(false);
                // Reads the first context, so printContext must not be empty here.
                bool IsLandscapeCurrent = printContext[0].Option.IsLandscape;
                List<CompositeLink> links = new List<CompositeLink>();
                CompositeLink MainPage = new CompositeLink(new PrintingSystem());
                MainPage.Landscape = IsLandscapeCurrent;
                // System.Drawing.Printing.Margins are in hundredths of an inch, so these are
                // 0.3-inch margins.
                MainPage.Margins = new System.Drawing.Printing.Margins(30, 30, 30, 30);
                SetPageHeaderFooter(MainPage, reportName);
                CompositeLink MainPageToLink = MainPage;
                PrintItem pitem = new PrintItem();
                pitem.ItemType = PrintItemType.Template;
                pitem.TextTemplate = "end";
                // Appends a sentinel item whose orientation is the opposite of the last real item,
                // so the run holding the last real items meets an orientation change and reaches
                // CreateDocument inside the loop. Because it is appended to printContext,
                // PreparePrint clears it on the next run.
                pitem.IsLandscape = !printContext[printContext.Count - 1].Option.IsLandscape;
                PrintElementContext pe = new PrintElementContext(pitem);
                printContext.Add(pe);
                foreach (PrintElementContext item in printContext)
                {
                    bool visible = false;
                    if (item.Option.IsInVisible)
                    {
                        if (item.Option.VisibilityElementName != null)
                            GetVisiblePage(Report.Children, item.Option.VisibilityElementName, ref visible);
                    }
                    else visible = true;
                    if (visible)
                    {
                        // An orientation change closes the current run. Its document is built and
                        // the link is stored, then a fresh link with the new orientation starts
                        // with this item.
                        if (item.Option.IsLandscape != IsLandscapeCurrent)
                        {
                            MainPageToLink.CreateDocument(false);
                            links.Add(MainPageToLink);
                            CompositeLink pagelink = new CompositeLink(new PrintingSystem());
                            pagelink.Landscape = item.Option.IsLandscape;
                            SetPageHeaderFooter(pagelink, reportName);
                            AddPageElement(item, pagelink, null, 0);
                            MainPageToLink = pagelink;
                        }
                        else
                        {
                            AddPageElement(item, MainPageToLink, null, 0);
                        }
                        // Only visible items update the current orientation, so hidden items never
                        // split a run.
                        IsLandscapeCurrent = item.Option.IsLandscape;
                    }
                    Console.WriteLine("Object: {0} TableName {1} ElementName {2}", item.Option, item.Option.TableName ?? "нет", item.Option.ElementName ?? "нет");
                }
                links.Add(MainPageToLink);
                SetPageHeaderFooter(MPage, reportName);
                
                foreach (var link in links)
                {
                    // Each run's pages are copied into the main printing system in run order, and
                    // the page numbers then continue across all runs.
                    printingSystem.Pages.AddRange(link.PrintingSystem.Pages);
                }
                printingSystem.ContinuousPageNumbering = true;
           }
            switch (export_option)
            {
                case ExportEnum.Preview:
                    printingSystem.PreviewRibbonFormEx.ShowDialog();
                    break;
                case ExportEnum.Pdf:
                    printingSystem.ExportToPdf(filename);
                    OpenFileExport(filename);
                    break;
                case ExportEnum.Rtf:
                    printingSystem.ExportToRtf(filename);
                    OpenFileExport(filename);
                    break;
                case ExportEnum.Excel:
                    printingSystem.ExportOptions.Xls.TextExportMode = TextExportMode.Text;
                    printingSystem.ExportToXls(filename);
                    OpenFileExport(filename);
                    break;
            }
        }

        /// <summary>
        /// Searches the Page tree, recursing only through Pages, for a page with the given name.
        /// When it is found and has a tlItem, visible becomes true only if that item is visible and
        /// the page is shown. A page without a tlItem, or no match, leaves visible unchanged. The
        /// return ends only the current level of recursion.
        /// </summary>
        private void GetVisiblePage(List<BaseControl> children, string page_name, ref bool visible)
        {
            foreach (BaseControl ctrl in children)
            {
                if (ctrl is Page)
                {
                    if (ctrl.Name == page_name)
                    {
                        if (ctrl.tlItem != null)
                        {
                            visible = (ctrl.tlItem.Visible && (ctrl as Page).IsShownPanel);
                        }
                        return;
                    }
                    else GetVisiblePage(ctrl.Children, page_name, ref visible);
                }
            }
        }

        /// <summary>
        /// Binds the added-row table to the GridAddedRow of the current grid page before printing
        /// it. The binding is stored on the shared item_table, so if no control is found the
        /// binding from an earlier page is used.
        /// </summary>
        private void AddPageElementIsTableAddedRowWithPage(PrintElementContext item, CompositeLink MainPage, GridAddedPage grid, int index_page, PrintTableCollectionItem item_table, string sCurrentPage = null)
        {
            if (!string.IsNullOrEmpty(item_table.TableNameAddedRow) && grid != null)
            {
                BaseControl ctrl = GetControlFromGridAddedPage(grid, index_page, item_table.TableNameAddedRow, sCurrentPage);
                if (ctrl != null)
                {
                    item_table.ctrl = ctrl;
                }
            }
            AddPageElementIsTableAddedRow(item, MainPage, item_table);
        }

        private void AddPageElementIsTable(PrintElementContext item, CompositeLink MainPage, GridAddedPage grid, int index_page)
        {
            LinkBase link = item.GetLinkTable(item, grid, index_page);
            if (link != null)
            {
                MainPage.Links.Add(link);
            }
        }

        /// <summary>
        /// Returns the first control on the page whose name equals table_name+"$"+index_page,
        /// table_name, or table_name+sCurrentPage. For "Goods", page 2 and suffix "$1$2" these are
        /// "Goods$2", "Goods" and "Goods$1$2".
        /// </summary>
        private BaseControl GetControlFromGridAddedPage(GridAddedPage grid, int index_page, string table_name, string sCurrentPage=null)
        {
            BaseControl control = null;
            List<BaseControl> ctrl_list = PrintElementContext.GetChildrenGridAddedPage(grid, index_page, sCurrentPage);
            foreach (BaseControl ctrl in ctrl_list)
            {
                if ((ctrl.Name == table_name + "$" + index_page) || (ctrl.Name == table_name))
                {
                    control = ctrl;
                    break;
                }
                else if ((ctrl.Name == table_name+ sCurrentPage) || (ctrl.Name == table_name))
                {
                    control = ctrl;
                    break;
                }
            }
            return control;
        }

        /// <summary>
        /// Prints the bound GridAddedRow when its Data has at least one row. Otherwise it prints
        /// the empty-table placeholder with the item's font settings.
        /// </summary>
        private void AddPageElementIsTableAddedRow(PrintElementContext item, CompositeLink MainPage, PrintTableCollectionItem item_table)
        {
            LinkBase link = null;
            if (item_table.TableNameAddedRow != null &&
                item_table.ctrl != null && item_table.ctrl is GridAddedRow &&
                ((item_table.ctrl as GridAddedRow).Data != null && (item_table.ctrl as GridAddedRow).Data.Rows.Count > 0)
                )
            {
                link = item.GetLinkTableAddedRow(item_table);
                if (link != null)
                {
                    MainPage.Links.Add(link);
                }
            }
            else
            {
                link = item.GetLinkEmptyTableAddedRow(item_table, item.Option.TextSize, item.Option.Font);
                if (link != null)
                {
                    MainPage.Links.Add(link);
                }
            }
        }

        /// <summary>
        /// Prints one table per page of an added-page grid, starting from child 1 so the first
        /// child is skipped. Four children give tables for pages 1, 2 and 3. With one child or
        /// fewer, or without a bound GridAddedPage, the empty placeholder is printed instead.
        /// </summary>
        private void AddPageElementIsTableAddedPage(PrintTableCollectionItem item_table, CompositeLink MainPage, GridAddedPage grid, int index_page, PrintElementContext item)
        {
            if (!string.IsNullOrEmpty(item_table.TableName) && grid != null)
            {
                BaseControl ctrl = GetControlFromGridAddedPage(grid, index_page, item_table.TableName);
                if (ctrl != null)
                {
                    item_table.ctrl = ctrl;
                }
            }
            LinkBase link = null;
            if (item_table.TableName != null &&
                item_table.ctrl != null && item_table.ctrl is GridAddedPage &&
                ((item_table.ctrl as GridAddedPage).Children.Count > 1))
            {
                for (int j = 1; j < (item_table.ctrl as GridAddedPage).Children.Count; j++)
                {
                    link = item.GetLinkTableCollectionGridAddedPage(item_table, j, index_page);
                    if (link != null)
                    {
                        MainPage.Links.Add(link);
                    }
                }
            }
            else
            {
                link = item.GetLinkEmptyTableAddedRow(item_table, item.Option.TextSize, item.Option.Font);
                if (link != null)
                {
                    MainPage.Links.Add(link);
                }
            }
        }

        /// <summary>
        /// Adds the links for one context to MainPage according to its ItemType. CollectionItem
        /// repeats all child items for every page of its ctrl_collection that is not removed,
        /// passing that page's "$n" suffix down so that name lookups find the page's own controls.
        /// grid and sCurrentPage are null at top level.
        /// </summary>
        private void AddPageElement(PrintElementContext item, CompositeLink MainPage, GridAddedPage grid, int index_page, string sCurrentPage = null, GridPage CurrentPage = null)
        {
            switch (item.Option.ItemType)
            {
                case PrintItemType.Table:
                    if (item.Option.PrintItems.Count > 0)
                    {
                        AddPageElementIsTable(item, MainPage, grid, index_page);
                        // A one-line gap at size 7 separates the table from what follows.
                        TextLink link3 = new TextLink(new string('\n', 1), Printing.GetFont(item.Option.Font), 7);
                        MainPage.Links.Add(link3);
                    }
                    break;
                case PrintItemType.TableCollection:
                    if (item.Option.PrintTableCollectionItems != null)
                    {
                        foreach (PrintTableCollectionItem item_table in item.Option.PrintTableCollectionItems)
                        {
                            // Each table entry is either an added-page grid, an added-row grid or
                            // a configured table. Added-row grids are rebound to the current page
                            // when printing inside a grid.
                            if (item_table.IsTableAddedPage)
                            {
                                AddPageElementIsTableAddedPage(item_table, MainPage, grid, index_page, item);
                            }
                            else if (item_table.IsTableAddedRow)
                            {
                                if (grid != null)
                                {
                                    AddPageElementIsTableAddedRowWithPage(item, MainPage, grid, index_page, item_table, sCurrentPage);
                                }
                                else
                                {
                                    AddPageElementIsTableAddedRow(item, MainPage, item_table);
                                }
                            }
                            else
                            {
                                LinkBase link = item.GetLinkTableCollection(item_table, grid, index_page, sCurrentPage);
                                if (link != null)
                                {
                                    MainPage.Links.Add(link);
                                }
                            }
                        }
                    }
                    break;
                case PrintItemType.CollectionItem:
                    if ((item.ctrl_collection.Pages.Count() > 0))
                    {
                        foreach (GridPage ctrl_page in item.ctrl_collection.Pages)
                        {
                            if (ctrl_page.IsRemoved) { }
                            else
                            {
                                string sPageName = ctrl_page.Name;
                                // The page name gives the suffix, so "Pg$3" gives "$3" and
                                // "Pg$1$2" gives "$1$2".
                                Match pgrid = Regex.Match(sPageName, "(?<page>(\\$\\d{1,3})+)", RegexOptions.IgnoreCase);
                                string sPage = pgrid.Groups["page"].ToString();
                                sCurrentPage = sPage;
                                // i starts at 0 for each page and goes up only after that page's
                                // children are added, so children always receive index 0 and pages
                                // are told apart by sCurrentPage.
                                int i = 0;
                                foreach (PrintItem printelement in item.Option.CollectionItems)
                                {
                                    // A fresh context is built for each page, so its values come
                                    // from lookups in that page rather than from bindings made
                                    // earlier.
                                    PrintElementContext el = new PrintElementContext(printelement);
                                    switch (printelement.ItemType)
                                    {
                                        case PrintItemType.Element:
                                            AddPageElement(el, MainPage, item.ctrl_collection, i, sCurrentPage, ctrl_page);
                                            break;
                                        case PrintItemType.Table:
                                            AddPageElement(el, MainPage, item.ctrl_collection, i, sCurrentPage, ctrl_page);
                                            break;
                                        case PrintItemType.TableCollection:
                                            AddPageElement(el, MainPage, item.ctrl_collection, i, sCurrentPage, ctrl_page);
                                            break;
                                        case PrintItemType.Template:
                                            AddPageElement(el, MainPage, item.ctrl_collection, i, sCurrentPage, ctrl_page);
                                            break;
                                        case PrintItemType.CollectionItem:
                                            // A nested collection finds its own added-page grid by
                                            // TableName plus the current suffix, for example
                                            // "Inner$3". If none is found, the new context keeps
                                            // its empty placeholder grid.
                                            BaseControl[] gpCollecItems = report_children
                                            .Where(x => x.Name == printelement.TableName + sCurrentPage)
                                            .ToArray();
                                            PrintElementContext cel = new PrintElementContext(printelement);
                                            if (gpCollecItems.Length > 0)
                                                cel.ctrl_collection = gpCollecItems[0] as GridAddedPage;
                                            AddPageElement(cel, MainPage, cel.ctrl_collection, 0, sCurrentPage);
                                            break;
                                    }
                                }
                                i++;
                            }
                        }
                    }
                    else
                    {
                        int i = 0;
                        // When the collection grid has no pages, the flat listPrintElementContext
                        // is printed instead, every entry with index 0.
                        foreach (PrintElementContext context in listPrintElementContext)
                        {
                            switch (context.Option.ItemType)
                            {
                                case PrintItemType.Element:
                                    AddPageElement(context, MainPage, item.ctrl_collection, i);
                                    break;
                                case PrintItemType.Template:
                                    AddPageElement(context, MainPage, item.ctrl_collection, i);
                                    break;
                                case PrintItemType.Table:
                                    AddPageElement(context, MainPage, item.ctrl_collection, i);
                                    break;
                                case PrintItemType.TableCollection:
                                    AddPageElement(context, MainPage, item.ctrl_collection, i);
                                    break;
                                case PrintItemType.CollectionItem:
                                    AddPageElement(context, MainPage, item.ctrl_collection, i);
                                    break;
                            }
                        }
                    }
                    break;
                default:
                    // Both the verbatim text "\r\n" and "\pbr" mean a page break. They are printed
                    // as an empty Link whose detail area inserts one.
                    if (item.Option.TextTemplate == @"\r\n")
                    {
                        Link link = new Link();
                        link.CreateDetailArea += new CreateAreaEventHandler(NewPage_CreateDetailArea);
                        MainPage.Links.Add(link);
                    }
                    else if (item.Option.TextTemplate == @"\pbr")
                    {
                        Link link = new Link();
                        link.CreateDetailArea += new CreateAreaEventHandler(NewPage_CreateDetailArea);
                        MainPage.Links.Add(link);
                    }
                    else
                    {
                        List<LinkBase> Links = item.GetLink(grid, index_page, this.View, sCurrentPage);
                        foreach (LinkBase link in Links)
                        {
                            if (link != null)
                            {
                                // Each text link gets a 500×500 custom paper size and is followed
                                // by a one-line gap at size 7.
                                link.CustomPaperSize = new Size(500, 500);
                                MainPage.Links.Add(link);
                                TextLink link3 = new TextLink(new string('\n', 1), Printing.GetFont(item.Option.Font), 7);
                                MainPage.Links.Add(link3);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Flat list of contexts built by GetPrintItems and GetPrintItemsOneLevel. It is the
        /// fallback content of a collection that has no pages.
        /// </summary>
        List<PrintElementContext> listPrintElementContext = new List<PrintElementContext>();
        List<PrintItem> listPrintItems = new List<PrintItem>();
        /// <summary>
        /// Table-collection items registered by GetPrintItems. PreparePrint clears it together with
        /// liPTItemsGrid.
        /// </summary>
        List<PrintTableCollectionItem> liPTItems = new List<PrintTableCollectionItem>();
        List<PrintTableCollectionItem> liPTItemsGrid = new List<PrintTableCollectionItem>();
        /// <summary>
        /// CollectionItem contexts met while PreparePrint expands the configuration, kept in the
        /// order they were found.
        /// </summary>
        internal List<PrintElementContext> listPrintCollections = new List<PrintElementContext>();
        /// <summary>
        /// Log writer for binding problems in ActionPrepareReportMy. Messages are written only when
        /// it is set.
        /// </summary>
        StreamWriter sw = null;

        /// <summary>
        /// Adds contexts for the direct children of pi to listPrintElementContext. A CollectionItem
        /// child adds a context for pi itself. Element and Template children are added only if no
        /// context with the same ElementName exists yet.
        /// </summary>
        private void GetPrintItemsOneLevel(PrintItem pi)
        {
            foreach (PrintItem item in pi.CollectionItems)
            {
                switch (item.ItemType)
                {
                    case PrintItemType.TableCollection:
                        listPrintElementContext.Add(new PrintElementContext(item));
                        break;
                    case PrintItemType.CollectionItem:
                        PrintElementContext el = new PrintElementContext(pi);
                        listPrintElementContext.Add(el);
                        break;
                    case PrintItemType.Table:
                        PrintElementContext el2 = new PrintElementContext(item);
                        listPrintElementContext.Add(el2);
                        break;

                    case PrintItemType.Element:
                    case PrintItemType.Template:
                        PrintElementContext el1 = new PrintElementContext(item);
                        PrintElementContext[] grListPrintElementContext = listPrintElementContext
                                .Where(lpec => lpec.Option.ElementName == item.ElementName)
                                .ToArray();
                        if (grListPrintElementContext == null || grListPrintElementContext.Count() == 0)
                        {
                            listPrintElementContext.Add(el1);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Recursively flattens a print item tree into listPrintElementContext. A TableCollection
        /// adds itself and then a wrapper for each sub-item: added-row and plain items become Table
        /// wrappers and are registered in liPTItems, while added-page items are wrapped and
        /// expanded again. Plain tables whose name is already present are not added twice. The
        /// method returns null.
        /// </summary>
        private PrintItem GetPrintItems(PrintItem pi)
        {
            switch (pi.ItemType)
            {
                case PrintItemType.TableCollection:
                    listPrintElementContext.Add(new PrintElementContext(pi));
                    foreach (PrintTableCollectionItem item in pi.PrintTableCollectionItems)
                    {
                        if (item.IsTableAddedRow)
                        {
                            PrintItem pt = new PrintItem();
                            pt.ItemType = PrintItemType.Table;
                            pt.PrintTableCollectionItems.Add(item);
                            pt.TableName = item.TableNameAddedRow ?? "newTableAddedRow";
                            PrintElementContext el = new PrintElementContext(pt);
                            el.TableHeader = pt.TableName;
                            listPrintElementContext.Add(el);
                            liPTItems.Add(item);
                        }
                        else if (item.IsTableAddedPage)
                        {
                            PrintItem pt = new PrintItem();
                            pt.PrintTableCollectionItems.Add(item);
                            PrintElementContext el = new PrintElementContext(pt);
                            el.TableHeader = pt.TableName;
                            GetPrintItems(pt);
                        }
                        else if (!item.IsTableAddedPage && !item.IsTableAddedRow)
                        {
                            PrintItem pt = new PrintItem();
                            pt.ItemType = PrintItemType.Table;
                            pt.PrintTableCollectionItems.Add(item);
                            pt.TableName = item.TableCaption ?? "newTableGrid";
                            PrintElementContext el = new PrintElementContext(pt);
                            el.TableHeader = pt.TableName;
                            PrintElementContext[] listPrintElementContextGrid = listPrintElementContext
                                .Where(lpec => lpec.Option.TableName == el.TableHeader)
                                .ToArray();
                            if (listPrintElementContextGrid == null || listPrintElementContextGrid.Count() == 0)
                            {
                                listPrintElementContext.Add(el);
                            }
                            liPTItems.Add(item);
                        }
                    }
                    break;
                case PrintItemType.CollectionItem:
                    PrintElementContext el2 = new PrintElementContext(pi);
                    listPrintElementContext.Add(el2);
                    foreach (PrintItem pitem in pi.CollectionItems)
                    {
                        GetPrintItems(pitem);
                    }
                    break;
                case PrintItemType.Table:
                    PrintElementContext el1 = new PrintElementContext(pi);
                    listPrintElementContext.Add(el1);
                    liPTItems.Add(el1.table_collection[0]);
                    break;
                case PrintItemType.Element:
                case PrintItemType.Template:
                    PrintElementContext elItem = new PrintElementContext(pi);
                    PrintElementContext[] grListPrintElementContext = listPrintElementContext
                            .Where(lpec => lpec.Option.ElementName == pi.ElementName)
                            .ToArray();
                    if (grListPrintElementContext == null || grListPrintElementContext.Count() == 0)
                    {
                        listPrintElementContext.Add(elItem);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Binds the items of a table collection to report controls in list. Added-page items bind
        /// their GridAddedPage and, when there is no exact name match, rebuild their rows from the
        /// DataRows stored in the pages' Tags. Added-row items bind the GridAddedRow on page
        /// pageindex. Plain items bind each row's visibility control and each cell's controls, and
        /// precompute "$cell:grid" texts. c and gridlist cache the last grid found for "$cell:grid"
        /// and carry over between rows and items.
        /// </summary>
        private void InitializeTableCollection(PrintTableCollection collection, List<BaseControl> list, int pageindex=0)
        {
            BaseControl c = null;
            List<BaseControl> gridlist = new List<BaseControl>();
            foreach (PrintTableCollectionItem item in collection)
            {
                if (item.IsTableAddedPage)
                {
                    BaseControl sItem = list
                        .Where(x => x.Name == item.TableName)
                        .SingleOrDefault<BaseControl>();
                    
                    if (sItem != null)
                    {
                        item.ctrl = sItem;
                    }
                    else
                    {
                        BaseControl[] ctrlLv = list
                                    .Where(x => (x.Name.StartsWith(item.TableName)))
                                    .ToArray<BaseControl>();
                        // ToArray never returns null, so every prefix-matched control is walked
                        // and the configured rows are always replaced here.
                        if (ctrlLv != null)
                        {
                            item.Rows.Clear();
                            foreach (BaseControl ctrl in ctrlLv)
                            {
                                if (ctrl is GridAddedPage)
                                    item.ctrl = ctrl;
                                for (int i = 0; i < ctrl.Children.Count; i++)
                                {
                                    if (ctrl.Children[i] is GridPage && ctrl.Children[i].Tag != null)
                                    {
                                        // Each non-null GridPage Tag is read as a DataRow and
                                        // becomes one printed row, with one text cell per field.
                                        // DBNull fields print as "".
                                        DataRow gridRow = ctrl.Children[i].Tag as DataRow;
                                        PrintTableCollectionItemRow pir = new PrintTableCollectionItemRow();
                                        foreach (object value in gridRow.ItemArray)
                                        {
                                            PrintTableCollectionItemCell pc= new PrintTableCollectionItemCell();
                                            pc.Value = value.ToString();
                                            pir.Cells.Add(pc);
                                        }
                                        item.Rows.Add(pir);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (item.IsTableAddedRow)
                {
                    BaseControl[] ctrlLv = list
                            .Where(x => (x.Name == item.TableNameAddedRow) && (x.ParentPage.Index == pageindex))
                            .ToArray<BaseControl>();
                    if (ctrlLv != null && ctrlLv.Count() > 0)
                    {
                        item.ctrl = ctrlLv[0];
                    }
                }
                else
                {
                    foreach (PrintTableCollectionItemRow row in item.Rows)
                    {
                        if (row.ValuesCells == null)
                        {
                            // ValuesCells gets one slot per cell. It is filled below for
                            // "$cell:grid" values and read by GetLinkTableCollection outside grid
                            // pages.
                            row.ValuesCells = new string[row.Cells.Count];
                        }
                        if (row.IsInVisible && row.VisibilityElementName!=null)
                        {
                            BaseControl fControl = list
                                .Where(x => x.Name == row.VisibilityElementName)
                                .SingleOrDefault<BaseControl>();
                            if (fControl != null)
                                row.VisibilityElement = fControl;
                        }
                        if (row.Cells.Count != 0)
                        {
                            for (int i = 0; i < row.Cells.Count; i++)
                            {
                                // Template cells need one control slot per template value, and all
                                // other cells need a single slot.
                                int LengthValues = 1;
                                if (row.Cells[i].IsTemplate)
                                {
                                    LengthValues = row.Cells[i].ValuesTemplate.Length;
                                }
                                if (row.Cells[i].ctrl == null)
                                {
                                    row.Cells[i].ctrl = new BaseControl[LengthValues];
                                }
                                if (row.Cells[i].xuc == null)
                                {
                                    row.Cells[i].xuc = new System.Windows.Forms.Control[LengthValues];
                                }
                                if (row.Cells[i].IsTemplate)
                                {
                                    if (row.Cells[i].ValuesTemplate.Length != 0 && !string.IsNullOrEmpty(row.Cells[i].TextTemplate))
                                    {
                                        for (int j = 0; j < row.Cells[i].ValuesTemplate.Length; j++)
                                        {
                                            BaseControl fControl = list
                                            .Where(x => "$" + x.Name == row.Cells[i].ValuesTemplate[j])
                                            .SingleOrDefault<BaseControl>();
                                            if (fControl != null) row.Cells[i].ctrl[j] = fControl;
                                        }
                                    }
                                }
                                else
                                {
                                    BaseControl fControl = null;
                                    try
                                    {
                                        List<BaseControl> matches = new List<BaseControl>();
                                        // Scans for the first grid cell, SimpleEdit or ComboBox
                                        // whose "$"-prefixed name equals the cell value. Each
                                        // match breaks out of the loop, so matches never holds
                                        // more than one control.
                                        foreach (BaseControl b in list)
                                        {
                                            GridCellItem bgc = b as GridCellItem;
                                            if (bgc != null)
                                            {
                                                if ("$" + b.Name == row.Cells[i].Value)
                                                {
                                                    matches.Add(b);
                                                    break;
                                                }
                                            }
                                            SimpleEdit ediBase = b as SimpleEdit;
                                            if (ediBase != null)
                                            {
                                                if ("$" + b.Name == row.Cells[i].Value)
                                                {
                                                    matches.Add(b);
                                                    break;
                                                }
                                            }
                                            torbetra.Common.ControlModel.ComboBox cbBase = b as torbetra.Common.ControlModel.ComboBox;
                                            if (cbBase != null)
                                            {
                                                if ("$" + b.Name == row.Cells[i].Value)
                                                {
                                                    matches.Add(b);
                                                    break;
                                                }
                                            }
                                        }
                                        fControl = matches.SingleOrDefault<BaseControl>();
                                    }
                                    catch(Exception ex)
                                    {
                                        throw new Exception(string.Format("{0}: {1}", ex.Message, row.Cells[i].Value));
                                    }
                                    if (fControl != null)
                                    {
                                        row.Cells[i].ctrl[0] = fControl;
                                        // The control's ParentPrefix then narrows the match to a
                                        // grid cell on the same page. For "$Sum" with prefix "$2"
                                        // the cell named "Sum$2" replaces the first binding, and
                                        // two such cells make SingleOrDefault throw an exception
                                        // that is rethrown with context.
                                        string pageprefix = "";
                                        if (row.Cells[i].ctrl[0].ParentPage == null)
                                        {
                                            pageprefix = "";
                                        }
                                        else
                                        {
                                            pageprefix = row.Cells[i].ctrl[0].ParentPage.ParentPrefix;
                                        }
                                        try
                                        {
                                            List<BaseControl> pageMatches = new List<BaseControl>();
                                            foreach (BaseControl b in list)
                                            {
                                                GridCellItem bgc = b as GridCellItem;
                                                if (bgc != null)
                                                {
                                                    if ("$" + b.Name == row.Cells[i].Value + pageprefix)
                                                    {
                                                        pageMatches.Add(b);
                                                    }
                                                }
                                            }
                                            fControl = pageMatches.SingleOrDefault<BaseControl>();
                                            if (fControl != null)
                                            {
                                                row.Cells[i].ctrl[0] = fControl;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            throw new Exception(
                                                string.Format(
                                                    "{0}: {1} {2}", 
                                                    ex.Message, fControl.Description, 
                                                    (fControl as GridCellItem).Column
                                                    )
                                                );
                                        }
                                    }
                                    // Splits "$Price:Goods" into the cell reference "$Price" and
                                    // the grid name "Goods".
                                    if (row.Cells[i].Value != null && row.Cells[i].Value.StartsWith("$") && row.Cells[i].Value.Contains(':'))
                                    {
                                        string[] sTableName_sCellName = row.Cells[i].Value.Split(':');
                                        string cell = sTableName_sCellName[0];
                                        // When the grid name matches the grid cached from an
                                        // earlier row, only that grid's cells are searched.
                                        if ((c != null) && (gridlist.Count > 0) && (sTableName_sCellName[1] == c.Name))
                                        {
                                            BaseControl ctrl = gridlist.Where(x => "$" + x.Name == cell && x is GridCellItem).SingleOrDefault<BaseControl>();
                                            if (ctrl != null)
                                            {
                                                row.ValuesCells[i] = GetFormattedValue(ctrl);
                                                Console.WriteLine("Caption = {0} EditValue = {1}", ctrl.Caption ?? "", ctrl.EditValue ?? "");
                                            }
                                        }
                                        else
                                        {
                                            // Otherwise the whole list is searched for a grid cell
                                            // whose column belongs to the named grid. That grid
                                            // and its cells are then cached in c and gridlist for
                                            // the rows that follow.
                                            var ctrl = list.Where(x => "$" + x.Name == cell && x is GridCellItem && (x as GridCellItem).Column.grid.Name == sTableName_sCellName[1]).SingleOrDefault<BaseControl>();
                                            if (ctrl != null)
                                            {
                                                Console.WriteLine("Caption = {0} EditValue = {1}", ctrl.Caption ?? "", ctrl.EditValue ?? "");
                                                row.ValuesCells[i] = GetFormattedValue(ctrl);
                                                c = list.Where(x => x.Name == (ctrl as GridCellItem).Column.grid.Name).SingleOrDefault<BaseControl>();
                                                GetAllChildrenGrid(c as Grid, gridlist);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds every visible top-level context to controls in the given list by exact name.
        /// Elements fill ctrls[0]. Template values fill ctrls and Values. Table sub-items are bound
        /// the same way. Collections bind their GridAddedPage and element children. Table
        /// collections go through InitializeTableCollection.
        /// </summary>
        private void ActionPrepareReport(List<BaseControl> list)
        {
            foreach (PrintElementContext context in printContext)
            {

                bool visible = false;
                if (context.Option.IsInVisible)
                {
                    if (context.Option.VisibilityElementName != null)
                        GetVisiblePage(Report.Children, context.Option.VisibilityElementName, ref visible);
                }
                else
                {
                    visible = true;
                }
                if (visible)
                {
                    if (context.Option.ItemType == PrintItemType.Element)
                    {
                        // SingleOrDefault throws if two controls in the list share the element
                        // name.
                        BaseControl ctrl = list
                                .Where(x => x.Name == context.Option.ElementName)
                                .SingleOrDefault<BaseControl>();
                        if (ctrl != null)
                        {
                            context.ctrls[0] = ctrl;
                        }
                    }
                    else if (context.Option.ItemType == PrintItemType.Template && context.Option.Values != null)
                    {
                        
                        for (int i = 0; i < context.Option.Values.Length; i++)
                        {
                            BaseControl ctrl = list
                                .Where(x => x.Name == context.Option.Values[i])
                                .SingleOrDefault<BaseControl>();
                            if (ctrl != null)
                            {
                                context.ctrls[i] = ctrl;
                                context.Values[i] = GetFormattedValue(ctrl);
                            }
                        }
                    }
                    else if (context.Option.ItemType == PrintItemType.Table)
                    {
                        foreach (PrintElementContext item_table in context.list_table)
                        {
                            if (item_table.Option.ItemType == PrintItemType.Element)
                            {
                                BaseControl ctrl = list
                                        .Where(x => x.Name == item_table.Option.ElementName)
                                        .SingleOrDefault<BaseControl>();
                                if (ctrl != null)
                                {
                                    item_table.ctrls[0] = ctrl;
                                }
                            }
                            else if (item_table.Option.ItemType == PrintItemType.Template && item_table.Option.Values != null)
                            {
                                for (int i = 0; i < item_table.Option.Values.Length; i++)
                                {
                                    BaseControl ctrl = list
                                       .Where(x => x.Name == item_table.Option.Values[i])
                                       .SingleOrDefault<BaseControl>();
                                    if (ctrl != null)
                                    {
                                        item_table.ctrls[i] = ctrl;
                                        item_table.Values[i] = GetFormattedValue(ctrl);
                                    }
                                }
                            }
                        }
                    }
                    else if (context.Option.ItemType == PrintItemType.CollectionItem)
                    {
                        if (!string.IsNullOrEmpty(context.Option.TableName))
                        {
                            BaseControl ctrl = list
                                .Where(x => x.Name == context.Option.TableName)
                                .SingleOrDefault<BaseControl>();
                            if (ctrl != null)
                            {
                                context.ctrl_collection = ctrl as GridAddedPage;
                            }
                            int i = 0;
                            foreach (PrintElementContext item in context.list_table)
                            {
                                switch (item.Option.ItemType)
                                {
                                    case PrintItemType.Element:
                                        // For a conditionally visible collection, this
                                        // re-evaluates visibility instead of binding the child.
                                        // Otherwise the child is bound at ctrls[i], and i stays 0.
                                        if (context.Option.IsInVisible)
                                        {
                                            if (context.Option.VisibilityElementName != null)
                                            {
                                                GetVisiblePage(Report.Children, context.Option.VisibilityElementName, ref visible);
                                            }
                                        }
                                        else
                                        {
                                            BaseControl ctrl2 = list
                                                .Where(x => x.Name == item.Option.ElementName)
                                                .SingleOrDefault<BaseControl>();
                                            if (ctrl2 != null)
                                            {
                                                item.ctrls[i] = ctrl2;
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    else if (context.Option.ItemType == PrintItemType.TableCollection)
                    {
                        InitializeTableCollection(context.table_collection, list);
                    }
                }
            }
        }

        /// <summary>
        /// Binding pass that PreparePrint uses, searching report_children. It works like
        /// ActionPrepareReport except for two points. Top-level template values are trimmed, and
        /// any value ending in "-" is blanked. A collection binds its grid only when exactly one
        /// control has the TableName, and zero or several matches are only logged.
        /// </summary>
        private void ActionPrepareReportMy(List<PrintElementContext> pecontext)
        {
            foreach (PrintElementContext context in pecontext)
            {

                bool visible = false;
                if (context.Option.IsInVisible)
                {
                    if (context.Option.VisibilityElementName != null)
                        GetVisiblePage(Report.Children, context.Option.VisibilityElementName, ref visible);
                }
                else
                {
                    visible = true;
                }
                if (visible)
                {
                    if (context.Option.ItemType == PrintItemType.Element)
                    {
                        BaseControl ctrl = report_children
                                .Where(x => x.Name == context.Option.ElementName)
                                .SingleOrDefault<BaseControl>();
                        if (ctrl != null)
                        {
                            context.ctrls[0] = ctrl;
                        }
                    }
                    else if (context.Option.ItemType == PrintItemType.Template && context.Option.Values != null)
                    {
                        
                        for (int i = 0; i < context.Option.Values.Length; i++)
                        {
                            BaseControl ctrl = report_children
                                .Where(x => x.Name == context.Option.Values[i])
                                .SingleOrDefault<BaseControl>();
                            if (ctrl != null)
                            {
                                context.ctrls[i] = ctrl;
                                string text = GetFormattedValue(ctrl).Trim();
                                // For example "12 -" and "-" become "", while "-5" is kept.
                                context.Values[i] = (text.EndsWith("-")) ? "" : text;
                            }
                        }
                    }
                    else if (context.Option.ItemType == PrintItemType.Table)
                    {
                        foreach (PrintElementContext item_table in context.list_table)
                        {
                            if (item_table.Option.ItemType == PrintItemType.Element)
                            {
                                BaseControl ctrl = report_children
                                        .Where(x => x.Name == item_table.Option.ElementName)
                                        .SingleOrDefault<BaseControl>();
                                if (ctrl != null)
                                {
                                    item_table.ctrls[0] = ctrl;
                                }
                            }
                            else if (item_table.Option.ItemType == PrintItemType.Template && item_table.Option.Values != null)
                            {
                                for (int i = 0; i < item_table.Option.Values.Length; i++)
                                {
                                    BaseControl ctrl = report_children
                                       .Where(x => x.Name == item_table.Option.Values[i])
                                       .SingleOrDefault<BaseControl>();
                                    if (ctrl != null)
                                    {
                                        item_table.ctrls[i] = ctrl;
                                        item_table.Values[i] = GetFormattedValue(ctrl);
                                    }
                                }
                            }
                        }
                    }
                    else if (context.Option.ItemType == PrintItemType.CollectionItem)
                    {
                        if (!string.IsNullOrEmpty(context.Option.TableName))
                        {
                            BaseControl[] gpCollecItems = report_children
                            .Where(x => x.Name == context.Option.TableName)
                            .ToArray();
                            // A single match is used through "as", so a control that is not a
                            // GridAddedPage leaves ctrl_collection null.
                            if (gpCollecItems != null && gpCollecItems.Count() == 1)
                            {
                                context.ctrl_collection = gpCollecItems[0] as GridAddedPage;
                            }
                            else if (gpCollecItems != null && gpCollecItems.Count() > 1)
                            {
                                string stringCollecItems = string.Format("Найдено НЕСКОЛЬКО таблиц GridAddedPage:Коллекция {0} Таблица {1}", context.ctrl_collection.Name, context.Option.TableName);
                                if (sw != null)
                                {
                                    sw.WriteLine(stringCollecItems);
                                    sw.Flush();
                                }
                            }
                            else if (gpCollecItems != null && gpCollecItems.Count() == 0)
                            {
                                string stringCollecItems = string.Format("Таблица GridAddedPage не найдена: Коллекция {0} Таблица {1}", context.ctrl_collection.Name, context.Option.TableName);
                                if (sw != null)
                                {
                                    sw.WriteLine(stringCollecItems);
                                    sw.Flush();
                                }
                            }
                        }
                    }
                    else if (context.Option.ItemType == PrintItemType.TableCollection)
                    {
                        // Table collections are bound with pageindex 0, so added-row tables bind
                        // only to controls on page index 0.
                        InitializeTableCollection(context.table_collection, report_children);
                    }
                }
            }
        }

        /// <summary>
        /// Formats a control's value for templates and "$cell:grid" cells. Hidden controls give "".
        /// DateTime editors give a short date, and Bool editors turn "True" and "False" into two
        /// fixed words. Double editors swap '.' for ','. Grid cells with a formula print the
        /// CalcEngine result of their value text, and Double grid cells get a leading "0" added and
        /// a trailing separator removed.
        /// </summary>
        private string GetFormattedValue(BaseControl ctrl)
        {
            // EditValue is read before any other check, so ctrl must not be null.
            string value = ctrl.EditValue == null ? "" : ctrl.EditValue.ToString();
            if (ctrl != null && ctrl.Parent is MetaConrol && !(ctrl.Parent as MetaConrol).Visible 
                || (ctrl != null && ctrl.ParentPage != null && (ctrl.ParentPage.tlItem == null || !ctrl.ParentPage.tlItem.Visible))) return "";
            else
            {
                if (ctrl is SimpleEdit && (ctrl as SimpleEdit).DataType == SimpleDataType.DateTime)
                {
                    if (ctrl.EditValue != null)
                    {
                        value = Convert.ToDateTime(ctrl.EditValue).ToShortDateString();
                    }
                    else value = "";
                }
                if (ctrl is SimpleEdit && (ctrl as SimpleEdit).DataType == SimpleDataType.Bool)
                {
                    if (value == "True")
                        value = "Да";
                    else if (value == "False")
                        value = "Нет";
                }
                if (ctrl is SimpleEdit && (ctrl as SimpleEdit).DataType == SimpleDataType.Double)
                {
                    value = value.Replace(".", ",");
                }
                if (ctrl is GridCellItem)
                {
                    GridCellItem g = ctrl as GridCellItem;
                    if (g.FormulaForCalculating != null && g.FormulaForCalculating.Trim() != "" && g.EditValue != null && g.EditValue.ToString() != "NaN" && !String.IsNullOrEmpty(g.EditValue.ToString()))
                    {
                        CalcEngine.CalcEngine ce = new CalcEngine.CalcEngine();
                        // The value text is evaluated with ',' turned into '.', so "2,5" is parsed
                        // as 2.5 and printed with decimal.ToString in the current culture.
                        decimal decValue = Convert.ToDecimal(ce.Parse(g.EditValue.ToString().Replace(',', '.')).Evaluate());
                        value = decValue.ToString().Trim();
                    }
                    if (g.Type == GridCellType.Double)
                    {
                        // ".5" becomes "0.5" and then "0,5", and "12," becomes "12".
                        if (value.StartsWith(".") || value.StartsWith(","))
                        {
                            value = "0" + value;
                        }
                        value = value.TrimEnd('.', ',');
                        value = value.Replace('.', ',');
                    }
                }
                return value.Trim();
            }
        }

        /// <summary>
        /// Refreshes each context's Values from its bound controls without rebinding. It relies on
        /// ctrls having at least as many slots as Values, as the constructor gives Template items.
        /// </summary>
        private void ReCalcPrintContext()
        {
            foreach (PrintElementContext context in printContext)
            {
                if (context.Values != null)
                {
                    for (int i = 0; i < context.Values.Length; i++)
                    {
                        if (context.ctrls[i] != null)
                        {
                            context.Values[i] = GetFormattedValue(context.ctrls[i]);
                        }
                    }
                }
            }
        }

        public void Print()
        {
            if (Report != null)
            {
                // Asks the user which pages to print, and None cancels. Template forms printed in
                // full take the template path, and every other choice takes the plain page path.
                PrintOptionsEnum PrintOptions = torbetra.Common.Print.PrintDialog.PrintOptions(Report.PrintingForm);

                if (PrintOptions == PrintOptionsEnum.None) return;
                if ((Report.PrintingForm.PrintingType == PrintingType.Template) && PrintOptions == PrintOptionsEnum.All)
                {
                    PrintOnSettings();
                }
                else
                    this.Print(PrintOptions);
            }
        }

        public void ExportXtddToExcel()
        {
            // Shows the export dialog modally. All further work happens inside that dialog.
            torbetra.Common.Print.ExportXTDDtoExcelDialog dialog = new torbetra.Common.Print.ExportXTDDtoExcelDialog();
            dialog.ShowDialog();
        }

        /// <summary>
        /// Plain preview of all shown pages or only the current page. The title block and signature
        /// are added only when all pages are chosen.
        /// </summary>
        private void Print(PrintOptionsEnum PrintOptions)
        {
            List<Page> PagePanels = new List<Page>();
            if (PrintOptions == PrintOptionsEnum.All)
            {
                GetPagePanelsAll(PagePanels);
            }
            else
            {
                GetPagePanelsSelectedPage(PagePanels);
            }
            PrintSetting(PagePanels, ExportEnum.Preview, "", (PrintOptions == PrintOptionsEnum.All));
        }

        /// <summary>
        /// Collects, in ReportUtils.DoAction's visiting order, every Page of the report that has
        /// IsShownPanel set.
        /// </summary>
        private void GetPagePanelsAll(List<Page> PagePanels)
        {
            ReportUtils.DoAction(Report.Children, delegate(BaseControl x)
            {
                if (x is Page)
                {
                    Page page = x as Page;
                    if (page.IsShownPanel)
                    {
                        PagePanels.Add(page);
                    }
                }
            });
        }

        /// <summary>
        /// Selected-page mode prints only the view's current page.
        /// </summary>
        private void GetPagePanelsSelectedPage(List<Page> PagePanels)
        {
            PagePanels.Add(View.CurrentPage);
        }

        /// <summary>
        /// Same choice as Print, applied to export. The template path is used only for template
        /// forms exported in full.
        /// </summary>
        public void Export(ExportEnum export_option, string filter)
        {
            if (Report != null)
            {
                ExportOptionsEnum ExportOptions = torbetra.Common.Print.ExportDialog.ExportOptions(Report.PrintingForm);
                if (ExportOptions == ExportOptionsEnum.None) return;
                if ((Report.PrintingForm.PrintingType == PrintingType.Template) && ExportOptions == ExportOptionsEnum.All)
                {
                    ExportOnSettings(export_option, filter);
                }
                else
                    Export(ExportOptions, export_option, filter);
            }
        }

        /// <summary>
        /// Plain export. A Cancel in the save dialog ends without output, and exceptions raised
        /// while building or writing are shown through ErrorHelper instead of being thrown.
        /// </summary>
        private void Export(ExportOptionsEnum Options, ExportEnum export_option, string filter)
        {
            List<Page> PagePanels = new List<Page>();
            if (Options == ExportOptionsEnum.All)
            {
                GetPagePanelsAll(PagePanels);
            }
            else
            {
                GetPagePanelsSelectedPage(PagePanels);
            }
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = string.Format("(*.{0})|*.{0}", filter);

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    PrintSetting(PagePanels, export_option, dialog.FileName, (Options == ExportOptionsEnum.All));
                }
                catch (Exception ex)
                {
                    ErrorHelper.Show(ex);
                }
            }
        }

        /// <summary>
        /// Shows a Yes/No question box after export. Only on Yes is the file started through the
        /// shell, which opens it with the program associated with its extension.
        /// </summary>
        private void OpenFileExport(string filename)
        {
            if (MessageBox.Show("Вы хотите открыть этот файл?", "Экспорт", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Process process = new Process();
                process.StartInfo.FileName = filename;
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }
        }
    }
}
