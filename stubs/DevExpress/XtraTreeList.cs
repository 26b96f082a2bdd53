// Stand-in for DevExpress.XtraTreeList (DevExpress WinForms is not available here):
// the tree list on Windows Forms' TreeView. Each TreeListNode keeps a TreeNode; a hidden node's
// TreeNode is taken out of the tree and put back at its place when shown. The nodes' text is drawn
// by the tree itself (OwnerDrawText) with the appearance that NodeCellStyle and CustomDrawNodeCell give.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(TreeListNode node) { Node = node; }
        public TreeListNode Node { get; }
    }

    public class FocusedNodeChangedEventArgs : NodeEventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) : base(node) { OldNode = oldNode; }
        public TreeListNode OldNode { get; }
    }

    public class GetStateImageEventArgs : NodeEventArgs
    {
        public GetStateImageEventArgs(TreeListNode node) : base(node) { }
        public int NodeImageIndex { get; set; } = -1;
    }

    public class GetCustomNodeCellStyleEventArgs : NodeEventArgs
    {
        public GetCustomNodeCellStyleEventArgs(TreeListNode node, AppearanceObject appearance) : base(node) { Appearance = appearance; }
        public AppearanceObject Appearance { get; }
    }

    public class CustomDrawNodeCellEventArgs : NodeEventArgs
    {
        public CustomDrawNodeCellEventArgs(TreeListNode node, AppearanceObject appearance) : base(node) { Appearance = appearance; }
        public AppearanceObject Appearance { get; }
    }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);
    public delegate void GetStateImageEventHandler(object sender, GetStateImageEventArgs e);
    public delegate void GetCustomNodeCellStyleEventHandler(object sender, GetCustomNodeCellStyleEventArgs e);
    public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);

    /// <summary>Row: every node's look; SelectedRow: what the focused node changes of it.</summary>
    public class TreeListAppearanceCollection
    {
        public AppearanceObject Row { get; } = new AppearanceObject();
        /// <summary>
        /// Only Row and SelectedRow are kept here, and SelectedRow is laid over Row for the focused
        /// node when it is drawn. The real collection has many more appearances, FocusedRow among
        /// them.
        /// </summary>
        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
    }

    public class TreeList : TreeView
    {
        private readonly List<TreeListNode> roots = new List<TreeListNode>();
        private TreeListNode focusedNode;
        private Font defaultRowFont;
        private object[] drawnAppearance;

        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event GetStateImageEventHandler GetStateImage;
        public event GetCustomNodeCellStyleEventHandler NodeCellStyle;
        public event CustomDrawNodeCellEventHandler CustomDrawNodeCell;

        public TreeList()
        {
            DrawMode = TreeViewDrawMode.OwnerDrawText;
            HideSelection = false;
            Appearance.Row.Font = defaultRowFont = Font;
            Application.Idle += RepaintOnAppearanceChange;
        }

        public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();

        public TreeListNode FocusedNode
        {
            get { return focusedNode; }
            set
            {
                if (value != null && value.TreeNode.TreeView != this) return;
                SelectedNode = value == null ? null : value.TreeNode;
                SyncFocus();
            }
        }

        /// <summary>Adds a node under parentNode (null: at the top); nodeData's first value is its text.</summary>
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode, object tag)
        {
            var node = new TreeListNode { Tag = tag };
            var values = nodeData as object[];
            // Only the first value of nodeData is kept, as the node's text; the real TreeList
            // keeps one value for each of its columns.
            node.TreeNode.Text = Convert.ToString(values != null ? (values.Length > 0 ? values[0] : null) : nodeData);
            node.TreeNode.Tag = node;
            node.TreeList = this;
            node.ParentNode = parentNode;
            (parentNode == null ? roots : parentNode.Nodes).Add(node);
            Attach(node);
            if (parentNode != null && parentNode.Expanded) parentNode.TreeNode.Expand();

            // GetStateImage is raised only once, when the node is added, and its index becomes the
            // node's image. The real TreeList raises it whenever it needs the node's state image.
            var e = new GetStateImageEventArgs(node);
            GetStateImage?.Invoke(this, e);
            node.TreeNode.ImageIndex = node.TreeNode.SelectedImageIndex = e.NodeImageIndex;

            if (focusedNode == null) FocusedNode = node;
            return node;
        }

        public void DeleteNode(TreeListNode node)
        {
            if (node == null || node.TreeList != this) return;
            (node.ParentNode == null ? roots : node.ParentNode.Nodes).Remove(node);
            if (node.TreeNode.Parent != null || node.TreeNode.TreeView != null) node.TreeNode.Remove();
            Detach(node);
            SyncFocus();
        }

        public void ClearNodes()
        {
            foreach (var node in roots) Detach(node);
            roots.Clear();
            Nodes.Clear();
            SyncFocus();
        }

        public new void ExpandAll()
        {
            foreach (var node in roots) SetExpanded(node);
            base.ExpandAll();
        }

        private static void SetExpanded(TreeListNode node)
        {
            node.Expanded = true;
            foreach (var child in node.Nodes) SetExpanded(child);
        }

        private static void Detach(TreeListNode node)
        {
            node.TreeList = null;
            foreach (var child in node.Nodes) Detach(child);
        }

        /// <summary>Puts a shown node's TreeNode among its shown siblings, in the order they were added.</summary>
        private void Attach(TreeListNode node)
        {
            if (!node.Visible) return;
            var siblings = node.ParentNode == null ? roots : node.ParentNode.Nodes;
            var place = node.ParentNode == null ? Nodes : node.ParentNode.TreeNode.Nodes;
            int index = 0;
            foreach (var sibling in siblings)
            {
                if (sibling == node) break;
                if (sibling.Visible) index++;
            }
            place.Insert(index, node.TreeNode);
            if (node.Expanded) node.TreeNode.Expand();
        }

        internal void OnNodeVisibleChanged(TreeListNode node)
        {
            if (node.Visible) Attach(node);
            else if (node.TreeNode.Parent != null || node.TreeNode.TreeView != null) node.TreeNode.Remove();
            SyncFocus();
        }

        internal void OnNodeExpandedChanged(TreeListNode node)
        {
            if (node.Expanded) node.TreeNode.Expand(); else node.TreeNode.Collapse();
        }

        /// <summary>Takes the tree's selected node as the focused one and tells of a change.</summary>
        private void SyncFocus()
        {
            var now = SelectedNode == null ? null : SelectedNode.Tag as TreeListNode;
            if (now != null && (now.TreeList != this || now.TreeNode.TreeView != this)) now = null;
            if (now == focusedNode) return;
            var old = focusedNode;
            focusedNode = now;
            Invalidate();
            FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, now));
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            SyncFocus();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            if (Appearance.Row.Font == defaultRowFont) Appearance.Row.Font = defaultRowFont = Font;
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            var node = e.Node.Tag as TreeListNode;
            if (node == null || e.Bounds.IsEmpty)
            {
                e.DrawDefault = true;
                return;
            }
            bool focused = node == focusedNode;
            var appearance = Copy(Appearance.Row);
            if (focused) Overlay(appearance, Appearance.SelectedRow);
            if (appearance.Font == null) appearance.Font = Font;
            NodeCellStyle?.Invoke(this, new GetCustomNodeCellStyleEventArgs(node, appearance));
            // The handler can only change the appearance, which is then used for drawing. Unlike
            // the real arguments, these give no graphics and no Handled flag for drawing the cell
            // itself.
            CustomDrawNodeCell?.Invoke(this, new CustomDrawNodeCellEventArgs(node, appearance));

            var font = appearance.Font ?? Font;
            if (!font.Equals(e.Node.NodeFont ?? Font))
            {
                e.Node.NodeFont = font; // the tree measures the node anew and draws it again
                return;
            }
            Color back = appearance.BackColor;
            if (back.IsEmpty) back = focused ? SystemColors.Highlight : BackColor;
            else if (back.A == 0) back = BackColor;
            Color fore = !appearance.ForeColor.IsEmpty ? appearance.ForeColor
                : (focused && appearance.BackColor.IsEmpty ? SystemColors.HighlightText : ForeColor);
            using (var brush = new SolidBrush(back)) e.Graphics.FillRectangle(brush, e.Bounds);
            TextRenderer.DrawText(e.Graphics, e.Node.Text, font, e.Bounds, fore,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
        }

        /// <summary>A change of Row or SelectedRow (a new font or colour) repaints the nodes.</summary>
        private void RepaintOnAppearanceChange(object sender, EventArgs e)
        {
            var now = new object[]
            {
                Appearance.Row.Font, Appearance.Row.BackColor, Appearance.Row.ForeColor,
                Appearance.SelectedRow.Font, Appearance.SelectedRow.BackColor, Appearance.SelectedRow.ForeColor
            };
            if (drawnAppearance != null && !now.SequenceEqual(drawnAppearance))
                Invalidate();
            drawnAppearance = now;
        }

        private static AppearanceObject Copy(AppearanceObject source)
        {
            var copy = new AppearanceObject();
            Overlay(copy, source);
            copy.Options.UseBackColor = source.Options.UseBackColor;
            copy.Options.UseForeColor = source.Options.UseForeColor;
            copy.Options.UseFont = source.Options.UseFont;
            copy.Options.UseTextOptions = source.Options.UseTextOptions;
            copy.Options.UseBorderColor = source.Options.UseBorderColor;
            copy.TextOptions.HAlignment = source.TextOptions.HAlignment;
            copy.TextOptions.VAlignment = source.TextOptions.VAlignment;
            copy.TextOptions.WordWrap = source.TextOptions.WordWrap;
            return copy;
        }

        /// <summary>Takes over what source sets (a font, a colour).</summary>
        private static void Overlay(AppearanceObject target, AppearanceObject source)
        {
            if (source.Font != null) target.Font = source.Font;
            if (!source.BackColor.IsEmpty) target.BackColor = source.BackColor;
            if (!source.ForeColor.IsEmpty) target.ForeColor = source.ForeColor;
            if (!source.BorderColor.IsEmpty) target.BorderColor = source.BorderColor;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Application.Idle -= RepaintOnAppearanceChange;
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>A node of a TreeList; Selected is true for the tree's focused node.</summary>
    public class TreeListNode
    {
        private bool visible = true;
        private bool expanded;
        private bool selected;

        public object Tag { get; set; }

        internal TreeList TreeList { get; set; }
        internal TreeListNode ParentNode { get; set; }
        internal List<TreeListNode> Nodes { get; } = new List<TreeListNode>();
        internal TreeNode TreeNode { get; } = new TreeNode();

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value) return;
                visible = value;
                TreeList?.OnNodeVisibleChanged(this);
            }
        }

        public bool Expanded
        {
            get { return expanded; }
            set
            {
                expanded = value;
                TreeList?.OnNodeExpandedChanged(this);
            }
        }

        public bool Selected
        {
            get { return TreeList != null ? TreeList.FocusedNode == this : selected; }
            set
            {
                // Selected here only follows the focused node, and setting it to false on a node
                // in a tree does nothing. In the real TreeList, Selected is the node's own
                // selection state, apart from focus.
                if (TreeList == null) selected = value;
                else if (value) TreeList.FocusedNode = this;
            }
        }
    }
}
