// Stand-in for DevExpress.XtraPrintingLinks (DevExpress WinForms is not available here): the
// composite link that puts the documents of its links one below another in one document.
// Its page settings (Landscape, PaperKind, Margins, PageHeaderFooter) come from LinkBase (XtraPrinting.cs).
using DevExpress.XtraPrinting;

namespace DevExpress.XtraPrintingLinks
{
    public class CompositeLink : LinkBase
    {
        public CompositeLink()
        {
        }

        public CompositeLink(PrintingSystem ps)
        {
            PrintingSystem = ps;
        }

        public LinkCollection Links { get; } = new LinkCollection();

        internal override void AddToDocument(PrintingSystem ps)
        {
            foreach (LinkBase link in Links)
                link.CreateDocument(ps);
        }
    }
}
