using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    /// <summary>
    /// Tree view that ignores double clicks. A double click on a check box toggles it twice
    /// while BeforeCheck runs only once, so the box and the model would disagree.
    /// </summary>
    internal class NoDoubleClickTreeView : TreeView
    {
        private const int WM_LBUTTONDBLCLK = 0x0203;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDBLCLK)
            {
                return;
            }
            base.WndProc(ref m);
        }
    }
}
