/*
 * Panel with an allow-access check box and a dependent require-authorization box. LoadData copies
 * the ENABLED and AUTHZUSER booleans from the policy context into the boxes, and ApplyData writes
 * them back through SetEnabled. ValueChanged keeps the second box usable only while access is
 * allowed.
 */
using System;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginAllowDiskMediaAccessPanel : PluginEnablePanel
    {
        public PluginAllowDiskMediaAccessPanel(string title)
        {
            InitializeComponent();
            m_allowAccess.Text = title;
        }

        internal override void LoadData(PolicyContext context)
        {
            bool? allowAccess = context.GetValueAsBoolean(PropertyValue.ENABLED);
            bool? reqAuth = context.GetValueAsBoolean(PropertyValue.AUTHZUSER);

            SetCheckBox(m_allowAccess, allowAccess);
            SetCheckBox(m_reqAuth, reqAuth);
        }

        internal override void ApplyData(PolicyContext context)
        {
            if (m_allowAccess.Checked)
            {
                context.SetEnabled(true, m_reqAuth.Checked, true, m_reqAuth.Checked);
            }
            else
            {
                // When access is off, only the disabled state is written, so the authorization
                // box's value is not passed on.
                context.SetEnabled(false);
            }
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            // The dependent box follows the allow box first, and then the change is forwarded
            // through OnChanged.
            m_reqAuth.Enabled = m_allowAccess.Checked;
            OnChanged(sender, e);
        }
    }
}
