/*
 * Resolves rights, access token data, SAM names and SIDs through expiring in-memory caches. On a
 * miss it fetches a new value. When the domain is unreachable it falls back to stale entries. The
 * token, SID and name lookups first check a non-expiring cache when one is set. When disconnected,
 * they read the expiring cache without passing a maximum age. Otherwise they take a fresh-enough
 * entry or fetch, build and store a new one. Failures are written back as negative entries through
 * SetException or SetValues, and a DisconnectedException leads to an attempt to return whatever
 * the cache still holds. GetAccessTokenInfo calls LookupAccountSid and LookupAccountName and
 * passes one connection reading down to them, and CreateAccessTokenInfo builds elevated tokens for
 * a right on top of GetAccessTokenInfo.
 */
using Zalmevik.Garratia;
using Cfw = Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Service.Properties;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Dz;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Serialization;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    //  This role provider maintains an in-memory cache of recently connected users.
    //  In addition to the standard caching methods, a special cache is provided
    //  in which elements never expire.  This gives the agent a fallback method
    //  for identifying users and associated roles when the domain is disconnected.
    //

    public partial class MemoryRoleProvider : IRoleProvider, IDisposable
    {
        /// <summary>
        /// Collects the rights a role definition refers to and returns only those that resolved. A
        /// handle whose result carries an exception is logged and dropped, so the list can be
        /// shorter than RightHandles. With no handles it returns an empty list without touching the
        /// cache or the role source. Exceptions thrown by the batch overload, such as a failed role
        /// source call, reach the caller unchanged.
        /// </summary>
        private IEnumerable<Right> GetRights(
            RoleDefinition roleDefinition,
            TimeSpan maximumAge,
            bool expectCacheHit
            )
        {
            List<Right> rights = new List<Right>();
            if (roleDefinition.RightHandles.Count > 0)
            {
                var results = GetRights(
                    roleDefinition.RightHandles,
                    maximumAge,
                    expectCacheHit
                    );
                foreach (var result in results)
                {
                    var handle = result.Key;
                    var right = result.Value;
                    var exception = result.Exception;
                    // A result holds either a Value or an Exception, so testing Exception first
                    // keeps a failed handle's empty Value out of the list.
                    if (exception != null)
                    {
                        Log.Verbose("Unable to get right {0} referenced in role {1}: {2}", handle, roleDefinition, exception);
                    }
                    else
                    {
                        rights.Add(right);
                    }
                }
            }
            return rights;
        }

        /// <summary>
        /// Resolves a batch of right handles into results that each hold a Value or an Exception,
        /// in two passes. Entries fresh enough for maximumAge come from m_rights. The remaining
        /// handles are fetched together in one m_roleSource call and written back to the cache.
        /// Results list the cache hits first, in cache order, followed by the results the source
        /// returned.
        /// </summary>
        private List<Result<string, Right>> GetRights(
            IEnumerable<string> rightHandles,
            TimeSpan maximumAge,
            bool expectCacheHit,
            bool throwIfDisconnected = false
            )
        {
            List<Result<string, Right>> rights = new List<Result<string, Right>>();

            // Get the names out of the cache that are fresh enough
            // The GetValues method may block if another thread is already calling
            // GetRights for the same handle.
            List<CacheResult<string, Right>> cacheResults;
            m_rights.GetValues(
                rightHandles,
                maximumAge,
                AgentSettings.RefreshTimeout,
                out cacheResults
                );
            // Only handles the cache reports as not Found are collected here, so one source call
            // covers all misses instead of one call per handle.
            List<string> missingHandles = new List<string>();
            foreach (CacheResult<string, Right> result in cacheResults)
            {
                var handle = result.Key;
                if (result.Found)
                {
                    // A found entry carrying an Exception is a stored failure; it is handed back
                    // as a failed result and not retried in this call.
                    if (result.Exception == null)
                    {
                        Log.Verbose("Using cached value for right {0}", handle);
                        rights.Add(new Result<string, Right> { Key = handle, Value = result.Value });
                    }
                    else
                    {
                        Log.Verbose("Using cached negative value for right {0}: {1}", handle, result.Exception);
                        rights.Add(new Result<string, Right> { Key = handle, Exception = result.Exception });
                    }
                }
                else
                {
                    // expectCacheHit only changes logging: a miss is flagged when the caller
                    // expected the entry to be warm, and the handle is fetched either way.
                    if (expectCacheHit)
                        Log.Verbose("Cache miss for right {0}", handle);
                    Log.Verbose("Getting fresh value for right {0}", handle);
                    missingHandles.Add(handle);
                }
            }

            if (missingHandles.Count > 0)
            {
                try
                {
                    var results = m_roleSource.GetRights(
                        missingHandles
                        );
                    // The whole batch, failures included, is stored before the loop looks at it,
                    // so negative entries are cached even when a disconnected result later
                    // triggers a throw.
                    m_rights.SetValues(results);
                    foreach (var result in results)
                    {
                        var handle = result.Key;
                        var right = result.Value;
                        var exception = result.Exception;
                        if (exception != null)
                        {
                            if (exception is DisconnectedException)
                            {
                                Log.Verbose("Disconnected exception for {0}", handle);
                                // This throw is inside the outer try, so the catch below also
                                // handles it: every missing handle in m_rights is overwritten with
                                // this exception, results gathered so far are discarded, and the
                                // exception is rethrown.
                                if (throwIfDisconnected)
                                {
                                    throw new Exception(SafeFormat.Format("Unable to get right definition because domain is unreachable for {0}", handle));
                                }

                                try
                                {
                                    Right staleRight;
                                    // Falls back to whatever m_rights still returns for the handle
                                    // when no maximum age is passed; an exception from this read
                                    // is treated as a stored failure and becomes the result's
                                    // exception.
                                    if (m_rights.TryGetValue(handle, out staleRight))
                                    {
                                        Log.Verbose("Using stale right definition for {0}", handle);
                                        rights.Add(new Result<string, Right> { Key = handle, Value = staleRight });
                                    }
                                    else
                                    {
                                        Log.Verbose("No stale right definition available for {0}", handle);
                                        // With nothing stored, the handle still gets a result, but
                                        // it carries a generic exception and not the
                                        // DisconnectedException.
                                        rights.Add(new Result<string, Right>
                                        {
                                            Key = handle,
                                            Exception = new Exception("Right definition is not available")
                                        });
                                    }
                                }
                                catch (Exception e2)
                                {
                                    Log.Verbose("Using stale negative right definition for {0}", handle);
                                    rights.Add(new Result<string, Right> { Key = handle, Exception = e2 });
                                }
                            }
                            else
                            {
                                // Any non-disconnect failure is passed back as is; SetValues above
                                // has already cached it.
                                Log.Verbose("Cached negative result for right {0}: {1}", handle, exception);
                                rights.Add(new Result<string, Right> { Key = handle, Exception = exception });
                            }
                        }
                        else
                        {
                            Log.Verbose("Cached value for right {0}: {1}", handle, right);
                            rights.Add(new Result<string, Right> { Key = handle, Value = right });
                        }
                    }
                }
                catch (Exception e)
                {
                    // When the source call throws, each missing handle is recorded in m_rights
                    // with that same exception, so later calls see a negative entry instead of
                    // refetching. The exception is then rethrown, and the results already answered
                    // from the cache are not returned.
                    var results = new List<Result<string, Right>>();
                    foreach (string h in missingHandles)
                    {
                        results.Add(new Result<string, Right> { Key = h, Exception = e });
                    }
                    m_rights.SetValues(results);
                    throw;
                }
            }
            return rights;
        }

        /// <summary>
        /// Uses the configured cache expiration as the maximum age, flags misses as unexpected, and
        /// reads IsConnected at call time.
        /// </summary>
        private AccessTokenInfo GetAccessTokenInfo(SecurityIdentifier sid)
        {
            return GetAccessTokenInfo(
                sid,
                AgentSettings.CacheExpiration,
                true
                );
        }

        /// <summary>
        /// Reads IsConnected once and passes it on, so the whole lookup, including the nested SAM
        /// name and group SID lookups, works from a single connection reading.
        /// </summary>
        private AccessTokenInfo GetAccessTokenInfo(SecurityIdentifier sid, TimeSpan maximumAge, bool expectCacheHit)
        {
            return GetAccessTokenInfo(sid, maximumAge, expectCacheHit, IsConnected);
        }

        /// <summary>
        /// Returns token data (primary SID, SAM name, groups, owner, primary group, default DACL)
        /// for a SID. It tries the non-expiring cache first. When disconnected and the SID is not a
        /// local account, it accepts only an existing m_accessTokenInfo entry. Otherwise it takes a
        /// fresh-enough entry or builds a new one: by hand for local accounts, or through
        /// WindowsIdentity for domain accounts. A new token is stored under the SID string. A
        /// failure during building is cached and surfaces as an S4uException, except when a
        /// DisconnectedException finds a stale value to return.
        /// </summary>
        private AccessTokenInfo GetAccessTokenInfo(SecurityIdentifier sid, TimeSpan maximumAge, bool expectCacheHit, bool isConnected)
        {
            string sidName = sid.ToString();

            AccessTokenInfo accessTokenInfo;
            // A null value in the non-expiring cache counts as absent, so the lookup goes on
            // instead of returning null.
            if (m_accessTokenInfoNonExpiring != null &&
                m_accessTokenInfoNonExpiring.TryGetValue(sidName, out accessTokenInfo) &&
                accessTokenInfo != null)
            {
                Log.Verbose("Returning token for user {0} from non-expiring cache.", sidName);
                return accessTokenInfo;
            }

            // Local accounts can be resolved without the domain, so only non-local SIDs take this
            // cache-only path. The read passes no maximum age, and a missing entry ends in a plain
            // Exception, not an S4uException.
            if (!isConnected && !Account.IsSidLocalAccount(sid))
            {
                Log.Verbose("Not connected");

                if (!m_accessTokenInfo.TryGetValue(sidName, out accessTokenInfo))
                    throw new Exception(SafeFormat.Format("Access token for {0} not available", sid));

                return accessTokenInfo;
            }

            if (isConnected)
                Log.Verbose("Connected");
            else
                Log.Verbose("Not connected, SID is local");

            bool foundInCache = m_accessTokenInfo.TryGetValue(sidName, maximumAge, AgentSettings.RefreshTimeout, out accessTokenInfo);
            if (foundInCache)
            {
                Log.Verbose("Using cached access token info for {0}", sid);
                // Failures are stored through SetException, not as null values, so a null hit is
                // treated as a fault rather than returned.
                if (accessTokenInfo == null)
                    throw new Exception("Internal logic error.  Cached access token info is null");
            }
            else
            {
                try
                {
                    if (expectCacheHit)
                        Log.Verbose("Cache miss for access token info for {0}", sid);

                    Log.Verbose("Getting fresh access token info for {0}", sid);
                    // The SAM name comes from LookupAccountSid with the full cache expiration,
                    // misses not flagged, and the same isConnected value, so the connection state
                    // is not read again mid-lookup.
                    var samName = LookupAccountSid(
                        sid,
                        AgentSettings.CacheExpiration,
                        false,
                        isConnected
                        );
                    // A name without a domain part is rejected before either build path runs, and
                    // the handler below caches that rejection as a negative entry.
                    if (string.IsNullOrEmpty(samName.Domain))
                        throw new Exception(SafeFormat.Format("User is missing a domain name: {0}", samName));

                    // for local accounts, create the access token manually, because running WindowsIdentity LSA function could lead to deadlock!
                    if (Account.IsSidLocalAccount(sid))
                    {
                        // The default DACL grants generic all access to the user SID and to
                        // LocalSystem (SY); its binary form is copied into a buffer sized from
                        // BinaryLength.
                        string sddl = $"D:(A;;GA;;;{sid})(A;;GA;;;SY)";
                        RawSecurityDescriptor descriptor = new RawSecurityDescriptor(sddl);
                        byte[] defaultDacl = new byte[descriptor.DiscretionaryAcl.BinaryLength];
                        descriptor.DiscretionaryAcl.GetBinaryForm(defaultDacl, 0);

                        //List of group SIDs will also be populated...
                        List<SidAndAttributes> groupSids = new List<SidAndAttributes>();

                        // Expand the local user's groups manually if local user.
                        // The other way is to use S4uTokenFactory.UserNameToAccessToken to create identity, but it would cause deadlock.
                        // So let's do it manually.
                        try
                        {
                            // Each local group name is turned into a SID through
                            // LookupAccountName, which can read and fill the name caches, using
                            // the same isConnected reading.
                            var groupNames = NetManagement.GetLocalUserGroups(null, samName.User);
                            foreach (var name in groupNames)
                            {
                                try
                                {
                                    var groupSid = LookupAccountName(name, AgentSettings.CacheExpiration, false, isConnected);
                                    // Each expanded group is marked mandatory, enabled by default
                                    // and enabled. A group whose SID cannot be found is skipped,
                                    // and a failure to list groups leaves the list partial or
                                    // empty instead of failing the token.
                                    groupSids.Add(new SidAndAttributes() { Sid = new SerializableSid(groupSid), Attributes = GroupAttributes.Mandatory | GroupAttributes.EnabledByDefault | GroupAttributes.Enabled });
                                }
                                catch
                                {
                                    // No need to expand group if failed to get sid.
                                    Log.Error("Failed to get sid for group {0}", name);
                                    continue;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Failed to expand groups for user {0} : {1}", samName, ex);
                        }

                        // The owner is the user itself, and the primary group is the
                        // AccountDomainUsersSid of the SID's own account domain. Unlike the domain
                        // path, this token is not passed through the SID match check or
                        // CleanAccessTokenInfo.
                        accessTokenInfo = new AccessTokenInfo
                        {
                            PrimarySid = new SerializableSid(sid),
                            SamName = samName,
                            GroupSids = groupSids,
                            Owner = new SerializableSid(sid),
                            PrimaryGroup = new SerializableSid(new SecurityIdentifier(WellKnownSidType.AccountDomainUsersSid, sid.AccountDomainSid)),
                            DefaultDacl = defaultDacl
                        };
                    }
                    else
                    {
                        // Domain accounts get a real token from WindowsIdentity, using a UPN built
                        // from the SAM name and SID. Each identity is disposed right after an
                        // AccessTokenInfo has been constructed from it.
                        var upn =
                            samName.ToUpn(sid);

                        try
                        {
                            using (WindowsIdentity identity = new WindowsIdentity(upn))
                            {
                                accessTokenInfo = new AccessTokenInfo(identity);
                            }
                        }
                        catch (SecurityException e)
                        {
                            Log.Verbose("Unable to initialize a WindowsIdentity for upn {0}. {1}", upn, e);

                            // 1. the upn is actually samname and the domain part is like child.parent.root ....
                            // 2. the domain part of the upn is provided by user but it does not match known domains.
                            // for these cases, we need try to use upn as the multi part formatted samname but not two-part name formatted upn. 
                            if (upn.Contains('\\') || upn.Contains('/'))
                            {
                                try
                                {
                                    upn = samName.ToImplicitUpn(sid);
                                    Log.Verbose("Try implicit upn {0} for WindowsIdentity", upn);

                                    using (WindowsIdentity identity = new WindowsIdentity(upn))
                                    {
                                        accessTokenInfo = new AccessTokenInfo(identity);
                                    }
                                }
                                catch (SecurityException e2)
                                {
                                    // ThrowIfDisconnectedException gets the first chance to throw,
                                    // before the S4uException built from the UserS4UFail resource,
                                    // so a disconnect can reach the stale-value handling below.
                                    ExceptionHandler.ThrowIfDisconnectedException(e2);
                                    throw new S4uException(
                                        SafeFormat.Format(
                                            Resources.UserS4UFail,
                                            upn,
                                            e2.Message),
                                        e2
                                        );
                                }
                            }
                            else
                            {
                                ExceptionHandler.ThrowIfDisconnectedException(e);
                                throw new S4uException(
                                    SafeFormat.Format(
                                        Resources.UserS4UFail,
                                        upn,
                                        e.Message),
                                    e
                                    );
                            }
                        }

                        // If we did get an access token info, let's double check sid
                        if (accessTokenInfo.PrimarySid.Value != sid)
                        {
                            Log.Verbose("Found object with SID {0} instead of object with SID {1}", accessTokenInfo.PrimarySid, sid);
                            throw new S4uException("Unable to find object with matching SID");
                        }

                        // Filtering runs only after the SID check passes, so a token for the wrong
                        // object is cached as a failure and never stored as a value.
                        CleanAccessTokenInfo(accessTokenInfo);
                    }

                }
                catch (Exception e)
                {
                    // Every failure, disconnects included, is recorded in m_accessTokenInfo before
                    // its type is examined.
                    m_accessTokenInfo.SetException(sidName, e);
                    if (e is DisconnectedException)
                    {
                        Log.Verbose("Disconnected exception for {0}", sid);
                        try
                        {
                            // Returns any value the cache still holds when no maximum age is
                            // passed. Both the else throw and an exception from the read land in
                            // the catch below, so the caller receives an S4uException whose inner
                            // exception is the DisconnectedException.
                            if (m_accessTokenInfo.TryGetValue(sidName, out accessTokenInfo))
                            {
                                Log.Verbose("Using stale value for access token");
                                return accessTokenInfo;
                            }
                            else
                            {
                                throw new S4uException("Access token info not available");
                            }
                        }
                        catch (Exception)
                        {
                            var message = "Using stale negative value for access token";
                            Log.Verbose(message);
                            throw new S4uException(message, e);
                        }
                    }
                    // S4uExceptions from the build steps are rethrown unchanged; any other
                    // exception is wrapped with the SID and its text in a new S4uException.
                    if (e is S4uException)
                    {
                        throw;
                    }
                    var message2 = $"Cached negative result for access token sid {sid}: {e}";
                    Log.Verbose(message2);
                    throw new S4uException(message2, e);
                }
                // Reached only on success; the newly built token replaces the cached entry for
                // this SID.
                m_accessTokenInfo[sidName] = accessTokenInfo;
            }
            return accessTokenInfo;
        }

        /// <summary>
        /// Narrows the group list in three passes, each building a new list, so the AccessTokenInfo
        /// passed in is changed in place and nothing is returned. The prefix tests compare the SID
        /// text ignoring case; for example, a group S-1-5-5-0-1234 starts with "S-1-5-5" and is
        /// removed.
        /// </summary>
        private void CleanAccessTokenInfo(AccessTokenInfo accessTokenInfo)
        {
            // Do not allow a host to specify an authorization role who has
            // a logon session SID (SECURITY_LOGON_IDS_RID) in their group list.
            accessTokenInfo.GroupSids = new List<SidAndAttributes>(accessTokenInfo.GroupSids.Where(s => !s.Sid.ToString().StartsWith("S-1-5-5", StringComparison.OrdinalIgnoreCase)));
            // Do not allow a host to specify a role user who has the SECURITY_MANDATORY_LABEL_AUTHORITY_RID in their group list.
            accessTokenInfo.GroupSids = new List<SidAndAttributes>(accessTokenInfo.GroupSids.Where(s => !s.Sid.ToString().StartsWith("S-1-16", StringComparison.OrdinalIgnoreCase)));
            // Do not allow role user to have network sid
            accessTokenInfo.GroupSids = new List<SidAndAttributes>(accessTokenInfo.GroupSids.Where(s => !s.Sid.Value.Equals(NetworkSid)));
        }

        /// <summary>
        /// Reads IsConnected at call time; expectCacheHit defaults to true.
        /// </summary>
        private SamName LookupAccountSid(SecurityIdentifier sid, TimeSpan maximumAge, bool expectCacheHit = true)
        {
            return LookupAccountSid(sid, maximumAge, expectCacheHit, IsConnected);
        }

        /// <summary>
        /// Maps a SID to a SamName in the same order as GetAccessTokenInfo. That order is: the
        /// non-expiring cache, then a cache-only read when disconnected and the SID is not local,
        /// then a fresh cached entry or a new lookup. A successful new lookup also fills m_names
        /// with the lower-cased name, so a later LookupAccountName for that name can be answered
        /// from the cache.
        /// </summary>
        private SamName LookupAccountSid(SecurityIdentifier sid, TimeSpan maximumAge, bool expectCacheHit, bool isConnected)
        {
            ThrowIfDisposed();

            string sidName = sid.ToString();
            Cfw.DirectoryServices.SamName samName;
            if (m_sidsNonExpiring != null &&
                m_sidsNonExpiring.TryGetValue(sidName, out samName) &&
                samName != null)
            {
                Log.Verbose("Returning samname for user {0} from non-expiring cache.", sidName);
                return samName;
            }


            if (!isConnected && !Account.IsSidLocalAccount(sid))
            {
                Log.Verbose("Not connected");

                // Disconnected, a non-local SID with no cached entry fails with the UserNotFound
                // resource message instead of trying any lookup.
                if (!m_sids.TryGetValue(sidName, out samName))
                    throw new DirectAuthorizeException(SafeFormat.Format(Resources.UserNotFound, sid));

                return samName;
            }

            if (isConnected)
                Log.Verbose("Connected");
            else
                Log.Verbose("Not connected, SID is local");

            bool foundInCache = m_sids.TryGetValue(sidName, maximumAge, AgentSettings.CacheExpiration, out samName);
            if (foundInCache)
            {
                Log.Verbose("Using cached SAM name for {0}", sid);
                if (samName == null)
                    throw new Exception("Internal logic error.  Cached SAM name is null");
            }
            else
            {
                try
                {
                    if (expectCacheHit)
                        Log.Verbose("Cache miss for SAM name for {0}", sid);

                    Log.Verbose("Getting fresh SAM name for {0}", sid);
                    // Builtin group names are tried first and the general account lookup second.
                    // An empty answer from both is read as an unreachable domain, so it becomes a
                    // DisconnectedException and takes the stale-value path below.
                    var name = NameFormats.TryGetBuiltinGroupAccountName(sid);
                    if (string.IsNullOrEmpty(name))
                    {
                        name = NameFormats.GetAccountName(sid);
                    }
                    if (string.IsNullOrEmpty(name))
                    {
                        Log.Verbose(SafeFormat.Format("Unable to find SAM name for {0}.  Assuming domain is not connected", sid));
                        throw new DisconnectedException(SafeFormat.Format(Resources.UserNotFound, sid));
                    }
                    // A name without a domain part is an ordinary failure, not a disconnect, so it
                    // is cached as negative and rethrown without any stale fallback.
                    samName = new SamName(name);
                    if (string.IsNullOrEmpty(samName.Domain))
                        throw new Exception(SafeFormat.Format("User is missing a domain name: {0}", name));
                }
                catch (Exception e)
                {
                    // Unlike GetAccessTokenInfo, failures keep their original type. On disconnect
                    // with nothing stored, the else branch throws a plain Exception with the same
                    // message, so the caller does not see the DisconnectedException type.
                    m_sids.SetException(sidName, e);
                    if (e is DisconnectedException)
                    {
                        Log.Verbose("Disconnected exception for {0}", sid);
                        try
                        {
                            if (m_sids.TryGetValue(sidName, out samName))
                            {
                                Log.Verbose("Using stale value for SAM name");
                                return samName;
                            }
                            else
                            {
                                throw new Exception(e.Message);
                            }
                        }
                        catch (Exception)
                        {
                            Log.Verbose("Using stale negative value for SAM name");
                            throw;
                        }
                    }
                    Log.Verbose("Caching negative result for SAM name sid {0}: {1}", sid, e);
                    throw;
                }
                // Both directions are stored on success: SID string to SAM name, and lower-cased
                // SAM name text to SID through SetValueIfUnlocked.
                m_sids[sidName] = samName;
                m_names.SetValueIfUnlocked(samName.ToString().ToLower(), new SerializableSid(sid));
            }
            return samName;
        }

        /// <summary>
        /// Reads IsConnected at call time; expectCacheHit defaults to true.
        /// </summary>
        private SecurityIdentifier LookupAccountName(string name, TimeSpan maximumAge, bool expectCacheHit = true)
        {
            return LookupAccountName(name, maximumAge, expectCacheHit, IsConnected);
        }

        private SecurityIdentifier LookupAccountName(string name, TimeSpan maximumAge, bool expectCacheHit, bool isConnected)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Name may not be null or empty", nameof(name));

            ThrowIfDisposed();

            String canonName = name.ToLower();
            SerializableSid sid;
            // A null in the non-expiring cache counts as absent; a hit skips every other branch
            // and goes straight to the final cast.
            if (m_namesNonExpiring != null &&
                m_namesNonExpiring.TryGetValue(canonName, out sid) &&
                sid != null)
            {
                Log.Verbose("Returning sid for user {0} from non-expiring cache.", canonName);
            }
            else if (!isConnected)
            {
                Log.Verbose("Not connected");

                if (!m_names.TryGetValue(canonName, out sid))
                {
                    // local account cannot download user info because of agent host not connected to domain
                    // However it's a case which very rare. But we can always call the local api to resolve the name.
                    Log.Verbose("Name is not in cache");
                    sid = null;
                    SamName sn = new SamName(name);
                    // The local lookup runs only when the parsed domain is empty or equals
                    // m_machineName ignoring case. Any other domain goes straight to the
                    // ErrorFindSIDFromCache throw below.
                    if (string.IsNullOrEmpty(sn.Domain) || String.Equals(sn.Domain, m_machineName, StringComparison.OrdinalIgnoreCase))
                    {
                        // local account usually does not have domain name, so it's still possible
                        Log.Verbose("Looking up name locally");
                        try
                        {
                            var account = Account.LookupAccountName(m_machineName, name);
                            Log.Verbose("LookupAccount name done");
                            if (!string.IsNullOrEmpty(account))
                            {
                                sid = new SerializableSid(account);
                                m_names[canonName] = sid;
                            }
                            // Only a resolved local answer is cached, and an empty result
                            // leaves sid null so the throw below is reached.
                        }
                        catch (Exception ex)
                        {
                            // Local lookup errors are only logged; sid stays null, so the caller
                            // sees the ErrorFindSIDFromCache exception instead.
                            Log.Verbose("Name {0} not found: {1}", name, ex);
                        }
                    }

                    // if still not found use the disconnected cache but give up if no sid
                    if (sid == null)
                        throw new ZalmevikException(SafeFormat.Format(Resources.ErrorFindSIDFromCache, name));
                }
            }
            else
            {
                Log.Verbose("Connected");

                // A connected miss goes to the UPN directory search when the name qualifies, then
                // to Account.LookupAccountName with a null machine argument if that found nothing.
                // Connected lookups never take the local-machine branch above.
                bool foundInCache = m_names.TryGetValue(canonName, maximumAge, AgentSettings.RefreshTimeout, out sid);
                if (foundInCache)
                {
                    Log.Verbose("Using cached SID for name {0}", name);
                    if (sid == null)
                        throw new Exception("Internal logic error.  Cache SID is null");
                }
                else
                {
                    try
                    {
                        if (expectCacheHit)
                            Log.Verbose("Cache miss for name {0}", name);
                        Log.Verbose("Getting fresh SID for {0}", name);

                        if (name.Contains('@') && (name.Contains('\\') || name.Contains('/')))
                        {
                            Log.Verbose("Searching user sid for upn {0}", name);
                            string[] split = name.Split('@');
                            if (split.Length == 2)
                            {
                                string domainName = split[1];
                                // assume this is like domain name initializing in downlevel format domain\userid, which can be resolved fast
                                BindingCache.UsingDomain(
                                    domainName,
                                    (domain) =>
                                    {
                                        // The search matches userPrincipalName against the whole
                                        // name and reads only objectSid from the first hit. The
                                        // lambda assigns the captured sid, so a miss leaves it
                                        // null for the fallback below.
                                        using (
                                            var result = domain.DirectoryObject.Find(
                                                SearchScope.WholeSubtree,
                                                SearchFilter.EqualityMatch(AttributeType.UserPrincipalName, name),
                                                new AttributeType[]{
                                                AttributeType.ObjectSid
                                                }))
                                        using (var user = result.FirstOne())
                                        {
                                            if (user != null)
                                            {
                                                SecurityIdentifier userSid = (SecurityIdentifier)user.Properties[AttributeType.ObjectSid];
                                                sid = new SerializableSid(userSid);
                                                Log.Verbose("Found sid from DirectoryObject {0} : {1}", name, userSid.ToString());
                                            }
                                        }
                                    }
                                    );
                            }
                        }

                        if (sid == null)
                        {
                            string s = Account.LookupAccountName(null, name);
                            if (string.IsNullOrEmpty(s))
                                throw new Exception(SafeFormat.Format("Unable to get SID for '{0}'", name));
                            sid = new SerializableSid(s);
                        }
                    }
                    catch (Exception e)
                    {
                        // Follows the same pattern as LookupAccountSid: the failure is recorded
                        // first. On disconnect, any SID the cache still holds with no maximum age
                        // is returned; otherwise a plain "SID not available" exception is rethrown
                        // through the inner catch.
                        m_names.SetException(canonName, e);
                        if (e is DisconnectedException)
                        {
                            Log.Verbose("Disconnected exception for {0}", name);
                            try
                            {
                                if (m_names.TryGetValue(canonName, out sid))
                                {
                                    Log.Verbose("Using stale value for SID");
                                    return (SecurityIdentifier)sid;
                                }
                                else
                                {
                                    throw new Exception("SID not available");
                                }
                            }
                            catch (Exception)
                            {
                                Log.Verbose("Using stale negative value for SID");
                                throw;
                            }
                        }
                        Log.Verbose("Caching negative result for {0}", name, e);
                        throw;
                    }
                    // Only the name-to-SID direction is stored here; a name lookup does not update
                    // m_sids.
                    m_names[canonName] = sid;
                }
            }

            // The caches hold SerializableSid values, so every branch works on that form and
            // converts to SecurityIdentifier with an explicit cast only on return.
            return (SecurityIdentifier)sid;
        }

        /// <summary>
        /// Builds the token a right runs under, plus any extra groups to add. For an
        /// ElevatedSelfAccount it uses a Clone() of the caller's own token rather than the cached
        /// object, and lists each configured additional group. For an ElevatedServiceAccount it
        /// uses the service account's token and leaves additionalGroups empty.
        /// </summary>
        private void CreateAccessTokenInfo(SecurityIdentifier userSid, Right right, out AccessTokenInfo accessTokenInfo, out List<SidAndAttributes> additionalGroups)
        {
            additionalGroups = new List<SidAndAttributes>();

            if (right.ElevatedAccount is ElevatedSelfAccount)
            {
                var elevatedSelfAccount = ((ElevatedSelfAccount)right.ElevatedAccount);
                accessTokenInfo = GetAccessTokenInfo(userSid).Clone();
                foreach (SerializableSid additionalGroup in elevatedSelfAccount.AdditionalGroups)
                {
                    // Connection state is read before the name check. A group SID that cannot be
                    // resolved is fatal only when connected; when disconnected it is added without
                    // being checked.
                    var isConnected = IsConnected;
                    string groupName = null;
                    try
                    {
                        // The lookup serves only as a validity check. Its name is discarded and
                        // its errors are swallowed, so the emptiness test together with the
                        // connection state decides.
                        groupName = LookupAccountSid((SecurityIdentifier)additionalGroup).ToString();
                    }
                    catch (Exception)
                    {
                    }
                    if (isConnected && string.IsNullOrEmpty(groupName))
                        throw new Exception(SafeFormat.Format("Invalid elevated group SID {0}", additionalGroup));

                    // Added groups get the same mandatory, enabled-by-default and enabled
                    // attributes as locally expanded groups.
                    additionalGroups.Add(new SidAndAttributes() { Sid = new SerializableSid((SecurityIdentifier)additionalGroup), Attributes = GroupAttributes.Mandatory | GroupAttributes.EnabledByDefault | GroupAttributes.Enabled });
                }
            }
            else if (right.ElevatedAccount is ElevatedServiceAccount)
            {
                var elevatedServiceAccount = ((ElevatedServiceAccount)right.ElevatedAccount);

                try
                {
                    accessTokenInfo = GetAccessTokenInfo((SecurityIdentifier)elevatedServiceAccount.Sid);
                }
                catch (Exception e)
                {
                    // The failure is rethrown as a plain Exception naming the right and the
                    // account SID, carrying only the inner message text, not the inner exception
                    // object.
                    throw new Exception(SafeFormat.Format(
                        "Right '{0}' references bad user account {1}. {2}",
                        right.RightReference,
                        elevatedServiceAccount.Sid,
                        e.Message
                        ));
                }
            }
            else
            {
                // Any elevated account type other than the two handled above is rejected with its
                // runtime type name.
                throw new Exception(SafeFormat.Format("Don't know about elevated account type {0}", right.ElevatedAccount.GetType()));
            }
        }

        /// <summary>
        /// Rejects a null or empty application name; a name made only of whitespace passes.
        /// </summary>
        private static void VerifyApplication(string application)
        {
            if (string.IsNullOrEmpty(application))
                throw new ArgumentException("Application may not be null or empty", nameof(application));
        }

        /// <summary>
        /// Exactly one of the Remote and Console flags must be set, and other bits are ignored. For
        /// example, Remote alone passes, Console|Remote fails the second test, and a value with
        /// neither flag fails the first.
        /// </summary>
        internal static void VerifyLogonType(LogonType logonType)
        {
            bool remote = (logonType & LogonType.Remote) != 0;
            bool console = (logonType & LogonType.Console) != 0;
            if (!remote && !console)
                throw new ArgumentException("Logon type must be set", nameof(logonType));
            if (remote && console)
                throw new ArgumentException("Logon type must not be both console and remote", nameof(logonType));
        }
    }
}
