/*
 * Shows four check boxes with caller-supplied captions and maps them to context slots 1 through 4.
 * LoadData sets each box from its slot. ApplyData writes true into slot 0, followed by the four
 * states. The order of labels, boxes and slots must therefore line up.
 */
using System;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Resources = Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.OSX
{
    public partial class SecurityAndPrivacyPanel : PluginEnablePanel
    {
        /// <summary>
        /// labels needs at least four entries: index 0 captions the Gatekeeper box and 3 the
        /// lock-message box. With fewer entries, the indexing throws IndexOutOfRangeException.
        /// </summary>
        public SecurityAndPrivacyPanel(string[] labels)
        {
            InitializeComponent();
            m_preventOverrideGatekeeper.Text = labels[0];
            m_allowChangePassword.Text = labels[1];
            m_requirePasswordWhenWakeUp.Text = labels[2];
            m_allowSetLockMessage.Text = labels[3];      
        }

        internal override void LoadData(PolicyContext context)
        {
            SetCheckBox(m_preventOverrideGatekeeper, context.GetValueAsBoolean(1));
            SetCheckBox(m_allowChangePassword, context.GetValueAsBoolean(2));
            SetCheckBox(m_requirePasswordWhenWakeUp, context.GetValueAsBoolean(3));
            SetCheckBox(m_allowSetLockMessage, context.GetValueAsBoolean(4));
        }

        internal override void ApplyData(PolicyContext context)
        {
            // The leading true fills slot 0 on every apply; slots 1 to 4 follow the same order
            // LoadData reads.
            context.SetEnabled(new object[] { true, m_preventOverrideGatekeeper.Checked, m_allowChangePassword.Checked, 
                m_requirePasswordWhenWakeUp.Checked, m_allowSetLockMessage.Checked});
        }

        /// <summary>
        /// Shared CheckedChanged handler for all four boxes.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            base.OnChanged(sender, e);
        }
    }
}
