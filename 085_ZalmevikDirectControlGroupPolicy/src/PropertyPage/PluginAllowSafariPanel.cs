/*
 * Edits a browser restriction policy made of one on/off switch and five dependent settings: four
 * check boxes and a three-choice cookie list. LoadData reads context values 0 to 5 into the
 * controls, and ApplyData writes them back through SetEnabled in the same order. Every control
 * shares ValueChanged, which greys out the dependent settings when the switch is off and then
 * raises Changed.
 */
using System;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginAllowSafariPanel : PluginEnablePanel
    {
        public PluginAllowSafariPanel()
        {
            InitializeComponent();
            m_autofill.Text = Properties.Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_AUTOFILL;
            m_fraudWarning.Text = Properties.Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_FRAUD_WARNINGL;
            m_javascript.Text = Properties.Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_JAVASCRIPT;
            m_blockPopups.Text = Properties.Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_POPUPS;
            m_acceptCookies.Text = Properties.Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES;
            // Replaces the items loaded from the designer resources with these resource strings,
            // then selects the first, so the list already has a choice when LoadData finds no
            // stored cookie value.
            m_acceptCookies.Items.Clear();
            m_acceptCookies.Items.Add(Properties.Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_1);
            m_acceptCookies.Items.Add(Properties.Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_2);
            m_acceptCookies.Items.Add(Properties.Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_3);
            m_acceptCookies.SelectedIndex = 0;
        }

        internal override void LoadData(PolicyContext context)
        {
            // Value 0 has no default, so a missing value leaves the switch indeterminate, and an
            // indeterminate box still reports Checked as true; the other booleans fall back to
            // fixed defaults.
            var allowSafari = context.GetValueAsBoolean(0);
            var autofill = context.GetValueAsBoolean(1) ?? true;
            var fraudWarning = context.GetValueAsBoolean(2) ?? false;
            var javascript = context.GetValueAsBoolean(3) ?? true;
            var blockPopups = context.GetValueAsBoolean(4) ?? false;
            var acceptCookies = context.GetValueAsInt32(5);
            SetCheckBox(m_allowSafari, allowSafari);
            SetCheckBox(m_autofill, autofill);
            SetCheckBox(m_fraudWarning, fraudWarning);
            SetCheckBox(m_javascript, javascript);
            SetCheckBox(m_blockPopups, blockPopups);

            // A missing value keeps the current selection; a stored value must lie between 0 and
            // 2, since the list holds three items.
            if (acceptCookies != null)
                m_acceptCookies.SelectedIndex = acceptCookies.Value;
        }

        internal override void ApplyData(PolicyContext context)
        {
            if (m_allowSafari.Checked)
            {
                // The argument order must match the indices LoadData reads: the switch at 0, then
                // autofill, fraud warning, JavaScript, popups and cookies at 1 to 5.
                context.SetEnabled(
                    true,
                    m_autofill.Checked,
                    m_fraudWarning.Checked,
                    m_javascript.Checked,
                    m_blockPopups.Checked,
                    m_acceptCookies.SelectedIndex);
            }
            else
            {
                context.SetEnabled(false);
            }
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            // Indeterminate counts as checked here, so the dependent controls stay enabled.
            m_autofill.Enabled = m_fraudWarning.Enabled = m_javascript.Enabled = m_blockPopups.Enabled = m_acceptCookies.Enabled = m_allowSafari.Checked;
            OnChanged(sender, e);
        }
    }
}
