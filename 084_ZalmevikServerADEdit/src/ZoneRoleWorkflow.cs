/*
 * Implements IZoneRoleWorkflow over Active Directory: it lists hierarchical zones and their roles,
 * finds a role by a "role/zone" name, creates computer-scoped role assignments, purges expired
 * ones and reports whether computers are zone joined. Each public method builds a fresh Cims
 * connection from the incoming Connection through OpenConnection and then queries through the
 * library searchers. Assignments created here get a Source=CPS entry crammed into their
 * adminDescription attribute. DeleteComputerExpiredAssignments deletes only expired assignments
 * that carry that entry. FindSingleComputer is the shared computer lookup; GetZoneStatus turns its
 * exceptions into ZoneStatus values, while GetComputerZoneDn and CreateAssignmentWithDN let them
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.DirectControl.API;
using Zalmevik.DirectControl.API.Dz;
using Zalmevik.DirectControl.API.Searcher;
using Zalmevik.DirectControl.Util.AD;
using Zalmevik.Garratia;
using Zalmevik.Dravonex.Core;
using Zalmevik.Server.Audit;
using Zalmevik.Server.Interface;
using Connection = Zalmevik.Server.Interface.Connection;
using log4net;
using System.Net;

namespace Zalmevik.Server.ADEdit
{
    /// <summary>
    /// Thrown only by FindSingleComputer when a name search returns more than one computer.
    /// GetZoneStatus catches this type on its own, apart from other errors, and maps it to
    /// UndeterminedNonUniqueResourceName.
    /// </summary>
    public class MultipleComputersFoundException : Exception
    {
        public MultipleComputersFoundException() : base()
        {
        }
        public MultipleComputersFoundException(string message) : base(message)
        {
        }
        public MultipleComputersFoundException(string message, Exception inner) : base(message, inner)
        {
        }
        protected MultipleComputersFoundException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
    public class ZoneRoleWorkflow : CloudOnlyRpcController, IZoneRoleWorkflow
    {
        /// <summary>
        /// Static, so one logger is shared by every instance of the workflow.
        /// </summary>
        private static ILog s_logger = LogManager.GetLogger("ZoneRoleWorkflow");
        private const string ATTR_admin_description = "adminDescription";
        private const string ATTR_object_sid = "objectSid";
        /// <summary>
        /// The key/value pair written into adminDescription by CreateAssignmentWithDN and matched
        /// exactly by DeleteComputerExpiredAssignments. Changing either constant leaves assignments
        /// tagged with the old values that the cleanup no longer removes.
        /// </summary>
        private const string ASSIGNMENT_SOURCE_CRAM_KEY = "Source";
        private const string ASSIGNMENT_SOURCE_CRAM_VALUE = "CPS";

        /// <summary>
        /// Returns the keys of hierarchical zones. The search is limited to the forest of
        /// conn.Domain only when a domain is given, and non-hierarchical zones are filtered out in
        /// memory after FindAll.
        /// </summary>
        public List<string> GetAllHierarchicalZones(Connection conn)
        {
            var connection = OpenConnection(conn);
            var zoneSearcher = ZoneSearcher.Create(connection.Session);
            if (!String.IsNullOrEmpty(conn.Domain))
            {
                zoneSearcher.InForest(conn.Domain);
            }

            var list = new List<string>();
            foreach (var zone in zoneSearcher.FindAll().Where(z => z.IsHierarchical))
            {
                list.Add(zone.Key);

            }

            return list;
        }

        /// <summary>
        /// Lists every role of the hierarchical zones whose key equals zoneKey. If there is no
        /// match or the zone is not hierarchical, the result is an empty list. GetZoneRoleType is
        /// called for each role, so each role costs one extra directory read unless its system
        /// rights already make it Mixed.
        /// </summary>
        public List<ZoneRole> GetAllRolesForZone(Connection conn, string zoneKey)
        {
            var connection = OpenConnection(conn);
            var zoneSearcher = ZoneSearcher.Create(connection.Session);

            zoneSearcher.KeyEquals(zoneKey);

            var roleSearcher = RoleSearcher.Create(connection.Session);

            var list = new List<ZoneRole>();
            foreach (var zone in zoneSearcher.FindAll().Where(z => z.IsHierarchical))
            {
                var zoneDn = GetZoneDN(zone);
                // Null for a root zone, so ParentZoneDn on each returned role is null in that
                // case.
                var parentZoneDN = TryGetParentZoneDN(zone);

                roleSearcher.InZone(zone);

                foreach (var role in roleSearcher.FindAll())
                {
                    ZoneRole zoneRole = new ZoneRole()
                    {
                        Name = role.Name,
                        Description = role.Description,
                        Type = GetZoneRoleType(connection, role),
                        ZoneDn = zoneDn,
                        ZoneDescription = zone.Description,
                        ParentZoneDn = parentZoneDN,
                    };
                    list.Add(zoneRole);
                }
            }

            return list;
        }

        /// <summary>
        /// Always throws; callers must use GetAllRolesForZone or GetRoleByQualifiedName.
        /// </summary>
        public List<ZoneRole> GetAllRoles(Connection conn)
        {
            throw new InvalidOperationException("GetAllRoles method has been deprecated");
        }

        /// <summary>
        /// Creates or extends a role assignment for assignment.Principal, taken as a trustee DN, on
        /// a single computer. ScopeType.Computer is the only scope handled. The role is resolved
        /// from RoleName inside the zone at RoleZoneDn. That lookup and OpenConnection run before
        /// the try block, so their errors propagate without an audit record.
        /// </summary>
        public void CreateAssignmentWithDN(Connection conn, RoleAssignment assignment)
        {
            s_logger.DebugFormat("CreateAssignment - conn = {0}, assignment = {1}", conn, assignment);

            // Prepare things to assign
            var cims = OpenConnection(conn);

            var role = FindRole(cims, assignment.RoleName, assignment.RoleZoneDn);
            // A null start time becomes DateTime.MinValue (no lower bound), and a null end time
            // becomes DateTime.MaxValue, so the assignment never expires.
            var startTime = assignment.StartTime ?? DateTime.MinValue;
            var endTime = assignment.EndTime ?? DateTime.MaxValue;
            var now = DateTime.UtcNow;
            var trusteeDn = assignment.Principal;

            // For audit information
            var auditInfo = new RoleAssignmentInfo(cims.UserName, TryGetUserSid(cims, cims.UserName), "N/A", role.Zone.FullName,
                $@"{role.Name}/{role.Zone.Name}", assignment.Principal, true);
            
            // From here on every outcome is audited: success after the new assignment is tagged,
            // or failure in the catch, which then rethrows.
            try
            {
                // Assignment
                IRoleAssignment roleAssignment;
                switch (assignment.ScopeType)
                {
                    case ScopeType.Computer:
                        // Find target computer
                        var computer = FindSingleComputer(cims, assignment.ScopeName);
                        int targetWorkflowVersion = computer.WorkflowVersion;
                        auditInfo.ResourceName = computer.Name;

                        // Windows computers, and Unix computers with workflow version 1 or higher,
                        // only get a sweep of expired CPS-tagged assignments and then always
                        // receive a new assignment. Older Unix targets instead look for a matching
                        // assignment to merge with.
                        s_logger.DebugFormat("Workflow version of target is {0}", targetWorkflowVersion);

                        // No need to do extra cleaning for workflow version 1 target because SetZoneComputerRoleAssignment has already done it for us.
                        if (computer.Type == ComputerType.Windows || (computer.Type == ComputerType.Unix && targetWorkflowVersion >= 1))
                        {
                            // Delete expired assignments
                            DeleteComputerExpiredAssignments(cims, computer);
                        }
                        else
                        {
                            // Find existing role assignments
                            var roleAssignmentSearcher = RoleAssignmentSearcher.Create(cims.Session);
                            // Matching means the same computer, the same trustee DN and the same
                            // role.
                            roleAssignmentSearcher.InComputer(computer);
                            roleAssignmentSearcher.AdTrusteeEquals(trusteeDn);
                            roleAssignmentSearcher.Role((Role)role);
                            var existingRoleAssignments = new List<IRoleAssignment>(roleAssignmentSearcher.FindAll());

                            s_logger.DebugFormat("CreateComputerAssignment - {0} existing assignments", existingRoleAssignments.Count);

                            // Remove expired assignments
                            var roleAssignmentsExpired = existingRoleAssignments.Where(roleAssignment => roleAssignment.EndTime < now).ToList();
                            s_logger.DebugFormat("Removing {0} expired assignments", roleAssignmentsExpired.Count);

                            // Expired here means EndTime strictly before now. Each expired match
                            // is deleted in AD and dropped from the local list, so the count below
                            // covers only unexpired ones.
                            foreach (var singleRoleAssignment in roleAssignmentsExpired)
                            {
                                singleRoleAssignment.Delete();
                                existingRoleAssignments.Remove(singleRoleAssignment);
                            }

                            // One unexpired match is widened in place instead of adding a second
                            // assignment. Two or more are refused.
                            if (existingRoleAssignments.Count > 0)
                            {
                                if (existingRoleAssignments.Count > 1)
                                {
                                    throw new Exception("Can't handle multiple existing unexpired assignments");
                                }

                                // Modify existing assignment
                                var existingRoleAssignment = existingRoleAssignments[0];

                                // A start time in the past counts as starting now, so two ranges
                                // that both began earlier compare as starting at the same moment.
                                var effectiveStartTime = MaxTime(startTime, now);
                                var existingEffectiveStartTime = MaxTime(existingRoleAssignment.StartTime, now);

                                s_logger.DebugFormat(
                                    "startTime = {0}, effectiveStartTime = {1}, endTime = {2}, existing: startTime = {3}, effectiveStartTime = {4}, endTime = {5}",
                                    startTime, effectiveStartTime, endTime,
                                    existingRoleAssignment.StartTime, existingEffectiveStartTime, existingRoleAssignment.EndTime);

                                // Refuses ranges that do not overlap. Example with now at hour 5
                                // and an existing assignment from hour 0 to hour 10: a request for
                                // hours 12 to 20 has an effective start of 12, which is after 10,
                                // so it throws. A request for hours 8 to 20 overlaps and passes.
                                if (effectiveStartTime > existingRoleAssignment.EndTime ||
                                    existingEffectiveStartTime > endTime)
                                {
                                    throw new Exception("Can't modify existing assignment");
                                }

                                // The new range is the union of both ranges. In the example, hours
                                // 8 to 20 merged with 0 to 10 gives 0 to 20.
                                var startTimeNew = MinTime(startTime, existingRoleAssignment.StartTime);
                                var endTimeNew = MaxTime(endTime, existingRoleAssignment.EndTime);

                                s_logger.DebugFormat("Modifying existing assignment");
                                existingRoleAssignment.StartTime = startTimeNew;
                                existingRoleAssignment.EndTime = endTimeNew;
                                existingRoleAssignment.Commit(false);
                                // Returning here skips the Source=CPS tagging and the success
                                // audit, so an extended assignment is neither tagged nor audited
                                // by this method.
                                return;
                            }

                            // Create new assignment

                            s_logger.DebugFormat("No existing assignments to worry about");
                        }

                        // Reached for every computer type that is not merged above. The fields are
                        // filled in and committed below.
                        roleAssignment = computer.AddRoleAssignment();
                        break;

                    default:
                        // Caught by the catch below, audited as a failure and rethrown.
                        throw new Exception($@"Unsupported scope type: {assignment.ScopeType}");
                }

                s_logger.DebugFormat("Creating new assignment");
                roleAssignment.TrusteeDn = trusteeDn;
                roleAssignment.Role = role;
                roleAssignment.StartTime = startTime;
                roleAssignment.EndTime = endTime;
                roleAssignment.Commit(false);

                // Add 'source=cps' to cram list of adminDescription
                var adEntryUrl = $@"LDAP://{ cims.Server }/<GUID={ roleAssignment.Id }>";
                // Runs after Commit and binds to the stored assignment object by its Id as a GUID,
                // using the caller's credentials. The tag makes the assignment eligible for
                // DeleteComputerExpiredAssignments once it expires.
                using (var adEntry = new DirectoryEntry(adEntryUrl, cims.UserName, cims.Password))
                {
                    CrammedAttributes.SetAttribute(adEntry, ATTR_admin_description, ASSIGNMENT_SOURCE_CRAM_KEY, ASSIGNMENT_SOURCE_CRAM_VALUE, true);
                }

                AuditorManager.Auditor.AuditTrailAddRoleAssignmentToComputerSuccess(auditInfo);
            }
            catch (Exception ex)
            {
                // The failure audit reuses the same info with Success cleared. The bare throw
                // keeps the original exception and its stack.
                auditInfo.Success = false;
                AuditorManager.Auditor.AuditTrailAddRoleAssignmentToComputerFailure(auditInfo, ex.Message);
                throw;
            }

        }

        public void CreateAssignment(Connection conn, RoleAssignment assignment)
        {
            // Always throws; CreateAssignmentWithDN is the supported path.
            throw new InvalidOperationException("CreateAssignment method has been deprecated");
        }

        /// <summary>
        /// Sweeps every computer whose zone domain equals conn.Domain and sums the deletions.
        /// Computers outside hierarchical zones are skipped. Per-assignment errors are caught
        /// inside DeleteComputerExpiredAssignments, so only connection or search errors escape from
        /// here.
        /// </summary>
        public long DeleteExpiredAssignments(Connection conn)
        {
            s_logger.DebugFormat("DeleteExpiredAssignments - conn = {0}", conn);

            // Get all hierarchical zone computers
            long n = 0;
            Cims cims = OpenConnection(conn);
            foreach (IComputer computer in ComputerSearcher.Create(cims.Session).ZoneDomainEquals(conn.Domain).FindAll())
            {
                var hierarchicalZoneComputer = computer as IHierarchicalZoneComputer;
                if (hierarchicalZoneComputer != null)
                {
                    n += DeleteComputerExpiredAssignments(cims, hierarchicalZoneComputer);
                }
            }
            return n;
        }

        /// <summary>
        /// Resolves a "role/zone" name such as "admins/prod" to role "admins" in zone "prod". It
        /// throws when the name is not exactly two parts or when the zone name matches more than
        /// one zone. It returns null when the zone or the role is not found.
        /// </summary>
        public ZoneRole GetRoleByQualifiedName(Connection conn, string qualifiedName)
        {
            if (conn == null)
            {
                throw new ArgumentNullException(nameof(GetRoleByQualifiedName) + ".conn");
            }
            if (string.IsNullOrEmpty(qualifiedName))
            {
                throw new ArgumentException(nameof(GetRoleByQualifiedName) + ".qualifiedName");
            }

            // RemoveEmptyEntries means "/admins/prod/" also splits into two parts, while "a/b/c"
            // gives three parts and is rejected below.
            string[] roleZonePair = qualifiedName.Split(new[]
			{
				'/'
			}, StringSplitOptions.RemoveEmptyEntries);

            if (roleZonePair.Length != 2)
            {
                throw new ArgumentException("Invalid qualified name format specified for role");
            }

            Cims connection = OpenConnection(conn);

            var zoneSearcher = ZoneSearcher.Create(connection.Session);

            if (!String.IsNullOrEmpty(conn.Domain))
            {
                zoneSearcher.InForest(conn.Domain);
            }

            zoneSearcher.NameEquals(roleZonePair[1]);
            var roleSearcher = RoleSearcher.Create(connection.Session);

            var zoneResults = zoneSearcher.FindAll();

            if (zoneResults.Count() > 1)
            {
                throw new ArgumentException($"Specified role qualified name {qualifiedName} is not unique " +
                                            $"in domain {conn.Domain??"<none>"}.");
            }

            var zone = zoneResults.FirstOrDefault();
            if (zone != null)
            {
                var zoneDn = GetZoneDN(zone);
                var parentZoneDn = TryGetParentZoneDN(zone);

                roleSearcher.InZone(zone);
                roleSearcher.NameEquals(roleZonePair[0]);

                var role = roleSearcher.FindOne();
                if (role != null)
                {
                    return new ZoneRole()
                    {
                        Name = role.Name,
                        Description = role.Description,
                        Type = GetZoneRoleType(connection, role),
                        ZoneDn = zoneDn,
                        ZoneDescription = zone.Description,
                        ParentZoneDn = parentZoneDn
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// The ZoneStatus enum value is returned as a long. Lookup failures come back as status
        /// values, not exceptions; only a failing OpenConnection can throw.
        /// </summary>
        public long GetZoneStatusForComputer(Connection conn, string fqdn)
        {
            s_logger.DebugFormat("conn = {0}, fqdn = '{1}'", conn, fqdn ?? "<none>");

            var cims = OpenConnection(conn);
            return (long) GetZoneStatus(cims, fqdn);
        }

        /// <summary>
        /// Returns one status per input name, in input order, over a single shared connection. A
        /// name that fails to resolve does not stop the loop, because GetZoneStatus catches its own
        /// errors.
        /// </summary>
        public List<long> GetZoneStatusForComputers(Connection conn, List<string> fqdnList)
        {
            Contract.IsNotNull(conn, nameof(conn));
            Contract.IsNotNull(fqdnList, nameof(fqdnList));

            s_logger.DebugFormat("conn = {0}, fqdnList.Count = '{1}'", conn, fqdnList.Count);

            var cims = OpenConnection(conn);

            var statusList = new List<long>();
            foreach (var fqdn in fqdnList)
            {
                var zoneStatus = GetZoneStatus(cims, fqdn);
                statusList.Add((long)zoneStatus);
            }

            return statusList;
        }

        /// <summary>
        /// Unlike GetZoneStatus, this surfaces every lookup failure as an exception, including
        /// MultipleComputersFoundException.
        /// </summary>
        public string GetComputerZoneDn(Connection conn, string fqdn)
        {
            s_logger.DebugFormat("conn = {0}, fqdn = '{1}'", conn, fqdn ?? "<none>");
            IPAddress unused;
            // IP addresses are refused because computers are matched by name. GetZoneStatus maps
            // the same case to UndeterminedMissingDNSHostname instead of throwing.
            if (IPAddress.TryParse(fqdn, out unused))
            {
                throw new Exception($"Specifying computer by IP is not supported");
            }
            var cims = OpenConnection(conn);

            try
            {
                var computer = FindSingleComputer(cims, fqdn);
                // The zone DN is read through the zone's ADSI interface as its distinguishedName
                // attribute.
                var zoneDn = (string)computer.Zone.AdsiInterface.Get("distinguishedName");
                s_logger.DebugFormat("Computer {0} is joined to {1}", fqdn, zoneDn);
                return zoneDn;
            }
            catch (Exception ex)
            {
                // The error is logged at debug level only, then rethrown unchanged.
                s_logger.DebugFormat("Unable to get zone DN for computer {0}: {1}", fqdn, ex);
                throw;
            }            
        }

        /// <summary>
        /// Turns one computer name into a ZoneStatus without throwing. For example, a null or empty
        /// fqdn is not an IP, so FindSingleComputer throws ArgumentException and the result is
        /// NotJoined.
        /// </summary>
        private ZoneStatus GetZoneStatus(Cims cims, string fqdn)
        {
            ZoneStatus status;
            try
            {
                // can't work out zone status of an IP address
                IPAddress address;
                if (IPAddress.TryParse(fqdn, out address))
                {
                    status = ZoneStatus.UndeterminedMissingDNSHostname;
                }
                else
                {
                    var computer = FindSingleComputer(cims, fqdn);
                    var zoneDn = (string)computer.Zone.AdsiInterface.Get("distinguishedName");
                    s_logger.DebugFormat("Computer {0} is joined to {1}", fqdn, zoneDn);
                    // An empty zone DN counts as not joined. Any lookup failure other than a
                    // duplicate match, including "not found", "disabled" or "orphan", is also
                    // reported as NotJoined.
                    status = string.IsNullOrEmpty(zoneDn) ? ZoneStatus.NotJoined : ZoneStatus.Joined;
                }
            }
            catch (MultipleComputersFoundException)
            {
                // This catch has to precede the general one; otherwise duplicate names would be
                // reported as NotJoined.
                status = ZoneStatus.UndeterminedNonUniqueResourceName;
            }
            catch (Exception ex)
            {
                status = ZoneStatus.NotJoined;
                s_logger.DebugFormat("Computer {0} isn't zone joined: {1}", fqdn, ex.Message);
            }
            return status;
        }

        /// <summary>
        /// For each assignment on the computer, it builds audit details first, then reads the
        /// adminDescription attribute of the assignment's AD object and decodes its crammed pairs.
        /// It deletes the assignment only if it carries Source=CPS and has expired. Untagged or
        /// unexpired assignments are left alone and not audited. A failure on one assignment is
        /// logged and audited, and the loop continues. Returns the number deleted.
        /// </summary>
        private static long DeleteComputerExpiredAssignments(Cims cims, IHierarchicalZoneComputer hierarchicalZoneComputer)
        {
            long numRemovedAssignments = 0;

            // Get all role assignments
            foreach (IRoleAssignment roleAssignment in hierarchicalZoneComputer.GetRoleAssignments())
            {
                var role = roleAssignment.Role;
                var zoneName = role?.Zone != null ? role.Zone.FullName : "<none>";
                var roleName = roleAssignment.IsRoleOrphaned ? "Orphan Role" : 
                    (role?.Zone != null ? $@"{role.Name}/{role.Zone.Name}" : "<none>");
                
                // For audit information
                var auditInfo = new RoleAssignmentInfo(cims.UserName, TryGetUserSid(cims, cims.UserName), hierarchicalZoneComputer.Name, zoneName, 
                    roleName, (TryGetUserPrincipalName(cims, roleAssignment.TrusteeDn) ?? roleAssignment.TrusteeDn), true);

                try
                {
                    // Get assignment source
                    var adEntryUrl = $@"LDAP://{ cims.Server }/<GUID={ roleAssignment.Id }>";
                    bool crammedSourceEqualsCPS = false;

                    using (DirectoryEntry adEntry = new DirectoryEntry(adEntryUrl, cims.UserName, cims.Password))
                    {
                        // adminDescription can hold several values, and each one is decoded into
                        // its own list of crammed pairs.
                        foreach (var rawCrammedAttribute in adEntry.Properties[ATTR_admin_description])
                        {
                            foreach (CrammedAttribute crammedAttribute in
                                CrammedAttribute.Decode(rawCrammedAttribute.ToString()))
                            {
                                // string.Equals is ordinal and case-sensitive, so "source=cps"
                                // would not count as tagged.
                                if (string.Equals(crammedAttribute.Name, ASSIGNMENT_SOURCE_CRAM_KEY) &&
                                    string.Equals(crammedAttribute.Value, ASSIGNMENT_SOURCE_CRAM_VALUE))
                                {
                                    crammedSourceEqualsCPS = true;
                                    break;
                                }
                            }

                            // Leaves the outer loop too once the tag is found.
                            if (crammedSourceEqualsCPS)
                            {
                                break;
                            }
                        }
                    }

                    // Delete it if it's expired
                    if (crammedSourceEqualsCPS && roleAssignment.EndTime <= DateTime.UtcNow)
                    {
                        // EndTime equal to the current UTC time already counts as expired here.
                        // CreateAssignmentWithDN uses a strict comparison instead.
                        s_logger.DebugFormat(
                            "Cleaning up role assignment for computer {0} that expired on {1} (UTC). Role name = {2} Trustee = {3}",
                            hierarchicalZoneComputer.Name, roleAssignment.EndTime, roleName, roleAssignment.TrusteeDn);

                        roleAssignment.Delete();
                        numRemovedAssignments++;

                        AuditorManager.Auditor.AuditTrailDeleteRoleAssignmentFromComputerSuccess(auditInfo);
                    }
                }
                catch (Exception ex)
                {
                    // Swallowed so that one bad assignment does not stop the sweep of the rest.
                    s_logger.Warn($"Failed to process role assignment {roleAssignment.Id}. {ex.Message}");

                    auditInfo.Success = false;
                    AuditorManager.Auditor.AuditTrailDeleteRoleAssignmentFromComputerFailure(auditInfo, ex.Message);
                }
            }

            return numRemovedAssignments;
        }

        /// <summary>
        /// Resolves a role by name inside the zone at zoneDn. Empty strings are rejected with
        /// ArgumentNullException just like nulls. A missing zone, a non-hierarchical zone or a
        /// missing role each throws with a message naming the zone DN.
        /// </summary>
        private static IRole FindRole(Cims cims, string roleName, string zoneDn)
        {
            if (cims == null)
            {
                throw new ArgumentNullException(nameof(cims));
            }
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentNullException(nameof(roleName));
            }
            if (string.IsNullOrEmpty(zoneDn))
            {
                throw new ArgumentNullException(nameof(zoneDn));
            }
            var zoneByPath = cims.GetZoneByPath($@"LDAP://{zoneDn}");
            if (zoneByPath == null)
            {
                throw new Exception($@"Unable to find zone '{zoneDn}'");
            }
            var hierarchicalZone = zoneByPath as IHierarchicalZone;
            if (hierarchicalZone == null)
            {
                throw new Exception($@"Type of zone isn't hierarchical '{zoneDn}'");
            }
            var role = hierarchicalZone.GetRole(roleName);
            if (role == null)
            {
                throw new Exception($@"Role '{roleName}' doesn't exist in zone '{zoneDn}'");
            }
            return role;
        }

        private static DirectoryEntry FindUser(Cims cims, string name)
        {
            return DirectoryServices.FindUser(name, null, cims.GetConnection());
        }

        /// <summary>
        /// Converts the binary objectSid of the user found by name to its string SID form. Any
        /// failure is logged and yields null, so audit records carry a null SID instead of aborting
        /// the operation.
        /// </summary>
        private static string TryGetUserSid(Cims cims, string name)
        {
            try
            {
                using (var userDirectoryEntry = FindUser(cims, name))
                {
                    return (new SecurityIdentifier((byte[])userDirectoryEntry.Properties[ATTR_object_sid].Value, 0)).Value;
                }
            }
            catch (Exception ex)
            {
                s_logger.Warn($"Failed to retrieve sid for user {FormatUtils.NoneIfNullOrEmpty(name)}. { ex.Message }");
            }

            return null;
        }

        /// <summary>
        /// Returns null when the DN does not resolve to a User or the lookup throws.
        /// </summary>
        private static string TryGetUserPrincipalName(Cims cims, string userDN)
        {
            try
            {
                var user = cims.GetUserByPath(userDN) as User;
                if (user != null)
                {
                    return user.UserPrincipalName;
                }
            }
            catch (Exception ex)
            {
                s_logger.Warn($"Failed to retrieve UPN for user {FormatUtils.NoneIfNullOrEmpty(userDN)}. {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Classifies a role in two passes. System rights come first: zone admin rights mark it
        /// workstation, login rights mark it server, and both together return Mixed without reading
        /// AD. Otherwise operation names in msDS-OperationsForAzTask add flags by prefix. Example:
        /// Unix_Zone_Login plus an operation "CN=desktop-..." sets both flags and gives Mixed.
        /// </summary>
        private static ZoneRoleType GetZoneRoleType(Cims cims, Role role)
        {
            if (cims == null)
                throw new ArgumentNullException(nameof(GetZoneRoleType) + ".cims");

            if (role == null)
                throw new ArgumentNullException(nameof(GetZoneRoleType) + ".role");

            bool isServerRole = false;
            bool isWorkstationRole = false;

            // Rights
            if (role.SystemRights.HasFlag(SystemRight.Unix_Zone_Admin) ||
                role.SystemRights.HasFlag(SystemRight.Windows_Zone_Admin))
            {
                isWorkstationRole = true;
            }

            if (role.SystemRights.HasFlag(SystemRight.Unix_Zone_Login) ||
                role.SystemRights.HasFlag(SystemRight.Unix_Local_Login) ||
                role.SystemRights.HasFlag(SystemRight.Windows_Zone_Login) ||
                role.SystemRights.HasFlag(SystemRight.Windows_Local_Login))
            {
                isServerRole = true;
            }

            if (isServerRole && isWorkstationRole)
            {
                return ZoneRoleType.Mixed;
            }
            
            // Binds serverless when no server is set. No credentials are passed, so this entry
            // uses the process's own security context, unlike the other entries in this class.
            string roleUrl = string.IsNullOrEmpty(cims.Server) ?
                $@"LDAP://<GUID={role.Guid}>" :
                $@"LDAP://{cims.Server}/<GUID={role.Guid}>";

            using (DirectoryEntry roleDE = new DirectoryEntry(roleUrl))
            {
                foreach (var item in roleDE.Properties["msDS-OperationsForAzTask"])
                {
                    string operationsForAzTask = item as string;

                    if (!string.IsNullOrEmpty(operationsForAzTask))
                    {
                        if (operationsForAzTask.StartsWith("CN=desktop-", StringComparison.OrdinalIgnoreCase) ||
                            operationsForAzTask.StartsWith("CN=winapp-", StringComparison.OrdinalIgnoreCase) ||
                            operationsForAzTask.StartsWith("CN=net-", StringComparison.OrdinalIgnoreCase))
                        {
                            isWorkstationRole = true;
                        }
                        else if (operationsForAzTask.StartsWith("CN=pc-", StringComparison.OrdinalIgnoreCase) ||
                            operationsForAzTask.StartsWith("CN=pam-", StringComparison.OrdinalIgnoreCase))
                        {
                            isServerRole = true;
                        }
                    }

                    // Once both flags are set, the answer is Mixed, so the remaining values need
                    // not be read.
                    if (isServerRole && isWorkstationRole)
                    {
                        break;
                    }
                }
            }

            if (isServerRole && isWorkstationRole)
            {
                return ZoneRoleType.Mixed;
            }

            // Virtual role
            if (!isWorkstationRole && !isServerRole)
            {
                // With neither flag set, a role with no system rights and a visible right is
                // PamDelegation; any other such role is Mixed.
                if (role.SystemRights == SystemRight.None && role.HasVisibleRight)
                {
                    return ZoneRoleType.PamDelegation;
                }
                else
                {
                    return ZoneRoleType.Mixed;
                }
            }

            // Reached with exactly one flag set: workstation gives WorkstationRole, and server
            // only falls through to PamDelegation.
            if (isWorkstationRole)
            {
                return ZoneRoleType.WorkstationRole;
            }

            return ZoneRoleType.PamDelegation;
        }

        /// <summary>
        /// Only a concrete Zone that is hierarchical and has a parent yields a DN; any other zone
        /// gives null.
        /// </summary>
        private static string TryGetParentZoneDN(IZone zone)
        {
            var hierarchicalZone = zone as Zone;

            if (hierarchicalZone != null && hierarchicalZone.IsHierarchical && hierarchicalZone.Parent != null)
            {
                // Takes the first value of distinguishedName from the parent's directory entry.
                return (string)hierarchicalZone.Parent.GetDirectoryEntry().Properties["distinguishedName"][0];
            }

            return null;
        }

        /// <summary>
        /// Null for a null zone; otherwise the first distinguishedName value of the zone's entry.
        /// </summary>
        private static string GetZoneDN(IZone zone)
        {
            if (zone != null)
            {
                return (string)zone.GetDirectoryEntry().Properties["distinguishedName"][0];
            }
            return null;
        }

        /// <summary>
        /// On equal inputs either value is the same, so the tie returning date2 has no effect.
        /// </summary>
        private static DateTime MinTime(DateTime date1, DateTime date2)
        {
            return date1 < date2 ? date1 : date2;
        }

        private static DateTime MaxTime(DateTime date1, DateTime date2)
        {
            return date1 > date2 ? date1 : date2;
        }

        /// <summary>
        /// Looks up a computer by name and checks it in this order: unique match, found, in a
        /// hierarchical zone, not orphaned, and account not disabled. Duplicates throw
        /// MultipleComputersFoundException; every other failure throws a plain Exception with a
        /// message.
        /// </summary>
        private static IHierarchicalZoneComputer FindSingleComputer(Cims cims, string computerName)
        {
            if (cims == null)
            {
                throw new ArgumentNullException($"{nameof(FindSingleComputer)}.{nameof(cims)}");
            }
            if (string.IsNullOrEmpty(computerName))
            {
                throw new ArgumentException($"{nameof(FindSingleComputer)}.{nameof(computerName)}");
            }
            var searcher = ComputerSearcher.Create(cims.Session);
            searcher.NameEquals(computerName);
			var computers = searcher.FindAll();

			if (computers.Count() > 1)
			{
				throw new MultipleComputersFoundException();
			}

			var iComputer = computers.FirstOrDefault();
			if (iComputer == null)
			{
				throw new Exception(@"Computer not found");
			}
			var hierarchicalZoneComputer = iComputer as IHierarchicalZoneComputer;
			if (hierarchicalZoneComputer == null)
			{
				throw new Exception(@"Computer is not in hierarchical zone");
			}
			if (hierarchicalZoneComputer.IsOrphanZone || hierarchicalZoneComputer.IsOrphan)
			{
				throw new Exception(@"Computer is orphan");
			}

			// check AD whether the computer account is disabled
			int flags = System.Convert.ToInt32(hierarchicalZoneComputer.GetDirectoryEntry().Properties["userAccountControl"][0]);
			// This is the standard ACCOUNTDISABLE bit of userAccountControl. For example, 514 (512
			// | 2) is disabled, while 512 passes.
			const int UF_ACCOUNTDISABLE = 0x0002;

			if ((flags & UF_ACCOUNTDISABLE) > 0)
            {
				throw new Exception(@"Computer account is disabled in AD");
			}

			return hierarchicalZoneComputer;
        }

        /// <summary>
        /// Prefers conn.Server and falls back to conn.Domain. A null conn throws
        /// NullReferenceException here, which is why GetRoleByQualifiedName checks for null first.
        /// </summary>
        private static Cims OpenConnection(Connection conn)
        {
            return new Cims(string.IsNullOrEmpty(conn.Server) ? conn.Domain : conn.Server, conn.User,
                conn.Password);
        }
    }
}
