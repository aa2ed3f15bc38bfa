/*
 * Decides whether this machine is ready to audit, and fetches DirectAudit configuration, machine
 * certificates and cloud user UPNs by sending numbered commands with argument arrays to a local
 * LRPC2 endpoint. Readiness means three things: an enrollment id is present in the registry, a
 * certificate is stored in the collector or agent settings, and the same certificate, with its
 * private key, is in the LocalMachine personal store. InstallMachineCert requests a PKCS#12
 * package protected by a one-time random password and installs the chain across the Root, CA and
 * personal stores. It then writes the leaf's public certificate back to the settings, which is
 * where later readiness checks look for it. The configuration is cached for a few minutes under a
 * lock, and the AD site is cached after its first lookup.
 */
using Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace Zalmevik.DirectAudit.Common.Logic
{
    public class ZalmevikClientHelper
    {
        /// <summary>
        /// Command codes sent through SendCommandAndGetReply. Each one selects the reply type
        /// parsed here: MachineCertificate, DirectAuditConfiguration or UserUPN.
        /// </summary>
        private const UInt16 LRPC2_CMD_GETMACHINECERT = 1103;
        private const UInt16 LRPC2_CMD_GETDIRECTAUDITCONFIGURATION = 1104;
        private const UInt16 LRPC2_CMD_GETUSERUPN = 1105;
        private const string LRPC2_ENDPOINT = "cagent_directaudit";
        /// <summary>
        /// Cache lifetime in minutes, applied with AddMinutes in DAConfiguration.
        /// </summary>
        private const int DACONFIG_CACHE_TTL = 5;

        /// <summary>
        /// Holds the last non-null configuration and the local time it was fetched. It is read and
        /// replaced only inside the lock on m_mutex.
        /// </summary>
        private static Tuple<DirectAuditConfiguration, DateTime> m_currentDAConfiguration;

        /// <summary>
        /// Shared generator used only by GetRandomString to build the PKCS#12 password.
        /// </summary>
        static private RandomNumberGenerator m_random = RandomNumberGenerator.Create();
        static readonly private object m_mutex = new object();
        /// <summary>
        /// Null means the site has not been looked up yet. An empty string means there is no site
        /// or the lookup failed.
        /// </summary>
        private static string m_adSite = null;

        /// <summary>
        /// The &amp;&amp; chain matters for correctness, not just speed. The store check throws
        /// ArgumentNullException on a null certificate, so it must run only after the registry
        /// check has returned true with non-null bytes.
        /// </summary>
        public static bool IsReadyForAudit(bool isServer)
        {
            byte[] certFromRegistry;
            X509Certificate2 certInStore;

            return IsCJoined && IsMachineCertAvailableInRegistry(isServer, out certFromRegistry) && IsMachineCertAvailableInStore(certFromRegistry, out certInStore);
        }

        /// <summary>
        /// Any exception while reading the registry is logged and reported as not joined, never
        /// rethrown.
        /// </summary>
        public static bool IsCJoined
        {
            get
            {

                try
                { 
                    var enrollmentId = RegistryReader.GetMachineString(RegistrySchema.ZalmevikClient.AGENT_KEY, RegistrySchema.ZalmevikClient.OauthClientID, false, null);
                    Log.Verbose("OauthClientID (Registry value): {0}", enrollmentId != null ? enrollmentId : "<null>");
                    // Surrounding double quotes are stripped. The check below rejects a
                    // value that is empty after stripping or remains a literal pair of quotes.
                    enrollmentId =  enrollmentId != null ? enrollmentId.Trim(new[] { '\"' }) : null;
                    // For example, a raw value of "abc" with its quotes becomes abc and passes,
                    // while a raw value made only of quotes trims to empty and fails.
                    return !string.IsNullOrEmpty(enrollmentId) && !(enrollmentId).Equals(@"""""");
               }
                catch (Exception e)
                {
                    Log.Error("Failed to determine if the system is c-joined. {0}", e);
                    return false;
                }
            }
        }

        /// <summary>
        /// The field is set to empty before the lookup, so a machine that isn't joined, or a failed
        /// lookup, is cached as empty and never retried. The field has no lock, so two first
        /// callers may each do the lookup.
        /// </summary>
        public static string ADSite
        {
            get
            {
                if(m_adSite == null)
                {
                    m_adSite = string.Empty;
                    if (Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest.IsJoined())
                    {
                        try
                        {
                            m_adSite = Zalmevik.Garratia.DirectoryServices.AdSite.GetCurrent().ToString();
                        }
                        catch (Exception e)
                        {
                            Log.Warning("Failed to retrieve AD site of the system. {0}", e);
                        }
                    }
                }
                return m_adSite;
            }
        }

        /// <summary>
        /// isServer chooses between collector settings and agent settings. On an exception the out
        /// value is still assigned (null) and the result is false.
        /// </summary>
        public static bool IsMachineCertAvailableInRegistry(bool isServer, out byte[] certificate)
        {
            try
            {
                certificate = isServer ? CollectorSettings.Certificate : AgentSettings.Certificate;
                Log.Verbose("IsMachineCertAvailableInRegistry: {0}", certificate != null);
                return certificate != null;
            }
            catch (Exception e)
            {
                Log.Error("Failed to determine if machine certificate is available in the registry. {0}", e);
                certificate = null;
                return false;
            }
        }

        public static bool IsMachineCertAvailableInStore(byte[] certificate, out X509Certificate2 certInStore)
        {
            return IsMachineCertAvailableInStore(certificate, out certInStore, true);
        }

        /// <summary>
        /// A null argument throws outside the try, so it reaches the caller. Bad certificate bytes
        /// or store errors are caught and give false. validOnly is passed to Find, and the
        /// two-argument overload passes true, so by default only certificates that pass validation
        /// match. Only the first match is checked, and it counts only if it has a private key. The
        /// certificate returned is the store's instance, not the one parsed from the bytes, which
        /// is disposed here.
        /// </summary>
        public static bool IsMachineCertAvailableInStore(byte[] certificate, out X509Certificate2 certInStore, bool validOnly)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(@"IsMachineCertAvailableInStore.certificate");
            }

            certInStore = null;
            try
            {
                using (var cert = new X509Certificate2(certificate))
                {
                    Log.Verbose("Trying to find certificate (Thumbprint: {0}) in local store", cert.Thumbprint);
                    using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                    {
                        store.Open(OpenFlags.ReadOnly);
                        var certs = store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, validOnly);
                        Log.Verbose("Total number of certificates found: {0}", certs.Count);
                        var found = certs.Count > 0;
                        if (found)
                        {
                            if (!certs[0].HasPrivateKey)
                            {
                                Log.Verbose("Skipping certificate (Subject: {0} Thumbprint: {1}) because it does not have the private key", certs[0].Subject, certs[0].Thumbprint);
                                found = false;
                            }
                            else
                            {
                                certInStore = certs[0];
                            }
                        }
                        return found;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning("Failed to verify if the certificate is installed in the store. CertDump: {0}. {1}", Convert.ToBase64String(certificate), e);
                return false;
            }
        }

        public static DirectAuditConfiguration DAConfiguration
        {
            get
            {
                lock (m_mutex)
                {
                    DirectAuditConfiguration daConfiguration = null;
                    // Example: a configuration fetched at 10:00 is served from the cache through
                    // 10:05:00 inclusive, and the next call after that asks the endpoint again.
                    // The lock is held during that remote call, so other callers wait instead of
                    // fetching in parallel.
                    if (m_currentDAConfiguration != null && m_currentDAConfiguration.Item1 != null && m_currentDAConfiguration.Item2.AddMinutes(DACONFIG_CACHE_TTL) >= DateTime.Now)
                    {
                        Log.Verbose("Reading DA configuration from cache. Cache is valid till {0}", m_currentDAConfiguration.Item2);
                        daConfiguration = m_currentDAConfiguration.Item1;
                    }
                    else
                    {
                        Log.Verbose("Getting DA configuration from cloud");
                        daConfiguration = GetDirectAuditConfiguration();
                        // A failed fetch returns null and is not cached, so every call after a
                        // failure goes back to the endpoint.
                        if (daConfiguration != null)
                        {
                            m_currentDAConfiguration = new Tuple<DirectAuditConfiguration, DateTime>(daConfiguration, DateTime.Now);
                        }
                    }
                    Log.Verbose("DA configuration: {0}", daConfiguration != null ? daConfiguration.ToString() : "<null>");
                    return daConfiguration;
                }
            }
        }

        /// <summary>
        /// Sends the machine's IPv4 addresses and its AD site, which may be empty, as the two
        /// command arguments. Any failure, including DNS or connection errors, is logged and gives
        /// null.
        /// </summary>
        static DirectAuditConfiguration GetDirectAuditConfiguration()
        {
            Log.Verbose("Retrieving DA configuration from cloud");
            try
            {
                Log.Verbose("Retrieving and processing system IP addresses");

                var ipAddresses = new List<string>();
                // An empty host name makes Dns return the addresses of the local machine. IPv6
                // entries are logged but left out.
                var host = Dns.GetHostAddresses(string.Empty);
                foreach (IPAddress ipAddress in host)
                {
                    Log.Verbose("Address: {0} Family: {1}", ipAddress.ToString(), ipAddress.AddressFamily.ToString());
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipAddresses.Add(ipAddress.ToString());
                    }
                }

                Log.Verbose("Retrieving DA configuration for host addresses: {0} host site: {1}", string.Join(",", ipAddresses.ToArray()), ADSite);
                using (var lrpc2Client = new LRPC2Client(LRPC2_ENDPOINT))
                {
                    lrpc2Client.Connect();
                    return new DirectAuditConfiguration(lrpc2Client.SendCommandAndGetReply(LRPC2_CMD_GETDIRECTAUDITCONFIGURATION, new object[] {ipAddresses.ToArray(), ADSite}));
                }
            }
            catch (Exception e)
            {
                Log.Error("Fatal error retrieving DA configuration from cloud. {0}", e);
            }
            return null;
        }

        /// <summary>
        /// An empty password throws before the try block. Errors in the remote call are logged and
        /// turned into null.
        /// </summary>
        static MachineCertificate GetMachineCert(bool forServer, string pkcs12OTP)
        {
            if (string.IsNullOrEmpty(pkcs12OTP))
            {
                throw new ArgumentException(@"GetMachineCert.pkcs12OTP");
            }

            Log.Verbose("Retrieving machine certificate from cloud. ForServer: {0}", forServer);
            try
            {
                using (var lrpc2Client = new LRPC2Client(LRPC2_ENDPOINT))
                {
                    lrpc2Client.Connect();
                    return new MachineCertificate(lrpc2Client.SendCommandAndGetReply(LRPC2_CMD_GETMACHINECERT, new object[] {pkcs12OTP, forServer}));
                }
            }
            catch (Exception e)
            {
                Log.Error("Fatal error retrieving machine certificate from cloud. {0}", e);
            }
            return null;
        }

        /// <summary>
        /// Returns true at once if the registry and store already agree on a usable certificate.
        /// Otherwise it requires an enabled configuration, installs whatever the endpoint returns,
        /// and records the leaf in settings. Every failure after the first log line, including
        /// chain-building errors, is caught and reported as false.
        /// </summary>
        public static bool InstallMachineCert(bool forServer)
        {
            Log.Verbose("Retrieving and installing machine certificate from cloud. ForServer: {0}", forServer);
            try
            {
                byte[] certFromRegistry;
                X509Certificate2 certInStore;
                if (IsMachineCertAvailableInRegistry(forServer, out certFromRegistry) && IsMachineCertAvailableInStore(certFromRegistry, out certInStore) && certInStore != null)
                {
                    Log.Verbose("Machine certificate is already present (Subject: {0} Thumbprint: {1} Issuer: {2}. Aborting operation...", certInStore.Subject, certInStore.Thumbprint, certInStore.Issuer);
                    return true;
                }

                if (DAConfiguration == null || !DAConfiguration.Enabled)
                {
                    Log.Information("DirectAudit has not been enabled for the tenant. Aborting operation...");
                    return false;
                }

                // The same eight-character password is sent with the request and then used to
                // decrypt the returned PKCS#12 data.
                var pw = GetRandomString(8);
                MachineCertificate cert = GetMachineCert(forServer, pw); 
                if (cert == null || string.IsNullOrEmpty(cert.PKCS12))
                {
                    throw new DirectAuditException("Failed to retrieve machine certificate from the cloud");
                }

                Log.Verbose("Loading certificate chain data and importing into local store");
                var certBytes = Convert.FromBase64String(cert.PKCS12);

                var certChainCollection = new X509Certificate2Collection();
                // MachineKeySet and PersistKeySet keep the private key in the machine key store
                // after these objects go away. That is what lets the key remain usable after
                // installation.
                certChainCollection.Import(certBytes, pw, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                Log.Verbose("Number of certificates received {0}", certChainCollection.Count);

                X509Certificate2 certItem =null;
                // With a single certificate there is no chain to build. It is loaded again from
                // the same bytes and flags and goes straight into the personal store, with the key
                // ACL step.
                if (certChainCollection.Count == 1)
                { 
                    certItem = new X509Certificate2(certBytes, pw, (X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
                    InstallCert(certItem, StoreName.My, StoreLocation.LocalMachine, true);
                }
                else
                {
                    Log.Verbose("Building certificate chain..");
                    var allCert = certChainCollection.Cast<X509Certificate2>().ToList<X509Certificate2>();
                    // A root is a certificate whose issuer equals its own subject, compared
                    // case-insensitively.
                    X509Certificate2 rootCert = allCert.FirstOrDefault(ce => String.Equals(ce.Issuer, ce.SubjectName.Name, StringComparison.OrdinalIgnoreCase));
                    List<X509Certificate2> certChain = new List<X509Certificate2>();
                    if(rootCert != null)
                    {
                        certChain.Add(rootCert);
                    }
                    else
                    {
                        // With no self-signed certificate in the set, the first certificate whose
                        // issuer names no subject in the set is taken as the top of the chain.
                        // This comparison is exact, not case-insensitive.
                        foreach (X509Certificate2 certItem1 in allCert)
                        {
                            if (allCert.FirstOrDefault(ce => certItem1.Issuer.Equals(ce.SubjectName.Name)) == null)
                            { 
                                rootCert = certItem1;
                                certChain.Add(certItem1);
                                break;
                            }
                        }
                    }

                    // goal is to build a chain with self-signed root certificate at the beginning. just before root certificate there are intermidiate certificates and leaf (certificate with private key) is at the end
                    while (certChain.Count < certChainCollection.Count)
                    {
                        // next certificate in the chain is the one that is issued by certificate at the end of the chain
                        var next = allCert.First(ce => string.Equals(ce.Issuer, certChain.Last().SubjectName.Name, StringComparison.OrdinalIgnoreCase) && !string.Equals(ce.Issuer, ce.SubjectName.Name, StringComparison.OrdinalIgnoreCase));
                        certChain.Add(next);
                    }

                    // if the code gets executed we most likely have cycles in the chain OR there are certificates without ancestors
                    if (certChainCollection.Count != certChain.Count)
                    {
                        throw new InvalidOperationException("Failed to build the chain.");
                    }

                    foreach (var item in certChain)
                    {
                        Log.Verbose("Cert {0} is issued by {1}. Has private key: {2}", item.SubjectName.Name, item.Issuer, item.HasPrivateKey);
                    }

                    // leaf certificate has the private key
                    certItem = certChain.Last();

                    // Positions in the chain decide the stores. The first goes to Root, indices 1
                    // to Count-2 go to CertificateAuthority, and the last goes to My. With three
                    // certificates, only index 1 is an intermediate.
                    InstallCert(rootCert, StoreName.Root, StoreLocation.LocalMachine, false);
                    for (var index = 1; index <certChain.Count -1; index++)
                    {
                        var chainCert = certChain[index];
                        InstallCert(chainCert, StoreName.CertificateAuthority, StoreLocation.LocalMachine, false);
                     }

                    InstallCert(certItem, StoreName.My, StoreLocation.LocalMachine, true);
                }
                pw = null;

                Log.Verbose("Saving certificate to the registry");
                // Only the public DER form is stored. These are the bytes that
                // IsMachineCertAvailableInRegistry later returns and that the store lookup matches
                // by thumbprint.
                if (forServer)
                {
                    CollectorSettings.Certificate = certItem.Export(X509ContentType.Cert);
                }
                else
                {
                    AgentSettings.Certificate = certItem.Export(X509ContentType.Cert);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error("Fatal error installing machine certificate. {0}", e);
            }
            return false;
        }

        /// <summary>
        /// Adds the certificate to the given store opened ReadWrite. Only when setACLForPrivateKey
        /// is true does it also grant BUILTIN\Administrators read access to the private key
        /// container. A failure while setting the ACL is only logged and leaves the certificate
        /// installed.
        /// </summary>
        private static void InstallCert(X509Certificate2 cert, StoreName storeName, StoreLocation storeLocation, bool setACLForPrivateKey)
        {
            Log.Verbose("Retrieved certificate from the cloud. Subject: {0} Thumbprint: {1} Issuer: {2}. StoreName: {3} Location: {4}, SetACLForPrivKey: {5}", cert.Subject, cert.Thumbprint, cert.Issuer, storeName, storeLocation, setACLForPrivateKey);

            using (var installStore = new X509Store(storeName, storeLocation))
            {
                Log.Verbose("Opening store and saving certificate");
                installStore.Open(OpenFlags.ReadWrite);
                installStore.Add(cert);

                if (!setACLForPrivateKey)
                {
                    return;
                }

                try
                {
                    // Keys not held by an RSACryptoServiceProvider skip the ACL step without an
                    // error.
                    var rsaKey = cert.PrivateKey as RSACryptoServiceProvider;
                    if (rsaKey != null)
                    {
                        // Points at the existing machine key container and starts from its current
                        // security descriptor, so existing rules are kept and one is added.
                        var cspParams = new CspParameters(rsaKey.CspKeyContainerInfo.ProviderType, 
                            rsaKey.CspKeyContainerInfo.ProviderName, 
                            rsaKey.CspKeyContainerInfo.KeyContainerName)
                        {
                            Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey,
                            CryptoKeySecurity = rsaKey.CspKeyContainerInfo.CryptoKeySecurity
                        };

                        var sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                        cspParams.CryptoKeySecurity.AddAccessRule(new CryptoKeyAccessRule(sid, CryptoKeyRights.GenericRead, AccessControlType.Allow));
                        // Opening the provider with these parameters applies the updated
                        // CryptoKeySecurity to the container. The empty block only disposes the
                        // provider.
                        using (var rsa = new RSACryptoServiceProvider(cspParams))
                        {
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("Failed to set the private key ACL. {0}", e);
                }
            }
        }

        /// <summary>
        /// A missing registry certificate counts as success. Only the personal-store entry is
        /// removed. Root and CA certificates, and the settings value itself, are left as they are.
        /// </summary>
        public static bool UninstallMachineCert(bool forServer)
        {
            Log.Verbose("Uninstalling the machine certificate. ForServer: {0}", forServer);
            try
            {
                byte[] currentCert;
                if (!IsMachineCertAvailableInRegistry(forServer, out currentCert))
                {
                    Log.Verbose("Machine certificate is not present. Aborting operation...");
                    return true;
                }

                // Compares against the other role's stored certificate: the agent's when forServer
                // is true, the collector's otherwise. A null is treated as an empty array, which
                // never equals the non-null current bytes. If both roles store the same bytes, the
                // shared certificate stays in the store.
                if (currentCert.SequenceEqual((forServer ? AgentSettings.Certificate : CollectorSettings.Certificate) ?? new Byte[] { }))
                {
                    Log.Information("Skipping operation because certificate is being used by the other DA components");
                    return true;
                }

                Log.Verbose("Opening store and removing certificate");
                using (var cert = new X509Certificate2(currentCert))
                {
                    using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                    {
                        store.Open(OpenFlags.ReadWrite);
                        store.Remove(cert);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Warning("Error uninstalling the machine certificate. {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Example on machine WS01: "ws01\alice" and ".\alice" both become "alice", while
        /// "CORP\bob" is sent unchanged. A null user makes StartsWith throw, which is caught, so
        /// the result is null. A UPN is returned only when the reply reports success and the UPN is
        /// not blank.
        /// </summary>
        public static string TryGetCloudUserUPN(string localUser)
        {
            Log.Verbose("Retrieving cloud user UPN for {0}", localUser != null ? localUser : "<null>");
            try
            {
                string domainPrefix = string.Format(@"{0}\", Environment.MachineName);
                const string dotPrefix = @".\";


                if (localUser.StartsWith(domainPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    localUser = localUser.Substring(domainPrefix.Length);
                }
                else if (localUser.StartsWith(dotPrefix))
                {
                    localUser = localUser.Substring(dotPrefix.Length);
                }

                using (var lrpc2Client = new LRPC2Client(LRPC2_ENDPOINT))
                {
                    lrpc2Client.Connect();
                    var result = new UserUPN(lrpc2Client.SendCommandAndGetReply(LRPC2_CMD_GETUSERUPN, new object[] { localUser}));
                    Log.Verbose("LRPC endpoint returned Success: {0} UPN: {1} for {2}", result.Success, result.UPN != null ? result.UPN : "<null>", localUser != null ? localUser : "<null>");
                    if (result.Success && !string.IsNullOrWhiteSpace(result.UPN))
                    {
                        return result.UPN;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to retrive cloud user UPN. {0}", e);
            }
            return null;
        } 

        /// <summary>
        /// Draws one random byte per attempt and maps it onto 36 characters. Bytes 252 to 255 are
        /// discarded because 252 is 7 × 36, so values 0 to 251 give each character exactly seven
        /// chances. Example: byte 40 gives 40 % 36 = 4, which is 'E'. The index advances only when
        /// a byte is accepted, so the loop may take more than length draws.
        /// </summary>
        private static string GetRandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var result = new char[length];
            var buffer = new byte[1];
            for (var index = 0; index < length; )
            {
                m_random.GetBytes(buffer);
                if (buffer[0] < 252)
                {
                    result[index++] = chars[buffer[0] % chars.Length];
                }
            }
            return new string(result);
        }
    }
}
