/*
 * Hosts a Windows-authenticated REST service in one static WebServiceHost and undoes its SSL setup
 * on shutdown. Start hides debug help pages and fault details, picks the client credential type
 * once, and adds an HTTPS endpoint (plus an HTTP one when settings ask) before opening the host.
 * Stop closes or aborts the host. Only when the certificate bound to the remembered SSL port
 * matches the configured host thumbprint does it delete that certificate and its port binding.
 * Start must run before Stop so that s_sslPort is set.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Core.Utilities;
using System.Security.Principal;
using WcfSecurity = System.ServiceModel.Security;
using System.Security.Cryptography.X509Certificates;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Cloud.Core.ADProxy
{
    internal sealed class WindowsAuthServiceHost
    {
        private static readonly ILog s_logger = LogManager.GetLogger("WindowsAuthServiceHost");
        /// <summary>
        /// Shared by Start and Stop, and set back to null once Stop has closed or aborted it, so a
        /// repeated Stop skips the close.
        /// </summary>
        private static WebServiceHost s_serviceHost = null;
        /// <summary>
        /// Remembered only for Stop's certificate cleanup; zero means there is nothing to clean up,
        /// and Stop resets it to zero after removing the binding.
        /// </summary>
        private static int s_sslPort;
        /// <summary>
        /// Start the Windows Authentication Service host
        /// </summary>
        /// <param name="sslPort"></param>
        /// <param name="httpPort"></param>
        /// <param name="endPointExtension"></param>
        internal static void Start(int sslPort, int httpPort, string endPointExtension)
        {
            s_sslPort = sslPort;
            string uri = string.Format("https://0.0.0.0:{0}/iwa/", s_sslPort);
            string httpUri = string.Format("http://0.0.0.0:{0}/iwa/", httpPort);
            // With HTTP enabled the host gets two base addresses, so the relative
            // endPointExtension resolves under both schemes.
            s_serviceHost = Settings.WindowsAuthServiceListenOnHttpAlso
                ? new WebServiceHost(typeof (OnPremiseWindowsAuthService), new Uri(uri), new Uri(httpUri))
                : new WebServiceHost(typeof (OnPremiseWindowsAuthService), new Uri(uri));

            // The code assumes the description already holds a ServiceDebugBehavior; it
            // dereferences the result without a null check.
            var debugBehavior = s_serviceHost.Description.Behaviors.Find<ServiceDebugBehavior>();
            debugBehavior.HttpHelpPageEnabled = false;
            debugBehavior.HttpsHelpPageEnabled = false;
            debugBehavior.IncludeExceptionDetailInFaults = false;

            // Computed once so the HTTPS and HTTP endpoints authenticate clients the same way.
            HttpClientCredentialType clientCredType = GetClientCredentialType();

            // A failure while building the HTTPS endpoint is only logged, and Start goes on to the
            // HTTP endpoint and Open.
            try
            {
                CustomBinding httpsBinding = new CustomBinding(new WebHttpBinding(WebHttpSecurityMode.Transport)
                {
                    Security = { Transport = { ClientCredentialType = clientCredType } }
                });
                var httpsPartMapper = httpsBinding.Elements.Find<WebMessageEncodingBindingElement>();
                // The web message encoder asks this mapper which message format to use for each
                // incoming content type.
                httpsPartMapper.ContentTypeMapper = new RawContentTypeMapper();

                var httpsEndPoint =
                    s_serviceHost.AddServiceEndpoint(typeof (IOnPremiseWindowsAuthService), httpsBinding,
                        endPointExtension);
                httpsEndPoint.Behaviors.Add(new WebHttpBehavior());
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Error setting up https: {0}", ex);
            }

            if (Settings.WindowsAuthServiceListenOnHttpAlso)
            {
                s_logger.DebugFormat("Going to bind on HTTP endpoint also, using: {0}.", httpUri);
                // TransportCredentialOnly sends Windows or NTLM credentials over plain HTTP
                // without transport encryption.
                CustomBinding binding = new CustomBinding(new WebHttpBinding(WebHttpSecurityMode.TransportCredentialOnly)
                {
                    Security = { Transport = { ClientCredentialType = clientCredType } }
                });

                var partMapper = binding.Elements.Find<WebMessageEncodingBindingElement>();
                partMapper.ContentTypeMapper = new RawContentTypeMapper();

                // Same contract and relative address as the HTTPS endpoint; WCF places it under
                // the base address whose scheme matches the binding.
                var endPoint = s_serviceHost.AddServiceEndpoint(typeof(IOnPremiseWindowsAuthService), binding, endPointExtension);
                endPoint.Behaviors.Add(new WebHttpBehavior());
            }


            s_logger.Debug("Starting OnPremiseRestController");
            s_serviceHost.Open();
            s_logger.Debug("OnPremiseRestController started");
        }

        /// <summary>
        /// Stop the Windows Authentication Service host
        /// </summary>
        internal static void Stop()
        {
            //Net absolutely bullet proof that any exception in stopping the host is logged and ignored (as serviceHost will be left null.)
            //This is because the shutdown routines should (must) not throw and just log anything and carry on trying to close the connectior
            try
            {
                if (null != s_serviceHost)
                {
                    //try to close nicely
                    s_serviceHost.Close();
                    s_serviceHost = null;
                }
            }
            catch (Exception)
            {
                //if it could not be done convincingly, just Abort
                if (null != s_serviceHost)
                {
                    // Abort tears the host down without waiting, so a failed Close still leaves
                    // the field null.
                    s_serviceHost.Abort();
                    s_serviceHost = null;
                }
            }

            // Zero when Start never ran or an earlier Stop already removed the binding.
            if (s_sslPort == 0)
            {
                return;
            }

            // Clean up SSL certificate: We must not just blindly attempt removing ANY certificate but only those WE added earlier! 
            var queryResult = HttpSslCertHelper.QuerySslEndpoint(new IPEndPoint(IPAddress.Any, s_sslPort));
            // Item1 is the thumbprint currently bound to the port. Cleanup goes ahead only when it
            // equals Settings.HostCertThumbprint, ignoring case, so a binding to another
            // certificate is left untouched.
            if (string.IsNullOrWhiteSpace(queryResult.Item1) ||
                !string.Equals(queryResult.Item1, Settings.HostCertThumbprint, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Remove the certificate from the store
            var cStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            cStore.Open(OpenFlags.ReadWrite);
            // Passing false finds the certificate even if it is expired or untrusted; only the
            // first match is removed.
            var listResult = cStore.Certificates.Find(X509FindType.FindByThumbprint, queryResult.Item1, false);
            if (listResult.Count > 0)
            {
                cStore.Remove(listResult[0]);
            }
            cStore.Close();
            // Remove the certificate to endpoint mapping in the system database
            HttpSslCertHelper.RemoveSslCertForEndpoint(new IPEndPoint(IPAddress.Any, s_sslPort));
            // Mark as no longer bound
            s_sslPort = 0;
        }

        /// <summary>
        /// Throws when the owner cannot be read; GetClientCredentialType catches this and falls
        /// back to Windows.
        /// </summary>
        private static SecurityIdentifier GetProcessOwnerSid()
        {
            var processOwnerInfo = ProcessUtils.GetCurrentProcessOwnerInfo();
            if (null == processOwnerInfo)
            {
                throw new InvalidOperationException("Could not get Windows identity for current process");
            }
            s_logger.DebugFormat("Process owner account is {0} and its sid is {1}", processOwnerInfo.Item1.Value, processOwnerInfo.Item2.Value);
            return processOwnerInfo.Item2;
        }

        /// <summary>
        /// Order of choice: a parsable value from settings first, then the process account
        /// (NetworkService or LocalSystem gives Windows, any other gives Ntlm), and Windows if
        /// anything throws.
        /// </summary>
        private static HttpClientCredentialType GetClientCredentialType()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(Settings.WindowsAuthServiceClientCredType))
                {
                    HttpClientCredentialType val;
                    // Parsing ignores case, so a setting of "ntlm" yields Ntlm; an unparsable
                    // value is logged and the account check decides instead.
                    if (Enum.TryParse(Settings.WindowsAuthServiceClientCredType, true, out val))
                    {
                        s_logger.InfoFormat("Using client credential type value {0} specified in the proxy settings",
                            val);
                        return val;
                    }
                    s_logger.WarnFormat(
                        "Found client credential type in settings, but could not parse the string {0} to a valid client credential type. Expected are Windows or NTLM",
                        Settings.WindowsAuthServiceClientCredType);
                }

                var sid = GetProcessOwnerSid();
                // For example, a service running as LocalSystem gets Windows, while one running
                // under an ordinary user account gets Ntlm.
                if (sid.IsWellKnown(WellKnownSidType.NetworkServiceSid) || sid.IsWellKnown(WellKnownSidType.LocalSystemSid))
                {
                    s_logger.Info(
                        "Process is started by network service or local system account. Using Windows as client credential type");
                    return HttpClientCredentialType.Windows;
                }
                s_logger.Info(
                    "Process is not started by network service or local system account. Using Ntlm as client credential type");
                return HttpClientCredentialType.Ntlm;
            }
            catch (Exception ex)
            {
                s_logger.Warn(
                    "Encountered unhandled exception when getting client credential type. Using Windows as client credential type",
                    ex);
                return HttpClientCredentialType.Windows;
            }
        }
    }
}
