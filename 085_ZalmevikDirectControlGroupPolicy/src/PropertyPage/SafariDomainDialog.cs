/*
 * Modal dialog for entering one domain name, which may contain a wildcard: pressing OK or Enter
 * validates the text and keeps the dialog open on failure, and DomainValue returns the text
 * afterwards.
 */
using System;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class SafariDomainDialog : BaseForm
    {
        public String DomainValue
        {
            get { return m_domain.Text; }
        }

        /// <summary>
        /// Optional extra check supplied by the caller, run last and only after the built-in checks
        /// pass; when null, the entry is accepted.
        /// </summary>
        public Func<string, bool> IsValidData
        {
            private get;
            set;
        }

        public SafariDomainDialog()
        {
            InitializeComponent();
        }

        public void LoadData(string tag)
        {
            m_domain.Text = tag;
        }

        private bool ValidateData()
        {
            if (m_domain.Text.Trim().Length == 0)
            {
                m_domain.Focus();
                MessageBox.ShowError(Resources.POLICY_VPN_PER_APP_VPN_DOMAIN_EMPTY);
                return false;
            }
            else if (!PluginListItemDialog.IsValidDomainNameWithWildcard(m_domain.Text))
            {
                m_domain.Focus();
                MessageBox.ShowError(Resources.POLICY_VPN_PER_APP_VPN_DOMAIN_INVALID);
                return false;
            }
            return (IsValidData == null || IsValidData(m_domain.Text));
        }

        private void m_OK_Click(object sender, EventArgs e)
        {
            if (!ValidateData())
            {
                // The OK button's DialogResult would otherwise close the dialog; resetting it to
                // None keeps the dialog open so the entry can be corrected.
                this.DialogResult = DialogResult.None;
                return;
            }
        }
    }
}
