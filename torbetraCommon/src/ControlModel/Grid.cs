/*
 * Таблица с постоянными строками и колонками. Значения таблицы лежат в Data (строка Data -
 * строка таблицы, колонка Data - колонка таблицы); ячейки GridCellItem задают тип, теги
 * сериализации, подписи и формулы.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace torbetra.Common.ControlModel
{
    /// <summary>
    /// Model members live in Children, Columns and Rows, with each row holding its Cells; the
    /// values themselves stay in Data, indexed by row and cell position.
    /// </summary>
    [DataContract]
    public class Grid : BaseGrid
    {
        private ControlCollection<GridColumn> _columns;
        private ControlCollection<GridRow> _rows;

        /// <summary>Таблицу нужно перерисовать (значения в Data изменены)</summary>
        public event EventHandler Refreshing;

        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Table_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Таблица {0}"; }
        }

        [Browsable(false)]
        [DataMember]
        public ControlCollection<GridColumn> Columns
        {
            get { return _columns ?? (_columns = new ControlCollection<GridColumn>()); }
            set { _columns = value; }
        }

        [Browsable(false)]
        [DataMember]
        public ControlCollection<GridRow> Rows
        {
            get { return _rows ?? (_rows = new ControlCollection<GridRow>()); }
            set { _rows = value; }
        }

        /// <summary>Ячейки с формулами</summary>
        [Browsable(false)]
        public List<object> Formulas
        {
            // Collects every cell whose FormulaType is Calculate or Validate, in row order and
            // then cell order, as a new list on each read; cells with None are skipped.
            get { return Rows.SelectMany(r => r.Cells).Where(c => c.FormulaType != FormulaType.None).Cast<object>().ToList(); }
        }

        [Browsable(false)]
        public Grid thisGrid
        {
            get { return this; }
        }

        /// <summary>
        /// The grid passed in, not necessarily this one, is sent as the sender to Refreshing's
        /// subscribers.
        /// </summary>
        public void RaiseRefreshing(Grid grid)
        {
            Refreshing?.Invoke(grid, EventArgs.Empty);
        }

        internal override IEnumerable<BaseControl> OwnedControls()
        {
            // GridRow keeps the base OwnedControls, which returns only its Children, so cells are
            // reached through this concatenation. SetRoot thus gives columns, rows and cells the
            // grid's root and pages, and any of them with no Parent gets the grid as Parent.
            return Children.Concat(Columns).Concat(Rows).Concat(Rows.SelectMany(r => r.Cells));
        }

        /// <summary>Очищаются значения ячеек; строки и подписи (ячейки-надписи) остаются</summary>
        public override void ClearProperty()
        {
            // Only positions present both in the model and in Data are visited, so a Data with
            // fewer rows or columns is never indexed past its end, and a null Data makes the loop
            // do nothing. Label cells keep their value, and every other cell gets DBNull. Base
            // ClearProperty is not called, so EditValue is left unchanged.
            for (int r = 0; Data != null && r < Rows.Count && r < Data.Rows.Count; r++)
                for (int c = 0; c < Rows[r].Cells.Count && c < Data.Columns.Count; c++)
                    if (Rows[r].Cells[c].Type != GridCellType.Label) Data.Rows[r][c] = DBNull.Value;
        }

        /// <summary>
        /// Копия таблицы со своими колонками, строками, ячейками и данными
        /// </summary>
        public override object Clone()
        {
            // After the memberwise clone the base copy shares the Columns and Rows collections
            // with this grid, so both are replaced with fresh collections.
            var copy = (Grid)base.Clone();
            copy._columns = new ControlCollection<GridColumn>();
            foreach (var column in Columns)
            {
                var c = (GridColumn)column.Clone();
                // The parameterless Clone keeps the source column's Parent reference, so Parent is
                // pointed at the new grid.
                c.Parent = copy;
                copy._columns.Add(c);
            }
            copy._rows = new ControlCollection<GridRow>();
            foreach (var row in Rows)
            {
                var r = (GridRow)row.Clone();
                r.Parent = copy;
                // The cloned row still shares the source row's Cells collection, so it gets its
                // own before the cells are copied.
                r.Cells = new ControlCollection<GridCellItem>();
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    var cell = (GridCellItem)row.Cells[i].Clone();
                    cell.Row = r;
                    cell.Parent = copy;
                    // Cells are matched to the copied columns by position. A cell past the column
                    // count, e.g. the fourth cell with three columns, keeps its old Column
                    // reference. Each cell takes the grid, not the row, as Parent.
                    cell.Column = i < copy._columns.Count ? copy._columns[i] : cell.Column;
                    r.Cells.Add(cell);
                }
                copy._rows.Add(r);
            }
            ReportUtils.NormalizeGrid(copy);
            // Data is duplicated with its own Copy rather than shared, a null Data stays null, and
            // DataValidating is not carried over to the copy.
            copy.Data = Data == null ? null : Data.Copy();
            copy.DataValidating = null;
            return copy;
        }
    }

    [DataContract]
    public class GridColumn : BaseControl
    {
        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Column_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Колонка {0}"; }
        }

        [Browsable(false)]
        [DataMember]
        public Grid grid { get; set; }

        [DisplayName("Ширина колонки")]
        [Category("Макет")]
        [DataMember]
        public int WidthColumn { get; set; }
    }

    [DataContract]
    public class GridRow : BaseControl
    {
        private ControlCollection<GridCellItem> _cells;

        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Row_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            get { return "Строка {0}"; }
        }

        [Browsable(false)]
        [DataMember]
        public ControlCollection<GridCellItem> Cells
        {
            get { return _cells ?? (_cells = new ControlCollection<GridCellItem>()); }
            set { _cells = value; }
        }

        [Browsable(false)]
        [DataMember]
        public Grid Grid { get; set; }
    }

    [DataContract]
    public class GridCellItem : BaseControl
    {
        private CellValidatingSettings _cellValidating;

        [Browsable(false)]
        protected override string TemplateName
        {
            get { return "Cell_{0}"; }
        }

        [Browsable(false)]
        protected override string TemplateCaption
        {
            // Cells have an empty default caption, because the empty template formats to an empty
            // string whatever the element number is.
            get { return ""; }
        }

        /// <summary>Подпись ячейки (у ячеек-надписей это и её значение)</summary>
        [DisplayName("Подпись")]
        [Category("Проектирование")]
        public new object Caption
        {
            get { return base.Caption; }
            // Any value is stored as its text, e.g. the number 5 becomes "5". Null clears the
            // caption, and the base getter then rebuilds it from the empty template, so reading it
            // gives an empty string, not null.
            set { base.Caption = value == null ? null : value.ToString(); }
        }

        [DisplayName("Тип ячейки")]
        [Category("Проектирование")]
        [DataMember]
        public GridCellType Type { get; set; }

        [DisplayName("Запись логического значения")]
        [Category("Сериализация")]
        [DataMember]
        public BoolSerializtionType boolSerializationType { get; set; }

        [DisplayName("Справочник")]
        [Category("Проектирование")]
        [DataMember]
        public DictionaryList Source { get; set; }

        [DisplayName("Формат")]
        [Category("Проектирование")]
        [DataMember]
        public string FieldFormat { get; set; }

        [DisplayName("Знаков после запятой")]
        [Category("Проектирование")]
        [DataMember]
        public int MaxFloatLength { get; set; }

        [DisplayName("Тип формулы")]
        [Category("Формулы")]
        [DataMember]
        public FormulaType FormulaType { get; set; }

        [DisplayName("Формула расчёта")]
        [Category("Формулы")]
        [DataMember]
        public string FormulaForCalculating { get; set; }

        [DisplayName("Проверка значения")]
        [Category("Формулы")]
        [DataMember]
        public CellValidatingSettings CellValidating
        {
            // Created on first read, so a cell without saved settings still returns an object to
            // edit.
            get { return _cellValidating ?? (_cellValidating = new CellValidatingSettings()); }
            set { _cellValidating = value; }
        }

        [Browsable(false)]
        [DataMember]
        public Grid Grid { get; set; }

        [Browsable(false)]
        [DataMember]
        public GridRow Row { get; set; }

        [Browsable(false)]
        [DataMember]
        public GridColumn Column { get; set; }
    }

    /// <summary>
    /// Проверка значения ячейки: сравнение с числом или с результатом формулы
    /// </summary>
    [DataContract]
    public class CellValidatingSettings
    {
        public CellValidatingSettings()
        {
            // NaN marks the validating formula's result as not yet computed.
            ValidatingCalculationValue = double.NaN;
        }

        [DataMember]
        public ComparisonType Comparison { get; set; }

        [DataMember]
        public ComparisonValueType ComparisonValueType { get; set; }

        [DataMember]
        public string FormulaForValidating { get; set; }

        [DataMember]
        public double? ValueForComparison { get; set; }

        [DataMember]
        public string ResultComparisonMessage { get; set; }

        /// <summary>Результат формулы проверки (NaN - не вычислен)</summary>
        public double ValidatingCalculationValue { get; set; }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // ValidatingCalculationValue is not a DataMember, and data contract deserialization
            // does not run the constructor. Without this hook a loaded cell would read 0 instead
            // of NaN.
            ValidatingCalculationValue = double.NaN;
        }
    }
}
