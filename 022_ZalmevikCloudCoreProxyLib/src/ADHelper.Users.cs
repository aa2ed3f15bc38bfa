using Zalmevik.Garratia.Core;
using Zalmevik.Dravonex.Core.WindowsApi;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static partial class ADHelper
    {
        /// <summary>
        /// Fills and returns the result object passed in. When the logon succeeds, or fails only
        /// with an expired or must-change password, UserObject is set to the bound DirectoryEntry,
        /// which this method does not dispose, and groups may be added. Any other logon error
        /// returns the result with only ErrorCode set. COM and other exceptions are logged, and the
        /// result is returned holding whatever had been set before the exception.
        /// </summary>
        public static UserAuthenticationResult ValidateUserHelper(SearchResult userSearchResult, UserAuthenticationResult result, bool includeGroups, string password)
        {
            try
            {
                // Binds a live DirectoryEntry for the search result's path; it is either handed to
                // the caller through the result or disposed on logon failure.
                var userDE = userSearchResult.GetDirectoryEntry();

                // Get the identity and name for the logon.
                IdentityType identityType;
                string identity = null;

                try
                {
                    // Validating of user based on if account name is sAMAccount name or userPrincipal name fully qualified domain name.
                    identityType = IdentityType.SamAccountName;
                    // When sAMAccountName is absent, indexing element 0 throws, and the catch
                    // below retries with userPrincipalName; if that is missing too, the exception
                    // reaches the outer catches and the result comes back unchanged.
                    identity = userDE.Properties[ATTR_sAMAccountName][0].ToString();
                    s_logger.DebugFormat("ValidateUserHelper SamAccount name({0})", identity);
                }
                catch
                {
                    identityType = IdentityType.UserPrincipalName;
                    identity = userDE.Properties[ATTR_userPrincipalName][0].ToString();
                    s_logger.DebugFormat("ValidateUserHelper user principal name({0})", identity);
                }

                // The server part of the path becomes the preferred DC for the later group lookup;
                // the FQDN is the domain handed to LogonUser and used to resolve domain info.
                var pathInfo = ADUtility.ParseLdapPath(userDE.Path);
                var preferredServer = pathInfo[LdapPathPart.Server];
                var fqdn = pathInfo[LdapPathPart.Fqdn];

                var domainInfo = GetDomainByFqdn(fqdn);

                try
                {
                    s_logger.DebugFormat("ValidateUserHelper({0}, {1}, {2})", identity, fqdn, preferredServer);
                    // A network logon only proves the password; the token itself is not needed, so
                    // it is disposed at once, and the null-conditional skips disposal if no token
                    // comes back.
                    var token = Interop.LogonUser(Interop.SafeNativeMethods.LogonType.LOGON32_LOGON_NETWORK, identity, fqdn, password);
                    token?.Dispose();
                }
                catch (Win32Exception e) when (e.NativeErrorCode == 1330) // ERROR_PASSWORD_EXPIRED
                {
                    // No return here: execution falls through to the success path, so callers must
                    // check ErrorCode to tell a clean logon from one that needs a password change.
                    result.ErrorCode = e.NativeErrorCode;
                    s_logger.DebugFormat("{0} login returned an error: ErrorCode = {1}, Error = {2}", identity, e.NativeErrorCode, e.Message);
                    s_logger.DebugFormat("User is valid, however user's password has expired");
                }
                catch (Win32Exception e) when (e.NativeErrorCode == 1907) // ERROR_MUST_CHANGE_PASSWORD
                {
                    result.ErrorCode = e.NativeErrorCode;
                    s_logger.DebugFormat("{0} login returned an error: ErrorCode = {1}, Error = {2}", identity, e.NativeErrorCode, e.Message);
                    s_logger.DebugFormat("User is valid, however user must change their password");
                }
                catch (Win32Exception e)
                {
                    // The entry is disposed because it will not be handed out on this path; the
                    // caller receives only the native error code.
                    result.ErrorCode = e.NativeErrorCode;
                    s_logger.DebugFormat("{0} login returned an error: ErrorCode = {1}, Error = {2}", identity, e.NativeErrorCode, e.Message);
                    userDE.Dispose();
                    s_logger.ErrorFormat("Validating user: {0} Failed, Full Error = {1}", identity, e);
                    return result;
                }

                // Ownership of the DirectoryEntry passes to the caller from this point on.
                result.UserObject = userDE;
                s_logger.Info("Validating user: " + userDE.Name + " Success.");

                if (includeGroups)
                {
                    using (var context = GetPrincipalContext(domainInfo, preferredServer))
                    {
                        // When objectSid is present, the principal lookup switches from the logon
                        // name to the SID, converted from its binary form at offset 0 into the
                        // S-1-... string form.
                        if (userDE.Properties[ATTR_objectSid][0] != null)
                        {
                            identityType = IdentityType.Sid;
                            identity = new SecurityIdentifier((byte[])userDE.Properties[ATTR_objectSid][0], 0).ToString();
                        }

                        s_logger.DebugFormat("Attempting to get user principal from {0}: {1} - {2}", context.ConnectedServer, identityType, identity);
                        // The context is bound to the domain of the user's path and the server
                        // parsed from it, so the lookup is sent to the DC that produced the entry.
                        using (var userToLookup = UserPrincipal.FindByIdentity(context, identityType, identity))
                        {
                            List<Guid> grpObjectIds;
                            List<string> grpDnList;
                            GetUserOrComputerGroupDnAndObjectIds(userToLookup, out grpObjectIds, out grpDnList);
                            // In DirectAndIndirect mode, groups taken from the entry's memberOf
                            // are appended to the lists just filled from the principal; in other
                            // modes the principal's groups are used as they are.
                            var lookupMode = GetGroupsLookupMode();
                            if (lookupMode == GroupsLookupMode.DirectAndIndirect)
                            {
                                s_logger.InfoFormat("Groups look mode is {0}. Going to add distribution groups that are part of user's memberOf attribute.", lookupMode);
                                UserGroupHelper.FillInDirectGroupMemberships(userDE, grpObjectIds, grpDnList);
                            }
                            // Only the object GUIDs are converted into the result's GroupList.
                            result.GroupList = ConvertListToSerializedDataEntityList(grpObjectIds);
                        }
                    }
                }
            }

            catch (COMException e) when (e.ErrorCode == LDAP_NO_SUCH_ATTRIBUTE)
            {
                // A missing-attribute LDAP error is logged as a likely permission problem; this
                // and the catches below log the exception and then return the partly filled
                // result.
                s_logger.ErrorFormat("Likely AD permission issue - Validating user failed due to a COM exception: {0}", e);
            }
            catch (COMException e)
            {
                s_logger.ErrorFormat("Validating user failed due to a COM exception (check AD permissions): {0}", e);
            }
            catch (OperationCanceledException e)
            {
                s_logger.WarnFormat("OperationCanceledException caught: {0}", e);
            }
            catch (Exception e)
            {
                s_logger.Error("Validating user failed due to an exception: " + e);
            }

            return result;
        }

        /// <summary>
        /// Try to get all tokengroup sids for the user (tokenGroupAttrName tells which attribute this is).
        /// </summary>
        /// <param name="userSde"></param>
        /// <param name="preferredServer"></param>
        /// <param name="tokenGroupAttrName"></param>
        /// <returns></returns>
        public static List<SecurityIdentifier> GetTokenGroupSids(SerializedDirectoryEntry userSde, string preferredServer, string tokenGroupAttrName)
        {
            s_logger.DebugFormat("GetTokenGroupSids({0}, {1}, {2})", userSde.Path, preferredServer, tokenGroupAttrName);
            List<SecurityIdentifier> tokenGroupSids = null;

            // Get the identity and name for the logon.
            string identity = null;
            // Identity preference matches ValidateUserHelper, sAMAccountName first and then
            // userPrincipalName, but here missing keys are tested explicitly instead of relying on
            // an exception.
            var identityType = IdentityType.SamAccountName;
            identity = userSde.Properties.ContainsKey(ATTR_sAMAccountName) ? userSde.Properties[ATTR_sAMAccountName].FirstOrDefault() : null;
            if (identity == null)
            {
                identityType = IdentityType.UserPrincipalName;
                identity = userSde.Properties.ContainsKey(ATTR_userPrincipalName) ? userSde.Properties[ATTR_userPrincipalName].FirstOrDefault() : null;
            }
            if (identity == null)
            {
                s_logger.WarnFormat("GetTokenGroupSids failed, properties sAMAccountName and userPrincipalName were not found");
                // Without either name the principal cannot be located, so the call fails with the
                // entry's path in the message.
                throw new ArgumentException("properties sAMAccountName and userPrincipalName were not found: " + userSde.Path);
            }

            var pathInfo = ADUtility.ParseLdapPath(userSde.Path);
            // A server supplied by the caller takes precedence; null falls back to the server
            // embedded in the entry's LDAP path.
            if (preferredServer == null)
            {
                preferredServer = pathInfo[LdapPathPart.Server];
            }
            var fqdn = pathInfo[LdapPathPart.Fqdn];
            var domainInfo = GetDomainByFqdn(fqdn);
            // The domain naming context is read only to make the debug line below more
            // informative.
            var domainNamingContext = domainInfo.Get<string>(DomainFields.NamingContext, null);

            using (var context = GetPrincipalContext(domainInfo, preferredServer))
            {
                s_logger.DebugFormat("Looking for user {0} in domain {1} by DC {2} with domainNamingContext {3}",
                    identity, fqdn, context.ConnectedServer, domainNamingContext);
                // Tries a user principal first and falls back to a computer principal, so computer
                // accounts are accepted as well; both are handled through the common
                // AuthenticablePrincipal base.
                using (var userOrComputer = (AuthenticablePrincipal)UserPrincipal.FindByIdentity(context, identityType, identity) ?? ComputerPrincipal.FindByIdentity(context, identityType, identity))
                {
                    // ToList forces full enumeration while both the principal and the context are
                    // still open inside the using blocks.
                    tokenGroupSids = UserGroupHelper.UnsafeGetTokenGroupSids(userOrComputer, tokenGroupAttrName).ToList();
                }
            }

            return tokenGroupSids;
        }

        /// <summary>
        /// Returns whether a given user is in a specified group
        /// </summary>
        /// <param name="user">The user whose group membership should be looked up</param>
        /// <param name="group">The group in question. May be an array containing multiple DNs of groups which will be checked</param>
        /// <returns></returns>
        public static bool UserInGroup(string user, string group)
        {
            s_logger.DebugFormat("UserInGroup({0},{1})", user, group);
            bool ret = false;
            try
            {
                // Wraps the single group string in a one-element array; membership means
                // GetFirstValidGroup returned a non-null name. Any exception is logged and
                // reported as false.
                ret = (new UserGroupHelper(user, new string[] { group })).GetFirstValidGroup() != null;
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("Exception occured in UserInGroup({0},{1}): {2}", user, group, e);
            }
            return ret;
        }

        /// <summary>
        /// Returns the group picked by GetFirstValidGroup, or null when none matches or an
        /// exception occurs. groups must not be null, because the logging calls groups.ToArray()
        /// outside the try as well as inside the catch.
        /// </summary>
        public static string FindFirstUserGroup(string user, List<string> groups)
        {
            string result = null;
            try
            {
                result = (new UserGroupHelper(user, groups)).GetFirstValidGroup();
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("Exception occured in FindFirstUserGroup({0},{1}): {2}", user, String.Join("; ", groups.ToArray()), e);
            }
            s_logger.DebugFormat("FindFirstUserGroup({0},{1}) - Result: {2}", user, String.Join("; ", groups.ToArray()), result);
            return result;
        }

        /// <summary>
        /// Find a user DirectoryEntry object in the specified domain.
        ///
        /// If the object is not found, a null is returned instead.
        /// </summary>
        /// <param name="username">Account name (may take multiple forms) of user to find.</param>
        /// <returns>DirectoryEntry object if user is found in the domain; otherwise null.</returns>
        public static DirectoryEntry FindWriteableUserObject(string username)
        {
            // A null attribute list is passed on, leaving the choice of loaded attributes to
            // FindUserObject.
            return FindWriteableUserObject(username, null);
        }

        public static DirectoryEntry FindWriteableUserObject(string username, string[] attributeList)
        {
            // Differs from the FindUserObject overloads only in passing true as the third
            // argument; the SearchResult is then bound to a live DirectoryEntry that the caller
            // must dispose.
            var result = FindUserObject(username, attributeList, true);
            if (result == null)
            {
                return null;
            }

            return result.GetDirectoryEntry();
        }

        /// <summary>
        /// Find a user SearchResult object in the specified domain.
        ///
        /// If the object is not found, a null is returned instead.
        /// </summary>
        /// <param name="username">Account name (may take multiple forms) of user to find.</param>
        /// <returns>SearchResult object if user is found in the domain; otherwise null.</returns>
        public static SearchResult FindUserObject(string username)
        {
            return FindUserObject(username, null);
        }

        public static SearchResult FindUserObject(string username, string[] attributeList)
        {
            // Same search as FindWriteableUserObject but with false as the third argument,
            // returning the raw SearchResult.
            return FindUserObject(username, attributeList, false);
        }

        public static SerializedDirectoryEntry SerializeUserWithFullAttribute(SearchResult userObject)
        {
            // With a null attribute list, the GC-based filtering step is skipped and null is
            // passed on for the domain controller read.
            return SerializeUserWithFullAttribute(userObject, null);
        }

        public static SerializedDirectoryEntry SerializeUserWithFullAttribute(DirectoryEntry userObject)
        {
            return SerializeUserWithFullAttribute(userObject, null);
        }

        /// <summary>
        /// Appends one debug snapshot of the entry's properties to sb. A null set means dumping is
        /// off, so nothing is appended. An empty set dumps every property as JSON. Otherwise only
        /// the listed keys are copied into a DataEntity and dumped; for example, the set {mail}
        /// against properties {cn, mail} dumps just mail. Snapshots are separated by three spaces.
        /// </summary>
        private static void DumpPropertyValues(HashSet<string> detailedAttributesSet, StringBuilder sb, string tag, SerializedDirectoryEntry sde)
        {
            if (detailedAttributesSet == null)
            {
                return;
            }
            sb.Append(tag);

            if (detailedAttributesSet.Count == 0)
            {
                sb.Append(Newtonsoft.Json.JsonConvert.SerializeObject(sde.Properties));
            }
            else
            {
                var subSet = new DataEntity();
                foreach (var key in sde.Properties.Keys)
                {
                    if (detailedAttributesSet.Contains(key))
                    {
                        subSet.Set(key, sde.Properties[key]);
                    }
                }
                sb.Append(Newtonsoft.Json.JsonConvert.SerializeObject(subSet));
            }
            sb.Append("   ");
        }

        public static SerializedDirectoryEntry SerializeUserWithFullAttribute(SearchResult userObject, IEnumerable<string> attributeList)
        {
            if (userObject == null)
            {
                return null;
            }
            s_logger.DebugFormat("SerializeUserWithFullAttribute({0})", userObject.Path);

            StringBuilder s = new StringBuilder();
            // A null set from the Debug.DetailedAttributesDump setting disables both the snapshots
            // and the final detail log.
            var detailedAttributesSet = ADHelperUtil.GetDetailedAttributesSet("Debug.DetailedAttributesDump");

            // The first snapshot records what the search result already carried, so the later
            // snapshots show what each of the GC and LDAP reads changed.
            var userSde = SerializeDirectoryEntry(userObject);
            DumpPropertyValues(detailedAttributesSet, s, "Original properties: ", userSde);

            try
            {
                var pathInfo = ADUtility.ParseLdapPath(userObject.Path);

                // This is done to eliminate some attributes from the name list so that we don't get them from LDAP
                // It instead will be retrieved from GC.  By eliminating those attributes from the name list fetched from
                // LDAP, we reduce the amount of data replication the LDAP attribute, particularly objectSid, that would
                // otherwise need to be replicated from the PVC to the DCs.
                string[] filteredAttributeList = null;
                if (attributeList != null)
                {
                    var gcAttributes = GetGCAttributes(pathInfo[LdapPathPart.Fqdn]);
                    // For example, a request for {cn, mail, objectSid} where the GC list for the
                    // domain includes objectSid leaves {cn, mail} for the LDAP read.
                    filteredAttributeList = attributeList.Except(gcAttributes).ToArray();
                }

                // Get the attributes from Global Catalog including cross domain replicated attributes 
                // such as memberOf.
                GetAttributeValuesFromObject(SearchProtocol.GC, pathInfo, s_userAttributesRequiredFromGC, (k, v) => userSde.Properties[k] = v);
                // The LDAP read runs after the GC read and writes through the same setter, so for
                // any key returned by both, the DC's value replaces the GC value.
                DumpPropertyValues(detailedAttributesSet, s, "After GC: ", userSde);

                // Get the attributes from the actaul DC.
                GetAttributeValuesFromObject(SearchProtocol.Ldap, pathInfo, filteredAttributeList, (k, v) => userSde.Properties[k] = v);
                DumpPropertyValues(detailedAttributesSet, s, "After LDAP: ", userSde);
            }
            catch (Exception e)
            {
                // Only the message is logged; userSde is still returned with whatever had been
                // merged before the failure.
                s_logger.ErrorFormat("Error occurs when trying to get all attributes: {0}", e.Message);
            }
            // The accumulated snapshots are logged only when dumping is enabled; otherwise the
            // builder stays empty and is discarded.
            if (detailedAttributesSet != null)
            {
                s_logger.DebugFormat("SerializeUserWithFullAttribute({0}): Details: {1}", userObject.Path, s.ToString());
            }
            return userSde;
        }

        // When we are getting only one the user entity, we can ask DC to get attributes for the user
        // This would be quicker than first searching the user and then using the result to get attributes
        public static SerializedDirectoryEntry SerializeUserWithFullAttribute(DirectoryEntry userObject, IEnumerable<string> attributeList)
        {
            if (userObject == null)
            {
                return null;
            }
            s_logger.DebugFormat("SerializeUserWithFullAttribute({0})", userObject.Path);

            // Follows the same GC-then-LDAP merge as the SearchResult overload, but takes no debug
            // snapshots.
            var userSde = SerializeDirectoryEntry(userObject);

            try
            {
                var pathInfo = ADUtility.ParseLdapPath(userObject.Path);

                // This is done to eliminate some attributes from the name list so that we don't get them from LDAP
                // It instead will be retrieved from GC.  By eliminating those attributes from the name list fetched from
                // LDAP, we reduce the amount of data replication the LDAP attribute, particularly objectSid, that would
                // otherwise need to be replicated from the PVC to the DCs.
                string[] filteredAttributeList = null;
                if (attributeList != null)
                {
                    var gcAttributes = GetGCAttributes(pathInfo[LdapPathPart.Fqdn]);
                    filteredAttributeList = attributeList.Except(gcAttributes).ToArray();
                }

                // Get the attributes from Global Catalog including cross domain replicated attributes 
                // such as memberOf.
                GetAttributeValuesFromObject(SearchProtocol.GC, pathInfo, s_userAttributesRequiredFromGC, (k, v) => userSde.Properties[k] = v);

                // Get the attributes from the actaul DC.
                GetAttributeValuesFromObject(SearchProtocol.Ldap, pathInfo, filteredAttributeList, (k, v) => userSde.Properties[k] = v);
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("Error occurs when trying to get all attributes: {0}", e.Message);
            }
            return userSde;
        }

        public static SerializedDirectoryEntry SerializeGroupWithFullAttribute(SearchResult groupObject)
        {
            if (groupObject == null)
            {
                return null;
            }

            s_logger.DebugFormat("SerializeGroupWithFullAttribute({0})", groupObject.Path);
            // Groups get a single LDAP pass with a null attribute list; there is no GC step and no
            // attribute filtering.
            var groupSde = SerializeDirectoryEntry(groupObject);

            try
            {
                // Only get the attributes from the actaul DC, as replicated attributes are not relavent to groups.
                var pathInfo = ADUtility.ParseLdapPath(groupObject.Path);
                // Values read here overwrite same-named properties already present in groupSde.
                GetAttributeValuesFromObject(SearchProtocol.Ldap, pathInfo, null, (k, v) => groupSde.Properties[k] = v);
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("Error occurs when trying to get all attributes: {0}", e.Message);
            }
            return groupSde;
        }

        public static SerializedDirectoryEntry SerializeGroupWithFullAttribute(DirectoryEntry groupObject)
        {
            if (groupObject == null)
            {
                return null;
            }

            s_logger.DebugFormat("SerializeGroupWithFullAttribute({0})", groupObject.Path);
            // Same single LDAP pass as the SearchResult overload, starting from the bound entry's
            // own properties.
            var groupSde = SerializeDirectoryEntry(groupObject);

            try
            {
                // Only get the attributes from the actaul DC, as replicated attributes are not relavent to groups.
                var pathInfo = ADUtility.ParseLdapPath(groupObject.Path);
                GetAttributeValuesFromObject(SearchProtocol.Ldap, pathInfo, null, (k, v) => groupSde.Properties[k] = v);
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("Error occurs when trying to get all attributes: {0}", e.Message);
            }
            return groupSde;
        }

        public static bool CheckDomainControllerSupportedControls(string serverName, string control)
        {
            // Picks the first environment DC record that IsDomainController matches for
            // serverName. The result is false when there is no such record, no SupportedControl
            // array, or no exact, case-sensitive match for control.
            var dc = ADUtility.Environment.GetDomainControllers(c => IsDomainController(c, serverName)).FirstOrDefault();
            var supportedControls = dc?.Get<string[]>(DomainControllerFields.SupportedControl, null);
            return supportedControls != null && supportedControls.Contains(control);
        }

        public static Forest GetCurrentForest()
        {
            Forest forest = null;
            // The callback runs against a DC flagged as being in the current forest; forest is
            // assigned only inside it, so null is returned if the callback never runs.
            UseDomainController(dcInfo => dcInfo.Get<bool>(DomainControllerFields.IsCurrentForest, false), DCSelectionOption.ThrowOnNoDC, (server) =>
            {
                forest = GetForestFromDomainController(server);
            });
            return forest;
        }

        public static string GetCurrentForestConfigurationContainer()
        {
            // Returns the configuration naming context of the first forest flagged as current, or
            // null when there is none.
            return ADUtility.Environment.GetForests(forestInfo => forestInfo.Get<bool>(ForestFields.IsCurrentForest, false)).Select(forestInfo => forestInfo.Get<string>(ForestFields.ConfigurationNamingContext, null)).FirstOrDefault();
        }

        public static ICollection<string> GetCurrentForestDomains()
        {
            // A domain that lacks the IsCurrentForest flag defaults to false and is therefore left
            // out; domains without an FQDN are dropped.
            return ADUtility.Environment.GetDomains(domainInfo => domainInfo.Get<bool>(DomainFields.IsCurrentForest, false)).Select(domainInfo => domainInfo.Get<string>(DomainFields.Fqdn, null)).Where(name => name != null).ToList();
        }

        public static Forest GetForest(string forestName)
        {
            Forest forest = null;
            // Matches DCs by forest name, ignoring case.
            UseDomainController(dcInfo => string.Equals(dcInfo.Get<string>(DomainControllerFields.ForestName, null), forestName, StringComparison.OrdinalIgnoreCase), DCSelectionOption.ThrowOnNoDC, (server) =>
            {
                forest = GetForestFromDomainController(server);
            });
            return forest;
        }

        public static List<string> GetTrustedForests()
        {
            // The default of true means a forest record missing the IsCurrentForest flag is
            // treated as current and excluded from the trusted list.
            return ADUtility.Environment.GetForests(forestInfo => !forestInfo.Get<bool>(ForestFields.IsCurrentForest, true)).Select(forestInfo => forestInfo.Get<string>(ForestFields.Name, null)).Where(name => name != null).ToList();
        }

        public static string GetCurrentDomainName()
        {
            try
            {
                // Returns null only when no domain controller is found; any other exception from
                // GetCurrentDomain propagates.
                return GetCurrentDomain().Get<string>(DomainFields.Fqdn, null);
            }
            catch (DomainControllerNotFoundException)
            {
                return null;
            }
        }

        public static ICollection<string> GetAllDomainNames()
        {
            // Every domain known to the environment is included, not only those in the current
            // forest; null FQDNs are dropped.
            return ADUtility.Environment.GetDomains(domainInfo => true).Select(domainInfo => domainInfo.Get<string>(DomainFields.Fqdn, null)).Where(name => name != null).ToList();
        }

        public static ICollection<string> GetAllDomainNamingContexts()
        {
            // Same domain set as GetAllDomainNames, but projecting naming contexts and dropping
            // nulls.
            return ADUtility.Environment.GetDomains(domainInfo => true).Select(domainInfo => domainInfo.Get<string>(DomainFields.NamingContext, null)).Where(nc => nc != null).ToList();
        }

        public static PrincipalContext GetPrincipalContext(string domainName)
        {
            // The serverless context is used only when no domain is named and the setting is on;
            // otherwise the named or current domain is resolved and no preferred server is passed.
            if (domainName == null && Settings.GetBool("AD.PrincipalContextUseAnyDC", false))
            {
                // Helpful to avoid kerberos errors in certain cloud environment
                return new PrincipalContext(ContextType.Domain, null, null, ContextOptions.Negotiate | ContextOptions.Signing | ContextOptions.Sealing | ContextOptions.ServerBind);
            }

            return GetPrincipalContext(domainName == null ? GetCurrentDomain() : GetDomain(domainName), null);
        }

        public static Tuple<string, long> GetHighestCommittedUsn(string domainName)
        {
            var domainInfo = GetDomain(domainName);
            var fqdn = domainInfo.Get<string>(DomainFields.Fqdn, null);
            Tuple<string, long> result = null;
            // Returns the server name together with its USN, because the counter only has meaning
            // for the DC it came from.
            UseDomainController(dcInfo => IsDomainControllerInDomain(dcInfo, fqdn), DCSelectionOption.ThrowOnNoDC, (server) =>
            {
                using (var rootDSE = ADUtility.NewDirectoryEntry("LDAP://" + server + "/RootDSE"))
                {
                    // An empty or missing value is turned into DomainControllerFailureException; a
                    // non-numeric value would make long.Parse throw instead.
                    var str = (string)rootDSE.Properties[ATTR_highestCommittedUSN].Value;
                    if (string.IsNullOrEmpty(str))
                    {
                        throw new DomainControllerFailureException("Failed to get highestCommittedUSN from " + server, null);
                    }
                    var value = long.Parse(str);
                    result = Tuple.Create(server, value);
                }
            });
            return result;
        }

        public static Guid GetDomainGuid(string domainName)
        {
            // A null or empty name returns Guid.Empty without any domain lookup.
            if (string.IsNullOrEmpty(domainName))
            {
                return Guid.Empty;
            }
            return GetDomain(domainName).Get<Guid>(DomainFields.Guid);
        }

        public static string GetDomainNativeGuid(string domainName)
        {
            var guid = GetDomainGuid(domainName);
            // Formats each byte of ToByteArray as two lowercase hex digits, giving 32 characters.
            // Because ToByteArray stores the first three GUID fields little-endian,
            // 00112233-4455-6677-8899-aabbccddeeff becomes 33221100554477668899aabbccddeeff.
            var bytes = from x in guid.ToByteArray()
                        select string.Format("{0:x2}", x);
            return string.Join("", bytes);
        }

        public static ADAttributeType GetAttributeType(string attributeName)
        {
            var result = ADAttributeType.Unknown;
            // A cache hit returns straight away; a miss leads to a schema search in every forest.
            if (m_attributeTypesCache.TryGetValue(attributeName, out result))
            {
                return result;
            }

            var candidates = Enumerable.Empty<SearchResult>();
            foreach (var forestInfo in ADUtility.Environment.GetForests(v => true))
            {
                string forestName = forestInfo.Get<string>(ForestFields.Name, null);
                string schemaContainer = forestInfo.Get<string>(ForestFields.SchemaNamingContext, null);
                if (forestName != null && schemaContainer != null)
                {
                    // One-level search of each forest's schema container for the attributeSchema
                    // whose lDAPDisplayName equals the name, using a DC in that forest and loading
                    // only attributeSyntax.
                    var result1 = SearchFromDomainController(SearchProtocol.Ldap, dcInfo => IsDomainControllerInForest(dcInfo, forestName), DCSelectionOption.None, schemaContainer, searcher =>
                    {
                        searcher.SearchScope = SearchScope.OneLevel;
                        // Backslash is escaped first so the backslashes introduced by the later
                        // replacements are not escaped again; for example, a*b becomes a\2ab in
                        // the filter.
                        searcher.Filter = string
                            .Format("(&(objectCategory=attributeSchema)(lDAPDisplayName={0}))",
                                attributeName.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00"));
                        // attributeSyntax and oMSyntax are not mutually exclusive, but we'll only need to read one.
                        // the query should hit against index of the objectcategory and lDAPDisplayName attribute,
                        // so it is efficient.
                        searcher.PropertiesToLoad.Add(ATTR_attributeSyntax);
                    });
                    // Results from all forests are chained in forest order; the loop below uses
                    // the first candidate that carries an attributeSyntax.
                    candidates = candidates.Concat(result1);
                }
                else
                {
                    // A forest record without a name or schema container is skipped rather than
                    // searched.
                    s_logger.WarnFormat("Skipped finding {0} from forest {1} in schema container {2}",
                        attributeName, forestName, schemaContainer);
                }
            }

            foreach (var item in candidates)
            {
                var attributeSyntax = default(string);
                if (item != null)
                {
                    if (item.Properties.Contains(ATTR_attributeSyntax))
                    {
                        attributeSyntax = item.Properties[ATTR_attributeSyntax].OfType<string>().FirstOrDefault();
                    }
                }

                if (attributeSyntax != null)
                {
                    switch (attributeSyntax)
                    {
                        case "2.5.5.8":
                            result = ADAttributeType.Bool;
                            break;

                        case "2.5.5.10":
                            // octet string - this is anything that looks like a BLOB here
                            result = ADAttributeType.ByteArray;
                            break;

                        case "2.5.5.11":
                            // generalized time - time is always transferred in UTC, not in local time
                            result = ADAttributeType.DateTime;
                            break;

                        default:
                            // could not find a storage type - we are going to treat it as a string anyway
                            result = ADAttributeType.String;
                            break;
                    }
                    // Leaves the candidate loop, so a later forest's definition never overrides
                    // the first one found.
                    break;
                }
            }

            // The cache is written even when no candidate supplied a syntax, so a name that is not
            // found is not searched for again.
            m_attributeTypesCache[attributeName] = result;
            return result;
        }



        /// <summary>
        /// Gathers alternative UPN suffixes from two sources: the uPNSuffixes of crossRef children
        /// under CN=Partitions in each forest's configuration container, and the uPNSuffixes of
        /// trustedDomain objects one level under each domain's search root. Duplicates are not
        /// removed.
        /// </summary>
        public static IEnumerable<string> GetVisibleAltUPNs()
        {
            //get alt upns from configuration.
            var upnList = new List<string>();

            foreach (var forestInfo in ADUtility.Environment.GetForests(v => true))
            {
                var forestName = forestInfo.Get<string>(ForestFields.Name, null);
                var configurationContainer = forestInfo.Get<string>(ForestFields.ConfigurationNamingContext, null);
                if (forestName != null && configurationContainer != null)
                {
                    // Only children that carry uPNSuffixes are visited; each of their values is
                    // appended to the list.
                    UseDirectoryEntry(dcInfo => IsDomainControllerInForest(dcInfo, forestName), DCSelectionOption.None, "CN=Partitions," + configurationContainer, crossRefs =>
                    {
                            foreach (var cr in
                                from DirectoryEntry directoryEntry in crossRefs.Children
                                where directoryEntry.Properties.Contains("uPNSuffixes")
                                select directoryEntry)
                            {
                                foreach (string upnSuffix in cr.Properties["uPNSuffixes"])
                                    upnList.Add((string)upnSuffix.Clone());
                            }
                    });
                }
                else
                {
                    // A forest record without a name or configuration container is logged and
                    // skipped.
                    s_logger.WarnFormat("Skipped finding alternative UPN from forest {0} configuration container {1}", forestName, configurationContainer);
                }
            }

            // The search for getting alternate UPN suffix could cross domains
            // Search only domain with one *-Level is better performance not to search every domain
            foreach (var domainInfo in ADUtility.Environment.GetDomains(v => true))
            {
                var fqdn = domainInfo.Get<string>(DomainFields.Fqdn, null);
                // Runs one search per domain known to the environment, each against a DC in that
                // domain.
                foreach (var searchResult in SearchFromDomainController(SearchProtocol.Ldap, dcInfo => IsDomainControllerInDomain(dcInfo, fqdn), DCSelectionOption.None, searcher =>
                {
                    // Set the search attributes
                    searcher.Filter = "(&(objectClass=trustedDomain))";
                    searcher.SearchScope = SearchScope.OneLevel;
                    searcher.PropertiesToLoad.Add(ATTR_uPNSuffixes);

                }))
                {
                    foreach (string altUPN in searchResult.Properties[ATTR_uPNSuffixes])
                    {
                        // Suffixes from trust objects are appended after the partition suffixes,
                        // so the list keeps the forest entries first.
                        upnList.Add(altUPN);
                    }
                }
            }
            return upnList;
        }
    }
}
