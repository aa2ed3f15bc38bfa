using System;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Cloud.Core.Interfaces;
using System.Net;
using System.DirectoryServices;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class Registration
    {
        private static readonly ILog s_logger = LogManager.GetLogger("Registration");

        /// <summary>
        /// Authenticate the customer, the result can be used for register.
        /// </summary>
        /// <param name="url">The base url in format of 'https://uiweb_ip_address:port'</param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns>Returns authentication result. Throws an error if communication failure.</returns>
        public static AuthenticationResultv3 Authenticate(string url, string username, string password)
        {
            AuthenticationResultv3 authResult = null;
            WcfClient.HttpRpc<IProxyRegistration>(url, channel => authResult = channel.Authenticate(username, password));
            return authResult;
        }

        /// <summary>
        /// Register the proxy (consumes authentication result), generating client certificate and certificate key, and associating it with the customer safe url.
        /// </summary>
        /// <param name="url">The base url in format of 'https://uiweb_ip_address:port'</param>
        /// <param name="registrationRequest">The registration information</param>
        /// <returns>Registration result code</returns>
        public static RegistrationResultv3.ResultCode RegisterProxy(string url, RegistrationRequestv3 registrationRequest)
        {
            if(registrationRequest.EndpointUuid == Guid.Empty)
            {
                // A stored ProxyGuid is reused so re-registration keeps the same endpoint
                // identity. A new GUID is made only when none is stored. RegisterProxyCommon later
                // overwrites Settings.ProxyGuid with the one the server returns.
                registrationRequest.EndpointUuid = Settings.ProxyGuid == Guid.Empty ? Guid.NewGuid() : Settings.ProxyGuid;
            }

            // GetCurrentForest runs outside the try, so any exception it throws reaches the
            // caller.
            Forest forest = ADHelper.GetCurrentForest();

            // The catch covers reading forest.Name, including a null forest. After a failure the
            // forest is cleared so the ForestUuid lookup below is skipped. When ForestName is
            // already set, forest.Name is never read.
            try
            {
                // ForestName can stay as null (on ADNET or GOV)
                registrationRequest.ForestName = registrationRequest.ForestName ?? forest.Name;
            }
            catch
            {
                s_logger.ErrorFormat("Could not get AD Forest.  Check user + password, whether user in the \"Domain Admins\" group, ability to reach {0}, server time sync.", url);
                forest = null;
            }

            // ForestUuid is filled only when the caller left it null and the forest was read.
            if(registrationRequest.ForestUuid == null && forest != null)
            {
                registrationRequest.ForestUuid = ADHelper.GetDomainNativeGuid(forest.RootDomain.Name);
            }

            registrationRequest.MachineName = registrationRequest.MachineName ?? Dns.GetHostName();
            // MachineSid is always overwritten, unlike MachineName, which keeps a caller-supplied
            // value.
            registrationRequest.MachineSid = Account.GetComputerSid();
            if (registrationRequest.DefaultAdmin == null)
            {
                SearchResult currentUser = ADHelper.FindUserObject($"{Environment.UserDomainName}\\{Environment.UserName}");
                if (currentUser != null)
                {
                    registrationRequest.DefaultAdmin = ADHelper.SerializeDirectoryEntry(currentUser);
                }
            }

            return RegisterProxyInternal(url, registrationRequest.CustomerUsername, channel =>
            {
                // All three calls run on one channel. The certificates are fetched even when
                // Register fails, and are then discarded.
                var result = channel.Register(registrationRequest);
                var serverCert = channel.GetServerCert();
                var trustedCert = channel.GetTrustedRootCert();
                return new Tuple<RegistrationResultv3, string, string>(result, serverCert, trustedCert);
            });
        }

        /// <summary>
        /// Register the proxy (consumes authentication result), generating client certificate and certificate key, and associating it with the customer safe url.
        /// </summary>
        /// <param name="url">The base url in format of 'https://uiweb_ip_address:port'</param>
        /// <param name="registrationRequest">The registration information. Version information will be populated automatically based on executing assembly.</param>
        /// <returns>Registration result code</returns>
        public static RegistrationResultv4.ResultCode RegisterProxy(string url, RegistrationRequestv4 registrationRequest)
        {
            if (registrationRequest.EndpointUuid == Guid.Empty)
            {
                registrationRequest.EndpointUuid = Settings.ProxyGuid == Guid.Empty ? Guid.NewGuid() : Settings.ProxyGuid;
            }
            registrationRequest.MachineName = registrationRequest.MachineName ?? Dns.GetHostName();
            registrationRequest.MachineSid = Account.GetComputerSid();
            // Version is always taken from the executing assembly; a caller-supplied value is
            // overwritten.
            registrationRequest.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            return RegisterProxyInternal(url, channel =>
            {
                var result = channel.RegisterV2(registrationRequest);
                var serverCert = channel.GetServerCert();
                var trustedCert = channel.GetTrustedRootCert();
                return new Tuple<RegistrationResultv4, string, string>(result, serverCert, trustedCert);
            });
        }

        private static RegistrationResultv3.ResultCode RegisterProxyInternal(string url, string customerUserName, Func<IProxyRegistration, Tuple<RegistrationResultv3, string, string>> registrar)
        {
            RegistrationResultv3 regResult = null;
            string serverCertString = null;
            string trustedCertString = null;
            WcfClient.HttpRpc<IProxyRegistration>(url, channel =>
            {
                var result = registrar.Invoke(channel);
                regResult = result.Item1;
                serverCertString = result.Item2;
                trustedCertString = result.Item3;
            });

            // With no result, nothing is written to certificate stores or settings.
            if (regResult == null)
            {
                return RegistrationResultv3.ResultCode.UnknownError;
            }

            // Any non-success code returns before certificate stores or settings are touched.
            if (regResult.Code != RegistrationResultv3.ResultCode.Success)
            {
                return regResult.Code;
            }

            // Convert.FromBase64String throws on a null or malformed string, which reaches the
            // caller.
            X509Certificate2 serverCertificate = new X509Certificate2(Convert.FromBase64String(serverCertString));
            X509Certificate2 trustedCertificate = new X509Certificate2(Convert.FromBase64String(trustedCertString));
            var clientCertificate = regResult.ProxyCertificate;

            // The v3 flow takes the customer name from the request, while the v4 flow takes it
            // from the server result.
            RegisterProxyCommon(customerUserName, regResult.TenantId, url, regResult.PodFqdn, regResult.ProxyGuid, regResult.Alias, serverCertificate, trustedCertificate, clientCertificate);
            return regResult.Code;
        }

        /// <summary>
        /// Used internally to serialize registration flow
        /// </summary>
        /// <param name="url">Connector's pod url</param>
        /// <param name="registrar">Used to consume ProxyRegistration endpoint</param>
        /// <returns>Registration result code</returns>
        private static RegistrationResultv4.ResultCode RegisterProxyInternal(string url, Func<IProxyRegistration, Tuple<RegistrationResultv4, string, string>> registrar)
        {
            RegistrationResultv4 regResult = null;
            string serverCertString = null;
            string trustedCertString = null;
            WcfClient.HttpRpc<IProxyRegistration>(url, channel =>
            {
                var result = registrar.Invoke(channel);
                regResult = result.Item1;
                serverCertString = result.Item2;
                trustedCertString = result.Item3;
            });

            if (regResult == null)
            {
                return RegistrationResultv4.ResultCode.UnknownError;
            }

            if (regResult.Code != RegistrationResultv4.ResultCode.Success)
            {
                return regResult.Code;
            }

            X509Certificate2 serverCertificate = new X509Certificate2(Convert.FromBase64String(serverCertString));
            X509Certificate2 trustedCertificate = new X509Certificate2(Convert.FromBase64String(trustedCertString));
            var clientCertificate = regResult.ProxyCertificate;

            RegisterProxyCommon(regResult.CustomerUserName, regResult.TenantId, url, regResult.PodFqdn, regResult.ProxyGuid, regResult.Alias, serverCertificate, trustedCertificate, clientCertificate);
            return regResult.Code;
        }

        /// <summary>
        /// This method will add the needed certs to appropriate cert stores, and update settings.
        /// </summary>
        /// <param name="CustomerUserName">The username of the customer</param>
        /// <param name="TenantId"></param>
        /// <param name="url">Connector's pod url</param>
        /// <param name="PodFqdn">Connector's assigned pod address</param>
        /// <param name="ProxyGuid"></param>
        /// <param name="Alias">Alias</param>
        /// <param name="serverCertificate">The server certificate</param>
        /// <param name="trustedCertificate">The trusted root certificate</param>
        /// <param name="clientCertificate">The client certificate</param>
        private static void RegisterProxyCommon(string CustomerUserName, string TenantId, string url, string PodFqdn, string ProxyGuid, string Alias, X509Certificate2 serverCertificate, X509Certificate2 trustedCertificate, X509Certificate2 clientCertificate)
        {
            // client certificate goes into the Personal store
            X509Store clientcertstore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // Copies with the same thumbprint are removed first, so the stored entry is the one
            // from this registration.
            clientcertstore.Open(OpenFlags.ReadWrite);
            var foundClientCerts = clientcertstore.Certificates.Find(X509FindType.FindByThumbprint, clientCertificate.Thumbprint, false);
            clientcertstore.RemoveRange(foundClientCerts);
            clientcertstore.Add(clientCertificate);
            clientcertstore.Close();

            // The client certificate is also put in the LocalMachine Personal store, because
            // GetClientCertificate reads only from there.
            X509Store localmachineclientcertstore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            localmachineclientcertstore.Open(OpenFlags.ReadWrite);
            foundClientCerts = localmachineclientcertstore.Certificates.Find(X509FindType.FindByThumbprint, clientCertificate.Thumbprint, false);
            localmachineclientcertstore.RemoveRange(foundClientCerts);
            localmachineclientcertstore.Add(clientCertificate);
            localmachineclientcertstore.Close();

            // root cert goes into the LM, Root store
            X509Store clientroottore = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            clientroottore.Open(OpenFlags.ReadWrite);
            clientroottore.Add(trustedCertificate);
            clientroottore.Close();

            // Update settings
            var clientCertThumbprint = clientCertificate.Thumbprint;
            var serverCertThumbprint = serverCertificate.Thumbprint;
            var rootCertThumbprint = trustedCertificate.Thumbprint;
            var registeredPodUriBuilder = new UriBuilder(url) { Host = PodFqdn };
            s_logger.DebugFormat("Registered to pod {0}", registeredPodUriBuilder);

            Settings.ClientCertThumbprint = clientCertThumbprint;
            Settings.ServerCertThumbprint = serverCertThumbprint;
            Settings.RootCertThumbprint = rootCertThumbprint;
            Settings.ProxyId = TenantId;
            // new Guid throws on a malformed string. The thumbprints above are already saved at
            // that point, but the settings below are not.
            Settings.ProxyGuid = new Guid(ProxyGuid);
            // A null or whitespace alias is stored as empty; otherwise it is stored lower-cased.
            Settings.InitialTenantAlias = string.IsNullOrWhiteSpace(Alias) ? string.Empty : Alias.ToLower();
            // The transport_rpc.svc path becomes secure_rpc.svc. ExecuteCloudRpc later strips this
            // last segment and appends its own.
            Settings.CoreUrl = registeredPodUriBuilder.ToString().Replace("transport_rpc.svc", "secure_rpc.svc");
            Settings.CloudLoc = CloudLocation.Location;
        }
    }
}
