/*
 * Shows one check box whose state is stored as the policy's enabled flag, and can ask the user to
 * confirm before a checked value is accepted.
 */
using System;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginBooleanPanel : PluginEnablePanel
    {
        private readonly string m_warningMsg;

        public PluginBooleanPanel(string valueLabel, bool defaultValue = true, string warningMsg = null)
        {
            InitializeComponent();
            m_warningMsg = warningMsg;
            m_value.Text = valueLabel;
            m_value.Checked = defaultValue;
        }

        internal override bool ValidateData(PolicyContext context)
        {
            // Confirmation is asked only when a warning text was given and the box is both enabled
            // and checked; Yes lets validation pass, and any other answer blocks it.
            if (m_warningMsg != null && m_value.Enabled && m_value.Checked)
            {
                if (Zalmevik.Garratia.Windows.MessageBox.ShowQuestion(m_warningMsg) == DialogResult.Yes)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        internal override void LoadData(PolicyContext context)
        {
            // Value 0 must be a boxed Boolean or null; null shows the box as indeterminate.
            Boolean? state = (Boolean?)context.GetValue(0);
            PluginEnablePanel.SetCheckBox(m_value, state);
        }

        internal override void ApplyData(PolicyContext context)
        {
            // An indeterminate box reports Checked as true, so it is written as enabled.
            context.SetEnabled(m_value.Checked);
        }

        private void m_value_CheckedChanged(object sender, EventArgs e)
        {
            OnChanged(sender, e);
        }
    }
}
