/*
 * Evaluates spreadsheet-style formulas attached to report grid cells and to formula columns of
 * added-row grids. Grids are registered through AddToCollection, which fills Cells, Columns and
 * Formulas. UpdateTotal then recalculates each entry of Formulas, while
 * UpdateTotalAsync_GridAddedRow walks every data row of an added-row grid. A formula is expanded
 * recursively: range, column and single-cell references become literal numbers or quoted text, and
 * built-in list functions collapse to numbers, after which CalcEngine evaluates what remains.
 * References to other grids go through Utils.Utils.dctWorkbook, keyed as "[page]sheet", and cell
 * or range references into a page whose panel is not shown expand to NaN.
 */
using torbetra.Common.Control;
using torbetra.Common.ControlModel;
using torbetra.Utils;
using CalcEngine;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace torbetra.Common
{

    /// <summary>
    /// Holds the reference tables of one grid, or of all tables of a MetaGrid, plus the
    /// cancellation state of its two calculation paths. Other helpers read this instance's Cells
    /// through the grid objects stored in dctWorkbook, so the dictionaries must stay filled for
    /// cross-grid formulas to resolve.
    /// </summary>
    public class CalculationHelper
    {
        /// <summary>
        /// Default sheet name for references that have no "sheet!" prefix. Each registration
        /// overwrites it, so with several grids it names the last one registered.
        /// </summary>
        public string GridName { get; set; }

        private string _gridpage = "";
        /// <summary>
        /// Page name used when a reference has no "[page]" part. Assigning it also copies the first
        /// "$" plus digits run into the postfix fields, e.g. "Report$2" gives "$2".
        /// </summary>
        public string GridPage
        {
            get { return _gridpage; }
            set
            {
                _gridpage = value;

                // Matches "$" followed by digits; the trailing lookahead is optional, so it adds
                // no condition to the match.
                Regex FormulaPage = new Regex(@"(?<page>\$\d+(?=[\$\d+]?))");
                Match mp = FormulaPage.Match(value);
                // When the new value has no such run, both postfix fields keep whatever an earlier
                // assignment left in them.
                if (mp.Success)
                {
                    headpagepostfix = mp.Groups[0].Value;
                    pagepostfix = mp.Value;
                }
            }
        }

        /// <summary>
        /// Page suffix that ReplaceOneCell appends to an explicit "[page]" reference lacking its
        /// own "$digits", so "[Report]" resolves to the same page instance as the current grid,
        /// e.g. "Report$2".
        /// </summary>
        private string pagepostfix = "";
        /// <summary>
        /// Receives the same matched text as pagepostfix.
        /// </summary>
        private string headpagepostfix = "";
        /// <summary>
        /// Separator between grid name and column name in the Columns keys, e.g. "Orders!Total".
        /// The same character separates sheet from cell in formula references such as
        /// "Grid5!Cell_7".
        /// </summary>
        public static char TableNameSplitter { get { return '!'; } }
        /// <summary>
        /// Every cell of each scanned Grid, keyed by cell name. The first cell object registered
        /// under a name keeps the slot. Other helpers read Text, Type and MaxFloatLength from here
        /// when resolving Cell_n references.
        /// </summary>
        public Dictionary<string, GridCellItem> Cells = new Dictionary<string, GridCellItem>();
        /// <summary>
        /// Formula columns of added-row grids, keyed by GetColumnName.
        /// UpdateTotalAsync_GridAddedRow selects its work from here by grid-name prefix.
        /// </summary>
        public Dictionary<string, GridAddedRowColumn> Columns = new Dictionary<string, GridAddedRowColumn>();
        /// <summary>
        /// Type of each entry in Columns. It is added under the same key at the same moment, so
        /// both dictionaries hold the same keys.
        /// </summary>
        public Dictionary<string, GridCellType> ColumnTypes = new Dictionary<string, GridCellType>();
        /// <summary>
        /// Cells whose calculation or validation formula is non-empty. UpdateTotalAsync
        /// recalculates exactly these, and the dictionary is emptied at the start of each Grid
        /// scan.
        /// </summary>
        public Dictionary<string, GridCellItem> Formulas = new Dictionary<string, GridCellItem>();
        /// <summary>
        /// Maps each registered grid object to its DataTable. SetCellValue searches its keys for
        /// the Grid that owns a cell. The value is null when the grid was registered by
        /// CheckFormula.
        /// </summary>
        public Hashtable Grid2DT = new Hashtable();

        /// <summary>
        /// Cancellation state of the added-row path. UpdateTotalAsync_GridAddedRow replaces it with
        /// the caller's source, and CalculateFormula_GridAddedRow checks the token at each
        /// expansion step.
        /// </summary>
        System.Threading.CancellationTokenSource _ctokensourcegar = new System.Threading.CancellationTokenSource();
        System.Threading.CancellationToken _ctokengar = new System.Threading.CancellationToken();
        System.Threading.Tasks.Task taskgar = null;
        /// <summary>
        /// Cancellation state of the ordinary grid path. UpdateTotal and the two-argument
        /// RecalcCellValue replace it, and every CalculateFormula step checks it on entry.
        /// </summary>
        System.Threading.CancellationTokenSource _ctokensourcegrid = new System.Threading.CancellationTokenSource();
        System.Threading.CancellationToken _ctokengrid = new System.Threading.CancellationToken();
        System.Threading.Tasks.Task taskgrid = null;

        /// <summary>
        /// DisableThreadingProblemsDetection is a static DevExpress switch. Constructing any helper
        /// therefore turns off the data controller's cross-thread access check for the whole
        /// process.
        /// </summary>
        public CalculationHelper()
        {
            DevExpress.Data.CurrencyDataController.DisableThreadingProblemsDetection = true;
        }

        /// <summary>
        /// Keeps the caller's Hashtable object itself, so later registrations through
        /// AddToCollection also land in it. Every key must be a BaseGrid. GridName ends up as the
        /// name of whichever key the enumeration returns last, and Hashtable enumeration order is
        /// unspecified.
        /// </summary>
        public CalculationHelper(Hashtable Grid2DT) : this()
        {
            this.Grid2DT = Grid2DT;
            foreach (DictionaryEntry entry in Grid2DT)
            {
                GridName = (entry.Key as BaseGrid).Name;
            }
        }

        /// <summary>
        /// Registers a grid and its table, then scans it. GridPage is assigned before the scan so
        /// the page postfix is ready for later reference resolution. Scanning a Grid replaces the
        /// Formulas set with that grid's formula cells, and registering the same grid again
        /// overwrites its table entry.
        /// </summary>
        public void AddToCollection(BaseGrid baseGrid, DataTable dt)
        {
            Grid2DT[baseGrid] = dt;
            GridName = baseGrid.Name;
            GridPage = baseGrid.GridPage;
            GetAllCellsAndColumns(baseGrid, Cells, Columns, Formulas);
        }

        /// <summary>
        /// Returns true at once for null or empty text. Otherwise the result reflects only whether
        /// registering the grid with a null table throws. Any exception message is shown in a
        /// message box before false is returned.
        /// </summary>
        public bool CheckFormula(string formula, Grid grid)
        {
            if ((formula ?? string.Empty) == string.Empty)
                return true;

            try
            {
                AddToCollection(grid, null);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
                return false;
            }

            return true;

        }
        /// <summary>
        /// Fills the dictionaries by grid kind. A MetaGrid recurses into each of its Tables, an
        /// added-row grid contributes its formula columns, and a plain Grid contributes all its
        /// cells plus those with formulas. Cells, Columns and Formulas come in as arguments, but
        /// ColumnTypes is this instance's own field.
        /// </summary>
        public void GetAllCellsAndColumns(BaseGrid baseGrid, Dictionary<string, GridCellItem> Cells, Dictionary<string, GridAddedRowColumn> Columns, Dictionary<string, GridCellItem> Formulas)
        {
            lock (new object())
            {
                if (baseGrid is MetaGrid)
                {
                    foreach (BaseGrid bg in (baseGrid as MetaGrid).Tables)
                        GetAllCellsAndColumns(bg, Cells, Columns, Formulas);
                }
                else if (baseGrid is GridAddedRow)
                {
                    GridAddedRow GrdAddedRow = baseGrid as GridAddedRow;
                    // Only columns with non-empty Formulae qualify, and only the five types tested
                    // below are registered. Columns of other types, such as Double, are left out.
                    foreach (GridAddedRowColumn column in GrdAddedRow.Columns.Where(x => (x.Formulae != null) && (x.Formulae != string.Empty)))
                    {
                        if (column.Type == GridCellType.Check || column.Type == GridCellType.Date || column.Type == GridCellType.Integer || column.Type == GridCellType.String || column.Type == GridCellType.List)
                        {
                            // AbsoluteIndexInRow is the column's position in the grid's column
                            // list. UpdateTotalAsync_GridAddedRow uses it as the DataTable column
                            // index, so the table's columns must follow the same order.
                            column.AbsoluteIndexInRow = GrdAddedRow.Columns.IndexOf(column);
                            // A key already present keeps its first column, and a later column
                            // with the same grid and column name is skipped. This keeps Columns
                            // and ColumnTypes in step.
                            if (!Columns.ContainsKey(GetColumnName(column)))
                            {
                                Columns.Add(GetColumnName(column), column);
                                ColumnTypes.Add(GetColumnName(column), column.Type);
                            }
                        }


                    }

                }
                else if (baseGrid is Grid)
                {
                    Grid grid = baseGrid as Grid;
                    // Formulas is rebuilt from the Grid being scanned, while Cells keeps
                    // accumulating across scans.
                    Formulas.Clear();
                    foreach (GridRow row in grid.Rows)
                    {
                        foreach (GridCellItem cell in row.Cells)
                        {
                            // A name already held by a different cell object is left alone, so the
                            // first registered cell wins. The same object seen again only
                            // refreshes its slot.
                            if (!Cells.ContainsKey(cell.Name) || Cells[cell.Name] == cell)
                            {
                                Cells[cell.Name] = cell;

                                try
                                {
                                    // A Validate cell counts only when its comparison value comes
                                    // from a formula and that formula text is non-empty. A
                                    // Calculate cell counts when FormulaForCalculating is
                                    // non-empty. An exception here, such as a duplicate key from
                                    // Formulas.Add, is swallowed and the scan moves to the next
                                    // cell.
                                    if ((cell.FormulaType == FormulaType.Validate) && (cell.CellValidating.ComparisonValueType == ComparisonValueType.Formula) && ((cell.CellValidating.FormulaForValidating ?? string.Empty) != string.Empty))
                                    {
                                        Formulas.Add(cell.Name, cell);
                                    }
                                    else if ((cell.FormulaType == FormulaType.Calculate) && ((cell.FormulaForCalculating ?? string.Empty) != string.Empty))
                                    {
                                        Formulas.Add(cell.Name, cell);
                                    }
                                }
                                catch (Exception e)
                                {

                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes a value, by position, into the DataTable behind the Grid that owns the cell. The
        /// row index in grid.Rows and the cell's index within that row serve as DataTable row and
        /// column, e.g. the third cell of the second row goes to Data.Rows[1][2]. It returns after
        /// the first write, refresh and AcceptChanges that all succeed. If any of those steps
        /// throws, the search continues with the remaining rows and grids.
        /// </summary>
        public void SetCellValue<T>(GridCellItem cell, T value) where T : struct
        {
            foreach (DictionaryEntry entry in Grid2DT)
                if (entry.Key is Grid)
                {
                    Grid g = entry.Key as Grid;
                    foreach (GridRow row in g.Rows)
                    {
                        if (row.Cells.IndexOf(cell) >= 0)
                        {
                            try
                            {
                                int ind = g.Rows.IndexOf(row);
                                g.Data.Rows[ind][row.Cells.IndexOf(cell)] = value;
                                // Raises the grid's refresh, then accepts the changes in the table
                                // registered for that grid in Grid2DT.
                                g.RaiseRefreshing(g);
                                (entry.Value as DataTable).AcceptChanges();
                                return;
                            }
                            catch (System.Exception e)
                            { }
                        }
                    }
                }
        }
        /// <summary>
        /// Assigns the value straight to the column's EditValue; any exception from the setter is
        /// ignored.
        /// </summary>
        public void SetCellValue_GridAddedRow<T>(GridAddedRowColumn cell, T value) where T : struct
        {
            try
            {
                cell.EditValue = value;
            }
            catch (System.Exception e)
            {
            }
        }


        public void UpdateTotal_GridAddedRow(object sender, System.Threading.CancellationTokenSource ctokensource)
        {
        }

        /// <summary>
        /// Recomputes every formula column of an added-row grid for each data row. Calculate
        /// results go into both the grid's Data table and the control's DataSource table, and
        /// Validate results go into DataValidating. The caller's token source must not be null,
        /// because its token is read at once. Cancellation or any other escaping exception ends the
        /// whole pass in the outer catch, which logs the message to the console.
        /// </summary>
        public void UpdateTotalAsync_GridAddedRow(object sender, System.Threading.CancellationTokenSource ctokensource)
        {
            _ctokensourcegar = ctokensource;
            _ctokengar = _ctokensourcegar.Token;

            BaseGrid grid = (BaseGrid)sender;
            // Columns keys start with the grid name followed by '!', so a prefix test selects this
            // grid's formula columns. The query is enumerated again for every row.
            var formulae = Columns.Where(x => { if (x.Key.StartsWith(grid.Name)) { return true; } else { return false; }; });
            if (formulae.Count() == 0) return;
            try
            {
                // The sender must be a GridAddedRow; any other BaseGrid makes this cast throw, and
                // the pass ends in the outer catch.
                GridAddedRow grida = (GridAddedRow)sender; //Это гридаддроу

                // A result containing two adjacent single quotes is not written, so the target
                // cell keeps its previous value. That pair is the empty text literal produced for
                // blank string cells.
                const string DefaultValueForNaN = "''";
                object editvalue = grida.EditValue;
                string strresult = "'";
                for (int i = 0; i < grida.Data.Rows.Count; i++)
                {
                    // ItemArray gives a copy of the row values taken before any formula of this
                    // row is written. A formula that reads another formula column of the same row
                    // therefore sees that column's value from before this pass.
                    object[] row = grida.Data.Rows[i].ItemArray;
                    var cnt = -1;
                    foreach (var datacol in formulae)
                    {
                        // ThrowIfCancellationRequested raises OperationCanceledException, which
                        // the outer catch turns into a log line. Rows not yet processed keep their
                        // values, and the final AcceptChanges is skipped.
                        if (_ctokengar.IsCancellationRequested)
                        {
                            _ctokengar.ThrowIfCancellationRequested();
                        }
                        cnt++;
                        GridAddedRowColumn col = datacol.Value;
                        var sourcecol = col.AbsoluteIndexInRow;
                        // Counter columns ignore their formula and receive the 1-based row number,
                        // e.g. "3" for the third data row.
                        if (col.IsCounter)
                        {
                            strresult = (i + 1).ToString();
                        }
                        else
                        {
                            // Expands the column's formula with this row's values, e.g. "$1*$2" on
                            // a row holding 3 and 4 in two Double columns becomes "3*4".
                            strresult = CalculateFormula_GridAddedRow(col, col.Formulae, false, col.MaxFloatLength, row);
                        }

                        if ((strresult != null) && strresult != string.Empty && !strresult.Contains(DefaultValueForNaN))
                        {
                            string strresultrounddouble = "";
                            // CalcEngine turns the expanded text into a value, so "3*4" becomes
                            // "12". If evaluation throws, the expanded text itself is kept, which
                            // lets plain quoted text results through.
                            try
                            {
                                if (strresult.ToUpper().StartsWith("IF"))
                                {
                                    strresultrounddouble = (new CalcEngine.CalcEngine()).Evaluate(strresult).ToString();
                                }
                                else
                                {
                                    strresultrounddouble = (new CalcEngine.CalcEngine()).Evaluate(strresult).ToString();
                                }
                            }
                            catch (Exception)
                            {
                                strresultrounddouble = strresult;
                            }

                            // Only non-empty formulas are applied. A Calculate result of "NOP", in
                            // any letter case, leaves the cell untouched.
                            if (col.FormulaType == FormulaType.Calculate && (col.Formulae ??   string.Empty) != string.Empty)
                            {
                                if (strresultrounddouble.ToUpper() == "NOP")
                                {
                                    continue;
                                }

                                // The control's DataSource table is written at the same row and
                                // column index as grida.Data, so both tables must list their rows
                                // in the same order.
                                var dt = (DataTable)grida.gc.DataSource;
                                try
                                {
                                    if (col.Type == GridCellType.Date)
                                    {
                                        // This one literal result stores DateTime.MaxValue. Any
                                        // other result is stored as text, leaving the DataTable to
                                        // accept or reject it for the column's type. A rejection
                                        // throws into the catch below, and the column is skipped
                                        // for this row.
                                        if (strresultrounddouble == "бессрочный")
                                        {
                                            grida.Data.Rows[i][sourcecol] = DateTime.MaxValue;
                                        }
                                        else
                                        {
                                            if (strresultrounddouble.ToUpper() == "NOP")
                                            {
                                                continue;
                                            }
                                            grida.Data.Rows[i][sourcecol] = strresultrounddouble;
                                        }
                                        dt.Rows[i][sourcecol] = grida.Data.Rows[i][sourcecol];
                                    }
                                    else
                                    {
                                        grida.Data.Rows[i][sourcecol] = strresultrounddouble;
                                        dt.Rows[i][sourcecol] = strresultrounddouble;
                                    }
                                    // Changes are accepted and the grid control is refreshed after
                                    // every single cell, so the control shows each value as soon
                                    // as it is stored.
                                    grida.Data.AcceptChanges();
                                    dt.Rows[i][sourcecol] = strresultrounddouble;
                                    grida.gc.RefreshDataSource();
                                    grida.gc.Refresh();
                                }
                                catch (Exception)
                                {
                                }

                            }
                            else if (col.FormulaType == FormulaType.Validate && (col.Formulae ?? string.Empty) != string.Empty)
                            {
                                if (strresultrounddouble.ToUpper() == "NOP")
                                {
                                    grida.DataValidating.Rows[i][sourcecol] = "";
                                }
                                else
                                {
                                    grida.DataValidating.Rows[i][sourcecol] = strresultrounddouble;
                                }
                            }
                        }
                    }
                }
                // Reached only when every row finished without an exception escaping to the outer
                // catch.
                grida.Data.AcceptChanges();

            }
            catch (Exception e)
            {
                System.Console.WriteLine("Ошибка формулы GAR {0}", e.Message);
            }
        }


        /// <summary>
        /// Entry point for ordinary grids. A null source is replaced by a fresh one that is never
        /// cancelled. Its token is stored before any formula is expanded, because CalculateFormula
        /// reads only the stored token.
        /// </summary>
        public void UpdateTotal(object sender, System.Threading.CancellationTokenSource ctokensource = null)
        {
            _ctokensourcegrid = ctokensource ?? new System.Threading.CancellationTokenSource();
            _ctokengrid = _ctokensourcegrid.Token;
            UpdateTotalAsync(sender);
        }

        /// <summary>
        /// Accepts a GridCellItem or a string as sender and returns at once for anything else. It
        /// then recalculates every entry of Formulas in dictionary order, whichever cell or name
        /// was passed, and logs each key and cell to the console.
        /// </summary>
        public void UpdateTotalAsync(object sender)
        {
            string senderName = "";
            if (sender is GridCellItem)
            {
                senderName = (sender as GridCellItem).Name;
            }
            else if (sender is string)
            {
                senderName = sender as string;
            }
            else
            {
                return;
            }

            foreach (KeyValuePair<string, GridCellItem> keyvalue in Formulas)
            {
                RecalcCellValue(keyvalue.Value);
                System.Console.WriteLine("Расчет формулы ячейки {0}: {1}", keyvalue.Key, keyvalue.Value);
            }
        }

        /// <summary>
        /// Expands the cell's own formula into expression text without evaluating it. Calculate
        /// cells use their calculation formula, and Validate cells use their validation formula
        /// when they have one. Any other cell gets the empty text literal "''".
        /// </summary>
        private object GetCellValue(GridCellItem cell)
        {
            string value = "''";
            if (cell.FormulaType == FormulaType.Calculate)
            {
                value = CalculateFormula(cell.FormulaForCalculating, false, cell.MaxFloatLength);
            }
            else if (cell.FormulaType == FormulaType.Validate && (cell.CellValidating.FormulaForValidating ?? string.Empty) != string.Empty)
            {
                value = CalculateFormula(cell.CellValidating.FormulaForValidating, false, cell.MaxFloatLength);
            }
            return value;
        }

        /// <summary>
        /// Evaluates the expanded text and stores the outcome. Text that is empty or contains NaN
        /// sets the validation value of non-Calculate cells to NaN and leaves Calculate cells as
        /// they were. Otherwise CalcEngine's result is rounded away from zero to MaxFloatLength
        /// digits, e.g. 2.5 with 0 digits gives 3 and -2.5 gives -3.
        /// </summary>
        private void AssignCellValue(GridCellItem cell, object value)
        {
            if (!value.ToString().Contains("NaN") && !string.IsNullOrEmpty(value.ToString()))
            {
                double doublenum = 0;
                try
                {
                    CalcEngine.CalcEngine calc = new CalcEngine.CalcEngine();
                    // The direct cast requires CalcEngine to return a double. A bool, a string or
                    // any evaluation error lands in the catch.
                    doublenum = (double)calc.Evaluate(value.ToString());
                    int iMaxFloatLength = cell.MaxFloatLength;
                    doublenum = Math.Round(doublenum, iMaxFloatLength, MidpointRounding.AwayFromZero);
                }
                catch (System.Exception)
                {
                    // A Calculate cell keeps its previous value when evaluation fails, while a
                    // Validate cell carries on with NaN.
                    if ((cell.FormulaType == FormulaType.Calculate))
                        return;
                    doublenum = double.NaN;
                }


                // Calculate results go both to the cell's EditValue and, through SetCellValue, to
                // the backing DataTable.
                if ((cell.FormulaType == FormulaType.Calculate))
                {
                    cell.EditValue = doublenum;
                    SetCellValue<double>(cell, doublenum);
                }
                else
                {
                    // Validate cells store the number as their validation comparison value;
                    // exceptions from the setter are ignored.
                    if (!double.IsNaN(doublenum))
                    {
                        try
                        {
                            cell.CellValidating.ValidatingCalculationValue = doublenum;
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {
                        // IsNaN is needed because NaN never equals itself. The value is reset only
                        // when it is not already NaN.
                        if (!double.IsNaN(cell.CellValidating.ValidatingCalculationValue))
                        {
                            cell.CellValidating.ValidatingCalculationValue = double.NaN;
                        }
                    }
                }
            }
            else
            {
                if ((cell.FormulaType != FormulaType.Calculate))
                {
                    cell.CellValidating.ValidatingCalculationValue = double.NaN;
                }
            }

        }

        /// <summary>
        /// The two steps run in this order: expansion reads other cells' current values, then
        /// AssignCellValue evaluates the text and stores the result.
        /// </summary>
        public void RecalcCellValue(GridCellItem cell)
        {
            var value = GetCellValue(cell);
            AssignCellValue(cell, value);
        }
        /// <summary>
        /// Works like the one-argument overload, but first makes the caller's source govern
        /// cancellation of the expansion. The source must not be null.
        /// </summary>
        public void RecalcCellValue(GridCellItem cell, System.Threading.CancellationTokenSource ctokensource)
        {
            _ctokensourcegrid = ctokensource;
            _ctokengrid = _ctokensourcegrid.Token;

            var value = GetCellValue(cell);
            AssignCellValue(cell, value);
        }

        /// <summary>
        /// Expands one added-row formula against one data row. Each call handles the first
        /// reference kind that matches, in this order: a "$a:$b" range, a single "$n" column of the
        /// same row, a Cell_n reference into an ordinary grid, then a built-in list function. It
        /// substitutes the text and recurses until nothing matches. Text that is empty, contains
        /// NaN, or comes with OnlyExpandFormula set is returned unchanged.
        /// </summary>
        private string CalculateFormula_GridAddedRow(GridAddedRowColumn column, string sFormula, bool OnlyExpandFormula = false, int iMaxFloatLength = 0, object[] row = null)
        {
            if (_ctokengar.IsCancellationRequested)
            {
                _ctokengar.ThrowIfCancellationRequested();
            }
            Regex FormulaRange = new Regex(@"(?<fvalue>(\w+!)*\$\d+\s*[:]\s*(\w+!)*\$\d+)");
            if ((sFormula.Contains("NaN") | OnlyExpandFormula) || string.IsNullOrEmpty(sFormula))
                return sFormula;

            Match mRange = FormulaRange.Match(sFormula);

            if (mRange.Success) //Если это диапазон ячеек
            {
                // Regex.Replace swaps every occurrence of the exact matched reference. The
                // trailing \b stops "$1" from matching inside "$12".
                sFormula = Regex.Replace(sFormula, string.Format("{0}\\b",
                    Regex.Escape(mRange.Groups["fvalue"].Value)), ReplaceCellsRange_GridAddedRow(column, mRange.Groups["fvalue"].Value, row));

                // Recursion continues until no reference or function pattern matches, e.g.
                // "SUM($1:$3)" becomes "SUM(2,4,6)" and then "12".
                string strResult = CalculateFormula_GridAddedRow(column, sFormula, OnlyExpandFormula, iMaxFloatLength, row);

                return strResult; //Выходим из рекурсии
            }
            else
            {
                // With ranges already handled, a "$n" match is a single column of the current row,
                // optionally prefixed by sheet names.
                FormulaRange = new Regex(@"(?<fvalue>(\w+!)*\$\d+)"); //Если $1 - это всегда ячейка, т.к. диапазон мы проверили выше
                mRange = FormulaRange.Match(sFormula);
                if (mRange.Success) //Если это ячейка
                {
                    sFormula = Regex.Replace(sFormula, string.Format("{0}\\b",
                        Regex.Escape(mRange.Groups["fvalue"].Value)), ReplaceOneCell_GridAddedRow(column, mRange.Groups["fvalue"].Value, row));

                    string strResult = CalculateFormula_GridAddedRow(column, sFormula, OnlyExpandFormula, iMaxFloatLength, row);

                    return strResult; //Выходим из рекурсии
                }
                else
                {
                    // Cell_n references point at ordinary grid cells and are resolved through
                    // ReplaceOneCell, which does not use the row. The square brackets of a page
                    // prefix are escaped by hand before the text is used as a pattern.
                    FormulaRange = new Regex(@"(?<fvalue>(\[\w+\])*(\w+!)*Cell_\d+)");
                    mRange = FormulaRange.Match(sFormula);
                    if (mRange.Success) //Если это ячейка
                    {
                        string SearchFormulaPattern = mRange.Groups["fvalue"].Value + "\\b";
                        SearchFormulaPattern = SearchFormulaPattern.Replace("[", "\\[");
                        SearchFormulaPattern = SearchFormulaPattern.Replace("]", "\\]");
                        sFormula = Regex.Replace(sFormula, SearchFormulaPattern, ReplaceOneCell(mRange.Groups["fvalue"].Value));

                        string strResult = CalculateFormula_GridAddedRow(column, sFormula, OnlyExpandFormula, iMaxFloatLength, row);

                        return strResult; //Выходим из рекурсии
                    }

                    else
                    {
                        //Поиск встроенных ВСТРОЕННЫЕ ФУНКЦИИ

                        FormulaRange = new Regex(@"(?<func>SUM|AVG|COUNT|CNT|MUL|ISEMPTY){1}\s*(?=\()",RegexOptions.IgnoreCase);

                        // Only SUM, AVG, COUNT, CNT, MUL and ISEMPTY are collapsed here, in any
                        // letter case. The lookahead requires an opening parenthesis right after
                        // the name and any spaces.
                        mRange = FormulaRange.Match(sFormula);

                        if (mRange.Success) //Если это функция
                        {


                            // The search starts at the opening parenthesis after the name. Each
                            // single-character match below adjusts the nesting level, and the
                            // closing parenthesis that brings the level back to zero marks the
                            // end. For "SUM(1,(2+3))" the start is 3, the end is 11 and the
                            // argument text is "1,(2+3)".
                            int iParenthesisStart = mRange.Index + mRange.Value.Length;
                            int iParenthesisEnd = iParenthesisStart;

                            //Вычисляем подформулу .ie -> CPOD:7:A10
                            FormulaRange = new Regex(@"[\(\)]+?");
                            MatchCollection mc = FormulaRange.Matches(sFormula.Substring(iParenthesisStart));

                            int iLevel = 0;

                            foreach (Match match in mc)
                            {
                                if (match.Value != null && match.Value != "")
                                {
                                    if (match.Value[0] == ')') { iParenthesisEnd = iParenthesisStart + match.Index; iLevel--; }
                                    else if (match.Value[0] == '(') { iParenthesisEnd += match.Index; iLevel++; }
                                    if (iLevel == 0) { break; }
                                }
                            }
                            string subformula = sFormula.Substring(iParenthesisStart + 1, iParenthesisEnd - iParenthesisStart - 1);


                            //Обрабатываем встроенную функцию
                            string strResult = CalculateFormula_GridAddedRow(column, subformula, OnlyExpandFormula, iMaxFloatLength, row);
                            // The argument text is expanded first, so references inside it are
                            // already values when the list function combines them.
                            strResult = ReplaceFunction_GridAddedRow(column, strResult, mRange.Groups["func"].Value, iMaxFloatLength);

                            //запомнить подформулу формулу - необходимо экранировать все скобки и пробелы
                            subformula = subformula.Replace("(", "\\(");
                            // Only the characters listed here are escaped before the argument text
                            // is reused as a pattern. The argument must contain no other
                            // regular-expression metacharacters for the replacement below to find
                            // it.
                            subformula = subformula.Replace(")", "\\)");
                            subformula = subformula.Replace("+", "\\+");
                            subformula = subformula.Replace("/", "\\/");
                            subformula = subformula.Replace("*", "\\*");
                            subformula = subformula.Replace(">", "\\>");
                            subformula = subformula.Replace("<", "\\<");
                            subformula = subformula.Replace(" ", "\\s");
                            subformula = subformula.Replace(".", "\\.");
                            subformula = subformula.Replace(",", "\\,");

                            // Replaces the function call with its result and returns without
                            // another pass. A second list function later in the text is therefore
                            // left in the returned text.
                            sFormula = Regex.Replace(sFormula, mRange.Groups["func"].Value + @"\(" + subformula + @"\)", strResult);

                            return sFormula; //Выходим из рекурсии
                        }

                    }
                }

            }

            // No pattern matched, so the text is fully expanded.
            return sFormula;
        }

        /// <summary>
        /// Expands an ordinary grid's formula into text CalcEngine can evaluate. Spaces are dropped
        /// first. Each call then handles the first match in this order: a Cell_a:Cell_b range, a
        /// "sheet!$col" column of an added-row grid, a single Cell_n, and a built-in list function,
        /// recursing after every substitution. The stored grid token is checked on entry, so
        /// cancellation stops expansion at the next recursive step.
        /// </summary>
        private string CalculateFormula(string s, bool OnlyExpandFormula = false, int iMaxFloatLength = 0)
        {
            if (_ctokengrid.IsCancellationRequested)
            {
                _ctokengrid.ThrowIfCancellationRequested();
            }
            // Matches ranges with an optional bracketed page of any characters and optional sheet
            // prefixes, e.g. "[Report$2]Grid5!Cell_1:Cell_4".
            Regex FormulaRange = new Regex(@"(?<fvalue>(\[.{1,}\])*(\w+!)*Cell_\d+\s*[:]\s*(\w+!)*Cell_\d+)");
            if (OnlyExpandFormula || string.IsNullOrEmpty(s))
            {
                return s;
            }

            // Removing every space lets the patterns below ignore spacing, e.g. "Cell_1 + Cell_2"
            // becomes "Cell_1+Cell_2". Spaces inside quoted text are removed as well.
            s = s.Replace(" ", "");
            Match mRange = FormulaRange.Match(s);

            //Если это диапазон ячеек
            if (mRange.Success)
            {
                //Заменяем формулу диапазона на формулы для всех ячеек -> SUM(CPOW:7:AD10:AF10) -> SUM({B10+2},{C10+2},{D10+2},{E10+2})
                string subformula = ReplaceCellsRange(mRange.Groups["fvalue"].Value);


                //Подмена ячеек в формуле
                string SearchFormulaPattern = mRange.Groups["fvalue"].Value + "\\b";
                // The matched range is used as a pattern with only its square brackets escaped.
                // The \b after the last digit keeps Cell_1:Cell_3 from matching inside
                // Cell_1:Cell_30.
                SearchFormulaPattern = SearchFormulaPattern.Replace("[", "\\[");
                SearchFormulaPattern = SearchFormulaPattern.Replace("]", "\\]");
                s = Regex.Replace(s, SearchFormulaPattern, subformula);

                string strResult = CalculateFormula(s, OnlyExpandFormula, iMaxFloatLength);

                return strResult; //Выходим из рекурсии
            }
            else
            {
                //Регулярное выражение для Столбцов -> SUM(CGRID:VALIDATIONS:$12$A#0) /// Цикл на каждый столбец
                FormulaRange = new Regex(@"(?<fvalue>\w*!\$\w+)");
                mRange = FormulaRange.Match(s);
                //Если это столбец - форматная строка
                if (mRange.Success)
                {
                    // Only '$' needs escaping, because the rest of the matched text is word
                    // characters and '!'.
                    string SearchFormulaPattern1 = mRange.Groups["fvalue"].Value.Replace("$", "\\$");
                    string subformula = ReplaceOneColumn_GridAddedRow(mRange.Groups["fvalue"].Value);
                    string subs = Regex.Replace(s, SearchFormulaPattern1 + "\\b", subformula);
                    string strResult = CalculateFormula(subs, OnlyExpandFormula, iMaxFloatLength);

                    return strResult; //Выходим из рекурсии
                }
                else
                {
                    //Регулярное выражение для ячеек -> CIWFROM:CAPITAL
                    //\[Grid!Page!WorkSheedName\]Cell_7
                    FormulaRange = new Regex(@"(?<fvalue>(\[\w+\])*(\w+!)*Cell_\d+)");
                    // Single cells may carry a bracketed page of word characters and sheet
                    // prefixes, e.g. "[Report]Grid5!Cell_7", or be just "Cell_7" for the current
                    // grid.
                    mRange = FormulaRange.Match(s);
                    if (mRange.Success) //Если это ячейка
                    {
                        string SearchFormulaPattern = mRange.Groups["fvalue"].Value + "\\b";
                        SearchFormulaPattern = SearchFormulaPattern.Replace("[", "\\[");
                        SearchFormulaPattern = SearchFormulaPattern.Replace("]", "\\]");
                        // ReplaceOneCell returns the referenced cell's text, rounded for numeric
                        // cells, or "NaN" when the grid, the cell or its page cannot be used.
                        s = Regex.Replace(s, SearchFormulaPattern, ReplaceOneCell(mRange.Groups["fvalue"].Value));

                        string strResult = CalculateFormula(s, OnlyExpandFormula, iMaxFloatLength);

                        return strResult; //Выходим из рекурсии
                    }
                    else
                    {
                        //Поиск встроенных ВСТРОЕННЫЕ ФУНКЦИИ
                        FormulaRange = new Regex(@"(?<func>SUM|AVG|COUNT|CNT|MUL|ISEMPTY|IGN|ROUNDRANGE){1}\s*(?=\()", RegexOptions.IgnoreCase);

                        // Besides the list functions, IGN and ROUNDRANGE are collapsed here,
                        // matched in any letter case.
                        mRange = FormulaRange.Match(s);

                        if (mRange.Success) //Если это функция
                        {
                            // Finds the matching closing parenthesis exactly as the added-row path
                            // does, e.g. "SUM(1,(2+3))" yields the argument text "1,(2+3)".
                            int iParenthesisStart = mRange.Index + mRange.Value.Length;
                            int iParenthesisEnd = iParenthesisStart;

                            //Вычисляем подформулу .ie -> CPOD:7:A10
                            FormulaRange = new Regex(@"[\(\)]+?");
                            MatchCollection mc = FormulaRange.Matches(s.Substring(iParenthesisStart));

                            int iLevel = 0;

                            foreach (Match match in mc)
                            {
                                if (match.Value != null && match.Value != "")
                                {
                                    if (match.Value[0] == ')') { iParenthesisEnd = iParenthesisStart + match.Index; iLevel--; }
                                    else if (match.Value[0] == '(') { iParenthesisEnd += match.Index; iLevel++; }
                                    if (iLevel == 0) { break; }
                                }
                            }
                            string subformula = s.Substring(iParenthesisStart + 1, iParenthesisEnd - iParenthesisStart - 1);

                            //Обрабатываем встроенную функцию
                            string strResult = CalculateFormula(subformula, OnlyExpandFormula, iMaxFloatLength);
                            // The argument is expanded before ReplaceFunction combines it, so
                            // references inside a function are already literal values.
                            strResult = ReplaceFunction(strResult, mRange.Groups["func"].Value, iMaxFloatLength);

                            //запомнить подформулу формулу - необходимо экранировать все скобки и пробелы
                            subformula = subformula.Replace("(", "\\(");
                            // Uses the same escaping as the added-row path. Spaces were removed on
                            // entry, so the space rule never applies here.
                            subformula = subformula.Replace(")", "\\)");
                            subformula = subformula.Replace("+", "\\+");
                            subformula = subformula.Replace("/", "\\/");
                            subformula = subformula.Replace("*", "\\*");
                            subformula = subformula.Replace(">", "\\>");
                            subformula = subformula.Replace("<", "\\<");
                            subformula = subformula.Replace(" ", "\\s");
                            subformula = subformula.Replace(".", "\\.");
                            subformula = subformula.Replace(",", "\\,");

                            s = Regex.Replace(s, mRange.Groups["func"].Value + @"\(" + subformula + @"\)", strResult);
                            // Unlike the added-row path, the whole text is expanded again, so
                            // every later function call also collapses, e.g. "SUM(1,2)+MUL(2,3)"
                            // becomes "3+6".
                            s = this.CalculateFormula(s, OnlyExpandFormula, iMaxFloatLength);

                            return s; //Выходим из рекурсии
                        }
                    }

                }


            }
            return s;


        }

        /// <summary>
        /// Combines a comma-separated argument list into one value. Empty items are dropped before
        /// counting. Every numeric result is rounded away from zero to iMaxFloatLength digits with
        /// a point as decimal separator, e.g. SUM of "1.25,2" with 1 digit gives "3.3".
        /// </summary>
        private string ReplaceFunction(string s, string sFunc, int iMaxFloatLength)
        {
            string result = "";

            string[] arrayFromResult = s.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            double dblResult = 0;

            switch (sFunc.ToUpper())
            {
                // Expands the argument text again and lets CalcEngine evaluate ROUNDRANGE(...),
                // then joins the returned doubles with commas. A result that is not a sequence of
                // doubles, or any evaluation error, gives "NaN".
                case "ROUNDRANGE":
                    string start = CalculateFormula(s, false, 0);
                    try
                    {
                        s = "ROUNDRANGE(" + start + ")";
                        CalcEngine.CalcEngine calc = new CalcEngine.CalcEngine();
                        var calcresult = calc.Evaluate(s);
                        s = string.Join(",", (calcresult as IEnumerable<double>));
                        result = s;
                    }
                    catch (Exception e)
                    {
                        result = "NaN";
                    }
                    return result;
                // Returns the second argument as it stands when the first contains NaN, e.g.
                // "NaN,0" gives "0"; otherwise it returns the first argument expanded again. This
                // split keeps empty items, and a NaN first argument needs a second one to fall
                // back to.
                case "IGN":
                    var spl = s.Split(new char[] { ',' });
                    if (spl[0].Contains("NaN"))
                    {
                        result = spl[1];
                        return result;
                    }
                    result = CalculateFormula(spl[0], false, 0);
                    return result;
                case "IF":
                    string start1 = CalculateFormula(s, false, 0);
                    try
                    {
                        s = "if(" + start1 + ")";
                        CalcEngine.CalcEngine calc = new CalcEngine.CalcEngine();
                        dblResult = (double)calc.Evaluate(s);
                    }
                    catch (Exception e)
                    {
                        result = "NaN";
                        break;
                    }
                    break;

                case "AND":
                case "OR":
                    string andStart = CalculateFormula(s, false, 0);
                    try
                    {
                        s = sFunc.ToUpper() + "(" + andStart + ")";
                        CalcEngine.CalcEngine calc = new CalcEngine.CalcEngine();
                        var calcvalue = calc.Evaluate(s);
                        s = calcvalue.ToString();
                    }
                    catch (Exception e2)
                    {
                        result = "NaN";
                        break;
                    }
                    break;

                // A "NaN" item makes the result "NaN" and ends the loop. Otherwise the sum is
                // divided by the item count, e.g. "2,4" gives 3, and an empty list divides 0 by 0.
                case "AVG":
                    foreach (string str in arrayFromResult)
                        if (str != "NaN")
                            dblResult += Utils.Utils.ConvertToDoubleGl(str);
                        else
                        {
                            result = "NaN";
                            break;
                        }
                    dblResult /= arrayFromResult.Count();
                    break;

                // Adds every item as converted by ConvertToDoubleGl, e.g. "1,2,3" gives 6.
                case "SUM":
                    foreach (string str in arrayFromResult)
                        dblResult += Utils.Utils.ConvertToDoubleGl(str);
                    break;

                // Counts the non-empty items, e.g. "3,,5" gives 2.
                case "CNT":
                    dblResult = arrayFromResult.Count();
                    break;

                // Starts at 1 for a non-empty list and at 0 for an empty one, so MUL of nothing is
                // 0 and "2,3" gives 6.
                case "MUL":
                    dblResult = arrayFromResult.Count() > 0 ? 1 : 0;
                    foreach (string str in arrayFromResult)
                    {
                        double num = Utils.Utils.ConvertToDoubleGl(str);
                        dblResult *= num;
                    }
                    break;

                // Gives "true" unless some trimmed item is non-blank and is not the empty text
                // literal "''". For example, "'',''" gives true and "'',0" gives false.
                case "ISEMPTY":
                    result = "true";

                    foreach (string str in arrayFromResult)
                    {
                        string str1 = str.Trim();
                        if (!string.IsNullOrEmpty(str1) && !string.IsNullOrWhiteSpace(str1) && str1 != "''")
                        {
                            result = "false";
                            break;
                        }
                    }
                    break;


            }

            // Text results set above skip rounding. Replacing ',' with '.' yields a point decimal
            // separator whatever the current culture writes.
            if (result == "")
                result = Math.Round(dblResult, iMaxFloatLength, MidpointRounding.AwayFromZero).ToString().Replace(',', '.');


            return result;
        }

        /// <summary>
        /// Combines the argument list of an added-row function, reusing sFormula as the output. The
        /// numeric cases return the plain double text of the result without rounding. ISEMPTY
        /// returns "true" or "false".
        /// </summary>
        private string ReplaceFunction_GridAddedRow(GridAddedRowColumn column, string sFormula, string sFunc, int iMaxFloatLength)
        {
            string[] arrayFromResult = sFormula.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            double dblResult = 0;
            switch (sFunc.ToUpper())
            {
                case "IF":
                    string start = CalculateFormula_GridAddedRow(column, sFormula, false, 0, null);
                    try
                    {
                        sFormula = "if(" + start + ")";
                        CalcEngine.CalcEngine calc = new CalcEngine.CalcEngine();
                        var calcvalue = calc.Evaluate(sFormula);

                        var typeCode = Type.GetTypeCode(calcvalue.GetType());
                        if (typeCode != TypeCode.String)
                        {
                            switch (column.Type)
                            {
                                case GridCellType.Date:
                                    try
                                    {
                                        sFormula = calcvalue.ToString();
                                    }
                                    catch
                                    {
                                        sFormula = "NaN";
                                    }
                                    break;
                                case GridCellType.Integer:
                                case GridCellType.Double:
                                    double dblnum = Utils.Utils.ConvertToDoubleGl(calcvalue.ToString());
                                    dblnum = Math.Round(dblnum, iMaxFloatLength, MidpointRounding.AwayFromZero);
                                    sFormula = dblnum.ToString().Replace(",", ".");
                                    break;
                                case GridCellType.String:
                                    sFormula = string.Format("'{0}'", calcvalue);
                                    break;
                                case GridCellType.List:
                                    sFormula = string.Format("'{0}'", calcvalue);
                                    break;
                            }
                        }
                        else
                        {
                            sFormula = "'" + calcvalue + "'";
                        }
                    }
                    catch (Exception e)
                    {
                        return "NaN";
                    }
                    break;

                case "AND":
                case "OR":
                    string andStart = CalculateFormula_GridAddedRow(column, sFormula, false, 0, null);
                    try
                    {
                        sFormula = sFunc.ToUpper() + "(" + andStart + ")";
                        CalcEngine.CalcEngine calc = new CalcEngine.CalcEngine();
                        var calcvalue = calc.Evaluate(sFormula);
                        sFormula = calcvalue.ToString();
                    }
                    catch (Exception e2)
                    {
                        return "NaN";
                    }
                    break;

                // Sums every item and divides by the item count, e.g. "2,4" gives 3; an empty list
                // divides 0 by 0.
                case "AVG":
                    foreach (string str in arrayFromResult)
                    {
                        dblResult += Utils.Utils.ConvertToDoubleGl(str);
                    }

                    dblResult /= arrayFromResult.Count();
                    sFormula = dblResult.ToString();
                    break;

                // Sums every item, e.g. "1,2,3" gives 6.
                case "SUM":
                    foreach (string str in arrayFromResult)
                    {
                        dblResult += Utils.Utils.ConvertToDoubleGl(str);
                    }
                    sFormula = dblResult.ToString();
                    break;

                // Counts the non-empty items, e.g. "3,,5" gives 2.
                case "CNT":
                    dblResult = arrayFromResult.Count();
                    sFormula = dblResult.ToString();
                    break;

                // Product of all items, with 0 for an empty list, e.g. "2,3" gives 6.
                case "MUL":
                    dblResult = arrayFromResult.Count() > 0 ? 1 : 0;
                    foreach (string str in arrayFromResult)
                    {
                        double num = Utils.Utils.ConvertToDoubleGl(str);
                        dblResult *= num;
                    }
                    sFormula = dblResult.ToString();
                    break;

                // Gives "true" unless some trimmed item is non-blank and is not "''". A DBNull
                // string cell expands to "''" and so counts as empty.
                case "ISEMPTY":
                    sFormula = "true";

                    foreach (string str in arrayFromResult)
                    {
                        string str1 = str.Trim();
                        if (!string.IsNullOrEmpty(str1) && !string.IsNullOrWhiteSpace(str1) && str1 != "''")
                        {
                            sFormula = "false";
                            break;
                        }
                    }

                    break;


            }

            return sFormula;
        }

        /// <summary>
        /// Resolves one "[page]sheet!Cell_n" reference to the referenced cell's text. The sheet
        /// defaults to GridName and the page to GridPage, and together they form a "[page]sheet"
        /// key into dctWorkbook. An unknown grid, a hidden page, an absent cell or a lookup
        /// exception gives "NaN". Integer and Double cells are rounded to their MaxFloatLength and
        /// use a point separator.
        /// </summary>
        private string ReplaceOneCell(string s)
        {
            // The groups are an optional bracketed page, an optional sheet name that must be
            // followed by '!', and the Cell_n name.
            Regex FormulaWorkBookPageSheetCell = new Regex(@"(?<page>\[.{1,}\])?(?<sheet>\w+(?=\!))?!?(?<cell>Cell_\d+){1}");
            Match m = FormulaWorkBookPageSheetCell.Match(s);

            string sSheet = GridName;
            string sWorkSheetName = m.Groups["sheet"].ToString();
            if (!m.Groups["sheet"].Success)
                sWorkSheetName = sSheet;
            sWorkSheetName = sWorkSheetName.TrimEnd("!".ToCharArray());

            //Если в формуле ссылка наодну и тужу же таблицу используем каждый раз ПОЛНУЮ ссылку
            string sPage = m.Groups["page"].ToString();
            // A reference with no page uses the current page together with its suffix, so
            // references stay within one page instance.
            if (!m.Groups["page"].Success)
            {
                sPage = GridPage;
                sPage = sPage.Trim("[]".ToCharArray());
            }
            else
            {
                // An explicit page without its own "$digits" gets the current pagepostfix. For
                // example, with GridPage "Report$2", the reference "[Report]Grid5!Cell_7" looks up
                // "[Report$2]Grid5".
                sPage = sPage.Trim("[]".ToCharArray());
                Regex FormulaPage = new Regex(@"(?<page>\$\d+(?=[\$\d+]?))");
                Match mp = FormulaPage.Match(sPage);
                if (!mp.Success)
                {
                    sPage += pagepostfix;
                }
            }

            sPage = sPage.Trim("[]".ToCharArray());

            string sWorkSheetNoPage = sWorkSheetName;
            sWorkSheetName = string.Format("[{0}]{1}", sPage, sWorkSheetName);

            string cellname = m.Groups["cell"].ToString();

            int maxfloatlength = 0;

            GridCellType ct = GridCellType.Double;

            object value_gridorgriddt = null;
            // An exact key wins. Otherwise exactly one key ending with the sheet name is accepted,
            // and zero or several candidates give "NaN".
            if (Utils.Utils.dctWorkbook.ContainsKey(sWorkSheetName))
            {
                value_gridorgriddt = Utils.Utils.dctWorkbook[sWorkSheetName];
            }
            else
            {
                var found = Utils.Utils.dctWorkbook.Where(wb => wb.Key.EndsWith(sWorkSheetNoPage)).ToList();
                value_gridorgriddt = found.Count == 1 ? found[0].Value : null;
            }

            if (value_gridorgriddt == null)
            {
                return "NaN";
            }

            // For an ordinary grid, visibility is checked against the grid's own parent page name,
            // not the page text of the reference.
            if (value_gridorgriddt is torbetraGrid)
            {
                sPage = ((torbetraGrid)value_gridorgriddt).model.ParentPage.Name;
            }
            // SingleOrDefault gives null for an unknown page, which counts as visible, and it
            // throws if two report pages share the name.
            var page = ReportUtils.ReportPages.Where(p => p.Name == sPage).SingleOrDefault();
            if (page != null && !((page as torbetra.Common.ControlModel.Page).IsShownPanel))
            {
                return "NaN";
            }
            else
            {
                try
                {
                    // The cell must exist in the target helper's Cells; an absent key throws
                    // KeyNotFoundException and becomes "NaN". Cells of an added-row grid keep the
                    // Double type for rounding.
                    if (value_gridorgriddt is torbetraGrid)
                    {
                        torbetraGrid grid = (torbetraGrid)value_gridorgriddt;
                        maxfloatlength = grid.CalculationHelper.Cells[cellname].MaxFloatLength;
                        ct = grid.CalculationHelper.Cells[cellname].Type;
                        s = grid.CalculationHelper.Cells[cellname].Text;
                    }
                    else if (value_gridorgriddt is torbetraGridAddedRow)
                    {
                        torbetraGridAddedRow grid = (torbetraGridAddedRow)value_gridorgriddt;
                        maxfloatlength = grid.CalculationHelper.Cells[cellname].MaxFloatLength;
                        s = grid.CalculationHelper.Cells[cellname].Text;
                    }
                }
                catch (Exception e)
                {
                    s = "NaN";
                }

                // Numeric cells are normalised, e.g. a value of 2.5 with 0 digits becomes "3".
                // Other types return their display text unchanged and unquoted.
                if (ct == GridCellType.Integer || ct == GridCellType.Double)
                {
                    var snum = Utils.Utils.ConvertToDoubleGl(s);
                    snum = Math.Round(snum, maxfloatlength, MidpointRounding.AwayFromZero);
                    s = snum.ToString().Replace(",", ".");
                }
                return s;
            }
        }

        /// <summary>
        /// Turns a "$n" reference into the literal for column n, counted from 1, of the given row,
        /// formatted by the column's type in column.Grid. A non-numeric n gives "NaN". So does any
        /// exception inside the conversion, such as a null row or an unexpected boxed type.
        /// </summary>
        private string ReplaceOneCell_GridAddedRow(GridAddedRowColumn column, string sFormula, object[] row = null)
        {
            Regex FormulaWorkBookPageSheetCell = new Regex(@"(?<sheet>\w+!)*(?<cell>\$\d+){1}");
            Match m = FormulaWorkBookPageSheetCell.Match(sFormula);

            var cellname = m.Groups["cell"].ToString();
            // Drops the '$', so "$3" becomes "3" and the row index used below is 2.
            var cellwithoutdollar = cellname.Substring(1);

            bool isnum = int.TryParse(cellwithoutdollar, out int j);

            if (!isnum)
                return "NaN";

            // The index must exist in column.Grid.Columns. This lookup runs before the try, so an
            // out-of-range n throws to the caller.
            GridCellType ct = column.Grid.Columns[j - 1].Type;


            int cellfloatlength = column.Grid.Columns[j - 1].MaxFloatLength;

            try
            {

                switch (ct)
                {
                    case GridCellType.Check:
                        // Check cells become True or False.
                        sFormula = ((bool)row[j - 1]).ToString();
                        break;
                    case GridCellType.Date:
                        try
                        {
                            // Dates are wrapped in # signs. The text comes from ToShortDateString,
                            // so its layout follows the current culture. A null or non-date value
                            // gives empty text.
                            DateTime d1 = (DateTime)row[j - 1];
                            sFormula = string.Format("#{0:dd.MM.yy}#", d1.ToShortDateString());
                        }
                        catch
                        {
                            sFormula = "";
                        }
                        break;
                    case GridCellType.Double:
                    case GridCellType.Integer:
                        var snum = 0.0;

                        // DBNull counts as 0 and a double is used as it is. Any other value must
                        // be a boxed long, or the cast throws into the catch. For example, 2.5
                        // with MaxFloatLength 0 becomes "3".
                        if (row[j - 1] is System.DBNull)
                        {
                            snum = 0;
                        }
                        else if (row[j - 1] is double)
                        {
                            snum = (double)row[j - 1];
                        }
                        else
                        {
                            snum = (long)row[j - 1];
                        }

                        snum = Math.Round(snum, cellfloatlength, MidpointRounding.AwayFromZero);
                        sFormula = snum.ToString().Replace(",", ".");
                        break;
                    case GridCellType.String:
                        // Text is wrapped in single quotes. DBNull becomes the empty literal "''",
                        // which UpdateTotalAsync_GridAddedRow treats as no result.
                        if (row[j - 1] is System.DBNull)
                        {
                            sFormula = "''";
                        }
                        else
                        {
                            sFormula = string.Format("'{0}'", (string)row[j - 1]) ?? "NaN";
                        }
                        break;
                    case GridCellType.List:
                        // List cells hold an item code. DBNull becomes "'-'". A non-empty code is
                        // replaced by the quoted text of the single source item with that code,
                        // and a code with no item throws into the catch.
                        if (row[j - 1] is System.DBNull)
                        {
                            sFormula = "'-'";
                        }
                        else if ((row[j - 1] != null) && !string.IsNullOrEmpty((string)row[j - 1]))
                        {
                            string idStr = (string)row[j - 1];
                            var dictListItem = column.Grid.Columns[j - 1].Source.Items.Where(ix => ix.Code == idStr).SingleOrDefault().ToString();
                            sFormula = string.Format("'{0}'", dictListItem);
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                sFormula = "NaN";
            }

            return sFormula;
        }

        /// <summary>
        /// Expands a Cell_a:Cell_b range into a comma list of the cells' numeric values. The bounds
        /// are swapped when given backwards, the page defaults to GridPage, and the grid is found
        /// in dctWorkbook as in ReplaceOneCell. An unknown grid, a hidden page, or a bound cell
        /// absent from the target's Cells gives "NaN".
        /// </summary>
        private string ReplaceCellsRange(string sFormula)
        {
            Regex trimRegex = new Regex(@"(?<page>\[.{1,}\])*(?<fval>(?<sheetfrom>\w+!)*(?<cellfrom>Cell_\d+)\s*[:]\s*(?<sheetto>\w+!)*(?<cellto>Cell_\d+))");

            Match rm = trimRegex.Match(sFormula);

            string sSheetFrom = GridName; //если имя листа не указано, то берем текущий лист
            string sWorkSheetFromNoPage = "";
            if ((rm.Groups["sheetfrom"]).Success)
                sSheetFrom = rm.Groups["sheetfrom"].ToString().TrimEnd("!".ToCharArray());

            string sCellFrom = rm.Groups["cellfrom"].ToString();
            string sCellTo = rm.Groups["cellto"].ToString();
            // Backwards ranges are normalised, e.g. Cell_5:Cell_2 is read as Cell_2:Cell_5.
            if (int.Parse(sCellFrom.Substring("Cell_".Length)) > int.Parse(sCellTo.Substring("Cell_".Length)))
            {
                sCellFrom = rm.Groups["cellto"].ToString();
                sCellTo = rm.Groups["cellfrom"].ToString();
            }


            //Если в формуле ссылка наодну и тужу же таблицу используем каждый раз ПОЛНУЮ ссылку
            string sPage = rm.Groups["page"].ToString();
            if (!(rm.Groups["page"].Success))
            {
                sPage = GridPage;
            }
            sPage = sPage.Trim("[]".ToCharArray());

            sWorkSheetFromNoPage = sSheetFrom;
            sSheetFrom = string.Format("[{0}]{1}", sPage, sSheetFrom);

            object value = null;

            if (Utils.Utils.dctWorkbook.ContainsKey(sSheetFrom))
            {
                value = Utils.Utils.dctWorkbook[sSheetFrom];
            }
            else
            {
                // Fallback: every key ending with the sheet name is a candidate. While filtering,
                // sPage takes the first bracket-free run of each candidate's key, e.g. "Report$2"
                // from "[Report$2]Grid5". Only a single candidate is accepted.
                var found = Utils.Utils.dctWorkbook.Where(wb => { if (wb.Key.EndsWith(sWorkSheetFromNoPage)) { trimRegex = new Regex(@"(?<page>[^\[\]]+)"); rm = trimRegex.Match(wb.Key); if (rm.Groups["page"].Success) { sPage = rm.Groups["page"].Value; } return true; } else { return false; } }).ToList();
                value = found.Count == 1 ? found[0].Value : null;
                if (value == null)
                {
                    return "NaN";
                }

            }

            if (value == null)
            {
                return "NaN";
            }
            else
            {
                // Hidden pages contribute no values, and an unknown page name counts as visible.
                var page = ReportUtils.ReportPages.Where(p => p.Name == sPage).SingleOrDefault();
                if (page != null && !((page as torbetra.Common.ControlModel.Page).IsShownPanel))
                {
                    return "NaN";
                }
                else
                {
                    if (value is torbetraGrid)
                    {
                        torbetraGrid grid = (torbetraGrid)value;
                        if (grid.CalculationHelper.Cells.ContainsKey(sCellFrom) && grid.CalculationHelper.Cells.ContainsKey(sCellTo))
                        {
                            // Walks the cell numbers upward from the lower bound. Names absent
                            // from Cells are skipped, blank cells add 0, and the rest are rounded
                            // to their MaxFloatLength. For example, Cell_1 to Cell_3 holding 1.5,
                            // blank and 2, with one decimal, give "1.5,0,2".
                            int cellnumber = int.Parse(sCellFrom.Substring("Cell_".Length));
                            sFormula = "";
                            int maxfloatlength = 0;
                            // The loop stops on reaching the upper bound, so that last cell is
                            // added separately below. When both bounds are equal, only that final
                            // step runs.
                            while (sCellFrom != sCellTo)
                            {
                                if (grid.CalculationHelper.Cells.ContainsKey(sCellFrom))
                                {
                                    string value1 = grid.CalculationHelper.Cells[sCellFrom].Text;
                                    maxfloatlength = grid.CalculationHelper.Cells[sCellFrom].MaxFloatLength;
                                    if (value1.Trim().Length > 0)
                                    {
                                        var snum = Utils.Utils.ConvertToDoubleGl(value1);
                                        snum = Math.Round(snum, maxfloatlength, MidpointRounding.AwayFromZero);
                                        value1 = snum.ToString().Replace(",", ".");
                                        sFormula = sFormula + value1 + ",";
                                    }
                                    else
                                    {
                                        sFormula = sFormula + "0" + ",";
                                    }
                                }
                                cellnumber++;
                                sCellFrom = string.Format("Cell_{0}", cellnumber);
                            }
                            if (grid.CalculationHelper.Cells.ContainsKey(sCellFrom))
                            {
                                string value1 = grid.CalculationHelper.Cells[sCellFrom].Text;
                                maxfloatlength = grid.CalculationHelper.Cells[sCellFrom].MaxFloatLength;
                                if (value1.Trim().Length > 0)
                                {
                                    var snum = Utils.Utils.ConvertToDoubleGl(value1);
                                    snum = Math.Round(snum, maxfloatlength, MidpointRounding.AwayFromZero);
                                    value1 = snum.ToString().Replace(",", ".");
                                    sFormula = sFormula + value1 + ",";
                                }
                                else
                                {
                                    sFormula = sFormula + "0" + ",";
                                }
                            }
                        }
                        else
                        {
                            return "NaN";
                        }
                    }
                    else if (value is torbetraGridAddedRow)
                    {
                        // Cells of an added-row grid's helper are read the same way as those of an
                        // ordinary grid.
                        torbetraGridAddedRow grid = (torbetraGridAddedRow)value;
                        if (grid.CalculationHelper.Cells.ContainsKey(sCellFrom) && grid.CalculationHelper.Cells.ContainsKey(sCellTo))
                        {
                            int cellnumber = int.Parse(sCellFrom.Substring("Cell_".Length));
                            sFormula = "";
                            int maxfloatlength = 0;
                            while (sCellFrom != sCellTo)
                            {
                                if (grid.CalculationHelper.Cells.ContainsKey(sCellFrom))
                                {
                                    string value1 = grid.CalculationHelper.Cells[sCellFrom].Text;
                                    maxfloatlength = grid.CalculationHelper.Cells[sCellFrom].MaxFloatLength;
                                    if (value1.Trim().Length > 0)
                                    {
                                        var snum = Utils.Utils.ConvertToDoubleGl(value1);
                                        snum = Math.Round(snum, maxfloatlength, MidpointRounding.AwayFromZero);
                                        value1 = snum.ToString().Replace(",", ".");
                                        sFormula = sFormula + value1 + ",";
                                    }
                                    else
                                    {
                                        sFormula = sFormula + "0" + ",";
                                    }
                                }
                                cellnumber++;
                                sCellFrom = string.Format("Cell_{0}", cellnumber);
                            }
                            if (grid.CalculationHelper.Cells.ContainsKey(sCellFrom))
                            {
                                string value1 = grid.CalculationHelper.Cells[sCellFrom].Text;
                                maxfloatlength = grid.CalculationHelper.Cells[sCellFrom].MaxFloatLength;
                                if (value1.Trim().Length > 0)
                                {
                                    var snum = Utils.Utils.ConvertToDoubleGl(value1);
                                    snum = Math.Round(snum, maxfloatlength, MidpointRounding.AwayFromZero);
                                    value1 = snum.ToString().Replace(",", ".");
                                    sFormula = sFormula + value1 + ",";
                                }
                                else
                                {
                                    sFormula = sFormula + "0" + ",";
                                }
                            }
                        }
                        else
                        {
                            return "NaN";
                        }

                    }

                    else
                    {
                        // Any other kind of registered object gives "NaN".
                        sFormula = "NaN";

                    }
                    // Drops the trailing comma left by the last item.
                    return sFormula.TrimEnd(",".ToCharArray());

                }
            }
        }

        /// <summary>
        /// Expands "$a:$b" into the comma list of columns a to b of the current row, in ascending
        /// order whichever bound comes first, each formatted by ReplaceOneCell_GridAddedRow. For
        /// example, "$3:$1" over the values 5, "x" and 2 gives "5,'x',2". Only the first range in
        /// the text is used, and sheet prefixes do not change which grid is read.
        /// </summary>
        private string ReplaceCellsRange_GridAddedRow(GridAddedRowColumn column, string sFormula, object[] row = null)
        {
            Regex trimRegex = new Regex(@"(?<fval>(?<sheetfrom>\w+!)*(?<cellfrom>\$\d+)\s*[:]\s*(?<sheetto>\w+!)*(?<cellto>\$\d+))");

            MatchCollection rm = trimRegex.Matches(sFormula);
            int cellnumber = int.Parse(rm[0].Groups["cellfrom"].Value.Substring(1));
            int cellnumberto = int.Parse(rm[0].Groups["cellto"].Value.Substring(1));
            sFormula = "";
            for (int k = Math.Min(cellnumber, cellnumberto); k <= Math.Max(cellnumber, cellnumberto); k++)
            {
                sFormula = sFormula + ReplaceOneCell_GridAddedRow(column, "$" + k, row) + ",";
            }

            return sFormula.TrimEnd(",".ToCharArray());
        }

        /// <summary>
        /// Expands "sheet!$col" into the comma list of one column's values over every data row of
        /// an added-row grid. The column is picked by 1-based number when the text after '$' is all
        /// digits, otherwise by name. DBNull counts as 0, and each value is converted with the
        /// current culture and rounded to the column's MaxFloatLength. For example, rows holding 1,
        /// DBNull and 2.5 with 0 digits give "1,0,3".
        /// </summary>
        private string ReplaceOneColumn_GridAddedRow(string sFormula)
        {
            // The column group runs from '$' over non-space characters; the caller passes text
            // already cut down to the reference.
            Regex FormulaWorkBookPageSheetCell = new Regex(@"(?<sheet>\w+!)*(?<column>\$\S*[^)+-]){1}");
            Match m = FormulaWorkBookPageSheetCell.Match(sFormula);

            string sWorkSheetName = m.Groups["sheet"].ToString().TrimEnd(" !".ToCharArray());

            //Если в формуле ссылка наодну и тужу же таблицу используем каждый раз ПОЛНУЮ ссылку
            string sPage = m.Groups["page"].ToString();
            // The pattern has no page group, so Success is false and the page always comes from
            // GridPage.
            if (!m.Groups["page"].Success)
            {
                sPage = GridPage;
            }
            sPage = sPage.Trim("[]".ToCharArray());

            string sWorkSheetNoPage = sWorkSheetName;
            sWorkSheetName = string.Format("[{0}]{1}", sPage, sWorkSheetName);


            torbetraGridAddedRow gar;

            object value_gridorgriddt = null;
            if (Utils.Utils.dctWorkbook.ContainsKey(sWorkSheetName))
            {
                value_gridorgriddt = Utils.Utils.dctWorkbook[sWorkSheetName];
            }
            else
            {
                // The fallback accepts exactly one key that contains the sheet name anywhere, a
                // looser test than the EndsWith used for cells.
                var found = Utils.Utils.dctWorkbook.Where(wb => wb.Key.Contains(sWorkSheetNoPage)).ToList();
                value_gridorgriddt = found.Count == 1 ? found[0].Value : null;
                if (value_gridorgriddt == null)
                {
                    return "NaN";
                }

            }

            string sCell = m.Groups["column"].ToString();
            FormulaWorkBookPageSheetCell = new Regex(@"^\d+$");
            // The found object is expected to be an added-row grid, whose model supplies both the
            // column list and the Data rows.
            gar = (value_gridorgriddt as torbetraGridAddedRow);

            sCell = sCell.Trim("$ ".ToCharArray());

            GridAddedRowColumn column = null;

            bool isnum = FormulaWorkBookPageSheetCell.IsMatch(sCell);

            int j = -1;

            if (isnum)
            {
                bool isnum1 = int.TryParse(sCell, out j);
                if (isnum1)
                {
                    // Numeric column text is a 1-based position in the model's column list, e.g.
                    // "$2" selects the second column and row index 1.
                    column = gar.model.Columns[j - 1];
                }
                else
                {
                    return "NaN";
                }
            }
            else
            {
                // A named lookup takes the single column with that Name, and finding none gives
                // "NaN" below. The same name must also be a column of the Data table.
                column = gar.model.Columns.Where(n => n.Name == sCell).SingleOrDefault();
            }



            string sPostFormula = string.Empty;
            if (column != null)
            {
                int cellfloatlength = column.MaxFloatLength;
                GridCellType ct = column.Type;

                foreach (System.Data.DataRow row in gar.model.Data.Rows)
                {
                    if (isnum)
                    {
                        double snum1 = (row[j - 1] == DBNull.Value) ? 0 : Convert.ToDouble(row[j - 1], System.Globalization.CultureInfo.CurrentCulture);
                        snum1 = Math.Round(snum1, cellfloatlength, MidpointRounding.AwayFromZero);
                        sPostFormula = sPostFormula + snum1.ToString().Replace(",", ".");
                    }
                    else
                    {
                        double snum1 = (row[sCell] == DBNull.Value) ? 0 : Convert.ToDouble(row[sCell], System.Globalization.CultureInfo.CurrentCulture);
                        snum1 = Math.Round(snum1, cellfloatlength, MidpointRounding.AwayFromZero);
                        sPostFormula = sPostFormula + snum1.ToString().Replace(",", ".");
                    }
                    sPostFormula = sPostFormula + ",";
                }
            }
            else
            {
                return "NaN";
            }

            // Trims the trailing comma; a table with no rows yields empty text.
            return sPostFormula.Trim(",".ToCharArray());

        }

        internal void SetEvent(RepositoryItem repositoryItem, GridCellItem se)
        {
            if (!Cells.Keys.Contains(se.Name))
            { }
        }

        internal void SetEvent(RepositoryItem repositoryItem, GridAddedRowColumn col)
        {

            if (!Columns.Keys.Contains(GetColumnName(col)))
            { }
        }

        /// <summary>
        /// Builds the Columns key as grid name, separator, column name, e.g. grid "Orders" and
        /// column "Total" give "Orders!Total". The {2} placeholder puts the separator between the
        /// two names.
        /// </summary>
        private string GetColumnName(GridAddedRowColumn col)
        {
            return string.Format("{0}{2}{1}", col.Grid.Name, col.Name, TableNameSplitter);
        }
    }
}
