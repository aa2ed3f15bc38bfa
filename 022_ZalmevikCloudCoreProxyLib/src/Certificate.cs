using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using log4net;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// The enterprise CA as the mobile connector uses it: the CAs and templates published in AD
    /// (CN=Public Key Services in the configuration partition) and revocation through the CA's
    /// admin COM interface (CertAdmin, Windows only).
    /// </summary>
    public static class Certificate
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(Certificate));

        /// <summary>
        /// CRL reason codes (RFC 5280); RemoveFromCrl lifts a CertificateHold.
        /// </summary>
        public enum CrlReason
        {
            Unspecified = 0,
            KeyCompromise = 1,
            CaCompromise = 2,
            AffiliationChanged = 3,
            Superseded = 4,
            CessationOfOperation = 5,
            CertificateHold = 6,
            RemoveFromCrl = 8
        }

        /// <summary>
        /// The CA this connector enrolls with ("host\CA name"): the connector setting certAuthority,
        /// which the cloud syncs as ProxyCertAuthority; null when none is set.
        /// </summary>
        public static string GetCertificateAuthority()
        {
            return Settings.GetString("certAuthority");
        }

        public static bool Revoke(string serialNumber, CrlReason reason, string certificateAuthority)
        {
            try
            {
                dynamic admin = Activator.CreateInstance(Type.GetTypeFromProgID("CertificateAuthority.Admin", true));
                admin.RevokeCertificate(certificateAuthority, serialNumber, (int)reason, DateTime.Now);
                return true;
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("Failed to revoke certificate {0} ({1}) on {2}: {3}", serialNumber, reason, certificateAuthority, e);
                return false;
            }
        }

        private static DirectoryEntry PublicKeyServices(string server, string container)
        {
            string prefix = string.IsNullOrEmpty(server) ? "LDAP://" : "LDAP://" + server + "/";
            using (var rootDse = new DirectoryEntry(prefix + "RootDSE"))
            {
                string config = (string)rootDse.Properties["configurationNamingContext"].Value;
                return new DirectoryEntry(prefix + container + ",CN=Public Key Services,CN=Services," + config);
            }
        }

        private static IEnumerable<SearchResult> Find(string server, string container, string objectClass, params string[] attributes)
        {
            using (var root = PublicKeyServices(server, container))
            using (var searcher = new DirectorySearcher(root, "(objectClass=" + objectClass + ")", attributes, SearchScope.OneLevel))
            using (var results = searcher.FindAll())
            {
                return results.Cast<SearchResult>().ToList();
            }
        }

        /// <summary>
        /// The enterprise CAs, as "host\CA name" configuration strings.
        /// </summary>
        public static List<string> GetCAs()
        {
            return Find(null, "CN=Enrollment Services", "pKIEnrollmentService", "cn", "dNSHostName")
                .Select(r => r.Properties["dNSHostName"][0] + "\\" + r.Properties["cn"][0])
                .ToList();
        }

        /// <summary>
        /// The templates the CA issues, those named in templateNames only when any are named.
        /// </summary>
        public static List<CertificateTemplate> GetCaCertificateTemplates(string certAuthority, string dcDnsName, ICollection<string> templateNames)
        {
            string caName = certAuthority.Substring(certAuthority.IndexOf('\\') + 1);
            var ca = Find(dcDnsName, "CN=Enrollment Services", "pKIEnrollmentService", "cn", "certificateTemplates")
                .FirstOrDefault(r => string.Equals((string)r.Properties["cn"][0], caName, StringComparison.OrdinalIgnoreCase));
            if (ca == null)
                throw new ArgumentException("Certificate authority not found: " + certAuthority);
            var issued = new HashSet<string>(ca.Properties["certificateTemplates"].OfType<string>(), StringComparer.OrdinalIgnoreCase);
            return GetAdCertificateTemplates(dcDnsName)
                .Where(t => issued.Contains(t.CommonName) && (templateNames == null || templateNames.Count == 0 || templateNames.Contains(t.CommonName)))
                .ToList();
        }

        /// <summary>
        /// All templates published in AD.
        /// </summary>
        public static List<CertificateTemplate> GetAdCertificateTemplates(string dcDnsName)
        {
            return Find(dcDnsName, "CN=Certificate Templates", "pKICertificateTemplate", "cn", "displayName", "msPKI-Minimal-Key-Size",
                    "msPKI-Private-Key-Flag", "msPKI-Certificate-Name-Flag", "msPKI-Enrollment-Flag", "pKIDefaultKeySpec", "pKIDefaultCSPs",
                    "pKIOverlapPeriod", "pKIExpirationPeriod")
                .Select(r => new CertificateTemplate
                {
                    CommonName = Value<string>(r, "cn"),
                    FriendlyName = Value<string>(r, "displayName") ?? Value<string>(r, "cn"),
                    MinimumKeySize = Value<int>(r, "msPKI-Minimal-Key-Size"),
                    PrivateKeyFlags = Value<int>(r, "msPKI-Private-Key-Flag"),
                    SubjectNameFlags = Value<int>(r, "msPKI-Certificate-Name-Flag"),
                    EnrollmentFlags = Value<int>(r, "msPKI-Enrollment-Flag"),
                    KeySpec = Value<int>(r, "pKIDefaultKeySpec"),
                    CryptoProviders = r.Properties["pKIDefaultCSPs"].OfType<string>().ToList(),
                    // Both periods are stored as negative FILETIME intervals.
                    RenewalPeriod = Period(Value<byte[]>(r, "pKIOverlapPeriod")),
                    ValidityPeriod = Period(Value<byte[]>(r, "pKIExpirationPeriod"))
                })
                .ToList();
        }

        private static T Value<T>(SearchResult r, string attribute)
        {
            return r.Properties[attribute].OfType<T>().FirstOrDefault();
        }

        private static long Period(byte[] value)
        {
            return value == null || value.Length < 8 ? 0 : -BitConverter.ToInt64(value, 0);
        }
    }
}
