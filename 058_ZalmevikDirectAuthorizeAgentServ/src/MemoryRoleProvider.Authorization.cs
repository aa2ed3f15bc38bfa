/*
 * Answers authorization questions about a user SID from the provider's in-memory role assignments:
 * whether a logon type is permitted and should be audited, whether MFA is required, a full report
 * of the user's assignments, roles and rights, and the elevated account and token details for
 * running an application under a role. Each public method first copies the shared assignment
 * references (and the zone hierarchy, where used) under m_zoneMutex, then works on those copies
 * without the lock. MFA answers are kept per user SID in m_mfaRequiredCache with a timestamp,
 * guarded by locking the cache itself. Entries older than MfaRequiredForLogonCacheLifeTime are
 * purged on every read or write. Disposal and argument checks run before any lookup, so a disposed
 * provider or a null user SID fails fast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Service.Properties;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public partial class MemoryRoleProvider : IRoleProvider, IDisposable
    {
        /// <summary>
        /// Decides whether the user, through their own SID or any of the given group SIDs, holds an
        /// active local role whose permitted logon types include logonType. Also reports the last
        /// permitting role found and whether the logon should be audited. groupSids must not be
        /// null, since List.AddRange throws on a null collection.
        /// </summary>
        public bool IsLogonPermitted(int? sessionId, SecurityIdentifier userSid, List<SecurityIdentifier> groupSids, LogonType logonType, bool isAuditingAvailable, out RoleReference permittingRoleOut, out bool shouldAuditOut)
        {
            if (userSid == null)
                throw new ArgumentNullException("userSid");
            // PowerShellRemote is let through without VerifyLogonType; every other logon type is
            // checked by it first.
            if (logonType != LogonType.PowerShellRemote)
                VerifyLogonType(logonType);
            ThrowIfDisposed();

            Log.Verbose("Checking whether {0} is allowed logon via {1}", userSid, logonType);

            List<Zone> hierarchy;
            Dictionary<SerializableSid, RoleAssignmentList> roleAssignments;

            // Only the references are copied under the lock, so a concurrent reload that swaps
            // m_localRoleAssignments does not change the dictionary this call reads.
            lock (m_zoneMutex)
            {
                hierarchy = m_zoneHierarchy;
                roleAssignments = m_localRoleAssignments;
            }

            bool permitted = false;
            RoleReference permittingRole = null;

            // get assignments for user
            List<SecurityIdentifier> sids = new List<SecurityIdentifier>(); // can have duplicates
            sids.Add(userSid);
            sids.AddRange(groupSids);

            bool shouldAudit = false;
            bool auditRequired = false;

            // Each returned role is tested on its own, and the flags are ORed across all
            // permitting roles. permittingRole ends up as the last match in the dictionary's
            // enumeration order, not the first.
            foreach (RoleDefinition roleDef in GetActiveLocalUserRoles(roleAssignments, sids, isAuditingAvailable, false, true).Values)
            {
                // check logon right
                if ((logonType & roleDef.PermittedLogonTypes) != 0)
                {
                    Log.Verbose("Role '{0}' permits {1} logon for user {2}", roleDef.RoleReference, logonType, userSid);
                    shouldAudit |= roleDef.AuditRequested;
                    auditRequired |= roleDef.AuditRequired;
                    permittingRole = roleDef.RoleReference;
                    permitted = true;
                }
            }

            // correct return value when permitted but do not have audit facility
            if (auditRequired && !isAuditingAvailable)
            {
                permittingRole = null;
                permitted = false;
            }

            permittingRoleOut = permittingRole;
            // Required audit is folded into the audit flag, so a caller that gets true back with
            // auditing available is told to audit.
            shouldAuditOut = shouldAudit || auditRequired;

            // When a session is given and group policy marks global audit, the policy's shell
            // audit setting replaces the role-based audit answer, including turning it off. The
            // permitted result is not affected.
            if (sessionId != null)
            {
                bool isGlobalAudit;
                bool isDzShellAudit;
                ServerAudit.GetGpAuditInfo(sessionId.Value, out isGlobalAudit, out isDzShellAudit);
                if (isGlobalAudit)
                {
                    shouldAuditOut = isDzShellAudit;
                }

            }
            return permitted;
        }

        /// <summary>
        /// Removes every entry whose age, measured from the stored timestamp, is at least
        /// MfaRequiredForLogonCacheLifeTime. Keys are collected into a list first, because removing
        /// from a Dictionary while enumerating it throws InvalidOperationException. Both callers
        /// hold the lock on m_mfaRequiredCache, and this method relies on that.
        /// </summary>
        void ClearMfaRequiredForLogonCache()
        {
            List<SecurityIdentifier> usersToRemove = m_mfaRequiredCache.Where(x => DateTime.Now.Subtract(x.Value.Item2) >= MfaRequiredForLogonCacheLifeTime).Select(x => x.Key).ToList();
            foreach (SecurityIdentifier id in usersToRemove)
            {
                m_mfaRequiredCache.Remove(id);
            }
        }

        /// <summary>
        /// Stores the MFA answer for the user with the current time, replacing any earlier entry
        /// and restarting its lifetime. Expired entries are purged first, so the cache does not
        /// keep growing with stale users.
        /// </summary>
        void AddMfaRequiredForLogonToCahce(SecurityIdentifier userSid, bool mfaRequired)
        {
            lock (m_mfaRequiredCache)
            {
                ClearMfaRequiredForLogonCache();

                if (!m_mfaRequiredCache.ContainsKey(userSid))
                {
                    m_mfaRequiredCache.Add(userSid, new Tuple<bool, DateTime>(mfaRequired, DateTime.Now));
                }
                else {
                    m_mfaRequiredCache[userSid] = new Tuple<bool, DateTime>(mfaRequired, DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Returns a cached MFA answer when a fresh one exists. Otherwise it computes one through
        /// IsMfaRequiredForLogin, which also stores it in the cache.
        /// </summary>
        public bool IsMfaRequiredForLogonFromCache(SecurityIdentifier userSid)
        {
            if (userSid == null)
                throw new ArgumentNullException("userSid");

            lock (m_mfaRequiredCache)
            {
                // The purge runs before the lookup, so an entry exactly at its lifetime is removed
                // and counts as a miss.
                ClearMfaRequiredForLogonCache();
                if (m_mfaRequiredCache.ContainsKey(userSid))
                {
                    return m_mfaRequiredCache[userSid].Item1;
                }
            }
            // On a cache miss the check is done with the user's group SIDs from the token info, so
            // a role assigned to one of the user's groups counts as well. The result is then cached.
            // Where the token info cannot be had, only assignments made directly to the user count,
            // so the caller's failure audit still names the user.
            List<SecurityIdentifier> userSids;
            // The cache lock is released before this lookup and the role check. Two concurrent
            // misses for the same user may both compute, and the later write replaces the earlier
            // one.
            try
            {
                userSids = GetUserSids(userSid, AgentSettings.CacheExpiration, true);
            }
            catch (Exception)
            {
                // Any failure, including one from the lookup itself, leaves an empty group list,
                // so only the user's own SID is matched.
                userSids = new List<SecurityIdentifier>();
            }
            return IsMfaRequiredForLogin(userSid, userSids);
        }

        /// <summary>
        /// Works in two modes. With no zone hierarchy it matches the user and group SIDs against
        /// the zoneless MFA SID list from AgentSettings. Otherwise it asks whether any active local
        /// role has MfaRequired set. The answer, true or false, is cached for the user SID, so
        /// later cache reads within the lifetime return it whatever groups were passed here.
        /// </summary>
        public bool IsMfaRequiredForLogin(SecurityIdentifier userSid, List<SecurityIdentifier> groupSids)
        {
            if (userSid == null)
                throw new ArgumentNullException("userSid");
            ThrowIfDisposed();

            Log.Verbose("Checking whether MFA is required for {0}", userSid);

            List<Zone> hierarchy;
            Dictionary<SerializableSid, RoleAssignmentList> roleAssignments;

            lock (m_zoneMutex)
            {
                hierarchy = m_zoneHierarchy;
                roleAssignments = m_localRoleAssignments;
            }

            // get assignments for user
            List<SecurityIdentifier> userOrGroupSidsInRole = new List<SecurityIdentifier>(); // can have duplicates
            userOrGroupSidsInRole.Add(userSid);
            userOrGroupSidsInRole.AddRange(groupSids);

            bool requiresMfa = false;
            // A null hierarchy is the zoneless case. When ZonelessMfaEnabled is off, this branch
            // leaves requiresMfa false.
            if (hierarchy == null)
            {
                // zoneless mfa
                if (AgentSettings.ZonelessMfaEnabled)
                {
                    IEnumerable<string> mfaUsers = AgentSettings.ZonelessMfaSids;
                    IEnumerable<string> mfaUserNames = AgentSettings.ZonelessMfaUsers;
                    // Null and empty count the same for both lists.
                    bool isMfaUserListEmpty = mfaUsers == null || !mfaUsers.Any();
                    bool isMfaUserNameListEmpty = mfaUserNames == null || !mfaUserNames.Any();
                    // mfaUsers might not be synch'd if zone info is less accurate
                    bool needSync = !isMfaUserNameListEmpty && isMfaUserListEmpty;
                    // A refresh is attempted only when user names are configured but no SIDs are,
                    // for example three names and a null SID list. Names alone are never matched
                    // below.
                    if (needSync)
                    {
                        Log.Verbose("Refresh ZonelessMfaSids list due to in synchronization of ZonelessMfaUser");
                        try
                        {
                            // If the refresh throws, the error is logged and mfaUsers keeps its
                            // earlier null or empty value, so no SID matches and MFA is reported
                            // as not required.
                            CloudConfig.UpdateZonelessMfaSids();

                            // refresh ZonelessMfaSids
                            mfaUsers = AgentSettings.ZonelessMfaSids;
                            Log.Verbose("Completed refreshing mfa users");
                        }
                        catch (Exception e)
                        {
                            Log.Verbose("Failed to refresh ZonelessMfaSids information.", e);
                        }
                    }
                    if (mfaUsers != null)
                    {
                        foreach (var userOrGroup in userOrGroupSidsInRole)
                        {
                            // SIDs are compared as strings, ignoring case, against the SID's
                            // string form, so a lower-case "s-1-5-..." entry still matches. The
                            // loop stops at the first user or group that matches.
                            if (mfaUsers.Any(sid => String.Equals(sid, userOrGroup.Value, StringComparison.OrdinalIgnoreCase)))
                            {
                                Log.Verbose("Mfa login required for user '{0}' in zoneless mode", userSid);
                                requiresMfa = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                bool checkAvailableTimes = true;
                // The third argument asks for the role's available times to be checked, so a role
                // outside its allowed hours does not impose MFA here. The loop stops at the first
                // role that requires MFA.
                foreach (RoleDefinition roleDef in GetActiveLocalUserRoles(roleAssignments, userOrGroupSidsInRole, checkAvailableTimes, false, true).Values)
                {
                    if (roleDef.MfaRequired)
                    {
                        Log.Verbose("Role '{0}' requires MFA for user {1}", roleDef.RoleReference, userSid);
                        requiresMfa = true;
                        break;
                    }
                }
            }

            // The answer is cached whichever way it came out, so a false answer also suppresses
            // recomputation until it expires.
            AddMfaRequiredForLogonToCahce(userSid, requiresMfa);

            return requiresMfa;
        }

        // Get user authorization information
        public AuthorizationRoleInfo GetRoleInfo(SecurityIdentifier userSid, bool isAuditingAvailable)
        {
            // Builds a report for display or inspection: one entry per role assignment, per-role
            // effective activity, per-role rights, and summary logon and audit flags. Each
            // assignment, role and right is processed inside its own try block, so a failure only
            // drops that item, after logging it.
            if (userSid == null)
                throw new ArgumentNullException("userSid");
            ThrowIfDisposed();

            List<Zone> hierarchy;
            Dictionary<SerializableSid, RoleAssignmentList> roleAssignments;

            lock (m_zoneMutex)
            {
                hierarchy = m_zoneHierarchy;
                roleAssignments = m_localRoleAssignments;
            }

            AuthorizationRoleInfo info = null;

            List<AuthorizationAssignment> assignments = new List<AuthorizationAssignment>();
            DateTime now = DateTime.Now;
            // A local account SID never gets network assignments, and its network rights are left
            // out of the report.
            bool sidIsLocalAccount = Account.IsSidLocalAccount(userSid);
            // Role definitions are cached by RoleHandle, so each is fetched once. The same
            // dictionary later becomes the set of roles listed in the report.
            Dictionary<string, RoleDefinition> roles = new Dictionary<string, RoleDefinition>();
            Dictionary<string, AuthorizationEffectiveRole> effectiveRoles = new Dictionary<string, AuthorizationEffectiveRole>();

            // summary information
            LogonType permittedLogonTypes = LogonType.None;
            bool consoleAuditRequested = false;
            bool consoleAuditRequired = false;
            bool remoteAuditRequested = false;
            bool remoteAuditRequired = false;
            bool psRemoteAuditRequested = false;
            bool psRemoteAuditRequired = false;
            bool rescueRight = false;

            // Assignments are looked up for the user SID, using the configured cache expiration.
            foreach (RoleAssignment assignment in GetRoleAssignments(roleAssignments, userSid, AgentSettings.CacheExpiration, true))
            {
                try
                {
                    RoleDefinition roleDefinition;
                    if (!roles.TryGetValue(assignment.RoleHandle, out roleDefinition))
                    {
                        roleDefinition = GetRoleDefinition(assignment.RoleHandle);
                    }
                    // An assignment outside this computer's zone scope is kept only if its role
                    // grants network rights. A skipped assignment's role is not saved to roles, so
                    // it appears in the report only through another assignment.
                    bool isLocalAssignment = IsAssignmentInScope(hierarchy, assignment);
                    if (!isLocalAssignment && (roleDefinition.HasNetworkRights == false))
                    {
                        Log.Verbose("Skipping role because it is not in our scope and has no network rights");
                        continue;
                    }
                    roles[assignment.RoleHandle] = roleDefinition;  // save calculated role definition for later

                    bool isActiveAssignment = IsAssignmentActive(assignment, false); // do NOT check computer status, caller possibly can't see account name
                    // Marks assignments that count over the network: the role has network rights
                    // and the user is not a local account.
                    bool isNetworkAssignment = sidIsLocalAccount == false && roleDefinition.HasNetworkRights;

                    // fill in assignment attributes
                    string computer = null;
                    string computerRole = null;
                    string groupUpn = null;
                    string description = null;
                    ScopeType scopeType;
                    // Only the three known assignment kinds are accepted. Any other kind throws,
                    // and the catch below logs and skips the assignment.
                    if (assignment is ComputerRoleAssignment)
                    {
                        scopeType = ScopeType.Computer;
                        computer = ((ComputerRoleAssignment)assignment).DnsName;
                    }
                    else if (assignment is ComputerRoleRoleAssignment)
                    {
                        ComputerRoleRoleAssignment compRoleAssignment = (ComputerRoleRoleAssignment)assignment;
                        scopeType = ScopeType.ComputerRole;
                        computerRole = compRoleAssignment.ComputerRoleName;
                        groupUpn = compRoleAssignment.GroupUpn;
                        description = compRoleAssignment.Description;
                    }
                    else if (assignment is ZoneRoleAssignment)
                    {
                        scopeType = ScopeType.Zone;
                    }
                    else
                    {
                        throw new Exception(SafeFormat.Format("Don't know about assignment type {0}", assignment.GetType()));
                    }

                    SamName samName;
                    // fill in sam name
                    if (assignment.Sid.ToString().Equals("S-1-5-37-38", StringComparison.OrdinalIgnoreCase))
                    {
                        samName = new SamName(AllAdAccounts);
                    }
                    else if (assignment.Sid.ToString().Equals("S-1-5-37-37", StringComparison.OrdinalIgnoreCase))
                    {
                        samName = new SamName(AllLocalWindowsAccounts);
                    }
                    else
                    {
                        try
                        {
                            // If name resolution fails, the raw SID string is used, so one
                            // unresolvable account does not drop its assignment from the report.
                            samName = LookupAccountSid(assignment.Sid.Value);
                        }
                        catch
                        {
                            samName = new SamName(assignment.Sid.ToString());
                        }
                    }

                    assignments.Add(new AuthorizationAssignment
                    {
                        RoleReference = assignment.RoleReference,
                        IsActive = isActiveAssignment,
                        EffectiveDateTime = assignment.StartTime,
                        ExpirationDateTime = assignment.EndTime,
                        ZoneCanonicalName = assignment.ZoneCanonicalName,
                        ScopeType = scopeType,
                        Computer = computer,
                        ComputerRole = computerRole,
                        RoleUpn = groupUpn,
                        Description = description,
                        IsLocalAssignment = isLocalAssignment,
                        IsNetworkAssignment = isNetworkAssignment,
                        SamName = samName,
                        CanonicalName = assignment.CanonicalName,
                        RoleHandle = assignment.RoleHandle,
                        CustomAttributesString = assignment.CustomAttributesString
                    });

                    // determine if this is a new effective role, or an existing one
                    AuthorizationEffectiveRole effectiveRole;
                    // Several assignments of the same role merge into one effective role keyed by
                    // RoleHandle. Its IsActive is true if any of them is active.
                    if (!effectiveRoles.TryGetValue(assignment.RoleHandle, out effectiveRole))
                    {
                        effectiveRole = new AuthorizationEffectiveRole
                        {
                            RoleReference = assignment.RoleReference,
                            CanonicalName = assignment.CanonicalName,
                            RoleHandle = assignment.RoleHandle
                        };
                        effectiveRoles[assignment.RoleHandle] = effectiveRole;
                    }

                    // Active here needs both an active assignment and a role that is either
                    // unrestricted in time or enabled now. For example, an active assignment to a
                    // role limited to weekday hours counts as inactive on a weekend.
                    bool isRoleDefinitionActive = (isActiveAssignment && (roleDefinition.AvailableTimes == null || roleDefinition.AvailableTimes.IsEnabled(now)));

                    // combine active flags
                    effectiveRole.IsActive |= isRoleDefinitionActive;

                    // compute relevant summaries
                    if (isRoleDefinitionActive && isLocalAssignment)
                    {
                        permittedLogonTypes |= roleDefinition.PermittedLogonTypes;
                        if ((roleDefinition.PermittedLogonTypes & LogonType.Console) != 0)
                        {
                            consoleAuditRequested |= roleDefinition.AuditRequested;
                            consoleAuditRequired |= roleDefinition.AuditRequired;

                            // A role that requires audit is shown as not effective when no audit
                            // facility exists. The logon type itself is removed from the summary
                            // after the loop.
                            if (roleDefinition.AuditRequired && !isAuditingAvailable)
                                effectiveRole.IsActive = false;
                        }
                        if ((roleDefinition.PermittedLogonTypes & LogonType.Remote) != 0)
                        {
                            remoteAuditRequested |= roleDefinition.AuditRequested;
                            remoteAuditRequired |= roleDefinition.AuditRequired;

                            if (roleDefinition.AuditRequired && !isAuditingAvailable)
                                effectiveRole.IsActive = false;
                        }
                        if ((roleDefinition.PermittedLogonTypes & LogonType.PowerShellRemote) != 0)
                        {
                            psRemoteAuditRequested |= roleDefinition.AuditRequested;
                            psRemoteAuditRequired |= roleDefinition.AuditRequired;

                            if (roleDefinition.AuditRequired && !isAuditingAvailable)
                                effectiveRole.IsActive = false;
                        }
                        // The rescue right is granted if any active local role has it.
                        rescueRight |= roleDefinition.RescueRight;

                    }
                }
                catch (Exception ex)
                {
                    // because parameter checking, Exception can only come from bugs
                    Log.Verbose("Problem processing assignment {0}: {1}", assignment.CanonicalName, ex);
                }

            }

            // convert role to RoleInfo
            List<AuthorizationRole> outRoles = new List<AuthorizationRole>();
            // Role activity is computed from the role alone, meaning its time window and audit
            // needs, not from assignments. A role that requires audit is inactive whenever
            // auditing is unavailable.
            foreach (RoleDefinition r in roles.Values)
            {
                try
                {
                    // compute if the role is active or not
                    bool isActive = (r.AvailableTimes == null || r.AvailableTimes.IsEnabled(now)) && (isAuditingAvailable || r.AuditRequired == false);

                    // rights
                    List<AuthorizationRight> outRights = new List<AuthorizationRight>();
                    foreach (Right right in GetRights(r))
                    {
                        try
                        {
                            string application = null;
                            List<string> path = null;
                            string arguments = null;
                            bool caseSensitive = false;
                            List<AuthorizationCriteria> appCriteria = new List<AuthorizationCriteria>();
                            RightType rType;

                            if (right is ApplicationRight)
                            {
                                ApplicationRight appRight = (ApplicationRight)right;
                                rType = RightType.Application;
                                application = appRight.Application;
                                path = appRight.Path;
                                arguments = appRight.Arguments;
                                caseSensitive = appRight.MatchCase;

                                // Filter and source criteria are parsed separately and null
                                // entries are dropped. They are paired by position only when their
                                // counts match, so two filters with two sources give two criteria,
                                // while two filters with one source give none.
                                var appFilters = ExpressionParser.GetCriteriaList(appRight.ApplicationFilter,
                                    dict => new { Prop = dict }).Where(i => i.Prop != null).ToArray();
                                var appSources = ExpressionParser.GetCriteriaList(appRight.ApplicationSource,
                                    dict => new { Prop = dict }).Where(i => i.Prop != null).ToArray();
                                if (appFilters.Length == appSources.Length)
                                {
                                    for (int j = 0; j < appFilters.Length; j++)
                                    {
                                        appCriteria.Add(
                                            ApplicationHelper.CreateAuthorizationCriteria(right.RightReference,
                                                appFilters[j].Prop, appSources[j].Prop));
                                    }
                                }
                            }
                            else if (right is DesktopRight)
                            {
                                rType = RightType.Desktop;
                            }
                            else if (right is NetworkRight)
                            {
                                rType = RightType.Network;
                            }
                            else
                            {
                                throw new Exception(SafeFormat.Format("Don't know about right type {0}", right.GetType()));
                            }

                            // figure out the elevated account info
                            ElevatedAccountType accountType;
                            List<string> additionalGroups;
                            string serviceAccount;

                            // For a self account, each additional group becomes a display name.
                            // Built-in groups use the resource format, other groups are resolved
                            // by lookup, and an empty or failed lookup falls back to the SID
                            // string.
                            if (right.ElevatedAccount is ElevatedSelfAccount)
                            {
                                accountType = ElevatedAccountType.Self;
                                additionalGroups = new List<string>();
                                foreach (SerializableSid sid in ((ElevatedSelfAccount)right.ElevatedAccount).AdditionalGroups)
                                {
                                    SecurityIdentifier groupSid = (SecurityIdentifier)sid;
                                    string builtInGroupName;
                                    if (BuiltInGroup.TryGetValue(groupSid, out builtInGroupName))
                                    {
                                        additionalGroups.Add(SafeFormat.Format(Zalmevik.DirectAuthorize.Agent.Service.Properties.Resources.BuiltInGroupFormat, builtInGroupName));
                                    }
                                    else
                                    {
                                        try
                                        {
                                            string name = LookupAccountSid(groupSid).ToString();
                                            additionalGroups.Add(String.IsNullOrEmpty(name) ? groupSid.ToString() : name);
                                        }
                                        catch (Exception)
                                        {
                                            // can happen if we are removing groups that we don't have the right to view
                                            additionalGroups.Add(groupSid.ToString());
                                        }
                                    }
                                }
                                serviceAccount = null;
                            }
                            else
                            {
                                // Any elevated account that is not a self account is cast to a
                                // service account. An account of a third kind would throw here and
                                // be logged by the catch, which drops that right.
                                accountType = ElevatedAccountType.Service;
                                additionalGroups = null;
                                SecurityIdentifier serviceAccountSid = (SecurityIdentifier)((ElevatedServiceAccount)right.ElevatedAccount).Sid;
                                try
                                {
                                    serviceAccount = LookupAccountSid(serviceAccountSid).ToString();
                                }
                                catch (Exception)
                                {
                                    serviceAccount = serviceAccountSid.ToString();
                                }
                            }

                            // network rights are not listed for local accounts
                            if (!(rType == RightType.Network && sidIsLocalAccount))
                            {
                                outRights.Add(new AuthorizationRight()
                                {
                                    RightReference = right.RightReference,
                                    RightType = rType,
                                    Description = right.Description,
                                    Priority = right.Priority,
                                    CanonicalName = right.CanonicalName,
                                    AccountType = accountType,
                                    AdditionalGroups = additionalGroups,
                                    ServiceAccount = serviceAccount,
                                    ApplicationCriteria = appCriteria,
                                    Application = application,
                                    Path = path,
                                    Arguments = arguments,
                                    MatchCase = caseSensitive,
                                    AuthRequired = right.AuthRequired,
                                });
                            }

                        }
                        catch (Exception ex)
                        {
                            // because parameter checking, Exception can only come from bugs
                            Log.Verbose("Problem getting details of right {0}: {1}", right, ex);
                        }
                    } // end of right foreach

                    outRoles.Add(new AuthorizationRole()
                    {
                        RoleReference = r.RoleReference,
                        Description = r.Description,
                        CanonicalName = r.CanonicalName,
                        IsActive = isActive,
                        LogonType = r.PermittedLogonTypes,
                        AuditRequested = r.AuditRequested,
                        AuditRequired = r.AuditRequired,
                        RescueRight = r.RescueRight,
                        AvailableHours = r.AvailableTimes,
                        Rights = outRights,
                        MfaRequired = r.MfaRequired,
                        CustomAttributesString = r.CustomAttributesString,
                    });
                }
                catch (Exception ex)
                {
                    // because parameter checking, Exception can only come from bugs
                    Log.Verbose("Problem getting details of role {0}: {1}", r, ex);
                }
            } // end of role foreach

            // adjust summaries for lack of audit facility
            if (!isAuditingAvailable)
            {
                if (consoleAuditRequired)
                    permittedLogonTypes &= ~LogonType.Console;
                if (remoteAuditRequired)
                    permittedLogonTypes &= ~LogonType.Remote;
                if (psRemoteAuditRequired)
                    permittedLogonTypes &= ~LogonType.PowerShellRemote;
            }

            info = new AuthorizationRoleInfo()
            {
                EffectiveRoles = new List<AuthorizationEffectiveRole>(effectiveRoles.Values),
                PermittedLogonTypes = permittedLogonTypes,
                ConsoleAuditRequested = consoleAuditRequested,
                ConsoleAuditRequired = consoleAuditRequired,
                RemoteAuditRequested = remoteAuditRequested,
                RemoteAuditRequired = remoteAuditRequired,
                PsRemoteAuditRequested = psRemoteAuditRequested,
                PsRemoteAuditRequired = psRemoteAuditRequired,
                RescueRight = rescueRight,
                Assignments = assignments,
                Roles = outRoles
            };

            return info;
        }

        /// <summary>
        /// Produces what is needed to start an application elevated: the access token info and
        /// groups from the chosen right, the elevated account, the audit flag and the associated
        /// command. Role membership is verified before any token info is created, so a check that
        /// fails throws and no token is produced.
        /// </summary>
        public void GetRunAsAccessTokenInfo(SecurityIdentifier userSid, string application, string arguments, Right bestRight, RoleReference roleReference, IEnumerable<RoleReference> networkRoleReferences, bool isAuditingAvailable, out AccessTokenInfo accessTokenInfo, out List<SidAndAttributes> groups, out ElevatedAccount elevatedAccount, out bool shouldAuditOut, out string associateApplication, out string associateArguments, out bool useDefaultStartIn)
        {
            if (userSid == null)
                throw new ArgumentNullException("userSid");

            // The application is validated before the disposal check. A bad application fails even
            // on a disposed provider.
            VerifyApplication(application);
            ThrowIfDisposed();

            Log.Verbose("Getting access token for {0} to run '{1}' with role '{2}'", userSid, application, roleReference);
            Dictionary<SerializableSid, RoleAssignmentList> roleAssignments;

            lock (m_zoneMutex)
            {
                roleAssignments = m_localRoleAssignments;
            }

            bool shouldAudit = false;

            // Resolves the command actually launched for the application and its arguments. The
            // start-in choice is based on that resolved command, not on the original input.
            ApplicationHelper.GetAssociateCommand(application, arguments, out associateApplication, out associateArguments);
            useDefaultStartIn = ApplicationHelper.IsDefaultStartIn(associateApplication, associateArguments);

            // rights are optional, to allow connection to DA server
            if (roleReference != null)
            {

                // Throws unless the user holds this role locally. The role's rights are only
                // consulted after that.
                VerifyLocalUserRoles(roleAssignments, userSid, new RoleReference[] { roleReference }, isAuditingAvailable);
                RoleDefinition roleDef = GetRoleDefinition(roleReference);
                if (bestRight == null)
                {
                    IList<FilterDefinition> filtersMatched;
                    // When the caller supplies no right, the best application right in the role is
                    // chosen from both the original and the associated command. If no right
                    // matches, the exception below refuses the launch.
                    bestRight = GetBestApplicationRightInRole(roleDef, application, arguments, associateApplication, associateArguments, out filtersMatched);
                }
                if (bestRight == null)
                    throw new Exception(SafeFormat.Format("Role {0} doesn't permit executing application '{1}'", roleReference, application));
                shouldAudit = roleDef.AuditRequested | roleDef.AuditRequired;
            }
            else
            {
                // Without a role, a plain right is used that runs as the user with no extra groups
                // and no audit, so a connection can be made without any role.
                bestRight = new ApplicationRight() { ElevatedAccount = new ElevatedSelfAccount() { AdditionalGroupList = new List<SerializableSid>() } };
                shouldAudit = false;
            }

            // network roles are optional
            if (networkRoleReferences != null)
            {
                // Network roles must all be held, or this call throws. Their audit flags are
                // checked only while shouldAudit is still false, and the loop stops at the first
                // role asking for audit.
                VerifyNetworkUserRoles(roleAssignments, userSid, networkRoleReferences, isAuditingAvailable);
                if (!shouldAudit)
                {
                    foreach (RoleReference networkRoleReference in networkRoleReferences)
                    {
                        RoleDefinition roleDef = GetRoleDefinition(networkRoleReference);
                        shouldAudit |= (roleDef.AuditRequested | roleDef.AuditRequired);
                        if (shouldAudit)
                            break;
                    }
                }
            }

            Log.Verbose("Using right '{0}'", bestRight.RightReference);
            elevatedAccount = bestRight.ElevatedAccount;
            shouldAuditOut = shouldAudit;

            // finally, when everything else is done, pass the utilities their parameters
            CreateAccessTokenInfo(userSid, bestRight, out accessTokenInfo, out groups);
        }
    }
}
