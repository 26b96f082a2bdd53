/*
 * Редакторы таблиц формы (часть, нужная проверке отчёта). Ошибка таблицы - первая ошибка
 * проверочных формул её ячеек (FormulaValidationItem) по значениям из Data модели, у таблицы с
 * добавлением строк - первый непустой результат проверочной формулы колонки в DataValidating.
 * Расчёт формул и сама таблица на экране добавляются вместе с CalculationHelper.
 */
using System.Data;
using System.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using torbetra.Common.ControlModel;
using torbetra.Common.Validator;

namespace torbetra.Common.Control
{
    public partial class torbetraGrid : XtraUserControl, IGrid
    {
        public Grid model;

        public torbetraGrid(Grid grid)
        {
            model = grid;
        }

        public ErrorInfo GetErrorInfo()
        {
            if (model.Data == null) return null;
            for (int r = 0; r < model.Rows.Count && r < model.Data.Rows.Count; r++)
            {
                var cells = model.Rows[r].Cells;
                for (int c = 0; c < cells.Count && c < model.Data.Columns.Count; c++)
                {
                    if (cells[c].FormulaType != FormulaType.Validate) continue;
                    object value = model.Data.Rows[r][c];
                    string error = new FormulaValidationItem(cells[c]).Execute(value == System.DBNull.Value ? null : value);
                    if (!string.IsNullOrEmpty(error)) return new ErrorInfo(error, ErrorType.Critical);
                }
            }
            return null;
        }

        public void RefreshAllFormulas(bool refreshCurCellValue = false)
        {
            if (model.gc != null) model.gc.RefreshDataSource();
        }
    }

    public partial class torbetraGridAddedRow : XtraUserControl, IGrid
    {
        public GridAddedRow model;
        public GridView gv;

        public torbetraGridAddedRow(GridAddedRow grid)
        {
            model = grid;
            if (grid.gc == null) grid.gc = new GridControl();
            gv = new GridView(grid.gc);
        }

        public DataTable DataSource
        {
            get { return model.Data; }
        }

        public bool IsMandatoryToFill
        {
            get { return model.IsMandatoryToFill; }
        }

        /// <summary>
        /// Первый непустой результат проверочной формулы колонки (DataValidating)
        /// </summary>
        public ErrorInfo GetErrorInfo()
        {
            var validating = model.DataValidating;
            foreach (DataRow row in validating.Rows)
                foreach (var column in model.Columns.Where(c => c.FormulaType == FormulaType.Validate && validating.Columns.Contains(c.Name)))
                {
                    string text = row[column.Name] == System.DBNull.Value ? null : row[column.Name].ToString();
                    if (!string.IsNullOrEmpty(text)) return new ErrorInfo(text, ErrorType.Critical);
                }
            return null;
        }

        public void RefreshAllFormulas(object sender, bool refreshCurCellValue = false)
        {
            if (model.gc != null) model.gc.RefreshDataSource();
        }
    }
}
