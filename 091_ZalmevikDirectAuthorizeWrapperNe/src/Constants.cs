/*
 * Holds display strings for the DHCP-enabled and automatic-configuration-only states, plus an enum
 * of network image states.
 */
namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    public class Constants
    {
        public Constants()
        { 

        }

        public static string DHCP_ENABLED_VALUE = "DHCP Enabled";
        public static string AUTOMATIC_CONFIGURATION_ONLY_VALUE = "Automatic configuration only";

        public enum NetworkImage
        {
            /// <summary>
            /// -1 marks an unknown image; the remaining members number from 0.
            /// </summary>
            Unknown = -1, 
            EtherNet,
            EhternetOffline,
            Wifi,
            WifiOffline,
            EthernetUnplugged,
            WifiDisconnected
        }
    }
}
