// Stand-in for DevExpress.XtraEditors (DevExpress WinForms is not available here):
// the editors the program uses, each a plain Windows Forms control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form { }

    public class XtraUserControl : UserControl { }

    public class SimpleButton : Button { }

    public class LabelControl : Label
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    /// <summary>An editor whose value is EditValue; Properties holds its settings.</summary>
    public class BaseEdit : UserControl
    {
        public event EventHandler EditValueChanged;
        private object editValue;

        public virtual object EditValue
        {
            get { return editValue; }
            set
            {
                if (Equals(editValue, value)) return;
                editValue = value;
                OnEditValueChanged();
            }
        }

        protected virtual void OnEditValueChanged()
        {
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TextEdit : BaseEdit
    {
        protected readonly TextBox box = new TextBox { Dock = DockStyle.Fill };
        private bool updating;

        public TextEdit() : this(new RepositoryItemTextEdit()) { }

        protected TextEdit(RepositoryItemTextEdit properties)
        {
            Properties = properties;
            Properties.Changed += (s, e) => ApplyProperties();
            Height = 20;
            Controls.Add(box);
            box.TextChanged += (s, e) => { object value = ParseText(box.Text); if (!updating && value != NotTaken) base.EditValue = value; };
            box.Leave += (s, e) => { if (ParseText(box.Text) == NotTaken) { updating = true; box.Text = FormatValue(EditValue); updating = false; } };
        }

        public RepositoryItemTextEdit Properties { get; }

        public string ToolTip { get; set; }

        public override string Text
        {
            get { return box.Text; }
            set { EditValue = value; }
        }

        public override object EditValue
        {
            get { return base.EditValue; }
            set
            {
                base.EditValue = value;
                if (Equals(ParseText(box.Text), value)) return; // the text typed already gives this value
                updating = true;
                box.Text = FormatValue(value);
                updating = false;
            }
        }

        /// <summary>What ParseText gives for text the editor can't hold: the value stays, the text goes back to it when the editor is left.</summary>
        protected static readonly object NotTaken = new object();

        /// <summary>The value the typed text gives (typed editors: a number or a date, else NotTaken).</summary>
        protected virtual object ParseText(string text) { return text; }

        /// <summary>The text shown for a value.</summary>
        protected virtual string FormatValue(object value) { return value == null ? "" : Convert.ToString(value); }

        protected virtual void ApplyProperties()
        {
            box.ReadOnly = Properties.ReadOnly;
            if (Properties.Appearance.Options.UseBackColor) box.BackColor = Properties.Appearance.BackColor;
        }
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit() : base(new RepositoryItemMemoEdit())
        {
            box.Multiline = true;
            box.ScrollBars = ScrollBars.Vertical;
        }

        public new RepositoryItemMemoEdit Properties { get { return (RepositoryItemMemoEdit)base.Properties; } }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public enum ExportMode { Default, Value, DisplayText }

    /// <summary>An editor's settings; Changed tells the editor to apply them.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        private bool readOnly;
        public event EventHandler Changed;
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public string Name { get; set; }
        public ExportMode ExportMode { get; set; }
        public bool ReadOnly { get { return readOnly; } set { readOnly = value; OnChanged(); } }
        public void BeginInit() { }
        public void EndInit() { OnChanged(); }
        protected void OnChanged() { Changed?.Invoke(this, EventArgs.Empty); }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        public string NullValuePrompt { get; set; }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit { }
}
