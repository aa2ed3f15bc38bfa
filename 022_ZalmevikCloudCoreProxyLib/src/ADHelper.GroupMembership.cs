/*
 * Decides which of a list of candidate groups a directory user belongs to, and supplies the LDAP
 * lookups used to walk group membership. GetFirstValidGroup resolves the user once into a
 * UserPrincipal. For each candidate it then resolves a GroupPrincipal and runs a chain of
 * membership tests, chosen by the configured groups lookup mode. The recursive-search test fills
 * m_userGroupCache with every group it sees, and once that cache exists, later candidates in the
 * same call are matched against it instead of querying the directory again. GroupMemberSearcher's
 * helpers build OR-ed LDAP filters and query a domain controller or global catalog for primary
 * groups, foreign security principals and groups that list given members.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static partial class ADHelper
    {
        #region User Group Related
        private partial class UserGroupHelper
        {
            /// <summary>
            /// Null means membership is evaluated live. GetFirstValidGroup resets it to null, and
            /// IsUserInGroupByLdapRecursiveSearch replaces it with a new bag holding every group
            /// its search reports. While it is non-null, IsUserPrincipalInGroup answers from it
            /// alone. A ConcurrentBag lets the Found handler add entries without a lock.
            /// </summary>
            private ConcurrentBag<SearchResult> m_userGroupCache;
            private readonly string m_user;
            /// <summary>
            /// Candidate group names, checked in enumeration order. Each may be a bare name,
            /// name@domain or DOMAIN\name, as split by CreateGroupPrincipalAndRunAction.
            /// </summary>
            private readonly IEnumerable<string> m_groups;

            public UserGroupHelper(string user, IEnumerable<string> groups)
            {
                m_user = user;
                m_groups = groups;
            }

            /// <summary>
            /// Returns the first entry of m_groups the user belongs to, or null when none matches
            /// or the user cannot be resolved to a UserPrincipal. FirstOrDefault stops at the first
            /// match, so groups after it are never queried. Cancel-on-found is passed as true, so a
            /// recursive search stops as soon as the target group appears.
            /// </summary>
            public string GetFirstValidGroup()
            {
                string result = null;
                // Clearing the cache makes each call start with live evaluation instead of reusing
                // groups collected by an earlier call.
                m_userGroupCache = null;
                CreateUserPrincipalAndRunAction(
                    (UserPrincipal user) =>
                    {
                        result = m_groups.FirstOrDefault(
                            group =>
                            {
                                return IsUserPrincipalInGroup(user, group, true);
                            });
                    });
                return result;
            }

            /// <summary>
            ///     This method chases down nested groups recursively, doing so by retrieving the entire
            ///     list of a user's nested groups. Because of the overhead involved in this, it has been
            ///     modified to abort if and when this process finds the specified group to which the user
            ///     is nested.  This will keep the sorts of performance hits we have seen at bay when it
            ///     comes to large flat networks. NOTE: cancelOnFoundInAuthzGroup should only be turned
            ///     off for tests.
            /// </summary>
            private bool IsUserInGroupByLdapRecursiveSearch(UserPrincipal userObj, GroupPrincipal groupObj,
                                                            bool cancelOnFound)
            {
                bool groupFound = false;
                try
                {
                    var groupDn = groupObj.DistinguishedName;
                    // If the underlying object is not a DirectoryEntry, or the group has no DN, no
                    // search runs and false is returned.
                    var de = userObj.GetUnderlyingObject() as DirectoryEntry;
                    if (!string.IsNullOrEmpty(groupDn) && de != null)
                    {
                        // Linking to the operation's token means the walk stops either when the
                        // surrounding proxy operation is cancelled or when the handler below
                        // cancels after finding the group.
                        var cancelTokenSource =
                            CancellationTokenSource.CreateLinkedTokenSource(
                                ProxyOperationContext.Current.CancellationToken);
                        using (
                            var adHelper = new GroupMemberSearcher(new AbstractDirectoryEntry(de),
                                cancelTokenSource.Token, ADConsts.ATTR_distinguishedName))
                        {
                            // A fresh bag for each search; from here on, IsUserPrincipalInGroup
                            // reads later candidates from it rather than querying again.
                            m_userGroupCache = new ConcurrentBag<SearchResult>();
                            adHelper.Found += g =>
                            {
                                m_userGroupCache.Add(g);
                                // Each reported group is cached first, then its first
                                // distinguishedName value is compared with the target DN ignoring
                                // case, so CN=Ops,DC=a,DC=b matches cn=ops,dc=a,dc=b.
                                if (groupDn.Equals(g.Properties[ADConsts.ATTR_distinguishedName].OfType<string>().FirstOrDefault(), StringComparison.OrdinalIgnoreCase))
                                {
                                    groupFound = true;

                                    if (cancelOnFound)
                                    {
                                        cancelTokenSource.Cancel();
                                    }
                                }
                            };
                            // Search reports groups through the Found event, so the outcome is
                            // read from groupFound rather than from a return value.
                            adHelper.Search();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (AggregateException ae)
                {
                    // Cancellation, whether thrown directly or wrapped in an AggregateException,
                    // is how a successful early stop ends, so only other failures are logged.
                    // groupFound keeps whatever the handler set before the throw.
                    if (!(ae.Flatten().InnerException is OperationCanceledException))
                        s_logger.WarnFormat("Exception occured in UserInAuthzGroup catch:\n{0}", ae);
                }
                catch (Exception ex)
                {
                    s_logger.WarnFormat("Exception occured in UserInAuthzGroup catch:\n{0}", ex);
                }

                return groupFound;
            }

            /// <summary>
            ///     Implements an LDAP query approach to efficiently detect when a user is nested to a group. 
            ///     NOTE: For this approach to work, the group must be AGUG, either
            ///     directly or through nesting. (For more details, see http://msdn.microsoft.com/en-us/library/aa772190(VS.85).aspx)
            /// </summary>
            private static bool IsUserInGroupByLdapChainSearch(UserPrincipal userObj, GroupPrincipal groupObj)
            {
                try
                {
                    // All three identity values must be present. If the user DN, the SID or the
                    // naming context of the group's domain is missing, the method logs and returns
                    // false without searching.
                    var sid = userObj.Sid;
                    var userDn = userObj.DistinguishedName;
                    var groupDn = groupObj.DistinguishedName;
                    // The group's domain is derived from its DN and used both to look up its
                    // naming context and to pick a domain controller in that domain.
                    var groupFqdn = ADUtility.DomainFromDN(groupDn);
                    var ncName = ADHelper.GetDomainByFqdn(groupFqdn).Get<string>(DomainFields.NamingContext);

                    if (userDn != null && sid != null && ncName != null)
                    {
                        // The placeholders line up with the String.Format arguments below: {0} is
                        // the escaped user DN, {1} the SID string and {2} the escaped naming
                        // context. Both clauses use the same matching rule and differ only in
                        // whether the member is the user's own DN or a foreign-security-principal
                        // DN.
                        var foreignMemberFormat = "(member:1.2.840.113556.1.4.1941:=CN={1},CN=ForeignSecurityPrincipals,{2})";
                        var memberFormat = "(member:1.2.840.113556.1.4.1941:={0})";

                        // If the group is in a trusted domain, then we can't guess the
                        // authoritative domain name of the user.  It is expected that
                        // they will exist in a FSP in this group.

                        string filter = String.Format("(|" + memberFormat + foreignMemberFormat + ")",
                            Zalmevik.Dravonex.Core.Utilities.ADUtils.EscapeSearchFilterLiteral(userDn), sid,
                            Zalmevik.Dravonex.Core.Utilities.ADUtils.EscapeSearchFilterLiteral(ncName));
                        // The search is rooted at the group's DN with Base scope, so it can return
                        // at most the group itself, and only when the OR filter matches; Any()
                        // therefore reads as membership. Example: user CN=U,DC=x with SID S gives
                        // (|(member:…:=CN=U,DC=x)(member:…:=CN=S,CN=ForeignSecurityPrincipals,DC=y)).
                        var items = ADHelper.SearchFromDomainController(
                            SearchProtocol.Ldap,
                            dcInfo => ADHelper.IsDomainControllerInDomain(dcInfo, groupFqdn),
                            DCSelectionOption.ThrowOnNoDC,
                            groupDn,
                            searcher =>
                            {
                                searcher.Filter = filter;
                                searcher.SearchScope = SearchScope.Base;
                                searcher.PropertiesToLoad.Add(ADConsts.ATTR_distinguishedName);
                            });
                        return items.Any();
                    }

                    s_logger.WarnFormat("Cannot find user in group. userDN:{0} userSid:{1} groupNC:{2}", userDn, sid, ncName);
                }
                catch (Exception ex)
                {
                    // Any lookup or search failure is logged and treated as not a member, which
                    // lets FindIfUserInGroup fall through to its later tests.
                    s_logger.WarnFormat("Exception occured in UserInNestedGroup catch:\n{0}", ex);
                }
                return false;
            }

            /// <summary>
            /// Resolves m_user to a UserPrincipal bound to a PrincipalContext for the user's own
            /// domain and the server named in its LDAP path, runs userAction on it, and disposes
            /// both. If the user entry or principal cannot be produced, it logs and returns without
            /// calling the action. COM failures are logged with a permissions hint and rethrown;
            /// other exceptions propagate unlogged.
            /// </summary>
            private void CreateUserPrincipalAndRunAction(Action<UserPrincipal> userAction)
            {
                // Only these attributes are loaded, and the same list is passed to
                // SerializeDirectoryEntry to build the input for
                // GetUserPrincipalFromDirectoryEntry.
                var propertiesToLoad = new[] { ADConsts.ATTR_distinguishedName, ADConsts.ATTR_userPrincipalName, "samAccountName" };
                using (var directoryEntry = FindUserObject(m_user, propertiesToLoad).GetDirectoryEntry())
                {

                    if (directoryEntry == null)
                    {
                        s_logger.ErrorFormat("UserGroupValidator - Failed to get user DirectoryEntry {0}.", m_user);
                        return;
                    }
                    try
                    {
                        // Read the path to set the context
                        var parsedDomain = ADUtility.ParseLdapPath(directoryEntry.Path);
                        var directoryEntryProperties = ADHelper.SerializeDirectoryEntry(directoryEntry, false, propertiesToLoad);
                        // Create a targeted PrincipalContext 
                        // Allows group memberships to be calculated.
                        var domainInfoByPFqdn = ADHelper.GetDomainByFqdn(parsedDomain[LdapPathPart.Fqdn]);
                        // The server comes from the entry's own path, so the principal lookup
                        // targets that server rather than leaving the choice to the context.
                        var server = parsedDomain[LdapPathPart.Server];

                        using (var context = ADHelper.GetPrincipalContext(domainInfoByPFqdn, server))
                        using (var userObj = GetUserPrincipalFromDirectoryEntry(context, directoryEntryProperties))
                        {
                            if (userObj == null)
                            {
                                s_logger.ErrorFormat("UserGroupValidator - Failed to create UserPrincipal {0}", m_user);
                            }
                            else
                            {
                                userAction(userObj);
                            }
                        }
                    }
                    catch (COMException ex)
                    {
                        // LDAP_NO_SUCH_ATTRIBUTE only changes the log wording; both branches
                        // rethrow, so the caller sees the failure.
                        if (ex.ErrorCode == LDAP_NO_SUCH_ATTRIBUTE)
                        {
                            s_logger.ErrorFormat("Likely AD permission issue - Creating group principal and running action failed due to a COM exception: {0}", ex);
                        }
                        else
                        {
                            s_logger.ErrorFormat("Creating group principal and running action failed due to a COM exception (check AD permissions): {0}", ex);
                        }
                        throw;
                    }
                }
            }

            /// <summary>
            /// Resolves a group name into a GroupPrincipal in the matching domain and runs
            /// groupAction on it. A null action returns at once. A group that cannot be found is
            /// logged and the action is not run, which leaves the caller's result unchanged.
            /// </summary>
            private void CreateGroupPrincipalAndRunAction(string group, Action<GroupPrincipal> groupAction)
            {
                if (groupAction == null)
                {
                    return;
                }

                var joinedDomain = Settings.DomainName;
                var groupName = group;
                int indexOfAtSign = group.LastIndexOf('@');
                if (indexOfAtSign > 0)
                {
                    joinedDomain = group.Substring(indexOfAtSign + 1);
                    groupName = group.Substring(0, indexOfAtSign);
                }
                else
                {
                    int indexOfSlash = group.IndexOf("\\");
                    if (indexOfSlash > 0)
                    {
                        joinedDomain = group.Substring(0, indexOfSlash);
                        groupName = group.Substring(indexOfSlash + 1);
                    }
                }

                try
                {
                    var domainInfo = ADHelper.GetDomain(joinedDomain);
                    // The context is built with a null server, leaving the choice to
                    // GetPrincipalContext, unlike the user context, which passes the server from
                    // the entry path.
                    using (var context = ADHelper.GetPrincipalContext(domainInfo, null))
                    using (var groupObj = GroupPrincipal.FindByIdentity(context, groupName))
                    {
                        if (groupObj == null)
                        {
                            s_logger.ErrorFormat("UserGroupValidator - Failed to create GroupPrincipal {0}", group);
                        }
                        else
                        {
                            groupAction(groupObj);
                        }
                    }
                }
                catch (COMException ex)
                {
                    // As on the user path, the error code only selects the message.
                    // IsUserPrincipalInGroup catches the rethrown COMException and reports false
                    // for this group.
                    if (ex.ErrorCode == LDAP_NO_SUCH_ATTRIBUTE)
                    {
                        s_logger.ErrorFormat("Likely AD permission issue - Creating group principal and running action failed due to a COM exception: {0}", ex);
                    }
                    else
                    {
                        s_logger.ErrorFormat("Creating group principal and running action failed due to a COM exception (check AD permissions): {0}", ex);
                    }
                    throw;
                }
            }

            /// <summary>
            ///     Uses the AuthorizationGroups method of the .NET API.
            ///     This method will perform an implicit search of the entire
            ///     nested group structure from the current UserObject's point
            ///     of view.  The result is the discovery of all nested groups
            ///     that the user belongs to, nested recursively.  Depending on the
            ///     size of the AD network, this could pose a severe performance problem.
            /// </summary>
            private static bool IsUserInAuthzGroup(UserPrincipal userObj, GroupPrincipal groupObj)
            {
                try
                {
                    // Contains walks the authorization groups returned for the user until groupObj
                    // turns up, which is why FindIfUserInGroup reaches this only in
                    // GroupsLookupMode.All. Any exception, including one raised during
                    // enumeration, yields false.
                    return userObj.GetAuthorizationGroups().Contains(groupObj);
                }
                catch (Exception)
                {
                    // We fail on purpose
                    return false;
                }
            }

            /// <summary>
            /// Resolves the group, applies the lookup mode's group-type filter, then answers either
            /// from m_userGroupCache or through FindIfUserInGroup. COM failures, direct or as the
            /// inner exception, are logged and give false, so GetFirstValidGroup can move on to the
            /// next candidate. Any other exception is logged and rethrown. If the group cannot be
            /// resolved, the action never runs and false is returned.
            /// </summary>
            private bool IsUserPrincipalInGroup(UserPrincipal user, string group, bool cancelOnFoundInAuthzGroup)
            {
                var result = false;
                try
                {
                    CreateGroupPrincipalAndRunAction(
                        group,
                        groupObj =>
                        {
                            var groupsLookupMode = GetGroupsLookupMode();
                            // In GlobalAndUniversalUsingTokenGroups, GetTokenGroupSids reads
                            // tokenGroupsGlobalAndUniversal unless overridden. A group of any
                            // other type is therefore rejected here with false instead of being
                            // checked.
                            if (groupsLookupMode == GroupsLookupMode.GlobalAndUniversalUsingTokenGroups &&
                                !IsGroupUniversalOrGlobalSecurityGroup(groupObj))
                            {
                                s_logger.WarnFormat(
                                    "IsUserPrincipalInGroup({0},{1}) - groupName ({2}) is not a global or universal security group. Not proceeding further.",
                                    m_user, group, groupObj.Name);
                                result = false;
                                return;
                            }

                            // AllUsingTokenGroups also accepts domain-local groups, in line with
                            // its use of the tokenGroups attribute in GetTokenGroupSids.
                            if (groupsLookupMode == GroupsLookupMode.AllUsingTokenGroups &&
                                !IsGroupDomainLocalOrUniversalOrGlobalSecurityGroup(groupObj))
                            {
                                s_logger.WarnFormat(
                                    "IsUserPrincipalInGroup({0},{1}) - groupName ({2}) is not a domain local or global or universal security group. Not proceeding further.",
                                    m_user, group, groupObj.Name);
                                result = false;
                                return;
                            }

                            // A non-null cache means a recursive search has already run in this
                            // GetFirstValidGroup call, so the collected groups are used instead of
                            // a new query.
                            if (m_userGroupCache != null)
                            {
                                s_logger.DebugFormat("Checking if user {0} is in group {1} from user group cache.",
                                    user.UserPrincipalName, groupObj.DistinguishedName);
                                result = FindIfUserInGroupFromCache(group, groupObj);
                            }
                            else
                            {
                                s_logger.DebugFormat("Checking if user {0} is in group {1} by evaluating group membership.",
                                    user.UserPrincipalName, groupObj.DistinguishedName);
                                result = FindIfUserInGroup(user, group, groupObj, groupsLookupMode, cancelOnFoundInAuthzGroup);
                            }
                        });
                }
                catch (Exception e)
                {
                    s_logger.WarnFormat("IsUserPrincipalInGroup({0},{1}) - Error checking user principal in group : {2}",
                        m_user, group, e);

                    if (e is COMException || e.InnerException is COMException)
                    {
                        result = false;
                    }
                    else
                    {
                        throw;
                    }
                }
                // Logged on every path that returns, including the COM-failure path that set
                // false.
                s_logger.DebugFormat("Result for IsUserPrincipalInGroup for user {0} and group {1} is {2}", user.UserPrincipalName, group, result);
                return result;
            }

            /// <summary>
            /// Matches groupObj against each cached SearchResult through DoesCachedGroupMatch. A
            /// miss is logged as a warning because, with a cache present, there is no live fallback
            /// for this group.
            /// </summary>
            private bool FindIfUserInGroupFromCache(string group, GroupPrincipal groupObj)
            {
                var found = false;
                if (m_userGroupCache.FirstOrDefault(
                        cachedGroup => DoesCachedGroupMatch(groupObj, cachedGroup)) != null)
                {
                    found = true;
                    s_logger.InfoFormat("IsUserPrincipalInGroup({0},{1}) - groupName ({2}) Found reason: groupCache",
                        m_user, group, groupObj.Name);
                }
                else
                {
                    s_logger.WarnFormat(
                        "IsUserPrincipalInGroup({0},{1}) - groupName ({2}), groupObj.DistinguishedName ({3}) NOT found because m_userGroupCache does not contain it.",
                        m_user, group, groupObj.Name, groupObj.DistinguishedName);
                }
                return found;
            }

            /// <summary>
            /// Tries membership tests in a fixed order and returns on the first hit. Direct
            /// IsMemberOf comes first; in the three token-group modes, the token-group check alone
            /// then decides. Otherwise it tries the optional Members list, the chain search, the
            /// authorization-groups walk (mode All only), the recursive search (mode
            /// AllUsingRecursiveSearch only) and, with UseAllUserGroupDetectMethods, a DN
            /// comparison over each member.
            /// </summary>
            private bool FindIfUserInGroup(UserPrincipal user, string group, GroupPrincipal groupObj, GroupsLookupMode groupsLookupMode,
                bool cancelOnFoundInAuthzGroup)
            {
                if (user.IsMemberOf(groupObj))
                {
                    s_logger.InfoFormat("IsUserPrincipalInGroup({0},{1}) - groupName ({2}) Found reason: IsMemberOf",
                        m_user, group, groupObj.Name);
                    return true;
                }

                // Token-group modes end here either way: a miss returns false without trying the
                // LDAP or Members tests below.
                if (groupsLookupMode == GroupsLookupMode.GlobalAndUniversalUsingTokenGroups ||
                    groupsLookupMode == GroupsLookupMode.AllNestedUsingTokenGroups ||
                    groupsLookupMode == GroupsLookupMode.AllUsingTokenGroups)
                {
                    if (IsUserInTokenGroup(user, groupObj))
                    {
                        s_logger.InfoFormat("IsUserPrincipalInGroup({0},{1}) - groupName ({2}) Found reason: IsUserInTokenGroup",
                            m_user, group, groupObj.Name);
                        return true;
                    }
                    s_logger.DebugFormat("IsUserPrincipalInGroup: User {0} is not member of ({1},{2})",
                        m_user, group, groupObj.Name);
                    return false;
                }

                // The setting guards this Members.Contains test; with it off, both this test and
                // the final DN scan are skipped.
                if (Settings.UseAllUserGroupDetectMethods && groupObj.Members.Contains(user))
                {
                    s_logger.InfoFormat("IsUserPrincipalInGroup({0},{1}) - groupName ({2}) Found reason: Members",
                        m_user, group, groupObj.Name);
                    return true;
                }

                // The chain search runs in every mode that is not a token-group mode, so it is the
                // standard test after IsMemberOf.
                if (IsUserInGroupByLdapChainSearch(user, groupObj))
                {
                    s_logger.InfoFormat(
                        "IsUserPrincipalInGroup({0},{1}) - groupName ({2}) Found reason: IsUserInGroupByLdapChainSearch",
                        m_user, group, groupObj.Name);
                    return true;
                }

                if (groupsLookupMode == GroupsLookupMode.All && IsUserInAuthzGroup(user, groupObj))
                {
                    s_logger.InfoFormat("IsUserPrincipalInGroup({0},{1}) - groupName ({2}) Found reason: IsUserInAuthzGroup (old)",
                        m_user, group, groupObj.Name);
                    return true;
                }

                if (groupsLookupMode == GroupsLookupMode.AllUsingRecursiveSearch &&
                    IsUserInGroupByLdapRecursiveSearch(user, groupObj, cancelOnFoundInAuthzGroup))
                {
                    s_logger.InfoFormat(
                        "IsUserPrincipalInGroup({0},{1}) - groupName ({2}) Found reason: IsUserInGroupByLdapRecursiveSearch",
                        m_user, group, groupObj.Name);
                    return true;
                }

                if (Settings.UseAllUserGroupDetectMethods)
                {
                    foreach (Principal p in groupObj.Members)
                    {

                        // Compares each member's DN with the user's DN using ordinal,
                        // case-sensitive string equality, and stops at the first equal one.
                        if (p.DistinguishedName.Equals(user.DistinguishedName))
                        {
                            s_logger.InfoFormat(
                                "IsUserPrincipalInGroup({0},{1}) - groupName ({2}) Found reason: Members.DistinguishedName",
                                m_user, group, groupObj.Name);
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Looks up groupObj's SID among the user's token-group SIDs. SecurityIdentifier's ==
            /// compares SID values, and FirstOrDefault yields null when none matches.
            /// GetTokenGroupSids throws for modes that are not token-group modes, and
            /// FindIfUserInGroup calls this only in those three modes.
            /// </summary>
            private static bool IsUserInTokenGroup(UserPrincipal user, GroupPrincipal groupObj)
            {
                var userSid = GetTokenGroupSids(user).FirstOrDefault(gsid => gsid == groupObj.Sid);
                if (userSid == null)
                {
                    s_logger.DebugFormat(
                        "User {0} is NOT member of token group {1}. Group DN: {2}, ObjectGuid: {3}. Name: {4}",
                        user.UserPrincipalName, groupObj.Sid, groupObj.DistinguishedName, groupObj.Guid, groupObj.Name);
                    return false;
                }
                s_logger.DebugFormat("User {0} is member of token group {1}. Group DN: {2}, ObjectGuid: {3}. Name: {4}",
                    user.UserPrincipalName, groupObj.Sid, groupObj.DistinguishedName, groupObj.Guid, groupObj.Name);
                return true;
            }

            /// <summary>
            /// Chooses which constructed attribute to read and delegates to
            /// UnsafeGetTokenGroupSids. AllUsingTokenGroups reads tokenGroups, the other two token
            /// modes read tokenGroupsGlobalAndUniversal, and a non-null tokenGroupsAttributeName
            /// setting overrides either choice.
            /// </summary>
            private static IEnumerable<SecurityIdentifier> GetTokenGroupSids(AuthenticablePrincipal authablePrincipal)
            {
                //can't use below 2 buildin properties:
                //1. GroupPrincipal.IsSecurityGroup
                //2  AuthenticablePrincipal.GetGroups()
                //Because there two function only return one tokengroup(end user manual), but what we need:
                // 1) search current domain - GetGroups()/IsSecurityGroup return cached information, but here we need always pull fresh data from dc
                // 2) search forest-able multiple domain - GetGroups()/IsSecurityGroup cannot do this,need do it manually(in P/Invoke)
                //3) inner group relationship can be determinal - GetGroups()/IsSecurityGroup just return all groups(flattened) for this user.
                //
                //For "end user manual"
                //(1) http://msdn.microsoft.com/en-us/library/bb546188.aspx
                //  "The returned array contains one AuthzdLDAPQueryData object for each entry in the tokenGroups property, except when the tokenGroups property contains more than one identical objectSid value."
                // (2) http://msdn.microsoft.com/en-us/library/system.directoryservices.accountmanagement.authorizationgroups.aspx last remark.

                var groupsLookupMode = GetGroupsLookupMode();
                // Any mode outside the three token-group modes is a caller error; it is logged and
                // then thrown as InvalidOperationException.
                if (groupsLookupMode != GroupsLookupMode.AllNestedUsingTokenGroups &&
                    groupsLookupMode != GroupsLookupMode.GlobalAndUniversalUsingTokenGroups && groupsLookupMode != GroupsLookupMode.AllUsingTokenGroups)
                {
                    s_logger.WarnFormat("Cannot call this API for groups look mode of {0}", groupsLookupMode);
                    throw new InvalidOperationException("Cannot call this API for groups look mode of " + groupsLookupMode);
                }
                string sAttributeName = groupsLookupMode == GroupsLookupMode.AllUsingTokenGroups ? "tokenGroups" : "tokenGroupsGlobalAndUniversal";
                string value = Settings.GetString("tokenGroupsAttributeName", null);
                if (value != null)
                {
                    sAttributeName = value;
                }
                s_logger.DebugFormat(
                    "Fetching token groups from constructed attribute {0} with mode {1}",
                    sAttributeName,
                    groupsLookupMode);
                return UnsafeGetTokenGroupSids(authablePrincipal, sAttributeName);
            }
        }
        #endregion

        private partial class GroupMemberSearcher : IDisposable
        {
            private static readonly string[] MANDATORY_AD_ATTRIBUTES
                = new[] { "objectClass", "primaryGroupID", "objectSid", "distinguishedName", "groupType" };

            /// <summary>
            /// Finds the entry's primary group by building its SID from the domain SID and the
            /// entry's primaryGroupID, then searching a global catalog in the domain's forest.
            /// Example: domain SID S-1-5-21-1-2-3 with primaryGroupID 1105 gives the filter value
            /// S-1-5-21-1-2-3-1105.
            /// </summary>
            private IEnumerable<SearchResult> GetPrimaryGroup(DataEntity domainInfo, AbstractDirectoryEntry entry, string[] attributes)
            {
                var fqdn = domainInfo.Get<string>(DomainFields.Fqdn);
                var forestName = domainInfo.Get<string>(DomainFields.ForestName);
                var domainSid = domainInfo.Get<SecurityIdentifier>(DomainFields.Sid);
                // Without a domain SID or a primaryGroupID no group SID can be built, so an empty
                // sequence is returned. A missing ID is logged only when the entry's objectClass
                // values include user, checked case-insensitively.
                if (domainSid == null)
                {
                    s_logger.WarnFormat("No domain SID ID for {0}", fqdn);
                    return Enumerable.Empty<SearchResult>();
                }
                var groupId = entry.GetValue<object>(ADConsts.ATTR_primaryGroupID);
                if (groupId == null)
                {
                    if (entry.GetValues<string>(ADConsts.ATTR_objectClass).Contains("user", StringComparer.OrdinalIgnoreCase))
                    {
                        s_logger.InfoFormat("No primary group ID for user {0}", entry.Path);
                    }
                    return Enumerable.Empty<SearchResult>();
                }

                try
                {
                    return ADHelper.SearchFromDomainController(
                        SearchProtocol.GC,
                        dcInfo => ADHelper.IsDomainControllerInForest(dcInfo, forestName),
                        DCSelectionOption.ThrowOnNoDC,
                        searcher =>
                        {
                            searcher.Filter = String.Format("(&(objectCategory=group)(objectClass=group)(objectSid={0}-{1}))", domainSid, groupId);
                        });
                }
                catch (Exception ex)
                {
                    // Search failures are logged and turned into an empty sequence, so callers get
                    // no primary group rather than an exception.
                    s_logger.WarnFormat("Fail to get primary group for {0}: {1}", domainSid, ex);
                    return Enumerable.Empty<SearchResult>();
                }
            }
            /// <summary>
            /// Looks up foreign-security-principal objects whose cn equals one of memberSids, using
            /// a global catalog in the named forest, and loads the requested attributes. ToList
            /// forces enumeration inside the try, so search errors are caught here. On failure it
            /// logs and returns null, not an empty sequence, so callers have to handle null.
            /// </summary>
            private IEnumerable<SearchResult> GetForeignSecurityPrincipals(DataEntity forestInfo, string[] memberSids, params string[] attributes)
            {
                var forestName = forestInfo.Get<string>(ForestFields.Name);
                try
                {
                    return ADHelper.SearchFromDomainController(
                        SearchProtocol.GC,
                        dcInfo => ADHelper.IsDomainControllerInForest(dcInfo, forestName),
                        DCSelectionOption.ThrowOnNoDC,
                        searcher =>
                        {
                            // Example: two SIDs A and B give
                            // (&(objectClass=foreignSecurityPrincipal)(|(cn=A)(cn=B))).
                            searcher.Filter = FillFilter(memberSids,
                                "(&(objectClass=foreignSecurityPrincipal){0})",
                                "(cn={0})");
                            foreach (var attr in attributes)
                            {
                                searcher.PropertiesToLoad.Add(attr);
                            }
                        })
                        .ToList();
                }
                catch (Exception ex)
                {
                    s_logger.WarnFormat("Fail to get foreign security principals from {0} for {1}: {2}", forestName, string.Join(", ", memberSids), ex);
                }
                return null;
            }
            /// <summary>
            /// Queries an LDAP domain controller of the given domain for groups whose member
            /// attribute holds any of memberDNs. Cancellation returns an empty sequence without
            /// logging; COM and other failures are logged and also yield an empty sequence.
            /// </summary>
            private IEnumerable<SearchResult> GetGroupsFromDomain(string fqdn, string[] memberDNs, string[] attributes)
            {
                try
                {
                    var items = ADHelper.SearchFromDomainController(
                        SearchProtocol.Ldap,
                        dcInfo => ADHelper.IsDomainControllerInDomain(dcInfo, fqdn),
                        DCSelectionOption.ThrowOnNoDC,
                        searcher =>
                        {
                            searcher.Filter = FillFilter(memberDNs, "(&(objectClass=group){0})", "(member={0})");
                        });
                    return items;
                }
                catch (OperationCanceledException)
                {
                    return Enumerable.Empty<SearchResult>();
                }
                catch (COMException ex)
                {
                    s_logger.WarnFormat("Fail to get groups from domain {0} for {1}: {2}", fqdn, string.Join(", ", memberDNs), ex);
                    return Enumerable.Empty<SearchResult>();
                }
                catch (Exception ex)
                {
                    s_logger.WarnFormat("Fail to get groups from domain {0} for {1}: {2}", fqdn, string.Join(", ", memberDNs), ex);
                    return Enumerable.Empty<SearchResult>();
                }
            }
            /// <summary>
            /// Runs the same member query as GetGroupsFromDomain, but against a global catalog in
            /// the named forest, and loads the given attributes. Any failure, cancellation
            /// included, is logged and yields an empty sequence.
            /// </summary>
            private IEnumerable<SearchResult> GetGroupsFromGC(DataEntity forestInfo, string[] memberDNs, string[] attributes)
            {
                var forestName = forestInfo.Get<string>(ForestFields.Name);
                try
                {
                    var items = ADHelper.SearchFromDomainController(
                        SearchProtocol.GC,
                        dcInfo => ADHelper.IsDomainControllerInForest(dcInfo, forestName),
                        DCSelectionOption.ThrowOnNoDC,
                        searcher =>
                        {
                            searcher.Filter = FillFilter(memberDNs, "(&(objectClass=group){0})", "(member={0})");
                            foreach (var attr in attributes)
                            {
                                searcher.PropertiesToLoad.Add(attr);
                            }
                        });
                    return items;
                }
                catch (Exception ex)
                {
                    s_logger.WarnFormat("Fail to get groups from GC {0} for {1}: {2}", forestName, string.Join(", ", memberDNs), ex);
                    return Enumerable.Empty<SearchResult>();
                }
            }
            /// <summary>
            /// Builds an LDAP filter from one or more values, escaping each one as a filter literal
            /// before insertion. A single value goes straight into format; several are wrapped in
            /// an OR. Example: units [a, b], format "(&amp;(objectClass=group){0})" and unitFormat
            /// "(member={0})" give (&amp;(objectClass=group)(|(member=a)(member=b))). Null or empty
            /// units throw ArgumentException.
            /// </summary>
            private static string FillFilter(string[] units, string format, string unitFormat)
            {
                if (units == null || units.Length == 0)
                {
                    throw new ArgumentException("units is empty", "units");
                }
                var escaped = units.Select(Zalmevik.Dravonex.Core.Utilities.ADUtils.EscapeSearchFilterLiteral).ToList();
                if (escaped.Count == 1)
                {
                    return String.Format(format, String.Format(unitFormat, escaped[0]));
                }
                return String.Format(format, String.Format("(|{0})", escaped.Select(name => String.Format(unitFormat, name)).Aggregate((n1, n2) => n1 + n2)));
            }

            /// <summary>
            /// Holds nothing to release; implementing IDisposable lets the searcher sit in a using
            /// block, as the recursive search does.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
