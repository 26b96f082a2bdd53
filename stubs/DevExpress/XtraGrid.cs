// Stand-in for DevExpress.XtraGrid and DevExpress.Data.CurrencyDataController (DevExpress WinForms is
// not available here): the grid control is Windows Forms' DataGridView bound to its DataSource; its main
// view's columns (visible ones by VisibleIndex) become the DataGridView's columns, the view's options and
// appearance its settings. Rows are those of the data source's list (a DataTable's DefaultView).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.Data
{
    public static class CurrencyDataController
    {
        public static bool DisableThreadingProblemsDetection { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>The editors' settings kept by a grid for its columns.</summary>
    public class RepositoryItemCollection : Collection<RepositoryItem> { }
}

namespace DevExpress.XtraGrid
{
    /// <summary>A grid showing its DataSource through its main view.</summary>
    public class GridControl : DataGridView
    {
        private BaseView mainView;
        private bool applying;

        public GridControl()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            ViewCollection = new ViewRepositoryCollection(this);
        }

        public BaseView MainView
        {
            get { return mainView; }
            set
            {
                mainView = value;
                if (value == null) return;
                value.GridControl = this;
                if (!ViewCollection.Contains(value)) ViewCollection.Insert(0, value);
                ApplyView();
            }
        }

        /// <summary>The grid's views; the main view is among them.</summary>
        public ViewRepositoryCollection ViewCollection { get; }

        public ViewRepositoryCollection Views
        {
            get { return ViewCollection; }
        }

        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();

        /// <summary>The rows of the data source, in the order the grid shows them.</summary>
        internal IList DataRows
        {
            get { return DataSource == null ? null : ListBindingHelper.GetList(DataSource, DataMember) as IList; }
        }

        /// <summary>Makes the main view (a GridView when none is set) and applies it.</summary>
        public void ForceInitialize()
        {
            if (mainView == null) MainView = new GridView();
            else ApplyView();
        }

        /// <summary>Shows the data source's values anew; rows and columns stay (they follow the data source's and the view's changes).</summary>
        public void RefreshDataSource()
        {
            if (mainView == null) ForceInitialize();
            Invalidate();
        }

        protected override void OnDataSourceChanged(EventArgs e)
        {
            base.OnDataSourceChanged(e);
            ForceInitialize();
        }

        /// <summary>
        /// An edited value is written before the current cell moves: the program's answer to it may reset the
        /// rows (AcceptChanges), and the move then goes on from the cell that was left.
        /// </summary>
        protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCell, bool throughMouseClick)
        {
            var left = CurrentCellAddress;
            if (IsCurrentCellInEditMode && EndEdit() && CurrentCellAddress != left)
                base.SetCurrentCellAddressCore(left.X, left.Y, setAnchorCellAddress, false, false);
            return base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCell, throughMouseClick);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ApplyView();
        }

        /// <summary>Takes the main view's columns (the data source's columns when it has none), options and appearance.</summary>
        internal void ApplyView()
        {
            var view = mainView as GridView;
            if (view == null || applying) return;
            applying = true;
            try { ApplyView(view); }
            finally { applying = false; }
        }

        private void ApplyView(GridView view)
        {
            var table = DataRows is DataView ? ((DataView)DataRows).Table : null;
            if (view.Columns.Count == 0 && table != null)
                foreach (DataColumn dataColumn in table.Columns)
                    view.Columns.Add(new GridColumn { FieldName = dataColumn.ColumnName, Name = "col" + dataColumn.ColumnName, Caption = dataColumn.Caption, Visible = true });

            Columns.Clear();
            foreach (var column in view.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
            {
                var gridColumn = new DataGridViewTextBoxColumn
                {
                    Name = column.Name ?? column.FieldName,
                    DataPropertyName = column.FieldName,
                    HeaderText = column.Caption ?? column.FieldName,
                    Width = Math.Max(column.Width, 5), // 5: the smallest width DataGridViewColumn takes (MinimumWidth)
                    Tag = column
                };
                var edit = column.ColumnEdit;
                if (edit != null)
                {
                    gridColumn.ReadOnly = edit.ReadOnly;
                    if (edit.Appearance.Options.UseBackColor) gridColumn.DefaultCellStyle.BackColor = edit.Appearance.BackColor;
                    if (edit is RepositoryItemMemoEdit || edit.Appearance.TextOptions.WordWrap == WordWrap.Wrap)
                        gridColumn.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                }
                Columns.Add(gridColumn);
            }

            ColumnHeadersVisible = view.OptionsView.ShowColumnHeaders;
            AutoSizeColumnsMode = view.OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            AutoSizeRowsMode = view.OptionsView.RowAutoHeight ? DataGridViewAutoSizeRowsMode.AllCells : DataGridViewAutoSizeRowsMode.None;
            if (view.ColumnPanelRowHeight >= 4)
            {
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
                ColumnHeadersHeight = view.ColumnPanelRowHeight;
            }
            ApplyAppearance(view.Appearance.Row, DefaultCellStyle);
            ApplyAppearance(view.Appearance.HeaderPanel, ColumnHeadersDefaultCellStyle);
        }

        private static void ApplyAppearance(AppearanceObject appearance, DataGridViewCellStyle style)
        {
            if (appearance.Font != null) style.Font = appearance.Font;
            if (!appearance.BackColor.IsEmpty) style.BackColor = appearance.BackColor;
            if (!appearance.ForeColor.IsEmpty) style.ForeColor = appearance.ForeColor;
            if (appearance.TextOptions.WordWrap != WordWrap.Default)
                style.WrapMode = appearance.TextOptions.WordWrap == WordWrap.Wrap ? DataGridViewTriState.True : DataGridViewTriState.False;
            switch (appearance.TextOptions.HAlignment)
            {
                case HorzAlignment.Near: style.Alignment = DataGridViewContentAlignment.MiddleLeft; break;
                case HorzAlignment.Center: style.Alignment = DataGridViewContentAlignment.MiddleCenter; break;
                case HorzAlignment.Far: style.Alignment = DataGridViewContentAlignment.MiddleRight; break;
            }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>A column of a view, showing the data source's field FieldName; hidden while VisibleIndex is below 0.</summary>
    public class GridColumn
    {
        private int visibleIndex = -1;

        private string caption, fieldName, name;
        private RepositoryItem columnEdit;
        private int width = 75;

        public string Caption { get { return caption; } set { caption = value; Changed(); } }
        public RepositoryItem ColumnEdit { get { return columnEdit; } set { columnEdit = value; Changed(); } }
        public string FieldName { get { return fieldName; } set { fieldName = value; Changed(); } }
        public string Name { get { return name; } set { name = value; Changed(); } }
        public int Width { get { return width; } set { width = value; Changed(); } }

        internal GridColumnCollection Collection { get; set; }

        public int VisibleIndex
        {
            get { return visibleIndex; }
            set { visibleIndex = value < 0 ? -1 : value; Changed(); }
        }

        /// <summary>A grid showing the column's view shows the change.</summary>
        private void Changed()
        {
            Collection?.Changed();
        }

        public bool Visible
        {
            get { return visibleIndex >= 0; }
            set
            {
                if (value == Visible) return;
                VisibleIndex = !value ? -1 : Collection == null ? 0 : Collection.Count(c => c.Visible);
            }
        }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        public GridColumnCollection(ColumnView view) { View = view; }

        internal ColumnView View { get; }

        protected override void InsertItem(int index, GridColumn item)
        {
            item.Collection = this;
            base.InsertItem(index, item);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Collection = null;
            base.RemoveItem(index);
            Changed();
        }

        protected override void ClearItems()
        {
            foreach (var column in this) column.Collection = null;
            base.ClearItems();
            Changed();
        }

        internal void Changed()
        {
            var grid = View.GridControl;
            if (grid != null && grid.MainView == View) grid.ApplyView();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component
    {
        public GridControl GridControl { get; set; }
        public string Name { get; set; }
    }

    public class ColumnView : BaseView
    {
        public ColumnView() { Columns = new GridColumnCollection(this); }

        public GridColumnCollection Columns { get; }
    }

    /// <summary>The views of a grid.</summary>
    public class ViewRepositoryCollection : Collection<BaseView>
    {
        private readonly GridControl owner;

        public ViewRepositoryCollection(GridControl owner) { this.owner = owner; }

        public void AddRange(BaseView[] views)
        {
            foreach (var view in views)
                if (!Contains(view)) Add(view);
        }

        protected override void InsertItem(int index, BaseView item)
        {
            item.GridControl = owner;
            base.InsertItem(index, item);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridViewAppearances
    {
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
    }

    /// <summary>The look of the printed grid.</summary>
    public class GridViewPrintAppearances
    {
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
    }

    public class GridOptionsPrint
    {
        public bool PrintHeader { get; set; } = true;
    }

    public class GridOptionsView
    {
        public bool ColumnAutoWidth { get; set; } = true;
        public bool RowAutoHeight { get; set; }
        public bool ShowColumnHeaders { get; set; } = true;
    }

    /// <summary>The grid's view: its rows are the rows of the grid's data source.</summary>
    public class GridView : ColumnView
    {
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public GridViewPrintAppearances AppearancePrint { get; } = new GridViewPrintAppearances();
        public int ColumnPanelRowHeight { get; set; } = -1;
        public GridOptionsPrint OptionsPrint { get; } = new GridOptionsPrint();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();

        public int RowCount
        {
            get
            {
                var rows = GridControl == null ? null : GridControl.DataRows;
                return rows == null ? 0 : rows.Count;
            }
        }

        /// <summary>Writes value into the data source's row rowHandle (its place in the grid), field column.FieldName.</summary>
        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            var rows = GridControl == null ? null : GridControl.DataRows;
            if (rows == null || column == null || rowHandle < 0 || rowHandle >= rows.Count) return;
            var row = rows[rowHandle];
            var rowView = row as DataRowView;
            if (rowView != null)
                rowView.Row[column.FieldName] = value ?? DBNull.Value;
            else
                TypeDescriptor.GetProperties(row)[column.FieldName]?.SetValue(row, value);
        }
    }
}
