// Stand-in for DevExpress.XtraBars (DevExpress WinForms is not available here):
// a bar item is a Windows Forms ToolStripButton, placed on a ToolStrip or in a menu.
using System;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItem : ToolStripButton
    {
        private BarItemVisibility visibility = BarItemVisibility.Always;

        public event ItemClickEventHandler ItemClick;

        public string Caption
        {
            get { return Text; }
            set { Text = value; }
        }

        public BarItemVisibility Visibility
        {
            get { return visibility; }
            set
            {
                visibility = value;
                Available = value == BarItemVisibility.Always;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (Enabled) ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }
    }

    public class BarButtonItem : BarItem { }
}
