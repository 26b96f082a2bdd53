/*
 * Carries a page view entry and the kind of change made to it.
 */
using System.Windows.Forms;

namespace torbetra.Common.View
{
	public class PageViewInfoCollectionChangeEventArgs
	{
        public PageViewInfo page;
        public ChangeType type;
	}
}
