/*
 * Constants for the native RDP service: its service name, default port 5555 and the settings key
 * that enables it. Fields numbers the enabled flag and the port entries.
 */
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public static class RDPConfig
    {
        public const string SERVICE_NAME = "RDPService";
        public const int DEFAULT_NATIVE_PORT = 5555;
        public const string ENABLE_NATIVE_RDP = "Cps.NativeRdp";

        /// <summary>
        /// Fields describing the native RDP settings.
        /// </summary>
        public enum Fields
        {
            RdpEnabled = 0,
            RdpNativePort = 1
        }
    }
}
