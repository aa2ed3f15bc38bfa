using Zalmevik.Garratia.Core;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Static utility class for all the domain related information accross the app
    /// </summary>
    public static class ADUtility
    {
        /// <summary>
        /// Whether to Legacy AD environment cache class for AD domain/forest trust environment management, the option is used for debugging purpose.
        /// </summary>
        /// <returns>whether to use legacy AD Environment cache</returns>
        public static bool UseLegacyADEnvCache()
        {
            return Settings.GetBool("AD.UseLegacyADEnvCache", true);
        }

        private static readonly ILog s_logger = LogManager.GetLogger("ADUtility");

        private static string s_siteName = null;

        private static IADEnvManager s_iADEnvManager = null;

        /// <summary>
        /// Gets the Environment of AD
        /// </summary>
        public static IADEnvManager Environment
        {
            get
            {
                // The manager is built on first access only, so the AD.UseLegacyADEnvCache setting
                // is read once and the chosen implementation is kept for the rest of the process.
                if (s_iADEnvManager == null)
                {
                    var useLegacyADEnvCache = UseLegacyADEnvCache();
                    s_logger.DebugFormat("useLegacyADEnvCache={0}", useLegacyADEnvCache);

                    if (useLegacyADEnvCache)
                    {
                        s_iADEnvManager = new ADEnvCache();
                    }
                    else
                    {
                        s_iADEnvManager = new ADEnvManager();
                    }
                }

                return s_iADEnvManager;
            }
        }

        /// <summary>
        /// Get the domain name from the DN
        /// </summary>
        /// <param name="dn"></param>
        /// <returns></returns>
        public static string DomainFromDN(string dn)
        {
            string fqdn;
            string cdn = dn.ToUpper();
            int idx;

            // Everything from the first "DC=" on becomes the domain. For example
            // "CN=u,OU=x,DC=Corp,DC=Example,DC=com" becomes "CORP,DC=EXAMPLE,DC=COM" here, then
            // "corp.example.com" after the loop and the final lowering.
            idx = cdn.IndexOf("DC=");
            if (idx != -1)
            {
                // get the string start from the 1st "DC=" to 
                // the end of the string, including the '/'
                fqdn = cdn.Substring(idx + 3);
                idx = 0;
                while ((idx = fqdn.IndexOf(",DC=", idx)) != -1)
                {
                    fqdn = ReplaceString(fqdn, idx, 4, ".");
                    // Restart the search past the '.' just inserted so the loop moves forward
                    // through the shortened string.
                    idx++;
                }
            }
            else
            {
                // With no "DC=" part, the text before the first '/' is taken as the domain name,
                // and a DN with neither part throws.
                idx = cdn.IndexOf("/");
                if (idx != -1)
                {
                    fqdn = cdn.Substring(0, idx);
                }
                else
                {
                    throw new ApplicationException("Malformed DN: " + dn);
                }
            }

            return fqdn.ToLower();
        }

        /// <summary>
        /// Replaces length characters at offset with the replacement. For example ("A,DC=B", 1, 4,
        /// ".") gives "A.B".
        /// </summary>
        private static string ReplaceString(string inputString, int offset, int length, string replacement)
        {
            var sb = new StringBuilder();
            sb.Append(inputString.Substring(0, offset));
            sb.Append(replacement);
            sb.Append(inputString.Substring(offset + length));
            return sb.ToString();
        }

        /// <summary>
        /// Get parent DN from the DN.
        /// </summary>
        /// <param name="dn"></param>
        /// <returns></returns>
        public static string GetParentDN(string dn)
        {
            string parentDN = null;
            // the backround that we parsing DN here:
            // the entry name may have '/' escape character and ',' '/' as normal character,
            // we should not think string after '/' is normal character
            // the entry name may contain ',' or ';' as  anormal character or file path, 
            // we should treat the string that followed the 'normal'(not quoted by '"' ) ',' or ';' as parent DN
            // but the entry may also contain quote as normal character
            // so what we check here is the number of quote character, all the follow string of 'normal' ',' or ';' is the parent DN 
            // whether the number of quote characters before it is even is to determain whether the ',' or ';' is 'normal' or not.
            bool inQuotes = false;
            // Splits at the first ',' or ';' that is neither escaped by a backslash nor inside
            // double quotes. For example "CN=a\,b,OU=x,DC=y" gives "OU=x,DC=y", and
            // "CN=\"a,b\",OU=x" gives "OU=x". With no such separator the result is null. A
            // separator as the last character gives an empty string.
            for (int i = 0; i < dn.Length; i++)
            {
                if (!inQuotes)
                {
                    if (dn[i] == ',' || dn[i] == ';')
                    {
                        parentDN = dn.Length > (i + 1) ? dn.Substring(i + 1) : string.Empty;
                        break;
                    }
                }

                // Skipping the escaped character keeps an escaped quote from toggling the quote
                // state and keeps an escaped comma from splitting.
                if (dn[i] == '\\')
                {
                    // skip next char
                    i++;
                }
                else if (dn[i] == '\"')
                {
                    inQuotes = !inQuotes;
                }
            }

            return parentDN;
        }

        /// <summary>
        /// Parses an LDAP path into the specified components.
        /// </summary>
        /// <param name="path">The LDAP path.</param>
        /// <returns>A dictionary with key-value pairs for each parsed component that was
        /// successfully parsed. Missing components imply unknown, not invalid; as in this scenario:
        /// path: LDAP:///OU=blah.  result: StringComponents.All->path, StringComponents.Protocol->LDAP:///
        /// This is also true for a scenario such as:
        /// path: LDAP://server/.  result: Protocol->LDAP://, Server->server, All->path.
        /// Returns null if the path is null or empty.</returns>
        public static IDictionary<LdapPathPart, string> ParseLdapPath(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return null;
            }

            string protocol = null;
            string server = null;
            string objectName = null;
            string fqdn = null; // value of DC=*
            int protocolSeparatorIndex;
            int offset = 0;

            // Find the required separator
            //
            protocolSeparatorIndex = path.IndexOf("://", System.StringComparison.Ordinal);

            // Parse the components of the path
            //
            if (protocolSeparatorIndex < 0)
            {
                // No protocol separator: the entire path is treated as the object name.
                protocol = null; // don't guess
                server = null; //  don't guess
                protocolSeparatorIndex = 0;
                objectName = path.Substring(offset);
            }
            else
            {
                protocol = path.Substring(0, protocolSeparatorIndex + "://".Length);
                protocolSeparatorIndex += "://".Length;
                offset = path.IndexOf("/", protocolSeparatorIndex, StringComparison.Ordinal);
                // A '/' preceded by a backslash is an escaped character in the object name, not
                // the end of the server part. In that case no server is split off and the whole
                // remainder after "://" is the object name.
                if (offset > 0 && path[offset - 1] != '\\')
                {
                    int length = offset - protocolSeparatorIndex;
                    server = path.Substring(protocolSeparatorIndex, length);
                    offset += "/".Length;
                }
                else
                {
                    offset = protocolSeparatorIndex;
                }
                // Use the rest of string in case of path only pass in protocol+server
                // TFS #170137: defensive code necessary because we do nothing 
                //              to guard against mal-formed paths.
                objectName = path.Substring(offset);
                // Undoes EscapeForLdapPath, so ObjectName holds the plain DN.
                objectName = objectName.Replace(@"\/", "/");
            }

            // Parse objectName into fqdn (if it exists). Country/locality (e.g., C=US, L=WA) and
            // Organizational args (e.g., O=Microsoft) are not parsed because they are not currently necessary.
            //

            int idxFQDN = objectName.IndexOf("DC=");
            if (idxFQDN != -1)
            {
                fqdn = objectName.Substring(idxFQDN + "DC=".Length);
                // For a bracketed name such as "<...DC=a,DC=b>", drop the trailing '>' so it does
                // not end up in the FQDN.
                if (objectName.StartsWith("<", System.StringComparison.Ordinal) && objectName.EndsWith(">", System.StringComparison.Ordinal))
                {
                    fqdn = fqdn.Substring(0, fqdn.Length - 1);
                }
                // "corp,DC=example,DC=com" becomes "corp.example.com".
                fqdn = fqdn.Replace(",DC=", ".");
            }

            if (null != protocol && null == server && !objectName.Contains("=") && !objectName.StartsWith("=", StringComparison.Ordinal))
            {
                server = objectName;
                objectName = null;
            }
            return new Dictionary<LdapPathPart, string>
            {
                { LdapPathPart.All, path },
                { LdapPathPart.Protocol, protocol },
                { LdapPathPart.Server, server },
                { LdapPathPart.ObjectName, objectName },
                { LdapPathPart.Fqdn, fqdn }
            };
        }

        /// <summary>
        /// Call DirectoryEntry ctor (no ADSI call)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static DirectoryEntry NewDirectoryEntry(string path)
        {
            return NewDirectoryEntry(path, null, null);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Dogfood")]
        public static DirectoryEntry NewDirectoryEntry(string path, string username, string password)
        {
            ParseLdapPath(path);
            // Every entry made here asks for a secure, signed and sealed bind to the server named
            // in the path.
            return new DirectoryEntry(path, username, password,
                AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing | AuthenticationTypes.ServerBind);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Dogfood")]
        public static DirectoryEntry NewDirectoryEntryWithoutServerBind(string path)
        {
            ParseLdapPath(path);
            return new DirectoryEntry(path, null, null,
                AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer | AuthenticationTypes.Signing |
                AuthenticationTypes.Sealing);
        }

        /// <summary>
        /// Escape a string that will be used as the name in LDAP path
        /// </summary>
        /// <param name="distinguishedName"></param>
        /// <returns></returns>
        public static string EscapeForLdapPath(string distinguishedName)
        {
            // The '/' is the path separator in an LDAP path, so a '/' inside a name must be
            // escaped. ParseLdapPath reverses this.
            return distinguishedName.Replace("/", "\\/");
        }

        /// <summary>
        /// Helper function to check for the rootdse isreadygc property
        /// </summary>
        /// <remarks>Originally wrote for the ADDomainInfo and moved here for reuse </remarks>
        /// <param name="rootDSE"></param>
        /// <returns>True, if the rootdse  has isglobalcatalog "True"</returns>
        public static bool IsGCReady(DirectoryEntry rootDSE)
        {
            bool isGCReady;

            // A missing attribute casts to null, TryParse then fails, and the method reports false
            // rather than throwing.
            return bool.TryParse((string)rootDSE.Properties["isGlobalCatalogReady"].Value, out isGCReady) && isGCReady;
        }

        /// <summary>
        /// Checks the exception to see whether it means the server is down
        /// </summary>
        /// <param name="exception">The exception to check</param>
        /// <returns>True if the exception indicates server down</returns>
        public static bool IsServerDown(COMException exception)
        {
            // The unchecked cast lets these unsigned literals compare with the signed ErrorCode.
            // Any other code counts as not server down.
            if (exception.ErrorCode == unchecked((int)0x8007052E))
            {
                return true;
            }

            if (exception.ErrorCode == unchecked((int)0x8007202A))
            {
                return true;
            }

            if (exception.ErrorCode == unchecked((int)0x8007203A))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determine if the target domain controller is in the target domain
        /// </summary>
        /// <param name="dcInfo"></param>
        /// <param name="fqdn"></param>
        /// <returns></returns>
        public static bool IsDomainControllerInDomain(DataEntity dcInfo, string fqdn)
        {
            var domainName = dcInfo.Get<string>(DomainControllerFields.DomainName, null);
            return string.Equals(fqdn, domainName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// convert group type to description
        /// </summary>
        /// <param name="groupType"></param>
        /// <returns></returns>
        public static string GetGroupTypeDesc(long groupType)
        {
            // The 0x80000000 test holds whether groupType carries the 32-bit flag sign-extended or
            // as an unsigned value. For example -2147483646 gives "Security Global". {0:X} prints
            // a negative value as 16 hex digits, such as FFFFFFFF80000002.
            bool isSecurityGroup = (0x80000000 & groupType) != 0;
            bool isGlobalGroup = (0x2 & groupType) != 0;
            bool isDomainLocalGroup = (0x4 & groupType) != 0;
            bool isUniversal = (0x8 & groupType) != 0;

            string result = String.Format("(Group flag={0:X} {1}", groupType, isSecurityGroup ? "Security" : "Distribution");
            if (isGlobalGroup) { result += " Global"; }
            if (isDomainLocalGroup) { result += " DomainLocal"; }
            if (isUniversal) { result += " Universal"; }
            result += ")";

            return result;
        }

        /// <summary>
        /// Is the group a security group
        /// </summary>
        /// <param name="groupType"></param>
        /// <returns></returns>
        public static bool IsSecurityGroup(long groupType)
        {
            return (0x80000000 & groupType) != 0;
        }

        /// <summary>
        /// Is the group DomainLocal group
        /// </summary>
        /// <param name="groupType"></param>
        /// <returns></returns>
        public static bool IsDomainLocalGroup(long groupType)
        {
            return (0x4 & groupType) != 0;
        }

        /// <summary>
        /// Gets the site name from AD API, returning null on error.
        /// </summary>
        /// <returns>Site name or null</returns>
        public static string ObtainCurrentSiteName()
        {
            // A configured AD.SiteName takes precedence, and the directory lookup runs only when
            // it is null or empty.
            string siteName = Settings.GetString("AD.SiteName", null);
            if (String.IsNullOrEmpty(siteName))
            {
                try
                {
                    using (var site = System.DirectoryServices.ActiveDirectory.ActiveDirectorySite.GetComputerSite())
                    {
                        siteName = site.Name;
                    }
                }
                catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException e)
                {
                    // Only these three lookup failures are swallowed, leaving siteName empty.
                    // Other exceptions propagate to the caller.
                    s_logger.WarnFormat("Cannot get current site: {0}", e);
                }
                catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryOperationException e)
                {
                    s_logger.WarnFormat("Cannot get current site: {0}", e);
                }
                catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryServerDownException e)
                {
                    s_logger.WarnFormat("Cannot get current site: {0}", e);
                }
            }

            // The health event is registered whenever no site name was found, whether from the
            // setting or the lookup.
            if (string.IsNullOrEmpty(siteName))
            {
                SiteNameErrorEvent eventObj = new SiteNameErrorEvent();
                // Send notification about the error.
                HealthNotifier.s_siteNameErrorEventNotifier.Register(eventObj);
            }
            // The cache is overwritten even with null, so GetCurrentSiteName reflects the most
            // recent attempt.
            s_siteName = siteName;
            return siteName;
        }

        /// <summary>
        /// Return cached site name. To get the current site name, see <see cref="ObtainCurrentSiteName"/>.
        /// </summary>
        public static string GetCurrentSiteName()
        {
            // Returns null until ObtainCurrentSiteName has run.
            return s_siteName;
        }

        /// <summary>
        /// Get the directory searcher of domain
        /// </summary>
        /// <param name="searchRoot"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Caller need control of the resource cleanup")]
        public static DirectorySearcher GetDirectorySearcher(DirectoryEntry searchRoot)
        {
            // The caller owns the searcher and must dispose it. The search root is not disposed
            // here.
            var dirSearcher = new DirectorySearcher(searchRoot);
            TimeSpan timeout = ProxyOperationContext.Current.RemainingTimeToRun;

            // Buffer the time left for cleanup
            if (timeout.TotalSeconds < 1)
            {
                timeout = TimeSpan.FromSeconds(1);
            }

            int timeoutMin = Settings.GetInt("AD.ClientTimeoutMin", -1);

            // Use min from SCM ( if it exists ), and operation timeout.
            if (timeoutMin > 1 && timeout.TotalSeconds < timeoutMin)
            {
                timeout = TimeSpan.FromSeconds(timeoutMin);
            }

            int timeoutMax = Settings.GetInt("AD.ClientTimeoutMax", -1);

            // Use max from SCM ( if it exists ) , and operation timeout.
            if (timeoutMax > 1 && timeout.TotalSeconds > timeoutMax)
            {
                timeout = TimeSpan.FromSeconds(timeoutMax);
            }

            // [refer to: http://msdn.microsoft.com/en-us/library/system.directoryservices.directorysearcher.clienttimeout.aspx ] 
            // We need to ensure that the value we are passing is greater than 1. We also conservatively keep it 
            // no greater than Int32.MaxValue seconds.
            if (timeout > TimeSpan.FromSeconds(Int32.MaxValue))
            {
                timeout = TimeSpan.FromSeconds(Int32.MaxValue);
            }

            dirSearcher.ClientTimeout = timeout;
            return dirSearcher;
        }
    }
}
