/*
 * Helpers for the role provider that decide which roles and rights apply to a running process,
 * pick the best right by priority, and keep connector and tenant state in step. GetMatchingRoles
 * and GetBestApplicationRightInRole each create one PropertiesCache per call; it gathers the
 * criterion names used by each right's filter, fetches the process properties once, and then runs
 * the static IsApplicationMatch against each candidate property set. For priority, a lower
 * Priority number wins. The partial class also handles file replacement, disposal of its cached
 * stores, and saving and reading a user-typed UPN keyed by SID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Common;
using System.DirectoryServices;
using Zalmevik.DirectAuthorize.Mfa;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public partial class MemoryRoleProvider:IRoleProvider, IDisposable
    {
        /// <summary>
        /// Holds the connector list together with a status dictionary keyed by connector Guid.
        /// Assign through Connectors so that both, and the current tenant URL, are refreshed
        /// together.
        /// </summary>
        private class ConnectorsData
        {
            private Dictionary<Guid, ConnectorStatus> m_connectorsStatus;
            private List<Connector> m_connectors;

            /// <summary>
            /// The property has to be synchronized with ConnectorStatus, setting it updates ConnectorStatus as well.
            /// </summary>
            public List<Connector> Connectors
            {
                get
                {
                    return m_connectors;
                }
                set
                {
                    m_connectors = value;
                    Dictionary<Guid, ConnectorStatus> connectorStatuses = null;
                    if (value != null)
                    {
                        // Connectors with the same Guid overwrite each other through the indexer,
                        // so the last one wins. A null list leaves ConnectorStatus null, not
                        // empty.
                        connectorStatuses = new Dictionary<Guid, ConnectorStatus>(value.Count);
                        foreach (var connector in value)
                        {
                            connectorStatuses[connector.Guid] = new ConnectorStatus(connector);
                        }
                    }
                    m_connectorsStatus = connectorStatuses;

                    IEnumerable<string> tenantUrls;
                    // Candidate URLs come from the connectors only when all of them share one
                    // TenantId, one URL per connector. A null, empty or mixed-tenant list gives a
                    // single null candidate.
                    if (value != null && value.Any() && value.Select(c => c.TenantId).Distinct().Count() == 1)
                    {
                        tenantUrls = value.Select(c => c.Tenant.OriginalString);
                    }
                    else
                    {
                        tenantUrls = new List<string>() {null};
                    }

                    // CurrentTenantUrl is changed only when its value is not among the candidates.
                    // For example, if it already equals the second connector's URL it stays;
                    // otherwise it becomes the first candidate, which is null for an empty or
                    // mixed list.
                    if (!tenantUrls.Any(url => url == AgentSettings.CurrentTenantUrl))
                    {
                        AgentSettings.CurrentTenantUrl = tenantUrls.FirstOrDefault();
                    }
                }
            }

            public Dictionary<Guid, ConnectorStatus> ConnectorStatus
            {
                get
                {
                    return m_connectorsStatus;
                }
            }

            public Tenant Tenant
            {
                get
                {
                    // Computed on every read from the current list, so each call builds a new
                    // Tenant, or returns null.
                    return GetTenant(m_connectors);
                }
            }

            /// <summary>
            /// Clears the fields directly and bypasses the Connectors setter, so
            /// AgentSettings.CurrentTenantUrl is left as it was.
            /// </summary>
            public void Reset()
            {
                m_connectors = null;
                m_connectorsStatus = null;
            }

            public static Tenant GetTenant(List<Connector> connectors)
            {
                Tenant tenant = null;
                // Uses the same single-tenant rule as the setter. With two connectors on tenants A
                // and B, Distinct().Count() is 2 and the result is null.
                if (connectors != null && connectors.Any() && connectors.Select(c => c.TenantId).Distinct().Count() == 1)
                {
                    tenant = new Tenant(connectors.First().TenantId);
                }
                return tenant;
            }
        }

        /// <summary>
        /// Accumulates criterion names across calls and keeps the fetched property sets, so
        /// repeated rights for one process fetch only properties not yet requested.
        /// </summary>
        private class PropertiesCache
        {
            HashSet<string> criteria;
            Dictionary<string, Dictionary<string, object>> possibleProperties;

            public PropertiesCache()
            {
                criteria = new HashSet<string>();
                possibleProperties = null;
            }

            /// <summary>
            /// This function will cache application properties for the same process, both target and associate application.
            /// NOTE: User should create a new Property cache for different process.
            /// </summary>
            public bool IsApplicationMatch(string application, string arguments, string associateApplication, string associateArguments, ApplicationRight right, out IList<FilterDefinition> matchedfilters)
            {
                matchedfilters = null;

                List<string> newCriteria = new List<string>();
                // The selector turns each parsed dictionary into its key list, and SelectMany
                // flattens these into criterion names. A name goes into newCriteria only the first
                // time it is seen.
                foreach (var criterion in ExpressionParser.GetCriteriaList(right.ApplicationFilter, dict => dict.Keys.ToList()).SelectMany(list => list))
                {
                    if (!criteria.Contains(criterion))
                    {
                        newCriteria.Add(criterion);
                        criteria.Add(criterion);
                    }
                }
                // The first call fetches even when newCriteria is empty. Later calls go back to
                // ApplicationHelper only when this right introduced names not requested before.
                if (possibleProperties == null)
                {
                    possibleProperties = ApplicationHelper.GetApplicationProperties(application, arguments, associateApplication, associateArguments, newCriteria);
                }
                else if (newCriteria.Any())
                {
                    ApplicationHelper.UpdateApplicationProperties(application, arguments, associateApplication, associateArguments, newCriteria, possibleProperties);
                }
                // Each possible property set is tried in turn, and the first that matches ends the
                // search. If possibleProperties has no values, matchedfilters stays null.
                foreach (var properties in possibleProperties.Values)
                {
                    if (MemoryRoleProvider.IsApplicationMatch(application, arguments, associateApplication, associateArguments, properties, right, out matchedfilters))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        static readonly TimeSpan MfaRequiredForLogonCacheLifeTime = TimeSpan.FromMinutes(30);

        #region Private Members

        /// <summary>
        /// Checks three stages in order: the application path, then the arguments, then the filter
        /// expression. A stage runs only when the right defines it, the first mismatch returns
        /// false, and a right with none defined matches everything. Paths and arguments are
        /// compared against associateApplication and associateArguments; target and targetArguments
        /// are only logged.
        /// </summary>
        private static bool IsApplicationMatch(string target, string targetArguments, string associateApplication, string associateArguments, Dictionary<string, object> properties, ApplicationRight right, out IList<FilterDefinition> matchedfilters )
        {
            Log.Verbose("Check if target '{0}' with arguments '{1}' match {2}", target, targetArguments ?? "<none>", right);
            Log.Verbose("Associated application '{0}', arguments '{1}'", associateApplication, associateArguments ?? "<none>");

            matchedfilters = new List<FilterDefinition>();
            // The target and its arguments should match the filter.
            if (!string.IsNullOrEmpty(right.Application))
            {
                // Path.IsPathRooted and Path.Combine may throw ArgumentException for paths with
                // invalid characters, which the handler below turns into a mismatch.
                try
                {
                    // path of application is rooted
                    if (Path.IsPathRooted(right.Application))
                    {
                        Log.Verbose("Right has rooted path");

                        // If the process is not the right one, skip it.
                        if (!string.Equals(associateApplication, right.Application, StringComparison.OrdinalIgnoreCase))
                        {
                            Log.Verbose("Application doesn't match");
                            return false;
                        }
                    }
                    else
                    {
                        // A relative application name is joined to each root in right.Path and
                        // compared without case. For example, root "C:\Tools" and "app.exe" must
                        // equal "C:\Tools\app.exe". The exception for a null Path is not an
                        // ArgumentException, so it leaves this method.
                        bool applicationMatch = false;
                        // Right object is not right if the path is not defined.
                        if (right.Path == null)
                            throw new Exception(SafeFormat.Format("Invalid application right: {0}", right));

                        // If the process is not the right one, skip it.
                        foreach (string tempRoot in right.Path)
                        {
                            var testpath = Path.Combine(tempRoot, right.Application);
                            Log.Verbose("Checking if application '{0}' matches '{1}'", associateApplication, testpath);

                            if (testpath.Equals(associateApplication, StringComparison.OrdinalIgnoreCase))
                            {
                                Log.Verbose("Application '{0}' matches '{1}'", associateApplication, testpath);
                                applicationMatch = true;
                                break;
                            }
                        }
                        if (!applicationMatch)
                        {
                            Log.Verbose("Application doesn't match");
                            return false;
                        }
                    }
                }
                catch (ArgumentException) // unlikely
                {
                    Log.Error("Invalid argument found in right: {0}", right);
                    return false;
                }
            }

            // If arguments are defined, just simply compare the strings.
            if (right.Arguments != null)
            {
                // Null actual arguments count as empty, and both sides are trimmed before
                // comparing. For example, a right of " /s" matches an actual "/s ", and MatchCase
                // chooses ordinal or case-insensitive comparison.
                if (!(associateArguments ?? string.Empty).Trim().Equals(right.Arguments.Trim(), (right.MatchCase) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                {
                    Log.Verbose("Arguments of '{0}' doesn't match right arguments of '{1}'", associateArguments, right.Arguments);
                    return false;
                }
            }

            // Calculate ApplicationFilter.
            if (!string.IsNullOrEmpty(right.ApplicationFilter))
            {
                // Parses the filter into FilterDefinitions, then turns each definition with a Path
                // into one clone per expanded path.
                try
                {
                    // Parse expression.
                    IList<FilterDefinition> list = ExpressionParser.GetCriteriaList(right.ApplicationFilter, ApplicationHelper.CreateFilterDefinition);
                    // Expand the paths defined in the parse result.
                    var expandedList = new List<FilterDefinition>();
                    foreach (var item in list)
                    {
                        if (item.Path == null)
                        {
                            expandedList.Add(item);
                            continue;
                        }

                        var ps = PathUtilities.ExpandPath(item.Path);
                        foreach (var path in ps)
                        {
                            var t = item.Clone();
                            // Trailing backslashes are trimmed so expanded folders compare in one
                            // form. A definition whose path expands to two folders yields two
                            // entries.
                            t.Path = path.TrimEnd('\\');
                            expandedList.Add(t);
                        }
                    }
                    
                    // Loop each expanded criteria list to evaluate if it matches properties.
                    foreach (var item in expandedList)
                    {
                        // Each definition is evaluated on its own, so the filter passes if any
                        // single one matches. Every matching definition is collected, not just the
                        // first.
                        var l = new List<FilterDefinition>() { item };
                        // If one of the criteria doesn't match, try the next criteria.
                        if (ApplicationHelper.Evaluate(l, properties))
                        {
                            // keep matched filters in a list, main scenario is generate AccessName for report
                            matchedfilters.Add(item);
                        }
                    }

                    if(matchedfilters.Count > 0)
                    {
                        return true;
                    }

                    Log.Verbose("Target '{0}' with arguments '{1}' doesn't match the filter.", target, targetArguments);
                    return false;
                }
                // Here we catch all exceptions that may occur when parsing Filter string.
                // All exceptions will cause filter mismatch and contribute to failed authorization in ApplicationRight.Check.
                catch (InvalidOperationException ex)
                {
                    // Only these three exception types become a mismatch; other exceptions
                    // propagate to the caller.
                    Log.Verbose("Invalid operation, not going to match - {0}: {1}", right.ApplicationFilter, ex);
                    return false;
                }
                catch (NotSupportedException ex)
                {
                    Log.Verbose("Filter is not supported, not going to match - {0}: {1}", right.ApplicationFilter, ex);
                    return false;
                }
                catch (ApplicationException ex)
                {
                    Log.Verbose("Parse filter error, not going to match - {0}: {1}", right.ApplicationFilter, ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An assignment is active when the current UTC time lies within its start and end times,
        /// and a null bound is open. Both checks always run, so a window that is both unstarted and
        /// expired logs twice. For example, a null start with an end of yesterday is inactive.
        /// </summary>
        private static bool IsAssignmentActive(RoleAssignment roleAssignment, bool log)
        {
            bool active = true;
            DateTime now = DateTime.UtcNow; 
            if (roleAssignment.StartTime != null && roleAssignment.StartTime > now)
            {
                if (log)
                    Log.Verbose("Skipping role assignment because the current time is before the start time of the assignment: {0}",
                        roleAssignment.StartTime.Value.ToLocalTime());
                active = false;
            }
            if (roleAssignment.EndTime != null && roleAssignment.EndTime < now)
            {
                if (log)
                    Log.Verbose("Skipping role assignment because the current time is after the end time of the assignment: {0}",
                        roleAssignment.EndTime.Value.ToLocalTime());
                active = false;
            }
            return active;
        }

        /// <summary>
        /// A lazy iterator, so the cache is created when enumeration starts and is shared by every
        /// role for this one process. A role is yielded if any right is a DesktopRight, which needs
        /// no matching, or an ApplicationRight that matches. FirstOrDefault stops at the first
        /// qualifying right.
        /// </summary>
        private IEnumerable<RoleDefinition> GetMatchingRoles(IEnumerable<RoleDefinition> roleDefinitions, string application, string arguments, string associateApplication, string associateArguments)
        {
            PropertiesCache cache = new PropertiesCache();
            foreach (var roleDefinition in roleDefinitions)
            {
                IList<FilterDefinition> matchedfilters; // we don't care of the list here.
                Right right = GetRights(roleDefinition).Where(r => r is DesktopRight || (r is ApplicationRight &&
                                cache.IsApplicationMatch(application, arguments, associateApplication, associateArguments, r as ApplicationRight, out matchedfilters)))
                        .FirstOrDefault();
                if (right != null)
                {
                    yield return roleDefinition;
                }
            }
        }

        /// <summary>
        /// Keeps the matching application right with the lowest Priority. Rights whose number is
        /// not lower than the current best are skipped without matching. For example, with
        /// priorities 5, 3, 3 where 5 matches, the first 3 is evaluated and the second is skipped.
        /// </summary>
        private Right GetBestApplicationRightInRole(RoleDefinition roleDefinition, string application, string arguments, string associateApplication, string associateArguments,  out IList<FilterDefinition> matchedfilters)
        {
            Right applicationRight = null;
            matchedfilters = null;

            PropertiesCache cache = new PropertiesCache();
            foreach (ApplicationRight right in GetRights(roleDefinition).OfType<ApplicationRight>())
            {
                // If the found Application Right has a smaller or equal priority number, skip the checking.
                if (applicationRight != null && right.Priority >= applicationRight.Priority)
                    continue;

                if (cache.IsApplicationMatch(application, arguments, associateApplication, associateArguments, right, out matchedfilters))
                {
                    applicationRight = right;
                }
            }

            // The fallback passes true, so desktop rights of any elevated account qualify here,
            // not only self-elevated ones.
            if (applicationRight == null)
            {
                // Otherwise, the computed right is not matched, see if a desktop right is defined.
                applicationRight = GetBestDesktopRightInRole(roleDefinition, true);
            }

            return applicationRight;

        }

        /// <summary>
        /// Get the most suitable desktop right from the role according to priority.
        /// </summary>
        /// <param name="roleDefinition">The role to calculate.</param>
        /// <returns>The most suitable desktop right.</returns>
        private DesktopRight GetBestDesktopRightInRole(RoleDefinition roleDefinition)
        {
            // Considers only desktop rights whose ElevatedAccount is an ElevatedSelfAccount.
            return GetBestDesktopRightInRole(roleDefinition, false);
        }

        private DesktopRight GetBestDesktopRightInRole(RoleDefinition roleDefinition, bool includeServiceAccount)
        {
            DesktopRight bestDesktopRight = null;
            // The strict less-than keeps the first right seen among equal priorities. It returns
            // null when no right qualifies.
            int minPriority = int.MaxValue;
            foreach (Right right in GetRights(roleDefinition))
            {
                if(right is DesktopRight && // Step 1 - select desktop login right
                (includeServiceAccount || right.ElevatedAccount is ElevatedSelfAccount) && // Step 2 - select the self elevated rights
                right.Priority < minPriority) // Step 3 - select the desktop right with the highest priority.
                {
                    minPriority = right.Priority;
                    bestDesktopRight = (DesktopRight)right;
                }
            }
            return bestDesktopRight;
        }

        /// <summary>
        /// Uses the same lowest-number rule as the desktop search, restricted to NetworkRight, with
        /// ties keeping the first right seen.
        /// </summary>
        private NetworkRight GetBestNetworkRightInRole(RoleDefinition roleDefinition)
        {
            NetworkRight bestNetworkRight = null;
            int minPriority = int.MaxValue;
            foreach (Right right in GetRights(roleDefinition))
            {
                if(right is NetworkRight &&
                    right.Priority < minPriority) // select the network right with the highest priority.
                {
                    minPriority = right.Priority;
                    bestNetworkRight = (NetworkRight)right;
                }
            }
            return bestNetworkRight;
        }

        /// <summary>
        /// A missing or unnamed source means the destination is deleted. Otherwise an existing
        /// destination is replaced in place with no backup file (null third argument), and an
        /// absent destination is filled by moving the source.
        /// </summary>
        private static void ReplaceFile(string sourceFileName, string destinationFileName)
        {
            if (string.IsNullOrEmpty(sourceFileName) || !File.Exists(sourceFileName))
            {
                // delete existing file instead of replacing if source is null or not exist
                File.Delete(destinationFileName);
                return;
            }

            if (File.Exists(destinationFileName))
            {
                File.Replace(sourceFileName, destinationFileName, null);
                return;
            }

            File.Move(sourceFileName, destinationFileName);
        }

        /// <summary>
        /// Throws ObjectDisposedException once Dispose has set m_disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (m_disposed)
                throw new ObjectDisposedException("MemoryRoleProvider");
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed stores are disposed and nulled only when disposing is true; the finalizer path
        /// only sets the flag. The m_disposed check makes repeated calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Release managed resources.
                    if (m_accessTokenInfo != null)
                    {
                        m_accessTokenInfo.Dispose();
                        m_accessTokenInfo = null;
                    }
                    if (m_sids != null)
                    {
                        m_sids.Dispose();
                        m_sids = null;
                    }
                    if (m_names != null)
                    {
                        m_names.Dispose();
                        m_names = null;
                    }
                    if (m_assignees != null)
                    {
                        m_assignees.Dispose();
                        m_assignees = null;
                    }
                    if (m_roleAssignments != null)
                    {
                        m_roleAssignments.Dispose();
                        m_roleAssignments = null;
                    }
                    if (m_roleDefinitions != null)
                    {
                        m_roleDefinitions.Dispose();
                        m_roleDefinitions = null;
                    }
                    if (m_rights != null)
                    {
                        m_rights.Dispose();
                        m_rights = null;
                    }
                    if (m_UserExplicitUPN != null)
                    {
                        m_UserExplicitUPN.Dispose();
                        m_UserExplicitUPN = null;
                    }
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Passes false so that finalization does not touch the managed stores, which may already
        /// have been finalized.
        /// </summary>
        ~MemoryRoleProvider()
        {
            Dispose(false);
        }

        /// <summary>
        /// The key is the SID string upper-cased, the same form GetExplicitUpn looks up, so
        /// differently cased SIDs map to one entry. When the store is null nothing is saved.
        /// Failures are logged as warnings and not rethrown.
        /// </summary>
        public void UpdateExplicitUpn(SerializableSid sid, string upnName)
        {
            try
            {
                UserExplicitUPN item = new UserExplicitUPN();
                item.Sid = sid.ToString().ToUpper();
                item.ExplicitUPNName = upnName;
                if (m_UserExplicitUPN != null)
                    m_UserExplicitUPN.SetValueIfUnlocked(sid.ToString().ToUpper(), item);
            }
            catch(Exception e)
            {
                Log.Warning("Failed to create cache file of user typed upn: {0}", e);
            }
        }

        /// <summary>
        /// Returns null when there is no entry, the stored name is null or empty, or any exception
        /// occurs; exceptions are logged with the upper-cased SID.
        /// </summary>
        public string GetExplicitUpn(SerializableSid sid)
        {
            UserExplicitUPN item = null;
            string sidName = sid.ToString().ToUpper();
            try
            {
                if (m_UserExplicitUPN.TryGetValue(sidName, out item))
                {
                    if ((item != null) && (!string.IsNullOrEmpty(item.ExplicitUPNName)))
                    {
                        return item.ExplicitUPNName;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("User typed UPN name not found '{0}' : {1}", sidName, e);
            }
            return null;

        }
        #endregion
    }
}
