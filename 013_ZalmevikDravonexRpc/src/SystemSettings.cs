using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using System.Net;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.Dravonex.Rpc
{
    /// <summary>
    /// Class for sharing system-related settings.
    /// </summary>
    static public class SystemSettings
    {
        /// <summary>
        /// These properties wrap process-wide ServicePointManager settings, so setting one affects
        /// every outgoing connection in the process.
        /// </summary>
        public static int ConnectionLimit
        {
            get { return ServicePointManager.DefaultConnectionLimit; }
            set { ServicePointManager.DefaultConnectionLimit = value; }
        }

        public static bool CheckCRLs
        {
            get { return ServicePointManager.CheckCertificateRevocationList; }
            set { ServicePointManager.CheckCertificateRevocationList = value; }
        }

        /// <summary>
        /// True exactly when no validation callback is installed. Setting true removes any
        /// callback, including one installed elsewhere.
        /// </summary>
        public static bool CheckServerCertificates
        {
            get { return ServicePointManager.ServerCertificateValidationCallback == null; }
            set
            {
                if (value)
                {
                    ServicePointManager.ServerCertificateValidationCallback = null;
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback =
                        delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return true; };
                }
            }
        }

        public static SecurityProtocolType SupportedProtocols
        {
            get { return ServicePointManager.SecurityProtocol; }
            set { ServicePointManager.SecurityProtocol = value; }
        }

        public static bool Expect100Continue
        {
            get { return ServicePointManager.Expect100Continue; }
            set { ServicePointManager.Expect100Continue = value; }
        }

        /// <summary>
        /// Limits types deserialized to those expected in the RPC arguments.
        /// </summary>
        public static bool WhitelistDeserializationSend = true;

        /// <summary>
        /// When false, arguments whose type name matches BlacklistedTypesSend are logged and
        /// counted but still deserialized.
        /// </summary>
        public static bool BlacklistDeserializationSend = true;
        /// <summary>
        /// Unsafe types and strings that are blocked during send
        /// </summary>
        /// <remarks>
        /// Entries are matched as case-insensitive regular expressions against type names
        /// </remarks>
        public static string[] BlacklistedTypesSend = new string[] {
            "ActivitySurrogateSelector",
            "ObjectDataProvider",
            "PSObject",
            "BinaryFormatter",
            "TypeConfuseDelegate",
            "WindowsIdentity"
        };

        /// <summary>
        /// Prevents receive of specific deserialized .NET types.
        /// </summary>
        public static bool BlacklistDeserializationRecv = true;

        /// <summary>
        /// Unsafe types and strings that are blocked during receive
        /// </summary>
        public static string[] BlacklistedTypesRecv = new string[] {
            "ActivitySurrogateSelector",
            "ObjectDataProvider",
            "PSObject",
            "BinaryFormatter",
            "TypeConfuseDelegate",
            "WindowsIdentity"
        };
    }
}
