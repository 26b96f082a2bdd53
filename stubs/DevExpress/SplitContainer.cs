// Stand-in for DevExpress.XtraEditors.SplitContainerControl (DevExpress WinForms is not available here):
// Windows Forms' SplitContainer; SplitterPosition is the size of the fixed panel (Panel1's when none is fixed).
using System;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public enum SplitFixedPanel { None, Panel1, Panel2 }

    public class SplitContainerControl : SplitContainer
    {
        private int position;
        private bool pending;

        public SplitContainerControl()
        {
            Panel1MinSize = 0;
            Panel2MinSize = 0;
        }

        public new SplitFixedPanel FixedPanel
        {
            get { return (SplitFixedPanel)base.FixedPanel; }
            set { base.FixedPanel = (FixedPanel)value; }
        }

        /// <summary>The size of the fixed panel; a size the control is yet too small for is kept until it fits.</summary>
        public int SplitterPosition
        {
            get { return pending ? position : CurrentPosition; }
            set
            {
                position = value;
                pending = true;
                ApplyPosition();
            }
        }

        private int Room
        {
            get { return (Orientation == Orientation.Vertical ? Width : Height) - SplitterWidth; }
        }

        private int CurrentPosition
        {
            get { return FixedPanel == SplitFixedPanel.Panel2 ? Room - SplitterDistance : SplitterDistance; }
        }

        private void ApplyPosition()
        {
            if (Room < position || position < 0) return;
            int distance = FixedPanel == SplitFixedPanel.Panel2 ? Room - position : position;
            try
            {
                if (distance != SplitterDistance) SplitterDistance = distance;
                pending = SplitterDistance != distance;
            }
            catch (InvalidOperationException) { }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (pending) ApplyPosition();
        }
    }
}
