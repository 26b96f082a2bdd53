// Stand-in for DevExpress.XtraTreeList (DevExpress WinForms is not available here).
namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public bool Expanded { get; set; }
        public bool Selected { get; set; }
    }
}
