/*
 * Receives integrated Windows authentication settings from the cloud and applies them to a local
 * listener on this machine. Both configuration entry points lead into ConfigConnectorHelper. It
 * rewrites the stored core URL, records the origin policy and the pod and tenant domains in static
 * properties, and asks the cloud for fresh settings when no host name is given. The last applied
 * settings are cached in a static field under a lock, so the listener is restarted only when the
 * settings change. A restart installs the PKCS#12 certificate chain into the machine stores, binds
 * the host certificate to the HTTPS port and opens the firewall for both ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Data;
using DataEntity = Zalmevik.Dravonex.Data.DataEntity;

namespace Zalmevik.Cloud.Core.ADProxy
{
    public sealed class WindowsAuthController : CloudOnlyRpcController, IIwaProxy, IConnectorConfigurator
    {
        /// <summary>
        /// Last settings that were applied, shared by all instances and only touched under s_lock.
        /// A null value makes the next configuration count as changed, so it is applied in full.
        /// </summary>
        private static DataEntity s_settings = null;
        private static readonly object s_lock = new object();

        /// <summary>
        /// Holds everything after the first dot of PodFqdn. For example, "pod7.example.com" gives
        /// "example.com". A value with no dot, or a null value, sets it to null.
        /// </summary>
        public static string PodDomain { get; set;}

        public static string TenantUrlDomain { get; set;}

        public static bool AllowAllOrigins { get; set; }

        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("OnPremiseRestController");

        /// <summary>
        /// Compares with the cached settings and stores the new ones in the same locked step, so
        /// two concurrent calls cannot both see a change for the same settings. A true result means
        /// the caller now owns applying them.
        /// </summary>
        private static bool AnythingToDo(DataEntity settings)
        {
            lock (s_lock)
            {
                if (!new DataEntityEquater().Equals(settings, s_settings))
                {
                    s_settings = settings;
                    return true;
                }
                return false;
            }
        }

        public void HeresYourSettings(Dictionary<string, string> settings)
        {
            s_logger.WarnFormat("HeresYourSettings is deprecated. Don't call it again.");

            // Values are boxed to object because DataEntity is built from an object dictionary;
            // the result then takes the same path as ConfigConnector.
            var dict = settings.ToDictionary(x => x.Key, x => (object)x.Value);
            var configData = new DataEntity(dict);
            ConfigConnectorHelper(configData);
        }

        /// <summary>
        /// IConnectorConfigurator implementation
        /// </summary>
        public string GetConnectorConfiguratorTypeName()
        {
            return "IwaSettings";
        }

        /// <summary>
        /// IConnectorConfigurator implementation
        /// </summary>
        public void ConfigConnector(DataEntity configData)
        {
            ConfigConnectorHelper(configData);
        }

        private void ConfigConnectorHelper(DataEntity configData)
        {
            // Set just before the listener is stopped and cleared once it is running again. The
            // catch block reads it to decide whether the cached settings must be dropped.
            var listenerStopped = false;
            try
            {
                s_logger.DebugFormat("Settings received from cloud");
                // Runs before any other check, so the core URL can change even if later steps
                // throw or the listener stays untouched.
                UpdateCoreUrl(configData);

                // Allow all origins
                if (configData.Has("AllowAllOrigins"))
                {
                    var allowAllOriginsStr = configData.Get("AllowAllOrigins");
                    // Only a case-insensitive "true" enables it; any other value, including null,
                    // disables it. If the key is absent, the previous value stays.
                    AllowAllOrigins = allowAllOriginsStr != null && allowAllOriginsStr.EqualsIgnoreCase("true");
                }

                if (configData.Has("PodFqdn"))
                {
                    var hostname = configData.Get("PodFqdn")?.Split(new [] { '.' }, 2);
                    if (hostname != null && hostname.Length > 1)
                    {
                        PodDomain = hostname[1];
                    }
                    else
                    {
                        PodDomain = null;
                    }
                }

                if (configData.Has("TenantSystemCname"))
                {
                    // Same split as PodFqdn: "tenant.example.com" gives TenantUrlDomain
                    // "example.com".
                    var hostname = configData.Get("TenantSystemCname")?.Split(new [] { '.' }, 2);
                    if (hostname != null && hostname.Length > 1)
                    {
                        TenantUrlDomain = hostname[1];
                    }
                    else
                    {
                        TenantUrlDomain = null;
                    }
                }
                if (!configData.Has("Hostname") || string.IsNullOrWhiteSpace(configData.Get("Hostname")))
                {
                    // It could be that the admin just started using this connector, which means we need to let the check the
                    // settings and tell cloud that we support IWA. This will cause cloud to send us down the info we need.
                    ServiceCallHelper.ExecuteCloudRpc<ICoreService>(service =>
                    {
                        s_logger.DebugFormat("Informing cloud that we support IWA");
                        var result = service.IndicateIwaCompatibility();
                        // The cloud's reply replaces configData completely, so every read below
                        // uses the reply rather than the settings that came in.
                        configData = new DataEntity(result.ToDictionary(x => x.Key, x => (object)x.Value));
                    });
                }

                // A missing or non-numeric Port throws here, before anything is stopped. The catch
                // logs it and leaves the cache alone. HttpPort defaults to 80.
                var port = int.Parse(configData.Get("Port"));
                var httpPort = int.Parse(configData.Has("HttpPort") ? configData.Get("HttpPort") : "80");

                if (AnythingToDo(configData))
                {
                    s_logger.DebugFormat("Settings have changed from previous, stopping current listener (if any)");
                    listenerStopped = true;
                    // Runs even when the new settings turn IWA off, which is how a disable stops a
                    // running listener.
                    WindowsAuthServiceHost.Stop();

                    bool isIwaEnabled;
                    //  Not the right mode, or it is but it isn't enabled or we don't have a valid port
                    if (!configData.Has("Enabled") ||
                            string.IsNullOrWhiteSpace(configData.Get("Enabled")) ||
                            !bool.TryParse(configData.Get("Enabled"), out isIwaEnabled) ||
                            isIwaEnabled == false)
                    {
                        s_logger.DebugFormat("Settings indicate IWA is disabled, finished.");
                        // The new settings are already cached, so sending the same disabled
                        // settings again is reported as nothing to do. This return also skips the
                        // firewall step below.
                        return; // Nothing more to do, we were just stopping when we started
                    }

                    var certCert = InstallCertChainAndGetHostCert(configData.Get("Certificate"));

                    s_logger.DebugFormat("Starting listener for {0} on port {1} with certificate {2} issued by {3}, and standard http on port {4}",
                        configData.Get("Hostname"), port, certCert.Thumbprint, certCert.Issuer, httpPort);
                    try
                    {
                        // Binds the host certificate hash to the HTTPS port on all addresses. A
                        // failure is only logged as a warning, and the listener still starts.
                        HttpSslCertHelper.AddSslCertToEndpoint(new IPEndPoint(IPAddress.Any, port), certCert.GetCertHash());
                    }
                    catch (Exception e)
                    {
                        s_logger.WarnFormat("Error while configuring https certificate: {0}", e);
                    }

                    WindowsAuthServiceHost.Start(port, httpPort, "");
                    listenerStopped = false;
                    s_logger.DebugFormat("Finished");
                }
                else
                {
                    s_logger.DebugFormat("Nothing to do");
                }

                // After successfully updating the HttpListener, add the proper exceptions (WCF service)
                s_logger.DebugFormat("Adding exceptions to System process to allow HTTP and HTTPS traffic. HTTP port is {0} and HTTPS port is {1}", httpPort, port);
                // Runs on every call that gets this far, including the unchanged-settings path, so
                // both ports stay whitelisted.
                FirewallHelper.WhitelistHttp("Allow Zalmevik On-Premise AD Proxy to be receive HTTP traffic from domain machines to enable SSO", new [] {httpPort, port});
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("Unknown error while trying to configure IWA listener: {0}", e);
                if (listenerStopped)
                {
                    lock (s_lock)
                    {
                        // Clearing the cache after a failed restart makes the next identical
                        // settings count as changed, so they are applied again instead of leaving
                        // the listener stopped.
                        s_settings = null;
                    }
                }
            }
        }

        private void UpdateCoreUrl(DataEntity configData)
        {
            // Null or empty settings leave the core URL unchanged.
            if (configData == null || configData.Properties.Count <= 0)
            {
                return;
            }

            // Update the teanant url
            if (configData.Has("TenantSystemCname"))
            {
                var hostFqdn = configData.Get("TenantSystemCname");
                if (!Settings.UpdateCoreUrl)
                {
                    s_logger.WarnFormat("Skipping setting core because UpdateCoreUrl is set to false. Value from cloud: {0}", hostFqdn);
                    return;
                }

                var currentUri = new Uri(Settings.CoreUrl);
                // The URL is rewritten only when the host differs or the scheme is not https. The
                // path is kept, and so is the port unless it is the old scheme's default.
                if (currentUri.Host.EqualsIgnoreCase(hostFqdn) && currentUri.Scheme.EqualsIgnoreCase("https"))
                {
                    s_logger.DebugFormat("Skipping setting core Url as host name returned from cloud is same as the connector's cloud host. Host: {0}", currentUri.Host);
                    return;
                }

                var builder = new UriBuilder(currentUri) { Host = hostFqdn, Scheme = "https", Port = currentUri.IsDefaultPort ? -1 : currentUri.Port };
                var newUrl = builder.ToString();
                s_logger.InfoFormat("Setting core Url to {0}. Current: {1}", newUrl, currentUri);
                Settings.CoreUrl = builder.ToString();

                // With Active Directory integration, the machine's service connection point is
                // refreshed so it carries the new URL. Failing to commit it is only logged.
                if (ADHelper.IsADIntegrated)
                {
                    using (var scp = ServiceConnectionPoint.GetForCurrentMachine())
                    {
                        if (scp != null)
                        {
                            try
                            {
                                scp.UpdateCompulsoryValues();
                                scp.Commit();
                            }
                            catch (Exception e)
                            {
                                s_logger.WarnFormat("Failed to update SCP object {0}: {1}", scp.Name, e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes base64 PKCS#12 data with an empty password and imports every certificate with a
        /// persisted, exportable machine key. It installs the chain and returns the host
        /// certificate, whose thumbprint is also saved in Settings.
        /// </summary>
        private X509Certificate2 InstallCertChainAndGetHostCert(string pkcs12CertChain)
        {
            var pkcs12CertChainBin = Convert.FromBase64String(pkcs12CertChain);

            var x509Collection = new X509Certificate2Collection();
            x509Collection.Import(pkcs12CertChainBin, string.Empty,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            s_logger.DebugFormat("Number of certificates received {0}", x509Collection.Count);

            if (x509Collection.Count == 1)
            {
                // A single certificate is loaded again straight from the same bytes and treated as
                // the host certificate, with no chain to install.
                var cert = new X509Certificate2(pkcs12CertChainBin, string.Empty,
                    X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                InstallCert(cert, StoreName.My, StoreLocation.LocalMachine);
                Zalmevik.Cloud.Core.ProxyLib.Settings.HostCertThumbprint = cert.Thumbprint;
                return cert;
            }
            else
            {
                // Basically this algorithm is about looking for the issuer of the issuer to build the chain of trust correctly (say A issued by B issued by C issued by A)
                s_logger.Debug("Building certificate chain..");

                var certCollection = x509Collection.Cast<X509Certificate2>().ToList();

                // The root is preferably a self-issued certificate, where the issuer matches the
                // subject ignoring case.
                var rootCert = certCollection.FirstOrDefault(ce => string.Equals(ce.Issuer, ce.SubjectName.Name, StringComparison.OrdinalIgnoreCase));

                var certChain = new List<X509Certificate2>();

                if (rootCert != null)
                {
                    certChain.Add(rootCert);
                }
                else
                {
                    // Establish the root certificate for which we will build the chain
                    foreach (var cert in certCollection)
                    {
                        // Without a self-issued certificate, the first one whose issuer is not the
                        // subject of any certificate in the set becomes the root. This comparison
                        // is case-sensitive.
                        if (certCollection.FirstOrDefault(ce => cert.Issuer.Equals(ce.SubjectName.Name)) == null)
                        {
                            rootCert = cert;
                            certChain.Add(cert);
                            break;
                        }
                    }
                }

                while (certChain.Count < x509Collection.Count)
                {
                    // Each step appends the certificate issued by the last one in the chain,
                    // skipping self-issued ones. For example, {Host by Inter, Inter by Root, Root
                    // by Root} gives [Root, Inter, Host]. If no match exists, First throws and the
                    // caller's catch logs the error.
                    var cert = certCollection.First(ce => string.Equals(ce.Issuer, certChain.Last().SubjectName.Name, StringComparison.OrdinalIgnoreCase) && !string.Equals(ce.Issuer, ce.SubjectName.Name, StringComparison.OrdinalIgnoreCase));
                    certChain.Add(cert);
                }

                if (x509Collection.Count != certChain.Count)
                {
                    throw new InvalidOperationException("Building chain trust failed.");
                }

                foreach (var cert in certChain)
                {
                    s_logger.DebugFormat("Cert {0} is issued by {1}. Has private key: {2}", cert.SubjectName.Name, cert.Issuer, cert.HasPrivateKey);
                }

                // Host cert will be the last one
                var hostCert = certChain.Last();

                // Install the root store first i.e. first one
                InstallCert(rootCert, StoreName.Root, StoreLocation.LocalMachine);

                // Install (skip first and last) certs in the middle
                for (var i = 1; i < certChain.Count - 1; i++)
                {
                    // Only certificates between the root and the host go to the intermediate
                    // store. A two-certificate chain installs none here.
                    InstallCert(certChain[i], StoreName.CertificateAuthority, StoreLocation.LocalMachine);
                }

                InstallCert(hostCert, StoreName.My, StoreLocation.LocalMachine);
                Zalmevik.Cloud.Core.ProxyLib.Settings.HostCertThumbprint = hostCert.Thumbprint;

                return hostCert;
            }
        }

        /// <summary>
        /// Adds the certificate to the given machine store. The store is closed in finally even if
        /// Add throws, and the exception still reaches the caller.
        /// </summary>
        private static void InstallCert(X509Certificate2 cert, StoreName storeName, StoreLocation storeLocation)
        {
            var store = new X509Store(storeName, storeLocation);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
            }
            finally
            {
                store.Close();
            }
        }
    }
}
