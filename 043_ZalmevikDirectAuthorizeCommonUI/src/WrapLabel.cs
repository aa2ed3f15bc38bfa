using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Common.UI
{
    /// <summary>
    /// A label that grows in height to show its whole text wrapped at MaxWidth.
    /// </summary>
    public class WrapLabel : Label
    {
        private int m_maxWidth;

        public WrapLabel()
        {
            AutoSize = true;
        }

        /// <summary>
        /// The width at which the text wraps; 0 wraps at the label's own width.
        /// </summary>
        public int MaxWidth
        {
            get { return m_maxWidth; }
            set
            {
                m_maxWidth = value;
                MaximumSize = new Size(value, 0);
            }
        }
    }
}
