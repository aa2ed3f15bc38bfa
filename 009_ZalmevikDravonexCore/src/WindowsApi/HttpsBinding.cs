using System;
using System.Net;
using System.Runtime.InteropServices;
using Zalmevik.Dravonex.Core.Utilities;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;

namespace Zalmevik.Dravonex.Core.WindowsApi
{
    /// <summary>
    /// An HTTP.sys certificate binding: by IP and port (SSL), or by host name and port (SNI).
    /// </summary>
    public class HttpsBinding
    {
        public IPEndPoint EndPoint { get; set; }

        /// <summary>
        /// The SNI host name; null for an IP binding.
        /// </summary>
        public string HostName { get; set; }

        public bool IsSniBinding => !string.IsNullOrEmpty(HostName);

        public Guid AppId { get; set; }

        public string ServerCertThumbprint { get; set; }

        public string ServerCertStoreName { get; set; }

        public string TrustedIssuersStoreName { get; set; }

        public ClientCertCheckMode ClientCertCheckMode { get; set; }

        public TimeSpan RevocationFreshnessTime { get; set; }

        public TimeSpan RevocationUrlRetrievalTimeout { get; set; }

        public DefaultFlags DefaultFlags { get; set; }

        internal static HttpsBinding ToManaged(SafeNativeMethods.HTTP_SERVICE_CONFIG_SSL_PARAM param, IPEndPoint endPoint, string hostName)
        {
            byte[] hash = new byte[param.SslHashLength];
            if (param.SslHashLength > 0)
                Marshal.Copy(param.pSslHash, hash, 0, param.SslHashLength);
            return new HttpsBinding
            {
                EndPoint = endPoint,
                HostName = hostName,
                AppId = param.AppId,
                ServerCertThumbprint = CertHashUtils.GetThumbrintFromHash(hash),
                ServerCertStoreName = param.pSslCertStoreName,
                TrustedIssuersStoreName = param.pDefaultSslCtlStoreName,
                ClientCertCheckMode = param.DefaultCertCheckMode,
                RevocationFreshnessTime = TimeSpan.FromSeconds(param.DefaultRevocationFreshnessTime),
                RevocationUrlRetrievalTimeout = TimeSpan.FromMilliseconds(param.DefaultRevocationUrlRetrievalTimeout),
                DefaultFlags = param.DefaultFlags
            };
        }

        public override string ToString()
        {
            return string.Format("{0} {1} app {2} cert {3} ({4})", IsSniBinding ? "SNI" : "SSL", IsSniBinding ? HostName + ":" + EndPoint?.Port : Convert.ToString(EndPoint), AppId, ServerCertThumbprint, ServerCertStoreName);
        }
    }
}
