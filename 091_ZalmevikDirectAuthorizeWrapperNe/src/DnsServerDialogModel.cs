/*
 * Backs a dialog that edits one DNS server entry. It keeps an OK-button flag in step with whether
 * the text is non-empty, and it checks the text as IPv4 or IPv6 according to a mode fixed at
 * construction.
 */
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    public class DnsServerDialogModel : BaseModel
    {
        private string m_dns;
        private bool m_enableOkButton;
        private bool m_isIpv4;

        /// <summary>
        /// A null dnsServer leaves the text null and the OK flag false. An existing entry starts
        /// with its text and with OK enabled.
        /// </summary>
        public DnsServerDialogModel(DnsModel dnsServer, bool isIpv4)
        {
            if (dnsServer != null)
            {
                m_dns = dnsServer.Dns;
                m_enableOkButton = true;
            }

            m_isIpv4 = isIpv4;
        }

        public string Dns
        {
            get
            {
                return m_dns;
            }
            set
            {
                m_dns = value;

                // ChangeProperty gets the flag by ref with its property name, so null or empty
                // text disables OK.
                ChangeProperty(ref m_enableOkButton, !string.IsNullOrEmpty(m_dns), "EnableOkButton");
            }
        }

        public bool EnableOkButton
        {
            get
            {
                return m_enableOkButton;
            }
        }

        /// <summary>
        /// Only one check runs, chosen by m_isIpv4, and either failure gives the same warning text.
        /// </summary>
        public bool IsValid(out string warningMessage)
        {
            warningMessage = null;

            if (m_isIpv4 && !Helplers.IsValidV4IP(m_dns, false))
            {
                warningMessage = Properties.Resources.WarningInvalidIPAddress;
                return false;
            }

            if (!m_isIpv4 && !Helplers.IsValidV6DnsServer(m_dns))
            {
                warningMessage = Properties.Resources.WarningInvalidIPAddress;
                return false;
            }

            return true;
        }
    }
}
