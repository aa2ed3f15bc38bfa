/*
 * Reads and changes Active Directory user accounts over LDAP. It opens a signed, bound connection
 * to a domain controller, reads the domain's default naming context, finds a user by
 * sAMAccountName or UPN, and then checks lockout, clears it, or writes the unicodePwd attribute.
 * UnlockAccountIfNeeded runs these steps in order: connection, naming context as the search base,
 * user lookup that asks for the computed account-control and lockoutTime attributes, lockout test,
 * then an optional unlock. The helpers throw plain Exceptions when an LDAP result is not Success,
 * and UnlockAccountIfNeeded turns any exception into a field of the DataEntity it returns.
 * ChangePassword and SetPassword expect an already bound connection and a DN, such as one from
 * GetUserDN.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;
using System.Text;
using log4net;
using Zalmevik.Dravonex.Data;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Common;
using Zalmevik.Server;
using Zalmevik.Server.Interface;

namespace Zalmevik.PV.Windows
{
    internal static class LDAPHelper
    {
        private static readonly ILog s_logger = LogManager.GetLogger("LDAPHelper");

        /// <summary>
        /// Attribute names requested by the user lookup in UnlockAccountIfNeeded and read by
        /// IsAccountLocked; lockoutTime is also the attribute UnlockAccount overwrites.
        /// </summary>
        private static readonly string COMPUTED_USER_ACCOUNT_CONTROL = @"msDS-User-Account-Control-Computed";
        private static readonly string LOCKOUT_TIME = @"lockoutTime";

        /// <summary>
        /// Bit tested against the computed account-control value to decide whether the account is
        /// locked.
        /// </summary>
        private const int UF_LOCKOUT = 0x0010;

        /// <summary>
        /// Returns a bound connection that the caller must dispose. If the domain controller lookup
        /// fails, the connection is opened against the bare domain name instead, and errors from
        /// Bind, such as bad credentials, propagate to the caller as exceptions.
        /// </summary>
        internal static LdapConnection GetLdapConnection(string domain, NetworkCredential credential)
        {
            string hostname = domain;
            try
            {
                // Asks for a domain controller that runs a KDC; the name it returns replaces the
                // domain name as the connection host.
                var dcInfo = SafeNativeMethods.DsGetDcName(null, domain, IntPtr.Zero, null, SafeNativeMethods.DcFlags.DS_KDC_REQUIRED, true);
                s_logger.DebugFormat("Domain = {0}, dcInfo server name = {1}, server address = {2}", domain, dcInfo.DomainControllerName, dcInfo.DomainControllerAddress);
                hostname = dcInfo.DomainControllerName;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // The lookup failure is only logged, so hostname keeps the domain value and
                // connecting still goes ahead.
                s_logger.DebugFormat("Failed to get kdc info on domain {0}, exception: {1}", domain, ex);
            }
            var connection = new LdapConnection(hostname);
            connection.Credential = credential;
            // Release builds always seal (encrypt) the session; only debug builds let a setting
            // turn it off, and that setting defaults to true.
            connection.SessionOptions.Sealing = ServerProxy.DebugBuild ? Settings.GetBool("Debug.CPS.Ldap.Sealing", true) : true;
            connection.SessionOptions.Signing = true;
            // Signing and sealing are set before Bind so that they apply to the bind itself and to
            // every later request on this connection.
            connection.Bind(credential);
            s_logger.DebugFormat("Got LDAP connection for {0}, connected server = {1}", domain, connection.SessionOptions.HostName);
            return connection;
        }

        /// <summary>
        /// Returns the defaultNamingContext value, not the rootDSE itself. A base-scope search with
        /// no distinguished name reads the rootDSE entry, and the first value of that attribute is
        /// returned as the search base for user lookups.
        /// </summary>
        internal static string GetRootDSE(DirectoryConnection conn)
        {
            SearchRequest searchRequest = new SearchRequest();
            searchRequest.Scope = SearchScope.Base;
            searchRequest.Attributes.Add("defaultNamingContext");
            SearchResponse response = (SearchResponse)conn.SendRequest(searchRequest);
            // A non-success result is logged and rethrown with the server's error message.
            if (response.ResultCode != ResultCode.Success)
            {
                s_logger.DebugFormat("Failed retrieving the naming context for the domain {0}, Exception:{1}",
                    conn.Directory.ToString(), response.ErrorMessage);
                throw new Exception(response.ErrorMessage);
            }
            SearchResultEntry searchResult = response.Entries[0];
            if (searchResult == null)
                throw new Exception("search empty: error");
            // Only the first value of the attribute is used.
            string defaultNamingContext = (string)searchResult.Attributes["defaultNamingContext"].GetValues(typeof(string))[0];
            s_logger.DebugFormat("defaultNamingContext = {0}", defaultNamingContext);

            return defaultNamingContext;
        }
        #region Search function
        /// <summary>
        /// Subtree search under searchDN that asks for at most one entry. It returns that entry, or
        /// null when nothing matches, and throws when the result code is not Success. A null
        /// attributes array leaves the request list empty, which asks the server for all user
        /// attributes.
        /// </summary>
        internal static SearchResultEntry GetADObject(DirectoryConnection conn, string filter, string searchDN, string[] attributes = null)
        {
            SearchRequest request = new SearchRequest();
            request.DistinguishedName = searchDN;
            request.Filter = filter;
            request.Scope = SearchScope.Subtree;
            request.SizeLimit = 1;
            if (attributes != null)
            {
                request.Attributes.AddRange(attributes);
            }
            s_logger.DebugFormat("Filter for GetADObject {0}", request.Filter);
            SearchResponse response = (SearchResponse)conn.SendRequest(request);
            if (response.ResultCode != ResultCode.Success)
            {
                s_logger.DebugFormat("Error rerieving ADObject {0}", response.ErrorMessage);
                throw new Exception(response.ErrorMessage);
            }
            if (response.Entries.Count > 0)
            {
                SearchResultEntry searchResult = response.Entries[0];
                s_logger.DebugFormat("ADObject found, dn = {0}", searchResult.DistinguishedName);
                return searchResult;
            }

            return null;
        }

        /// <summary>
        /// Returns null when no entry matches, rather than throwing like GetUserDN does.
        /// </summary>
        internal static string GetDN(DirectoryConnection conn, string filter, string searchDN)
        {
            SearchResultEntry searchResult = GetADObject(conn, filter, searchDN);
            if (searchResult == null) return null;
            return searchResult.DistinguishedName;
        }

        /// <summary>
        /// Escapes backslash, asterisk, parentheses and NUL as a backslash plus two hex digits, so
        /// a user name is matched literally and cannot change the filter's structure. For example,
        /// a*b(c) becomes a\2ab\28c\29. Null and empty input come back unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Tries sAMAccountName first and then userPrincipalName, and throws when neither search
        /// finds the user. A UPN whose Domain differs from domain (ignoring case) leaves adUserName
        /// empty, so the sAM search is skipped and only the full UPN string is searched.
        /// </summary>
        internal static SearchResultEntry GetUserObject(DirectoryConnection conn, string domain, string username, string searchDN, string[] attributes = null)
        {
            // search for user
            string adUserName = String.Empty;
            SearchResultEntry userObject = null;
            WindowsAccountHelper tmpWinAccount = new WindowsAccountHelper(domain, username);
            if (tmpWinAccount.IsUPN)
            {
                if (String.Equals(tmpWinAccount.Domain, domain, StringComparison.OrdinalIgnoreCase))
                    adUserName = tmpWinAccount.UserName;
            }
            else
            {
                adUserName = tmpWinAccount.UserName;
            }

            // adUserName is empty only in the UPN case with a different domain, or when the
            // helper's UserName is itself empty.
            if (!string.IsNullOrEmpty(adUserName))
            {
                string filter = String.Format("(&(objectCategory=person)(sAMAccountName={0}))", EscapeFilterValue(adUserName));
                s_logger.DebugFormat("GetUser by SAM account {0}", adUserName);
                userObject = GetADObject(conn, filter, searchDN, attributes);
            }
            // if UPN is passed in
            if ((userObject == null) && (tmpWinAccount.IsUPN == true))
            {
                string filter = String.Format("(&(objectCategory=person)(userPrincipalName={0}))", EscapeFilterValue(username));
                s_logger.DebugFormat("GetUser by UPN account {0}", username);
                userObject = GetADObject(conn, filter, searchDN, attributes);
            }
            // Throwing here means callers, including GetUserDN, can dereference the result without
            // a null check.
            if (userObject == null)
            {
                throw new Exception("Cannot find user");
            }
            return userObject;
        }

        internal static string GetUserDN(DirectoryConnection conn, string domain, string username, string searchDN)
        {
            return GetUserObject(conn, domain, username, searchDN).DistinguishedName;
        }
        #endregion

        #region Password change function
        /// <summary>
        /// Only ever raises the timeout, and only to a remaining time under one day. Example: with
        /// a 2-minute timeout and 5 minutes remaining, it becomes 5 minutes; with 30 seconds
        /// remaining, or two days remaining, it stays at 2 minutes.
        /// </summary>
        private static void SetConnectionTimeout(DirectoryConnection conn)
        {
            TimeSpan remaining = ProxyOperationContext.Current.RemainingTimeToRun;
            if (remaining > conn.Timeout && remaining < TimeSpan.FromDays(1))
                conn.Timeout = remaining;
        }
        /// <summary>
        /// Sends a single modify that deletes the old unicodePwd value and adds the new one, so the
        /// server checks the old password before accepting the new one. Any non-success result
        /// throws with the server's message.
        /// </summary>
        internal static void ChangePassword(DirectoryConnection conn, string userDN, string oldPassword, string newPassword)
        {
            // delete the old password and add the new one
            DirectoryAttributeModification delete = new DirectoryAttributeModification();
            delete.Name = "unicodePwd";
            delete.Add(GetPasswordData(oldPassword));
            delete.Operation = DirectoryAttributeOperation.Delete;

            DirectoryAttributeModification add = new DirectoryAttributeModification();
            add.Name = "unicodePwd";
            add.Add(GetPasswordData(newPassword));
            add.Operation = DirectoryAttributeOperation.Add;

            ModifyRequest request = new ModifyRequest(userDN, new DirectoryAttributeModification[] { delete, add });

            // The deadline-based timeout is applied only on this path; SetPassword sends with the
            // connection's current timeout.
            SetConnectionTimeout(conn);
            s_logger.DebugFormat("Sending request for changing password for user {0}, timeout = {1}", userDN, conn.Timeout);
            ModifyResponse response = (ModifyResponse)conn.SendRequest(request);
            s_logger.DebugFormat("Changed Password for user {0}, with resultcode {1}", userDN, response.ResultCode);
            if (response.ResultCode != ResultCode.Success)
            {
                throw new Exception(response.ErrorMessage);
            }
        }

        /// <summary>
        /// A single Replace on unicodePwd sets the password without supplying the old one, which
        /// relies on the bound account having the right to reset it.
        /// </summary>
        internal static void SetPassword(DirectoryConnection conn, string userDN, string newPassword)
        {
            DirectoryAttributeModification replace = new DirectoryAttributeModification()
            {
                Name = "unicodePwd",
                Operation = DirectoryAttributeOperation.Replace,
            };
            replace.Add(GetPasswordData(newPassword));

            ModifyRequest request = new ModifyRequest(userDN, new DirectoryAttributeModification[] { replace });

            s_logger.DebugFormat("Sending request for setting password for user {0}", userDN);

            ModifyResponse response = (ModifyResponse)conn.SendRequest(request);
            s_logger.DebugFormat("Set Password for user {0}, with resultcode {1}", userDN, response.ResultCode);
            if (response.ResultCode != ResultCode.Success)
            {
                throw new Exception(response.ErrorMessage);
            }
        }

        /// <summary>
        /// unicodePwd values must be the password wrapped in double quotes and encoded as UTF-16LE.
        /// Example: ab becomes "ab", which is 4 characters and so 8 bytes.
        /// </summary>
        internal static byte[] GetPasswordData(string password)
        {
            string formattedPassword = string.Format("\"{0}\"", password);
            return Encoding.Unicode.GetBytes(formattedPassword);
        }
        #endregion

        /// <summary>
        /// Clears the lockout by replacing lockoutTime with "0". The cast means a
        /// DirectoryConnection that is not an LdapConnection throws InvalidCastException. Both
        /// catch blocks only log and rethrow, so the caller still sees the original exception.
        /// </summary>
        private static void UnlockAccount(DirectoryConnection connection, string userDN)
        {
            var addition = new DirectoryAttributeModification();
            addition.Name = LOCKOUT_TIME;
            addition.Add("0");
            addition.Operation = DirectoryAttributeOperation.Replace;

            ModifyRequest request = new ModifyRequest(userDN, new DirectoryAttributeModification[] { addition });
            try
            {
                DirectoryResponse response = ((LdapConnection)connection).SendRequest(request);
                if (response.ResultCode != ResultCode.Success)
                {
                    s_logger.DebugFormat("Failed to modify lockoutTime of DN[{0}] to unlock the account: {1}", userDN, response.ErrorMessage);
                    throw new Exception(response.ErrorMessage);
                }
            }
            catch (DirectoryOperationException e)
            {
                s_logger.DebugFormat("DirectoryOperationException error code = {0}, message = {1}", e.Response.ResultCode, e.Response.ErrorMessage);
                s_logger.DebugFormat("Exception = {0}", e);
                throw;
            }
            catch (Exception e)
            {
                s_logger.DebugFormat("Exception[{0}]: {1}", e.HResult, e);
                throw;
            }
        }

        /// <summary>
        /// AccountUnlocked starts as false and is set to true only after UnlockAccount returns.
        /// IsAccountLocked is set only when the lookup succeeds, and LockoutTime only when the
        /// account is locked. Any exception, whether from connecting, searching or unlocking, is
        /// caught and stored in the Exception field instead of being thrown.
        /// </summary>
        internal static DataEntity UnlockAccountIfNeeded(string adminDomain, string admin, string adminPassword, string userDomain, string user, bool unlockWhenLocked)
        {
            DataEntity result = new DataEntity();
            result.Set(AccountUnlockFields.AccountUnlocked, false);
            var credential = new NetworkCredential(admin, adminPassword, adminDomain);
            try
            {
                // The using block disposes the connection on every path, including when an
                // exception goes to the catch below.
                using (var ldap = LDAPHelper.GetLdapConnection(userDomain, credential))
                {
                    // The naming context is the base of the subtree search, so the whole domain
                    // partition is searched for the user.
                    string searchDN = LDAPHelper.GetRootDSE(ldap);
                    SearchResultEntry userObject = LDAPHelper.GetUserObject(ldap, userDomain, user, searchDN, new string[] { COMPUTED_USER_ACCOUNT_CONTROL, LOCKOUT_TIME });
                    string userDN = userObject.DistinguishedName;
                    DateTime? lockoutTime;
                    bool isLocked = IsAccountLocked(userObject, out lockoutTime);
                    result.Set(AccountUnlockFields.IsAccountLocked, isLocked);
                    s_logger.DebugFormat("{0}\\{1} is {2}", userDomain, user, isLocked ? "locked" : "not locked");
                    if (isLocked)
                    {
                        result.Set(AccountUnlockFields.LockoutTime, lockoutTime);

                        if (unlockWhenLocked)
                        {
                            UnlockAccount(ldap, userDN);
                            s_logger.DebugFormat("{0}\\{1} is successfully unlocked", userDomain, user);
                            result.Set(AccountUnlockFields.AccountUnlocked, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.DebugFormat("Exception[{0}]: {1}", ex.HResult, ex);
                result.Set(AccountUnlockFields.Exception, Service.ConvertDomainAdministrativeAccountException(ex));
            }

            return result;
        }

        /// <summary>
        /// Convenience form that unlocks the account when it is found locked.
        /// </summary>
        internal static DataEntity UnlockAccountIfNeeded(string adminDomain, string admin, string adminPassword, string userDomain, string user)
        {
            return UnlockAccountIfNeeded(adminDomain, admin, adminPassword, userDomain, user, true);
        }

        /// <summary>
        /// Read-only form: it reports lock state and lockout time but never modifies the account.
        /// </summary>
        internal static DataEntity IsAccountLocked(string adminDomain, string admin, string adminPassword, string userDomain, string user)
        {
            return UnlockAccountIfNeeded(adminDomain, admin, adminPassword, userDomain, user, false);
        }

        /// <summary>
        /// Returns true only when the attribute is present with exactly one value that parses as a
        /// long. In every other case the out value is 0 and the method returns false.
        /// </summary>
        private static bool ReadLongAttribute(SearchResultAttributeCollection attributes, string key, out long value)
        {
            DirectoryAttribute attribute = attributes[key];
            if (attribute != null)
            {
                object[] values = attribute.GetValues(typeof(string));
                long lValue;
                if (values.Length == 1 && long.TryParse(values[0] as string, out lValue))
                {
                    value = lValue;
                    return true;
                }
            }
            value = 0L;
            return false;
        }

        /// <summary>
        /// Throws, rather than reporting "not locked", when the computed account-control attribute
        /// cannot be read. lockoutTime stays null unless the account is locked and its lockoutTime
        /// attribute is positive.
        /// </summary>
        private static bool IsAccountLocked(SearchResultEntry userObject, out DateTime? lockoutTime)
        {
            lockoutTime = null;
            long attrValue;
            if (ReadLongAttribute(userObject.Attributes, COMPUTED_USER_ACCOUNT_CONTROL, out attrValue))
            {
                // Example: 0x210 & 0x10 gives 0x10, so the account is locked; 0x200 & 0x10 gives
                // 0, so it is not.
                bool isLocked = (attrValue & UF_LOCKOUT) == UF_LOCKOUT;
                s_logger.DebugFormat("User DN = {0}, computedUserAccountControl = {1}, Account Locked = {2}", userObject.DistinguishedName, attrValue, isLocked);
                if (isLocked)
                {
                    long lockOutTimeAttrValue;
                    if (ReadLongAttribute(userObject.Attributes, LOCKOUT_TIME, out lockOutTimeAttrValue) && lockOutTimeAttrValue > 0)
                    {
                        // lockoutTime is a Windows FILETIME, counted in 100-nanosecond ticks since
                        // 1601 UTC, so it is converted as UTC.
                        lockoutTime = DateTime.FromFileTimeUtc(lockOutTimeAttrValue);
                    }
                }
                return isLocked;
            }
            else
            {
                string message = string.Format("Failed to detect if user[{0}] is locked", userObject.DistinguishedName);
                s_logger.Debug(message);
                throw new Exception(message);
            }
        }
    }
}
