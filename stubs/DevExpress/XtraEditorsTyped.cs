// Stand-in for DevExpress.XtraEditors' typed editors (DevExpress WinForms is not available here):
// date, number, check box and drop-down list editors on plain Windows Forms controls. The value
// (EditValue) is typed: DateTime, long or double, bool, the chosen list item.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>Date editor: text dd.MM.yyyy, value DateTime (empty text: null).</summary>
    public class DateEdit : TextEdit
    {
        protected override object ParseText(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            DateTime date;
            // Only these two fixed, culture-independent patterns are read here, and dates are
            // shown as dd.MM.yyyy. DevExpress's DateEdit uses the current culture's short date
            // format by default.
            if (DateTime.TryParseExact(text.Trim(), new[] { "dd.MM.yyyy", "d.M.yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return NotTaken;
        }

        protected override string FormatValue(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            return base.FormatValue(value);
        }
    }

    /// <summary>Number editor: value long, or double when Properties.IsFloatValue (empty text: null).</summary>
    public class SpinEdit : TextEdit
    {
        public SpinEdit() : base(new RepositoryItemSpinEdit()) { }

        public new RepositoryItemSpinEdit Properties { get { return (RepositoryItemSpinEdit)base.Properties; } }

        protected override object ParseText(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            string t = text.Trim();
            if (Properties.IsFloatValue)
            {
                double d;
                if (double.TryParse(t.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                return NotTaken;
            }
            long l;
            if (long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
            return NotTaken;
        }

        protected override string FormatValue(object value)
        {
            if (value is IFormattable && !(value is DateTime)) return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return base.FormatValue(value);
        }
    }

    /// <summary>Check box editor: value bool (null: not set).</summary>
    public class CheckEdit : BaseEdit
    {
        private readonly CheckBox box = new CheckBox { Dock = DockStyle.Fill };
        private bool updating;

        public CheckEdit()
        {
            Height = 20;
            Controls.Add(box);
            box.CheckedChanged += (s, e) => { if (!updating) base.EditValue = box.Checked; };
        }

        public bool Checked
        {
            get { return box.Checked; }
            set { EditValue = value; }
        }

        public override string Text
        {
            get { return box.Text; }
            set { box.Text = value; }
        }

        public override object EditValue
        {
            get { return base.EditValue; }
            set
            {
                base.EditValue = value;
                updating = true;
                box.Checked = value is bool ? (bool)value : (value != null && value.ToString().Trim().ToLower() == "true");
                updating = false;
            }
        }
    }

    /// <summary>Drop-down list editor over Properties.Items; value: the chosen item (shown by its text).</summary>
    public class ComboBoxEdit : BaseEdit
    {
        /// <summary>
        /// This stub only lets the user pick a list item and never takes typed text. DevExpress's
        /// ComboBoxEdit also accepts typed text as its value by default.
        /// </summary>
        private readonly System.Windows.Forms.ComboBox box = new System.Windows.Forms.ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private bool updating;

        public ComboBoxEdit()
        {
            Height = 21;
            Controls.Add(box);
            Properties.Items.Changed += (s, e) => FillItems();
            box.SelectedIndexChanged += (s, e) => { if (!updating) base.EditValue = box.SelectedItem; };
        }

        public RepositoryItemComboBox Properties { get; } = new RepositoryItemComboBox();

        public override string Text
        {
            get { return box.Text; }
            // Setting Text is ignored in this stub. In DevExpress's ComboBoxEdit, it changes the
            // editor's shown text.
            set { }
        }

        public override object EditValue
        {
            get { return base.EditValue; }
            set
            {
                base.EditValue = value;
                SelectValue(value);
            }
        }

        private void FillItems()
        {
            updating = true;
            box.Items.Clear();
            foreach (var item in Properties.Items) box.Items.Add(item);
            updating = false;
            SelectValue(EditValue);
        }

        /// <summary>Shows the item equal to the value, or with the value's text.</summary>
        private void SelectValue(object value)
        {
            int index = -1;
            for (int i = 0; i < box.Items.Count && value != null; i++)
                if (Equals(box.Items[i], value) || Convert.ToString(box.Items[i]) == Convert.ToString(value)) { index = i; break; }
            updating = true;
            box.SelectedIndex = index;
            updating = false;
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemSpinEdit : RepositoryItemTextEdit
    {
        public bool IsFloatValue { get; set; } = true;
    }

    public class ComboBoxItemCollection : Collection<object>
    {
        public event EventHandler Changed;

        public void AddRange(object[] items)
        {
            foreach (var item in items) Items.Add(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(this, EventArgs.Empty); }
    }

    public class RepositoryItemComboBox : RepositoryItemTextEdit
    {
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
    }
}
