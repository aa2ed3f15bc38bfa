using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers;
using Zalmevik.DirectAuthorize.Wrapper.Common;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv6
{
    /// <summary>
    /// Holds and checks the gateway typed in the gateway dialog.
    /// </summary>
    public class IPv6GatewayDialogModel : BaseModel
    {
        private string m_gateway;
        private bool m_enableOkButton;

        /// <summary>
        /// With null the dialog starts empty and OK is disabled until text is entered.
        /// </summary>
        public IPv6GatewayDialogModel(GatewayModel gateway)
        {
            if (gateway != null)
            {
                m_gateway = gateway.Gateway;
                m_enableOkButton = true; // because we are editing an existing item, so all the values are valid
            }
        }
        public string Gateway
        {
            get
            {
                return m_gateway;
            }
            set
            {
                m_gateway = value;
                // OK is enabled for any text that is not empty. Whether the address is valid is
                // checked only in IsValid.
                ChangeProperty(ref m_enableOkButton, !string.IsNullOrEmpty(m_gateway), nameof(EnableOkButton));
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
        /// Returns false with the resource warning text when the gateway is not accepted as an IPv6
        /// address. The true passed to the helper decides how the check is done.
        /// </summary>
        public bool IsValid(out string warningMessage)
        {
            warningMessage = null;
            if (!Helplers.IsValidV6IP(m_gateway))
            {
                warningMessage = Resources.WarningInvalidGateway;
                return false;
            }

            return true;
        }
    }
}
