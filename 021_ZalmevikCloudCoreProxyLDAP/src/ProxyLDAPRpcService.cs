/*
 * Serves user and group lookups, authentication and password changes against LDAP servers, with
 * one configuration per directory service UUID held in the static s_configCache. Configs must be
 * registered through SetLDAPConfig or AddOrUpdateLDAPConfig before any lookup, because
 * NewDNContext and most helpers read that dictionary by UUID. A lookup builds an LDAP filter,
 * opens a fresh PooledDNContext and searches. Each SearchResultEntry becomes a user or group
 * through CreateUserFromSearchResult or CreateGroupFromSearchResult, which run further searches
 * for memberships, members and managers. Results are cached for one minute in a shared
 * MemoryCache. Password changes check shadow attributes, may move shadowExpire forward, modify the
 * password, and roll shadowExpire back if the password step did not succeed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Zalmevik.Dravonex.Core;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.Interfaces.DirectoryServices;
using Zalmevik.Cloud.Core.ProxyLib;
using CPI.DirectoryServices;
using log4net;
using Settings = Zalmevik.Cloud.Core.ProxyLib.Settings;

// ReSharper disable InconsistentNaming

namespace Zalmevik.Cloud.Core.ProxyLDAP
{
    /// <summary>
    /// Most public entry points wrap their work in LintBall.Build("LDAPProxy").Get(name).Drop(...).
    /// Most lookup methods turn any failure into LDAPException and pass an existing LDAPException
    /// through unchanged. QuickAuthenticateUserByDn, ChangePassword, ResetPassword and the paged
    /// queries report failure through their return values instead.
    /// </summary>
    public class ProxyLDAPRpcService : CloudOnlyRpcController, ILDAPDirectoryServiceRpc
    {
        #region Constants

        /// <summary>
        /// Absolute lifetime of every entry CacheEntity writes. An entity read once is served from
        /// memory for up to a minute even if the directory changes, unless the UUID lookups are
        /// called with refresh; DN lookups have no such bypass.
        /// </summary>
        private static readonly TimeSpan s_entityCacheLife = TimeSpan.FromMinutes(1);

        private const string LDAP_USERPASSWORD_ATTR          = "userPassword";
        /// <summary>
        /// The shadow attributes are whole-day values: shadowLastChange and shadowExpire count days
        /// since the Unix epoch, while shadowMax and shadowMin are spans in days.
        /// PopulateUserEntity and PasswordChangeOrResetInternal parse them as integers on that
        /// basis.
        /// </summary>
        private const string LDAP_SHADOWEXPIRE_ATTR          = "shadowExpire";
        private const string LDAP_SHADOWLASTCHANGE_ATTR      = "shadowLastChange";
        private const string LDAP_SHADOWMAX_ATTR             = "shadowMax";
        private const string LDAP_SHADOWMIN_ATTR             = "shadowMin";
        /// <summary>
        /// These two keys are never read from the directory. PopulateUserEntity computes the
        /// DateTime values and stores them on the entity under these names.
        /// </summary>
        private const string LDAP_LAST_PASSWORD_CHANGE_DATE  = "lastpasswordchangedate";
        private const string LDAP_PASSWORD_EXP_DATE          = "passwordexpdate";
        /// <summary>
        /// Object identifier sent with the ExtendedRequest in PasswordChangeOrResetInternal. The
        /// request body is the BER value that ChangePassword or ResetPassword built from the tags
        /// below.
        /// </summary>
        private const string LDAP_MODIFY_PASSWORD_OID        = "1.3.6.1.4.1.4203.1.11.1";
        /// <summary>
        /// Tags written before each octet string in the BER request: the target DN, the old
        /// password (ChangePassword only) and the new password, in that order.
        /// </summary>
        private const int LDAP_TAG_EXOP_MODIFY_PASSWD_ID     = 128;
        private const int LDAP_TAG_EXOP_MODIFY_PASSWD_OLD    = 129;
        private const int LDAP_TAG_EXOP_MODIFY_PASSWD_NEW    = 130;
        #endregion

        #region Config Setting
        /// <summary>
        /// Applies each config in list order through AddOrUpdateLDAPConfig, so when two entries
        /// share a DirectoryServiceUuid the later one is kept. Stored configs missing from the list
        /// stay in place, because RemoveLDAPConfig is the only path that deletes one.
        /// </summary>
        public void SetLDAPConfig(List<LDAPConfigV2> config)
        {
            s_Logger.Debug("Setting config");

            foreach (LDAPConfigV2 underConfiguration in config)
            {
                AddOrUpdateLDAPConfig(underConfiguration);
            }

            s_Logger.Debug("Config set");
        }

        public void AddOrUpdateLDAPConfig(LDAPConfigV2 config)
        {
            LintBall.Build("LDAPProxy").Get("AddOrUpdateLDAPConfig").Drop(() =>
            {
                s_Logger.DebugFormat("Setting config for ServiceInstance: {0}, Uuid: {1}, config: {2}", config.ServiceInstanceName, config.DirectoryServiceUuid, config.ToString());
                // The authentication context pool for this UUID is drained first, and then the
                // config is inserted or overwritten. The update delegate ignores the old value, so
                // the newest config always wins. QuickAuthenticateUserByDn later rents from the
                // pool using whatever config is stored here.
                DNContextPool.DrainSinglePool(config.DirectoryServiceUuid);
                s_configCache.AddOrUpdate(config.DirectoryServiceUuid, config, (key, oldConfig) => config);
                s_Logger.DebugFormat("Config set for ServiceInstance: {0}, Uuid: {1}", config.ServiceInstanceName, config.DirectoryServiceUuid);
            });
        }

        public void RemoveLDAPConfig(string directoryServiceUuid)
        {
            LintBall.Build("LDAPProxy").Get("RemoveLDAPConfig").Drop(() =>
            {
                s_Logger.DebugFormat("Removing config for {0}", directoryServiceUuid);

                LDAPConfigV2 removedConfig;

                // The pool is drained only when a config was actually present, so removing an
                // unknown UUID changes nothing apart from logging. After removal, lookups for this
                // UUID fail in NewDNContext, and QuickAuthenticateUserByDn returns false.
                if (s_configCache.TryRemove(directoryServiceUuid, out removedConfig))
                {
                    DNContextPool.DrainSinglePool(directoryServiceUuid);
                }

                s_Logger.Debug("Config removed");
            });
        }
        #endregion

        #region Authentication
        /// <summary>
        /// Resolves the user first and then binds with the found DN, so the password is checked
        /// against whichever entry FindUserByName picks (a DN, uid or cn match). Both "not found"
        /// and "bind failed" return null. Only lookup exceptions surface, because
        /// QuickAuthenticateUserByDn swallows its own errors and returns false.
        /// </summary>
        public LDAPSerializedDirectoryServiceUser AuthenticateUserByUserName(string directoryServiceUuid, string username, string password, string requestInfo = null)
        {
            return LintBall.Build("LDAPProxy").Get("AuthenticateUserByUserName").Drop(() =>
            {
                s_Logger.DebugFormat("Authenticating user {0} by user name on DirSvc {1}", username, directoryServiceUuid);

                LDAPSerializedDirectoryServiceUser poco = null;

                try
                {
                    poco = FindUserByName(directoryServiceUuid, username);

                    if (poco == null)
                    {
                        s_Logger.DebugFormat("User {0} not found: {1}", username, directoryServiceUuid);
                    }
                    else if (!QuickAuthenticateUserByDn(directoryServiceUuid, poco.DistinguishedName, password, requestInfo))
                    {
                        s_Logger.DebugFormat("Failed to authenticate user: {0}", directoryServiceUuid);
                        poco = null;
                    }
                    else
                    {
                        s_Logger.DebugFormat("Authenticated.: {0}", directoryServiceUuid);
                    }

                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception authenticating by user name: {0}\r\n{1}", directoryServiceUuid, ex.ToString());
                    // This rethrow pattern recurs across the class: an LDAPException passes
                    // through as it is, and any other exception becomes the inner cause of a new
                    // LDAPException.
                    throw ex is LDAPException ? ex : new LDAPException(ex);
                }
                return poco;
            });
        }

        /// <summary>
        /// Same flow as AuthenticateUserByUserName, but the user comes from GetUserByUuid without
        /// refresh. A cached entity from the last minute can therefore supply the DN that is bound.
        /// </summary>
        public LDAPSerializedDirectoryServiceUser AuthenticateUserByUuid(string directoryServiceUuid, string uuid, string password, string requestInfo = null)
        {
            return LintBall.Build("LDAPProxy").Get("AuthenticateUserByUuid").Drop(() =>
            {
                LDAPSerializedDirectoryServiceUser poco = null;

                try
                {
                    s_Logger.DebugFormat("Authenticating UID {0} on DirSvc {1}", uuid, directoryServiceUuid);

                    poco = GetUserByUuid(directoryServiceUuid, uuid, false);

                    if (poco == null)
                    {
                        s_Logger.DebugFormat("User: {0} not found: {1}", uuid, directoryServiceUuid);
                    }
                    else if (!QuickAuthenticateUserByDn(directoryServiceUuid, poco.DistinguishedName, password, requestInfo))
                    {
                        s_Logger.DebugFormat("Failed to authenticate user: {0}", directoryServiceUuid);
                        poco = null;
                    }
                    else
                    {
                        s_Logger.DebugFormat("Authenticated: {0}", directoryServiceUuid);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception authenticating by user uuid:{0}\r\n{1}", directoryServiceUuid, ex.ToString());
                    throw ex is LDAPException ? ex : new LDAPException(ex);
                }
                return poco;
            });
        }

        /// <summary>
        /// Returns true only when the full authenticate path yields a user. Exceptions from
        /// AuthenticateUserByUserName's lookup are not caught here and reach the caller as
        /// LDAPException.
        /// </summary>
        public bool QuickAuthenticateByUserName(string directoryServiceUuid, string username, string password, string requestInfo = null)
        {
            return LintBall.Build("LDAPProxy").Get("QuickAuthenticateByUserName").Drop(() =>
            {
                s_Logger.DebugFormat("Quick Authenticate user {0} by user name on DirSvc {1}", username, directoryServiceUuid);

                if (AuthenticateUserByUserName(directoryServiceUuid, username, password, requestInfo) != null)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Rents a context from DNContextPool for the stored config and asks it to bind as DN with
        /// the password. The out flag from AttemptAuthentication is inverted and passed to
        /// ReleaseContext. Any failure returns false rather than throwing, including a UUID with no
        /// config, where the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public bool QuickAuthenticateUserByDn(string directoryServiceUuid, string DN, string password, string requestInfo = null)
        {
            return LintBall.Build("LDAPProxy").Get("QuickAuthenticateUserByDn").Drop(() =>
            {
                s_Logger.DebugFormat("Quick authenticate user by DN '{0}' on DirSvc {1}", DN, directoryServiceUuid);

                try
                {
                    bool dispose = false;
                    var ldapAuthContext = DNContextPool.RentContext(s_configCache[directoryServiceUuid]);

                    try
                    {
                        return ldapAuthContext.AttemptAuthentication(DN, password, out dispose);
                    }
                    finally
                    {
                        // The finally runs after AttemptAuthentication has produced its value or
                        // thrown, so the rented context is released on every path.
                        DNContextPool.ReleaseContext(ldapAuthContext, !dispose);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception quick authenticating user by DN:{0}\r\n{1}", directoryServiceUuid, ex.ToString());
                    return false;
                }
            });
        }
        #endregion

        #region Search
        /// <summary>
        /// Takes the text after the last '/' as a DN and looks it up with the broad object class
        /// filter. For example, "x/cn=g1,dc=ex" yields "cn=g1,dc=ex". A path without '/' is used
        /// whole, because LastIndexOf returns -1 and the start index becomes 0. An empty path, or
        /// one ending in '/', returns null without searching.
        /// </summary>
        public LDAPSerializedDirectoryServiceEntity GetEntityByPath(string directoryServiceUuid, string path)
        {
            return LintBall.Build("LDAPProxy").Get("GetEntityByPath").Drop(() =>
            {
                s_Logger.DebugFormat("Getting entity by Path '{0}' on DirSvc {1}", path, directoryServiceUuid);

                try
                {
                    var rdnIndex = path.LastIndexOf('/') + 1;

                    if (rdnIndex >= path.Length)
                    {
                        return null;
                    }

                    var dn = path.Substring(rdnIndex);
                    var poco = GetEntityByDN(directoryServiceUuid, dn, SearchType.All);

                    s_Logger.DebugFormat(poco == null ? "Failure to retrieve entity by path: {0}" : "Successfully retrieved by path: {0}", directoryServiceUuid);

                    return poco;
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception retrieving entity by path:{0}\r\n{1}", directoryServiceUuid, ex.ToString());
                    throw ex is LDAPException ? ex : new LDAPException(ex);
                }
            });
        }

        /// <summary>
        /// Checks the cache first under "&lt;directoryServiceUuid&gt;|&lt;dn&gt;", the key
        /// CacheEntity writes. On a miss it runs a base-scope search on the DN itself, so only that
        /// exact entry can match. A cache hit needs the same DN text, so a differently written DN
        /// for the same entry triggers a search.
        /// </summary>
        private LDAPSerializedDirectoryServiceEntity GetEntityByDN(string directoryServiceUuid, string dn, SearchType searchType)
        {
            return LintBall.Build("LDAPProxy").Get("GetEntityByDN").Drop(() =>
            {
                s_Logger.DebugFormat("Getting entity by DN: {0}", directoryServiceUuid);

                var key = directoryServiceUuid + "|" + dn;
                var entity = s_entityCache.Value.Get(key, null) as LDAPSerializedDirectoryServiceEntity;

                if (entity != null)
                {
                    s_Logger.DebugFormat("Returning Cached Entity: {0}", directoryServiceUuid);
                    return entity;
                }

                try
                {
                    using (var ctx = NewDNContext(directoryServiceUuid))
                    {
                        // setup filter
                        var filter = "(|(objectclass=posixaccount)(objectclass=account)(objectclass=person)(objectclass=alias)(objectclass=user)(objectclass=organizationalPerson)(objectclass=residentialPerson)(objectclass=inetorgperson)(objectclass=starorgperson)(objectclass=cftUser)(objectclass=posixgroup)(objectclass=groupofnames)(objectclass=groupofuniquenames)(objectclass=alias))";
                        // SearchType.All keeps the built-in filter that lists both user and group
                        // object classes. Group and User replace it with the filter built from
                        // that kind's configured object class list.
                        switch (searchType)
                        {
                            case SearchType.Group:
                                filter = Zalmevik.Dravonex.Data.LDAPQueryUtils.GetGroupObjectClassFilterExpressionStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.Group"));
                                break;

                            case SearchType.User:
                                filter = Zalmevik.Dravonex.Data.LDAPQueryUtils.GetUserObjectClassFilterExpressionStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.User"));
                                break;
                        }

                        // Base scope with the DN as the search base returns at most the entry
                        // itself. A DN that does not exist, or whose entry fails the class filter,
                        // leaves entity null.
                        var resultCollection = ctx.SearchNonPaged(dn, filter, SearchScope.Base);

                        if (resultCollection != null && resultCollection.Any())
                        {
                            var result = resultCollection.First();

                            // Object class values are scanned in the order returned. For each
                            // value the configured user classes are tested before the group
                            // classes, and the first hit decides the type. An entry matching
                            // neither list stays null even though the search found it.
                            foreach (var value in result.Attributes["objectclass"].GetValues(typeof(string)))
                            {
                                // The value is lowercased before Contains, so the configured class
                                // list is matched against lowercase text. Both lists are rebuilt
                                // from the advanced configuration on each iteration.
                                if (Zalmevik.Dravonex.Data.LDAPQueryUtils.GetUserObjectClassesArrayStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.User")).Contains(value.ToString().ToLowerInvariant()))
                                {
                                    entity = CreateUserFromSearchResult(ctx, result, false);
                                    break;
                                }

                                if (Zalmevik.Dravonex.Data.LDAPQueryUtils.GetGroupObjectClassesArrayStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.Group")).Contains(value.ToString().ToLowerInvariant()))
                                {
                                    entity = CreateGroupFromSearchResult(ctx, result, false);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception getting entity by DN:{0}\r\n{1}", directoryServiceUuid, ex.ToString());
                    throw ex is LDAPException ? ex : new LDAPException(ex);
                }

                if (entity == null)
                {
                    s_Logger.DebugFormat("Failed to get entity by DN: {0}", directoryServiceUuid);
                }
                else
                {
                    // Only found entities are cached; a miss searches the directory again on the
                    // next call.
                    CacheEntity(directoryServiceUuid, entity);
                    s_Logger.DebugFormat("Success getting entity by DN: {0}", directoryServiceUuid);
                }

                return entity;
            });
        }

        /// <summary>
        /// The public overload uses SearchType.All, so the result may be either a user or a group.
        /// </summary>
        public LDAPSerializedDirectoryServiceEntity GetEntityByUuid(string directoryServiceUuid, string uuid, bool refresh)
        {
            return GetEntityByUuid(directoryServiceUuid, uuid, refresh, SearchType.All);
        }

        /// <summary>
        /// Unless refresh is set, checks the cache under the bare uuid. CacheEntity stores entities
        /// under their entryUuid value with no service prefix, so only entities carrying entryUuid
        /// can hit. Otherwise it searches the whole subtree under BaseDN for an entry whose
        /// configured unique identifier equals uuid. A refreshed result is still written back to
        /// the cache.
        /// </summary>
        private LDAPSerializedDirectoryServiceEntity GetEntityByUuid(string directoryServiceUuid, string uuid, bool refresh, SearchType searchType)
        {
            return LintBall.Build("LDAPProxy").Get("GetEntityByUuid").Drop(() =>
            {
                s_Logger.DebugFormat("Getting entity by uuid: {0}|{1}", directoryServiceUuid, uuid);

                var entity = refresh ? null : s_entityCache.Value.Get(uuid, null) as LDAPSerializedDirectoryServiceEntity;

                if (entity != null)
                {
                    s_Logger.DebugFormat("Returning cached entity: {0}", directoryServiceUuid);
                    return entity;
                }

                try
                {
                    using (var ctx = NewDNContext(directoryServiceUuid))
                    {
                        // setup filter
                        var filter = "(|(objectclass=posixaccount)(objectclass=account)(objectclass=person)(objectclass=alias)(objectclass=user)(objectclass=organizationalPerson)(objectclass=residentialPerson)(objectclass=inetorgperson)(objectclass=starorgperson)(objectclass=cftUser)(objectclass=posixgroup)(objectclass=groupofnames)(objectclass=groupofuniquenames)(objectclass=alias))";
                        switch (searchType)
                        {
                            case SearchType.Group:
                                filter = Zalmevik.Dravonex.Data.LDAPQueryUtils.GetGroupObjectClassFilterExpressionStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.Group"));
                                break;

                            case SearchType.User:
                                filter = Zalmevik.Dravonex.Data.LDAPQueryUtils.GetUserObjectClassFilterExpressionStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.User"));
                                break;
                        }

                        // For objectGUID directories, the Ldap.QueryObjectGuidAsBinary setting
                        // (true when absent) compares against ADUtils.ConvertGuidToOctextString
                        // output. Otherwise the uuid is converted from "D" to the configured
                        // UuidFormat and escaped. With "N", "0f8fad5b-d9cb-469f-a165-70867728950e"
                        // is searched as "0f8fad5bd9cb469fa16570867728950e". A uuid not in "D"
                        // form throws FormatException, which surfaces as LDAPException.
                        if (Zalmevik.Cloud.Core.ProxyLib.Settings.GetBool("Ldap.QueryObjectGuidAsBinary", true) &&
                            s_configCache[directoryServiceUuid].UniqueIdentifier.Equals("objectGUID", StringComparison.OrdinalIgnoreCase))
                        {
                            filter = $"(&{filter}({s_configCache[directoryServiceUuid].UniqueIdentifier}={Zalmevik.Dravonex.Core.Utilities.ADUtils.ConvertGuidToOctextString(uuid)}))";
                        }
                        else
                        {
                            filter = $"(&{filter}({s_configCache[directoryServiceUuid].UniqueIdentifier}={EscapeFilterValue(UnGuidifyUuid(ctx, uuid))}))";
                        }

                        // Attribute names come from a setting key ending in the
                        // ServiceInstanceName. The comma list is trimmed, blanks are dropped and
                        // the HashSet removes exact duplicates, so " cn, mail,,cn" becomes {cn,
                        // mail}.
                        var standardAttributes = new HashSet<String>(s_configCache[ctx.DirectoryServiceUuid].AdvancedConfigurations
                            .Get("Core.LDAP.Search.RequiredAttributes.UnspecifiedEntryType." + s_configCache[ctx.DirectoryServiceUuid].ServiceInstanceName).Split(',')
                            .Where(el => !string.IsNullOrWhiteSpace(el)).Select(el => el.Trim()));

                        // Group searches pass an empty attribute array; user and untyped searches
                        // pass the configured names.
                        var attributes = (searchType == SearchType.Group) ? new string[] {} : standardAttributes.ToArray ();

                        s_Logger.DebugFormat("Searching LDAP for {0} with filter {1} {2}", searchType, filter, searchType != SearchType.Group ? "and <none> specific required attributes" : "and required attributes " + string.Join(",", standardAttributes.ToList()));

                        // Only the first entry of the subtree search is used, and others with the
                        // same identifier value are ignored. FindUserByName, by contrast, can
                        // reject duplicates.
                        var resultCollection = ctx.SearchNonPaged(ctx.Config.BaseDN, filter, SearchScope.Subtree, attributes);

                        if (resultCollection != null && resultCollection.Any())
                        {
                            var result = resultCollection.First();

                            // Same type decision as GetEntityByDN: for each object class value,
                            // user classes are checked before group classes, and the first match
                            // ends the loop.
                            foreach (var value in resultCollection.First().Attributes["objectclass"].GetValues(typeof(string)))
                            {
                                if (Zalmevik.Dravonex.Data.LDAPQueryUtils.GetUserObjectClassesArrayStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.User")).Contains(value.ToString().ToLowerInvariant()))
                                {
                                    entity = CreateUserFromSearchResult(ctx, result, false);
                                    break;
                                }
                                else if (Zalmevik.Dravonex.Data.LDAPQueryUtils.GetGroupObjectClassesArrayStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.Group")).Contains(value.ToString().ToLowerInvariant()))
                                {
                                    entity = CreateGroupFromSearchResult(ctx, result, false);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception getting entity by uuid:{0}|{1}\r\n{2}", directoryServiceUuid, uuid, ex.ToString());
                    throw ex is LDAPException ? ex : new LDAPException(ex);
                }

                if (entity == null)
                {
                    s_Logger.DebugFormat("Failed to get entity by uuid: {0}|{1}", directoryServiceUuid, uuid);
                }
                else
                {
                    CacheEntity(directoryServiceUuid, entity);
                    s_Logger.DebugFormat("Success getting entity by uuid: {0}|{1}", directoryServiceUuid, uuid);
                }

                return entity;
            });
        }

        /// <summary>
        /// Accepts either a group DN or a cn. If groupName ends with the config's BaseDN (compared
        /// case-insensitively), it is tried as a DN first. If that finds nothing, or the name does
        /// not end with BaseDN, a subtree search on cn=groupName follows. With BaseDN
        /// "dc=ex,dc=com", "cn=admins,dc=ex,dc=com" is tried as a DN, while "admins" goes straight
        /// to the cn search.
        /// </summary>
        public LDAPSerializedDirectoryServiceGroup GetGroup(string directoryServiceUuid, string groupName)
        {
            return LintBall.Build("LDAPProxy").Get("GetGroup").Drop(() =>
            {
                s_Logger.DebugFormat("Getting group: {0}|{1}", directoryServiceUuid, groupName);

                LDAPSerializedDirectoryServiceEntity poco = null;

                try
                {
                    LDAPConfigV2 config;

                    // A missing config is reported here before any search is attempted. The plain
                    // Exception thrown is wrapped as LDAPException by the catch below.
                    if (!s_configCache.TryGetValue(directoryServiceUuid, out config))
                    {
                        s_Logger.DebugFormat("There is no configuration for Directory Service: {0}", directoryServiceUuid);
                        throw new Exception($"There is no configuration for Directory Service: {directoryServiceUuid}");
                    }

                    if (groupName.ToLowerInvariant().EndsWith(config.BaseDN.ToLowerInvariant()))
                    {
                        poco = GetEntityByDN(directoryServiceUuid, groupName, SearchType.Group);
                    }
                    
                    if (poco == null)
                    {
                        poco = GetGroupByAttribute(directoryServiceUuid, "cn", groupName);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception getting group: {0}|{1}\r\n{2}", directoryServiceUuid, groupName, ex.ToString());
                    throw ex is LDAPException ? ex : new LDAPException(ex);
                }

                // GetEntityByDN can return a user even when asked with the group filter, because
                // its type decision tests user classes first. The checks below discard anything
                // that is not a group, so the method returns only groups or null.
                if (poco == null)
                {
                    s_Logger.DebugFormat("{0} does not indicate the cn or DN of a group: {1}", groupName, directoryServiceUuid);
                }
                else if (!(poco is LDAPSerializedDirectoryServiceGroup))
                {
                    s_Logger.DebugFormat("{0} Is not a group: {1}", groupName, directoryServiceUuid);
                    poco = null;
                }

                return poco as LDAPSerializedDirectoryServiceGroup;
            });
        }

        /// <summary>
        /// Delegates to the UUID lookup with the group filter and an empty attribute list. A user
        /// returned for that uuid yields null through the as cast; this can happen on a cache hit,
        /// which ignores the search type.
        /// </summary>
        public LDAPSerializedDirectoryServiceGroup GetGroupByUuid(string directoryServiceUuid, string uuid, bool refresh)
        {
            return LintBall.Build("LDAPProxy").Get("GetGroupByUuid").Drop(() =>
            {
                s_Logger.DebugFormat("Getting group by uuid: {0}|{1}", directoryServiceUuid, uuid);
                return GetEntityByUuid(directoryServiceUuid, uuid, refresh, SearchType.Group) as LDAPSerializedDirectoryServiceGroup;
            });
        }

        /// <summary>
        /// Builds "(&amp;&lt;group class filter&gt;(name=value))" with only the value escaped. The
        /// attribute name is inserted as given, and GetGroup passes the literal "cn". The first
        /// subtree match becomes a full group with its members.
        /// </summary>
        private LDAPSerializedDirectoryServiceGroup GetGroupByAttribute(string directoryServiceUuid, string name, string value)
        {
            return LintBall.Build("LDAPProxy").Get("GetGroupByAttribute").Drop(() =>
            {
                s_Logger.DebugFormat("Getting group by attribute: {0} with value: {1}", name, value);

                LDAPSerializedDirectoryServiceGroup poco = null;

                try
                {
                    var filter = $"(&{Zalmevik.Dravonex.Data.LDAPQueryUtils.GetGroupObjectClassFilterExpressionStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.Group"))}({name}={EscapeFilterValue(value)}))";

                    using (var ctx = NewDNContext(directoryServiceUuid))
                    {
                        var resultCollection = ctx.SearchNonPaged(ctx.Config.BaseDN, filter, SearchScope.Subtree);

                        if (resultCollection != null && resultCollection.Any())
                        {
                            poco = CreateGroupFromSearchResult(ctx, resultCollection.First(), false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception retrieving group by attribute:{0}\r\n{1}", directoryServiceUuid, ex.ToString());
                    throw ex is LDAPException ? ex : new LDAPException(ex);
                }

                if (poco == null)
                {
                    s_Logger.DebugFormat("Failure to get group by attribute: {0}", directoryServiceUuid);
                }
                else
                {
                    // CreateGroupFromSearchResult has already cached this non-shallow group. This
                    // second call writes the same keys again with a fresh expiry.
                    CacheEntity(directoryServiceUuid, poco);
                    s_Logger.DebugFormat("Retrieved by attribute: {0}", directoryServiceUuid);
                }

                return poco;
            });
        }

        /// <summary>
        /// Thin wrapper over FindUserByName that adds only logging and the LDAPException wrapping.
        /// </summary>
        public LDAPSerializedDirectoryServiceUser GetUser(string directoryServiceUuid, string username)
        {
            return LintBall.Build("LDAPProxy").Get("GetUser").Drop(() =>
            {
                s_Logger.DebugFormat("Getting user '{0}' by username: {1}", username, directoryServiceUuid);

                LDAPSerializedDirectoryServiceUser poco = null;

                try
                {
                    poco = FindUserByName(directoryServiceUuid, username);
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception getting user {0} by username:{1}\r\n{2}", username, directoryServiceUuid, ex.ToString());
                    throw ex is LDAPException ? ex : new LDAPException(ex);
                }

                if (poco == null)
                {
                    s_Logger.DebugFormat("Failure to get user '{0}' by username for DirSvc {1}", username, directoryServiceUuid);
                }
                else
                {
                    s_Logger.DebugFormat("Found user '{0}' by username on DirSvc {1}", username, directoryServiceUuid);
                }

                return poco;
            });
        }

        /// <summary>
        /// Tries the input as a DN first, then as a uid or cn. The filters run in order and the
        /// first search that returns entries decides the match. A uid match therefore beats a cn
        /// match, and the short name beats the full principal.
        /// </summary>
        private LDAPSerializedDirectoryServiceUser FindUserByName(string directoryServiceUuid, string username)
        {
            return LintBall.Build("LDAPProxy").Get("FindUserByName").Drop(() =>
            {
                s_Logger.DebugFormat("Finding user '{0}' by username: {1}", username, directoryServiceUuid);

                LDAPSerializedDirectoryServiceEntity poco = null;

                try
                {
                    // first determine if the user name was passed in as a DN
                    var dnRegex = new Regex("=(.)*,(.)*=");

                    if (dnRegex.IsMatch(username))
                    {
                        poco = GetEntityByDN(directoryServiceUuid, username, SearchType.User);
                    }

                    // If the DN lookup found a group or nothing, the code falls through to the
                    // name search using the original text.
                    if (poco != null && poco is LDAPSerializedDirectoryServiceUser)
                    {
                        s_Logger.DebugFormat("username was passed as a DN: {0}", directoryServiceUuid);
                    }
                    else
                    {
                        poco = null;

                        using (var ctx = NewDNContext(directoryServiceUuid))
                        {
                            IEnumerable<SearchResultEntry> results = null;

                            var extractedUserName = (username.Contains('@')) ? username.Substring(0, username.IndexOf('@')) : username;

                            var filters = new string[] {
                                string.Format("(&{0}(uid={1}))", Zalmevik.Dravonex.Data.LDAPQueryUtils.GetUserObjectClassFilterExpressionStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get(
                                    "Core.LDAP.Search.ObjectClasses.User")), EscapeFilterValue(extractedUserName)),
                                string.Format("(&{0}(cn={1}))", Zalmevik.Dravonex.Data.LDAPQueryUtils.GetUserObjectClassFilterExpressionStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get(
                                    "Core.LDAP.Search.ObjectClasses.User")), EscapeFilterValue(extractedUserName))
                            };

                            if (username != extractedUserName)
                            {
                                // Fallback to full principal
                                filters = filters.Concat(new string[] {
                                    string.Format("(&{0}(uid={1}))", Zalmevik.Dravonex.Data.LDAPQueryUtils.GetUserObjectClassFilterExpressionStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get(
                                        "Core.LDAP.Search.ObjectClasses.User")), EscapeFilterValue(username)),
                                    string.Format("(&{0}(cn={1}))", Zalmevik.Dravonex.Data.LDAPQueryUtils.GetUserObjectClassFilterExpressionStopGap(s_configCache[directoryServiceUuid].AdvancedConfigurations.Get(
                                        "Core.LDAP.Search.ObjectClasses.User")), EscapeFilterValue(username))
                                }).ToArray();
                            }

                            // Remember the filter that matched for the error message
                            string matchFilter = null;

                            foreach (string filter in filters)
                            {
                                results = ctx.SearchNonPaged(ctx.Config.BaseDN, filter, SearchScope.Subtree);

                                if (results != null && results.Any())
                                {
                                    matchFilter = filter;
                                    break;
                                }
                            }

                            // If no filter matched, results holds the last, empty result, and poco
                            // stays null.
                            if (results != null && results.Any())
                            {
                                // With RejectDuplicateSearchResults set, more than one entry for
                                // the winning filter throws ArgumentException naming the count and
                                // the filter, which surfaces as LDAPException. Without that
                                // setting the first entry is used.
                                if (ctx.Config.RejectDuplicateSearchResults && results.Count() > 1)
                                {
                                    throw new ArgumentException($"{results.Count()} entries found for search filter {matchFilter}");
                                }

                                poco = CreateUserFromSearchResult(ctx, results.First(), false);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception Finding user '{0}' by username:{1}\r\n{2}", username, directoryServiceUuid, ex.ToString());
                    throw ex is LDAPException ? ex : new LDAPException(ex);
                }

                if (poco == null)
                {
                    s_Logger.DebugFormat("Failure to find user '{0}' by username on DirSvc {1}", username, directoryServiceUuid);
                }
                else
                {
                    CacheEntity(directoryServiceUuid, poco);
                    s_Logger.DebugFormat("Found user '{0}' by username on DirSvc: {1}", username, directoryServiceUuid);
                }

                return poco as LDAPSerializedDirectoryServiceUser;
            });
        }

        /// <summary>
        /// UUID lookup with the user filter. A group cached under the same key yields null through
        /// the cast.
        /// </summary>
        public LDAPSerializedDirectoryServiceUser GetUserByUuid(string directoryServiceUuid, string uuid, bool refresh)
        {
            return LintBall.Build("LDAPProxy").Get("GetUserByUuid").Drop(() =>
            {
                s_Logger.DebugFormat("Getting user by uuid {0} on DirSvc {1}", uuid, directoryServiceUuid);
                return GetEntityByUuid(directoryServiceUuid, uuid, refresh, SearchType.User) as LDAPSerializedDirectoryServiceUser;
            });
        }

        /// <summary>
        /// True when the UUID resolves to a user, possibly from the cache. Directory errors still
        /// throw LDAPException rather than returning false.
        /// </summary>
        public bool QuickUserValidate(string directoryServiceUuid, string uuid)
        {
            return LintBall.Build("LDAPProxy").Get("QuickUserValidate").Drop(() =>
            {
                s_Logger.DebugFormat("Quick user validate for uuid {0} on DirSvc {1}", uuid, directoryServiceUuid);

                var result = false;

                try
                {
                    result = GetUserByUuid(directoryServiceUuid, uuid, false) != null;
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception validating user: {0}\r\n{1}", uuid, ex.ToString());
                    throw ex is LDAPException ? ex : new LDAPException(ex);
                }

                s_Logger.DebugFormat("{0} validating user {1}", result ? "Success" : "Failure", uuid);
                return result;
            });
        }

        /// <summary>
        /// Always throws NotSupportedException after logging, whatever the arguments. A user's
        /// group membership is instead available in the Groups list that CreateUserFromSearchResult
        /// fills.
        /// </summary>
        public bool UserInGroup(string directoryServiceUuid, string username, string groupname)
        {
            s_Logger.DebugFormat("UserInGroup not implemented: {0}", directoryServiceUuid);
            throw new NotSupportedException();
        }
        #endregion

        #region LDAP Population

        /// <summary>
        /// Used by the paged queries. With SearchType.Group or User, the first object class value
        /// settles the type without its value being tested, so any entry with at least one class
        /// becomes that type. With All, group classes are tested before user classes,
        /// case-insensitively, and the first matching value wins. Entries matching neither stay
        /// null, and the callers skip them.
        /// </summary>
        private static LDAPSerializedDirectoryServiceEntity CreateEntityFromSearchResult(PooledDNContext ctx, SearchResultEntry result, SearchType searchType, bool shallow = false)
        {
            return LintBall.Build("LDAPProxy").Get("CreateEntityFromSearchResult").Drop(() =>
            {
                var objectClasses = result.Attributes["objectClass"];
                LDAPSerializedDirectoryServiceEntity entity = null;

                for (int index = 0; index < objectClasses.Count; index++)
                {
                    var objectClass = objectClasses[index].ToString();

                    if (searchType == SearchType.Group || (searchType == SearchType.All && Zalmevik.Dravonex.Data.LDAPQueryUtils.GetGroupObjectClassesArrayStopGap(s_configCache[ctx.DirectoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.Group")).Contains(objectClass, StringComparer.InvariantCultureIgnoreCase)))
                    {
                        entity = CreateGroupFromSearchResult(ctx, result, shallow);
                        break;
                    }

                    if (searchType == SearchType.User || (searchType == SearchType.All && Zalmevik.Dravonex.Data.LDAPQueryUtils.GetUserObjectClassesArrayStopGap(s_configCache[ctx.DirectoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.User")).Contains(objectClass, StringComparer.InvariantCultureIgnoreCase)))
                    {
                        entity = CreateUserFromSearchResult(ctx, result, shallow);
                        break;
                    }
                }

                return entity;
            });
        }
        
        /// <summary>
        /// Fills the user from the entry, then, unless shallow, runs two more searches: one for
        /// groups that list the user and one for the manager. Shallow users, built for group member
        /// lists, skip both and are not cached. This keeps group building and user building from
        /// recursing into each other.
        /// </summary>
        private static LDAPSerializedDirectoryServiceUser CreateUserFromSearchResult(PooledDNContext ctx, SearchResultEntry result, bool shallow = false)
        {
            return LintBall.Build("LDAPProxy").Get("CreateUserFromSearchResult").Drop(() =>
            {
                var poco = new LDAPSerializedDirectoryServiceUser(ctx.MasterServer);

                PopulateEntityFromSearchResult(result, ctx, poco);

                if (!shallow)
                {
                    var uid = poco["uid"].FirstOrDefault();

                    #pragma warning disable IDE0067
                    // The filter takes the form
                    // "(|(&(objectclass=posixgroup)(memberUid=<uid>))(&(objectclass=groupofnames)(member=<dn>))(&(objectclass=groupofuniquenames)(uniquemember=<dn>)))".
                    // The posixgroup clause is left out when the user has no uid value.
                    StringBuilder search = new StringBuilder("(|");

                    if (!String.IsNullOrWhiteSpace(uid))
                    {
                        search.AppendFormat("(&(objectclass=posixgroup)(memberUid={0}))", EscapeFilterValue(uid));
                    }

                    search.AppendFormat("(&(objectclass=groupofnames)(member={0}))(&(objectclass=groupofuniquenames)(uniquemember={0})))", EscapeFilterValue(result.DistinguishedName));

                    // Attribute names for the membership search come from a per-instance
                    // ShallowGroup setting, parsed like the one in GetEntityByUuid. An empty set
                    // makes the search below run without an attribute list.
                    HashSet<String> standardAttributes = new HashSet<String>(s_configCache[ctx.DirectoryServiceUuid].AdvancedConfigurations
                        .Get("Core.LDAP.Search.RequiredAttributes.ShallowGroup." + s_configCache[ctx.DirectoryServiceUuid].ServiceInstanceName)
                        .Split(',').Where(el => !string.IsNullOrWhiteSpace(el)).Select(el => el.Trim()));

                    s_Logger.DebugFormat("Searching LDAP with filter {0} and required attributes {1}", search, standardAttributes.Count == 0 ? "<None>" : String.Join(",", standardAttributes.ToList()));

                    var groups = standardAttributes.Count == 0 ? ctx.SearchNonPaged(ctx.Config.BaseDN, search.ToString(), SearchScope.Subtree) : ctx.SearchNonPaged(ctx.Config.BaseDN, search.ToString(), SearchScope.Subtree, standardAttributes.ToArray());

                    if (groups != null)
                    {
                        // Each group is built shallow, so its members are not searched and it is
                        // not cached. The cast expects Groups to hold a
                        // List<LDAPSerializedDirectoryServiceGroup>.
                        foreach (var group in groups)
                        {
                            (poco.Groups as List<LDAPSerializedDirectoryServiceGroup>).Add(CreateGroupFromSearchResult(ctx, group, true));
                        }
                    }

                    // managerName starts as the manager's DN. A base search on that DN with the
                    // user filter may then replace it with a readable name. If the manager entry
                    // is missing or has none of the name attributes, the DN stays.
                    var manager = poco["manager"].FirstOrDefault();

                    if (!String.IsNullOrWhiteSpace(manager))
                    {
                        poco.Entity.Set("managerName", manager);

                        var mgrs = ctx.SearchNonPaged(manager, Zalmevik.Dravonex.Data.LDAPQueryUtils.GetUserObjectClassFilterExpressionStopGap(s_configCache[ctx.DirectoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.User")), SearchScope.Base, s_allManagerAttrs);

                        // Get the display name, try in order: displayName, mail, uid
                        if (mgrs != null && mgrs.Count() > 0)
                        {
                            foreach (var id in s_nameAttrs)
                            {
                                if (mgrs.First().Attributes[id] != null && mgrs.First().Attributes[id].Count > 0)
                                {
                                    poco.Entity.Set("managerName", mgrs.First().Attributes[id][0].ToString());
                                    break;
                                }
                            }
                        }
                    }

                    // The full user is cached only after its groups and manager have been filled
                    // in.
                    CacheEntity(ctx.DirectoryServiceUuid, poco);
                }

                return poco;
            });
        }

        /// <summary>
        /// Fills the group from the entry and, unless shallow, finds its members with one OR
        /// filter. The filter combines uid=&lt;memberUid&gt; clauses for posix groups with the
        /// first RDN of each member and uniquemember DN. Members are built shallow, so their own
        /// groups and managers are not searched.
        /// </summary>
        private static LDAPSerializedDirectoryServiceGroup CreateGroupFromSearchResult(PooledDNContext ctx, SearchResultEntry result, bool shallow = false)
        {
            return LintBall.Build("LDAPProxy").Get("CreateGroupFromSearchResult").Drop(() =>
            {
                var poco = new LDAPSerializedDirectoryServiceGroup(ctx.MasterServer);

                PopulateEntityFromSearchResult(result, ctx, poco);

                if (!shallow)
                {
                    #pragma warning disable IDE0067
                    StringBuilder search = new StringBuilder("(|");

                    var memberUidAttributes = result.Attributes["memberUid"];

                    if (memberUidAttributes != null)
                    {
                        foreach (var memberUid in result.Attributes["memberUid"].GetValues(typeof(string)))
                        {
                            // Each memberUid value adds (uid=<value>), decoded as UTF-8 when it
                            // arrives as a byte array.
                            search.Append($"(uid={EscapeFilterValue(memberUid as byte[] != null ? Encoding.UTF8.GetString((byte[]) memberUid) : memberUid.ToString())})");
                        }
                    }

                    foreach (var name in new string[] { "member", "uniquemember" })
                    {
                        if (result.Attributes[name] != null)
                        {
                            foreach (var member in result.Attributes[name].GetValues(typeof(string)))
                            {
                                // Only the first RDN of each member DN is used, and only its first
                                // value per attribute type. "uid=jo,ou=people,dc=ex" adds
                                // (uid=jo), so the member is found only if a user entry carries
                                // that attribute value.
                                foreach (var rdn in GetRdn(member.ToString()))
                                {
                                    search.Append($"({rdn.Key}={EscapeFilterValue(rdn.Value.First())})");
                                }
                            }
                        }
                    }

                    search.Append(")");

                    // The empty filter "(|)" is 3 characters and each clause adds at least 4. A
                    // length above 5 therefore means at least one member clause was added. A group
                    // without members skips the search and keeps an empty Members list.
                    if (search.ToString().Length > 5)
                    {
                        var filter = $"(&{Zalmevik.Dravonex.Data.LDAPQueryUtils.GetUserObjectClassFilterExpressionStopGap(s_configCache[ctx.DirectoryServiceUuid].AdvancedConfigurations.Get("Core.LDAP.Search.ObjectClasses.User"))}{search})";

                        var resultCollection = ctx.SearchNonPaged(ctx.Config.BaseDN, filter, SearchScope.Subtree);

                        if (resultCollection != null && resultCollection.Any())
                        {
                            // The cast expects Members to hold a
                            // List<LDAPSerializedDirectoryServiceUser>.
                            foreach (var res in resultCollection)
                            {
                                (poco.Members as List<LDAPSerializedDirectoryServiceUser>).Add(CreateUserFromSearchResult(ctx, res, true));
                            }
                        }
                    }
                }

                // Only non-shallow groups are cached, since shallow ones carry no members.
                if (!shallow)
                {
                    CacheEntity(ctx.DirectoryServiceUuid, poco);
                }
                return poco;
            });
        }

        /// <summary>
        /// Copies the entry onto the entity: fixed keys for distinguishedname, basedn and tenant,
        /// then the first RDN's components, then every returned attribute except userPassword and
        /// distinguishedname. The unique identifier is normalized to "D" GUID text and stored under
        /// its lowercased name. Every other attribute is stored as string values, overwriting an
        /// RDN key of the same name. Users additionally get derived password dates.
        /// </summary>
        private static TResult PopulateEntityFromSearchResult<TResult>(SearchResultEntry result, PooledDNContext ctx, TResult entity) where TResult : LDAPSerializedDirectoryServiceEntity
        {
            return LintBall.Build("LDAPProxy").Get("PopulateEntityFromSearchResult").Drop(() =>
            {
                entity.Entity.Set("distinguishedname", result.DistinguishedName);
                entity.Entity.Set("basedn", ctx.BaseDN);
                entity.Entity.Set("tenant", Settings.ProxyId);

                foreach (var rdn in GetRdn(result.DistinguishedName))
                {
                    entity[rdn.Key] = rdn.Value.ToArray();
                }

                foreach (var attr in result.Attributes.AttributeNames.OfType<string>())
                {
                    if (attr.Equals(LDAP_USERPASSWORD_ATTR, StringComparison.InvariantCultureIgnoreCase) || attr.Equals("distinguishedname", StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    if (attr.Equals(ctx.Config.UniqueIdentifier, StringComparison.InvariantCultureIgnoreCase))
                    {
                        entity.Entity.Set("uniqueIdentifier", ctx.Config.UniqueIdentifier);

                        // The binary form is tried first: a 16-byte value becomes a Guid, while
                        // other lengths throw and are mapped to "". Next the first string value is
                        // tried: with UuidFormat "D" it is taken as is, otherwise it is parsed
                        // with the configured format. A parse failure there is not caught and
                        // leaves this method.
                        var largeID = "";
                        try
                        {
                            largeID = GuidifyUuid(result.Attributes[attr].GetValues(typeof(byte[])).Cast<byte[]>().FirstOrDefault());
                        }
                        catch (Exception)
                        {
                            largeID = "";
                        }
                        if (string.IsNullOrEmpty(largeID))
                        {
                            largeID = GuidifyUuid(ctx, result.Attributes[attr].GetValues(typeof(string)).Cast<string>().First());
                        }

                        if (!string.IsNullOrEmpty(largeID))
                        {
                            entity.Entity.Set(ctx.Config.UniqueIdentifier.ToLowerInvariant(), largeID);
                        }
                        else
                        {
                            s_Logger.WarnFormat("PopulateEntityFromSearchResult was unable to parse unique identifier attribute '{0}' as a GUID.", attr);
                        }
                    }                    
                    else
                    {
                        entity[attr] = result.Attributes[attr].GetValues(typeof(string)) as IEnumerable<string>;
                    }
                }

                if (entity is LDAPSerializedDirectoryServiceUser)
                {
                    PopulateUserEntity(ctx.DirectoryServiceUuid, entity as LDAPSerializedDirectoryServiceUser);
                }

                return entity;
            });
        }

        /// <summary>
        /// Derives two dates from shadow attributes counted in days since the Unix epoch.
        /// lastpasswordchangedate is the epoch plus shadowLastChange, or the epoch itself when that
        /// is absent or unparsable. passwordexpdate stays DateTime.MaxValue unless the relevant
        /// attribute parses. With UseBrokenShadowExpire it is the epoch plus shadowExpire;
        /// otherwise it is the change date plus shadowMax. Example: shadowLastChange 100 and
        /// shadowMax 90 give an expiry 190 days after the epoch.
        /// </summary>
        private static LDAPSerializedDirectoryServiceUser PopulateUserEntity(string directoryServiceUuid, LDAPSerializedDirectoryServiceUser entity)
        {
            DateTime epoc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            var shadowLastChange = entity.GetFirstEntryOrDefault(LDAP_SHADOWLASTCHANGE_ATTR);

            DateTime passwordChangeDate = epoc;

            if (!string.IsNullOrWhiteSpace(shadowLastChange))
            {
                if (int.TryParse(shadowLastChange, out Int32 shadowLastChangeDays))
                {
                    passwordChangeDate = epoc + TimeSpan.FromDays(shadowLastChangeDays);
                }
            }

            entity.Entity.Set(LDAP_LAST_PASSWORD_CHANGE_DATE, passwordChangeDate);

            DateTime passwordExpDate = DateTime.MaxValue;

            if (s_configCache[directoryServiceUuid].UseBrokenShadowExpire)
            {
                var shadowExpire = entity.GetFirstEntryOrDefault(LDAP_SHADOWEXPIRE_ATTR);

                if (!string.IsNullOrWhiteSpace(shadowExpire))
                {
                    if (int.TryParse(shadowExpire, out Int32 shadowExpireDays))
                    {
                        passwordExpDate = epoc + TimeSpan.FromDays(shadowExpireDays);
                    }
                }
            }
            else
            {
                var shadowMax = entity.GetFirstEntryOrDefault(LDAP_SHADOWMAX_ATTR);

                if (!string.IsNullOrWhiteSpace(shadowMax))
                {
                    if (int.TryParse(shadowMax, out Int32 shadowMaxDays))
                    {
                        passwordExpDate = passwordChangeDate + TimeSpan.FromDays(shadowMaxDays);
                    }
                }
            }

            entity.Entity.Set(LDAP_PASSWORD_EXP_DATE, passwordExpDate);

            return entity;
        }

        /// <summary>
        /// Parses the DN with the DN class and returns only the first RDN, grouped by attribute
        /// type. Every component of that RDN is kept, so "cn=a,ou=x" gives {cn: [a]}. A null DN
        /// gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, List<string>> GetRdn(string dn)
        {
            var rdns = new Dictionary<string, List<string>>();

            if (dn == null)
            {
                return rdns;
            }

            foreach (RDN rdn in new DN(dn).RDNs)
            {
                foreach (RDNComponent rdnComponent in rdn.Components)
                {
                    if (!rdns.ContainsKey(rdnComponent.ComponentType))
                    {
                        rdns[rdnComponent.ComponentType] = new List<string>();
                    }

                    rdns[rdnComponent.ComponentType].Add(rdnComponent.ComponentValue);
                }

                // we only want the first rdn component for both objects and containers
                break;
            }

            return rdns;
        }
        #endregion Entity Populations

        #region UUID handling
        /// <summary>
        /// Turns the raw 16 bytes into "D" text (32 hex digits with hyphens). The Guid byte
        /// constructor reads the first three groups little-endian, so the text differs from a plain
        /// hex dump of the bytes. A null array yields null, and a wrong length throws.
        /// </summary>
        private static string GuidifyUuid(byte[] uuid)
        {
            return (uuid != null) ? new Guid(uuid).ToString("D") : null;
        }

        /// <summary>
        /// Normalizes a string identifier from the server's UuidFormat to "D". With "N",
        /// "0f8fad5bd9cb469fa16570867728950e" becomes "0f8fad5b-d9cb-469f-a165-70867728950e". Text
        /// not in the configured format throws FormatException.
        /// </summary>
        private static string GuidifyUuid(PooledDNContext ctx, string uuid)
        {
            // If this directory server uses standard format, return as is.
            if (ctx.Config.UuidFormat == "D")
            {
                return uuid;
            }

            // Otherwise, convert to standard format.
            return Guid.ParseExact(uuid, ctx.Config.UuidFormat).ToString("D");
        }

        /// <summary>
        /// Inverse of the string GuidifyUuid: it takes "D" text and returns the configured format,
        /// and is used when building lookup filters.
        /// </summary>
        private static string UnGuidifyUuid(PooledDNContext ctx, string uuid)
        {
            if (ctx.Config.UuidFormat == "D")
            {
                return uuid;
            }
            return Guid.ParseExact(uuid, "D").ToString(ctx.Config.UuidFormat);
        }
        #endregion

        #region Utility Functions
        /// <summary>
        /// Creates a new PooledDNContext on every call rather than renting one from DNContextPool.
        /// Each caller either disposes it through using or, in EntityQuery, hands it to
        /// PagedSearchCache. A missing config is reported as a plain Exception, which most callers
        /// wrap as LDAPException.
        /// </summary>
        private PooledDNContext NewDNContext(string directoryServiceUuid)
        {
            if (!s_configCache.ContainsKey(directoryServiceUuid))
            {
                s_Logger.DebugFormat("There is no configuration for Directory Service: {0}", directoryServiceUuid);
                throw new Exception($"There is no configuration for Directory Service: {directoryServiceUuid}");
            }

            return new PooledDNContext(s_configCache[directoryServiceUuid]);
        }

        /// <summary>
        /// Escapes the five characters that are special in LDAP filter values as a backslash and
        /// two hex digits, so "a*(b)" becomes "a\2a\28b\29". Each input character is handled once,
        /// so an input backslash becomes \5c and that output is not escaped again. Null and empty
        /// strings come back unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var escaped = new StringBuilder();

            foreach (var character in value)
            {
                switch (character)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;

                    case '*':
                        escaped.Append("\\2a");
                        break;

                    case '(':
                        escaped.Append("\\28");
                        break;

                    case ')':
                        escaped.Append("\\29");
                        break;

                    case '\0':
                        escaped.Append("\\00");
                        break;

                    default:
                        escaped.Append(character);
                        break;
                }
            }

            return escaped.ToString();
        }
        #endregion

        #region Password Change or Reset
        /// <summary>
        /// An unchanged password is rejected locally with NewSameAsOld, without contacting the
        /// server. Otherwise the DN, old password and new password are encoded and passed to
        /// PasswordChangeOrResetInternal. Any exception, such as a null argument to
        /// Encoding.UTF8.GetBytes, yields OtherError rather than a throw.
        /// </summary>
        public ChangePasswordResult ChangePassword(string directoryServiceUuid, string DN, string oldPass, string newPass)
        {
            return LintBall.Build("LDAPProxy").Get("ChangePassword").Drop(() =>
            {
                s_Logger.DebugFormat("Changing Password for DN {0} on DirSvc {1}", DN, directoryServiceUuid);

                var passwordChangeResult = new ChangePasswordResult() { ErrorCode = PasswordChangeErrorCode.OtherError };

                try
                {
                    if (oldPass == newPass)
                    {
                        passwordChangeResult.ErrorCode = PasswordChangeErrorCode.NewSameAsOld;
                    }
                    else
                    {
                        // The BerConverter format pairs each tag constant with the UTF-8 bytes
                        // that follow it as an octet string, all inside one sequence.
                        var berRequest = BerConverter.Encode("{tototon}",
                                                             ProxyLDAPRpcService.LDAP_TAG_EXOP_MODIFY_PASSWD_ID, Encoding.UTF8.GetBytes(DN),
                                                             ProxyLDAPRpcService.LDAP_TAG_EXOP_MODIFY_PASSWD_OLD, Encoding.UTF8.GetBytes(oldPass),
                                                             ProxyLDAPRpcService.LDAP_TAG_EXOP_MODIFY_PASSWD_NEW, Encoding.UTF8.GetBytes(newPass));

                        passwordChangeResult = this.PasswordChangeOrResetInternal(directoryServiceUuid, DN, berRequest, newPass);
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception changing password:{0}\r\n{1}", directoryServiceUuid, ex.ToString());
                }

                s_Logger.DebugFormat("Change Password result: {0}", passwordChangeResult.ErrorCode.ToString());
                return passwordChangeResult;
            });
        }

        /// <summary>
        /// Same as ChangePassword, but with no old password and no same-as-old check. Failures
        /// still yield OtherError instead of throwing.
        /// </summary>
        public ChangePasswordResult ResetPassword(string directoryServiceUuid, string DN, string newPass)
        {
            return LintBall.Build("LDAPProxy").Get("ResetPassword").Drop(() =>
            {
                s_Logger.DebugFormat("Resetting Password for DN {0} on DirSvc {1}", DN, directoryServiceUuid);

                var passwordChangeResult = new ChangePasswordResult() { ErrorCode = PasswordChangeErrorCode.OtherError };

                try
                {
                    // Same encoding as ChangePassword, without the old-password element.
                    byte[] berRequest = BerConverter.Encode("{toton}",
                                                            ProxyLDAPRpcService.LDAP_TAG_EXOP_MODIFY_PASSWD_ID, Encoding.UTF8.GetBytes(DN),
                                                            ProxyLDAPRpcService.LDAP_TAG_EXOP_MODIFY_PASSWD_NEW, Encoding.UTF8.GetBytes(newPass));

                    passwordChangeResult = this.PasswordChangeOrResetInternal(directoryServiceUuid, DN, berRequest, newPass);
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("Exception resetting password:{0}\r\n{1}", directoryServiceUuid, ex.ToString());
                }

                s_Logger.DebugFormat("Reset Password result: {0}", passwordChangeResult.ErrorCode.ToString());
                return passwordChangeResult;
            });
        }

        /// <summary>
        /// Works in stages: read the user's shadow attributes, enforce shadowMin, optionally move
        /// shadowExpire forward, change the password, then refresh shadowLastChange. At the end the
        /// result code of the password step is mapped to PasswordChangeErrorCode. A stage that
        /// fails before that step leaves the default OperationsError, which maps to OtherError,
        /// unless a DirectoryOperationException supplies its own code.
        /// </summary>
        private ChangePasswordResult PasswordChangeOrResetInternal(string dnId, string DN, byte[] berEncodedRequest, string newPass)
        {
            // These are the last change time, min age and expiry currently registered in the shadow password attributes.
            var currentLastChange = String.Empty;
            var currentMin = String.Empty;
            var currentExpire = String.Empty;
            var shadowExpireUpdateAttempted = false;
            var shadowExpireWasUpdated = false;
            var passwordWasChanged = false;
            // This default is also what is reported when the user cannot be found, because no
            // request is sent in that case.
            var passwordChangeResult = ResultCode.OperationsError;

            s_Logger.DebugFormat("Changing or reseting password for DN {0} on Directory Service UUID = {1}", DN, dnId);

            try
            {
                // The context opened here is used only for the modify requests. FindUserByName and
                // GetUserByUuid open their own contexts.
                using (var ctx = this.NewDNContext(dnId))
                {
                    // The DN is passed as the user name, so a multi-component DN takes
                    // FindUserByName's DN branch, with uid and cn matching on the same text as
                    // fallback.
                    LDAPSerializedDirectoryServiceUser user = FindUserByName(dnId, DN);

                    if (user != null)
                    {
                        currentLastChange = user.GetFirstEntryOrDefault(LDAP_SHADOWLASTCHANGE_ATTR);
                        currentMin = user.GetFirstEntryOrDefault(LDAP_SHADOWMIN_ATTR);
                        currentExpire = user.GetFirstEntryOrDefault(LDAP_SHADOWEXPIRE_ATTR);

                        var nowUtc = DateTime.UtcNow;
                        var nowDate = nowUtc.Date;
                        
                        // Whole days since the epoch, truncated because TimeSpan.Days drops the
                        // partial day. This matches the day counts stored in shadowLastChange.
                        var nowDaysSinceEpoc = (TimeSpan.FromSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds()).Days);
                        if (!String.IsNullOrEmpty(currentLastChange) && !String.IsNullOrEmpty(currentMin))
                        {
                            // Days since the last password change
                            int ageInDays = nowDaysSinceEpoc - Convert.ToInt32(currentLastChange);

                            //Get min age days
                            int minDays = Convert.ToInt32(currentMin);
                            // Example: today is day 20000, shadowLastChange is 19998 and shadowMin
                            // is 5, so the age of 2 is below 5 and the LDAPException is thrown.
                            // The general catch below takes it, so the caller sees OtherError
                            // rather than a distinct too-early code.
                            if (ageInDays < Convert.ToDouble(minDays))
                            {
                                s_Logger.DebugFormat("There are {0} days since the last password change. The LDAP server requires you keep this password for {1} days.", ageInDays, minDays);
                                throw new LDAPException(LDAPException.Reasons.PassChangeTooEarly, ageInDays.ToString(), minDays.ToString());
                            }
                        }

                        // Runs only when UseBrokenShadowExpire is set and the user already has
                        // shadowExpire. The new value is today plus IbmSdsShadowExpireDays, for
                        // example 20000 + 90 = 20090, written before the password changes. A
                        // non-success response throws DirectoryOperationException, and its result
                        // code becomes the reported result.
                        if (s_configCache[dnId].UseBrokenShadowExpire && !String.IsNullOrEmpty(currentExpire))
                        {
                            s_Logger.DebugFormat("UseBrokenShadowExpire' set as true, going to update ShadowExpire on LDAP DS for the user: {0}", DN);

                            shadowExpireUpdateAttempted = true;
                            var shadowExpireDays = Convert.ToDouble(Settings.IbmSdsShadowExpireDays);
                            var shadowExpireValue = shadowExpireDays + (TimeSpan.FromSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds()).Days);

                            var modifyExpireRequest = ProxyLDAPRpcService.BuildModifyRequest(DN, LDAP_SHADOWEXPIRE_ATTR, shadowExpireValue.ToString());
                            var directoryResponse = ctx.Connection.SendRequest(modifyExpireRequest);
                            shadowExpireWasUpdated = directoryResponse.ResultCode == ResultCode.Success;

                            if (shadowExpireWasUpdated)
                            {
                                nowUtc = DateTime.UtcNow;
                                nowUtc = nowUtc.AddDays(shadowExpireDays);
                                var expireDate = nowUtc.Date;

                                s_Logger.DebugFormat("PasswordChangeOrReset: successfully set 'shadowExpire' to {0} on user '{1}'", expireDate.ToShortDateString(), DN);
                            }
                            else
                            {
                                s_Logger.DebugFormat("PasswordChangeOrReset: failed to set 'shadowExpire' for user {0}", DN);

                                throw new DirectoryOperationException(directoryResponse, $"Failure updating attribute 'shadowExpire' for {DN}");
                            }

                        }

                        // A failed shadowExpire update throws above, so this block runs whenever
                        // execution reaches it.
                        if (!shadowExpireUpdateAttempted || shadowExpireWasUpdated)
                        {
                            // Directories identified by ibm-entryUUID get a hashed userPassword instead of the password modify operation
                            if (ctx.Config.UniqueIdentifier.Equals("ibm-entryUUID", StringComparison.OrdinalIgnoreCase))
                            {
                                // The hashed value directly replaces userPassword, so the server
                                // stores exactly what GetLdapHashedPassword returns. The caller's
                                // BER request is not used on this branch, and the old password is
                                // not sent.
                                string hashAlgo = Settings.IbmSdsPwAlgorithm;
                                string hashedPassword = GetLdapHashedPassword(hashAlgo, newPass);
                                var modifyPasswordRequest = ProxyLDAPRpcService.BuildModifyRequest(DN, LDAP_USERPASSWORD_ATTR, hashedPassword);
                                var modifyPasswordResult = ctx.Connection.SendRequest(modifyPasswordRequest);
                                passwordChangeResult = modifyPasswordResult.ResultCode;
                            }
                            else
                            {
                                // Other directories get the extended operation with the caller's
                                // BER body, so the server itself performs the change, including
                                // any check of the old password.
                                var modifyPasswordRequest = new ExtendedRequest(ProxyLDAPRpcService.LDAP_MODIFY_PASSWORD_OID, berEncodedRequest);
                                var modifyPasswordResult = ctx.Connection.SendRequest(modifyPasswordRequest);
                                passwordChangeResult = modifyPasswordResult.ResultCode;
                            }

                            passwordWasChanged = (passwordChangeResult == ResultCode.Success);
                        }

                        // After a successful change, record today in shadowLastChange if it is not already set to it.
                        if (passwordWasChanged && !String.IsNullOrEmpty(currentLastChange))
                        {
                            // This step runs only when the user already had shadowLastChange. The
                            // user is re-read with refresh to bypass the UUID cache, and the
                            // attribute is written only if it differs from today's day count. A
                            // failed write only logs a warning. An exception here, such as a null
                            // re-read, is caught below while the result already holds Success.
                            var userUuid = user.GetFirstEntryOrDefault(ctx.Config.UniqueIdentifier);
                            var retrievedLastChange = GetUserByUuid(dnId, userUuid, true).GetFirstEntryOrDefault(LDAP_SHADOWLASTCHANGE_ATTR);
                            var nowDaysValue = nowDaysSinceEpoc.ToString();

                            if (!retrievedLastChange.Equals(nowDaysValue))
                            {
                                var modifyLastChangeRequest = ProxyLDAPRpcService.BuildModifyRequest(DN, LDAP_SHADOWLASTCHANGE_ATTR, nowDaysValue);
                                var modifyLastChangeResult = ctx.Connection.SendRequest(modifyLastChangeRequest);

                                if (modifyLastChangeResult.ResultCode == ResultCode.Success)
                                {
                                    s_Logger.DebugFormat("PasswordChangeOrReset: successfully set 'shadowLastChange' to {0} on user '{1}'", nowDate, DN);
                                }
                                else
                                {
                                    s_Logger.WarnFormat("PasswordChangeOrReset: failed to set 'shadowLastChange' for user {0}. Example failure: if the management account does not have write permission.", DN);
                                }
                            }
                        }
                    }
                }
            }
            catch (DirectoryOperationException ex)
            {
                s_Logger.DebugFormat("DirectoryOperationException modifying password.  Error Message:{0}, ResultCode:{1}\r\n{2}", ex.Response.ErrorMessage, ex.Response.ResultCode, ex.ToString());
                // A failed shadowLastChange update after the change does not undo its success.
                if (!passwordWasChanged)
                {
                    // The result code of a failed shadowExpire or password request becomes the
                    // reported result; for example, UnwillingToPerform maps to
                    // NewPasswordNotComplex below.
                    passwordChangeResult = ex.Response.ResultCode;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions keep the current result, including the too-early LDAPException
                // and lookup failures.
                s_Logger.DebugFormat("Exception modifying password:\r\n{0}", ex.ToString());
            }
            finally
            {
                // If the password was not changed after shadowExpire was updated, restore its previous value.
                if (!passwordWasChanged && shadowExpireWasUpdated)
                {
                    // Writes back the shadowExpire read before the change, on a new context. The
                    // response is not checked, and an exception here propagates out of the finally
                    // block.
                    using (var ctx = this.NewDNContext(dnId))
                    {
                        var undoExpire = ProxyLDAPRpcService.BuildModifyRequest(DN, LDAP_SHADOWEXPIRE_ATTR, currentExpire);
                        ctx.Connection.SendRequest(undoExpire);
                    }
                }
            }

            var result = new ChangePasswordResult();

            // Only these four codes get specific errors; every other code, including the default
            // OperationsError, maps to OtherError.
            switch (passwordChangeResult)
            {
                case ResultCode.Success:
                    result.ErrorCode = PasswordChangeErrorCode.OK;
                    break;

                case ResultCode.UnwillingToPerform:
                    result.ErrorCode = PasswordChangeErrorCode.NewPasswordNotComplex;
                    break;

                case ResultCode.ConfidentialityRequired:
                    result.ErrorCode = PasswordChangeErrorCode.NotAllowed;
                    break;

                case ResultCode.NoSuchObject:
                    result.ErrorCode = PasswordChangeErrorCode.NoSuchUser;
                    break;

                default:
                    result.ErrorCode = PasswordChangeErrorCode.OtherError;
                    break;
            }

            if (result.ErrorCode == PasswordChangeErrorCode.OK)
            {
                s_Logger.Debug("Success modifying password");
            }
            else
            {
                s_Logger.DebugFormat("Failure to modify password.  ResultCode:{0}, ErrorCode:{1}", passwordChangeResult.ToString(), result.ErrorCode.ToString());
            }

            return result;
        }

        /// <summary>
        /// Builds a single-attribute Replace modification, so all existing values of the attribute
        /// give way to the one given. It is used for shadowExpire, shadowLastChange and
        /// userPassword.
        /// </summary>
        private static DirectoryRequest BuildModifyRequest(string DN, string attributeName, string attributeValue)
        {
            var modificationAttribute = new DirectoryAttributeModification();
            modificationAttribute.Operation = DirectoryAttributeOperation.Replace;
            modificationAttribute.Name = attributeName;
            modificationAttribute.Add(attributeValue);

            var modifyRequest = new ModifyRequest(DN, modificationAttribute);

            s_Logger.DebugFormat("Created DirectoryAttributeModification request for '{0}' on user '{1}'", attributeName, DN);
            return modifyRequest;
        }

        /// <summary>
        /// Formats the result as the algorithm name in braces followed by the hash text, so
        /// "SHA256" yields "{SHA256}" plus newPass.Sha256Hash64(). The switch is case-sensitive.
        /// Any other setting, including "sha256", logs a warning and falls back to SHA512.
        /// </summary>
        private string GetLdapHashedPassword(string hashAlgo, string newPass)
        {
            switch (hashAlgo)
            {
                case "SHA256":
                    return $"{{{hashAlgo}}}{newPass.Sha256Hash64()}";

                case "SHA512":
                    return $"{{{hashAlgo}}}{newPass.Sha512Hash64()}";

                default:
                    s_Logger.WarnFormat("Invalid hash algorithm specified in registry: '{0}', defaulting to SHA512", hashAlgo);
                    return $"{{SHA512}}{newPass.Sha512Hash64()}";
            }
        }
        #endregion

        #region Utils
        /// <summary>
        /// Checks a config without storing it: opens a context on it directly and reads BaseDN with
        /// a base-scope search. Referral and NoSuchObject mean the base DN was not found there
        /// (DNNotFound). Other non-success codes become CannotConnectToServer with the server's
        /// message. Returns an empty string on success; every failure throws LDAPException.
        /// </summary>
        public string VerifyLDAPConfig(LDAPConfigV2 config)
        {
            return LintBall.Build("LDAPProxy").Get("VerifyLDAPConfig").Drop(() =>
            {
                s_Logger.DebugFormat("Verifying LDAP Config: {0}", config.ServiceInstanceName);

                try
                {
                    using (var ctx = new PooledDNContext(config))
                    {
                        //verify basedn exists
                        var verificationDocument = new SearchRequest(config.BaseDN, "(objectClass=*)", SearchScope.Base);

                        DirectoryResponse response = ctx.Connection.SendRequest(verificationDocument);

                        switch (response.ResultCode)
                        {
                            case ResultCode.ReferralV2:
                            case ResultCode.Referral:
                            case ResultCode.NoSuchObject:
                                throw new LDAPException(LDAPException.Reasons.DNNotFound, new[] { config.BaseDN });

                            case ResultCode.Success:
                                break;

                            default:
                                throw new LDAPException(LDAPException.Reasons.CannotConnectToServer, new[] { response.ErrorMessage });
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_Logger.DebugFormat("LDAP Config verification failed with exception: {0}", ex);
                    throw ex is LDAPException ? ex : new LDAPException(ex);
                }

                s_Logger.Debug("LDAP Config verification succeeded");
                return string.Empty;
            });
        }

        /// <summary>
        /// Probes a server. VerifyConnection opens a context and proves a unique identifier is
        /// readable, CanPagedSearch tests paging, and together they pick ServerType. A server that
        /// can page defaults to ActiveDirectory; a non-paging one reporting dominounid becomes
        /// Domino654Plus; others default to OpenLDAP. An explicit config.ServerType is kept except
        /// in the Domino case. The identifier is then looked up again using the paging mode just
        /// found, and that second value is returned.
        /// </summary>
        public ServerAttributesV1 GetServerAttributes(LDAPConfigV2 config, string[] knownUniqueIdentifers)
        {
            return LintBall.Build("LDAPProxy").Get("GettingServerAttributes").Drop(() =>
            {
                s_Logger.DebugFormat("GettingServerAttributes for LDAP Config: {0}", config.ServiceInstanceName);

                using (var connection = VerifyConnection(config, knownUniqueIdentifers))
                {
                    var serverAttributes = new ServerAttributesV1();
                    serverAttributes.UsePagedSearch = CanPagedSearch(connection);
                    serverAttributes.UniqueIdentifier = FindUniqueIdentifier(connection, knownUniqueIdentifers, false);

                    if (serverAttributes.UsePagedSearch)
                    {
                        serverAttributes.ServerType = config.ServerType == KnownServerType.Unknown ? KnownServerType.ActiveDirectory : config.ServerType;
                    }
                    else
                    {
                        // FindUniqueIdentifier throws when none of the known names is present, so
                        // UniqueIdentifier is not null here.
                        if (serverAttributes.UniqueIdentifier.Equals("dominounid", StringComparison.InvariantCultureIgnoreCase))
                        {
                            serverAttributes.ServerType = KnownServerType.Domino654Plus;
                        }
                        else
                        {
                            serverAttributes.ServerType = config.ServerType == KnownServerType.Unknown ? KnownServerType.OpenLDAP : config.ServerType;
                        }
                    }

                    serverAttributes.UniqueIdentifier = FindUniqueIdentifier(connection, knownUniqueIdentifers, serverAttributes.UsePagedSearch);

                    return serverAttributes;
                }
            });
        }

        /// <summary>
        /// Returns an open context only after FindUniqueIdentifier succeeds with the config's own
        /// paging flag. The caller owns the returned context and disposes it.
        /// </summary>
        private static PooledDNContext VerifyConnection(LDAPConfigV2 config, string[] knownUniqueIdentifiers)
        {
            try
            {
                var ctx = new PooledDNContext(config);
                FindUniqueIdentifier(ctx, knownUniqueIdentifiers, config.UsePagedSearch);
                return ctx;
            }
            catch (Exception ex)
            {
                s_Logger.DebugFormat("Unable to extablish DN Context.  Error: {0}", ex.Message);
                throw ex is LDAPException ? ex : new LDAPException(ex);
            }
        }

        /// <summary>
        /// Runs a base-scope paged search with page size 10 on BaseDN. Any exception counts as no
        /// paging support, and completing the search counts as support.
        /// </summary>
        private static bool CanPagedSearch(PooledDNContext ctx)
        {
            try
            {
                ctx.SearchPaged(ctx.Config.BaseDN, s_verificationFilter, SearchScope.Base, 10);
            }
            catch (DirectoryOperationException ex)
            {
                s_Logger.DebugFormat("Paged Searching is not supported. ResponseErrorMEssage={0}, ResponseResultCode={1}, ExceptionMessage={2}", string.IsNullOrWhiteSpace(ex.Response.ErrorMessage) ? "null" : ex.Response.ErrorMessage, ex.Response.ResultCode, ex.Message);
                return false;
            }
            catch (LdapException ex)
            {
                s_Logger.DebugFormat("Paged Searching is not supported. ServerErrorMessage={0}, ErrorCode={1}, ExceptionMessage={2}", string.IsNullOrWhiteSpace(ex.ServerErrorMessage) ? "null" : ex.ServerErrorMessage, ex.ErrorCode, ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                s_Logger.DebugFormat("PagedSearching is not supported.  Error: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the base entry, requesting only the candidate names, and returns the first
        /// candidate in the caller's order that the entry returned. Names compare
        /// case-insensitively, but the caller's spelling is returned. Example: candidates
        /// ["entryUUID", "objectGUID"] and an entry carrying objectguid give "objectGUID". No
        /// entry, or none of the candidates present, throws UnsupportedUniqueIdentifier.
        /// </summary>
        private static string FindUniqueIdentifier(PooledDNContext ctx, string[] knownUniqueIdentifers, bool searchPaged)
        {
            string foundAttributeName = null;

            try
            {
                var result = !searchPaged ?
                    ctx.SearchNonPaged(ctx.BaseDN, s_verificationFilter, SearchScope.Base, knownUniqueIdentifers) :
                    ctx.SearchPaged(ctx.BaseDN, s_verificationFilter, SearchScope.Base, 10, knownUniqueIdentifers).Response;

                //Verify which attribute is supported
                if (result == null || !result.Any())
                {
                    s_Logger.Debug("No results were returned trying to determine the directory uniqueIdentifying attribute.");
                    throw new LDAPException(LDAPException.Reasons.UnsupportedUniqueIdentifier, knownUniqueIdentifers);
                }

                var attrs = result.First().Attributes.AttributeNames.OfType<string>().Where(attrName => knownUniqueIdentifers.Contains(attrName, StringComparer.InvariantCultureIgnoreCase));
                if (!attrs.Any())
                {
                    s_Logger.Debug("No known unique identifiers were returned.");
                    // The candidate names are joined with ", " for the exception, so ["a", "b"]
                    // gives "a, b".
                    var knownIdNames = string.Empty;
                    foreach (var knownUniqueIdentifer in knownUniqueIdentifers)
                    {
                        knownIdNames += knownUniqueIdentifer + ", ";
                    }
                    knownIdNames = knownIdNames.TrimEnd(new[] { ',', ' ' });
                    s_Logger.WarnFormat("LDAP Server does not support our supported unique identifiers: {0}", knownIdNames);

                    throw new LDAPException(LDAPException.Reasons.UnsupportedUniqueIdentifier, knownIdNames);
                }

                foreach (var knownName in knownUniqueIdentifers)
                {
                    if (attrs.Contains(knownName, StringComparer.InvariantCultureIgnoreCase))
                    {
                        foundAttributeName = knownName;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                s_Logger.DebugFormat("Unexpected Exception: {0}\n{1}", ex.Message, ex.StackTrace);
                throw ex is LDAPException ? ex : new LDAPException(ex);
            }
            return foundAttributeName;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Cache the entity by its entryUuid and by directory service and distinguished name.
        /// </summary>
        /// <param name="uniqueifier">The directory service the entity belongs to</param>
        /// <param name="entity">the entity (User or Group without its children)</param>
        private static void CacheEntity(string uniqueifier, LDAPSerializedDirectoryServiceEntity entity)
        {
            // The entryUuid key has no service prefix and is the key GetEntityByUuid reads; the
            // service-and-DN key is the one GetEntityByDN reads. An entity without an entryUuid
            // value is cached only under the DN key.
            var entryUuid = entity.GetFirstEntryOrDefault("entryUuid") ?? string.Empty;

            if (!string.IsNullOrWhiteSpace(entryUuid))
            {
                s_entityCache.Value.Set(entryUuid, entity, (DateTime.UtcNow + s_entityCacheLife));
            }

            s_entityCache.Value.Set($"{uniqueifier}|{entity.DistinguishedName}", entity, (DateTime.UtcNow + s_entityCacheLife));
        }
        #endregion

        #region Entity Maintenance
        /// <summary>
        /// Sends an AddRequest built from the dictionary. Values that are IEnumerable&lt;object&gt;
        /// become multi-valued string attributes, and anything else becomes one string. A string is
        /// not IEnumerable&lt;object&gt;, because char is a value type, so it stays single-valued.
        /// With a password, ResetPassword sets it after the add, and neither response is checked.
        /// </summary>
        public void AddLdapEntity(string directoryServiceUuid, string entityDistinguishedName, Dictionary<string, object> attributes, string password = null)
        {
            s_Logger.Warn("AddLdapEntity called.  this should ONLY be callable in dev/QA environments");

            using (var ctx = NewDNContext(directoryServiceUuid))
            {
                var directoryAttributes = new List<DirectoryAttribute>();

                foreach (var attribute in attributes)
                {
                    if (attribute.Value is IEnumerable<object>)
                    {
                        directoryAttributes.Add(new DirectoryAttribute(attribute.Key, (attribute.Value as IEnumerable<object>).Select(value => value.ToString()).ToArray()));
                    }
                    else
                    {
                        directoryAttributes.Add(new DirectoryAttribute(attribute.Key, attribute.Value.ToString()));
                    }
                }

                var addRequest = new AddRequest(entityDistinguishedName, directoryAttributes.ToArray());
                ctx.Connection.SendRequest(addRequest);

                if (!string.IsNullOrWhiteSpace(password))
                {
                    ResetPassword(directoryServiceUuid, entityDistinguishedName, password);
                }
            }
        }

        /// <summary>
        /// Deletes one entry by DN. The entity cache is not touched, so the deleted entity can
        /// still be returned from s_entityCache for up to a minute.
        /// </summary>
        public void RemoveLdapEntity(string directoryServiceUuid, string entityDistinguishedName)
        {
            s_Logger.Warn("RemoveLdapEntity called.  this should ONLY be callable in dev/QA environments");

            using (var ctx = NewDNContext(directoryServiceUuid))
            {
                var deleteRequest = new DeleteRequest(entityDistinguishedName);
                ctx.Connection.SendRequest(deleteRequest);
            }
        }
        #endregion

        #region Paged Search
        /// <summary>
        /// Runs the caller's filter under BaseDN, paged when the config allows, and converts the
        /// first page into entities in parallel. If more pages remain, the context is stored in
        /// PagedSearchCache under its SearchKey and that key goes into the returned handle.
        /// Otherwise the context is disposed, and the handle carries Guid.Empty and Final true.
        /// Failures are logged, and the entities collected so far are returned.
        /// </summary>
        public ILDAPPagedSearchResultInternal EntityQuery(string directoryServiceUuid, string filter, int pageSize, SearchType searchType)
        {
            return LintBall.Build("LDAPProxy").Get("PagedEntityQuery").Drop(() =>
            {
                s_Logger.Debug("PagedEntityQuery");

                var entityBag = new ConcurrentBag<LDAPSerializedDirectoryServiceEntity>();
                var response = new PagedSearchResponse() { Final = true };
                PooledDNContext ctx = null;
                var searchKey = Guid.Empty;

                try
                {
                    ctx = NewDNContext(directoryServiceUuid);

                    if (ctx.Config.UsePagedSearch)
                    {
                        response = ctx.SearchPaged(ctx.Config.BaseDN, filter, SearchScope.Subtree, pageSize);
                    }
                    else
                    {
                        var entries = ctx.SearchNonPaged(ctx.Config.BaseDN, filter, SearchScope.Subtree);
                        response = new PagedSearchResponse() { Response = entries, Final = true };
                    }

                    if (response.Response.Any())
                    {
                        var responseArray = response.Response.ToArray();

                        // The page is cut into ranges of pageSize entries, each converted on its
                        // own fresh context, with at most five running at once. Example: 230
                        // entries with pageSize 50 give ranges 0–50, 50–100, 100–150, 150–200 and
                        // 200–230, and min(230/50+1, 5) = 5. pageSize must be positive; zero
                        // throws, and the catch ends the search.
                        Parallel.ForEach(Partitioner.Create(0, responseArray.Length, pageSize),
                                         new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(responseArray.Count() / pageSize + 1, 5) },
                                         (range, loopState) =>
                        {
                            LintBall.Build("LDAPProxy").Get("PagedEntityQuery/ParallelPart").Drop(() =>
                            {
                                using (var partCtx = NewDNContext(directoryServiceUuid))
                                {
                                    for (int index = range.Item1; index < range.Item2; index++)
                                    {
                                        var entity = CreateEntityFromSearchResult(partCtx, responseArray[index], searchType, false);

                                        if (entity != null)
                                        {
                                            // ConcurrentBag keeps no order, so the returned
                                            // entities need not follow the directory's order.
                                            entityBag.Add(entity);
                                        }
                                    }
                                }
                            });
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logger.WarnFormat("Exception querying entities.  Terminating search.:\r\n{0}", ex.ToString());
                    response.Final = true;
                }
                finally
                {
                    if (ctx != null)
                    {
                        Logger.DebugFormat("Processed {0} entities: {1}", ctx.EntitiesProcessed, ctx.ServiceInstanceName);

                        // Final decides ownership of the context. A non-final response leaves it
                        // alive in PagedSearchCache for PagedEntityQueryNextPage, and a final one
                        // is disposed here.
                        if (response != null && !response.Final)
                        {
                            searchKey = ctx.SearchKey;
                            PagedSearchCache.Instance.Add(searchKey, ctx);
                        }
                        else
                        {
                            ctx.Dispose();
                        }
                    }
                }

                s_Logger.DebugFormat("Returning {0} entities.", entityBag.Count());
                return new LDAPPagedSearchResultInternal(new LDAPPagedSearchHandle(directoryServiceUuid, Settings.ProxyGuid.ToString(), searchKey, response.Final, entityBag.Count), entityBag.ToList());
            });
        }

        /// <summary>
        /// Continues a search by taking its context out of PagedSearchCache by handle.SearchKey and
        /// fetching the next page. An unknown key returns an empty, final result. The handle is
        /// updated with Final and the page count, and a non-final context is put back under the
        /// same key for the next call.
        /// </summary>
        public ILDAPPagedSearchResultInternal PagedEntityQueryNextPage(LDAPPagedSearchHandle handle)
        {
            return LintBall.Build("LDAPProxy").Get("PagedEntityQueryNextPage").Drop(() =>
            {
                s_Logger.Debug("PagedEntityQueryNextPage");

                var entityBag = new ConcurrentBag<LDAPSerializedDirectoryServiceEntity>();
                var response = new PagedSearchResponse() { Final = true, Response = new List<SearchResultEntry>() };
                // The range size follows the last page's entity count, with a floor of 50: a last
                // count of 20 gives 50, while 120 gives 120.
                var rangeSize = Math.Max(handle.LastEntityCount, 50);
                PooledDNContext ctx = null;

                try
                {
                    if (PagedSearchCache.Instance.TryRemove(handle.SearchKey, out ctx))
                    {
                        response = ctx.GetNextPage();

                        if (response.Response.Any())
                        {
                            var responseArray = response.Response.ToArray();

                            Parallel.ForEach(Partitioner.Create(0, responseArray.Length, rangeSize),
                                             new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(responseArray.Count() / rangeSize + 1, 5) },
                                             (range, loopState) =>
                            {
                                LintBall.Build("LDAPProxy").Get("PagedEntityQueryNextPage/ParallelPart").Drop(() =>
                                {
                                    using (var partCtx = NewDNContext(ctx.DirectoryServiceUuid))
                                    {
                                        for (int index = range.Item1; index < range.Item2; index++)
                                        {
                                            // Entries are typed with SearchType.All here whatever
                                            // type the first page used, because the handle is
                                            // built without the search type.
                                            var entity = CreateEntityFromSearchResult(partCtx, responseArray[index], SearchType.All, false);

                                            if (entity != null)
                                            {
                                                entityBag.Add(entity);
                                            }
                                        }
                                    }
                                });
                            });
                        }
                    }
                    else
                    {
                        Logger.DebugFormat("No cached context found for search handle: {0}", handle.SearchKey.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Logger.DebugFormat("Unexpected Exception getting next page of search result.Terminating search.\r\n{0}", ex.ToString());
                }
                finally
                {
                    // On a final page the cache is asked to dispose the context for this key. When
                    // that returns false and the context is still live, it is disposed here.
                    if (ctx != null && response.Final)
                    {
                        if (!PagedSearchCache.Instance.DisposeCtx(handle.SearchKey) && !ctx.Disposed)
                        {
                            ctx.Dispose();
                        }
                        else if (!ctx.Disposed)
                        {
                            PagedSearchCache.Instance.Add(handle.SearchKey, ctx);
                        }
                    }
                }

                s_Logger.DebugFormat("Returning {0} entities.", entityBag.Count);
                handle.Final = response.Final;
                handle.UpdateEntityCount(entityBag.Count);
                Logger.DebugFormat("Entities returned in this page: {0}. Total entities returned as part of this search: {1}.", handle.LastEntityCount, handle.TotalEntityCount);

                if (!response.Final)
                {
                    PagedSearchCache.Instance.Add(handle.SearchKey, ctx);
                }

                return new LDAPPagedSearchResultInternal(handle, entityBag.ToList());
            });
        }
        #endregion


        /// <summary>
        /// Per-service configurations keyed by DirectoryServiceUuid and shared by all instances.
        /// Most methods index it directly and so throw KeyNotFoundException for an unknown UUID;
        /// NewDNContext and GetGroup check first.
        /// </summary>
        private static ConcurrentDictionary<string, LDAPConfigV2> s_configCache = new ConcurrentDictionary<string, LDAPConfigV2>();

        /// <summary>
        /// Created on first use and shared by every instance. It holds users and groups under
        /// entryUuid keys and "&lt;service&gt;|&lt;dn&gt;" keys.
        /// </summary>
        private static readonly Lazy<MemoryCache>    s_entityCache   = new Lazy<MemoryCache>(() => new MemoryCache("EntityCache"));

        /// <summary>
        /// These are also the first three attributes requested in the manager search.
        /// </summary>
        private static readonly string[]             s_nameAttrs     = new string[] { "displayname", "mail", "uid" };
        private static readonly string[]             s_additionalManagerAttrs = new string[] { "mobile", "telephonenumber", "title" };

        /// <summary>
        /// Static fields initialize in textual order, so both source arrays exist when this
        /// concatenation runs. The manager search requests displayname, mail, uid, mobile,
        /// telephonenumber and title.
        /// </summary>
        private static readonly string[] s_allManagerAttrs = s_nameAttrs.Concat(s_additionalManagerAttrs).ToArray();

        #region Member Variables
        private static ILog s_Logger = LogManager.GetLogger("ProxyLDAPRpcService");
        /// <summary>
        /// Matches every entry; used for the base-scope probes of BaseDN.
        /// </summary>
        private static string s_verificationFilter = "(objectClass=*)";
        #endregion
    }
}
