using System.Windows.Forms;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Customized RichTextBox so that the tab key moves the focus instead of being entered as text.
    /// </summary>
    public class PluginRichTextBox: RichTextBox
    {
        protected override bool IsInputKey(Keys keyData)
        {
            // Only a bare Tab is intercepted. Shift+Tab and Ctrl+Tab go to the base check.
            if (keyData == Keys.Tab)
            {
                return false;
            }
            return base.IsInputKey(keyData);
        }
    }
}
