/*
 * Same allow-access panel pattern, with two dependent boxes: require-authorization and read-only.
 * LoadData reads ENABLED, AUTHZUSER and READ_ONLY from the policy context into the boxes.
 * ApplyData passes both dependent flags to SetEnabled only when access is allowed, and otherwise
 * writes just the disabled state.
 */
using System;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginAllowHardDiskMediaAccessPanel : PluginEnablePanel
    {
        public PluginAllowHardDiskMediaAccessPanel(string title)
        {
            InitializeComponent();
            m_allowAccess.Text = title;
        }

        internal override void LoadData(PolicyContext context)
        {
            bool? allowAccess = context.GetValueAsBoolean(PropertyValue.ENABLED);
            bool? authUser = context.GetValueAsBoolean(PropertyValue.AUTHZUSER);
            bool? readOnly = context.GetValueAsBoolean(PropertyValue.READ_ONLY);

            SetCheckBox(m_allowAccess, allowAccess);
            SetCheckBox(m_reqAuth, authUser);
            SetCheckBox(m_readOnly, readOnly);
        }

        internal override void ApplyData(PolicyContext context)
        {
            if (m_allowAccess.Checked)
            {
                context.SetEnabled(true, m_reqAuth.Checked, m_readOnly.Checked);
            }
            else
            {
                // With access off, neither the authorization flag nor the read-only flag is passed
                // to the context.
                context.SetEnabled(false);
            }
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            // Both dependent boxes are enabled only while access is checked; the change is then
            // forwarded through OnChanged.
            m_reqAuth.Enabled = m_readOnly.Enabled = m_allowAccess.Checked;
            OnChanged(sender, e);
        }
    }
}
