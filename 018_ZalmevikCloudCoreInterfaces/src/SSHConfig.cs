/*
 * Constants for the native SSH service: its service name, and a default port of 22, the standard
 * SSH port. It also holds the settings key that enables the service and four keys for its allowed
 * algorithm lists.
 */
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public static class SSHConfig
    {
        public const string SERVICE_NAME = "SSHService";
        public const int NATIVE_DEFAULT_PORT = 22;
        public const string ENABLE_NATIVE_SSH = "Cps.NativeSsh";
        public const string NATIVE_SSH_ENCRYPTION_ALGORITHMS = "Cps.NativeSshEncryptionAlgorithms";
        public const string NATIVE_SSH_KEY_EXCHANGE_ALGORITHMS = "Cps.NativeSshKeyExchangeAlgorithms";
        public const string NATIVE_SSH_MAC_ALGORITHMS = "Cps.NativeSshMacAlgorithms";
        public const string NATIVE_SSH_PUBLIC_KEY_ALGORITHMS = "Cps.NativeSshPublicKeyAlgorithms";

        /// <summary>
        /// The enabled flag and port come first, then the four algorithm lists in the same order as
        /// the key constants above.
        /// </summary>
        public enum Fields
        {
            SshEnabled = 0,
            SshNativePort = 1,
            SshNativeEncryptionAlgorithms = 2,
            SshNativeKeyExchangeAlgorithms = 3,
            SshNativeMacAlgorithms = 4,
            SshNativePublicKeyAlgorithms = 5
        }
    }
}
