/*
 * Holds KMIP server connection settings as public fields, and builds X509Certificate2 objects from
 * the certificate text fields by importing their UTF-8 bytes.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Zalmevik.Dravonex.Core.KMIP
{
    public class SafeNetConfig
    {
        public string KAddress;
        public int KPort;
        public string ServerCaCert;
        public string ClientCert;
        public string ClientKey;
        public string ClientKeyPass;
        public bool IsCloudIssuedClientCert;
        public int? ConnectionTimeoutMilliSeconds;
        public string LogLevel;

        /// <summary>
        /// Parses the ServerCaCert text into a new certificate on each call; a null ServerCaCert
        /// throws in Encoding.GetBytes.
        /// </summary>
        public X509Certificate2 GetServerCaCert()
        {
            X509Certificate2 cert = new X509Certificate2();
            cert.Import(Encoding.UTF8.GetBytes(ServerCaCert));
            return cert;
        }

        /// <summary>
        /// Works like GetServerCaCert, but reads the ClientCert text.
        /// </summary>
        public X509Certificate2 GetClientCert()
        {
            X509Certificate2 cert = new X509Certificate2();
            cert.Import(Encoding.UTF8.GetBytes(ClientCert));
            return cert;
        }
    }
}
