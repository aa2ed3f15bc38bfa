/*
 * Wraps Active Directory work over System.DirectoryServices.Protocols: single-object lookups by
 * DN, GUID, SID, UPN, sAMAccountName or employeeID, RootDSE reads, and writes to users, passwords
 * and group membership. Every operation goes through UseLdapConnection. It picks a controller
 * listed for the domain in the context's server map, binds with Kerberos, signing and sealing,
 * runs a callback and disposes the connection. LDAP errors become SPHelperException status codes,
 * and a server-down error moves on to the next listed controller. GUID, UPN and account lookups
 * first resolve a DN through ADObjectDnResolver, cached then fresh, and may fall back to searching
 * each known domain.
 */
using System;
using System.DirectoryServices.Protocols;

using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Principal;
using System.Text;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    using log4net;
    using Zalmevik.Cloud.Core.Interfaces;

    public static class SPHelper
    {
        /// <summary>
        /// Matches every entry; with a Base scope search it reads exactly the object at the search
        /// root, or the RootDSE when the root is null.
        /// </summary>
        private const string LDAP_FILTER_ALL_CLASSES = "(objectClass=*)";
        /// <summary>
        /// LDAP result code that UseDomainController treats as an unreachable controller: the
        /// controller is marked offline and the next one in the server map is tried instead of
        /// throwing.
        /// </summary>
        private const int LDAP_ERROR_SERVER_DOWN = 81;
        /// <summary>
        /// LDAP result code that TranslateLdapException maps to
        /// SPHelperStatusCode.InvalidCredential; every other LdapException code becomes Undefined.
        /// </summary>
        private const int LDAP_ERROR_INVALID_CREDENTIALS = 49;

        private static readonly ILog s_logger = LogManager.GetLogger("SPHelper");
        /// <summary>
        /// Only read in AcquireLdapConnection; while false the connection uses plain LDAP protected
        /// by Kerberos signing and sealing rather than LDAPS.
        /// </summary>
        private static bool s_useSSL = false;

        public static readonly string[] MANDATORY_AD_ATTRIBUTES = new string[]
        {
            "objectClass",
            "primaryGroupID",
            "objectSid",
            "distinguishedName",
            "groupType"
        };      

        /// <summary>
        /// Builds a context from the debug settings for user name and password. A null user name
        /// leaves the credential null in AcquireLdapConnection, so the bind uses the calling
        /// process's own Windows identity, and a null password yields an empty SecureString.
        /// </summary>
        public static SPHelperContext GetDefaultSPHelperContext()
        { 
            string userName = Settings.GetString("Debug.DefaultSpHelperUserName", null);
            string password = Settings.GetString("Debug.DefaultSpHelperPassword", null);
            var context = GetSPHelperContext(userName, password, null);
            // Clears the local reference only; the characters were already copied into the
            // context's SecureString by GetSPHelperContext.
            password = null;
            return context;
        }

        /// <summary>
        /// Copies the password character by character into a new SecureString and copies the server
        /// map into a case-insensitive dictionary, so the domain lookup in UseLdapConnection
        /// ignores case. The per-domain controller lists are shared with the caller, not copied.
        /// Two keys differing only in case, such as "corp.local" and "CORP.local", make the
        /// dictionary constructor throw ArgumentException.
        /// </summary>
        public static SPHelperContext GetSPHelperContext(string userName, string password,
            Dictionary<string, List<string>> serverMap)
        {
            var context = new SPHelperContext
            {
                UserName = userName,
                Password = new SecureString(),
                ServerMap = serverMap == null
                    ? null
                    : new Dictionary<string, List<string>>(serverMap, StringComparer.OrdinalIgnoreCase),
            };
            // A null password leaves the SecureString empty rather than null, so code reading
            // context.Password never gets null from this factory.
            if (password != null)
            {
                foreach (char c in password)
                {
                    context.Password.AppendChar(c);
                }
            }
            return context;
        }

        /// <summary>
        /// Runs the action on a bound connection to the first usable controller listed for
        /// domainName in the server map. It returns normally only after one action call completed.
        /// A null map, a domain missing from the map, an empty list, or a list where every
        /// controller was skipped or down all end in InvalidOperationException. Example: list [dc1,
        /// dc2] with dc1 down marks dc1 offline and runs the action on dc2.
        /// </summary>
        public static void UseLdapConnection(SPHelperContext context, string domainName,
            Action<LdapConnection> action)
        {
            if (domainName == null)
            {
                throw new InvalidOperationException("UseLdapConnection: domainName cannot be null");
            }

            string errMsg = null;
            if (context.ServerMap != null)
            {
                List<string> dcList = null;
                if (context.ServerMap.TryGetValue(domainName, out dcList))
                {
                    foreach (string dc in dcList)
                    {
                        // Each listed name is looked up in the environment's controller records;
                        // the returned entity is what UseDomainController later marks online or
                        // offline.
                        DataEntity dcObj = ADUtility.Environment.GetDomainController(dc);
                        if (dcObj == null)
                        {
                            s_logger.DebugFormat("UseLdapConnection: Specified domainController {0} for domain {1} is not whitelisted. Skip.",
                                dc, domainName);
                            continue;
                        }

                        s_logger.DebugFormat("UseLdapConnection: Use specified domainController {0} for domain {1}",
                            dc, domainName);

                        // True means the action completed; false only means the controller was
                        // down, so the loop tries the next one. A server-down error raised inside
                        // the action also returns false, so the action can run again in full on
                        // the next controller.
                        if (UseDomainController(dcObj, context.UserName, context.Password, action))
                            return;
                    }
                    // Reached when every listed controller was skipped or down, including the case
                    // of an empty list.
                    errMsg = string.Format("None of specified domain controllers is online for domain {0}", domainName);
                    s_logger.WarnFormat(errMsg);
                    throw new InvalidOperationException(errMsg);
                }
                else
                {
                    // Falls through to the exception below; without a map entry no controller is
                    // tried at all.
                    s_logger.WarnFormat("No domain controller is specified in the serverMap for domain {0}.", domainName);
                }
            }

            errMsg = string.Format("No online domain controller is available for domain {0}", domainName);
            s_logger.WarnFormat(errMsg);
            throw new InvalidOperationException(errMsg);
        }

        /// <summary>
        /// Use one domain controller. 
        /// </summary>
        /// <param name="dcInfo"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="action"></param>
        /// <returns>
        /// false if connect to domain controller failed, true otherwise.
        /// </returns>
        private static bool UseDomainController(DataEntity dcInfo, string userName, SecureString password,
            Action<LdapConnection> action)
        {
            // Stays true unless a server-down error is caught; every other failure leaves by an
            // exception, so the caller reads false as "try the next controller".
            bool shouldContinue = true;
            LdapConnection ldapConnection = null;

            // The controller's Name field is the host handed to LdapDirectoryIdentifier.
            string server = dcInfo.Get(DomainControllerFields.Name, (string)null);

            try
            {
                // Binding happens inside AcquireLdapConnection, so credential and connectivity
                // errors surface as LdapException before the action runs; errors from the action
                // itself are caught by the same handlers below.
                ldapConnection = AcquireLdapConnection(server, userName, password);
                action(ldapConnection);
                // Marked online only after the action succeeded; an action that throws anything
                // but a server-down error leaves the controller's state untouched.
                ADUtility.Environment.MarkDomainControllerOnline(dcInfo);
            }
            catch (LdapException lex)
            {
                s_logger.WarnFormat("UseDomainController: server={0}, lex.ErrorCode={1}: {2}", server, lex.ErrorCode,
                    lex);
                // Only server down lets the caller try another controller; any other LDAP error,
                // such as code 49 for bad credentials, is translated and thrown, ending the whole
                // UseLdapConnection call.
                if (lex.ErrorCode == LDAP_ERROR_SERVER_DOWN)
                {
                    ADUtility.Environment.MarkDomainControllerOffline(dcInfo);
                    shouldContinue = false;
                }
                else
                    throw TranslateLdapException(lex);
            }
            catch (DirectoryOperationException doex)
            {
                // Server result codes are translated into SPHelperException; a NoSuchObject from
                // here is what UseADObjectDnResolver watches for to retry with a fresh DN.
                // Exceptions of other types, such as the ApplicationException from FindOne, pass
                // through unchanged.
                throw TranslateDirectoryOperationException(doex);
            }
            finally
            {
                // ldapConnection stays null when AcquireLdapConnection throws, so only a
                // connection that was actually returned is disposed here.
                if (ldapConnection != null)
                    ReleaseLdapConnection(ldapConnection);
            }

            return shouldContinue;
        }

        /// <summary>
        /// Builds a log string from the response's result code, the server message and the
        /// exception message. It then adds the Windows message text for the hex code that opens the
        /// server message, when that code parses.
        /// </summary>
        private static string GetDetailedErrorMsg(DirectoryOperationException doex)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("ResultCode={0}, doex.Response.ErrorMessage={1}, doex.Message={2}",
                doex.Response.ResultCode, doex.Response.ErrorMessage, doex.Message));

            // https://msdn.microsoft.com/en-us/library/ms677552(v=vs.85).aspx
            // "doex.Response.ErrorMessage" format:
            // 0000202A: W2k8AdmGetChangesEx: insufficient privilege to replicate the target object.
            // 1F8308, DIR_ERR_INSUFFICIENT_ACCESS_RIGHTS <- system error code
            // https://support.microsoft.com/en-us/kb/955254
            string systemErrorCodeHexStr = doex.Response.ErrorMessage.Split(':')[0]; // 1F8308
            // Everything before the first ':' is parsed as hex; a message "0000001A: text" gives
            // 26. A message without a hex prefix fails TryParse and adds nothing more.
            int systemErrorCode = 0; // 2043656
            if (int.TryParse(systemErrorCodeHexStr, NumberStyles.HexNumber, null, out systemErrorCode))
            {
                try
                {
                    // The Win32Exception only supplies the message text for the code; if building
                    // it fails, the raw decimal code is appended instead.
                    Win32Exception wex = new Win32Exception(systemErrorCode);
                    sb.Append(string.Format(", wex.Message={0}", wex.Message));
                }
                catch (Exception)
                {
                    sb.Append(string.Format(", systemErrorCode={0}", systemErrorCode));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates a connection to one server with Kerberos authentication, turns on sealing and
        /// signing, applies s_useSSL and binds at once, so the returned connection is ready for
        /// requests. The session options are set before Bind so they take effect for the bound
        /// session. A null userName passes a null credential, which makes the bind use the calling
        /// process's Windows identity.
        /// </summary>
        private static LdapConnection AcquireLdapConnection(string server, string userName, SecureString password)
        {
            // NetworkCredential takes the SecureString directly, so the password is not turned
            // into a managed string here.
            NetworkCredential credential = userName == null ? null : new NetworkCredential(userName, password);
            LdapConnection ldapConnection = new LdapConnection(new LdapDirectoryIdentifier(server),
                credential,
                AuthType.Kerberos);
            s_logger.DebugFormat("Created LdapConnection: {0}", GetLdapConnectionEndpointDesc(ldapConnection));
            // Sealing encrypts the session; the unicodePwd writes in SetPassword and
            // ChangePassword rely on this, because the directory accepts password writes only over
            // an encrypted connection.
            ldapConnection.SessionOptions.Sealing = true;
            ldapConnection.SessionOptions.Signing = true;
            ldapConnection.SessionOptions.SecureSocketLayer = s_useSSL;
            ldapConnection.Bind();
            s_logger.DebugFormat("Bound LdapConnection: {0}, userName: {1}", GetLdapConnectionFullDesc(ldapConnection),
                userName);
            return ldapConnection;
        }

        /// <summary>
        /// The description is built before Dispose so it is read from a live connection.
        /// </summary>
        private static void ReleaseLdapConnection(LdapConnection ldapConnection)
        {
            if (ldapConnection != null)
            {
                string desc = GetLdapConnectionFullDesc(ldapConnection);
                ldapConnection.Dispose();
                s_logger.DebugFormat("Disposed LdapConnection: {0}", desc);
            }
        }

        /// <summary>
        /// Short description used before binding: the server names joined by commas, and the port.
        /// </summary>
        private static string GetLdapConnectionEndpointDesc(LdapConnection ldapConnection)
        {
            LdapDirectoryIdentifier ldi = (LdapDirectoryIdentifier)ldapConnection.Directory;
            return string.Format("Servers={0}, PortNumber={1}",
                ldi.Servers == null ? "" : string.Join(",", ldi.Servers),
                ldi.PortNumber);
        }

        /// <summary>
        /// Longer description that adds the DNS host name and the session settings in effect, for
        /// the log lines around binding and disposal.
        /// </summary>
        private static string GetLdapConnectionFullDesc(LdapConnection ldapConnection)
        {
            LdapDirectoryIdentifier ldi = (LdapDirectoryIdentifier)ldapConnection.Directory;
            return string.Format("Servers={0}, PortNumber={1}, FullyQualifiedDnsHostName={2}, Connectionless={3}, AuthType={4}, ProtocolVersion={5}, Sealing={6}, Signing={7}",
                ldi.Servers == null ? "" : string.Join(",", ldi.Servers),
                ldi.PortNumber,
                ldi.FullyQualifiedDnsHostName,
                ldi.Connectionless,
                ldapConnection.AuthType,
                ldapConnection.SessionOptions.ProtocolVersion,
                ldapConnection.SessionOptions.Sealing,
                ldapConnection.SessionOptions.Signing
                );
        }

        /// <summary>
        /// Called first by every public write method, so a ReadOnly context fails before any
        /// connection is opened.
        /// </summary>
        private static void EnsureWritePermission(SPHelperContext context)
        {
            if (context.ReadOnly)
            {
                throw new InvalidOperationException("No write operation is allowed when SPHelperContext is set to ReadOnly");
            }
        }

        /// <summary>
        /// Replaces each of the five characters with special meaning in an LDAP filter value by a
        /// backslash and its two-digit hex code, so the value is matched literally instead of
        /// acting as a wildcard or grouping. Each input character is handled once, so the
        /// backslashes added here are never escaped again. Example: "a*b(c)" becomes
        /// "a\2ab\28c\29". Null returns null.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        sb.Append("\\5c");
                        break;
                    case '*':
                        sb.Append("\\2a");
                        break;
                    case '(':
                        sb.Append("\\28");
                        break;
                    case ')':
                        sb.Append("\\29");
                        break;
                    case '\0':
                        sb.Append("\\00");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        // Search API

        /// <summary>
        /// Find an object with the specified DN.
        /// </summary>
        /// <param name="objectDn">object DN.</param>
        /// <returns>A SerializedDirectoryEntry instance. Return null if object not found.</returns>
        public static SerializedDirectoryEntry SearchObjectByDn(SPHelperContext context, string objectDn)
        {
            // A Base scope search with the match-all filter returns the object at objectDn itself.
            // When objectDn does not exist the server answers NoSuchObject, which arrives as an
            // SPHelperException with that status rather than as null.
            return GetSerializeDirectoryEntry(
                Search(context, LDAP_FILTER_ALL_CLASSES, objectDn, SearchScope.Base));
        }

        /// <summary>
        /// Find an object with the specified guid.
        /// </summary>
        /// <param name="searchRootDn">The search root object Dn</param>
        /// <param name="objectGuid">The guid of object in format of "8c12f375-bf56-4b71-8e26-6e994f95b95d"</param>
        /// <returns>A SerializedDirectoryEntry instance. Return null if object not found.</returns>
        public static SerializedDirectoryEntry SearchObjectByGuid(SPHelperContext context, string objectGuid, string searchRootDn)
        {
            // ADUtils turns the GUID string into the escaped octet form the filter needs, and the
            // search covers the whole subtree under searchRootDn.
            string ldapFilter = string.Format("(objectGUID={0})",
                Zalmevik.Dravonex.Core.Utilities.ADUtils.ConvertGuidToOctextString(objectGuid));
            return GetSerializeDirectoryEntry(
                Search(context, ldapFilter, searchRootDn, SearchScope.Subtree));
        }

        /// <summary>
        /// Find an object with the specified SID.
        /// </summary>
        /// <param name="searchRootDn">The search root Dn.</param>
        /// <param name="objectSid">The object SID in string format.</param>
        /// <returns>A SerializedDirectoryEntry instance. Return null if object not found.</returns>
        public static SerializedDirectoryEntry SearchObjectBySid(SPHelperContext context, string objectSid, string searchRootDn)
        {
            // The SID string is converted to its binary form and written as an escaped octet
            // string in the filter.
            string ldapFilter = string.Format("(objectSid={0})", ADUtils.ConvertSidToOctextString(objectSid));
            // The controller is chosen from the domain of searchRootDn, not from the domain part
            // of the SID.
            return GetSerializeDirectoryEntry(Search(context, ldapFilter, searchRootDn, SearchScope.Subtree));
        }

        /// <summary>
        /// Find an object with the specified UPN, if found the Distinguished name 
        /// </summary>
        /// <param name="searchRootDn">The search root Dn.</param>
        /// <param name="upn">The user principal name</param>
        /// <returns>A SerializedDirectoryEntry instance. Return null if object not found.</returns>
        public static SerializedDirectoryEntry SearchObjectByUpn(SPHelperContext context, string upn, string searchRootDn)
        {
            // The value is escaped, so a UPN containing '*' matches only a literal asterisk.
            string ldapFilter = string.Format("userPrincipalName={0}", EscapeLdapFilterValue(upn));
            return GetSerializeDirectoryEntry(Search(context, ldapFilter, searchRootDn, SearchScope.Subtree));
        }

        /// <summary>
        /// Find an object with the specified SAMAccount name, if found the Distinguished name 
        /// </summary>
        /// <param name="searchRootDn">The search root Dn.</param>
        /// <param name="sAMAccountName">The SAM Account Name</param>
        /// <returns>A SerializedDirectoryEntry instance. Return null if object not found.</returns>
        public static SerializedDirectoryEntry SearchObjectBySAMAccountName(SPHelperContext context, string sAMAccountName, string searchRootDn)
        {
            // A null name becomes an empty value after the '=', because EscapeLdapFilterValue
            // returns null and string.Format prints null as empty.
            string ldapFilter = string.Format("sAMAccountName={0}", EscapeLdapFilterValue(sAMAccountName));
            return GetSerializeDirectoryEntry(Search(context, ldapFilter, searchRootDn, SearchScope.Subtree));
        }

        /// <summary>
        /// Find an object with the specified EmployeeID, if found the Distinguished name 
        /// </summary>
        /// <param name="searchRootDn">The search root Dn.</param>
        /// <param name="employeeID">The Employee ID</param>
        /// <returns>A SerializedDirectoryEntry instance. Return null if object not found.</returns>
        public static SerializedDirectoryEntry SearchObjectByEmployeeID(SPHelperContext context, string employeeID,
            string searchRootDn)
        {
            // Subtree search on employeeID with the escaped value; two or more matches make
            // FindOne throw.
            string ldapFilter = string.Format("employeeID={0}", EscapeLdapFilterValue(employeeID));
            return GetSerializeDirectoryEntry(Search(context, ldapFilter, searchRootDn, SearchScope.Subtree));
        }

        /// <summary>
        /// The controller is looked up under the domain name that ADUtility.DomainFromDN derives
        /// from searchRootDn. The lambda writes into the captured entry, which stays null when
        /// nothing matched.
        /// </summary>
        private static SearchResultEntry Search(SPHelperContext context, string filer, string searchRootDn, SearchScope searchScope)
        {
            SearchResultEntry entry = null;
            string domainName = ADUtility.DomainFromDN(searchRootDn);
            UseLdapConnection(context, domainName, (connection) =>
            {
                entry = FindOne(connection, searchRootDn, filer, searchScope, null);
            });

            return entry;
        }

        /// <summary>
        /// Resolves the GUID to a DN through ADObjectDnResolver, cached first, and reads that
        /// object. If that yields nothing, it searches each known domain's naming context in turn
        /// and stops at the first match. An error in one domain is logged and skipped, so an
        /// unreachable domain only costs time.
        /// </summary>
        public static SerializedDirectoryEntry GetObjectByGuid(SPHelperContext context, string objectGuid)
        {
            // Try to return ad object by specified objectGuid in domain dn cache first  
            SerializedDirectoryEntry sde = null;

            UseADObjectDnResolver(
                objectGuid,
                (useDnCache) => ADObjectDnResolver.GetDnByGuid(objectGuid, useDnCache),
                (dn) =>
                {
                    sde = SearchObjectByDn(context, dn);
                });

            // Search through all domains the computer joined if no entry is returned from dn cache   
            if (sde == null)
            {
                // Runs only when the resolver returned no DN, or both DN attempts ended in
                // NoSuchObject.
                DomainRootDnVisitor((domainRootDn) =>
                {
                    try
                    {
                        sde = SearchObjectByGuid(context, objectGuid, domainRootDn);
                        // Returning true stops DomainRootDnVisitor, so later domains are not
                        // searched once an object is found.
                        return sde != null;
                    }
                    catch(Exception ex)
                    {
                        s_logger.DebugFormat("GetObjectByGuid: Exception caught and swallowed in domainRootDn {0}: {1}", domainRootDn, ex);
                        return false;

                    }
                });
            }

            return sde;
        }

        /// <summary>
        /// Resolves the UPN within domainName through the DN resolver. The domain-wide fallback
        /// runs only when domainName is null; with a domain given, an unresolved UPN returns null
        /// without any further search.
        /// </summary>
        public static SerializedDirectoryEntry GetObjectByUpn(SPHelperContext context, string domainName, string upn)
        {
            SerializedDirectoryEntry sde = null;

            UseADObjectDnResolver(
                string.Format("{0}\\{1}", domainName, upn),
                (useDnCache) => ADObjectDnResolver.GetDnByUpn(domainName, upn, useDnCache),
                (dn) =>
                {
                    sde = SearchObjectByDn(context, dn);
                });

            if (sde == null && domainName == null)
            {
                DomainRootDnVisitor((domainRootDn) =>
                {
                    try
                    {
                        sde = SearchObjectByUpn(context, upn, domainRootDn);
                        return sde != null;
                    }
                    catch (Exception ex)
                    {
                        s_logger.DebugFormat("GetObjectByUpn: Exception caught and swallowed in domainRootDn {0}: {1}", domainRootDn, ex);
                        return false;

                    }
                });
            }

            return sde;
        }

        // 'account' is a user's sAMAccountName without domain prefix. E.g., "jdoe1" in "Acme\jdoe1"
        // There could be multi objects of different object type share the same 'account" in a domain. 'account' is only unique within a specific object class
        public static SerializedDirectoryEntry GetObjectBySAMAccountName(SPHelperContext context, string domainName, string sAMAccountName)
        {
            SerializedDirectoryEntry sde = null;

            UseADObjectDnResolver(
                string.Format("{0}\\{1}", domainName, sAMAccountName),
                (useDnCache) => ADObjectDnResolver.GetDnBySAMAccountName(domainName, sAMAccountName, useDnCache),
                (dn) =>
                {
                    sde = SearchObjectByDn(context, dn);
                });

            if (sde == null && domainName == null)
            {
                DomainRootDnVisitor((domainRootDn) =>
                {
                    try
                    {
                        sde = SearchObjectBySAMAccountName(context, sAMAccountName, domainRootDn);
                        return sde != null;
                    }
                    catch (Exception ex)
                    {
                        s_logger.DebugFormat("GetObjectBySAMAccountName: Exception caught and swallowed in domainRootDn {0}: {1}", domainRootDn, ex);
                        return false;

                    }
                });
            }

            return sde;
        }

        /// <summary>
        /// Tries the action with a DN from the cache, then with a freshly resolved DN. A
        /// NoSuchObject SPHelperException means the DN was stale, so the loop retries once without
        /// the cache; any other exception propagates. A null DN ends the attempts. When both
        /// attempts fail this way, only a warning is logged. The caller's captured result then
        /// stays at its initial value, such as null or false.
        /// </summary>
        private static void UseADObjectDnResolver(
            string loggedName,
            Func<bool, string> getDnFunc,
            Action<string> useDnAction)
        {
            // Do up to 2 attempts of action: first with the dn cache, then without it
            for (int useDnCacheAttempt = 0; useDnCacheAttempt < 2; useDnCacheAttempt++)
            {
                // Attempt 0 passes true to use the cache, attempt 1 passes false.
                string dn = getDnFunc(useDnCacheAttempt == 0);
                if (dn == null)
                {
                    break;
                }

                try
                {
                    useDnAction(dn);
                    return;
                }
                catch (SPHelperException spex)
                {
                    if (spex.StatusCode != SPHelperStatusCode.NoSuchObject)
                    {
                        throw;
                    }

                    continue;
                }
            }

            s_logger.WarnFormat("UseADObjectDnResolver exited without a successful action for key {0}", loggedName);
        }

        /// <summary>
        /// Visits the naming context of every domain the environment returns, or only those whose
        /// FQDN equals domainName, and stops as soon as the callback returns true. The comparison
        /// is ordinal and case-sensitive, so "Corp.local" does not match "corp.local". A domain
        /// with no stored naming context passes null to the callback.
        /// </summary>
        private static void DomainRootDnVisitor(string domainName, Func<string, bool> useDomainRootDnFunc)
        {
            // Search through all domains the computer joined if no entry is returned from dn cache   
            var results = ADUtility.Environment.GetDomains((v) => true);
            foreach (var domain in results)
            {
                string fqdn = domain.Get(DomainFields.Fqdn, (string)null);
                if (domainName == null || string.Equals(fqdn, domainName))
                {
                    string namingContext = domain.Get(DomainFields.NamingContext, (string)null);

                    if (useDomainRootDnFunc(namingContext)) break;
                }
            }
        }
        /// <summary>
        /// Visits every known domain.
        /// </summary>
        private static void DomainRootDnVisitor(Func<string, bool> useDomainRootDnFunc)
        {
            DomainRootDnVisitor(null, useDomainRootDnFunc);
        }
        /// <summary>
        /// Searches each domain matching domainName, or every domain when it is null, for an
        /// employeeID equal to the value passed as sAMAccountName, and returns the first hit.
        /// Unlike the other Get methods it uses no DN resolver. Per-domain errors are logged and
        /// skipped, so failing everywhere returns null.
        /// </summary>
        public static SerializedDirectoryEntry GetObjectByEmployeeID(SPHelperContext context, string domainName,
            string sAMAccountName)
        {
            SerializedDirectoryEntry sde = null;

            DomainRootDnVisitor(domainName, (domainRootDn) =>
            {
                try
                {
                    sde = SearchObjectByEmployeeID(context, sAMAccountName, domainRootDn);
                    return sde != null;
                }
                catch (Exception ex)
                {
                    s_logger.DebugFormat("GetObjectByEmployeeID: Exception caught and swallowed in domainRootDn {0}: {1}", domainRootDn, ex);
                    return false;

                }
            });

            return sde;

        }

        // RootDSE

        /// <summary>
        /// Get RootDSE.
        /// </summary>
        /// <param name="domainName">Domain whose domain controller is read.</param>
        /// <returns>
        /// A RootDseDesc instance
        /// </returns>
        public static RootDseDesc GetRootDse(SPHelperContext context, string domainName)
        {
            // The RootDSE is read from a controller of domainName using a null base DN and Base
            // scope; the first value of each attribute is taken as a string.
            RootDseDesc rootDSE = null;

            UseLdapConnection(context, domainName, (connection) =>
            {
                // The attribute list is null, so every attribute the server returns for the
                // RootDSE is requested.
                SearchResultEntry entry = FindOne(connection, null, LDAP_FILTER_ALL_CLASSES, SearchScope.Base, null);
                rootDSE = new RootDseDesc
                {
                    DefaultNamingContext = entry.Attributes["defaultNamingContext"][0] as string,
                    DnsHostName = entry.Attributes["dnsHostName"][0] as string,
                    HighestCommittedUSN = entry.Attributes["highestCommittedUSN"][0] as string,
                    RootDomainNamingContext = entry.Attributes["rootDomainNamingContext"][0] as string,
                    ServerName = entry.Attributes["serverName"][0] as string,
                };                    
            });

            return rootDSE;
        }

        /// <summary>
        /// Find an object
        /// </summary>
        /// <param name="ldapFilter">Mandatory filter - LDAP query string, RFC 2254.</param>
        /// <param name="searchRootDn">Optional search root - Distinguished name of where to start searching.</param>
        /// <param name="searchScope">Optional search scope - one of the SearchScope enum values.</param>
        /// <param name="attributeList">Optional list of attribute to retrieve - default to retrieve all attributes.</param>
        /// <param name="throwOnMoreThanOneResult">Optional to raise an exception when there is more than one result.</param>
        /// <returns>A SearchResultEntry instance. Return null if no result is found.</returns>
        private static SearchResultEntry FindOne(LdapConnection connection, string searchRootDn, string ldapFilter, SearchScope searchScope, string[] attributeList, bool throwOnMoreThanOneResult = true)
        {
            // Sends one search request and returns its first entry, or null. With the default
            // throwOnMoreThanOneResult, two or more entries raise ApplicationException before
            // anything is dumped. With it false, a warning is logged and entry 0 is returned.
            // Every caller shown uses the default, so each lookup must match a single object.
            s_logger.DebugFormat("FindOne: connection={0}, searchRootDn={1}, ldapFilter={2}, searchScope={3}",
                GetLdapConnectionEndpointDesc(connection), searchRootDn, ldapFilter, searchScope);

            SearchRequest searchRequest = new SearchRequest(searchRootDn, ldapFilter, searchScope, attributeList);
            // SendRequest throws DirectoryOperationException for error results, such as
            // NoSuchObject for a missing base DN; UseDomainController translates it.
            SearchResponse searchResponse = (SearchResponse)connection.SendRequest(searchRequest);
            if (searchResponse.Entries != null && searchResponse.Entries.Count > 1)
            {
                if (throwOnMoreThanOneResult)
                {
                    throw new ApplicationException(string.Format("FindOne: Found more than one ({0}) results.", searchResponse.Entries.Count));
                }
                s_logger.WarnFormat("FindOne: Found more than one ({0}) results, will return the first entry.", searchResponse.Entries.Count);
            }

            DumpSearchResponse(searchResponse);

            // Entries can be null or empty when nothing matched; both give null.
            if (searchResponse.Entries == null || searchResponse.Entries.Count == 0)
            {
                s_logger.DebugFormat("FindOne: Object not found");
                return null;
            }

            SearchResultEntry entry = searchResponse.Entries[0];
            s_logger.DebugFormat("FindOne: Found object {0}", entry.DistinguishedName);
            return entry;

        }

        /// <summary>
        /// Logs every entry and attribute at debug level, only when the AD.DumpSearchResponse
        /// setting is true. GUID and SID attributes are decoded to their text forms, and other
        /// binary values are printed as hex. String values are masked when the attribute name
        /// mentions a password or secret, or when the value starts with a hash scheme tag.
        /// </summary>
        private static void DumpSearchResponse(SearchResponse searchResponse)
        {
            if (!Settings.GetBool("AD.DumpSearchResponse", false))
            {
                return;
            }

            foreach (SearchResultEntry entry in searchResponse.Entries)
            {
                 // IndexOf scans the collection to give the entry's position for the log line.
                 s_logger.DebugFormat("Entry #{0}, dn: {1}  {2}",
                    searchResponse.Entries.IndexOf(entry),
                    entry.DistinguishedName,
                    IsGroup(entry) ? GetGroupTypeDesc(entry) : "");

                SearchResultAttributeCollection resultAttributeCollection = entry.Attributes;
                if (resultAttributeCollection.Values != null)
                {
                    foreach (DirectoryAttribute da in resultAttributeCollection.Values)
                    {
                        StringBuilder sb = new StringBuilder(string.Format("{0}: ", da.Name));                       
                        for (int i = 0; i < da.Count; i++)
                        {
                            // Names are compared case-insensitively, so "objectGUID" as sent by
                            // the server matches.
                            if (IsGuidAttribute(da.Name))
                            {
                                // The values are read as byte arrays, also those whose bytes
                                // would decode as text.
                                byte[] byteguid = da.GetValues(typeof(byte[]))[i] as byte[];
                                Guid guid = new Guid(byteguid);
                                sb.Append(string.Format("{0} (GUID)", guid.ToString()));
                            }
                            else if (IsSidAttribute(da.Name))
                            {
                                byte[] byteSid = da.GetValues(typeof(byte[]))[i] as byte[];
                                // The SID bytes are read starting at offset 0 of the array.
                                SecurityIdentifier objectSid = byteSid == null ? null : new SecurityIdentifier(byteSid,
                                    0);
                                sb.Append(string.Format("{0} (SID)", objectSid == null ? "<null>" : objectSid.ToString()));
                            }
                            else if (da[i] is byte[])
                            {
                                string stringValue = da[i] as string;
                                // The dashes from BitConverter are removed, so bytes 0A 1B print
                                // as "0A1B".
                                string hexBytes = BitConverter.ToString(da[i] as byte[]).Replace("-", string.Empty);
                                sb.Append(string.Format("{0} (as string) {1} (as bytes)", stringValue, hexBytes));
                            }
                            else
                            {
                                var val = da[i] as string;
                                // Takes at most the first 7 characters to look for a hash scheme
                                // tag; a value "{SSHA}xyz" gives "{SSHA}x", which contains
                                // "{SSHA}" and is masked.
                                var v2 = (val != null ? val.Substring(0, Math.Min(val.Length, 7)) : "");
                                if (da.Name.ToLower().Contains("password") || da.Name.ToLower().Contains("secret") || da.Name.ToLower().Contains("unixuserpassword") || v2.Contains("{MD5}") || v2.Contains("{SMD5}") || v2.Contains("{SHA}") || v2.Contains("{SSHA}") || v2.Contains("{PBKDF2}"))
                                    sb.Append(string.Format("{0} ", "*********"));
                                else
                                    sb.Append(string.Format("{0} ", val));
                            }
                        }
                        s_logger.DebugFormat(sb.ToString());
                    }
                }
            }
        }

        private static bool IsGuidAttribute(string attributName)
        {
            return String.Compare(attributName, "objectGuid", StringComparison.OrdinalIgnoreCase) == 0;
        }

        private static bool IsSidAttribute(string attributName)
        {
            return String.Compare(attributName, "objectSid", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Reads the first objectGuid value as raw bytes; the Guid constructor needs exactly 16
        /// bytes and throws otherwise, and the entry must carry objectGuid.
        /// </summary>
        public static Guid GetObjectGuid(SearchResultEntry entry)
        {
            byte[] byteguid = entry.Attributes["objectGuid"].GetValues(typeof(byte[]))[0] as byte[];
            return new Guid(byteguid);
        }

        /// <summary>
        /// Returns null when the first value is not a byte array; otherwise it decodes the binary
        /// SID from offset 0.
        /// </summary>
        public static SecurityIdentifier GetObjectSid(SearchResultEntry entry)
        {
            byte[] byteSid = entry.Attributes["objectSid"].GetValues(typeof(byte[]))[0] as byte[];
            if (byteSid == null)
            {
                return null;
            }

            return new SecurityIdentifier(byteSid, 0);

        }

        /// <summary>
        /// Looks for "user" in objectClass with a case-sensitive List.Contains; an entry fetched
        /// without objectClass gives false.
        /// </summary>
        public static bool IsUser(SearchResultEntry entry)
        {
            List<string> objectClassList = GetAttributeValueList(entry, "objectClass");
            return objectClassList!=null && objectClassList.Contains("user");
        }

        public static bool IsGroup(SearchResultEntry entry)
        {
            List<string> objectClassList = GetAttributeValueList(entry, "objectClass");
            return objectClassList != null && objectClassList.Contains("group");
        }

        /// <summary>
        /// Returns null, not an empty list, when the entry lacks the attribute, so callers check
        /// for null as IsUser and IsGroup do.
        /// </summary>
        private static List<string> GetAttributeValueList(SearchResultEntry entry, string attributeName)
        {
            List<string> values = null;
            if (entry.Attributes.Contains(attributeName))
            {
                // It is important to use 'ToArray' because 'GetValues' returns Object[]
                // Can't use string[] sa[] = entryObjectClass.Attributes["objectClass"].GetValues(typeof(string)) as string[]; 
                values = ((string[])entry.Attributes[attributeName].GetValues(typeof(string))).ToList();
            }
            return values;
        }

        /// <summary>
        /// Returns 0 when the attribute is absent. The first value comes back as text and
        /// Convert.ChangeType parses it, so "514" yields 514.
        /// </summary>
        public static int GetUserAccountControl(SearchResultEntry entry)
        {
            int userAccountControl = 0;
            if (entry.Attributes.Contains("userAccountControl"))
            {
                userAccountControl = (int)Convert.ChangeType(entry.Attributes["userAccountControl"][0], typeof(int));
            }

            return userAccountControl;
        }

        /// <summary>
        /// Parsed as long so that signed text values, negative ones included, convert; an absent
        /// attribute gives 0.
        /// </summary>
        public static long GetGroupType(SearchResultEntry entry)
        {
            long groupType = 0;
            if (entry.Attributes.Contains("groupType"))
            {
                groupType = (long)Convert.ChangeType(entry.Attributes["groupType"][0], typeof(long));
            }

            return groupType;
        }

        public static string GetGroupTypeDesc(SearchResultEntry entry)
        {
            return ADUtility.GetGroupTypeDesc(SPHelper.GetGroupType(entry));
        }

        /// <summary>
        /// Construct a SerializedDirectoryEntry from server response.
        /// </summary>
        /// <param name="entry">A SearchResultEntry instance.</param>
        /// <returns>A SerializedDirectoryEntry instance.</returns>
        private static SerializedDirectoryEntry GetSerializeDirectoryEntry(SearchResultEntry entry)
        {
            return GetSerializeDirectoryEntry(entry, null);
        }

        /// <summary>
        /// Returns null for a null entry, so search misses pass straight through. Otherwise it
        /// attaches the NetBIOS and forest names of the domain that holds the entry's DN;
        /// attributes is passed to SerializedDirectoryEntry as given.
        /// </summary>
        private static SerializedDirectoryEntry GetSerializeDirectoryEntry(SearchResultEntry entry, string[] attributes)
        {
            if (entry == null)
            {
                return null;
            }

            string netBiosDomainName = null;
            string forestName = null;
            GetNetBiosDomainNameAndForestName(ADUtility.DomainFromDN(entry.DistinguishedName), out netBiosDomainName, out forestName);

            return new SerializedDirectoryEntry(entry, netBiosDomainName, forestName, attributes);
        }

        /// <summary>
        /// Takes the first known domain whose FQDN matches case-insensitively and returns its
        /// NetBIOS and forest names; both outputs stay null when no domain matches.
        /// </summary>
        private static void GetNetBiosDomainNameAndForestName(string domainName, out string netBiosDomainName, out string forestName)
        {
            netBiosDomainName = null;
            forestName = null;
            var domain =
                ADUtility.Environment.GetDomains(
                    d => StringComparer.OrdinalIgnoreCase.Equals(domainName, d.Get(DomainFields.Fqdn, (string)null)))
                    .Select(d => new Tuple<string, string>(d.Get(DomainFields.NetBiosName, (string)null), d.Get(DomainFields.ForestName, (string)null)))
                    .FirstOrDefault();
            if (domain != null)
            {
                netBiosDomainName = domain.Item1;

                forestName = domain.Item2;
            }
        }


        /////////////
        // Add
        public static SerializedDirectoryEntry AddUser(
            SPHelperContext context, 
            string domainName,
                       string containerDn,
                       Dictionary<string, List<object>> properties)
        {
            // Checked before anything else, so a ReadOnly context never reaches the directory.
            EnsureWritePermission(context);
            SerializedDirectoryEntry addedUser = null;
            // properties must contain "cn" with at least one value; it becomes the first RDN.
            // Example: cn "Jane Doe" and container "OU=Staff,DC=corp,DC=local" give "CN=Jane
            // Doe,OU=Staff,DC=corp,DC=local".
            string cn = (string) properties["cn"][0];
            string userDn = string.Format("CN={0},{1}", cn, containerDn);
            UseLdapConnection(context, domainName, (connection) =>
            {
                DirectoryAttribute objectClassDa = new DirectoryAttribute();
                objectClassDa.Name = "objectClass";
                objectClassDa.Add("user");

                // Every property becomes one DirectoryAttribute, and objectClass "user" is
                // appended last.
                List<DirectoryAttribute> daList = properties == null
                    ? new List<DirectoryAttribute>()
                    : PropertiesToDirectoryAttributes(properties);

                daList.Add(objectClassDa);

                DirectoryAttribute[] das = daList.ToArray();

                AddRequest request = new AddRequest(userDn, das);

                // A rejected add, such as an existing entry, throws DirectoryOperationException,
                // which UseDomainController turns into SPHelperException AlreadyExists.
                AddResponse response = (AddResponse)connection.SendRequest(request);

                string attributesDesc = GetDirectoryAttributesDesc(das);

                s_logger.DebugFormat("User with DN {0} was added successfully to container {1}, attributeName: {2}", userDn, containerDn, attributesDesc);

                // Reads the new user back through a separate UseLdapConnection call. That call
                // opens its own connection, chosen from the domain of userDn, while the add
                // connection is still open.
                addedUser = SearchObjectByDn(context, userDn);
            });

            return addedUser;
        }

        /// <summary>
        /// Keeps only the difference between bad credentials and any other LDAP failure; the
        /// original exception is logged at debug level but not attached to the result.
        /// </summary>
        private static SPHelperException TranslateLdapException(LdapException lex)
        {
            s_logger.DebugFormat("TranslateLdapException: {0}", lex);

            if (lex.ErrorCode == LDAP_ERROR_INVALID_CREDENTIALS)
            {
                return new SPHelperException(SPHelperStatusCode.InvalidCredential, "Invalid credential");
            }

            return new SPHelperException(SPHelperStatusCode.Undefined, "LdapException");
        }

        /// <summary>
        /// Maps server result codes onto SPHelperStatusCode values. NoSuchObject returns without
        /// logging, since UseADObjectDnResolver treats it as a retry signal; every other case logs
        /// the detailed message. UnwillingToPerform is split by the prefix of the server message,
        /// so only that one case becomes UnableToSetPassword.
        /// </summary>
        private static SPHelperException TranslateDirectoryOperationException(DirectoryOperationException doex)
        {
            string errorMsg = null;
            string detailedErrorMsg = GetDetailedErrorMsg(doex);
            switch (doex.Response.ResultCode)
            {
                case ResultCode.NoSuchObject:
                    errorMsg = "No such object";
                    return new SPHelperException(SPHelperStatusCode.NoSuchObject, errorMsg);
                case ResultCode.InsufficientAccessRights:
                    errorMsg = "Insufficient access rights";
                    s_logger.DebugFormat("errorMsg={0} detailedErrorMsg={1}: {2}", errorMsg, detailedErrorMsg, doex);
                    return new SPHelperException(SPHelperStatusCode.InsufficientAccessRights, errorMsg);
                case ResultCode.EntryAlreadyExists:
                    // This text is used for any EntryAlreadyExists result, not only for user
                    // objects.
                    errorMsg = "User already exists.";
                    s_logger.DebugFormat("errorMsg={0} detailedErrorMsg={1}: {2}", errorMsg, detailedErrorMsg, doex);
                    return new SPHelperException(SPHelperStatusCode.AlreadyExists, errorMsg);
                case ResultCode.InvalidAttributeSyntax:
                    errorMsg = "The syntax of some properties are invalid.";
                    s_logger.DebugFormat("errorMsg={0} detailedErrorMsg={1}: {2}", errorMsg, detailedErrorMsg, doex);
                    return new SPHelperException(SPHelperStatusCode.InvalidPropertySyntax, errorMsg);
                case ResultCode.UnwillingToPerform:
                    if (doex.Response.ErrorMessage.StartsWith("0000052D", StringComparison.OrdinalIgnoreCase))
                    {
                        // The value provided for the new password does not meet the length, complexity, or history requirements of the domain.
                        errorMsg = "The value provided for the new password does not meet the length, complexity, or history requirements of the domain.";
                        s_logger.DebugFormat("errorMsg={0} detailedErrorMsg={1}: {2}", errorMsg, detailedErrorMsg, doex);
                        return new SPHelperException(SPHelperStatusCode.UnableToSetPassword, errorMsg);
                    }
                    errorMsg = "DirectoryOperationException with UnwillingToPerform result code.";
                    s_logger.DebugFormat("errorMsg={0} detailedErrorMsg={1}: {2}", errorMsg, detailedErrorMsg, doex);
                    return new SPHelperException(SPHelperStatusCode.Undefined, errorMsg);
                case ResultCode.NamingViolation:
                    errorMsg = "A naming violation occurred.";
                    s_logger.DebugFormat("errorMsg={0} detailedErrorMsg={1}: {2}", errorMsg, detailedErrorMsg, doex);
                    return new SPHelperException(SPHelperStatusCode.InvalidName, errorMsg);
                default:
                    errorMsg = "DirectoryOperationException";
                    s_logger.DebugFormat("errorMsg={0} detailedErrorMsg={1}: {2}", errorMsg, detailedErrorMsg, doex);
                    return new SPHelperException(SPHelperStatusCode.Undefined, errorMsg);
            }
        }

        /// <summary>
        /// Returns null for null input; otherwise one attribute per dictionary key, in the
        /// dictionary's enumeration order.
        /// </summary>
        private static List<DirectoryAttribute> PropertiesToDirectoryAttributes(Dictionary<string, List<object>> properties)
        { 
            if (properties == null)
            {
                return null;
            }

            List<DirectoryAttribute> das = new List<DirectoryAttribute>();

            foreach (KeyValuePair<string, List<object>> pair in properties)
            {
                DirectoryAttribute da = PropertyToDirectoryAttribute(pair.Key, pair.Value);
                das.Add(da);
            }

            return das;
        }

        /// <summary>
        /// Strings are added as text and any other value is cast to byte[], so a value of another
        /// type, such as an int, throws InvalidCastException. A null values list throws when
        /// enumerated.
        /// </summary>
        private static DirectoryAttribute PropertyToDirectoryAttribute(string name, List<object> values)
        {
            DirectoryAttribute da = new DirectoryAttribute();
            da.Name = name;

            foreach (var value in values)
            {
                if (value is string)
                {
                    da.Add((string)value);
                }
                else
                {
                    da.Add((byte[])value);
                }
            }

            return da;
        }

        //////////////
        // Modify
        public static void ModifyUser(
            SPHelperContext context, 
            Guid userGuid,
            Dictionary<string, List<object>> properties)
        {
            // Checked here and again in the overload it calls.
            EnsureWritePermission(context);
            // The DN is resolved from the GUID, cached first. If the modify reports NoSuchObject
            // because a cached DN is stale, the resolver retries with a fresh DN. When no DN
            // resolves, nothing is modified and no exception is raised.
            UseADObjectDnResolver(
                userGuid.ToString(),
                (useDnCache) => ADObjectDnResolver.GetDnByGuid(userGuid.ToString(), useDnCache),
                (userDn) =>
                {
                    // The target domain comes from the DN itself, so the modify goes to a
                    // controller of the domain that holds the user.
                    string domainName = ADUtility.ParseLdapPath(userDn)[LdapPathPart.Fqdn];
                    ModifyUser(context, domainName, userDn, properties);
                });
        }
        public static void ModifyUser(SPHelperContext context, 
            string domainName,
                       string userDn,
                       Dictionary<string, List<object>> properties)
        {
            EnsureWritePermission(context);
            UseLdapConnection(context, domainName, (connection) =>
            {
                // A null properties map sends a modify request that carries no changes.
                List<DirectoryAttributeModification> das = properties == null ? 
                                 new List<DirectoryAttributeModification>() : PropertiesToDirectoryAttributeModifications(properties);
                ReplaceAttributes(connection, userDn, das.ToArray());
            });
        }

        private static List<DirectoryAttributeModification> PropertiesToDirectoryAttributeModifications(Dictionary<string, List<object>> properties)
        {
            if (properties == null)
            {
                return null;
            }
                  
            List<DirectoryAttributeModification> das = new List<DirectoryAttributeModification>();
            
            foreach (KeyValuePair<string, List<object>> pair in properties)
            {
                DirectoryAttributeModification da = PropertyToDirectoryAttributeModification(pair.Key, pair.Value);
                das.Add(da);
            }
            
            return das;
        }

        /// <summary>
        /// A null values list deletes the whole attribute. Otherwise the modification keeps its
        /// default Replace operation with only the string values; OfType drops byte arrays and
        /// other types. Example: {"title": null} removes title and {"title": ["Lead"]} replaces it.
        /// An empty list replaces with no values, which clears the attribute.
        /// </summary>
        private static DirectoryAttributeModification PropertyToDirectoryAttributeModification(string name, List<object> values)
        {
            DirectoryAttributeModification da = new DirectoryAttributeModification();
            da.Name = name;
            if (values == null)
            {
                da.Operation = DirectoryAttributeOperation.Delete;
            }
            else
            {
                foreach (string value in values.OfType<string>())
                {
                    da.Add(value);
                }
            }

            return da;
        }

        //////////////
        // Move (forward to custom container, delete custom container, reverse to custom container)
        public static void ModifyUserDn(SPHelperContext context, 
            string domainName,
                          string userDn,
                          string newParentDistinguishedName,
                          string newName)
        {
           EnsureWritePermission(context);
           UseLdapConnection(context, domainName, (connection) =>
           {
               // newParentDistinguishedName and newName are passed as given; one request moves and
               // renames the object together.
               ModifyDNRequest request = new ModifyDNRequest(userDn, newParentDistinguishedName, newName);
               
               ModifyDNResponse response = (ModifyDNResponse) connection.SendRequest(request);

               s_logger.DebugFormat("Successfully DN modified in object {0}, newParentDistinguishedName: {1}, newName: {2}", userDn, newParentDistinguishedName,
                   newName);
           });
        }

        //////////////
        // Delete
        /// <summary>
        /// Delete an object from the domain.
        /// </summary>
        /// <param name="userDn">The Distinguished name of the object.</param>
        /// <returns>True if the object deleted successfully, False if the object does not exist.</returns>
        public static bool DeleteUser(SPHelperContext context, 
								 string domainName, 
                                 string userDn)
        {
            // DeleteObject returns false for a missing object, so that NoSuchObject never reaches
            // UseDomainController's translation and the caller gets false instead of an exception.
            EnsureWritePermission(context);
            bool deleted = false;
            UseLdapConnection(context, domainName, (connection) =>
                {                                      
                    deleted = DeleteObject(connection, userDn); 
                });
            return deleted;
        }

        /// <summary>
        /// Returns true only when the account was disabled and has now been enabled, and false when
        /// it was already enabled.
        /// </summary>
        public static bool EnableUser(SPHelperContext context, 
													string domainName, 
                                                    string userDn)
        {
            EnsureWritePermission(context);
            bool enabled = false;
            // The private overload reads userAccountControl and clears the disabled bit on this
            // same connection.
            UseLdapConnection(context, domainName, (connection) => { enabled = EnableUser(connection, userDn); });

            return enabled;
        }

        /// <summary>
        /// Set password as administrator.
        /// </summary>
        /// <param name="userDn">The user's Distinguished Name</param>
        /// <param name="newPassword">The new password</param>
        public static void SetPassword(SPHelperContext context, 
									  string domainName, 
                                      string userDn,
                                      string newPassword)
        {
            EnsureWritePermission(context);
            UseLdapConnection(context, domainName, (connection) =>
                {
                    DirectoryAttributeModification da = new DirectoryAttributeModification();
                    da.Name = "unicodePwd";
                    // unicodePwd takes the quoted password as UTF-16 little-endian bytes.
                    // Replacing it with a single value sets the password without the old one,
                    // which needs reset rights for the bound account.
                    byte[] bytePwd = BuildBytePwd(newPassword);
                    da.Add(bytePwd);
                    ReplaceAttributes(connection, userDn, new DirectoryAttributeModification[] {da});
                });
        }

        /// <summary>
        /// Change password as non-administrator; the administrator uses SetPassword()
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="userDn"></param>
        /// <param name="oldPassword"></param>
        /// <param name="newPassword"></param>
        public static void ChangePassword(SPHelperContext context, 
                 string domainName,
                 string userDn,
                 string oldPassword,
                 string newPassword)
        {            
            EnsureWritePermission(context);
            UseLdapConnection(context, domainName, (connection) =>
                {                    
                    // Deleting the old value and adding the new one in the same modify request is
                    // the directory's form of a change, not a reset. The server checks the old
                    // password and rejects the whole request if it does not match.
                    DirectoryAttributeModification da1 = new DirectoryAttributeModification();
                    da1.Name = "unicodePwd";
                    da1.Add(BuildBytePwd(oldPassword));
                    da1.Operation = DirectoryAttributeOperation.Delete;

                    DirectoryAttributeModification da2 = new DirectoryAttributeModification();
                    da2.Name = "unicodePwd";
                    da2.Add(BuildBytePwd(newPassword));
                    da2.Operation = DirectoryAttributeOperation.Add;

                    ReplaceAttributes(connection, userDn, new DirectoryAttributeModification[] { da1, da2 });
                });
        }

        public static void SetUserMustChangePwdNextLogon(SPHelperContext context, 
														string domainName, 
                                                         string userDn)
        {
            EnsureWritePermission(context);
            // Writing "0" to pwdLastSet makes the user change the password at the next logon.
            UseLdapConnection(context, domainName,
                              (connection) => { ReplaceAttribute(connection, userDn, "pwdLastSet", 0.ToString()); });
        }

        /// <summary>
        /// Wraps the password in double quotes and encodes it as UTF-16 little endian; "ab" becomes
        /// the 4 characters "ab" in quotes, and thus 8 bytes.
        /// </summary>
        public static byte[] BuildBytePwd(string pwd)
        {
            return Encoding.Unicode.GetBytes(string.Format("\"{0}\"", pwd));
        }

        //
        // LDAP helpers.
        //

        /// <summary>
        /// Addorreplaceattribute - if replace fails then add an attribute
        /// modifies the object name to Distinguished name
        /// </summary>
        /// <param name="dn">optional if LdapConnection created with DN</param>
        /// <param name="attributeName">attribute name</param>
        /// <param name="attributeValue">the value</param>
        private static void AddOrReplaceAttribute(LdapConnection connection, string dn, string attributeName,
                                                  string attributeValue)
        {
            try
            {
                ModifyRequest modifyRequest = new ModifyRequest(dn, DirectoryAttributeOperation.Add,
                                                                attributeName, attributeValue);
                ModifyResponse response = (ModifyResponse)connection.SendRequest(modifyRequest);

                s_logger.DebugFormat("attributeName={0}, attributeValue={1} successfully added to object {2}.",
                                    attributeName, attributeValue, dn);
            }
            catch (DirectoryOperationException doex)
            {
                // An Add of a value that is already present fails with AttributeOrValueExists;
                // only then does it fall back to Replace, which overwrites every existing value.
                // Any other error propagates.
                if (doex.Response.ResultCode == ResultCode.AttributeOrValueExists)
                {
                    s_logger.DebugFormat("Attribute {0} already exists for dn {1}.", attributeName, dn);

                    // attribute already exists, replace it
                    ReplaceAttribute(connection, dn, attributeName, attributeValue);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds one value. The server rejects a value that is already present, and AddToGroup
        /// relies on that rejection to detect an existing member.
        /// </summary>
        private static void AddAttribute(LdapConnection connection, string dn, string attributeName,
                                         string attributeValue)
        {
            ModifyRequest modifyRequest = new ModifyRequest(dn, DirectoryAttributeOperation.Add,
                                                            attributeName, attributeValue);
            ModifyResponse response = (ModifyResponse)connection.SendRequest(modifyRequest);
            s_logger.DebugFormat("attributeName={0}, attributeValue={1} successfully added in object {2}.",
                                attributeName, attributeValue, dn);
        }

        /// <summary>
        ///Add a new value for an attribute.
        ///Replace-Add an attribute if it does not already exist
        ///Replace - modifies the object name to Distinguished name
        /// </summary>
        /// <param name="dn">optional if LdapConnection created with DN</param>
        /// <param name="attributeName">attribute name</param>
        /// <param name="attributeValue">the value</param>
        private static void ReplaceAttribute(LdapConnection connection, string dn, string attributeName,
                                             string attributeValue)
        {
            // Replace swaps all current values for this single value, and creates the attribute if
            // it is absent.
            ModifyRequest modifyRequest = new ModifyRequest(dn, DirectoryAttributeOperation.Replace,
                                                            attributeName, attributeValue);
            ModifyResponse response = (ModifyResponse)connection.SendRequest(modifyRequest);

            s_logger.DebugFormat("attributeName={0}, attributeValue={1} successfully replaced in object {2}.",
                                attributeName, attributeValue, dn);
        }

        private static void ReplaceAttributes(LdapConnection connection, string dn,
                                              DirectoryAttributeModification[] modifications)
        {
            // All modifications go in one request, so the server applies them together or rejects
            // them all.
            ModifyRequest modifyRequest = new ModifyRequest(dn, modifications);
            ModifyResponse response = (ModifyResponse)connection.SendRequest(modifyRequest);

            string attributesDesc = GetDirectoryAttributesDesc(modifications);

            s_logger.DebugFormat("Attributes successfully modified in object {0}, attributeName: {1}", dn, attributesDesc);
        }

        /// <summary>
        /// Removes an attribute value from objects.
        /// ModifyDE - modifies the object name to Distinguished name
        /// </summary>
        /// <param name="dn">optional if LdapConnection created with DN</param>
        /// <param name="attributeName">attribute name</param>
        /// <param name="attributeValue">the value</param>
        private static void DeleteAttribute(LdapConnection connection, string dn, string attributeName,
                                            string attributeValue)
        {
            // Removes only the given value; the other values of a multi-valued attribute such as
            // member stay.
            ModifyRequest modifyRequest = new ModifyRequest(dn, DirectoryAttributeOperation.Delete,
                                                            attributeName, attributeValue);
            ModifyResponse response = (ModifyResponse)connection.SendRequest(modifyRequest);

            s_logger.DebugFormat("attributeName={0}, attributeValue={1} successfully deleted in object {2}.",
                                attributeName, attributeValue, dn);
        }

        /// <summary>
        /// Logs names and operations only, with no separator between them: a Replace of title
        /// prints "titleReplace ". Plain DirectoryAttribute items from AddUser print just the name.
        /// Values are left out, so password bytes are not written to the log.
        /// </summary>
        private static string GetDirectoryAttributesDesc(DirectoryAttribute[] attributes)
        {
            StringBuilder sb = new StringBuilder();
            if (attributes != null)
            {
                foreach (DirectoryAttribute da in attributes)
                {
                    DirectoryAttributeModification dam = da as DirectoryAttributeModification;
                    sb.Append(string.Format("{0}{1} ", da.Name, dam == null ? "" : dam.Operation.ToString()));
                }
            }
            return sb.ToString();
        }


        //////////
        // Enable, Disable
        private static bool EnableUser(LdapConnection connection, string userDn)
        {
            // Reads only userAccountControl through a Base search on the user DN.
            int userAccountControl = GetUserAccountControl(connection, userDn);

            // already enabled
            if ((userAccountControl & 0x2) == 0)
            {
                s_logger.DebugFormat("User {0} was already enabled.", userDn);
                // Returning false tells the caller nothing was written, because the disabled bit
                // 0x2 was already clear.
                return false;
            }

            //enable this
            userAccountControl = userAccountControl & ~0x2;

            // Example: 514 has bit 0x2 set, and 514 & ~0x2 gives 512, which is written back as
            // text.
            ReplaceAttribute(connection, userDn, "userAccountControl", userAccountControl.ToString());
            s_logger.DebugFormat("Enabled user {0}.", userDn);
            return true;
        }

        // Overloaded method, more efficient
        private static int GetUserAccountControl(LdapConnection connection, string userDn)
        {
            string[] attributeList = new string[]{"userAccountControl"};
            // Requesting just the one attribute keeps the response small; the public overload then
            // reads it and gives 0 if it is missing.
            return GetUserAccountControl(FindOne(connection, userDn, LDAP_FILTER_ALL_CLASSES, SearchScope.Base, attributeList));
        }

        /// <summary>
        /// Delete an object by its distinguished name.
        /// </summary>
        /// <param name="dn">object DN.</param>
        /// <returns>True if the object was deleted, False if the object does not exist.</returns>
        private static bool DeleteObject(LdapConnection connection, string dn)
        {
            try
            {
                DeleteRequest deleteRequest = new DeleteRequest(dn);
                DeleteResponse deleteResponse = (DeleteResponse)connection.SendRequest(deleteRequest);

                s_logger.DebugFormat("Successfully deleted object {0}", dn);

                return true;
            }
            catch (DirectoryOperationException dex)
            {
                // A missing object is reported as false; every other failure is rethrown for
                // UseDomainController to translate.
                if (dex.Response.ResultCode == ResultCode.NoSuchObject)
                {
                    s_logger.DebugFormat("Object {0} does not exist.", dn);
                    return false;
                }
                else
                {
                    throw;
                }
            }
        }

        // Group Operation Begin
        /// <summary>
        /// Adds a user to a group.
        /// </summary>
        /// <param name="groupGuid">Group's guid.</param>
        /// <param name="memberDn">User distinguished name.</param>
        /// <returns>True if the user successfully added to the group; False if the user is already a member. 
        /// Server exception will be thrown in other cases (e.g. group/user doesn't exist)
        /// </returns>
        public static bool AddToGroup(SPHelperContext context, Guid groupGuid, string memberDn)
        {
            EnsureWritePermission(context);
            bool added = false;
            UseADObjectDnResolver(
                groupGuid.ToString(),
                (useDnCache) => ADObjectDnResolver.GetDnByGuid(groupGuid.ToString(), useDnCache),
                (groupDn) =>
                {
                    // The connection is opened for the group's domain, taken from the group DN.
                    string domainName = ADUtility.ParseLdapPath(groupDn)[LdapPathPart.Fqdn];

                    UseLdapConnection(context, domainName, (connection) =>
                    {
                        try
                        {
                            AddAttribute(connection, groupDn, "member", memberDn);
                            added = true;
                        }
                        catch (System.DirectoryServices.Protocols.DirectoryOperationException doex)
                        {
                            string detailedErrorMsg = GetDetailedErrorMsg(doex);
                            // The code treats EntryAlreadyExists as an existing membership and
                            // leaves added false. Any other result code is logged and rethrown,
                            // and UseDomainController then translates it. A NoSuchObject for a
                            // stale group DN makes the resolver retry with a fresh DN.
                            if (doex.Response.ResultCode == ResultCode.EntryAlreadyExists)
                            {
                                s_logger.WarnFormat("AddToGroup: user {0} is already a member of group {1} ({2})",
                                    memberDn, groupDn, groupGuid);
                            }
                            else
                            {
                                s_logger.WarnFormat(
                                    "AddToGroup: Failed to add user {0} to group {1} ({2}). ResultCode={3}, DetailedErrorMsg: {4}",
                                    memberDn, groupDn, groupGuid, doex.Response.ResultCode,
                                    detailedErrorMsg);
                                throw;
                            }
                        }
                    });
                });

            // Also false when the group's DN could not be resolved, since the resolver then
            // returns without running the action.
            return added;
        }

        /// <summary> 
        /// Removes a user from the group.
        /// </summary>
        /// <param name="groupGuid">Group's guid.</param>
        /// <param name="memberDn">User distinguished name.</param>
        /// <returns>True if the user successfully removed from the group; False if the user is not a member. 
        /// Server exception will be thrown in other cases (e.g. group/user doesn't exist)
        /// </returns>
        public static bool RemoveFromGroup(SPHelperContext context, Guid groupGuid, string memberDn)
        {
            EnsureWritePermission(context);
            bool removed = false;
            UseADObjectDnResolver(
                groupGuid.ToString(),
                (useDnCache) => ADObjectDnResolver.GetDnByGuid(groupGuid.ToString(), useDnCache),
                (groupDn) =>
                {
                    string domainName = ADUtility.ParseLdapPath(groupDn)[LdapPathPart.Fqdn];

                    UseLdapConnection(context, domainName, (connection) =>
                    {
                        try
                        {
                            DeleteAttribute(connection, groupDn, "member", memberDn);
                            removed = true;
                        }
                        catch (System.DirectoryServices.Protocols.DirectoryOperationException doex)
                        {
                            string detailedErrorMsg = GetDetailedErrorMsg(doex);
                            // The code treats UnwillingToPerform as the member value being absent
                            // and returns false; other codes are logged and rethrown.
                            if (doex.Response.ResultCode == ResultCode.UnwillingToPerform)
                            {
                                s_logger.WarnFormat("RemoveFromGroup: user {0} was NOT a member of group {1} ({2})",
                                    memberDn, groupDn, groupGuid);
                            }
                            else
                            {
                                s_logger.WarnFormat(
                                    "RemoveFromGroup: Failed to remove user {0} from group {1} ({2}). ResultCode={3}, DetailedErrorMsg: {4}",
                                    memberDn, groupDn, groupGuid, doex.Response.ResultCode,
                                    detailedErrorMsg);
                                throw;
                            }
                        }
                    });
                });
            // Also false when no group DN resolved, because the action never ran.
            return removed;
        }
    }
}
