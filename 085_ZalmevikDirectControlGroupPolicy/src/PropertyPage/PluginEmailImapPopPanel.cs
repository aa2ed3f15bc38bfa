/*
 * Shows the main settings of an IMAP/POP email profile on the panel, while the full profile is
 * kept as a serialized string in m_value. GetDialog rebuilds an EmailImapPopKnoxProfileDialog from
 * that string. UpdateDialog copies the panel's fields into it, and UpdateUI copies them back and
 * re-serializes, so the panel and the advanced dialog share one profile. LoadData reads the string
 * from the policy context, ApplyData writes it back, and ValidateData checks hosts and ports only
 * while the panel is enabled. Choosing a protocol fills in its default incoming port unless the
 * port has been changed since loading.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.Garratia.Windows;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    // Plugin panel for KNOX Email IMAP POP.
    public partial class PluginEmailImapPopPanel : PluginEnablePanel
    {
        /// <summary>
        /// Default incoming ports, indexed by the protocol selection: index 0 gives 110 and index 1
        /// gives 143.
        /// </summary>
        private static readonly List<int> PORTS = new List<int>(new [] {110, 143});
        /// <summary>
        /// Set by any incoming-port change that the protocol handler does not reset. Once set, it
        /// stops protocol changes from overwriting the port.
        /// </summary>
        private bool m_hasInPortChanged = false;
        private string m_value;

        public PluginEmailImapPopPanel()
        {
            this.InitializeComponent();

            this.m_protocol.SelectedIndex = 0;
        }

        internal override void LoadData(PolicyContext context)
        {
            base.LoadData(context);

            this.m_value = context.GetValue(0) as string;
            using (var dialog = this.GetDialog())
            {
                this.UpdateUI(dialog);
            }
            // Cleared after UpdateUI because setting the port there raises InPort_ValueChanged,
            // which would otherwise look like a user edit.
            this.m_hasInPortChanged = false;
        }

        internal override bool ValidateData(PolicyContext context)
        {
            if (!this.Enabled) { return true; }

            if (this.m_inSvr.Text.Length == 0)
            {
                ShowError(this.m_inSvr, Resources.POLICY_KNOX_EMAIL_IMAP_POP_IN_HOST_EMPTY);
                return false;
            }
            if (!PluginListItemDialog.IsValidDomainNameOrIP(this.m_inSvr.Text))
            {
                ShowError(this.m_inSvr, Resources.POLICY_KNOX_EMAIL_IMAP_POP_IN_HOST_INVALID);
                return false;
            }
            if (this.m_inPort.Text.Length == 0)
            {
                ShowError(this.m_inPort, Resources.POLICY_KNOX_EMAIL_IMAP_POP_IN_PORT_EMPTY);
                return false;
            }
            if (this.m_outSvr.Text.Length == 0)
            {
                ShowError(this.m_outSvr, Resources.POLICY_KNOX_EMAIL_IMAP_POP_OUT_HOST_EMPTY);
                return false;
            }
            if (!PluginListItemDialog.IsValidDomainNameOrIP(this.m_outSvr.Text))
            {
                ShowError(this.m_outSvr, Resources.POLICY_KNOX_EMAIL_IMAP_POP_OUT_HOST_INVALID);
                return false;
            }
            if (this.m_outPort.Text.Length == 0)
            {
                ShowError(this.m_outPort, Resources.POLICY_KNOX_EMAIL_IMAP_POP_OUT_PORT_EMPTY);
                return false;
            }
            return base.ValidateData(context);
        }

        internal override void ApplyData(PolicyContext context)
        {
            using (var dialog = this.GetDialog())
            {
                this.UpdateDialog(dialog);
                // Panel values are pushed into a freshly loaded dialog, so the advanced settings
                // already in m_value are kept in the saved string.
                context.SetEnabled(dialog.GetValue());
            }
        }

        /// <summary>
        /// Returns Checked or Unchecked when every option equals the first, and Indeterminate
        /// otherwise. For example, (true, true) gives Checked and (true, false) gives
        /// Indeterminate.
        /// </summary>
        static CheckState GetCheckState(bool firstOption, params bool[] otherOptions)
        {
            foreach (var option in otherOptions)
            {
                if (option != firstOption) { return CheckState.Indeterminate; }
            }

            return firstOption ?CheckState.Checked : CheckState.Unchecked;
        }

        /// <summary>
        /// First walks up the parent chain with no message, so each enclosing tab page is selected
        /// in its tab control before the control itself gets focus. Only the original call carries
        /// the message, so it is shown once.
        /// </summary>
        static void ShowError(Control control, string errorMessage)
        {
            if (control == null)
            {
                return;
            }

            ShowError(control.Parent, null);
            var tab = control as TabPage;
            var tabControl = control.Parent as TabControl;
            if (tabControl != null && tab != null)
            {
                tabControl.SelectedTab = tab;
            }
            else
            {
                control.Focus();
            }

            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                MessageBox.ShowError(control, errorMessage);
            }
        }

        EmailImapPopKnoxProfileDialog GetDialog()
        {
            var result = new EmailImapPopKnoxProfileDialog();
            result.LoadData(this.m_value);
            if (string.IsNullOrWhiteSpace(result.ProfileName)) { result.ProfileName = "Email"; }
            if (string.IsNullOrWhiteSpace(result.IncomingLogin)) { result.IncomingLogin = "%{userPrincipalName}"; }
            if (string.IsNullOrWhiteSpace(result.OutgoingLogin)) { result.OutgoingLogin = "%{userPrincipalName}"; }

            return result;
        }

        void UpdateDialog(EmailImapPopKnoxProfileDialog dialog)
        {
            dialog.IncomingProtocolIndex = this.m_protocol.SelectedIndex;
            dialog.IncomingServer = this.m_inSvr.Text;
            dialog.IncomingPort = this.m_inPort.Value;
            dialog.OutgoingServer = this.m_outSvr.Text;
            dialog.OutgoingPort = this.m_outPort.Value;
            // An indeterminate box means the incoming and outgoing values differ; leaving them
            // untouched keeps the mixed values set in the advanced dialog.
            if (this.m_ssl.CheckState != CheckState.Indeterminate)
            {
                dialog.IncomingSsl = dialog.OutgoingSsl = this.m_ssl.Checked;
            }
            if (this.m_tls.CheckState != CheckState.Indeterminate)
            {
                dialog.IncomingTls = dialog.OutgoingTls = this.m_tls.Checked;
            }
        }

        void UpdateUI(EmailImapPopKnoxProfileDialog dialog)
        {
            this.m_protocol.SelectedIndex = dialog.IncomingProtocolIndex;
            this.m_inSvr.Text = dialog.IncomingServer;
            this.m_inPort.Value = dialog.IncomingPort;
            this.m_outSvr.Text = dialog.OutgoingServer;
            this.m_outPort.Value = dialog.OutgoingPort;
            this.m_ssl.CheckState = GetCheckState(dialog.IncomingSsl, dialog.OutgoingSsl);
            this.m_tls.CheckState = GetCheckState(dialog.IncomingTls, dialog.OutgoingTls);
            this.m_value = dialog.GetValue();
        }

        private void ValueChanged(object sender, EventArgs e)
        {
            this.OnChanged(sender, e);
        }

        private void InPort_ValueChanged(object sender, EventArgs e)
        {
            this.m_hasInPortChanged = true;
            this.ValueChanged(sender, e);
        }

        private void Protocol_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.m_hasInPortChanged)
            {
                return;
            }
            var index = this.m_protocol.SelectedIndex;
            if (index >= 0 && index < PORTS.Count)
            {
                this.m_inPort.Value = PORTS[index];
            }

            // Setting the port above raises InPort_ValueChanged, which marks the port as changed.
            // Resetting the flag here keeps an automatic change from blocking later protocol
            // switches.
            this.m_hasInPortChanged = false;
        }

        private void AdvancedButton_Click(object sender, EventArgs e)
        {
            using (var dialog = this.GetDialog())
            {
                this.UpdateDialog(dialog);
                // Current panel edits are copied in first so the dialog opens with them. On any
                // result other than OK, the dialog's changes are discarded.
                var result = dialog.ShowDialog();
                if (DialogResult.OK == result)
                {
                    this.UpdateUI(dialog);
                    this.ValueChanged(sender, e);
                }
            }
        }
    }
}
