using System.ComponentModel;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Tab control of the plug-in dialogs whose tab the dialog selects from another control (the
    /// VPN type); it belongs to the dialog's component container.
    /// </summary>
    public class PluginTabControl : TabControl
    {
        public PluginTabControl(IContainer container)
        {
            container.Add(this);
        }
    }
}
