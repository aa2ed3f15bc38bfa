/*
 * Runs remote calls against the core service, authenticated by a client certificate found in the
 * LocalMachine Personal store by the thumbprint in Settings, and uses those calls to ask whether
 * this proxy holds a feature's master role. The certificate is loaded on the first ExecuteCloudRpc
 * call and kept in a static field until ClearClientCert resets it, so a changed thumbprint takes
 * effect only after clearing. The endpoint is Settings.CoreUrl with its last path segment replaced
 * by a REST or a WCF endpoint, chosen by Settings.UseRestRPC.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using Zalmevik.Cloud.Core.Interfaces;

using log4net;
using Zalmevik.Dravonex.Rpc;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Wrapper around core service calls
    /// </summary>
    public static class ServiceCallHelper
    {
        public const string PROXY_FEATURE_ADWATCHER = "adwatcher";
        public const string PROXY_FEATURE_MOBILE_GPUPDATE = "mobile.gpupdate";
        public const string PROXY_FEATURE_MOBILE_STATESYNC = "mobile.stateSync";

        /// <summary>
        /// Shared by every call; null means the next ExecuteCloudRpc loads it from the store.
        /// </summary>
        static private X509Certificate2 s_clientCertificate;

        public static bool IsMaster(string feature)
        {
            ILog logger = LogManager.GetLogger("ServiceCallHelper.IsMaster");
            try
            {
                string currentMaster = null;
                // currentMaster is set only inside the lambda, so it stays null if the call
                // returns nothing.
                ExecuteCloudRpc<ICoreService>(channel => currentMaster = channel.GetMaster(Settings.ProxyId, feature));

                // The comparison is exact and case-sensitive against Guid.ToString(), which gives
                // the lowercase hyphenated form; a null or empty reply means not master.
                return !string.IsNullOrEmpty(currentMaster) && currentMaster == Settings.ProxyGuid.ToString();
            }
            catch (Exception e)
            {
                // Any failure, including a missing client certificate, is logged and reported as
                // not master.
                logger.WarnFormat("Unable to connect to perform rpc: {0}", e);
            }
            return false;
        }

        public static ConnectorNotificationCheckMasterResult CheckConnectorNotificationMaster()
        {
            ILog logger = LogManager.GetLogger("ServiceCallHelper.CheckConnectorNotificationMaster");
            ConnectorNotificationCheckMasterResult checkMasterResult = null;
            try

            {
                ExecuteCloudRpc<ICoreService>(channel => checkMasterResult = channel.ConnectorNotificationCheckMaster(new ConnectorNotificationCheckMasterParam()
                {
                    Feature = PROXY_FEATURE_ADWATCHER,
                    ProxyGuid = Settings.ProxyGuid.ToString(),
                }));
            }
            catch (Exception ex)
            {
                // On failure checkMasterResult stays null, so callers must handle a null result.
                logger.WarnFormat("Exception caught when calling ConnectorNotificationCheckMaster: {0}", ex);
            }
            return checkMasterResult;
        }

        /// <summary>
        /// Get the ClientCertificate
        /// </summary>
        /// <returns></returns>
        public static X509Certificate2 GetClientCertificate()
        {
            X509Certificate2 clientCertificate = null;

            // Registration adds the client certificate to both the CurrentUser and LocalMachine
            // Personal stores; only the LocalMachine copy is read here.
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);

            try
            {
                //Attempt to locate client certificate
                store.Open(OpenFlags.ReadWrite);
                var thumbprint = Settings.ClientCertThumbprint;
                // validOnly is false, so expired or untrusted certificates still match; when
                // several match, the first one is used.
                var results = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                if (results.Count == 0)
                {
                    throw new CertNotFoundException("Unable to locate client certificate with thumbprint: " + thumbprint);
                }

                clientCertificate = results[0];
            }
            finally
            {
                // Runs even when CertNotFoundException is thrown, which then reaches the caller.
                store.Close();
            }

            return clientCertificate;
        }

        /// <summary>
        /// Execute request to core service
        /// !! Do not pass client lambda method calls that require arguments    !!
        /// !! Instead pre-calculate and pass the results to the function first !!
        /// </summary>
        /// <typeparam name="InterfaceType"></typeparam>
        /// <param name="action"></param>
        public static void ExecuteCloudRpc<InterfaceType>(Action<InterfaceType> action) where InterfaceType : class
        {
            if (s_clientCertificate == null)
            {
                s_clientCertificate = GetClientCertificate();
            }
            String coreEndpoint = Settings.CoreUrl;
            bool bUseRestRPC = Settings.UseRestRPC;

            coreEndpoint = coreEndpoint.Substring(0, coreEndpoint.LastIndexOf("/"));
            if (bUseRestRPC)
            {
                coreEndpoint = string.Format("{0}/{1}", coreEndpoint, "rpcrest/executejsonmethod");
                RestClientEndpoint.ExecuteRestRpc<InterfaceType>(
                    coreEndpoint,
                    s_clientCertificate,
                    action);
            }
            else
            {
                coreEndpoint = string.Format("{0}/{1}", coreEndpoint, "secure_rpc.svc");
                WcfClient.MutualHttpsRpc<InterfaceType>(
                    coreEndpoint,
                    s_clientCertificate,
                    action);
            }
        }

        /// <summary>
        /// Clear out cached client cert
        /// </summary>
        public static void ClearClientCert()
        {
            // The next ExecuteCloudRpc looks up the certificate again using the current
            // Settings.ClientCertThumbprint.
            s_clientCertificate = null;
        }

        /// <summary>
        /// Exception to be thrown when the cert is not found
        /// </summary>
        public class CertNotFoundException : Exception
        {
            /// <summary>
            /// Cert Exception ctor
            /// </summary>
            /// <param name="message"></param>
            public CertNotFoundException(string message) : base(message)
            {
            }
        }
    }
}
