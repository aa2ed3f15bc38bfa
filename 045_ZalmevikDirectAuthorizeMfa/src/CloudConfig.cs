using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// The endpoint's cloud configuration kept on this computer: the client certificate issued by
    /// each tenant (one file per tenant in the certificate directory, protected with the machine's
    /// DPAPI key), the RADIUS shared secret, proxy credentials and the offline YubiKey secret.
    /// </summary>
    public static class CloudConfig
    {
        private const string CertExtension = ".cert";

        private static string CertDirectory
        {
            get { return AgentSettings.CertDirectory; }
        }

        private static string CertPath(string tenant)
        {
            return Path.Combine(CertDirectory, tenant.ToLowerInvariant() + CertExtension);
        }

        /// <summary>
        /// Keeps the certificate (base64) the tenant issued to this endpoint.
        /// </summary>
        public static void SaveCert(string tenant, string certBase64)
        {
            Directory.CreateDirectory(CertDirectory);
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(certBase64), null, DataProtectionScope.LocalMachine);
            File.WriteAllBytes(CertPath(tenant), data);
            Log.Verbose("Saved the cloud certificate of tenant {0}", tenant);
        }

        /// <summary>
        /// The certificate (base64) the tenant issued to this endpoint, or null when there is none.
        /// </summary>
        public static string LoadCert(string tenant)
        {
            if (string.IsNullOrEmpty(tenant))
                return null;
            string path = CertPath(tenant);
            if (!File.Exists(path))
                return null;
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.LocalMachine));
            }
            catch (CryptographicException e)
            {
                Log.Error("Cannot read the cloud certificate of tenant {0}: {1}", tenant, e.Message);
                return null;
            }
        }

        public static void RemoveAllCerts()
        {
            if (!Directory.Exists(CertDirectory))
                return;
            foreach (var file in Directory.GetFiles(CertDirectory, "*" + CertExtension))
                File.Delete(file);
            Log.Verbose("Removed all cloud certificates");
        }

        private static DateTime? CertNotAfter(string tenant)
        {
            string cert = LoadCert(tenant);
            if (string.IsNullOrEmpty(cert))
                return null;
            try
            {
                using (var x509 = new X509Certificate2(Convert.FromBase64String(cert)))
                    return x509.NotAfter.ToUniversalTime();
            }
            catch (Exception e)
            {
                Log.Error("The cloud certificate of tenant {0} is unreadable: {1}", tenant, e.Message);
                return null;
            }
        }

        /// <summary>
        /// True when the endpoint has no valid certificate of the tenant and must join it again.
        /// </summary>
        public static bool CloudJoinNeeded(string tenant)
        {
            DateTime? notAfter = CertNotAfter(tenant);
            return notAfter == null || notAfter.Value <= DateTime.UtcNow;
        }

        /// <summary>
        /// True when the certificate still works but expires within the manual renew days.
        /// </summary>
        public static bool ManualCloudJoinNeeded(string tenant)
        {
            DateTime? notAfter = CertNotAfter(tenant);
            return notAfter != null && notAfter.Value > DateTime.UtcNow &&
                   notAfter.Value <= DateTime.UtcNow.AddDays(AgentSettings.CloudCertManualRenewDays);
        }

        /// <summary>
        /// The configured web proxy, or null when none is set.
        /// </summary>
        public static Uri GetHttpsProxy()
        {
            string proxy = AgentSettings.WebProxyUrl;
            if (string.IsNullOrEmpty(proxy))
                return null;
            return proxy.Contains("://") ? new Uri(proxy) : new Uri("http://" + proxy);
        }

        /// <summary>
        /// Stores the proxy's user and DPAPI-encrypted password in the credential manager.
        /// </summary>
        public static void WriteProxyCredential(string proxyUrl, string userName, string encryptedPassword)
        {
            string error;
            using (var password = DPAPICrypt.Decrypt(encryptedPassword, DPAPICrypt.Entropy, out error))
            {
                if (password == null)
                    throw new ZalmevikException(SafeFormat.Format("Cannot decrypt the proxy password: {0}", error));
                CredentialManager.WriteCredential(new Credential(CredentialType.Generic, proxyUrl, userName, password));
            }
        }

        public static void RemoveProxyCredential(string proxyUrl)
        {
            if (!string.IsNullOrEmpty(proxyUrl))
                CredentialManager.DeleteCredential(proxyUrl);
        }

        /// <summary>
        /// The RADIUS shared secret in clear, or an empty string when none is configured.
        /// </summary>
        public static string ReadRadiusSharedSecret()
        {
            string encrypted = AgentSettings.RadiusServerPreSharedSecret;
            if (string.IsNullOrEmpty(encrypted))
                return string.Empty;
            string error;
            using (var secret = DPAPICrypt.Decrypt(encrypted, DPAPICrypt.Entropy, out error))
            {
                if (secret == null)
                {
                    Log.Error("Cannot decrypt the RADIUS shared secret: {0}", error);
                    return string.Empty;
                }
                return secret.ConvertToString();
            }
        }

        /// <summary>
        /// Keeps the shared secret as encrypted by the caller (DPAPICrypt, machine key).
        /// </summary>
        public static void WriteRadiusSharedSecret(string encryptedSecret)
        {
            AgentSettings.RadiusServerPreSharedSecret = encryptedSecret;
        }

        public static void RemoveRadiusSharedSecret()
        {
            AgentSettings.RadiusServerPreSharedSecret = string.Empty;
        }

        /// <summary>
        /// The cloud instance the zone names (the "cloudurl" keyword of its description); empty
        /// when it names none.
        /// </summary>
        public static List<Uri> GetZoneTenant(DirectoryObject zone)
        {
            var tenants = new List<Uri>();
            string url = AuthorizationStore.GetKeywordValue(zone, AttributeType.Description, "cloudurl");
            Uri uri;
            if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out uri))
                tenants.Add(uri);
            return tenants;
        }

        /// <summary>
        /// The connectors published in the forest (of the given server, or this computer's).
        /// </summary>
        public static List<Connector> LoadConnectors(string server)
        {
            using (var forest = ADForest.CreateInstance(server))
            {
                forest.Connect();
                return MfaHelper.LoadAllConnectors(forest, MfaHelper.GetConnectorType(AgentSettings.ComputerScp == null));
            }
        }

        /// <summary>
        /// The SIDs of the users and groups allowed MFA on this zoneless computer; users gets the
        /// names that were resolved. Names that do not resolve are left out.
        /// </summary>
        public static IEnumerable<string> GetZonelessMfaSids(out IEnumerable<string> users)
        {
            var sids = new List<string>();
            var names = new List<string>();
            foreach (string name in AgentSettings.ZonelessMfaUsers ?? new string[0])
            {
                try
                {
                    var sid = (SecurityIdentifier)new NTAccount(name).Translate(typeof(SecurityIdentifier));
                    sids.Add(sid.Value);
                    names.Add(name);
                }
                catch (Exception e)
                {
                    Log.Warning("Cannot resolve MFA user '{0}': {1}", name, e.Message);
                }
            }
            users = names;
            return sids;
        }

        /// <summary>
        /// Resolves the zoneless MFA users again and keeps their SIDs and the names that resolved.
        /// </summary>
        public static void UpdateZonelessMfaSids()
        {
            IEnumerable<string> users;
            AgentSettings.ZonelessMfaSids = GetZonelessMfaSids(out users);
            AgentSettings.ZonelessMfaUsersForDisplay = users;
        }

        /// <summary>
        /// Enrolls this computer in the tenant through the config service installed in dir; when that
        /// fails, asks whether to try again ignoring certificate errors. False when not enrolled.
        /// </summary>
        public static bool AutoConfigWithPrompt(string dir, Uri tenant)
        {
            try
            {
                using (new ConfigClient(dir))
                {
                    if (ConfigClient.Enroll(tenant, false))
                        return true;
                    if (Zalmevik.Garratia.Windows.MessageBox.ShowWarningQuestion(SafeFormat.Format(
                            "This computer cannot be enrolled in {0}. Try again ignoring certificate errors?", tenant.DnsSafeHost)) != DialogResult.Yes)
                        return false;
                    return ConfigClient.Enroll(tenant, true);
                }
            }
            catch (Exception e)
            {
                Log.Error("Cannot enroll in {0}: {1}", tenant, e);
                Zalmevik.Garratia.Windows.MessageBox.ShowError("Cannot enroll this computer in the cloud instance.", e);
                return false;
            }
        }

        /// <summary>
        /// A random password of 20 letters and digits (the offline YubiKey secret).
        /// </summary>
        public static string GenRandomUserPassword()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
            var bytes = new byte[20];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            var sb = new StringBuilder(bytes.Length);
            foreach (var b in bytes)
                sb.Append(chars[b % chars.Length]);
            return sb.ToString();
        }

        /// <summary>
        /// Programs the YubiKey slot with the secret, then has the agent keep the secret for offline
        /// MFA of the current user.
        /// </summary>
        public static void SaveYubiKeyInfo(IWin32Window owner, short slot, bool requireTouch, byte[] accessCode, byte[] secret)
        {
            uint serialNum;
            string errMessage;
            var yubiKey = new YubiKey();
            if (!yubiKey.Program(slot, secret, accessCode, requireTouch, out serialNum, out errMessage))
                throw new ZalmevikException(YubiKey.YubiKeyErrorPrefix + errMessage);

            Client.SaveMfaInfo(new SaveYubiKeyInfoRequest()
            {
                YubiKeySlot = slot,
                YubiKeyTouch = requireTouch,
                YubiKeyAccessCode = accessCode,
                YubiKeySecret = secret
            });
        }
    }
}
