/*
 * Wraps Active Directory user lookups for the proxy. It fills group and password-expiry data into
 * a SerializedDirectoryEntry, checks whether an account can currently sign in, and authenticates a
 * user name and password. Each flow first locates the user by LDAP path, name or descriptor. It
 * then binds a DirectoryEntry or PrincipalContext to the DC and domain parsed from the object's
 * path and reads attributes through other ADHelper helpers. Password expiry travels as a Windows
 * file time in which long.MaxValue means never expires, and callers map that to DateTime.MaxValue.
 * Account problems come back as Win32 error codes in result objects, while
 * ValidateUserEnabledHelper and the group fill can rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.Protocols;
using System.Runtime.InteropServices;

using Zalmevik.Cloud.Core.Interfaces;

using Zalmevik.Dravonex.Core;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Core.WindowsApi;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;

using log4net;
using Zalmevik.Garratia.DirectoryServices;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static partial class ADHelper
    {
        /// <summary>
        /// HRESULT values as carried in COMException.ErrorCode from ADSI calls. The unchecked casts
        /// turn the 0x8007xxxx literals into the negative int that ErrorCode holds. The catch
        /// blocks below compare ErrorCode with LDAP_NO_SUCH_ATTRIBUTE to tell a likely permission
        /// gap from other directory failures.
        /// </summary>
        private const int LDAP_INVALID_CREDENTIALS = unchecked((int)0x8007052E);

        private const int LDAP_NO_SUCH_ATTRIBUTE = unchecked((int)0x8007200A); // ERROR_DS_NO_ATTRIBUTE_OR_VALUE

        private const int LDAP_OBJECT_CLASS_VIOLATION = unchecked((int)0x80072014);
        private const int LDAP_PROTOCOL_ERROR = unchecked((int)0x80072021);
        private const int LDAP_AUTH_UNKNOWN = unchecked((int)0x8007202A);
        private const int LDAP_REFERRAL = unchecked((int)0x8007202B); // ERROR_DS_REFERRAL
        private const int LDAP_CONSTRAINT_VIOLATION = unchecked((int)0x8007202F);
        private const int LDAP_NO_SUCH_OBJECT = unchecked((int)0x80072030);
        private const int LDAP_INVALID_DN_SYNTAX = unchecked((int)0x80072032);
        private const int LDAP_UNWILLING_TO_PERFORM = unchecked((int)0x80072035);
        private const int LDAP_SERVER_DOWN = unchecked((int)0x8007203a);

        // AD attribute constants
        // Keep these alphabetized!!
        private const string ATTR_accountExpires = "accountExpires";
        private const string ATTR_attributeSyntax = "attributeSyntax";
        private const string ATTR_configurationNamingContext = "configurationNamingContext";
        private const string ATTR_defaultNamingContext = "defaultNamingContext";
        private const string ATTR_directReports = "directReports";
        public const string ATTR_distinguishedName = "distinguishedName";
        private const string ATTR_dnsHostName = "dnsHostName";
        private const string ATTR_domainControllerFunctionality = "domainControllerFunctionality";
        private const string ATTR_groupType = "groupType";
        private const string ATTR_highestCommittedUSN = "highestCommittedUSN";
        private const string ATTR_isGlobalCatalogReady = "isGlobalCatalogReady";
        private const string ATTR_lockoutDuration = "lockoutDuration";
        private const string ATTR_lockoutTime = "lockoutTime";
        private const string ATTR_logonHours = "logonHours";
        private const string ATTR_maxPwdAge = "maxPwdAge";
        private const string ATTR_memberOf = "memberOf";
        private const string ATTR_member = "member";
        /// <summary>
        /// AD uses this prefix for ranged retrieval of large multi-valued attributes, followed by
        /// the low and high bounds of the requested slice of the member list.
        /// </summary>
        public const string ATTR_memberRangePrefix = "member;range=";
        /// <summary>
        /// The two msDS-...Computed attributes are constructed attributes that the DC computes only
        /// on request. That is why the code asks for them through RefreshCache instead of expecting
        /// them in a plain search result.
        /// </summary>
        private const string ATTR_msDS_User_Account_Control_Computed = "msDS-User-Account-Control-Computed";
        private const string ATTR_msDS_UserPasswordExpiryTimeComputed = "msDS-UserPasswordExpiryTimeComputed";
        private const string ATTR_name = "name";
        private const string ATTR_nETBIOSName = "nETBIOSName";
        private const string ATTR_objectClass = "objectClass";
        private const string ATTR_objectGuid = "objectGuid";
        public const string ATTR_objectSid = "objectSid";
        private const string ATTR_primaryGroupID = "primaryGroupID";
        private const string ATTR_pwdLastSet = "pwdLastSet";
        private const string ATTR_rootDomainNamingContext = "rootDomainNamingContext";
        private const string ATTR_sAMAccountName = "sAMAccountName";
        private const string ATTR_schemaNamingContext = "schemaNamingContext";
        private const string ATTR_serverName = "serverName";
        private const string ATTR_supportedCapabilities = "supportedCapabilities";
        private const string ATTR_supportedControl = "supportedControl";
        private const string ATTR_userAccountControl = "userAccountControl";
        private const string ATTR_userPrincipalName = "userPrincipalName";
        private const string ATTR_uPNSuffixes = "uPNSuffixes";
        private const string ATTR_uSNChanged = "uSNChanged";

        /// <summary>
        /// Adds group data to a user or computer entry in place and returns the same instance.
        /// GroupObjectGuids gets one JSON string per group GUID. memberOf becomes the union of the
        /// entry's own memberOf (when the lookup mode allows it) and the group DNs found through
        /// the principal context. With no usable identifier, or no matching principal, the entry
        /// comes back without these additions.
        /// </summary>
        public static SerializedDirectoryEntry FillCrammedGroupList(SerializedDirectoryEntry userObject)
        {
            // The work runs inside a lambda passed to LintBall's Drop under the
            // CrammedGroups/FillCrammedGroupList label, and Drop's return value is what the method
            // returns.
            return LintBall.Build("ADHelper").Get("CrammedGroups/FillCrammedGroupList").Drop(() =>
            {
                try
                {
                    s_logger.DebugFormat("Getting crammed group list for: {0}", userObject.Path);

                    // Cancellation is checked once, before any directory call. An
                    // OperationCanceledException from here goes through the filtered catch below
                    // like any other exception.
                    ProxyOperationContext.Current.CancellationToken.ThrowIfCancellationRequested();

                    string identity = null;
                    var identityType = IdentityType.SamAccountName;

                    // sAMAccountName is preferred. Only when it is missing or has no values does
                    // the lookup switch to userPrincipalName, and identityType switches with it so
                    // FindByIdentity reads the string as the right name form.
                    identity = userObject.Properties.ContainsKey(ADHelper.ATTR_sAMAccountName) ? userObject.Properties[ADHelper.ATTR_sAMAccountName].FirstOrDefault() : null;
                    if (identity == null)
                    {
                        identityType = IdentityType.UserPrincipalName;
                        identity = userObject.Properties.ContainsKey(ADHelper.ATTR_userPrincipalName) ? userObject.Properties[ADHelper.ATTR_userPrincipalName].FirstOrDefault() : null;
                    }

                    // With neither identifier the failure is only logged, and the entry reaches
                    // the final return unchanged.
                    if (identity == null)
                    {
                        s_logger.Error("Getting user groups failed, properties sAMAccountName and userPrincipalName were not found");
                    }
                    else
                    {
                        // The entry's LDAP path supplies both the DC to bind to and the domain
                        // FQDN, so the principal lookup runs against the server named in this
                        // entry's path.
                        var adPathParts = ADUtility.ParseLdapPath(userObject.Path);
                        string server = adPathParts[LdapPathPart.Server];
                        string domain = adPathParts[LdapPathPart.Fqdn];

                        var domainInfo = GetDomainByFqdn(domain);
                        // The naming context from the domain info is used here only in the debug
                        // log below.
                        var domainNamingContext = domainInfo.Get(DomainFields.NamingContext, (string)null);

                        using (var principalContext = GetPrincipalContext(domainInfo, server))
                        {
                            s_logger.DebugFormat("Looking for user {0} in domain {1} by DC {2} with domainNamingContext {3}", identity, domain, principalContext.ConnectedServer, domainNamingContext);

                            // A user principal is tried first and a computer principal only if
                            // that finds nothing, so machine accounts go through the same path.
                            AuthenticablePrincipal userObjectSearchResult = UserPrincipal.FindByIdentity(principalContext, identityType, identity);

                            if (userObjectSearchResult == null)
                            {
                                userObjectSearchResult = ComputerPrincipal.FindByIdentity(principalContext, identityType, identity);
                            }

                            // The using statement covers either principal type and accepts null.
                            // The null case is handled just below by returning the entry without
                            // group data.
                            using (var user = userObjectSearchResult)
                            {
                                if (user == null)
                                {
                                    s_logger.WarnFormat("Unable to FindByIdentity");
                                    return userObject;
                                }

                                List<Guid> groupGuids;
                                List<string> groupDns;
                                // Both lists come back through out parameters and either may be
                                // null. A null GUID list leaves any existing GroupObjectGuids
                                // value in place rather than clearing it.
                                GetUserOrComputerGroupDnAndObjectIds(user, out groupGuids, out groupDns);

                                if (groupGuids != null)
                                {
                                    // A non-null GUID list replaces whatever GroupObjectGuids held
                                    // before.
                                    userObject.Properties[CustomSerializedDirectoryEntryProperties.GroupObjectGuids] = ConvertListToSerializedDataEntityList(groupGuids);
                                }

                                // The lookup mode decides whether the directory's own memberOf
                                // values seed the merged list, and whether memberOf is dropped at
                                // the end when DN expansion is skipped.
                                var groupsLookupMode = GetGroupsLookupMode();
                                if (groupDns != null && groupDns.Count > 0)
                                {
                                    // In PartitionOnly and SpecifiedDCsOnly modes the existing
                                    // memberOf is ignored, so the result holds only the DNs found
                                    // through the principal. Other modes start from the entry's
                                    // memberOf and add to it.
                                    var memberOf = (userObject.Properties.ContainsKey(ADHelper.ATTR_memberOf) && groupsLookupMode != GroupsLookupMode.PartitionOnly && groupsLookupMode != GroupsLookupMode.SpecifiedDCsOnly)
                                        ? userObject.Properties[ADHelper.ATTR_memberOf]
                                        : Enumerable.Empty<string>();

                                    var directoryGroupMemberships = new List<string>(memberOf);

                                    // The merge compares DNs ignoring case and keeps the first
                                    // spelling seen. Example: memberOf [CN=A, CN=B] and groupDns
                                    // [cn=a, CN=C] give [CN=A, CN=B, CN=C]. Three exceeds the two
                                    // found DNs, so the log below names CN=B as present in
                                    // memberOf but not found.
                                    foreach (var dsGroupDn in groupDns)
                                    {
                                        if (!directoryGroupMemberships.Contains(dsGroupDn, StringComparer.OrdinalIgnoreCase))
                                        {
                                            directoryGroupMemberships.Add(dsGroupDn);
                                        }
                                    }

                                    userObject.Properties[ADHelper.ATTR_memberOf] = directoryGroupMemberships;
                                    // A larger count means memberOf contributed entries beyond the
                                    // found DNs. The Except call lists the memberOf values that
                                    // were not among them.
                                    if (directoryGroupMemberships.Count > groupDns.Count)
                                    {
                                        s_logger.InfoFormat("memberOf in {0} has more groups than we can find: {1}",
                                            userObject.Path, String.Join(",", directoryGroupMemberships.Except(groupDns, StringComparer.OrdinalIgnoreCase)));
                                    }
                                }

                                /*
                                 * Remove memberOf attribute if DN expansion is skipped.
                                 * This works for partition only and for specified DCs only cases.
                                 */
                                if (Settings.SkipDnExpansionForTokenGroups && userObject.Properties.ContainsKey(ADHelper.ATTR_memberOf) &&
                                    (groupsLookupMode == GroupsLookupMode.PartitionOnly || groupsLookupMode == GroupsLookupMode.SpecifiedDCsOnly))
                                {
                                    // This removal runs after the merge, so in these two modes
                                    // with SkipDnExpansionForTokenGroups set the entry leaves with
                                    // no memberOf at all, even one written just above.
                                    // GroupObjectGuids is kept.
                                    userObject.Properties.Remove(ADHelper.ATTR_memberOf);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex) when (Settings.GetBool("AD.RequireCrammedGroupList", true))
                {
                    // Ensure we log here, but also rethrow that exception so that the caller can handle it.
                    s_logger.WarnFormat("Getting user groups failed due to an exception: {0}", ex);
                    // The filter is evaluated for every exception type. While
                    // AD.RequireCrammedGroupList is true (the default when unset), COM,
                    // DC-not-found and cancellation errors are also logged and rethrown here. The
                    // specific handlers below run only when the setting is false, and the method
                    // then returns the entry with whatever was filled before the failure.
                    throw;
                }
                catch (COMException comEx)
                {
                    // ERROR_DS_NO_ATTRIBUTE_OR_VALUE while reading groups is logged as a likely
                    // permission problem, and every other COM error gets the generic message. Both
                    // are swallowed.
                    if (comEx.ErrorCode == ADHelper.LDAP_NO_SUCH_ATTRIBUTE)
                    {
                        s_logger.ErrorFormat("Likely AD permission issue - Getting user groups failed due to a COM exception: {0}", comEx);
                    }
                    else
                    {
                        s_logger.ErrorFormat("Getting user groups failed due to a COM exception (check AD permissions): {0}", comEx);
                    }
                }
                catch (DomainControllerNotFoundException dcnfe)
                {
                    s_logger.ErrorFormat("Cannot find domain controller: {0}", dcnfe);
                }
                catch (OperationCanceledException ex)
                {
                    s_logger.WarnFormat("OperationCanceledException caught: {0}", ex);
                }
                catch (System.Exception ex)
                {
                    // Ensure we log here, but only swallow exception if the AD.RequireCrammedGroupList setting is false
                    s_logger.Error("Getting user groups failed due to an exception: " + ex);
                }

                // Every normal return hands back the instance that was passed in, possibly only
                // partly updated.
                return userObject;
            });
        }

        /// <summary>
        /// Serializes each GUID, in input order, as a DataEntity with a single Guid field turned
        /// into a JSON string. A null list yields null with a warning, and an empty list yields an
        /// empty list.
        /// </summary>
        private static List<string> ConvertListToSerializedDataEntityList(IList<Guid> groupGuids)
        {
            if (groupGuids == null)
            {
                s_logger.WarnFormat("Group guids list is null");
                return null;
            }

            var groupsGuidList = new List<string>(groupGuids.Count);
            foreach (var guid in groupGuids)
            {
                // A fresh DataEntity per GUID keeps each serialized string to exactly one field.
                var temp = new DataEntity();
                temp.Set("Guid", guid);
                var serialized = JsonConvert.SerializeObject(temp);
                groupsGuidList.Add(serialized);
            }
            return groupsGuidList;
        }

        /// <summary>
        /// Looks the user up again on a DC picked by two predicates. It writes the computed
        /// password-expiry file time, plus the unlock time when the account is locked, into the
        /// serialized entry. Null input returns null. Any failure is logged, and the entry is
        /// returned with whatever was written before it.
        /// </summary>
        public static SerializedDirectoryEntry FillPasswordExpiryDateAndAccountUnlockTime(SerializedDirectoryEntry userObject)
        {
            if (userObject == null)
            {
                return null;
            }

            // The path is parsed once, and its FQDN, server and object name feed the DC filters
            // and the entry lookup below.
            var userPathParts = ADUtility.ParseLdapPath(userObject.Path);

            try
            {
                // The first predicate limits candidates to DCs of the user's domain, and the
                // second matches the DC named in the path. ThrowOnNoDC is passed, and any
                // exception from the lookup or the callback is caught below.
                ADHelper.UseDirectoryEntry(
                    (dcInfo) =>
                    {
                        // the user must be in the specified domain
                        return ADHelper.IsDomainControllerInDomain(dcInfo, userPathParts[LdapPathPart.Fqdn]);
                    },
                    (dcInfo) =>
                    {
                        // the specified DC must be the user's operative DC
                        return ADHelper.IsDomainController(dcInfo, userPathParts[LdapPathPart.Server]);
                    },
                    DCSelectionOption.ThrowOnNoDC,
                    userPathParts[LdapPathPart.ObjectName],
                    (entry) =>
                    {
                        // The expiry is stored as the decimal string of a file time. long.MaxValue
                        // means the password does not expire, and 0 means it must be changed at
                        // the next logon, as produced by GetPasswordExpiryFileTime.
                        var fileTime = ADHelper.GetPasswordExpiryFileTime(entry);
                        userObject.Properties[ADHelper.ATTR_msDS_UserPasswordExpiryTimeComputed] = new List<string>(new[] { fileTime.ToString() });

                        long unlockTime;
                        if (ADHelper.IsAccountLocked(entry, out unlockTime))
                        {
                            // Written only when IsAccountLocked reports a lock. Otherwise any
                            // earlier value under this key is left as it was.
                            userObject.Properties["_accountUnlockTimeComputed"] = new List<string>(new[] { unlockTime.ToString() });
                        }

                        return;
                    }
                );
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Failed to get user {0} in DC when getting password expiry date. Exception: {1}", userObject.Path, ex);
            }

            return userObject;
        }

        /// <summary>
        /// Returns the password expiry as a Windows file time in 100-nanosecond ticks. It prefers
        /// the DC-computed attribute and otherwise derives the value from userAccountControl,
        /// pwdLastSet and the domain's maximum password age. long.MaxValue stands for never expires
        /// and 0 for must change at the next logon.
        /// </summary>
        public static long GetPasswordExpiryFileTime(DirectoryEntry userObject)
        {
            if (!userObject.Properties.Contains(ADHelper.ATTR_msDS_UserPasswordExpiryTimeComputed))
            {
                // Constructed attributes are not loaded by default, so the cache is refreshed for
                // just this one attribute before reading it.
                userObject.RefreshCache(new[] { ADHelper.ATTR_msDS_UserPasswordExpiryTimeComputed });
            }

            // A null from GetLargeInteger sends the method to the policy-based fallback below.
            long? passwordExpiryTimeComputedLargeInteger = ADHelper.GetLargeInteger(userObject, ADHelper.ATTR_msDS_UserPasswordExpiryTimeComputed);
            if (passwordExpiryTimeComputedLargeInteger != null)
            {
                s_logger.VerboseDebugFormat("msDS-UserPasswordExpiryTimeComputed Value: {0}", passwordExpiryTimeComputedLargeInteger.Value);
                return passwordExpiryTimeComputedLargeInteger.Value;
            }

            /*
             * On some directory implementations, msDS-UserPasswordExpiryTimeComputed is not present or not supported
             */
            long fileTime = long.MaxValue;
            // The domain policy is looked up by the FQDN in this entry's path. Without a policy
            // there is no maximum age to add, so the result is never expires.
            var domainPolicy = GetDomainPolicy(ADUtility.ParseLdapPath(userObject.Path)[LdapPathPart.Fqdn]);
            if (domainPolicy == null)
            {
                return fileTime;
            }

            // Without userAccountControl the fallback cannot tell which accounts are exempt, and
            // the method returns long.MaxValue.
            if (userObject.Properties.Contains(ADHelper.ATTR_userAccountControl))
            {
                int userAccountControl = (int)userObject.Properties[ADHelper.ATTR_userAccountControl].Value;
                s_logger.VerboseDebugFormat("userAccountControl Value: {0}", userAccountControl);

                /*
                 * UACs that do not expire:
                 * ADS_UF_DONT_EXPIRE_PASSWD
                 * ADS_UF_SMARTCARD_REQUIRED
                 * ADS_UF_WORKSTATION_TRUST_ACCOUNT
                 * ADS_UF_SERVER_TRUST_ACCOUNT
                 * ADS_UF_INTERDOMAIN_TRUST_ACCOUNT
                 */
                if (Convert.ToBoolean(userAccountControl & (int)UserAccountControl.ADS_UF_DONT_EXPIRE_PASSWD
                                                         | userAccountControl & (int)UserAccountControl.ADS_UF_SMARTCARD_REQUIRED
                                                         | userAccountControl & (int)UserAccountControl.ADS_UF_WORKSTATION_TRUST_ACCOUNT
                                                         | userAccountControl & (int)UserAccountControl.ADS_UF_SERVER_TRUST_ACCOUNT
                                                         | userAccountControl & (int)UserAccountControl.ADS_UF_INTERDOMAIN_TRUST_ACCOUNT))
                {
                    // Each flag is masked separately and the results are ORed, so any one of the
                    // five bits being set makes the value non-zero and the password is treated as
                    // non-expiring.
                    return fileTime;
                }

                // Without pwdLastSet there is no starting point for the age calculation.
                if (!userObject.Properties.Contains(ADHelper.ATTR_pwdLastSet))
                {
                    return fileTime;
                }
                try
                {
                    long? pwdLastSetLargeInteger = ADHelper.GetLargeInteger(userObject, ADHelper.ATTR_pwdLastSet);
                    if (pwdLastSetLargeInteger == null)
                    {
                        return fileTime;
                    }
                    s_logger.VerboseDebugFormat("pwdLastSet Value: {0}", pwdLastSetLargeInteger.Value);

                    /*
                     * lastPwdSet == 0 -> User must change password upon login
                     */
                    if (pwdLastSetLargeInteger.Value == 0)
                    {
                        // Zero is returned as file time 0. Callers convert it to the earliest file
                        // time, which compares as already past.
                        fileTime = 0;
                        return fileTime;
                    }

                    /*
                     * User's password expiry date is max value if MaxPwdAge is TimeSpan.MaxValue
                     */
                    if (domainPolicy.MaxPwdAge >= TimeSpan.MaxValue)
                    {
                        // A policy maximum of TimeSpan.MaxValue is treated as no maximum, which
                        // also keeps the addition below from working with that extreme value.
                        return fileTime;
                    }

                    // Both values are in 100-nanosecond ticks, so they add directly. Example:
                    // pwdLastSet 133,000,000,000,000,000 with a 42-day maximum age (42 ×
                    // 864,000,000,000 = 36,288,000,000,000 ticks) gives 133,036,288,000,000,000.
                    fileTime = (pwdLastSetLargeInteger.Value + domainPolicy.MaxPwdAge.Ticks);
                }
                catch (Exception ex)
                {
                    // A failure while reading pwdLastSet is only logged. fileTime is still
                    // long.MaxValue at that point, so the method reports never expires.
                    s_logger.DebugFormat("Failed to parse pwdLastSet for user: {0}: {1}", userObject.Path, ex);
                }
            }

            return fileTime;
        }

        /// <summary>
        /// Checks, in order, that the user exists, is enabled, is not expired, is inside its logon
        /// hours, is not locked out and has no expired password. It stops at the first failure and
        /// reports it as a Win32 error code. ErrorCode 0 with a PasswordExpiryDate means the
        /// account is usable. Any exception is logged and becomes E_FAIL instead of propagating.
        /// </summary>
        public static UserValidationResult ValidateUserEnabled(string username)
        {
            //Valid result
            var result = new UserValidationResult
            {
                PasswordExpiryDate = DateTime.MaxValue,
                ErrorCode = 0
            };

            try
            {
                s_logger.DebugFormat("ValidateUserEnabled({0})", username);
                // Only the attributes in s_attributesRequiredOnFindingUserObject are requested in
                // the search. The entry built from the result is then queried by the Is* helpers
                // below.
                var adUserSearchResult = FindUserObject(username, s_attributesRequiredOnFindingUserObject);

                if (adUserSearchResult == null)
                {
                    s_logger.ErrorFormat("ValidateUserEnabled({0}, ...) - cannot find user, failing.", username);
                    result.ErrorCode = 1317; // ERROR_NO_SUCH_USER
                    return result;
                }

                // The DirectoryEntry is disposed on every path out of this block, including the
                // early error returns.
                using (var userObject = adUserSearchResult.GetDirectoryEntry())
                {
                    if (IsAccountDisabled(userObject))
                    {
                        // The first failing check wins, so an account that is both disabled and
                        // expired reports 1331.
                        result.ErrorCode = 1331; // ERROR_ACCOUNT_DISABLED
                        return result;
                    }

                    if (IsAccountExpired(userObject))
                    {
                        result.ErrorCode = 1793; // ERROR_ACCOUNT_EXPIRED
                        return result;
                    }

                    if (!IsInLogonHours(userObject))
                    {
                        result.ErrorCode = 1328; // ERROR_INVALID_LOGON_HOURS
                        return result;
                    }

                    // The refresh loads s_attributesToBeRefreshed before the presence of
                    // msDS-User-Account-Control-Computed is tested. That presence decides which of
                    // the two check paths runs.
                    userObject.RefreshCache(s_attributesToBeRefreshed);

                    if (userObject.Properties.Contains(ADHelper.ATTR_msDS_User_Account_Control_Computed))
                    {
                        int userAccountControlComputed = (int)userObject.Properties[ADHelper.ATTR_msDS_User_Account_Control_Computed].Value;

                        // Check for locked account
                        if (Convert.ToBoolean(userAccountControlComputed & (int)UserAccountControl.ADS_UF_LOCKOUT))
                        {
                            s_logger.DebugFormat("User account is locked, msDS-User-Account-Control-Computed value: {0}", userAccountControlComputed);

                            // Lockout is tested before password expiry, so a locked account with
                            // an expired password reports 1909.
                            result.ErrorCode = 1909; // ERROR_ACCOUNT_LOCKED_OUT
                            return result;
                        }

                        // Check for expired password
                        if (Convert.ToBoolean(userAccountControlComputed & (int)UserAccountControl.ADS_UF_PASSWORD_EXPIRED))
                        {
                            // The expired-password bit alone ends the check only when the DC
                            // reports functional level WIN2008 or above, with WIN2000 assumed when
                            // the level is missing. Otherwise execution continues to the
                            // expiry-date calculation below.
                            if (GetDomainController(userObject.Options.GetCurrentServerName()).Get(DomainControllerFields.FunctionalityLevel, DomainControllerFunctionalLevel.DS_BEHAVIOR_WIN2000) >= DomainControllerFunctionalLevel.DS_BEHAVIOR_WIN2008)
                            {
                                s_logger.DebugFormat("User password is expired, msDS-User-Account-Control-Computed value: {0}", userAccountControlComputed);

                                // DateTime.MinValue marks the expired password in the date as well
                                // as in the code.
                                result.PasswordExpiryDate = DateTime.MinValue;
                                result.ErrorCode = 1330; // ERROR_PASSWORD_EXPIRED
                                return result;
                            }
                            s_logger.DebugFormat("Domain controller is running OS earlier than 2008. Using alternative method to check user password expiry.");
                        }

                        //Return password expiry date
                        var passwordExpiryFileTime = GetPasswordExpiryFileTime(userObject);
                        // long.MaxValue maps straight to DateTime.MaxValue because
                        // DateTime.FromFileTimeUtc throws for file times beyond DateTime's range,
                        // and long.MaxValue is one of them.
                        result.PasswordExpiryDate = passwordExpiryFileTime == long.MaxValue ? DateTime.MaxValue : DateTime.FromFileTimeUtc(passwordExpiryFileTime);
                    }
                    //Set result for checking if password is expired when msDS-User-Account-Control-Computed is not present.
                    else
                    {
                        // Without the computed attribute, lockout is checked through
                        // IsAccountLocked, and expiry by comparing the derived date with the
                        // current UTC time.
                        s_logger.Warn("Using alternative method to check user status for " + userObject.Path);

                        // Check for locked account
                        long accountLockDuration;
                        if (IsAccountLocked(userObject, out accountLockDuration))
                        {
                            s_logger.DebugFormat("User account is locked");
                            result.ErrorCode = 1909; // ERROR_ACCOUNT_LOCKED_OUT
                            return result;
                        }

                        //Return password expiry date
                        var passwordExpiryFileTime = GetPasswordExpiryFileTime(userObject);
                        result.PasswordExpiryDate = passwordExpiryFileTime == long.MaxValue ? DateTime.MaxValue : DateTime.FromFileTimeUtc(passwordExpiryFileTime);

                        // Check for expired password
                        if (result.PasswordExpiryDate <= DateTime.UtcNow)
                        {
                            s_logger.DebugFormat("User password is expired, expiry date: {0}", result.PasswordExpiryDate);
                            // A file time of 0 from GetPasswordExpiryFileTime lands here, as does
                            // any expiry date not later than now.
                            result.ErrorCode = 1330; // ERROR_PASSWORD_EXPIRED
                            return result;
                        }
                    }

                    s_logger.DebugFormat("User is enabled. Password expiry date: {0}", result.PasswordExpiryDate);
                    return result;
                }
            }
            catch (System.Exception ex)
            {
                s_logger.Error("Validating user failed due to an exception: " + ex);
                // E_FAIL marks an unexpected failure, kept apart from the Win32 codes used for
                // account states.
                result.ErrorCode = 0x80004005; // E_FAIL
            }

            return result;
        }

        /// <summary>
        /// Same outcome rules as the string overload, but the user is located from an
        /// ADUserDescriptor and the per-account checks are done by ValidateUserEnabledHelper.
        /// Exceptions the helper rethrows are caught here and reported as E_FAIL.
        /// </summary>
        public static UserValidationResult ValidateUserEnabled(ADUserDescriptor userDesc)
        {
            //Valid result
            var result = new UserValidationResult
            {
                PasswordExpiryDate = DateTime.MaxValue,
                ErrorCode = 0
            };

            try
            {
                s_logger.DebugFormat("ValidateUserEnabled({0})", userDesc.UserPrincipalName);
                var adUserSearchResult = SearchObjectByADUserDescriptor(userDesc, s_attributesRequiredOnFindingUserObject);

                if (adUserSearchResult == null)
                {
                    s_logger.ErrorFormat("ValidateUserEnabled({0}, ...) - cannot find user, failing.", userDesc.UserPrincipalName);
                    result.ErrorCode = 1317; // ERROR_NO_SUCH_USER
                    return result;
                }

                // The helper fills this same result instance, so the PasswordExpiryDate and
                // ErrorCode defaults set above carry over.
                return ValidateUserEnabledHelper(adUserSearchResult, result);
            }
            catch (System.Exception ex)
            {
                s_logger.Error("Validating user failed due to an exception: " + ex);
                result.ErrorCode = 0x80004005; // E_FAIL
            }

            return result;
        }

        /// <summary>
        /// Runs the account-state checks on an existing search result, writes into the caller's
        /// result object and returns it. Unlike the public overloads it logs and rethrows
        /// exceptions, so callers must handle failures themselves.
        /// </summary>
        public static UserValidationResult ValidateUserEnabledHelper(SearchResult userSearchResult, UserValidationResult result)
        {
            try
            {
                // The DirectoryEntry built from the search result belongs to this method and is
                // disposed when the block exits.
                using (var userObject = userSearchResult.GetDirectoryEntry())
                {
                    if (IsAccountDisabled(userObject))
                    {
                        result.ErrorCode = 1331; // ERROR_ACCOUNT_DISABLED
                        return result;
                    }

                    if (IsAccountExpired(userObject))
                    {
                        result.ErrorCode = 1793; // ERROR_ACCOUNT_EXPIRED
                        return result;
                    }

                    if (!IsInLogonHours(userObject))
                    {
                        result.ErrorCode = 1328; // ERROR_INVALID_LOGON_HOURS
                        return result;
                    }

                    userObject.RefreshCache(s_attributesToBeRefreshed);

                    if (userObject.Properties.Contains(ADHelper.ATTR_msDS_User_Account_Control_Computed))
                    {
                        int userAccountControlComputed = (int)userObject.Properties[ADHelper.ATTR_msDS_User_Account_Control_Computed].Value;

                        // Check for locked account
                        if (Convert.ToBoolean(userAccountControlComputed & (int)UserAccountControl.ADS_UF_LOCKOUT))
                        {
                            s_logger.DebugFormat("User account is locked, msDS-User-Account-Control-Computed value: {0}", userAccountControlComputed);

                            result.ErrorCode = 1909; // ERROR_ACCOUNT_LOCKED_OUT
                            return result;
                        }

                        // Check for expired password
                        if (Convert.ToBoolean(userAccountControlComputed & (int)UserAccountControl.ADS_UF_PASSWORD_EXPIRED))
                        {
                            // As in the string overload, the DC functional level decides whether
                            // the expired bit alone is enough to report 1330.
                            if (GetDomainController(userObject.Options.GetCurrentServerName()).Get(DomainControllerFields.FunctionalityLevel, DomainControllerFunctionalLevel.DS_BEHAVIOR_WIN2000) >= DomainControllerFunctionalLevel.DS_BEHAVIOR_WIN2008)
                            {
                                s_logger.DebugFormat("User password is expired, msDS-User-Account-Control-Computed value: {0}", userAccountControlComputed);

                                result.PasswordExpiryDate = DateTime.MinValue;
                                result.ErrorCode = 1330; // ERROR_PASSWORD_EXPIRED
                                return result;
                            }
                            s_logger.DebugFormat("Domain controller is running OS earlier than 2008. Using alternative method to check user password expiry.");
                        }

                        //Return password expiry date
                        var passwordExpiryFileTime = GetPasswordExpiryFileTime(userObject);
                        // The same long.MaxValue guard as above keeps FromFileTimeUtc out of its
                        // throwing range.
                        result.PasswordExpiryDate = passwordExpiryFileTime == long.MaxValue ? DateTime.MaxValue : DateTime.FromFileTimeUtc(passwordExpiryFileTime);
                    }
                    //Set result for checking if password is expired when msDS-User-Account-Control-Computed is not present.
                    else
                    {
                        s_logger.Warn("Using alternative method to check user status for " + userObject.Path);

                        // Check for locked account
                        long accountLockDuration;
                        if (IsAccountLocked(userObject, out accountLockDuration))
                        {
                            s_logger.DebugFormat("User account is locked");
                            result.ErrorCode = 1909; // ERROR_ACCOUNT_LOCKED_OUT
                            return result;
                        }

                        //Return password expiry date
                        var passwordExpiryFileTime = GetPasswordExpiryFileTime(userObject);
                        // In this branch the derived date is the only source for the
                        // expired-password decision just below.
                        result.PasswordExpiryDate = passwordExpiryFileTime == long.MaxValue ? DateTime.MaxValue : DateTime.FromFileTimeUtc(passwordExpiryFileTime);

                        // Check for expired password
                        if (result.PasswordExpiryDate <= DateTime.UtcNow)
                        {
                            s_logger.DebugFormat("User password is expired, expiry date: {0}", result.PasswordExpiryDate);
                            result.ErrorCode = 1330; // ERROR_PASSWORD_EXPIRED
                            return result;
                        }
                    }

                    s_logger.DebugFormat("User is enabled. Password expiry date: {0}", result.PasswordExpiryDate);
                    return result;
                }
            }
            catch (System.Exception ex)
            {
                s_logger.Error("Validating user failed due to an exception: " + ex);
                // The rethrow keeps the original stack. The descriptor overload of
                // ValidateUserEnabled turns the exception into E_FAIL.
                throw;
            }

        }


        /// <summary>
        /// Authenticates a user name and password with a network logon against the user's domain
        /// and, when includeGroups is set, collects the user's group GUIDs. On success, or when the
        /// logon fails only because the password expired or must change, result.UserObject holds
        /// the user's DirectoryEntry, which is not disposed here and passes to the caller. Other
        /// logon errors leave it null with the Win32 code in ErrorCode.
        /// </summary>
        public static UserAuthenticationResult ValidateUser(string username, string password, bool includeGroups)
        {
            // Two nested LintBall scopes wrap the work: one labelled ValidateUser, and one whose
            // label also records whether groups were requested.
            return LintBall.Build("ADHelper").Get("ValidateUser").Drop(() =>
           {
               return LintBall.Build("ADHelper").Get("ValidateUser/" + (includeGroups ? "WithGroups" : "NoGroups")).Drop(() =>
                   {
                       var result = new UserAuthenticationResult(); //Validation successful
                       try
                       {
                           // An empty attribute list is requested, and the entry is read
                           // afterwards through GetDirectoryEntry.
                           var adUserSearchResult = FindUserObject(username, new string[0]);
                           if (adUserSearchResult == null)
                           {
                               s_logger.ErrorFormat("ValidateUser({0}, ...) - cannot find user, failing.", username);
                               result.ErrorCode = 1317; // ERROR_NO_SUCH_USER
                               return result;
                           }

                           var userObject = adUserSearchResult.GetDirectoryEntry();

                           // We want to first use SamAccountName followed by UPN to preauthenticate the user
                           var identityType = IdentityType.SamAccountName;

                           // If the entry has no sAMAccountName, reading the first value throws
                           // and userPrincipalName is used instead. identityType switches with it
                           // so the later FindByIdentity matches the same name form.
                           try
                           {
                               username = userObject.Properties[ADHelper.ATTR_sAMAccountName][0].ToString();
                           }
                           catch
                           {
                               identityType = IdentityType.UserPrincipalName;
                               username = userObject.Properties[ADHelper.ATTR_userPrincipalName][0].ToString();
                           }

                           string path = userObject.Path;

                           // The FQDN from the entry's path is passed to LogonUser as the domain
                           // and also selects the domain info used for the group lookup.
                           var domainCanonicalName = ADUtility.ParseLdapPath(path)[LdapPathPart.Fqdn];
                           var domain = GetDomainByFqdn(domainCanonicalName);

                           try
                           {
                               s_logger.VerboseDebugFormat("LogonUser({0}, {1}, ***)", username, domainCanonicalName);
                               // The logon handle is disposed at once, because only whether
                               // LogonUser succeeds or throws matters here.
                               using (Interop.LogonUser(Interop.SafeNativeMethods.LogonType.LOGON32_LOGON_NETWORK, username, domainCanonicalName, password))
                               {
                               }
                           }
                           catch (System.ComponentModel.Win32Exception ex)
                           {
                               // The native code is stored before the branches, so even the two
                               // accepted cases below leave a non-zero ErrorCode in the returned
                               // result.
                               result.ErrorCode = ex.NativeErrorCode;

                               s_logger.DebugFormat("{0} login returned an error: ErrorCode = {1}, Error = {2}", username, ex.NativeErrorCode, ex.Message);
                               if (ex.NativeErrorCode == 1330) // ERROR_PASSWORD_EXPIRED
                               {
                                   s_logger.DebugFormat("User is valid, however user's password has expired");
                               }
                               else if (ex.NativeErrorCode == 1907) // ERROR_PASSWORD_MUST_CHANGE
                               {
                                   s_logger.DebugFormat("User is valid, however user must change their password");
                               }
                               else
                               {
                                   // For any other logon error the entry is disposed here, since
                                   // it is not handed to the caller.
                                   userObject.Dispose();
                                   s_logger.ErrorFormat("Validating user: {0} Failed, Full Error = {1}", username, ex);
                                   return result;
                               }
                           }

                           // From here on UserObject is set, which lets the catch blocks tell an
                           // authentication failure from a later group-lookup failure.
                           result.UserObject = userObject;
                           s_logger.Info("Validating user: " + username + " Success.");

                           if (includeGroups)
                           {
                               // A null server leaves the DC choice to GetPrincipalContext. The
                               // principal is then found with the same identity type and name used
                               // for the logon.
                               using (var principalContext = GetPrincipalContext(domain, null))
                               {
                                   s_logger.VerboseDebugFormat("Attempting to get user principal from {0}: {1} - {2}", principalContext.ConnectedServer, identityType, username);
                                   using (var user = UserPrincipal.FindByIdentity(principalContext, identityType, username))
                                   {
                                       List<Guid> groupGuids;
                                       List<string> groupDns;

                                       GetUserOrComputerGroupDnAndObjectIds(user, out groupGuids, out groupDns);

                                       var groupsLookupMode = GetGroupsLookupMode();
                                       // Only in PartitionAndDCs mode are the entry and the
                                       // current GUID and DN lists passed to
                                       // FillInDirectGroupMemberships, to take in the groups
                                       // listed directly in the user's memberOf.
                                       if (groupsLookupMode == GroupsLookupMode.PartitionAndDCs)
                                       {
                                           /*
                                            * Enumerate and grab all distribution groups that are part of user's memberOf attribute
                                            */
                                           s_logger.InfoFormat("Groups look mode is {0}. Going to add distribution groups that are part of user's memberOf attribute.", groupsLookupMode);
                                           UserGroupHelper.FillInDirectGroupMemberships(
                                               userObject,
                                               groupGuids,
                                               groupDns);
                                       }

                                       // Only the GUIDs reach the result, as JSON strings, and the
                                       // DN list goes no further than the call above.
                                       result.GroupList = ConvertListToSerializedDataEntityList(groupGuids);
                                   }
                               }
                           }
                       }
                       catch (COMException ex)
                       {
                           if (ex.ErrorCode == ADHelper.LDAP_NO_SUCH_ATTRIBUTE)
                           {
                               s_logger.ErrorFormat("Likely AD permission issue - Validating user failed due to a COM exception: {0}", ex);
                           }
                           else
                           {
                               s_logger.ErrorFormat("Validating user failed due to a COM exception (check AD permissions): {0}", ex);
                           }
                           // E_FAIL is set only if nothing has been decided yet. After a
                           // successful or accepted logon, a failure during the group lookup
                           // leaves the result as it was, without a GroupList. Example: password
                           // expired (1330), then a COM error while finding groups, returns
                           // ErrorCode 1330 with UserObject set.
                           if (result.UserObject == null && result.ErrorCode == 0)
                           {
                               result.ErrorCode = unchecked((int)0x80004005); // E_FAIL
                           }
                       }
                       catch (OperationCanceledException ex)
                       {
                           s_logger.WarnFormat("OperationCanceledException caught: {0}", ex);
                           // Cancellation follows the same rule, so a cancel after the logon keeps
                           // the logon outcome.
                           if (result.UserObject == null && result.ErrorCode == 0)
                           {
                               result.ErrorCode = unchecked((int)0x80004005); // E_FAIL
                           }
                       }
                       catch (System.Exception ex)
                       {
                           s_logger.Error("Validating user failed due to an exception: " + ex);
                           if (result.UserObject == null && result.ErrorCode == 0)
                           {
                               result.ErrorCode = unchecked((int)0x80004005); // E_FAIL
                           }
                       }
                       // Every path inside the lambda returns this same result instance.
                       return result;
                   });
           });
        }
 
        /// <summary>
        /// Descriptor-based variant of ValidateUser. The user is located with
        /// SearchObjectByADUserDescriptor, passing null for the attribute list, and the remaining
        /// steps are done by ValidateUserHelper.
        /// </summary>
        public static UserAuthenticationResult ValidateUser(ADUserDescriptor userDesc, string password, bool includeGroups)
        {
            return LintBall.Build("ADHelper").Get("ValidateUser").Drop(() =>
            {
                return LintBall.Build("ADHelper").Get("ValidateUser/" + (includeGroups ? "WithGroups" : "NoGroups")).Drop(() =>
                    {
                        var result = new UserAuthenticationResult();

                        try
                        {
                            s_logger.DebugFormat("ValidateUser: sid => {0}", userDesc.ObjectSid);

                            var userSearchResult = SearchObjectByADUserDescriptor(userDesc, null);

                            if (userSearchResult == null)
                            {
                                s_logger.ErrorFormat("ValidateUser({0}, ...) - cannot find user, failing.", userDesc.UserPrincipalName);
                                result.ErrorCode = 1317; // ERROR_NO_SUCH_USER
                                return result;
                            }

                            // The result created above is passed in, so the helper fills it rather
                            // than creating its own.
                            return ValidateUserHelper(userSearchResult, result, includeGroups, password);
                        }
                        catch (System.Exception ex)
                        {
                            s_logger.Error("Validating user failed due to an exception: " + ex);
                            // An exception becomes E_FAIL only when neither a user object nor an
                            // error code has been set on result by that point.
                            if (result.UserObject == null && result.ErrorCode == 0)
                            {
                                result.ErrorCode = unchecked((int)0x80004005); // E_FAIL
                            }
                        }
                        return result;
                    });
            });
        }
    }
}
