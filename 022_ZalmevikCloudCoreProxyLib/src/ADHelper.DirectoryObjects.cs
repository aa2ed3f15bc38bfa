using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Threading;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static partial class ADHelper
    {
        /// <summary>
        /// Checks whether two domains are in the same forest, using the cached domain information.
        /// </summary>
        /// <param name="sourceDomainName">The name of the source domain.</param>
        /// <param name="targetDomainName">The name of the domain to check.</param>
        /// <returns>True if both domains are in the same forest, otherwise false (also when a domain cannot be read).</returns>
        public static bool IsDomainUnderSameForest(string sourceDomainName, string targetDomainName)
        {
            // can compare forest via object in cache so that no need query from GC
            DataEntity sourceDomain = null;
            DataEntity targetDomain = null;
            try
            {
                // Any failure while reading either domain is logged and reported as "not same
                // forest", so this method does not throw for that.
                sourceDomain = GetDomain(sourceDomainName);
                targetDomain = GetDomain(targetDomainName);
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Cannot determine if {0} and {1} are in the same forest: {2}", sourceDomainName, targetDomainName, e);
                return false;
            }

            string sourceForestName = sourceDomain.Get<string>(DomainFields.ForestName);
            string targetForestName = targetDomain.Get<string>(DomainFields.ForestName);
            // If either domain has no forest name, the result is false, not a match.
            if (sourceForestName == null || targetForestName == null)
            {
                return false;
            }

            return String.Equals(sourceForestName, targetForestName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Query cached AD objects from GC.
        /// Supports many-one mapping between forest and domains
        /// Note: this method uses only GCs that are in dc cache and ignores GCs in site
        /// </summary>
        /// <param name="forestInfo">Forest Info</param>
        /// <param name="attributes">attributes</param>
        /// <param name="searchfilter">Search filter</param>
        /// <returns><see cref="SearchResult"/>s, if found. Never returns "null". Returns empty "IEnumerable" if not found.</returns>
        public static IEnumerable<SearchResult> GetGroupsFromGCBySearchFilter(DataEntity forestInfo, string[] attributes, string searchfilter)
        {
            var forestName = forestInfo.Get<string>(ForestFields.Name);
            try
            {
                return SearchFromDomainController(
                    SearchProtocol.GC,
                    dcInfo => IsDomainControllerInForest(dcInfo, forestName) && dcInfo.Get<bool>(DomainControllerFields.IsOnline),
                    DCSelectionOption.ThrowOnNoDC,
                    searcher =>
                    {
                        searcher.Filter = searchfilter;
                        foreach (var f in attributes)
                        {
                            searcher.PropertiesToLoad.Add(f);
                        }
                    });
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Fail to get groups from GC {0} for {1}: {2}", forestName, searchfilter, e);
                return Enumerable.Empty<SearchResult>();
            }
        }

        /// <summary>
        /// Use LDAP to query AD objects in one domain controller. We should check whether the GC is
        ///  up-to-date before using.
        /// </summary>
        /// <param name="domainController">domain controller</param>
        /// <param name="searchFilter">Search filter</param>
        /// <param name="searchRootDN">Search root</param>
        /// <param name="sortOption">Sort options</param>
        /// <param name="sizeLimit">Size limit. -1 means no size limit</param>
        /// <param name="pageSize">Page size. -1 means no paging</param>
        /// <param name="tombstone">enumerate deleted objects in AD</param>
        /// <returns><see cref="SearchResult"/>s, if found. Never returns "null". Returns empty "IEnumerable" if not found.</returns>
        public static IEnumerable<SearchResult> SearchForMultipleInDomainController(string domainController, string searchFilter,
            string searchRootDN, SortOption sortOption, int sizeLimit, int pageSize, bool tombstone)
        {
            return new SearchOptions
            {
                Filter = searchFilter,
                IncludeTombstoneObjects = tombstone,
                SearchRootDN = searchRootDN,
                SortOption = sortOption,
                SizeLimit = sizeLimit,
                PageSize = pageSize,
            }.SearchFromDomainController("domain controller " + domainController, SearchProtocol.Ldap, dcInfo => IsDomainController(dcInfo, domainController), DCSelectionOption.ThrowOnNoDC);
        }

        /// <summary>
        /// Use LDAP to query AD objects in one domain. We should check whether the GC is
        ///  up-to-date before using.
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="preferredServers">DNs of preferred DCs. Only used on supporting OSes.</param>
        /// <param name="searchFilter">Search filter</param>
        /// <param name="searchRootDN">Search root</param>
        /// <param name="sortOption">Sort options</param>
        /// <param name="sizeLimit">Size limit. -1 means no size limit</param>
        /// <param name="pageSize">Page size. -1 means no paging</param>
        /// <param name="tombstone">enumerate deleted objects in AD</param>
        /// <param name="updateServerUsed"> If non-null, will receive the name of the DC used for this operation</param>
        /// <returns><see cref="SearchResult"/>s, if found. Never returns "null". Returns empty "IEnumerable" if not found.</returns>
        public static IEnumerable<SearchResult> SearchForMultipleInDomain(string domainName, string[] preferredServers,
            string searchFilter, string searchRootDN, SortOption sortOption, int sizeLimit, int pageSize, bool tombstone,
            Action<string> updateServerUsed)
        {
            return new SearchOptions
            {
                Filter = searchFilter,
                IncludeTombstoneObjects = tombstone,
                SearchRootDN = searchRootDN,
                DomainName = domainName,
                SortOption = sortOption,
                SizeLimit = sizeLimit,
                PageSize = pageSize,
            }.SearchFromDomainController("domainName " + domainName, SearchProtocol.Ldap, dcInfo => IsDomainControllerInDomain(dcInfo, domainName), dcInfo => IsPreferredServer(dcInfo, preferredServers), DCSelectionOption.ThrowOnNoDC, updateServerUsed);
        }

        /// <summary>
        /// Search resources in private interface API.
        ///   search on the GC which has the resources we need
        /// </summary>
        /// <param name="searchFilter">Search filter</param>
        /// <param name="attributes">attribute we need to query</param>
        /// <returns><see cref="SearchResult"/>s, if found. Never returns "null". Returns empty "IEnumerable" if not found.</returns>
        public static IEnumerable<SearchResult> SearchForMultipleInCurrentForest(string searchFilter, string[] attributes)
        {
            return Search(new SearchOptions
            {
                Filter = searchFilter,
                PropertiesToLoad = attributes,
                IncludeTrustedForests = false,
                IncludeTombstoneObjects = false,
            });
        }

        #region public helpers cannot throw
        public static IEnumerable<SearchResult> SearchForMultiple(string searchFilter)
        {
            return SearchForMultiple(searchFilter, null /*attributes*/, null /*searchRoot*/, false /*tombstone*/);
        }

        public static IEnumerable<SearchResult> SearchForMultiple(string searchFilter, string searchRoot)
        {
            return SearchForMultiple(searchFilter, null /*attributes*/, searchRoot, false /*tombstone*/);
        }

        public static IEnumerable<SearchResult> SearchForMultiple(string searchFilter, string[] attributes)
        {
            return SearchForMultiple(searchFilter, attributes, null /*searchRoot*/, false /*tombstone*/);
        }

        public static IEnumerable<SearchResult> SearchForMultiple(string searchFilter, string[] attributes, string searchRoot)
        {
            return SearchForMultiple(searchFilter, attributes, searchRoot, false /*tombstone*/);
        }

        public static IEnumerable<SearchResult> SearchForMultiple(string searchFilter, string[] attributes, string searchRoot, bool tombstone)
        {
            return SearchForMultiple(searchFilter, attributes, searchRoot, tombstone, SearchScope.Subtree);
        }

        public static IEnumerable<SearchResult> SearchForMultiple(string searchFilter, string[] attributes, string searchRoot, bool tombstone, SearchScope searchScope)
        {
            return SearchForMultiple(searchFilter, attributes, searchRoot, tombstone, searchScope, null);
        }

        public static IEnumerable<SearchResult> SearchForMultiple(string searchFilter, string[] attributes, string searchRoot, bool tombstone, SearchScope searchScope, int? sizeLimit)
        {
            return SearchForMultiple(searchFilter, attributes, searchRoot, tombstone, searchScope, sizeLimit, false);
        }

        /// <summary>
        /// Use LDAP to query AD objects.
        /// </summary>
        /// <param name="searchFilter">Search filter</param>
        /// <param name="attributes">Attributes to load</param>
        /// <param name="searchRoot">Search root</param>
        /// <param name="tombstone">enumerate deleted objects in AD</param>
        /// <param name="searchScope">Defines the scope of a Lightweight Directory Access Protocol (LDAP) search.</param>
        /// <param name="sizeLimit">SizeLimit. null means the client limit.</param>
        /// <param name="searchGCOnly"> if set to true, only search from GC</param>
        /// <returns><see cref="SearchResult"/>s, if found. Never returns "null". Returns empty "IEnumerable" if not found.</returns>
        public static IEnumerable<SearchResult> SearchForMultiple(string searchFilter, string[] attributes, string searchRoot, bool tombstone, SearchScope searchScope, int? sizeLimit, bool searchGCOnly)
        {
            var newOptions = new SearchOptions
            {
                Filter = searchFilter,
                PropertiesToLoad = attributes,
                IncludeTrustedForests = true,
                IncludeTombstoneObjects = tombstone,
                SearchScope = searchScope,
                SearchGCOnly = searchGCOnly,
            };
            // A null size limit leaves the SearchOptions default in place.
            if (sizeLimit != null)
            {
                newOptions.SizeLimit = sizeLimit.Value;
            }

            newOptions.ReadFromSearchRootString(searchRoot);
            return Search(newOptions);
        }

        /// <summary>
        /// Find a object from the user's domain. (writable DC)
        /// </summary>
        /// <param name="searchFilter">search Filter</param>
        /// <returns><see cref="DirectoryEntry"/> if found, otherwise null.</returns>
        public static DirectoryEntry FindWriteableObject(string searchFilter)
        {
            return FindWriteableObject(searchFilter, null);
        }

        /// <summary>
        /// Find a object from the user's domain. (writable DC)
        /// </summary>
        /// <param name="searchFilter">LDAP term</param>
        /// <param name="searchRoot">Specifies root from which to start the search.</param>
        /// <returns><see cref="DirectoryEntry"/> if found, otherwise null.</returns>
        public static DirectoryEntry FindWriteableObject(string searchFilter, string searchRoot)
        {
            var options = new SearchOptions { IncludeReadOnlyResults = false, Filter = searchFilter };
            options.ReadFromSearchRootString(searchRoot);
            // Page size and size limit are both 1, so at most one writable result comes back. That
            // result is then bound as a DirectoryEntry.
            options.PageSize = 1;
            options.SizeLimit = 1;
            return Search(options).Select(result => result.GetDirectoryEntry()).FirstOrDefault();
        }

        /// <summary>
        /// Use DN to get a DirectoryEntry
        /// </summary>
        /// <param name="result">search result </param>
        /// <returns>null if not found</returns>
        public static DirectoryEntry GetWriteableObject(this SearchResult result)
        {
            var pathParts = ADUtility.ParseLdapPath(result.Path);
            DirectoryEntry entry = null;
            // The first selector limits the choice to writable DCs in the object's domain. The
            // server named in the result's path is only preferred. So a read-only server in the
            // path is replaced by a writable one.
            UseDirectoryEntry(
                dcInfo => IsDomainControllerInDomain(dcInfo, pathParts[LdapPathPart.Fqdn])
                        && !dcInfo.Get<bool>(DomainControllerFields.IsReadOnly, true),
                dcInfo => IsDomainController(dcInfo, pathParts[LdapPathPart.Server]),
                DCSelectionOption.ThrowOnNoDC,
                pathParts[LdapPathPart.ObjectName],
                foundEntry =>
                {
                    s_logger.DebugFormat("Get writeable object from : {0}", foundEntry.Path);
                    entry = ADUtility.NewDirectoryEntry(foundEntry.Path);
                });
            return entry;
        }

        /// <summary>
        /// Get DirectoryEntry from the specified domain controller and validate it
        /// </summary>
        /// <param name="pathWithServer"> LDAP://dc/path </param>
        /// <returns>the validated entry</returns>
        public static DirectoryEntry GetDirectoryEntryFromSpecifiedDC(string pathWithServer)
        {
            var entry = ADUtility.NewDirectoryEntry(pathWithServer);
            ValidateDirectoryEntry(entry);
            return entry;
        }

        public static DirectoryEntry GetWriteableObjectByDN(string dn)
        {
            return GetWriteableObjectByDN(dn, /*username:*/null, /*password:*/null);
        }

        public static DirectoryEntry GetWriteableObjectByDN(string dn, string username, string password)
        {
            string obj = dn;
            // The domain comes from the DN itself, and only writable DCs of that domain are used.
            string fqdn = ADUtility.DomainFromDN(dn);
            return GetObjectByObjectName(
                dcInfo => IsDomainControllerInDomain(dcInfo, fqdn) && IsDomainControllerWriteable(dcInfo, true),
                obj,
                username,
                password);
        }

        public static DirectoryEntry GetObjectByDN(string dnOrLdapPath)
        {
            return GetObjectByDN(dnOrLdapPath, /* preferredServers: */null);
        }

        public static DirectoryEntry GetObjectByDN(string dnOrLdapPath, string[] preferredServers)
        {
            var pathParts = ADUtility.ParseLdapPath(dnOrLdapPath);
            var fqdn = pathParts[LdapPathPart.Fqdn];
            var obj = pathParts[LdapPathPart.ObjectName];
            return GetObjectByObjectName(fqdn, obj, preferredServers);
        }

        public static SerializedDirectoryEntry GetObjectByPath(string path)
        {
            s_logger.DebugFormat("GetObjectByPath({0})", path);
            // The bound entry is disposed when this block ends. Only the serialized copy is
            // returned.
            using (var result = GetObjectByDN(path))
            {
                if (result != null)
                {
                    s_logger.DebugFormat("Found: {0}", result.Path);
                    return SerializeUserOrGroupEntry(result);
                }
            }
            s_logger.DebugFormat("Not found");
            return null;
        }

        public static SerializedDirectoryEntry GetEntity(string uuid)
        {
            SerializedDirectoryEntry serializedDirectoryEntry = null;
            try
            {
                s_logger.DebugFormat("Looking for entity with uuid: {0}", uuid);
                if (Settings.GetBool("UseGcBasedSearch", true))
                {
                    // The first attempt lets the resolver use its cached DN. The second passes
                    // false, so a stale cached DN that no longer binds gets one more try. A null
                    // DN stops the loop, because a second attempt cannot help then.
                    for (int attempt = 0; attempt < 2; attempt++) // 1 or 2 attempts to account for stale DN values in DnCache
                    {
                        string objectDN = ADObjectDnResolver.GetDnByGuid(uuid, attempt == 0);
                        if (objectDN == null)
                        {
                            break;
                        }

                        // Note: GetObjectByPath can throw on foreign objects. GetEntity swallows the error.
                        serializedDirectoryEntry = GetObjectByPath(objectDN);
                        if (serializedDirectoryEntry != null)
                        {
                            break;
                        }

                        s_logger.DebugFormat("GetEntity: {0} attempt failed. Stale DN value in DnCache?", attempt);
                    }

                    s_logger.DebugFormat("GetEntity: Object{0}found by uuid {1}", serializedDirectoryEntry == null ? " NOT " : " ", uuid);
                }

                // This runs when the GC-based path is turned off, when it resolved no DN, or when
                // both attempts failed to bind. It searches all trusted forests by objectGUID
                // instead.
                if (serializedDirectoryEntry == null)
                {
                    s_logger.WarnFormat("Using old non-GC based search");
                    SearchResult result = SearchForMultiple(String.Format("(objectGUID={0})", ADUtils.ConvertGuidToOctextString(uuid)))
                            .FirstOrDefault();
                    if (result != null)
                    {
                        s_logger.DebugFormat("Found: {0}", result.Path);
                        serializedDirectoryEntry = SerializeUserOrGroupEntry(result);
                    }
                    else
                    {
                        s_logger.DebugFormat("Not found");
                    }
                }
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Failed to get entity {0}: {1}", uuid, e);
            }

            return serializedDirectoryEntry;
        }

        public static DirectoryEntry GetObjectByObjectName(string domainName, string objectName, string[] preferredServers)
        {
            s_logger.VerboseDebugFormat("GetObjectByObjectName({0}, {1})", domainName, objectName);
            var domain = GetDomain(domainName);
            var fqdn = domain.Get<string>(DomainFields.Fqdn);
            return GetObjectByObjectName(
                dcInfo => IsDomainControllerInDomain(dcInfo, fqdn),
                dcInfo => IsPreferredServer(dcInfo, preferredServers),
                objectName, null, null);
        }
        #endregion

        private static DirectoryEntry GetObjectByObjectName(Func<DataEntity, bool> serverSelector, string objectName, string username, string password)
        {
            return GetObjectByObjectName(serverSelector, null, objectName, username, password);
        }

        private static DirectoryEntry GetObjectByObjectName(Func<DataEntity, bool> serverSelector, Func<DataEntity, bool> isPreferredDC, string objectName, string username, string password)
        {
            DirectoryEntry resultEntry = null;
            UseDomainController(serverSelector,
                                isPreferredDC,
                                DCSelectionOption.ThrowOnNoDC,
                                server =>
                {
                    // The object name is escaped for the LDAP path and joined to the chosen
                    // server.
                    var path = "LDAP://" + server + "/" + ADUtility.EscapeForLdapPath(objectName);
                    resultEntry = BindDirectoryEntryFromDomainController(path, username, password);
                });
            return resultEntry;
        }

        public static GetDirectoryObjectsResult GetDirectoryObjects(GetDirectoryObjectsParam getDirectoryObjectsParam)
        {
            // A missing RequestId is filled in here, so the log lines below can always be matched
            // to one request. This writes to the caller's parameter object.
            if (getDirectoryObjectsParam.RequestId == null)
            {
                getDirectoryObjectsParam.RequestId = Guid.NewGuid().ToString();
            }

            s_logger.DebugFormat("GetDirectoryObjects: RequestId={0}, KeyType={1}", getDirectoryObjectsParam.RequestId, getDirectoryObjectsParam.KeyType);
            // Only DN and GUID keys are supported. Any other key type throws before any lookup
            // starts.
            if (getDirectoryObjectsParam.KeyType != ObjectKeyType.ObjectDn &&
                getDirectoryObjectsParam.KeyType != ObjectKeyType.ObjectGuid)
            {
                throw new NotImplementedException("Only querying by ObjectDn or ObjectGuid is currently supported. getDirectoryObjectsParam.KeyType=" + getDirectoryObjectsParam.KeyType);
            }

            var result = new GetDirectoryObjectsResult
            {
                Map = new Dictionary<string, SerializedDirectoryEntry>(),
                Errors = new Dictionary<string, GetDirectoryObjectErrorInfo>()
            };

            // if the time Threshold has passed, we don't want to look up any more objects
            // the caller of the proxy method will need to try again
            var timeThresholdPassed = false;
            int percentageTimeThreshold = Settings.GetInt("AD.PercentageTimeThreshold", 85);
            foreach (string objectKey in getDirectoryObjectsParam.ObjectKeys)
            {
                try
                {
                    // Once the threshold has passed, the flag stays true for the rest of the keys,
                    // so the context is not checked again. Every later key is reported as
                    // TimeThresholdPassed and is not looked up.
                    timeThresholdPassed = timeThresholdPassed || ProxyOperationContext.TimeThresholdPassed(percentageTimeThreshold);
                    if (timeThresholdPassed)
                    {
                        s_logger.WarnFormat("GetObjects: timeThresholdPassed. Not yet look up objectKey: {0}", objectKey);
                        result.Errors.Add(objectKey, new GetDirectoryObjectErrorInfo
                        {
                            ErrorCode = GetDirectoryObjectErrorCode.TimeThresholdPassed
                        });
                        continue;
                    }

                    SerializedDirectoryEntry entry = null;
                    switch(getDirectoryObjectsParam.KeyType)
                    {
                        case ObjectKeyType.ObjectDn:
                            entry = GetObjectByPath(objectKey);
                            break;
                        case ObjectKeyType.ObjectGuid:
                            entry = GetEntity(objectKey);
                            break;
                    }
                    if (entry != null)
                    {
                        var isForeignSecurityPrincipal = entry.SchemaClasses.Contains("foreignSecurityPrincipal");
                        string sid = null;
                        if (isForeignSecurityPrincipal && getDirectoryObjectsParam.ExpandForeignSecurityPrincipal)
                        {
                            if (!entry.Properties.ContainsKey(ATTR_objectSid))
                            {
                                string errorMessage = string.Format("Cannot search a foreign object without a sid. objectKey={0}", objectKey);
                                s_logger.WarnFormat("GetObjects: " + errorMessage);
                                result.Errors.Add(objectKey, new GetDirectoryObjectErrorInfo
                                {
                                    ErrorCode = GetDirectoryObjectErrorCode.ForeignObjectWithoutSid,
                                    ErrorDetails = errorMessage
                                });
                                continue;
                            }

                            // A foreign security principal is replaced by the real object found by
                            // its SID in its home domain. If that lookup fails, the key gets an
                            // error entry and no map entry.
                            sid = entry.Properties[ATTR_objectSid].FirstOrDefault();
                            entry = SearchObjectBySid(sid);
                            if (entry == null)
                            {
                                string errorMessage = string.Format("Foreign object with sid {0} not found. objectKey={1}", sid, objectKey);
                                s_logger.WarnFormat("GetObjects: " + errorMessage);
                                result.Errors.Add(objectKey, new GetDirectoryObjectErrorInfo
                                {
                                    ErrorCode = GetDirectoryObjectErrorCode.ForeignObjectNotFoundBySid,
                                    ErrorDetails = errorMessage
                                });
                                continue;
                            }
                        }
                        s_logger.DebugFormat("GetDirectoryObjects: Found object with objectKey={0}, path={1}, isForeignSecurityPrincipal={2}, sid={3}", objectKey, entry.Path, isForeignSecurityPrincipal, sid);
                        // Each key ends up in exactly one of Map or Errors. Errors uses Add, so a
                        // duplicate key in ObjectKeys throws there. The catch below then tries to
                        // Add the same key again, and that second throw leaves this method.
                        result.Map[objectKey] = entry;
                    }
                    else
                    {
                        string errorMessage = string.Format("Object not found: objectKey={0}, KeyType={1}", objectKey, getDirectoryObjectsParam.KeyType);
                        s_logger.DebugFormat("GetDirectoryObjects: " + errorMessage);
                        result.Errors.Add(objectKey, new GetDirectoryObjectErrorInfo
                        {
                            ErrorCode = GetDirectoryObjectErrorCode.ObjectNotFound,
                            ErrorDetails = errorMessage
                        });
                    }
                }
                catch(Exception exception)
                {
                    s_logger.WarnFormat("GetObjects: Error occured and swallowed objectKey={0}: {1}", objectKey, exception);
                    result.Errors.Add(objectKey, new GetDirectoryObjectErrorInfo
                    {
                        ErrorCode = GetDirectoryObjectErrorCode.GenericError,
                        ErrorDetails = exception.Message
                    });
                }
            }

            s_logger.DebugFormat("GetDirectoryObjects: Map.Count={0}, Errors.Count={1}, ObjectKeys.Count={2}, KeyType={3}",
                                result.Map.Count, result.Errors.Count, getDirectoryObjectsParam.ObjectKeys.Count, getDirectoryObjectsParam.KeyType);
            return result;
        }

        /// <summary>
        /// Search foreign object by sid and returns the resulting serialized user or group.
        /// </summary>
        /// <param name="sid">sid of foreign object</param>
        /// <returns>Foreign object if found. Otherwise null.</returns>
        public static SerializedDirectoryEntry SearchObjectBySid(string sid)
        {
            SearchResult entry = null;
            var filter = String.Format("(objectSid={0})", ADUtils.ConvertSidToOctextString(sid));
            // When no domain can be found for the SID, no search runs and the result is null.
            var domainName = ADUtility.Environment.GetDomainNameFromUserOrComputerSid(new SecurityIdentifier(sid));
            if (domainName != null)
            {
                entry = Search(new SearchOptions
                {
                    DomainName = domainName,
                    Filter = filter,
                    SearchScope = SearchScope.Subtree,
                    SizeLimit = 1,
                }).FirstOrDefault();
            }
            s_logger.DebugFormat("SearchObjectBySid: Object{0} found by sid {1}", entry == null ? " NOT " : " ", sid);
            return entry != null ? SerializeUserOrGroupEntry(entry) : null;
        }

        private static SearchResult SearchObjectByADUserDescriptor(ADUserDescriptor userDesc, string[] attributes)
        {
            s_logger.DebugFormat("SearchObjectByADUserDescriptor: searching object by userDesc. Sid: {0}, Guid: {1}", userDesc.ObjectSid, userDesc.ObjectGuid);

            // The SID lookup is tried first, and the GUID lookup is the fallback. The GUID path
            // does not use the requested attributes.
            SearchResult entry = GetSearchResultBySid(userDesc.ObjectSid, attributes);

            if (entry == null)
            {
                entry = GetSearchResultByGuid(userDesc.ObjectGuid.ToString());
            }

            return entry;
        }

        private static SearchResult GetSearchResultBySid(string sid, string[] attributes)
        {
            s_logger.DebugFormat("GetSearchResultBySid: searching object by sid: {0}", sid);

            SearchResult entry = null;

            var filter = String.Format("(objectSid={0})", ADUtils.ConvertSidToOctextString(sid));
            var domainName = ADUtility.Environment.GetDomainNameFromUserOrComputerSid(new SecurityIdentifier(sid));
            if (domainName != null)
            {
                entry = Search(new SearchOptions
                {
                    DomainName = domainName,
                    Filter = filter,
                    PropertiesToLoad = attributes,
                    SearchScope = SearchScope.Subtree,
                    SizeLimit = 1,
                }).FirstOrDefault();
            }
            else
            {
                s_logger.WarnFormat("SearchObjectByADUserDescriptor: domainName is null for sid {0}", sid);
            }

            s_logger.DebugFormat("SearchObjectByADUserDescriptor: Object{0} found by sid {1}", entry == null ? " NOT " : " ", sid);
            return entry;
        }

        private static SearchResult GetSearchResultByGuid(string guid)
        {
            s_logger.DebugFormat("GetSearchResultByGuid: searching object by Guid: {0}", guid);

            SearchResult entry = null;

            entry = SearchForMultiple(String.Format("(objectGUID={0})", ADUtils.ConvertGuidToOctextString(guid))).FirstOrDefault();

            s_logger.DebugFormat("GetSearchResultByGuid: Object{0} found by Guid {1}", entry == null ? " NOT " : " ", guid);

            return entry;
        }

        /// <summary>
        /// Serializes entry into either a SerializedADUser or a SerializedADGroup,
        /// if based on the ObjectClass of entry, otherwise it serializes into a regular
        /// SerializedObject.
        ///
        /// When serializing as a SerializedADUser, the user-specific attributes
        /// listed in AdditionalSearchAttributes.UserReplAttributes are included.
        ///
        /// Similarly when serializing as a SerializedADGroup the group-specific attributes
        /// listed in AdditionalSearchAttributes.GroupReplAttributes are included.
        /// </summary>
        /// <param name="entry">the entry to serialize</param>
        /// <returns>the serialized entry</returns>
        public static SerializedDirectoryEntry SerializeUserOrGroupEntry(DirectoryEntry entry)
        {
            SerializedDirectoryEntry serializedDirectoryEntry = null;
            // An object whose classes include "person" is treated as a user, even if it is also a
            // group. Any other object is serialized generically.
            if (entry.Properties.Contains("objectclass") &&
                entry.Properties["objectclass"].Contains("person"))
            {
                serializedDirectoryEntry = SerializeUserWithFullAttribute(entry);
                AddCalculatedPropsToUser(serializedDirectoryEntry);
            }
            else if (entry.Properties.Contains("objectclass") &&
                entry.Properties["objectclass"].Contains("group"))
            {
                serializedDirectoryEntry = SerializeGroupWithFullAttribute(entry);
            }

            return serializedDirectoryEntry ?? SerializeDirectoryEntry(entry);
        }

        public static SerializedDirectoryEntry SerializeUserOrGroupEntry(SearchResult entry)
        {
            SerializedDirectoryEntry serializedDirectoryEntry = null;
            if (entry.Properties.Contains("objectclass") &&
                entry.Properties["objectclass"].Contains("person"))
            {
                serializedDirectoryEntry = SerializeUserWithFullAttribute(entry);
                AddCalculatedPropsToUser(serializedDirectoryEntry);
            }
            else if (entry.Properties.Contains("objectclass") &&
                entry.Properties["objectclass"].Contains("group"))
            {
                serializedDirectoryEntry = SerializeGroupWithFullAttribute(entry);
            }

            return serializedDirectoryEntry ?? SerializeDirectoryEntry(entry);
        }

        public static void AddCalculatedPropsToUser(SerializedDirectoryEntry userObj)
        {
            // A null user is skipped, so a failed user serialization does not throw here.
            if (userObj != null)
            {
                FillCrammedGroupList(userObj);
                FillPasswordExpiryDateAndAccountUnlockTime(userObj);
            }
        }

        public static SerializedDirectoryEntry SerializeDirectoryEntry(this DirectoryEntry entry)
        {
            return SerializeDirectoryEntry(entry, false /* recurse */);
        }

        public static SerializedDirectoryEntry SerializeDirectoryEntry(DirectoryEntry entry, bool recurse)
        {
            return SerializeDirectoryEntry(entry, recurse, null /* attributes */);
        }

        public static SerializedDirectoryEntry SerializeDirectoryEntry(DirectoryEntry entry, bool recurse, string[] attributes)
        {
            if (entry == null)
            {
                return null;
            }

            string domainName;
            string forestName;
            GetNetBiosDomainNameAndForestName(ADUtility.DomainFromDN(entry.Path), out domainName, out forestName);

            return new SerializedDirectoryEntry(entry, domainName, forestName, recurse, attributes);
        }

        public static SerializedDirectoryEntry SerializedGroupDirectoryEntryWithSidPath(DirectoryEntry groupEntry, string[] attributes)
        {
            if (groupEntry == null)
            {
                return null;
            }

            Contract.IsNotNull(attributes, "attributes");

            // This reads distinguishedName from the entry's properties rather than from Path,
            // because Path may hold the SID form.
            var originalDN = (string)groupEntry.Properties[ATTR_distinguishedName][0];
            var targetDomainName = ADUtility.DomainFromDN(originalDN);
            string netbiosDomainName;
            string forestName;
            GetNetBiosDomainNameAndForestName(targetDomainName, out netbiosDomainName, out forestName);

            var serializedGroup = new SerializedDirectoryEntry(groupEntry, netbiosDomainName, forestName, false, attributes);

            // Using the SID as name + the domain DC will cause a failure to add the object. Need to change to the real CN, which could contain weird characters
            // Based on MSDN documentation for DirectoryEntry: DirectoryEntry.Name Property: The name is represented in LDAP syntax:
            // an attribute type (typically "cn") followed by an equal sign (=). In the case of the WinNT provider, the name is the machine name of the object.
            // "CN=" string MUST be upper case otherwise a bind error "The LDAP server has terminated the connection" is returned
            // http://msdn.microsoft.com/en-us/library/system.directoryservices.directoryentry.name.aspx

            var groupName = string.Format("CN={0}", groupEntry.Properties["cn"][0]);

            // Path was originally LDAP://dc.foreign.domain/<SID=S-1-x-x-x-x>, need to change it back to LDAP://
            var groupPath = string.Format("{0}://{1}/{2}", groupEntry.Path.StartsWith("GC://", StringComparison.OrdinalIgnoreCase) ? "GC" : "LDAP", targetDomainName, originalDN);
            serializedGroup.Name = groupName;
            serializedGroup.Path = groupPath;

            s_logger.DebugFormat("Set final Name as {0} and Path as {1}. Initial DN: {2}, Name: {3}, Path: {4}", groupName, groupPath, originalDN, groupEntry.Name, groupEntry.Path);

            return serializedGroup;
        }

        public static SerializedDirectoryEntry SerializeDirectoryEntry(SearchResult entry)
        {
            return SerializeDirectoryEntry(entry, null);
        }

        public static SerializedDirectoryEntry SerializeDirectoryEntry(SearchResult entry, string[] attributes)
        {
            if (entry == null)
            {
                return null;
            }

            string domainName;
            string forestName;
            GetNetBiosDomainNameAndForestName(ADUtility.DomainFromDN(entry.Path), out domainName, out forestName);

            return new SerializedDirectoryEntry(entry, domainName, forestName, attributes);
        }

        public static bool IsADIntegrated
        {
            get
            {
                return CheckDomainJoined();
            }
        }

        public static string GetServerFromLdapPath(string path)
        {
            return ADUtility.ParseLdapPath(path)[LdapPathPart.Server];
        }

        public static string EscapeDN(this string dn)
        {
            // The backslash must come first in this list. If it came later, it would double the
            // backslashes added for the other characters.
            var charsToEscape = new string[] { "\\", ",", "=", "+", "<", ">", ";", "\"", "\r", "\t", "/", "#" };
            foreach (var item in charsToEscape)
            {
                dn = dn.Replace(item, "\\" + item);
            }

            // Only one leading and one trailing space get escaped. Inner spaces stay as they are.
            // A string of a single space ends up as "\\ ".
            if (dn.EndsWith(" "))
            {
                dn = dn.Substring(0, dn.Length - 1) + "\\ ";
            }
            if (dn.StartsWith(" "))
            {
                dn = "\\" + dn;
            }

            return dn;
        }

        public static long? GetLargeInteger(DirectoryEntry entry, string attribute)
        {
            long? int64Value = null;
            if(entry.Properties.Contains(attribute))
            {
                IAdsLargeInteger iAdsLargeIntegerValue = entry.Properties[attribute].Value as IAdsLargeInteger;
                if(iAdsLargeIntegerValue != null)
                {
                    // LowPart is cast to uint first so a low half with its top bit set adds as a
                    // positive value instead of sign-extending. HighPart is shifted into the upper
                    // 32 bits. Example: HighPart 1, LowPart -1 gives 0xFFFFFFFF + 0x100000000 =
                    // 8589934591.
                    int64Value = (uint)(iAdsLargeIntegerValue.LowPart) + ((long)(iAdsLargeIntegerValue.HighPart) << 32);
                }
            }

            return int64Value;
        }

        public static DataEntity Dump(CancellationToken token)
        {
            DataEntity data = new DataEntity();

            var forests = new List<DataEntity>();
            data.Set("Forests", forests);
            var availableForests = ADUtility.Environment.GetForests(f => true);
            foreach (var f in availableForests)
            {
                var forest = DumpForestCache(f, token);
                forests.Add(forest);
                // Cancellation only records a message. The loop still goes through the remaining
                // forests.
                if (token.IsCancellationRequested)
                {
                    data.Set("Exception", "Operation cancelled.");
                }
            }

            return data;
        }
    }
}
