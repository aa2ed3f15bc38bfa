using System.Net;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv6
{
    /// <summary>
    /// Holds and checks the address and prefix length typed in the address dialog.
    /// </summary>
    public class IPv6AddressDialogModel : BaseModel
    {
        private string m_ip;
        private string m_mask;
        private bool m_enableOkButton;

        /// <summary>
        /// With null the dialog starts empty and OK is disabled until both are entered.
        /// </summary>
        public IPv6AddressDialogModel(Ipv6IpModel ipModel)
        {
            if (ipModel != null)
            {
                m_ip = ipModel.IP;
                m_mask = ipModel.Prefix;
                m_enableOkButton = true;
            }
        }

        public string IP
        {
            get { return m_ip; }
            set
            {
                m_ip = value;
                UpdateOkButton();
            }
        }

        public string Mask
        {
            get { return m_mask; }
            set
            {
                m_mask = value;
                UpdateOkButton();
            }
        }

        public bool EnableOkButton
        {
            get { return m_enableOkButton; }
        }

        private void UpdateOkButton()
        {
            ChangeProperty(ref m_enableOkButton, !string.IsNullOrEmpty(m_ip) && !string.IsNullOrEmpty(m_mask), nameof(EnableOkButton));
        }

        /// <summary>
        /// The address must be a usable IPv6 address and the mask a prefix length of 0 to 128.
        /// </summary>
        public bool IsValid(out string warningMessage)
        {
            warningMessage = null;
            if (!Helplers.IsValidV6IP(m_ip))
            {
                warningMessage = Resources.WarningInvalidIPAddress;
                return false;
            }
            if (!Helplers.IsValidV6PrefixLength(m_mask))
            {
                warningMessage = Resources.WarningInvalidSubnetPrefixLength;
                return false;
            }
            return true;
        }
    }
}
