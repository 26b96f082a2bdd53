/*
 * Pairs a report page with the scrollable panel that displays it.
 */
using torbetra.Common.ControlModel;
using System.Windows.Forms;

namespace torbetra.Common.View
{
    public class PageViewInfo
    {
        public ScrollableControl panel { get; set; }
        public Page page { get; set; }


    }
    
}
