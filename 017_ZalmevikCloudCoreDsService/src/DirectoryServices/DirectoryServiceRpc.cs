using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Globalization;

using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.Interfaces.DirectoryServices;
using Zalmevik.Cloud.Core.ProxyLib;

using log4net;

using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.DsService.DirectoryServices
{
    public class DirectoryServiceRpc : CloudOnlyRpcController, IADDirectoryService
    {
        private readonly string m_altValidateAttribute = "zalmevik.com.alt.validate";
        private readonly ILog m_logger = LogManager.GetLogger("IDirectoryServiceRpc");
        private static readonly BadPasswordCache s_badpasscache = new BadPasswordCache();
        private static readonly KeyedObjectCache<Guid, CachedPagedActiveDirectorySearch> s_cachedSearches =
            new KeyedObjectCache<Guid, CachedPagedActiveDirectorySearch>(TimeSpan.FromMinutes(10));

        #region IADDirectoryService
        /// <summary>
        /// Validate the user name and password
        /// </summary>
        /// <param name="username">The name of the user</param>
        /// <param name="password">The password of the user</param>
        /// <param name="requestType">RequestType</param>
        /// <returns>The verify result</returns>
        public VerifyResult VerifyUser(string username, string password, RequestType requestType = RequestType.DEFAULT)
        {
            VerifyResult verifyResult = new VerifyResult();
            if (username == null)
            {
                return verifyResult;
            }

            try
            {
                if (Settings.GetBool("DirectoryServiceRpc.EnableAlternatedIdSearch", false))
                {
                    m_logger.DebugFormat("Performing alternateId search for {0}", username);
                    try
                    {
                        // The alternate ID is matched in altSecurityIdentities under the service's
                        // own prefix. The first UPN found replaces the username for both
                        // validation and the bad password cache key.
                        var searchResult = ADHelper.SearchForMultiple(string.Format("(&(objectCategory=person)(altSecurityIdentities={0}:{1}))", m_altValidateAttribute, ADUtils.EscapeSearchFilterLiteral(username)), new[] { "userPrincipalName" }, null, false, System.DirectoryServices.SearchScope.Subtree, 1).FirstOrDefault();
                        if (searchResult != null 
                            && searchResult.Properties.Contains("userPrincipalName")
                            && searchResult.Properties["userPrincipalName"].Count > 0)
                        {
                            username = (string)searchResult.Properties["userPrincipalName"][0];
                            m_logger.DebugFormat("Found object, validate will proceed with userPrincipalName: {0}", username);
                        }
                    }
                    catch (Exception e1)
                    {
                        m_logger.WarnFormat("Failed to find alternateId for {0}: {1}", username, e1);
                    }
                }

                UserAuthenticationResult vuResult;

                // We have a problem that github issue stop all requests if validate at a high speed with a bad
                // password, to fix this problem, we add a BadPasswordCache to cache the result:
                // once a bad password failed with a invalid password, we will fail all repeated requests
                // that with same username and password. Bad password info will be removed on successful validation.
                if (s_badpasscache.IsPasswordBad(username, password, out verifyResult.ErrorCode))
                {
                    m_logger.WarnFormat("Failing repeated validate attempt, bad password cache blocked actual validation");
                    // The code read out of the cache is overwritten, so a cache hit always reports
                    // 1326.
                    verifyResult.ErrorCode = 1326;
                    return verifyResult;
                }

                vuResult = ADHelper.ValidateUser(username, password, true);

                if (null == vuResult.UserObject)
                {
                    m_logger.WarnFormat("Failed to validate user");
                    verifyResult.ErrorCode = vuResult.ErrorCode;
                    // Only 1326, a plain bad password, is cached. Other failures such as locked or
                    // expired accounts go back to AD on every try.
                    if (verifyResult.ErrorCode == 1326)
                    {
                        s_badpasscache.Add(username, password, verifyResult.ErrorCode);
                    }
                }
                else 
                {
                    using (DirectoryEntry user = vuResult.UserObject)
                    {
                        // A successful sign-in clears any cached failures for this username so
                        // later attempts are not blocked.
                        s_badpasscache.Remove(username);

                        // Save the account name of the validated user.
                        try
                        {
                            // The UPN is preferred. If it is missing, indexing throws and
                            // sAMAccountName is used instead. That name becomes the key in
                            // CredentialCache.
                            username = user.Properties["userPrincipalName"][0].ToString();
                        }
                        catch
                        {
                            username = user.Properties["sAMAccountName"][0].ToString();
                        }

                        // Used for AD Getter PowerShell scripts, launched by Powershell,
                        // later steps during the authentication flow need these cached
                        // credentials to get user attributes 
                        string domain = ADUtility.DomainFromDN(user.Path);
                        // The plaintext password is kept in CredentialCache under the resolved
                        // account name and domain for later steps in the same flow.
                        CredentialCache.Add(username, domain, password);


                        // Serialize the directory entry
                        SerializedDirectoryEntry bundle = ADHelper.SerializeDirectoryEntry(user);

                        // Add the group list
                        bundle.Properties[CustomSerializedDirectoryEntryProperties.GroupObjectGuids] = vuResult.GroupList;
                        // The computed expiry is added explicitly as a FILETIME string alongside
                        // the serialized attributes.
                        bundle.Properties["msDS-UserPasswordExpiryTimeComputed"] = new List<string>
                            { ADHelper.GetPasswordExpiryFileTime(user).ToString() };

                        GroupsLookupMode lookupMode = ADHelper.GetGroupsLookupMode();

                        // [B12333]: Edit to set to null if mode does NOT include 'memberOf'
                        if (bundle.Properties.ContainsKey("memberOf")
                            && Settings.SkipDnExpansionForTokenGroups)
                        {
                            if (lookupMode == GroupsLookupMode.TransitiveClosure
                                || lookupMode == GroupsLookupMode.TransitiveClosureWithoutDataCollectionEnabled)
                            {
                                m_logger.DebugFormat("Clearing member of attribute for. Previous count: {0}",
                                    bundle.Properties["memberOf"].Count);
                                bundle.Properties.Remove("memberOf");
                            }
                        }

                        // Set the proper fields
                        verifyResult.UserObect = bundle;
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("AuthenticateUser({0}, ...) Exception: {1}", username, e);
            }

            return verifyResult;
        }

        /// <summary>
        /// Validate the user name and password using new UserDescriptor class
        /// </summary>
        /// <param name="userDesc">The user descripter (consisting of sAMAccountName, objectSid, objectGuid, 
        /// and objectDomain</param>
        /// <param name="password">The password of the user</param>
        /// <param name="requestType">RequestType</param>
        /// <returns>The verify result</returns>
        public VerifyResult VerifyUserV2(ADUserDescriptor userDesc, string password, RequestType requestType = RequestType.DEFAULT)
        {
            VerifyResult verifyResult = new VerifyResult();
            string name = userDesc.UserPrincipalName;
            try
            {
                // We have a problem that github issue stop all requests if validate at a high speed with a bad
                // password, to fix this problem, we add a BadPasswordCache to cache the result:
                // once a bad password failed with a invalid password, we will fail all repeated requests
                // that with same username and password. Bad password info will be removed on successful validation.
                // ErrorCode = 1326 ERROR_LOGON_FAILURE 
                if (s_badpasscache.IsPasswordBad(userDesc.ObjectSid, password, out verifyResult.ErrorCode))
                {
                    verifyResult.ErrorCode = 1326;
                    m_logger.WarnFormat("Failing repeated validate attempt, bad password cache blocked actual validation. Error code: {0}", verifyResult.ErrorCode);
                    return verifyResult;
                }
                
                UserAuthenticationResult vuResult = ADHelper.ValidateUser(userDesc, password, true);

                if(null == vuResult.UserObject)
                {
                    m_logger.WarnFormat("Failed to validate user. Error code : {0}", vuResult.ErrorCode);
                    verifyResult.ErrorCode = vuResult.ErrorCode;

                    // In either case, we log the sid and debug message to trace which debug 
                    // this issue (and what the sid was.)

                    m_logger.DebugFormat("VerifyUserV2: sid => {0}", userDesc.ObjectSid);

                    if (verifyResult.ErrorCode == 1326)
                    {
                        s_badpasscache.Add(userDesc.ObjectSid, password, verifyResult.ErrorCode);
                    }
                }
                else 
                {
                    verifyResult = VerifyUserHelper(vuResult, password, verifyResult);
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("AuthenticateUser( userName: {0}, Distinguished name: {1}, Sid: {2}, guid: {3} )  Exception: {4}", 
                    name, userDesc.DistinguishedName, userDesc.ObjectSid, userDesc.ObjectGuid, e);
            }

            return verifyResult;
        }

        /// <summary>
        /// Helper routine (called from VerifyUserV2) to reduce code size.
        /// </summary>
        public VerifyResult VerifyUserHelper(UserAuthenticationResult vuResult, string password, VerifyResult result)
        {
            string username = null;

            using (DirectoryEntry user = vuResult.UserObject)
            {
                // The cache is cleared by the validated entry's objectSid read as a string. This
                // must match the string form the descriptor supplies in VerifyUserV2.
                s_badpasscache.Remove(user.Properties["objectSid"][0].ToString());

                // Save the account name of the validated user.
                try
                {
                    username = user.Properties["userPrincipalName"][0].ToString();
                }
                catch
                {
                    username = user.Properties["sAMAccountName"][0].ToString();
                }

                // Used for AD Getter PowerShell scripts, launched by Powershell,
                // later steps during the authentication flow need these cached
                // credentials to get user attributes 
                string domain = ADUtility.DomainFromDN(user.Path);
                CredentialCache.Add(username, domain, password);


                // Serialize the directory entry
                SerializedDirectoryEntry bundle = ADHelper.SerializeDirectoryEntry(user);

                // Add the group list
                bundle.Properties[CustomSerializedDirectoryEntryProperties.GroupObjectGuids] = vuResult.GroupList;
                bundle.Properties["msDS-UserPasswordExpiryTimeComputed"] = new List<string>
                    { ADHelper.GetPasswordExpiryFileTime(user).ToString() };

                GroupsLookupMode lookupMode = ADHelper.GetGroupsLookupMode();

                // [B12333]: Edit to set to null if mode does NOT include 'memberOf'
                if (bundle.Properties.ContainsKey("memberOf")
                    && Settings.SkipDnExpansionForTokenGroups)
                {
                    if (lookupMode == GroupsLookupMode.TransitiveClosure
                        || lookupMode == GroupsLookupMode.TransitiveClosureWithoutDataCollectionEnabled)
                    {
                        m_logger.DebugFormat("Clearing member of attribute for. Previous count: {0}",
                            bundle.Properties["memberOf"].Count);
                        bundle.Properties.Remove("memberOf");
                    }
                }

                // Set the proper fields
                result.UserObect = bundle;
            }

            return result;
        }

        /// <summary>Create a group with the specified name.</summary>
        /// <param name="groupname">The name of the group to create.</param>
        /// <returns>Always null; group creation is not supported.</returns>
        public SerializedDirectoryEntry CreateGroup(string groupname)
        {
            return null;
        }

        /// <summary>Create a user with the specified name and password.</summary>
        /// <param name="username">The username to create.</param>
        /// <param name="password">The password for the new user.</param>
        /// <returns>Always null; user creation is not supported.</returns>
        public SerializedDirectoryEntry CreateUser(string username, string password)
        {
            return null;
        }

        /// <summary>Returns the user or group with the specified GUID.</summary>
        /// <param name="uuid">The GUID to search for.</param>
        /// <returns>The directory entry if found, otherwise an exception is thrown.</returns>
        public SerializedDirectoryEntry GetEntity(string uuid)
        {
            return ADHelper.GetEntity(uuid);
        }

        /// <summary>Returns the group with the specified name.</summary>
        /// <param name="groupname">The group name to search for.</param>
        /// <returns>The directory entry if found, null otherwise.</returns>
        public SerializedDirectoryEntry GetGroup(string groupname)
        {
            m_logger.DebugFormat("Looking for groupname: {0}", groupname);

            // B1128456 - Groups can't have UPNs (Can't realy have '@' in their sAMAccountName or name).
            // So if we find a '@', it's group@domain, so lookup unqualified name using domain
            int pos = groupname.LastIndexOf('@');
            // Only an '@' after the first character counts. A leading '@' or none falls through to
            // the unqualified lookup.
            if (pos > 0)
            {
                var qualifiedDomain = groupname.Substring(pos + 1);
                var group = GetGroupInternal(groupname.Substring(0, pos), qualifiedDomain);
                if (group != null)
                    return group;
            }

            // Not in sAMAccountName format, do regular lookup without any domain qualification
            return GetGroupInternal(groupname);
        }

        /// <summary>
        /// Returns null on no match and also on any exception. Errors are logged as warnings and
        /// not rethrown.
        /// </summary>
        private SerializedDirectoryEntry GetGroupInternal(string groupname, string domain = null)
        {
            // Find the group based on the cn (name == common name of the object in the AD) or 
            // sAMAccountName (this could be a different name from the cn, however, most deployment 
            // would set these two attributes with the same value)
            SerializedDirectoryEntry result = null;
            try
            {
                string filter = string.Format("(&(objectCategory=group)(|(sAMAccountName={0})(name={0})))",
                                         ADUtils.EscapeSearchFilterLiteral(groupname));

                // A null domain means the configured default domain.
                domain = domain ?? Settings.DomainName;
                m_logger.DebugFormat("Searching for group with sAMAccountName or name of: {0} domain: {1}", groupname, domain);
                // Only the first match is used when several groups share the name or
                // sAMAccountName.
                var searchResult = ADHelper.SearchForMultiple(filter, domain).FirstOrDefault();
                if (searchResult != null)
                {
                    result = ADHelper.SerializeDirectoryEntry(searchResult);
                    m_logger.DebugFormat("Found: {0}", searchResult.Path);
                }
                else
                {
                    m_logger.DebugFormat("Not found");
                }
            }
            catch (Exception e)
            {
                m_logger.WarnFormat("Failed to get group {0}: {1}", groupname, e);
            }

            return result;
        }

        /// <summary>Returns the user with the specified name.</summary>
        /// <param name="username">The user name to search for.</param>
        /// <returns>The directory entry if found, null otherwise.</returns>
        public SerializedDirectoryEntry GetUser(string username)
        {
            m_logger.DebugFormat("GetUser({0})", username);
            // The found object is passed straight in, so SerializeUserWithFullAttribute has to
            // accept a user that was not found.
            var user = ADHelper.SerializeUserWithFullAttribute(ADHelper.FindUserObject(username));
            if (null == user)
            {
                m_logger.DebugFormat("User object not found");
                return null;
            }

            m_logger.DebugFormat("User object found, serializing ({0})", user.Path);
            ADHelper.AddCalculatedPropsToUser(user);

            m_logger.DebugFormat("Returning the found user ({0})", user.Path);

            return user;
        }

        /// <summary>Returns true if the specified user is a member of the specified group.</summary>
        /// <param name="username">The account name of the user.</param>
        /// <param name="groupname">The name of the group.</param>
        /// <returns>True if the user is in the group, false otherwise.</returns>
        public bool UserInGroup(string username, string groupname)
        {
            m_logger.DebugFormat("UserInGroup({0}, {1})", username, groupname);
            try
            {
                bool fInGroup = ADHelper.UserInGroup(username, groupname);

                m_logger.DebugFormat("Result => {0}", fInGroup);
                return fInGroup;
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("UserInGroup({0}, {1}) Exception: {2}", username, groupname, e);
            }

            return false;
        }

        /// <summary>Returns true if the specified user is a member of the specified group.</summary>
        /// <param name="userdesc">The descriptor of the user.</param>
        /// <param name="groupdesc">The descriptor of the group.</param>
        /// <returns>True if the user is in the group, false otherwise.</returns>
        public bool UserInGroupV2(ADUserDescriptor userdesc, GroupDescriptor groupdesc)
        {
            m_logger.DebugFormat("UserInGroupV2({0}, {1})", userdesc.UserPrincipalName, groupdesc.UserPrincipalName);
            try
            {
                bool fInGroup = ADHelper.UserInGroup(userdesc.UserPrincipalName, groupdesc.UserPrincipalName);
                m_logger.DebugFormat("Result => {0}", fInGroup);
                return fInGroup;
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("UserInGroupV2({0}, {1}) Exception: {2}", userdesc.UserPrincipalName, groupdesc.UserPrincipalName, e);
            }

            return false;
        }

        /// <summary>Returns a limited number of search results matching the specified filter.</summary>
        /// <param name="searchArguments">Parameters for the search.</param>
        /// <returns>Search results containing multiple directory entries.</returns>
        public PagedActiveDirectorySearchResult PagedSearch(PagedActiveDirectorySearch searchArguments)
        {
            CachedPagedActiveDirectorySearch cachedSearch = null;
            // An empty SearchId starts a new cached search. Entries expire from the cache after
            // ten minutes of the KeyedObjectCache lifetime.
            if (Guid.Empty == searchArguments.SearchId)
            {
                // Always create the new search, since we don't really have a reliable way to detect when the search
                // is no longer needed; the server could cancel the connection, the client might never interpret the 
                // result as not having continuation, the service might not be fully stateful, etc.
                // This means that, potentially, there will be cached search results that take up memory in perpetuity.
                // If abuse is seen, could consider best-effort to identify that and store an "already active search" 
                // index somewhere, but clients would need to be able to provide deterministic search context enough 
                // that the exact same search against would yield the exact same search results.
                cachedSearch = new CachedPagedActiveDirectorySearch(searchArguments);
                s_cachedSearches.Add(cachedSearch.SearchId, cachedSearch);
            }
            else
            {
                // Retrieve an existing active search
                m_logger.DebugFormat("PagedSearch continuation request: {0}:{1}", searchArguments.Filter,
                    searchArguments.SearchId);
                try
                {
                    cachedSearch = s_cachedSearches.Get(searchArguments.SearchId);
                    // Clients give the offset to resume from, so a cached search can be re-read
                    // from any position.
                    cachedSearch.ContinueAt = searchArguments.ContinueAt;
                }
                catch (KeyNotFoundException)
                {
                    m_logger.DebugFormat("PagedSearch ID not found. Starting new search from {0}.", searchArguments.ContinueAt);
                    cachedSearch = new CachedPagedActiveDirectorySearch(searchArguments);
                    s_cachedSearches.Add(cachedSearch.SearchId, cachedSearch, true);
                }
            }

            // Return the cached results, if any, based on our pagination criteria
            PagedActiveDirectorySearchResult pageResult = cachedSearch.NextPage();

            // If the current results are the last of the results, remove from current cached search.
            if (!pageResult.Continues)
            {
                s_cachedSearches.Remove(cachedSearch.SearchId);
            }

            // Results may be null, and the log counts that as zero.
            m_logger.DebugFormat("PagedSearch {0} returning {1} results, continues: {2}", cachedSearch.SearchId, pageResult.Results == null ? 0 : pageResult.Results.Count, pageResult.Continues);

            return pageResult;
        }

        /// <summary> Cleaup the current cahced search as reqested.</summary>
        /// <param name="searchArguments">Parameters for the search.</param>
        public void ClosePagedSearch(PagedActiveDirectorySearch searchArguments)
        {
            m_logger.DebugFormat("Closing out paged search: {0}", searchArguments.SearchId);
            s_cachedSearches.Remove(searchArguments.SearchId);
        }

        public SerializedDirectoryEntry GetObjectByPath(string path)
        {
            return ADHelper.GetObjectByPath(path);
        }

        public GetDirectoryObjectsResult GetDirectoryObjects(GetDirectoryObjectsParam getDirectoryObjectsParam)
        {
            return ADHelper.GetDirectoryObjects(getDirectoryObjectsParam);
        }

        private bool[] FormatBoolValues(string attributeName, IEnumerable<string> values)
        {
            try
            {
                bool[] result = values.Select(entry => bool.Parse(entry)).ToArray();
                // An empty input gives null, which DoObjectUpdate treats as clearing the
                // attribute.
                return result.Length == 0 ? null : result;
            }
            catch (FormatException)
            {
                m_logger.ErrorFormat("Failed to update bool attribute {0} with value {1}", attributeName,
                    string.Join(" / ", values));
                return null;
            }
        }

        private DateTime[] FormatDateTimeValues(string attributeName, IEnumerable<string> values)
        {
            try
            {
                // DateTime.Parse uses the current culture, so the accepted text format depends on
                // the service's locale.
                var result = values.Select(entry => DateTime.Parse(entry)).ToArray();
                return result.Length == 0 ? null : result;
            }
            catch (FormatException)
            {
                m_logger.ErrorFormat("Failed to update DateTime attribute {0} with value {1}", attributeName,
                    string.Join(" / ", values));
                return null;
            }
        }

        /// <summary>
        /// Accepts "0x" plus hex or plain decimal. For example, "0x1F" gives 31 and "31" gives 31.
        /// Values above 255 throw OverflowException, which the FormatException catch in
        /// FormatByteArrayValues does not handle.
        /// </summary>
        private byte ParseByteValue(string value)
        {
            if (value.StartsWith("0x"))
            {
                return byte.Parse(value.Substring(2), NumberStyles.HexNumber);
            }
            else
            {
                return byte.Parse(value, NumberStyles.Integer);
            }
        }

        private byte[][] FormatByteArrayValues(string attributeName, IEnumerable<string> values)
        {
            if (values == null)
            {
                return null;
            }
            try
            {
                List<byte[]> results = new List<byte[]>();
                foreach (string value in values)
                {
                    // "[]=" marks a Base64 value. For example, "[]=AQI=" gives {1, 2}.
                    if (value.StartsWith("[]="))
                    {
                        byte[] result = Convert.FromBase64String(value.Substring("[]=".Length));
                        results.Add(result);
                    }
                    else
                    {
                        // Empty strings are skipped so they do not add an empty byte array.
                        if (value.Equals(string.Empty))
                        {
                            continue;
                        }
                        // Otherwise the value is a space- or tab-separated byte list. For example,
                        // "0x01 2\t0xff" gives {1, 2, 255}.
                        byte[] newResult = value.Split(s_byteArraySeparators,
                                                        StringSplitOptions.RemoveEmptyEntries)
                            .Select(ParseByteValue)
                            .ToArray();
                        results.Add(newResult);
                    }
                }
                return results.Count == 0 ? null : results.ToArray();
            }
            catch (FormatException)
            {
                m_logger.ErrorFormat("Failed to update byte[] attribute {0} with value {1}", attributeName,
                    string.Join(" / ", values));
                return null;
            }
        }

        static readonly char[] s_byteArraySeparators = { ' ', '\t' };
        static readonly string [] s_changePasswordRequiredAttributes = { "sAMAccountName" };
        static readonly string [] s_lockoutTimeRequiredAttributes = { "lockoutTime" };

        // Remove the empty string value as AD replace operation 
        // will fail on empty string.
        private string[] FormatStringValue(string attributeName, IEnumerable<string> values)
        {
            var result = values.ToArray();
            // Values are joined only to test whether every value is empty. If so, null is returned
            // and the attribute is cleared instead of set.
            if (!string.IsNullOrEmpty(string.Join("", result)))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Retrieves allowedAttributesEffective from the passed in writable directory entry, 
        /// RefreshCache'ing all properties as a (by side effect -- not a ruse) sync operation.
        /// </summary>
        /// <param name="writeable">Active ldap connection/bind information.</param>
        /// <returns>The set of allowed attributes.</returns>
        private HashSet<string> ComputeAllowedAttributesEffectiveHashSet(DirectoryEntry writeable)
        {
            HashSet<string> allowedAttributesEffectiveHashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var newProperties = new List<string> { "allowedAttributesEffective" };
            foreach (var propertyName in writeable.Properties.PropertyNames)
            {
                newProperties.Add((string)propertyName);
            }
            writeable.RefreshCache(newProperties.ToArray());
            // Matching is case-insensitive because the set uses OrdinalIgnoreCase.
            foreach (var allowedAttribute in writeable.Properties["allowedAttributesEffective"])
            {
              allowedAttributesEffectiveHashSet.Add((string)allowedAttribute);
            }
            m_logger.DebugFormat("allowedAttributesEffectiveHashSet for path {0}: {1}",
                writeable.Path, string.Join(", ", allowedAttributesEffectiveHashSet));
            return allowedAttributesEffectiveHashSet;
        }

        /// <summary>
        /// This is a helper method to get data for udpate object(v3) and impersonated udpate object(v3).
        /// The following properties are NOT setable via this API because they are system calculated or 
        /// DownLevel specific - ADSIPath, LockOutTime, LastLogon, LogonCount, Path, Username, 
        /// Password, Disable, Name, Schema, CanBeDeleted, LastTimeDataGot, SchemaName, Container, 
        /// ADsGuid, Parent, Class.
        /// </summary>
        /// <param name="uuid">Input directory object uuid</param>
        /// <param name="properties">Output updated property list</param>
        /// <returns>DirectoryEntry is serialized and returned</returns>
        private SerializedDirectoryEntry DoObjectUpdate(string uuid, Dictionary<string, List<string>> properties)
        {
            try
            {
                using (
                    var writeable =
                        ADHelper.FindWriteableObject($"(objectGUID={ADUtils.ConvertGuidToOctextString(uuid)})"))
                {
                    // A null writeable means no match or no write access. The caller gets null
                    // instead of an exception.
                    if (writeable == null)
                    {
                        m_logger.DebugFormat("Failed to find object with id: {0}", uuid);
                        return null;
                    }
                    try
                    {
                        m_logger.DebugFormat("DoObjectUpdate: Found writeable object: Guid={0}, Path={1}",
                            writeable.Guid, writeable.Path);
                        bool hasChanges = false;
                        // We are computing the hash set OUTSIDE the update loop below to minimize LDAP server roundtrips.
                        // Therefore, the 'allowedAttributesEffective' write permission information may be (in rare cases) out-of-date,
                        // and updating the attribute that we no longer have access to may fail.
                        // Checking allowedAttributesEffective before each update would require twice the roundtrips.
                        // We therefore leave the exception to be thrown in that case now.
                        var allowedAttributesEffectiveHashSet = ComputeAllowedAttributesEffectiveHashSet(writeable);
                        var committedAttributes = new List<string>();
                        foreach (var property in properties.Keys)
                        {
                            var attributeType = ADHelper.GetAttributeType(property);
                            // Attributes of unknown type are skipped even when writable.
                            if (ADAttributeType.Unknown == attributeType)
                            {
                                m_logger.DebugFormat("DoObjectUpdate: Property {0} not allowed due to ADAttributeType.Unknown", property);
                            }
                            else if (allowedAttributesEffectiveHashSet.Contains(property))
                            {
                                // Clearing first means a null formatted result leaves the
                                // attribute empty, so invalid input clears existing data.
                                writeable.Properties[property].Clear();
                                object result = null;
                                switch (attributeType)
                                {
                                    case ADAttributeType.Bool:
                                        result = FormatBoolValues(property, properties[property]);
                                        break;

                                    case ADAttributeType.DateTime:
                                        result = FormatDateTimeValues(property, properties[property]);
                                        break;

                                    case ADAttributeType.ByteArray:
                                        result = FormatByteArrayValues(property, properties[property]);
                                        break;

                                    case ADAttributeType.String:
                                    default:
                                        result = FormatStringValue(property, properties[property]);
                                        break;
                                }
                                if (result != null)
                                {
                                    writeable.Properties[property].Value = result;
                                    committedAttributes.Add(property);
                                    m_logger.DebugFormat("DoObjectUpdate: Added property {0}", property);
                                }
                                else
                                {
                                    m_logger.DebugFormat("DoObjectUpdate: Cleared property {0}", property);
                                }
                                // Set even when the attribute was only cleared, so clear-only
                                // updates still commit.
                                hasChanges = true;
                            }
                            else
                            {
                                m_logger.DebugFormat("DoObjectUpdate: Property {0} not allowed", property);
                            }
                        }

                        // Bug#12446934 - only commit if there are changes, fixes concurrent update issue on the same DN
                        if (hasChanges)
                        {
                            m_logger.DebugFormat("Updating object {0} with attributes: {1}",
                                uuid, string.Join(",", committedAttributes));
                            writeable.CommitChanges();
                            // Reloaded after commit so the serialized entry shows server-side
                            // values.
                            writeable.RefreshCache();
                        }
                        return ADHelper.SerializeDirectoryEntry(writeable);
                    }
                    catch (Exception)
                    {
                        m_logger.ErrorFormat(
                            "Error occurs when updating update object properties for {0}; Object: {1}",
                            uuid,
                            JsonConvert.SerializeObject(ADHelper.SerializeDirectoryEntry(writeable)));
                        // The entry state is logged as JSON and then rethrown. The outer catch
                        // logs again and rethrows to the caller.
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("Unable to update object properties for {0}: {1}", uuid, e);
                throw;
            }
        }

        /// <summary>
        /// Update properties of a directory object.
        /// </summary>
        /// <param name="uuid">UUID of the directory object.</param>
        /// <param name="properties">Properties to update.</param>
        /// <param name="username">username: Username used to impersonation (in UPN format user@domain). Optional</param>
        /// <param name="password">password: Password used to impersonate. Optional</param>
        /// <returns>Serialized directory entry if succeeds, else an exception.</returns>
        public SerializedDirectoryEntry UpdateObjectv3(string uuid, Dictionary<string, List<string>> properties, string username, string password)
        {
            if (username == null)
            {
                return DoObjectUpdate(uuid, properties);
            }
            // Impersonate
            var userEntry = ADHelper.FindUserObject(username);
            if (userEntry == null)
            {
                m_logger.ErrorFormat("Cannot do impersonated object update without a user object!");
                return null;
            }
            var domain = ADUtility.DomainFromDN((string)userEntry.Properties["distinguishedName"][0]);
            // Runs the whole update under the given account's network identity, so AD enforces
            // that account's rights.
            return
                Impersonator.PerformNetworkAction<SerializedDirectoryEntry>(username, domain, password, false,
                                                                            () =>
                                                                            {
                                                                                return DoObjectUpdate(uuid, properties);
                                                                            });
        }

        /// <summary>indirect call to v3</summary>
        /// <param name="uuid">UUID of the directory object.</param>
        /// <param name="properties">Properties to update.</param>
        /// <param name="username">username: Username used to impersonation (in UPN format user@domain). Optional</param>
        /// <param name="password">password: Password used to impersonate. Optional</param>
        /// <returns>Serialized directory entry if succeeds, else an exception.</returns>
        public SerializedDirectoryEntry UpdateObjectv2(string uuid, Dictionary<string, List<string>> properties, string username, string password)
        {
            return UpdateObjectv3(uuid, properties, username, password);
        }

        /// <summary>indirect call to v3 with null credentials</summary>
        /// <param name="uuid">UUID of the directory object.</param>
        /// <param name="properties">Properties to update.</param>
        /// <returns>Serialized directory entry if succeeds, else an exception.</returns>
        public SerializedDirectoryEntry UpdateObject(string uuid, Dictionary<string, List<string>> properties)
        {
            return UpdateObjectv3(uuid, properties, null, null);
        }

        /// <summary>
        /// Update the userAccountControl attribute by ADUserControl API.
        /// </summary>
        /// <param name="uuid">UUID of the directory object.</param>
        /// <param name="newValue">New userAccountControl value.</param>
        /// <returns>Serialized directory entry if succeeds, else null.</returns>
        public SerializedDirectoryEntry UpdateUserAccountControl(string uuid, int newValue)
        {
            try
            {
                m_logger.DebugFormat("Updating uac for {0} to {1}", uuid, newValue);
                // The same GUID filter as in UnlockAccount. Matches only person users or groups,
                // not computers or other classes.
                string filter = $"(&(|(&((objectCategory=Person)(objectClass=user)))(objectCategory=group))(objectGUID={ADUtils.ConvertGuidToOctextString(uuid)}))";
                using (var writeable = ADHelper.FindWriteableObject(filter))
                {
                    if (writeable != null)
                    {
                        // Lazy only delays the refresh. The value is read at once, so it always
                        // costs one extra LDAP round trip.
                        Lazy<PropertyValueCollection> allowAccountControlAttributes = new Lazy<PropertyValueCollection>(() =>
                        {
                            writeable.RefreshCache(new[] { "allowedAttributesEffective" });
                            return writeable.Properties["allowedAttributesEffective"];
                        }
                            );
                        // Without write rights the entry is returned unchanged and no error is
                        // reported.
                        if (allowAccountControlAttributes.Value.Contains("userAccountControl"))
                        {
                            writeable.Properties["userAccountControl"].Value = newValue;
                            writeable.CommitChanges();
                        }
                        return ADHelper.SerializeDirectoryEntry(writeable);
                    }
                }
                m_logger.WarnFormat("No writeable object found, unable to update userAccountControl. Permission issue? Invalid uuid ({0})?", uuid);
                return null;
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("Unable to update object userAccountControl: {0}", e);
                return null;
            }
        }

        /// <summary>
        /// Unlock an account by setting the lockoutTime attribute to zero.
        /// </summary>
        /// <param name="targetUser">Target user UUID.</param>
        /// <param name="adAdmin">Admin account with lockoutTime attribute write access.</param>
        /// <param name="password">password: Password used to impersonate.</param>
        /// <returns>Data entry.<list type="bullet">
        ///             <item>
        ///             <description>Success -
        ///                 <list type="bullet">
        ///                     <item>self.SelfServiceUnlockResultSuucess: true.</item>
        ///             </list></description>
        ///             </item>
        ///             <item>
        ///             <description>Failed
        ///             <list type="bullet">
        ///                 <item>
        ///                 <description>Fields:
        ///                 <list type="bullet">
        ///                         <item>self.SelfServiceUnlockResultSuucess: false.</item>
        ///                         <item>self.SelfServiceUnlockResultError: error_code.</item>
        ///                         <item>self.SelfServiceUnlockResultErrorDescription: error_description.</item>
        ///                         <item>self.SelfServiceUnlockResultErrorDetails: error_details.</item>
        ///                     </list></description>
        ///                 </item>
        ///                 <item>
        ///                 <description>Error code:
        ///                 <list type="bullet">
        ///                         <item><term>NoWriteableObjectFound = 1</term>
        ///                         <description>No writeable object found, unable to unlock user.<br/>
        ///                         Permission issue? Invalid uuid ({targetUser})?</description>
        ///                         </item>
        ///                         <item><term>AccessDenied = 2</term>
        ///                         <description>Unable to validate for account unlock. Access denied.<br/>
        ///                         Permission issue? Invalid account or password?</description>
        ///                         </item>
        ///                         <item><term>CannotFindSpecifiedAdAccount = 4</term>
        ///                         <description>Unable to find {adAdmin}, cannot unlock user {targetUser}.<br/>
        ///                         Wrong account ({adAdmin}) or wrong targetUser UUID ({targetUser})?</description>
        ///                         </item>
        ///                     </list></description>
        ///                 </item>
        ///             </list></description>
        ///             </item></list></returns>
        public DataEntity UnlockAccount(string targetUser, string adAdmin, string password)
        {
            try
            {
                if (string.IsNullOrEmpty(adAdmin))
                {
                    m_logger.DebugFormat("Unlocking account for {0} without impersonation.", targetUser);
                    string filter =
                        $"(&(|(&((objectCategory=Person)(objectClass=user)))(objectCategory=group))(objectGUID={ADUtils.ConvertGuidToOctextString(targetUser)}))";
                    using (var writeable = ADHelper.FindWriteableObject(filter))
                    {
                        if (writeable != null)
                        {
                            // Writing 0 to lockoutTime is how AD unlocks an account. No
                            // allowedAttributesEffective check is done in this branch, so access
                            // errors surface as exceptions.
                            writeable.Properties["lockoutTime"].Value = 0;
                            writeable.CommitChanges();
                            m_logger.DebugFormat("Account unlocked");
                            return new DataEntity()
                                .Set(SelfServiceUnlockResultFields.Success, true);
                        }
                    }
                    m_logger.WarnFormat(
                        "No writeable object found, unable to unlock user. Permission issue? Invalid uuid ({0})?", targetUser);
                    return new DataEntity()
                        .Set(SelfServiceUnlockResultFields.Success, false)
                        .Set(SelfServiceUnlockResultFields.ErrorCode,
                             UnlockAcocuntErrorCode.OtherFailure)
                        .Set(SelfServiceUnlockResultFields.ErrorMessage,
                             "No writeable object found, unable to unlock user. Permission issue? Invalid uuid?");
                }

                // The admin entry is read with lockoutTime so that attribute is loaded. Its
                // sAMAccountName and domain are then used for impersonation.
                using (var adminUserObj =
                    ADHelper.FindWriteableUserObject(adAdmin, s_lockoutTimeRequiredAttributes))
                {
                    if (adminUserObj != null)
                    {
                        string userName = adminUserObj.Properties["sAMAccountName"][0].ToString();
                        string domain = ADUtility.DomainFromDN(adminUserObj.Path);
                        m_logger.DebugFormat("Impersonating {0}\\{1} to unlock account for {2}", domain, userName, targetUser);
                        return Impersonator.PerformNetworkAction<DataEntity>(userName, domain, password, false,
                            () =>
                            {
                                string filter =
                                    $"(&(|(&((objectCategory=Person)(objectClass=user)))(objectCategory=group))(objectGUID={ADUtils.ConvertGuidToOctextString(targetUser)}))";
                                using (var writeable = ADHelper.FindWriteableObject(filter))
                                {
                                    if (writeable != null)
                                    {
                                        Lazy<PropertyValueCollection> allowedAttributesEffectiveProperty = new Lazy<PropertyValueCollection>(() =>
                                            {
                                                writeable.RefreshCache(new[] { "allowedAttributesEffective" });
                                                return writeable.Properties["allowedAttributesEffective"];
                                            });
                                        // Under impersonation the write is tried only if the
                                        // admin's effective rights include lockoutTime. Otherwise
                                        // AccessDenied is returned without any write.
                                        if (allowedAttributesEffectiveProperty.Value.Contains("lockoutTime"))
                                        {
                                            writeable.Properties["lockoutTime"].Value = 0;
                                            writeable.CommitChanges();
                                            m_logger.DebugFormat("Account unlocked");
                                            return
                                                new DataEntity()
                                                    .Set(
                                                        SelfServiceUnlockResultFields
                                                            .Success, true);
                                        }
                                        else
                                        {
                                            m_logger.WarnFormat("Object missing {0}, unable to unlock user", "lockoutTime");
                                            return
                                                new DataEntity()
                                                    .Set(
                                                        SelfServiceUnlockResultFields
                                                            .Success, false)
                                                    .Set(
                                                        SelfServiceUnlockResultFields
                                                            .ErrorCode,
                                                        UnlockAcocuntErrorCode.Unauthorized)
                                                    .Set(
                                                        SelfServiceUnlockResultFields
                                                            .ErrorMessage,
                                                        $"Impersonating {adAdmin}, user is unathorized to unlock accounts");
                                        }
                                    }
                                }
                                m_logger.WarnFormat("No writeable object found, unable to unlock account. Invalid uuid ({0})? {1} write permission for {2}?", targetUser, "lockoutTime", adAdmin);
                                return new DataEntity()
                                       .Set(
                                           SelfServiceUnlockResultFields
                                               .Success, false)
                                       .Set(
                                           SelfServiceUnlockResultFields
                                               .ErrorCode,
                                           UnlockAcocuntErrorCode.OtherFailure)
                                       .Set(
                                           SelfServiceUnlockResultFields
                                               .ErrorMessage,
                                           $"Impersonating {adAdmin}, user may not have permission to unlock accounts");
                        });
                    }
                }
                m_logger.ErrorFormat(
                    "Unable to find admin {0}, cannot unlock user {1}", adAdmin, targetUser);
                return new DataEntity()
                    .Set(SelfServiceUnlockResultFields.Success, false)
                    .Set(SelfServiceUnlockResultFields.ErrorCode,
                        UnlockAcocuntErrorCode.NoSuchUser)
                    .Set(SelfServiceUnlockResultFields.ErrorMessage,
                        $"Cannot find account '{adAdmin}' to use for inpersonation");
            }
            catch (UnauthorizedAccessException ue)
            {
                m_logger.ErrorFormat("Unauthorized Access Exception, unable to unlock account, ensure admin has {0} write privs", "lockoutTime");
                return new DataEntity()
                    .Set(SelfServiceUnlockResultFields.Success, false)
                    .Set(SelfServiceUnlockResultFields.ErrorCode,
                        UnlockAcocuntErrorCode.Unauthorized)
                    .Set(SelfServiceUnlockResultFields.Exception,
                        ue.Message);
            }
            catch (Win32Exception we)
            {
                m_logger.WarnFormat(
                    "Unable to validate {0} for account unlock. Error code = {1}, Error = {2}", adAdmin, we.NativeErrorCode, we);
                return new DataEntity()
                    .Set(SelfServiceUnlockResultFields.Success, false)
                    .Set(SelfServiceUnlockResultFields.ErrorCode,
                        UnlockAcocuntErrorCode.Unauthorized)
                    .Set(SelfServiceUnlockResultFields.Exception,
                        we.Message);
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("Unable to unlock account: {0}", e);
                return new DataEntity()
                    .Set(SelfServiceUnlockResultFields.Success, false)
                    .Set(SelfServiceUnlockResultFields.ErrorCode,
                        UnlockAcocuntErrorCode.OtherFailure)
                    .Set(SelfServiceUnlockResultFields.Exception,
                        e.Message);
            }
        }

        /// <summary>
        /// Reset a user's password. <br/>
        /// Note that the password complexity rules will apply to the new password.
        /// </summary>
        /// <param name="username">Admin account with reset password write access.</param>
        /// <param name="oldPassword">Admin account's password.</param>
        /// <param name="newPassword">New password for the target user.</param>
        /// <returns>
        /// <list type="bullet">
        ///     <item>
        ///         <term> true</term> <description> Succcess </description>
        ///     </item>
        ///     <item>
        ///         <term> false</term> <description> Failed </description>
        ///     </item>
        /// </list>
        /// </returns>
        public bool ResetUserPassword(string username, string oldPassword, string newPassword)
        {
            // Any error code other than ChangePasswordNoError, including an unrecognised one,
            // collapses to false.
            var resetResult = ResetUserPasswordV2(username, oldPassword, newPassword);
            if (resetResult.ErrorCode == PasswordChangeErrorCode.OK)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Maps Win32 and HRESULT codes to PasswordChangeErrorCode. For example, 1326 becomes
        /// ADH_INVALID_PASSWORD and 0x80070005 becomes ERROR_ACCESS_DENIED. Any code not listed
        /// becomes UnrecognizedErrorCode.
        /// </summary>
        private static PasswordChangeErrorCode ToPasswordChangeErrorCode(uint errCode)
        {
            switch (errCode)
            {
                case 0:
                    return PasswordChangeErrorCode.OK;
                case 1:
                    return PasswordChangeErrorCode.NewPasswordNotComplex;
                case 2:
                    return PasswordChangeErrorCode.OtherError;
                case 3:
                    return PasswordChangeErrorCode.NewPasswordNotComplex;
                case 5:
                    return PasswordChangeErrorCode.AccessDenied;
                case 1317:
                    return PasswordChangeErrorCode.NoSuchUser;
                case 1326:
                    return PasswordChangeErrorCode.OldPasswordWrong;
                case 1330:
                    return PasswordChangeErrorCode.PasswordExpired;
                case 1907:
                    return PasswordChangeErrorCode.ValidPasswordMustChange;
                case 0x80004005:
                    return PasswordChangeErrorCode.OtherError;
                case 0x80070005:
                    return PasswordChangeErrorCode.AccessDenied;
                case 0x800708C5:
                    return PasswordChangeErrorCode.NotAllowed;
                default:
                    return PasswordChangeErrorCode.OtherError;
            }
        }

        /// <summary>
        /// Finds the entry to change and runs the action on it, optionally under impersonation.
        /// Every exception is turned into a PasswordChangeErrorCode, so callers never see a throw.
        /// With an empty username it binds as the service itself and looks up the target directly.
        /// </summary>
        private ChangePasswordResult ChangePasswordAction(string username, string password, string targetUser, Action<DirectoryEntry> action)
        {
            ChangePasswordResult result = new ChangePasswordResult();
            try
            {
                if (string.IsNullOrEmpty(username)) // impersonate self if username is empty
                {
                    m_logger.DebugFormat("Resetting password for {0} without impersonating.", targetUser);
                    using (var targetUserObj = ADHelper.FindWriteableUserObject(targetUser,
                        s_changePasswordRequiredAttributes))
                    {
                        if (targetUserObj == null)
                        {
                            m_logger.WarnFormat("Unable to find {0} for reset password.", targetUser);
                            result.ErrorCode = PasswordChangeErrorCode.NoSuchUser;
                        }
                        else
                        {
                            action(targetUserObj);
                            result.ErrorCode = PasswordChangeErrorCode.OK;
                        }
                    }
                    return result;
                }
                // Impersonate
                using (var userObj = ADHelper.FindWriteableUserObject(username, s_changePasswordRequiredAttributes))
                {
                    if (userObj != null)
                    {
                        string userName = userObj.Properties["sAMAccountName"][0].ToString();
                        string domain = ADUtility.DomainFromDN(userObj.Path);
                        m_logger.DebugFormat("Impersonating {0}\\{1} to reset password for {2}", domain, userName, targetUser);
                        // The impersonated delegate writes into the shared result object. The
                        // return that follows reads whatever code the delegate left.
                        Impersonator.PerformNetworkAction(userName, domain, password, false,
                            () =>
                            {
                                // When the impersonated account is also the target, its own entry
                                // is reused rather than searched for again under the new identity.
                                if (string.Equals(username, targetUser, StringComparison.OrdinalIgnoreCase))
                                {
                                    action(userObj);
                                    result.ErrorCode = PasswordChangeErrorCode.OK;
                                }
                                else
                                {
                                    using (var targetUserObj = ADHelper.FindWriteableUserObject(targetUser,
                                        s_changePasswordRequiredAttributes))
                                    {
                                        if (targetUserObj == null)
                                        {
                                            m_logger.WarnFormat("Unable to find {0} for reset password.", targetUser);
                                            result.ErrorCode = PasswordChangeErrorCode.NoSuchUser;
                                        }
                                        else
                                        {
                                            action(targetUserObj);
                                            result.ErrorCode = PasswordChangeErrorCode.OK;
                                        }
                                    }
                                }
                            });
                        return result;
                    }
                    m_logger.WarnFormat("Unable to find {0} for reset password.", username);
                    result.ErrorCode = PasswordChangeErrorCode.NoSuchUser;
                    return result;
                }
            }
            catch (Win32Exception we)
            {
                m_logger.WarnFormat("Unable to validate {0}'s password for reset password, user: {1}. error code = {2}", 
                                    username, 
                                    targetUser,
                                    we.NativeErrorCode);
                // The native error is cast to uint so that negative HRESULT values match the 0x8
                // cases in ToPasswordChangeErrorCode.
                result.ErrorCode = ToPasswordChangeErrorCode((uint)we.NativeErrorCode);
                return result;
            }
            catch (DirectoryOperationException ex)
            {
                var response = ex.Response;
                // UnwillingToPerform is what the server returns for history or complexity
                // violations on a policy-hinted reset.
                if (response.ResultCode == ResultCode.UnwillingToPerform)
                {
                    m_logger.WarnFormat("Failed to reset password for {0} due to violating password history or constrains: {1}.", 
                                         targetUser, response.ErrorMessage);
                    result.ErrorCode = PasswordChangeErrorCode.NotAllowed;
                    return result;
                }
                else if (response.ResultCode == ResultCode.InsufficientAccessRights)
                {
                    m_logger.WarnFormat("Failed to reset password for {0} due to insufficent access rights: {1}.", 
                                        targetUser, response.ErrorMessage);
                    result.ErrorCode = PasswordChangeErrorCode.AccessDenied;
                    return result;
                }
                m_logger.WarnFormat("Failed to reset password for {0} : {1}.", targetUser, response.ErrorMessage);
                result.ErrorCode = PasswordChangeErrorCode.OtherError;
                return result;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // ADSI Invoke wraps the COM failure in a TargetInvocationException, so the real
                // error code lives in the inner exception.
                if (ex.InnerException is UnauthorizedAccessException)
                {
                    result.ErrorCode = PasswordChangeErrorCode.AccessDenied;
                    m_logger.WarnFormat("Failed to reset password for {0}, ErrorCode: {1} UnauthorizedAccess", targetUser, result.ErrorCode);
                    return result;
                }
                else if (ex.InnerException is System.Runtime.InteropServices.COMException cex)
                {
                    m_logger.WarnFormat("Failed to reset password for {0}, ErrorCode: {1}", targetUser, cex.ErrorCode);
                    result.ErrorCode = ToPasswordChangeErrorCode((uint)cex.ErrorCode);
                    return result;
                }
                // 0x80004005 appears only in the log text here. The result code is set to Unknown
                // regardless.
                m_logger.ErrorFormat("Failed to reset password for {0}: {1}. ErrorCode: {2}", targetUser, ex, 0x80004005u);
                result.ErrorCode = PasswordChangeErrorCode.OtherError;
                return result;
            }
            catch (Exception e)
            {
                if (e.InnerException is System.Runtime.InteropServices.COMException cex)
                {
                    m_logger.WarnFormat("Failed to reset password for {0}, ErrorCode: {1}", targetUser, cex.ErrorCode);
                    result.ErrorCode = ToPasswordChangeErrorCode((uint)cex.ErrorCode);
                    return result;
                }
                m_logger.ErrorFormat("Failed to reset password for {0}: {1}", targetUser, e);
                result.ErrorCode = PasswordChangeErrorCode.OtherError;
                return result;
            }
        }

        /// <summary>
        /// Sets a new password on the given entry. The raw LDAP path is used only when the caller
        /// asks for policy checks and the setting allows it.
        /// </summary>
        private void SetPassword(DirectoryEntry user, string password, bool checkPasswordPolicy)
        {
            if (checkPasswordPolicy && Settings.AllowResetPasswordToCheckPasswordPolicy)
            {
                string serverName = user.Options.GetCurrentServerName();
                string userDN = user.Properties["distinguishedName"].Value as string;
                using (var connection = new LdapConnection(new LdapDirectoryIdentifier(serverName)))
                {
                    // The server rejects a unicodePwd write on a connection without
                    // confidentiality, so sealing must be on before Bind.
                    connection.SessionOptions.Sealing = true;
                    connection.Bind();
                    // AD accepts unicodePwd only as the password wrapped in double quotes and
                    // encoded as UTF-16LE. The quotes are part of the value, so removing them
                    // makes the server reject the modify.
                    var newPassword = Encoding.Unicode.GetBytes($"\"{password}\"");
                    ModifyRequest modifyRequest = new ModifyRequest(userDN, DirectoryAttributeOperation.Replace, "unicodePwd", new object[] { newPassword });
                    // The current policy hints OID is tried before the deprecated one. Both
                    // controls are marked critical, so the modify fails rather than silently
                    // skipping the history and complexity checks when the server does not honour
                    // them.
                    if (ADHelper.CheckDomainControllerSupportedControls(serverName, LDAP_SERVER_POLICY_HINTS_OID))
                    {
                        // The control value is a BER sequence holding the single integer 1, which
                        // asks the server to apply password policy to this reset.
                        var serverPolicyHintsValue = BerConverter.Encode("{i}", 1);
                        DirectoryControl policyHintsControl = new DirectoryControl(LDAP_SERVER_POLICY_HINTS_OID, serverPolicyHintsValue, true, true);
                        modifyRequest.Controls.Add(policyHintsControl);
                    }
                    else if (ADHelper.CheckDomainControllerSupportedControls(serverName, LDAP_SERVER_POLICY_HINTS_DEPRECATED_OID))
                    {
                        var serverPolicyHintsValue = BerConverter.Encode("{i}", 1);
                        DirectoryControl policyHintsControl = new DirectoryControl(LDAP_SERVER_POLICY_HINTS_DEPRECATED_OID, serverPolicyHintsValue, true, true);
                        modifyRequest.Controls.Add(policyHintsControl);
                    }
                    else
                    {
                        // Without either control the modify is still sent, so the reset goes
                        // through without the policy hint.
                        m_logger.WarnFormat("The server {0} does not support {1} or {2}", serverName, LDAP_SERVER_POLICY_HINTS_OID, LDAP_SERVER_POLICY_HINTS_DEPRECATED_OID);
                    }
                    connection.SendRequest(modifyRequest);
                }
            }
            else // fallback to original SetPassword().
            {
                // With policy checks off in settings or not requested, the reset goes through the
                // ADSI SetPassword call on the bound entry.
                user.Invoke("SetPassword", password);
            }
        }

        static readonly string LDAP_SERVER_POLICY_HINTS_DEPRECATED_OID = "1.2.840.113556.1.4.2066";
        static readonly string LDAP_SERVER_POLICY_HINTS_OID = "1.2.840.113556.1.4.2239";

        public ChangePasswordResult ResetUserPasswordV3(string username, string password, 
                                                        string adminUsername, string adminPassword)
        {
            // The admin credentials impersonate and the username is the target. The final true
            // asks SetPassword to apply policy checks.
            return ChangePasswordAction(adminUsername, adminPassword, username, (targetUser) => 
            { 
                SetPassword(targetUser, password, true);
            });
        }

        /// <summary>
        /// Reset a user's password. <br/>
        /// Note that the password complexity rules will apply to the new password.
        /// </summary>
        /// <param name="username">Admin account with reset password write access.</param>
        /// <param name="oldPassword">Admin account's password.</param>
        /// <param name="newPassword">New password for the target user.</param>
        /// <returns>ErrorCode</returns>
        public ChangePasswordResult ResetUserPasswordV2(string username, string oldPassword, string newPassword)
        {
            // The same name serves as the impersonated account and as the target, so this changes
            // the caller's own password using the old one.
            return ChangePasswordAction(username, oldPassword, username, (targetUser) =>
            {
                targetUser.Invoke("ChangePassword", oldPassword, newPassword);
            });
        }

        /// <summary>Add the user or computer with the specified DN to the group with the specified DN.</summary>
        /// <param name="groupDn">The DN of the group to add the member to.</param>
        /// <param name="memberDn">The DN of the member to add to the group.</param>
        /// <returns>True if succeeded, false otherwise.</returns>
        public bool AddMember(string groupDn, string memberDn)
        {
            try
            {
                using (var writeable = ADHelper.GetWriteableObjectByDN(groupDn))
                {
                    if (writeable != null)
                    {
                        // Adding a DN that is already a member fails at commit time and gives
                        // false through the catch.
                        writeable.Properties["member"].Add(memberDn);
                        writeable.CommitChanges();
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("Failed to add {0} to {1}: {2}", memberDn, groupDn, e);
                return false;
            }
        }

        /// <summary>Remove the user or computer with the specified DN from the group with the specified DN.</summary>
        /// <param name="groupDn">The DN of the group to remove the member from.</param>
        /// <param name="memberDn">The DN of the member to remove from the group.</param>
        /// <returns>True if succeeded, false otherwise.</returns>
        public bool RemoveMember(string groupDn, string memberDn)
        {
            try
            {
                using (var writeable = ADHelper.GetWriteableObjectByDN(groupDn))
                {
                    // Remove is done only if the DN is already listed. Otherwise false is returned
                    // with no write.
                    if (writeable != null && writeable.Properties.Contains("member") &&
                        writeable.Properties["member"].Contains(memberDn))
                    {
                        writeable.Properties["member"].Remove(memberDn);
                        writeable.CommitChanges();
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("Failed to remove {0} from {1}: {2}", memberDn, groupDn, e);
                return false;
            }
        }

        /// <summary>
        /// Every requested name starts as false, so a missing object or an error still gives a full
        /// map with each value false.
        /// </summary>
        private Dictionary<string, bool> DoCheckEditProperties(string uuid, List<string> properties)
        {
            // Set to false for all entries.
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            foreach (var property in properties)
            {
                result[property] = false;
            }

            try
            {
                using (var writeable = ADHelper.FindWriteableObject(string.Format("(objectGUID={0})", ADUtils.ConvertGuidToOctextString(uuid))))
                {
                    if (writeable != null)
                    {
                        writeable.RefreshCache(new[] { "allowedAttributesEffective" });
                        var editableProperties = writeable.Properties["allowedAttributesEffective"];
                        foreach (var property in properties)
                        {
                            foreach (var item in editableProperties)
                            {
                                // The case-insensitive compare matches how AD treats attribute
                                // names.
                                if (0 == string.Compare((string)item, property, true))
                                {
                                    result[property] = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("Unable to update object properties: {0}", e);
                return result;
            }
        }

        /// <summary>
        /// Check if the specified user can edit the specified properties on the specified object.
        /// </summary>
        /// <param name="uuid">The UUID of the object in question.</param>
        /// <param name="properties">List of property names to check.</param>
        /// <param name="username">The user to check the properties for.</param>
        /// <param name="password">The password of the given user.</param>
        /// <returns>A dictionary mapping property name to true/false.</returns>
        public Dictionary<string, bool> CanEditPropertiesv2(string uuid, List<string> properties, string username, string password)
        {
            // A null username checks the service account's own rights. Otherwise the check runs
            // under the given account.
            if (username != null)
            {
                // Impersonate
                var userEntry = ADHelper.FindUserObject(username);
                if (userEntry == null)
                {
                    m_logger.ErrorFormat("Cannot do impersonated property edit check without a user object!");
                    return null;
                }
                var domain = ADUtility.DomainFromDN((string)userEntry.Properties["distinguishedName"][0]);
                return
                    Impersonator.PerformNetworkAction<Dictionary<string, bool>>(username, domain, password, false,
                                                                                () =>
                                                                                {
                                                                                    return DoCheckEditProperties(uuid, properties);
                                                                                });
            }
            return DoCheckEditProperties(uuid, properties);
        }      

        /// <summary>
        /// Check if the specified user can edit the specified properties on the specified object.
        /// </summary>
        /// <param name="uuid">The UUID of the object in question.</param>
        /// <param name="properties">List of property names to check.</param>
        /// <returns>A dictionary mapping property name to true/false.</returns>
        public Dictionary<string, bool> CanEditProperties(string uuid, List<string> properties)
        {
            return CanEditPropertiesv2(uuid, properties, null, null);
        }
        #endregion

        #region ADIDirectoryService
        public bool QuickValidate(string username)
        {
            var result = ADHelper.ValidateUserEnabled(username);
            return result.ErrorCode == 0;
        }

        public bool ValidateUser(string user, string password, bool cacheCreds, bool alternateId)
        {
            m_logger.DebugFormat("ValidateUser({0}, ..., {1}, {2})", user, cacheCreds, alternateId);
            // Goes through VerifyUser, so the bad password cache and credential caching also apply
            // here. cacheCreds and alternateId are only logged.
            return null != AuthenticateUser(user, password);
        }

        public SerializedDirectoryEntry GetUserObject(string username)
        {
            m_logger.Debug("GetUserObject(" + username + ")");
            return GetUser(username);
        }

        /// <summary>Find the user with the sepecified name and validate the password. 
        /// As a bonus, determine group membership.</summary>
        /// <param name="username">The username to validate.</param>
        /// <param name="password">The password of the specifed user.</param>
        /// <param name="requestInfo">Request context</param>
        /// <returns>The userEntry if found, null otherwise.</returns>
        public SerializedDirectoryEntry AuthenticateUser(string username, string password, string requestInfo = null)
        {
            return VerifyUser(username, password).UserObect;
        }

        public bool QuickAuthenticate(string username, string password)
        {
            // False skips the extra work that ValidateUser does when that flag is true. Unlike
            // VerifyUser, the bad password cache is not consulted.
            var authUserObject = ADHelper.ValidateUser(username, password, false);
            if (authUserObject.UserObject != null) 
            {
                // caller is expecting null if user failed validation, otherwise they expect failure to
                // throw, clean up the result so that clients can't accidentally leak a reference to DirectoryEntry
                authUserObject.UserObject.Dispose();
                return true;
            }
            return false;
        }

        public ValidateResult QuickValidateV2(string username)
        {
            var validationResult = ADHelper.ValidateUserEnabled(username);
            return new ValidateResult
            {
                PasswordExpiryDate = validationResult.PasswordExpiryDate,
                ErrorCode = validationResult.ErrorCode
            };
        }

        /// <summary>Validate if the specified user is a valid user to be used in the Cloud.</summary>
        /// <param name="userDesc">The description of the user to validate.</param>
        /// <returns>The result code of the validation: 0 for success, anything else is failure.</returns>
        public ValidateResult QuickValidateV3(ADUserDescriptor userDesc)
        {
            var validationResult = ADHelper.ValidateUserEnabled(userDesc);
            return new ValidateResult
            {
                PasswordExpiryDate = validationResult.PasswordExpiryDate,
                ErrorCode = validationResult.ErrorCode
            };
        }

        /// <summary>Validate the username and password. If successful, no caching occurs.</summary>
        /// <param name="username">The username to validate.</param>
        /// <param name="password">The password of the specified user.</param>
        /// <returns>The result of the operation including the user entry (as applicable) and any error code.</returns>
        public VerifyResult QuickVerifyUser(string username, string password)
        {
            UserAuthenticationResult vuResult = ADHelper.ValidateUser(username, password, false);
            VerifyResult result = new VerifyResult {ErrorCode = vuResult.ErrorCode};
            if (vuResult.UserObject != null)
            {
                // The entry is serialized before Dispose, since the expiry read needs a live
                // entry.
                result.UserObect = ADHelper.SerializeDirectoryEntry(vuResult.UserObject);
                result.UserObect.Properties["msDS-UserPasswordExpiryTimeComputed"] = new List<string>
                    { ADHelper.GetPasswordExpiryFileTime(vuResult.UserObject).ToString() };
                vuResult.UserObject.Dispose();
            }
            return result;
        }

        public VerifyResult QuickVerifyUserV2(ADUserDescriptor userDesc, string password)
        {
            UserAuthenticationResult vuResult = ADHelper.ValidateUser(userDesc, password, false);
            VerifyResult result = new VerifyResult {ErrorCode = vuResult.ErrorCode};
            if (vuResult.UserObject != null)
            {
                result.UserObect = ADHelper.SerializeDirectoryEntry(vuResult.UserObject);
                result.UserObect.Properties["msDS-UserPasswordExpiryTimeComputed"] = new List<string>
                    { ADHelper.GetPasswordExpiryFileTime(vuResult.UserObject).ToString() };
                vuResult.UserObject.Dispose();
            }
            return result;
        }

        public bool ClearUserCache()
        {
            m_logger.WarnFormat("ClearUserCache not supported");
            throw new NotSupportedException("ClearUserCache not supported");
        }

        /// <summary>Tell the service to notify all consumers of the environment.</summary>
        [RpcCallBehavior(FireAndForget = true)]
        public void NotifyEnvironment()
        {
            m_logger.DebugFormat("Force notifying environment");
            // Runs with no cancellation. The RPC returns at once because it is fire-and-forget.
            EnvironmentNotifier.Notify(CancellationToken.None, true);
        }

        /// <summary>
        /// Perform a paged search for the members of a group
        /// </summary>
        public PagedADGroupMemberSearchResult PagedGroupMemberSearch(PagedADGroupMemberSearch searchArguments)
        {
            return ADHelper.PagedGroupMemberSearch(searchArguments);
        }

        /// <summary>
        /// Cleanup cached search results as requested
        /// </summary>
        public void ClosePagedGroupMemberSearch(PagedADGroupMemberSearch searchArguments)
        {
            ADHelper.ClosePagedGroupMemberSearch(searchArguments);
        }

        #endregion ADIDirectoryService

    }
}
