/*
 * Reads authorization data kept under each zone's Authorization node in Active Directory and turns
 * it into zones, role assignments, role definitions, rights and assignees. Public methods take DN
 * handles or SIDs, and several pass DN lists to batch helpers that split them by domain, forest or
 * search root and into chunks of AgentSettings.LdapBatchSize. Each chunk gets one OR-filtered
 * search, and each hit goes to a Load factory. Results travel as Result pairs, so one bad object
 * becomes an error entry instead of failing the whole call. Scopes are inferred from the DN
 * layout, and no state is kept between calls; all directory access goes through BindingCache.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Service.Properties;


namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Retrieves role assignments, rights, and roles from Active Directory.
    /// </summary>
    /// <remarks>
    /// <para>Rights, roles, and role assignments are all stored in the Authorization node
    /// of a zone.</para>
    /// <para>It works like this:</para>
    /// <list type="bullet">
    /// <item><description>The zone is identified by the zone handle passed to <see cref="GetZone"/>.</description></item>
    /// <item><description>The zone DN is converted to the path to the corresponding Authorization
    /// node.</description></item>
    /// <item><description>A search is performed to find all role assignments in the Authorization
    /// node's descendants sub-tree.</description></item>
    /// <item><description>For each role assignment, we iterate through the membership list
    /// (an Active Directory atribute representing the SIDs assigned to the role) and the
    /// task list (representing role assignments).</description></item>
    /// <item><description>For each element of the membership list, a role reference is created
    /// to the corresponding object in the zone.</description></item>
    /// <item><description>For each element of the task list, we do the following:
    /// <list type="bullet">
    /// <item><description>If the DN points to a right (object class <c>msDS-AzRightDefinition</c>), we check the zone location to infer the type of right.</description></item>
    /// <item><description>Otherwise, if the DN points to a role definition (object class <c>msDS-AzTask</c>, we check the zone location to determine if it's a zone role or a computer role.</description></item>
    /// </list></description></item>
    /// <item><description>To perform an audit, all one needs to do is to inspect the right/role reference lists in the role assignment.</description></item>
    /// </list>
    /// </remarks>
    /// <seealso cref="Zone"/>
    /// <seealso cref="RoleAssignment"/>
    /// <seealso cref="ZoneRoleAssignment"/>
    /// <seealso cref="ComputerRoleRoleAssignment"/>
    /// <seealso cref="ComputerRoleAssignment"/>
    /// <seealso cref="Right"/>
    /// <seealso cref="ApplicationRight"/>
    /// <seealso cref="DesktopRight"/>
    /// <seealso cref="NetworkRight"/>
    /// <seealso cref="RightReference"/>
    public class AdRoleSource : IRoleSource
    {
        /// <summary>
        /// These four keywords are read from the zone object's Description attribute in GetZone,
        /// not from application data. A missing keyword leaves the matching Zone field null, and
        /// parentLink is parsed as an AdGuid.
        /// </summary>
        private const string DescriptionKeyword = "description";
        private const string ParentLinkKeyword = "parentLink";
        private const string CloudUrlKeyword = "cloudurl";
        private const string TenantIdKeyword = "tenantid";

        // Various Zalmevik-extension keywords, used in AD attributes to store settings
        // for role assignments, roles and rights.
        private const string GroupKeyword = "group";
        /// <summary>
        /// Holds a decimal integer of bit flags on a role definition. LoadRoleDefinition parses it
        /// with int.Parse and decodes it with the masks below, so non-numeric text makes that role
        /// fail to load.
        /// </summary>
        private const string SysRightsKeyword = "sysrights";
        /// <summary>
        /// Holds the SID string of a service account on a right. When it is present it wins over
        /// the group keyword and produces an ElevatedServiceAccount.
        /// </summary>
        private const string RunAsKeyword = "runas";
        /// <summary>
        /// Holds a decimal integer on a right that is cast straight to AuthenticationType. Missing
        /// or unparsable text becomes 0.
        /// </summary>
        private const string FlagsKeyword = "flags";
        /// <summary>
        /// Holds the right priority. An empty value means 0, while non-numeric text throws from
        /// int.Parse and fails that right.
        /// </summary>
        private const string PriorityKeyword = "pri";
        private const string ApplicationPatternKeyword = "cmd";
        private const string PathKeyword = "path";
        private const string TimeboxKeyword = "timebox";
        /// <summary>
        /// Start and end are read as nullable DateTime values from an assignment's application
        /// data. A missing value stays null and is printed as Immediate or Never by
        /// Assignment.ToString.
        /// </summary>
        private const string StartTimeKeyword = "start";
        private const string EndTimeKeyword = "end";
        /// <summary>
        /// These are reserved displayName values on a role assignment. allAD and allWindows map to
        /// the two well-known SIDs handled in GetRoleAssignments, and allUnix assignments are
        /// skipped.
        /// </summary>
        private const string AllAdKeyword = "allAD";
        private const string AllWindowsKeyword = "allWindows";
        private const string AllUnixKeyword = "allUnix";
        private const string ArgumentsKeyword = "args";
        /// <summary>
        /// Only the text true, in any letter case, turns MatchCase on. Any other value, or no
        /// value, leaves it off.
        /// </summary>
        private const string MatchCaseKeyword = "matchcase";
        private const string ApplicationFilterKeyword = "filter";
        private const string ApplicationSourceKeyword = "appsrc";
        /// <summary>
        /// The custom-attribute text is copied onto assignments and role definitions without being
        /// parsed.
        /// </summary>
        private const string CustomAttributesKeyword = "customAttr";

        // Prefixes for Unix and local user/group names
        private const string UnixUserPrefix = "#";
        private const string UnixGroupPrefix = "%";
        /// <summary>
        /// A displayName that starts with $ or : names a local account. The prefix is stripped
        /// before the account lookup, and a leading : marks the assignee as a group.
        /// </summary>
        private const string LocalUserPrefix = "$";
        private const string LocalGroupPrefix = ":";

        // Used in splitting up a list of AD group SIDs to which an assignee
        // needs to be added when performing MFA-elevation
        private const char AdditionalGroupSeparator = ';';

        // Some object names that are pertinent to the AzRoles implementation.
        private const string ComputerRoleScope = "$CimsAccessZone1";
        /// <summary>
        /// These names are matched against a scope object's displayName. $CimsAccessZone1 scopes
        /// become computer-role assignments and $CimsComputerZone1 scopes become computer
        /// assignments; any other value makes scope loading throw.
        /// </summary>
        private const string ComputerScope = "$CimsComputerZone1";
        /// <summary>
        /// This is the common name of the container under a zone that holds rights, roles and
        /// assignments. GetAllAssignments builds CN=Authorization,&lt;zone DN&gt; from it, and the
        /// assignment paths test for it to tell zone-level assignments from scoped ones.
        /// </summary>
        private const string AuthorizationNode = "Authorization";

        // Description marker that identifies the old schema
        private const string OldAssignmentDescription = "AzMan role assignment created by " +
            "Zalmevik DirectAuthorize extension";

        // Types of right as seen in DN's
        private const string ApplicationRightType = "winapp";
        /// <summary>
        /// A right's type is read from the first RDN of its DN as the text between the
        /// three-character prefix and the first hyphen, so CN=net-X gives net.
        /// </summary>
        private const string DesktopRightType = "desktop";
        private const string NetworkRightType = "net";

        // Right flags and authentication type bits
        private const int AuditLevel = 0x30;
        /// <summary>
        /// AuditLevel masks two bits. A masked value of 0x00 means audit requested and 0x20 means
        /// audit required, while 0x10 or 0x30 set neither flag.
        /// </summary>
        private const int AuditRequested = 0x00;
        private const int AuditRequired = 0x20;
        /// <summary>
        /// Bit 0x40 marks a rescue right and is tested independently of the audit bits.
        /// </summary>
        private const int RescueRight = 0x40;

        // For the purposes of our schema, these flags are interpreted as authentication
        // type settings.
        private const int ConsoleLogon = 0x80;
        /// <summary>
        /// The logon bits combine freely. In LoadRoleDefinition, 0x80 maps to LogonType.Local,
        /// 0x100 to Remote and 0x400 to PsRemote, while 0x200 sets MfaRequired.
        /// </summary>
        private const int RemoteLogon = 0x100;
        private const int MfaRequired = 0x200;
        private const int PsRemote = 0x400;

        // Right/role flags
        private const int PasswordRequired = 1;

        /// <summary>
        /// These right types are kept when a role definition lists its operations. A right whose
        /// type is not in this array is left out of the role's references and handles.
        /// </summary>
        private readonly string[] WindowsRightTypes = {
            ApplicationRightType, DesktopRightType, NetworkRightType
        };

        public AdRoleSource()
        {
        }

        // For the given zone handle, create a corresponding Zone object
        public Zone GetZone(string zoneHandle)
        {
            // A null or empty handle is rejected before any directory binding happens.
            if (String.IsNullOrEmpty(zoneHandle))
                throw new ArgumentException("Zone handle may not be null or empty", "zoneHandle");

            // The handle is treated as a DN string, and its Domain chooses which domain binding is
            // used.
            DistinguishedName zoneDn = DistinguishedName.Get(zoneHandle);
            // The lambdas below fill these locals, and they are read after both bindings return,
            // so they act as the outputs of the directory callbacks.
            string description = null;
            AdGuid parent = null;
            string zoneCanonicalName = null;
            string tenantUrl = null;
            string tenantId = null;

            // The lambda runs against the zone's own domain binding. Exceptions other than
            // object-not-found escape both the lambda and GetZone unchanged.
            BindingCache.UsingDomain(zoneDn.Domain, adDomain =>
            {
                // Only a missing zone object is turned into ZoneNotFoundException carrying the
                // caller's handle.
                try
                {
                    // Read zone object
                    adDomain.UsingDirectoryObject(zoneDn, new[] {
                            AttributeType.Description
                        }, zone =>
                    {
                        // All four values are keyword entries inside the Description attribute,
                        // which is the only attribute requested for the zone.
                        description = AuthorizationStore.GetKeywordValue(
                            zone, AttributeType.Description, DescriptionKeyword);
                        tenantUrl = AuthorizationStore.GetKeywordValue(
                            zone, AttributeType.Description, CloudUrlKeyword);
                        tenantId = AuthorizationStore.GetKeywordValue(
                            zone, AttributeType.Description, TenantIdKeyword);

                        // Capture parent
                        string parentLink = AuthorizationStore.GetKeywordValue(
                        zone, AttributeType.Description, ParentLinkKeyword);
                        // An empty or missing parentLink leaves parent null. That skips the second
                        // lookup and gives a null ParentZoneHandle.
                        if (!String.IsNullOrEmpty(parentLink))
                            parent = new AdGuid(parentLink);

                        // Capture canonical name
                        zoneCanonicalName = GetCanonicalName(zoneDn);
                    });
                }
                catch (ObjectNotFoundException)
                {
                    throw new ZoneNotFoundException(SafeFormat.Format(
                        Resources.ZoneNotFound, zoneHandle));
                }
            });

            // The parent is addressed by GUID, so its DN is only known after the parent is read
            // from its own domain. That DN string becomes ParentZoneHandle.
            DistinguishedName parentDn = null;
            if (parent != null)
            {
                // Capture the parent zone.  We have to do this outside of the previous
                // UsingDomain because we may cross domains.
                BindingCache.UsingDomain(parent.DomainName, adDomain =>
                {
                    try
                    {
                        // Only the DN attribute of the parent zone is requested.
                        adDomain.UsingDirectoryObject(parent, new[] {
                            AttributeType.DistinguishedName
                        }, parentZone =>
                        {
                            // Zone exists?
                            if (parentZone == null)
                                throw new ZoneNotFoundException(
                                    SafeFormat.Format(Resources.ZoneOrAncestorsNotFound));
 
                            // All set...
                            parentDn = parentZone.DN;
                        });
                    }
                    catch (ObjectNotFoundException)
                    {
                        // A missing parent is reported by its GUID, because its DN was never
                        // obtained.
                        throw new ZoneNotFoundException(SafeFormat.Format(
                            Resources.ZoneNotFound, parent));
                    }
                });
            }

            // Name is the canonical form of the zone DN, while ZoneHandle keeps the caller's
            // original string. Tenant.GetTenant receives both tenant values, and either may be
            // null.
            return new Zone
            {
                Name = zoneCanonicalName,
                ZoneHandle = zoneHandle,
                Description = description,
                ParentZoneHandle = parentDn == null ? null : parentDn.ToString(),
                Tenant = Tenant.GetTenant(tenantId, tenantUrl),
            };
        }

        // Return RoleAssignmentLists for the given group SIDs
        public IEnumerable<Result<SerializableSid, RoleAssignmentList>>
            GetRoleAssignments(IEnumerable<SerializableSid> sids)
        {
            // Results for the two special SID kinds are appended as each SID is met, and the
            // directory-backed SIDs are appended after the loop. The output is therefore grouped
            // rather than in input order.
            List<Result<SerializableSid, RoleAssignmentList>> results = new List<Result<SerializableSid, RoleAssignmentList>>();
            List<SecurityIdentifier> adSids = new List<SecurityIdentifier>();

            // Sort the SIDs into three categories
            foreach(SerializableSid serializableSid in sids) {
                // The assignment compiles through an implicit conversion from the serializable
                // wrapper to SecurityIdentifier, which is then used for comparisons and lookups.
                SecurityIdentifier sid = serializableSid;

                // Handle the well-known SIDs
                if(sid.Equals(new SecurityIdentifier("S-1-5-37-37")) ||
                    sid.Equals(new SecurityIdentifier("S-1-5-37-38")))
                {
                    // These two well-known SIDs are the ones used for allWindows and allAD
                    // assignments. Their lists come from the domains visited by
                    // BindingCache.ForeachTrustedDomain, and any failure is stored on this SID's
                    // result so the other SIDs still get processed.
                    Result<SerializableSid, RoleAssignmentList> result = new Result<SerializableSid, RoleAssignmentList>();

                    result.Key = sid;
                    try
                    {
                        result.Value = GetEveryoneRoleAssignments(sid);
                    }
                    catch(Exception e)
                    {
                        result.Exception = e;
                    }
                    results.Add(result);
                }

                // SIDs in format S-1-5-32-XXX and local SIDs need to be handled locally.
                // Note that on a domain controller the above pattern matches *all* local
                // accounts in the current domain, as that's where the well know domain local
                // SIDs live.
                else if (!DomainController.IsLocalMachineDomainController() && 
                    (sid.ToString().StartsWith("S-1-5-32", StringComparison.OrdinalIgnoreCase) ||
                    Zalmevik.Garratia.Account.IsSidLocalAccount(sid)))
                {
                    // Builtin S-1-5-32 SIDs and local-account SIDs are matched by account name
                    // against assignments whose displayName has a local prefix. On a domain
                    // controller this branch is skipped, so such SIDs go through the normal
                    // directory search.
                    Result<SerializableSid, RoleAssignmentList> result = new Result<SerializableSid, RoleAssignmentList>();

                    result.Key = sid;
                    try
                    {
                        result.Value = GetLocalRoleAssignments(sid);
                    }
                    catch(Exception e)
                    {
                        result.Exception = e;
                    }
                    results.Add(result);
                }

                // Queue the SID for normal processing
                else
                    adSids.Add(sid);
            }

            // Fetch the results for the remaining SIDs
            if(adSids.Count > 0) {
                // Results from each forest are merged by SID, because one SID may have assignments
                // in more than one forest. Each forest's list is appended to that SID's single
                // RoleAssignmentList.
                Dictionary<SecurityIdentifier, RoleAssignmentList> sidResults = new Dictionary<SecurityIdentifier, RoleAssignmentList>();

                BindingCache.ForeachForest(
                    (string forestName, BindingCache.IADForest forest) =>
                    {
                        try
                        {
                            // Every forest receives the full SID list, and LoadForestAssignments
                            // returns only the SIDs that had at least one assignment in that
                            // forest.
                            Dictionary<SecurityIdentifier, RoleAssignmentList> forestResults = LoadForestAssignments(forest, adSids);

                            foreach(KeyValuePair<SecurityIdentifier, RoleAssignmentList> pair in
                                forestResults)
                            {
                                SecurityIdentifier sid = pair.Key;
                                RoleAssignmentList addAssignments = pair.Value;
                                RoleAssignmentList assignments;

                                if(!sidResults.TryGetValue(sid, out assignments))
                                {
                                    assignments = new RoleAssignmentList {
                                        Sid = sid
                                    };
                                    sidResults[sid] = assignments;
                                }
                                assignments.AddRange(addAssignments);
                            }
                        }
                        catch(Exception e)
                        {
                            // The exception is logged with the forest name and rethrown. How a
                            // failing forest affects the remaining forests depends on
                            // BindingCache.ForeachForest.
                            Log.Verbose("Problem getting assignments in forest {0}: {1}", forest, e);
                            throw;
                        }
                    });

                // Copy results in and report things we don't find active assignments to
                foreach(SecurityIdentifier sid in adSids) {
                    // exception stays null here, so each queued SID gets a result with a value. A
                    // SID with no assignments gets an empty list carrying its SID, and duplicate
                    // input SIDs share one list.
                    Exception exception = null;
                    RoleAssignmentList assignments;

                    if(!sidResults.TryGetValue(sid, out assignments)) {
                        Log.Verbose("No assignments found for {0}", sid);
                        assignments = new RoleAssignmentList {
                            Sid = sid
                        };
                    }
                    results.Add(new Result<SerializableSid, RoleAssignmentList> {Key = sid, Value = assignments, Exception = exception});
                }
            }

            return results;
        }

        // Return the RoleAssignmentList for everyone in the zone
        public RoleAssignmentList GetAllAssignments(string zoneHandle)
        {
            if (String.IsNullOrEmpty(zoneHandle))
                throw new ArgumentException("Zone handle may not be null or empty", "zoneHandle");

            // Get role assignments
            DistinguishedName zoneDn = DistinguishedName.Get(zoneHandle);
            // Only the zone's own domain is bound and searched on this path.
            string domainName = zoneDn.Domain;
            Log.Verbose("Getting all role assignments in zone {0}", zoneDn);
            // Special and local-account assignments go into roleAssignments as soon as they are
            // found. Ordinary AD assignments are first collected in assignmentList so their scopes
            // can be fetched in batches, so the final list has the special entries first.
            RoleAssignmentList roleAssignments =
                new RoleAssignmentList();
            // List of all of the assignments found
            List<Assignment> assignmentList = new List<Assignment>();

            // Process all zones
            BindingCache.UsingDomain(domainName, adDomain =>
            {
                adDomain.UsingDirectoryObject(zoneDn, new[]{
                    AttributeType.DistinguishedName
                }, zone =>
                {
                    // Get Authorization node
                    DistinguishedName authzNodeDn =
                        DistinguishedName.Get(SafeFormat.Format("{0}={1},{2}",
                            AttributeType.CommonName, AuthorizationNode, zone.DN));
                    // This binds to CN=Authorization under the zone. If that node cannot be read,
                    // the error comes from UsingDirectoryObject, and no catch in this method
                    // handles it.
                    adDomain.UsingDirectoryObject(authzNodeDn, new[]{
                        AttributeType.DistinguishedName
                    }, authorizationNode =>
                    {
                        // Search for role assignments beneath the Authorization node of the zone.
                        SearchFilter roleFilter = SearchFilter.IsClass(ClassType.AzRole);
                        // The subtree search returns every AzRole object under the Authorization
                        // node, with only the attributes used below. The finally block disposes
                        // each returned object whether it was processed, skipped or failed.
                        using (IDirectoryObjectCollection assignments =
                            authorizationNode.Find(SearchScope.Subtree, roleFilter, true,
                                AttributeType.DisplayName,
                                AttributeType.Description,
                                AttributeType.MSDSApplicationData,
                                AttributeType.MSDSMembersForAzRole,
                                AttributeType.MSDSTasksForAzRole))
                        {
                            // For each role assignment object, break out the group list and
                            // process the rights that are involved.
                            int workUnits = 0;
                            foreach (DirectoryObject assignment in assignments)
                            {
                                // workUnits counts every object seen, including skipped and failed
                                // ones, and is only used for logging.
                                workUnits++;
                                try
                                {
                                    Log.Verbose("Processing assignment {0}", assignment.DN);

                                    // Process everything that we can right-off in case there's a later error
                                    // Skip over assignments that involve Unix users and groups...
                                    string displayName = AuthorizationStore.GetSingleValue
                                        (assignment, AttributeType.DisplayName);
                                    // Unix assignments are recognised by the allUnix name or by a
                                    // # or % prefix, and they are dropped without producing any
                                    // entry.
                                    if (!String.IsNullOrEmpty(displayName) &&
                                        (displayName == AllUnixKeyword || displayName.StartsWith(UnixUserPrefix) ||
                                         displayName.StartsWith(UnixGroupPrefix)))
                                    {
                                        Log.Verbose("Skipping assignment to unix users");
                                        continue;
                                    }
                                    // "allAD" -- assign to those that are in AD, but not local
                                    else if (displayName == AllAdKeyword)
                                    {
                                        //              S-1-5-37 = Zalmevik
                                        //              S-1-5-37-38 = Local-AD
                                        AddRoleAssignment(new SecurityIdentifier("S-1-5-37-38"), true, false, assignment, (ADDomain)zone.NamingContext, roleAssignments);
                                    }
                                    //  "allWindows" -- assign to all user group member known to windows, AD or Local
                                    else if (displayName == AllWindowsKeyword)
                                    {// S-1-5-37 = Zalmevik
                                     // S-1-5-37-37 = Zalmevik-AD+Local
                                        AddRoleAssignment(new SecurityIdentifier("S-1-5-37-37"), true, true, assignment, (ADDomain)zone.NamingContext, roleAssignments);
                                    }
                                    // If the assignment is for a local user or group...
                                    else if (!String.IsNullOrEmpty(displayName) &&
                                        (displayName.StartsWith(LocalUserPrefix) || displayName.StartsWith(LocalGroupPrefix)))
                                    {
                                        // The first character is the $ or : prefix. For example, a
                                        // displayName of :Admins looks up Admins and marks the
                                        // assignee as a group because of the colon.
                                        string localUserOrGroup = displayName.Substring(1);

                                        // Capture the SID of the user or group...
                                        string sidString =
                                            Zalmevik.Garratia.Account.LookupAccountName(null, localUserOrGroup);
                                        // A name that does not resolve throws, and the catch below
                                        // logs it, so only this one assignment is lost.
                                        if (String.IsNullOrEmpty(sidString))
                                            throw new Exception(SafeFormat.Format(
                                                "Can't find SID for user {0}", localUserOrGroup));

                                        // Process the local assignment
                                        AddRoleAssignment(new SecurityIdentifier(sidString), displayName.StartsWith(LocalGroupPrefix), true, assignment, (ADDomain)zone.NamingContext, roleAssignments);
                                    }
                                    // It must be an assignment to a normal AD user/group
                                    else
                                    {
                                        // LoadAssignment returns null for old-schema assignments
                                        // and for ones lacking a member or a role, and those are
                                        // left out.
                                        Assignment adAssignment = LoadAssignment(assignment);
                                        if (adAssignment != null)
                                            assignmentList.Add(adAssignment);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An error in any one assignment is logged and skipped, so a
                                    // single malformed object does not stop the scan of the zone.
                                    Log.Verbose("Problem processing role assignment {0}: {1}", assignment.DN, e);
                                }
                                finally
                                {
                                    assignment.Dispose();
                                }
                            }
                            Log.Verbose("Processed {0} assignments", workUnits);

                        }
                    });

                // All of the normal assignments are collected in assignmentList...
                    // Load the scopes, if any, for assignments, grouped by the scope dn's
                    Dictionary<DistinguishedName, List<Assignment>> assignmentsByScope =
                        new Dictionary<DistinguishedName, List<Assignment>>();
                    // Assignments are grouped by scope DN so each distinct scope is fetched once,
                    // and assignments that share a scope receive the same Scope object.
                    foreach (Assignment assignment in assignmentList)
                    {
                        // The scope comes from the DN layout. For
                        // assignment,A,B,CN=Authorization,zone the great-grandparent is the
                        // Authorization node and there is no scope. For
                        // assignment,A,S,X,CN=Authorization,zone the grandparent S,X,... is the
                        // scope. Here the test is a case-sensitive StartsWith.
                        DistinguishedName assignmentDn = assignment.Dn;

                        // Assignments made directly to the zone have no scope to look up
                        if (!assignmentDn.ParentDN.ParentDN.ParentDN.ToString()
                            .StartsWith("CN=" + AuthorizationNode))
                        {
                            DistinguishedName scopeDn =
                                assignmentDn.ParentDN.ParentDN;
                            List<Assignment> assignmentGroup;
                            if (!assignmentsByScope.TryGetValue(scopeDn, out assignmentGroup))
                            {
                                assignmentGroup = new List<Assignment>();
                                assignmentsByScope[scopeDn] = assignmentGroup;
                            }
                            assignmentGroup.Add(assignment);
                        }
                    }
                    Log.Verbose("Fetching {0} scopes", assignmentsByScope.Keys.Count);
                    if (assignmentsByScope.Keys.Count > 0)
                    {
                        // Scopes are read from the zone's domain in batches. Each result is keyed
                        // by the requested scope DN, in request order, so the lookup below uses
                        // the same DN that grouped the assignments.
                        IEnumerable<Result<DistinguishedName, Scope>> scopeResults =
                            BatchDomainRequest(domainName, assignmentsByScope.Keys, DnSearchFilter,
                                new[]{
                                    AttributeType.DisplayName,
                                    AttributeType.MSDSAzScopeName,
                                    AttributeType.MSDSApplicationData,
                                    AttributeType.Description
                                },
                                LoadScope);

                        foreach (Result<DistinguishedName, Scope> scopeResult in scopeResults)
                        {
                            DistinguishedName scopeDn = scopeResult.Key;
                            Scope scope = scopeResult.Value;

                            List<Assignment> assignments;
                            // The batch helpers return one result per requested DN, so this branch
                            // only logs and moves on.
                            if (!assignmentsByScope.TryGetValue(scopeDn, out assignments))
                            {
                                Log.Verbose("Logic error.  Unable to find the assignments for scope {0}", scopeDn);
                                continue;
                            }

                            foreach (Assignment assignment in assignments)
                            {
                                assignment.Scope = scope;
                            }
                        }
                    }
                });
            });

            // Build the Direct Authorize list of assignments
            foreach (Assignment assignment in assignmentList)
            {
                // Everything good, build the roleAssigment
                RoleAssignment roleAssignment = CreateRoleAssignment(assignment.AssigneeDn.ToString(), null, false, assignment);  
                                
                // Each entry built here has the assignee DN as its handle, a null SID and
                // SidIsGroup false, because this path never reads the assignee object.
                roleAssignments.Add(roleAssignment);
            }
            return roleAssignments;
        }

        // Find assignees in a given zone
        public IEnumerable<Result<string, Assignee>> GetAssignees(string zoneHandle,
            IEnumerable<string> assigneeHandles)
        {
            // Select is lazy, so the handles are parsed when the batch helper enumerates dnList,
            // and parsed again on each later enumeration.
            IEnumerable<DistinguishedName> dnList = assigneeHandles.Select(DistinguishedName.Get);
            DistinguishedName zoneDn = DistinguishedName.Get(zoneHandle);
            // All assignees are searched in the forest of the zone's domain, not in each
            // assignee's own domain. One result comes back per requested DN, with an exception for
            // any DN that was not found.
            IEnumerable<Result<DistinguishedName, Assignee>> results = BatchForestRequest(zoneDn.Domain,
                dnList, DnSearchFilter,
                new[]{
                    AttributeType.DistinguishedName,
                    AttributeType.ObjectSid,
                    AttributeType.ObjectClass
                },
                LoadAssignee);

            List<Result<string, Assignee>> stringResults = new List<Result<string, Assignee>>();
            // Keys are turned back into strings, and values and exceptions are copied unchanged.
            foreach (Result<DistinguishedName, Assignee> result in results)
            {
                stringResults.Add(new Result<string, Assignee>
                {
                    Key = result.Key.ToString(),
                    Value = result.Value,
                    Exception = result.Exception
                });
            }

            return stringResults;
        }

        // For each role handle, we find a list of rights
        public IEnumerable<Result<string, RoleDefinition>> GetRoleDefinitions(
            IEnumerable<string> roleHandles)
        {
            // Unlike GetAssignees, role DNs are grouped by their own domains through BatchRequest,
            // so one call can request roles from several domains.
            IEnumerable<DistinguishedName> dnList =
                roleHandles.Select(DistinguishedName.Get);
            IEnumerable<Result<DistinguishedName, RoleDefinition>> results =
                BatchRequest(dnList, DnSearchFilter,
                new[]{
                    AttributeType.Description,
                    AttributeType.MSDSApplicationData,
                    AttributeType.MSDSOperationsForAzTask
                },
                LoadRoleDefinition);

            List<Result<string, RoleDefinition>> stringResults =
                new List<Result<string, RoleDefinition>>();
            foreach (Result<DistinguishedName, RoleDefinition> result in results)
            {
                stringResults.Add(new Result<string, RoleDefinition>
                {
                    Key = result.Key.ToString(),
                    Value = result.Value,
                    Exception = result.Exception
                });
            }

            return stringResults;
        }

        public IEnumerable<Result<string, Right>> GetRights(
            IEnumerable<string> rightHandles)
        {
            IEnumerable<DistinguishedName> dnList =
                rightHandles.Select(DistinguishedName.Get);
            // Only the description and application data are fetched, because the right type and
            // names come from the DN itself.
            IEnumerable<Result<DistinguishedName, Right>> results =
                BatchRequest(dnList, DnSearchFilter,
                new[]{
                    AttributeType.Description,
                    AttributeType.MSDSApplicationData
                },
                LoadRight);

            List<Result<string, Right>> stringResults =
                new List<Result<string, Right>>();
            foreach (Result<DistinguishedName, Right> result in results)
            {
                stringResults.Add(new Result<string, Right>
                {
                    Key = result.Key.ToString(),
                    Value = result.Value,
                    Exception = result.Exception
                });
            }

            // This step runs after the conversion and edits the Right objects in place. It expands
            // their additional groups with nested token groups before the list is returned.
            UpdateTokenGroups(stringResults);

            return stringResults;
        }

        // Fetch the token groups for rights that have sub-group elevations...
        private void UpdateTokenGroups(IList<Result<string, Right>> results)
        {
            // Step 1 -- gather all the SIDs used for sub-group elevation
            List<SerializableSid> subGroups = new List<SerializableSid>();
            // Failed results are skipped here and again in step 3, so their Value is never
            // touched.
            foreach(Result<string, Right> result in results) {
                if(result.Exception != null)
                    continue;
                // Only ElevatedSelfAccount rights with a non-null AdditionalGroups contribute
                // SIDs; service-account rights are ignored.
                ElevatedAccount elevatedAccount = result.Value.ElevatedAccount;
                ElevatedSelfAccount selfAccount = elevatedAccount as ElevatedSelfAccount;
                if(selfAccount != null && selfAccount.AdditionalGroups != null) {
                    subGroups.AddRange(selfAccount.AdditionalGroups);
                }
            }

            // Make the list unique
            subGroups = subGroups.GroupBy(sid => sid.Value).Select(g => g.First()).ToList();

            // Step 2 -- get the token groups
            if(subGroups.Count() > 0) {
                // Because the SIDs were deduplicated by value above, each group is looked up once
                // even when many rights share it.
                IDictionary<SerializableSid, IEnumerable<SerializableSid>> tokenGroupResults = 
                    BatchLoadTokenGroups(subGroups);

                // Step 3 -- go back to the *original* results and add in the token groups
                foreach(Result<string, Right> result in results) {
                    if(result.Exception != null)
                        continue;
                    ElevatedAccount elevatedAccount = result.Value.ElevatedAccount;
                    ElevatedSelfAccount selfAccount = elevatedAccount as ElevatedSelfAccount;
                    // A right is expanded only when both the AdditionalGroups source and the
                    // AdditionalGroupList target are non-null.
                    if(selfAccount != null && selfAccount.AdditionalGroups != null &&
                        selfAccount.AdditionalGroupList != null) {
                        // Keep track of whether or not we've found any token groups
                        bool addedGroups = false;

                        // Unpack each group and add in the token group
                        List<SerializableSid> newGroups = new List<SerializableSid>();
                        // Each original group is kept and followed by its token groups. For groups
                        // G1,G2, where G1 has token groups T1,G2, the list becomes G1,T1,G2,G2 and
                        // then dedupes to G1,T1,G2.
                        foreach(SerializableSid group in selfAccount.AdditionalGroups) {
                            newGroups.Add(group);
                            IEnumerable<SerializableSid> tokenGroups;

                            // A group that no forest returned has no entry and contributes only
                            // itself.
                            if(tokenGroupResults.TryGetValue(group, out tokenGroups)) {
                                if(tokenGroups.Count() > 0) {
                                    newGroups.AddRange(tokenGroups);
                                    addedGroups = true;
                                }
                            }
                        }

                        // If we added sub-groups, make the list unique and save it off, otherwise
                        // don't bother and just re-use the original list
                        if(addedGroups) {
                            newGroups = newGroups.GroupBy(sid => sid.Value).Select(g => g.First()).ToList();
                            // Deduplication keeps the first occurrence, so the original groups
                            // stay ahead of the SIDs they pulled in. A right with nothing to add
                            // keeps its existing list object.
                            selfAccount.AdditionalGroupList = newGroups;
                        }
                    }
                }
            }
        }

        // For the given set of group SIDs, return the list of token groups
        private IDictionary<SerializableSid, IEnumerable<SerializableSid>> BatchLoadTokenGroups(IEnumerable<SerializableSid> groupSids)
        {
            Dictionary<SerializableSid, IEnumerable<SerializableSid>> results = new Dictionary<SerializableSid, IEnumerable<SerializableSid>>();

            // The SIDs are split into chunks of LdapBatchSize. With a batch size of 100 and 250
            // SIDs, LoadTokenGroups runs for 100, 100 and then 50 SIDs, and all chunks fill the
            // same dictionary.
            int batchSize = AgentSettings.LdapBatchSize;
            if(groupSids.Count() <= batchSize)
                LoadTokenGroups(groupSids, results);
            else {
                List<SerializableSid> myGroupSids = new List<SerializableSid>();

                foreach(SerializableSid sid in groupSids) {
                    myGroupSids.Add(sid);

                    if(myGroupSids.Count >= batchSize) {
                        LoadTokenGroups(myGroupSids, results);
                        myGroupSids.Clear();
                    }
                }

                if(myGroupSids.Count > 0) {
                    LoadTokenGroups(myGroupSids, results);
                }
            }
            return results;
        }

        // For the given set of group SIDs, return the found token groups...
        private void LoadTokenGroups(IEnumerable<SerializableSid> groupSids,
            IDictionary<SerializableSid, IEnumerable<SerializableSid>> tokenGroupResults)
        {
            // Every forest is searched for the same SIDs. The first forest that returns a SID
            // fills its entry, and later forests skip that SID because of the ContainsKey check.
            BindingCache.ForeachForest(
                (string forestName, BindingCache.IADForest forest) =>
                {
                    try
                    {
                        // Search for each SID in the list
                        List<SearchFilter> filterList = new List<SearchFilter>();
                        foreach(SerializableSid groupSid in groupSids) {
                            // SIDs without an account domain, such as builtin ones, are left out
                            // of the filter. If none remain, this forest is skipped.
                            if(groupSid.Value.AccountDomainSid != null) {
                                // objectSid equality needs the binary form of the SID, so each SID
                                // is serialised into a buffer of its BinaryLength.
                                byte[] sidBuf = new byte[groupSid.Value.BinaryLength];
                                groupSid.Value.GetBinaryForm(sidBuf, 0);
                                filterList.Add(SearchFilter.EqualityMatch(AttributeType.ObjectSid, sidBuf));
                            }
                        }
                        if(filterList.Count == 0)
                            return;
                        SearchFilter filter = SearchFilter.Or(filterList.ToArray());
                        using(
                            IDirectoryObjectCollection users =
                                forest.AdForest.Find(filter, AttributeType.ObjectSid)) {
                            // Now process the results...
                            foreach(DirectoryObject user in users) {
                                // The key is built from the object's own objectSid rather than
                                // from the requested SID value.
                                SerializableSid groupSid = new SerializableSid((SecurityIdentifier)user.Properties[AttributeType.ObjectSid]);

                                if(!tokenGroupResults.ContainsKey(groupSid)) {
                                    List<SerializableSid> tokenGroups = new List<SerializableSid>();

                                    try {
                                        // tokenGroups is read from each found object. If that read
                                        // raises ZalmevikException, the error is logged and the
                                        // TokenGroupsNoGcAcceptable attribute is read instead.
                                        SecurityIdentifier[] tokenGroupsArray = 
                                            (SecurityIdentifier[])user.Properties[AttributeType.TokenGroups];

                                        if(tokenGroupsArray != null && tokenGroupsArray.Length != 0)
                                            tokenGroups.AddRange(
                                                tokenGroupsArray.Select(groupSid1 => new SerializableSid(groupSid1)));
                                    }
                                    catch(ZalmevikException e) {
                                        // Some domains don't support the trick at all...
                                        Log.Error("Failed to load token groups for {0} : {1}", groupSid, e);

                                        SecurityIdentifier[] tokenGroupsArray = 
                                            (SecurityIdentifier[])user.Properties[AttributeType.TokenGroupsNoGcAcceptable];

                                        if(tokenGroupsArray != null && tokenGroupsArray.Length != 0)
                                            tokenGroups.AddRange(
                                                tokenGroupsArray.Select(groupSid1 => new SerializableSid(groupSid1)));
                                    }

                                    // Make the list unique and strip out local SIDs
                                    tokenGroups = tokenGroups.GroupBy(s => s.Value).Select(g => g.First()).ToList();
                                    // Only SIDs with an account domain are kept, so builtin and
                                    // well-known entries from the token never reach the
                                    // additional-group list.
                                    tokenGroups = tokenGroups.Where(s => s.Value.AccountDomainSid != null).ToList();
                                    // Add cannot hit a duplicate key because of the ContainsKey
                                    // guard above, even when one forest returns the same SID
                                    // twice.
                                    tokenGroupResults.Add(groupSid, tokenGroups);
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // Errors are logged and swallowed for each forest, so a SID that is only
                        // found in a failing forest simply gets no token groups.
                        Log.Error("Problem loading token groups in forest {0} : {1}", forest, e);
                    }
                });
        }

        // Return the role assignments for the well-known SIDS
        private RoleAssignmentList GetEveryoneRoleAssignments(SecurityIdentifier memberSid)
        {
            if (memberSid == null)
                throw new ArgumentNullException("memberSid");

            // One list, tagged with the special SID, collects the assignments from every domain
            // visited; each domain's search appends to it.
            RoleAssignmentList roleAssignments =
                new RoleAssignmentList { Sid = memberSid };

            Log.Verbose("Getting 'all users' role assignments for {0}", memberSid);

            BindingCache.ForeachTrustedDomain(
                (ADDomain domain) =>
                {
                    try
                    {
                        LoadEveryoneAssignments(memberSid, domain, roleAssignments);
                    }
                    catch (Exception e)
                    {
                        // The failure is logged with the domain and rethrown. If it reaches
                        // GetRoleAssignments, it is stored as this SID's result exception.
                        Log.Verbose("Problem loading 'everyone' role assignments for domain {0}: {1}",
                            domain, e);
                        throw;
                    }
                });

            return roleAssignments;
        }

        // Return role assignments to local user accounts
        private RoleAssignmentList GetLocalRoleAssignments(SecurityIdentifier memberSid)
        {
            RoleAssignmentList roleAssignments =
                new RoleAssignmentList { Sid = memberSid };

            Log.Verbose("Getting local role assignments for {0}", memberSid);

            // Only the User part of the SAM name is passed on to the per-domain search.
            SamName accountName = memberSid.GetSamName();

            BindingCache.ForeachTrustedDomain(
                domain =>
                {
                    try
                    {
                        LoadLocalAssignments(memberSid, accountName.User, domain, roleAssignments);
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Problem loading local role assignments for domain {0}: {1}",
                            domain, e);
                        throw;
                    }
                });

            return roleAssignments;
        }

        /// <summary>
        /// Given a SID, a zone domain, and a RoleAssignmentList, put all role assignments that have
        /// memberSids of "everyone" for that domain in the appropriate values of the RoleAssignmentList.
        /// </summary>
        /// <param name="memberSid">A Zalmevik-specific SID that represents the group "everyone in the zone".</param>
        /// <param name="domain">The AD Domain instance that represents the domain from which this is
        /// running.</param>
        /// <param name="roleAssignments">The RoleAssignmentList reference to which roles should be appended.</param>
        private void LoadEveryoneAssignments(SecurityIdentifier memberSid, ADDomain domain,
            RoleAssignmentList roleAssignments)
        {
            Log.Verbose("Loading 'everyone' assignments for domain {0}", domain);
            // The special SID decides which reserved displayName is searched: S-1-5-37-37 selects
            // allWindows, and any other SID selects allAD.
            SearchFilter assignmentFilter = SearchFilter.And(
                SearchFilter.IsClass(ClassType.AzRole),
                (memberSid.Equals(new SecurityIdentifier("S-1-5-37-37")))
                    ? SearchFilter.EqualityMatch(AttributeType.DisplayName, AllWindowsKeyword)
                    : SearchFilter.EqualityMatch(AttributeType.DisplayName, AllAdKeyword));
            using (IDirectoryObjectCollection assignments =
                domain.DirectoryObject.Find(SearchScope.Subtree, assignmentFilter, true,
                    AttributeType.Description,
                    AttributeType.DisplayName,
                    AttributeType.MSDSApplicationData,
                    AttributeType.MSDSTasksForAzRole))
            {
                int workUnits = 0;
                foreach (DirectoryObject assignment in assignments)
                {
                    workUnits++;
                    try
                    {
                        // Every match is recorded as a non-local group assignment for the special
                        // SID, whichever keyword matched.
                        AddRoleAssignment(memberSid, true, false, assignment, domain, roleAssignments);
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Problem processing 'everyone' role assignment: {0}", e);
                    }
                    finally
                    {
                        assignment.Dispose();
                    }
                }
                Log.Verbose("Processed {0} 'everyone' assignments", workUnits);
            }
        }

        /// <summary>
        /// Given a SID, a local user/group name, a zone domain, and a RoleAssignmentList, put all role
        /// assignments to that local user or group for that domain in the appropriate values of the
        /// RoleAssignmentList.
        /// </summary>
        /// <param name="memberSid">The SID of the local user or group.</param>
        /// <param name="localUserOrGroup">The name part of the local user or group account being fetched.</param>
        /// <param name="domain">The AD Domain instance that represents the domain from which this is
        /// running.</param>
        /// <param name="roleAssignments">The RoleAssignmentList reference to which roles should be appended.</param>
        private void LoadLocalAssignments(SecurityIdentifier memberSid, string localUserOrGroup,
            ADDomain domain, RoleAssignmentList roleAssignments)
        {
            Log.Verbose ("Loading assignments to local user or group '{0}'", localUserOrGroup);
            // Both prefixed forms are matched, so for the name Admins the filter accepts a
            // displayName of $Admins or :Admins.
            SearchFilter assignmentFilter = SearchFilter.And(
                SearchFilter.IsClass(ClassType.AzRole),
                SearchFilter.Or(
                    SearchFilter.EqualityMatch(AttributeType.DisplayName, LocalUserPrefix+localUserOrGroup),
                    SearchFilter.EqualityMatch(AttributeType.DisplayName, LocalGroupPrefix+localUserOrGroup)));

            SearchLocalAssignments(memberSid, domain, assignmentFilter, roleAssignments);
        }

        /// <summary>
        /// Perform the LDAP search for a local assignment...
        /// </summary>
        /// <param name="memberSid">The SID of the local user or group.</param>
        /// <param name="domain">The AD Domain instance that represents the domain from which this is
        /// running.</param>
        /// <param name="assignmentFilter">The LDAP query filter to run...</param>
        /// <param name="roleAssignments">The RoleAssignmentList reference to which roles should be appended.</param>
        private void SearchLocalAssignments(SecurityIdentifier memberSid, ADDomain domain,
            SearchFilter assignmentFilter, RoleAssignmentList roleAssignments)
        {
            // The search covers the whole domain subtree rather than one zone, so local
            // assignments from every zone in the domain are returned.
            using (IDirectoryObjectCollection assignments =
                domain.DirectoryObject.Find(SearchScope.Subtree, assignmentFilter, true,
                    AttributeType.Description,
                    AttributeType.DisplayName,
                    AttributeType.MSDSApplicationData,
                    AttributeType.MSDSTasksForAzRole))
            {
                int workUnits = 0;
                foreach (DirectoryObject assignment in assignments)
                {
                    workUnits++;
                    try
                    {
                        // The group flag comes from the prefix of the matched object's
                        // displayName, and sidIsLocal is always true on this path.
                        AddRoleAssignment(memberSid,
                            AuthorizationStore.GetSingleValue(assignment, AttributeType.DisplayName).StartsWith(LocalGroupPrefix, StringComparison.OrdinalIgnoreCase),
                            true, assignment, domain, roleAssignments);
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Problem processing local role assignment: {0}", e);
                    }
                    finally
                    {
                        assignment.Dispose();
                    }
                }
                Log.Verbose("Processed {0} local assignments", workUnits);
            }
        }

        /// <summary>
        /// Given a forest and a list of SIDs, find all role assignments to those SIDs that can be
        /// found in this forest, grouped into RoleAssignmentLists by SID.
        /// </summary>
        /// <param name="forest">The forest to search for the assignments.</param>
        /// <param name="sidList">The SIDs whose assignments are wanted.</param>
        private Dictionary<SecurityIdentifier, RoleAssignmentList> LoadForestAssignments(BindingCache.IADForest forest,
            IEnumerable<SecurityIdentifier> sidList)
        {
            // The SID list is copied into a List only for the log message; it is enumerated again
            // below.
            Log.Verbose("Getting assignments to {0} in forest {1}", new List<SecurityIdentifier>(sidList).ListToString(), forest);

            // One objectSid equality term per SID is OR-ed together, so a single search finds the
            // forest objects behind all requested SIDs.
            List<SearchFilter> filterList = new List<SearchFilter>();
            foreach(SecurityIdentifier sid in sidList) {
                byte[] sidBuf = new byte[sid.BinaryLength];
                sid.GetBinaryForm(sidBuf, 0);
                filterList.Add(SearchFilter.EqualityMatch(AttributeType.ObjectSid, sidBuf));
            }

            // An empty list is rejected. GetRoleAssignments only calls this method when adSids has
            // at least one entry.
            if(filterList.Count == 0)
                throw new ArgumentException("SID list may not be empty", "sidList");

            SearchFilter filter = SearchFilter.Or(filterList.ToArray());

            // Search for all objects in the forest that match a SID filter
            Dictionary<DistinguishedName, SecurityIdentifier> dnMap = new Dictionary<DistinguishedName, SecurityIdentifier>();
            // dnMap links each found object's DN back to its SID, because assignments name their
            // members by DN. userSids records which SIDs belong to user objects, and every other
            // class is later treated as a group.
            HashSet<SecurityIdentifier> userSids = new HashSet<SecurityIdentifier>();
            using (IDirectoryObjectCollection objects =
                forest.AdForest.Find(filter, true, AttributeType.ObjectSid, AttributeType.ObjectClass))
            {
                foreach (DirectoryObject assignee in objects)
                {
                    Log.Verbose("Found in forest {0}: {1}", forest, assignee.DN);
                    SecurityIdentifier assigneeSid = (SecurityIdentifier)assignee.Properties[AttributeType.ObjectSid];
                    dnMap[assignee.DN] = assigneeSid;
                    if (assignee.ClassType == ClassType.User)
                        userSids.Add(assigneeSid);
                }
            }

            Dictionary<SecurityIdentifier, RoleAssignmentList> sidResults = new Dictionary<SecurityIdentifier, RoleAssignmentList>();
            // If none of the requested SIDs exists in this forest, no domain is searched and an
            // empty map is returned.
            if (dnMap.Count > 0) {
                // Construct an RDN-based search, finding assignments for each domain
                BindingCache.ForeachDomain(forest, adDomain =>
                {
                    // Each domain of the forest is searched from its root for AzRole objects whose
                    // member list holds any found DN. Objects that throw while loading are dropped
                    // by LoadAssignmentObjects, while skipped ones arrive with a null Value.
                    IEnumerable<Result<DistinguishedName, Assignment>> assignmentResults =
                        BatchAssignmentRequest(adDomain.DirectoryObject, new List<DistinguishedName>(dnMap.Keys), AssignmentSearchFilter,
                            new[]{
                                AttributeType.MSDSMembersForAzRole,
                                AttributeType.Description,
                                AttributeType.MSDSApplicationData,
                                AttributeType.MSDSTasksForAzRole
                            }, LoadAssignment);

                    // Batch up the scope requests
                    HashSet<DistinguishedName> scopeList = new HashSet<DistinguishedName>();
                    Dictionary<DistinguishedName, List<Assignment>> assignmentsByScope =
                        new Dictionary<DistinguishedName, List<Assignment>>();
                    foreach (Result<DistinguishedName, Assignment> assignmentResult in assignmentResults) {
                        DistinguishedName assignmentDn = assignmentResult.Key;
                        Assignment assignment = assignmentResult.Value;
                        // A null value is an assignment that LoadAssignment chose to skip. It is
                        // ignored here and again in the conversion loop below.
                        if(assignment != null) {
                            // Assignments made directly to the zone have no scope to look up
                            if (!assignmentDn.ParentDN.ParentDN.ParentDN.ToString().StartsWith(
                                "CN=" + AuthorizationNode, StringComparison.OrdinalIgnoreCase))
                            {
                                // The grandparent of the assignment is its scope object. This
                                // check ignores case, while the matching test in GetAllAssignments
                                // does not.
                                DistinguishedName scopeDn =
                                    assignmentDn.ParentDN.ParentDN;
                                // scopeList holds the same DNs as the dictionary keys, and it is
                                // what the batch request receives.
                                scopeList.Add(scopeDn);
                                List<Assignment> assignmentGroup;
                                if (!assignmentsByScope.TryGetValue(scopeDn, out assignmentGroup))
                                {
                                    assignmentGroup = new List<Assignment>();
                                    assignmentsByScope[scopeDn] = assignmentGroup;
                                }
                                assignmentGroup.Add(assignment);
                            }
                        }
                    }
                    Log.Verbose("Fetching {0} scopes", scopeList.Count);
                    if (scopeList.Count > 0)
                    {
                        // Scopes are fetched from the domain being searched, named by
                        // adDomain.ToString().
                        IEnumerable<Result<DistinguishedName, Scope>> scopeResults =
                            BatchDomainRequest(adDomain.ToString(), scopeList, DnSearchFilter,
                                new[]{
                                    AttributeType.DisplayName,
                                    AttributeType.MSDSAzScopeName,
                                    AttributeType.MSDSApplicationData,
                                    AttributeType.Description
                                },
                                LoadScope);

                        foreach (Result<DistinguishedName, Scope> scopeResult in scopeResults)
                        {
                            DistinguishedName scopeDn = scopeResult.Key;
                            Scope scope = scopeResult.Value;

                            List<Assignment> assignments;
                            if (!assignmentsByScope.TryGetValue(scopeDn, out assignments))
                            {
                                Log.Verbose("Logic error.  Unable to find assignments for scope {0}", scopeDn);
                                continue;
                            }

                            foreach (Assignment assignment in assignments)
                            {
                                assignment.Scope = scope;
                            }
                        }
                    }

                    // Transform the role assignment objects into the return type
                    foreach(Result<DistinguishedName, Assignment> assignmentResult in assignmentResults) {
                        // assignmentResults is the List built by BatchAssignmentRequest, so this
                        // second pass sees the same Assignment objects whose Scope was set above.
                        DistinguishedName dn = assignmentResult.Key;
                        Assignment assignment = assignmentResult.Value;
                        if(assignment != null) {
                            SecurityIdentifier sid;
                            // The member DN read from the assignment must equal a DN found by the
                            // SID search. An assignment whose member is not in dnMap is logged and
                            // dropped.
                            if(!dnMap.TryGetValue(assignment.AssigneeDn, out sid)) {
                                Log.Verbose("Logic error -- missing SID for {0}", assignment);
                                continue;
                            }

                            // Convert our assignment result to the official role assignment result...
                            RoleAssignment roleAssignment = CreateRoleAssignment(assignment.AssigneeDn.ToString(), sid, !userSids.Contains(sid), assignment);
                                
                
                            // Put the role assigment in the correct bucket
                            RoleAssignmentList assignments;
                            // sidIsGroup is true for any assignee not recorded as a user.
                            // Assignments are then bucketed per SID, and each bucket's Sid is
                            // taken from its first role assignment.
                            if (!sidResults.TryGetValue(sid, out assignments))
                            {
                                assignments = new RoleAssignmentList {
                                    Sid = roleAssignment.Sid
                                };
                                sidResults[sid] = assignments;
                            }
                            assignments.Add(roleAssignment);
                        }
                    }
                });
            }

            return sidResults;
        }

        /// <summary>
        /// Builds the typed assignment from an Assignment whose scope was already resolved. With no
        /// scope it makes a ZoneRoleAssignment whose zone is four levels up. A computer-role scope
        /// gives ComputerRoleRoleAssignment and a computer scope gives ComputerRoleAssignment, both
        /// with the zone five levels up. SidIsLocal is false on every branch, and an unknown scope
        /// type throws.
        /// </summary>
        private RoleAssignment CreateRoleAssignment(string assigneeHandle,
            SecurityIdentifier sid, bool sidIsGroup, Assignment assignment)
        {
            RoleAssignment roleAssignment;
            // The role reference is derived only from the text of the role DN, without reading the
            // role object.
            RoleReference roleReference = GetRoleReference(assignment.RoleDn);
            if (assignment.Scope == null)
            {
                // For assignment,A,B,CN=Authorization,Z the fourth parent is Z, which is the zone.
                DistinguishedName zoneDn = assignment.Dn.ParentDN.ParentDN.ParentDN
                    .ParentDN;
                roleAssignment = new ZoneRoleAssignment
                {
                    AssigneeHandle = assigneeHandle,
                    ZoneHandle = zoneDn.ToString(),
                    Sid = sid,
                    SidIsGroup = sidIsGroup,
                    SidIsLocal = false,
                    StartTime = assignment.StartTime,
                    EndTime = assignment.EndTime,
                    RoleReference = roleReference,
                    RoleHandle = assignment.RoleDn.ToString(),
                    CanonicalName = GetCanonicalName(assignment.Dn),
                    ZoneCanonicalName = GetCanonicalName(zoneDn),
                    CustomAttributesString = assignment.CustomAttributesString,
                };
            }
            else
            {
                // A scoped assignment sits one level deeper, under the scope and the scope's
                // container, so the fifth parent is the zone.
                DistinguishedName zoneDn = assignment.Dn.ParentDN.ParentDN.ParentDN
                    .ParentDN.ParentDN;

                switch (assignment.Scope.ScopeType)
                {
                    case ComputerRoleScope:
                        roleAssignment = new ComputerRoleRoleAssignment
                        {
                            AssigneeHandle = assigneeHandle,
                            ZoneHandle = zoneDn.ToString(),
                            Sid = sid,
                            SidIsGroup = sidIsGroup,
                            SidIsLocal = false,
                            StartTime = assignment.StartTime,
                            EndTime = assignment.EndTime,
                            RoleReference = roleReference,
                            ComputerRoleName = assignment.Scope.ComputerRoleName,
                            Description = assignment.Scope.Description,
                            GroupUpn = assignment.Scope.GroupUpn,
                            RoleHandle = assignment.RoleDn.ToString(),
                            CanonicalName = GetCanonicalName(assignment.Dn),
                            ZoneCanonicalName = GetCanonicalName(zoneDn),
                            CustomAttributesString = assignment.CustomAttributesString,
                        };

                        break;

                    case ComputerScope:
                        roleAssignment = new ComputerRoleAssignment
                        {
                            AssigneeHandle = assigneeHandle,
                            ZoneHandle = zoneDn.ToString(),
                            Sid = sid,
                            SidIsGroup = sidIsGroup,
                            SidIsLocal = false,
                            StartTime = assignment.StartTime,
                            EndTime = assignment.EndTime,
                            RoleReference = roleReference,
                            DnsName = assignment.Scope.DnsName,
                            RoleHandle = assignment.RoleDn.ToString(),
                            CanonicalName = GetCanonicalName(assignment.Dn),
                            ZoneCanonicalName = GetCanonicalName(zoneDn),
                            CustomAttributesString = assignment.CustomAttributesString,
                        };

                        break;

                    default:
                        throw new Exception("Unexpected scope type");
                }
            }
            Log.Verbose("Created role assignment {0}", roleAssignment);
            return roleAssignment;
        }

        /// <summary>
        /// Turns one AzRole object directly into a RoleAssignment for an already known SID and
        /// appends it, reading any scope object inline instead of in batches. It serves the
        /// special, local-account and everyone paths, and leaves the assignee handle null.
        /// </summary>
        private static void AddRoleAssignment(SecurityIdentifier memberSid, bool sidIsGroup, bool sidIsLocal,
            DirectoryObject assignment, ADDomain domain, RoleAssignmentList roleAssignments)
        {
            // We want to be tolerant of the fact that the membership objects may not be in the domain.
            // So just record that the user is a member of the role and generate temporary role
            // references.
            string description =
                AuthorizationStore.GetSingleValue(assignment, AttributeType.Description);
            // An assignment whose description begins with the old-schema marker, in any letter
            // case, is skipped apart from a log line.
            if (description != null && description.StartsWith(OldAssignmentDescription, StringComparison.OrdinalIgnoreCase))
            {
                Log.Verbose("Skipping assignment {0} because it belong to an old schema",
                    assignment.DN);
                return;
            }

            string assignmentCanonicalName = GetCanonicalName(assignment.DN);

            // Various attributes
            DateTime? startTime = AuthorizationStore.GetDateTime(assignment,
                AttributeType.MSDSApplicationData, StartTimeKeyword);
            DateTime? endTime = AuthorizationStore.GetDateTime(assignment,
                AttributeType.MSDSApplicationData, EndTimeKeyword);
            string customAttributesString = AuthorizationStore.GetKeywordValue2(
                assignment, AttributeType.MSDSApplicationData, CustomAttributesKeyword);

            // Get the first role specified for the task ...
            string roleDefinitionDnString = AuthorizationStore.GetSingleValue(
                assignment, AttributeType.MSDSTasksForAzRole);
            // Unlike LoadAssignment, a missing role reference throws here; each caller catches and
            // logs it per assignment.
            if (String.IsNullOrEmpty(roleDefinitionDnString))
                throw new Exception(SafeFormat.Format(
                    "Role assignment at {0} is missing a role definition reference",
                    assignment.DN));

            // Parse up the role name
            DistinguishedName roleDefinitionDn =
                Zalmevik.Garratia.DirectoryServices.DistinguishedName.Get(roleDefinitionDnString);
            RoleReference roleReference = GetRoleReference(roleDefinitionDn);

            // Now get the zone name...
            DistinguishedName contextDn = assignment.DN.ParentDN.ParentDN;
            // roleAssignment is written from inside the scope lambda, so it is declared here and
            // checked after the branch.
            RoleAssignment roleAssignment = null;

            // Checking the name of the authorization name tells us the type of assignment
            if (String.Equals(LeafName(contextDn.ParentDN), AuthorizationNode,
                StringComparison.OrdinalIgnoreCase))
            {
                // Assigning to a zone...
                DistinguishedName zoneDn = contextDn.ParentDN.ParentDN;
                // The branch test above uses the last segment of the canonical name of the
                // context's parent, compared without regard to case. When that segment is
                // Authorization, the zone is two levels above the context, which is the fourth
                // parent of the assignment.
                string zoneCanonicalName = GetCanonicalName(zoneDn);

                // Create the role assignment found
                roleAssignment = new ZoneRoleAssignment {
                    AssigneeHandle = null,
                    ZoneHandle = zoneDn.ToString(),
                    Sid = memberSid, SidIsGroup = sidIsGroup, SidIsLocal = sidIsLocal,
                    StartTime = startTime, EndTime = endTime,
                    RoleReference = roleReference, RoleHandle = roleDefinitionDn.ToString(),
                    CanonicalName = assignmentCanonicalName, ZoneCanonicalName = zoneCanonicalName,
                    CustomAttributesString = customAttributesString,
                };
            }
            else
            {
                // Assigning to a computer role or a computer
                DistinguishedName zoneDn = contextDn.ParentDN.ParentDN.ParentDN;
                // Here the context is the scope object, and the zone is three levels above it,
                // which is the fifth parent of the assignment.
                string zoneCanonicalName = GetCanonicalName(zoneDn);

                domain.UsingDirectoryObject(contextDn, new[]{
                    AttributeType.DisplayName,
                    AttributeType.MSDSAzScopeName,
                    AttributeType.MSDSApplicationData,
                    AttributeType.Description
                    }, (DirectoryObject context) =>
                {
                    if (context == null)
                    {
                        Log.Verbose("Unable to find {0}", contextDn);
                        roleAssignment = null;
                    }

                    // The scope's displayName selects the assignment type, in the same way as
                    // LoadScope. Any other value throws, and the caller logs it and skips the
                    // assignment.
                    switch(AuthorizationStore.GetSingleValue(context, AttributeType.DisplayName)) {
                        case AdRoleSource.ComputerRoleScope: {
                            string scopeName = AuthorizationStore.GetSingleValue(context, 
                                AttributeType.MSDSAzScopeName);
                            string groupUpn = AuthorizationStore.GetKeywordValue2(context,
                                AttributeType.MSDSApplicationData, AdRoleSource.GroupKeyword);
                            string description1 = AuthorizationStore.GetSingleValue(context,
                                AttributeType.Description);

                            // Create the role assignment found
                            roleAssignment = new ComputerRoleRoleAssignment
                            {
                                AssigneeHandle = null,
                                ZoneHandle = zoneDn.ToString(),
                                Sid = memberSid, SidIsGroup = sidIsGroup, SidIsLocal = sidIsLocal,
                                StartTime = startTime, EndTime = endTime,
                                RoleReference = roleReference,
                                ComputerRoleName = scopeName,
                                Description = description1,
                                GroupUpn = groupUpn,
                                RoleHandle = roleDefinitionDn.ToString(),
                                CanonicalName = assignmentCanonicalName, ZoneCanonicalName = zoneCanonicalName,
                                CustomAttributesString = customAttributesString,
                            };
                        }
                        break;

                        case AdRoleSource.ComputerScope: {
                            string dnsName = AuthorizationStore.GetSingleValue(context,
                                AttributeType.MSDSAzScopeName);
                            // DNS names are lowercased here, as LoadScope also does.
                            if(dnsName != null)
                                dnsName = dnsName.ToLower();

                            // Create the role assignment found
                            roleAssignment = new ComputerRoleAssignment
                            {
                                AssigneeHandle = null,
                                ZoneHandle = zoneDn.ToString(),
                                Sid = memberSid, SidIsGroup = sidIsGroup, SidIsLocal = sidIsLocal,
                                StartTime = startTime, EndTime = endTime,
                                RoleReference = roleReference,
                                DnsName = dnsName,
                                RoleHandle = roleDefinitionDn.ToString(),
                                CanonicalName = assignmentCanonicalName, ZoneCanonicalName = zoneCanonicalName,
                                CustomAttributesString = customAttributesString,
                            };
                        }
                        break;

                        default: throw new Exception("Unexpected scope type");
                    }
                });
            }

            // Add the role assignment to the assignment list...
            if(roleAssignment != null) {
                Log.Verbose("Adding role assignment {0}", roleAssignment);
                roleAssignments.Add(roleAssignment);
            }
        }

        // Perform a batch request that can cross multiple domains...
        private IEnumerable<Result<DistinguishedName, TValue>> BatchRequest<TValue>(
            IEnumerable<DistinguishedName> dnList,
            // Function to generate the LDAP filter
            Func<IEnumerable<DistinguishedName>, SearchFilter> createFilter,
            // Attributes to fetch
            AttributeType[] attributes,
            // Factory function to create the returned objects
            Func<DirectoryObject, TValue> loadObject)
        {
            // First collate all the DNs by domain
            Dictionary<string, List<DistinguishedName>> byDomain =
                new Dictionary<string, List<DistinguishedName>>();
            // DNs are grouped by their Domain property so each domain gets its own searches. The
            // results are then joined domain by domain, so the output order follows that grouping
            // rather than the input.
            foreach (DistinguishedName dn in dnList)
            {
                List<DistinguishedName> list;
                if (!byDomain.TryGetValue(dn.Domain, out list))
                {
                    list = new List<DistinguishedName>();
                    byDomain[dn.Domain] = list;
                }
                list.Add(dn);
            }

            // Fetch the results
            List<Result<DistinguishedName, TValue>> results =
                new List<Result<DistinguishedName, TValue>>();
            foreach (KeyValuePair<string, List<DistinguishedName>> pair in byDomain)
            {
                string domain = pair.Key;
                List<DistinguishedName> dnPartition = pair.Value;
                results.AddRange(BatchDomainRequest(domain, dnPartition, createFilter, attributes,
                    loadObject));
            }

            return results;
        }

        // Perform a batch request within a single domain...
        private IEnumerable<Result<DistinguishedName, TValue>> BatchDomainRequest<TValue>(
            string domain,
            IEnumerable<DistinguishedName> dnList,
            // Function to generate the LDAP filter
            Func<IEnumerable<DistinguishedName>, SearchFilter> createFilter,
            // Attributes to fetch
            AttributeType[] attributes,
            // Factory function to create the returned objects
            Func<DirectoryObject, TValue> loadObject)
        {
            List<Result<DistinguishedName, TValue>> results =
                new List<Result<DistinguishedName, TValue>>();

            // With LdapBatchSize 50 and 120 DNs, LoadDomainObjects runs for 50, 50 and then the
            // last 20. A list at or below the batch size goes in one call.
            int batchSize = AgentSettings.LdapBatchSize;
            if (dnList.Count() <= batchSize)
                LoadDomainObjects(domain, dnList, createFilter, attributes, loadObject, results);
            else
            {
                List<DistinguishedName> myDnList = new List<DistinguishedName>();
                foreach (DistinguishedName dn in dnList)
                {
                    myDnList.Add(dn);
                    if (myDnList.Count >= batchSize)
                    {
                        LoadDomainObjects(domain, myDnList, createFilter, attributes, loadObject, results);
                        // The same List is reused for each chunk. This works because
                        // LoadDomainObjects copies what it needs into results before it returns.
                        myDnList.Clear();
                    }
                }
                if (myDnList.Count > 0)
                {
                    LoadDomainObjects(domain, myDnList, createFilter, attributes, loadObject, results);
                }
            }

            return results;
        }

        // Perform a batch request within a single forest...
        private IEnumerable<Result<DistinguishedName, TValue>> BatchForestRequest<TValue>(
            string forestDomainName,
            IEnumerable<DistinguishedName> dnList,
            // Function to generate the LDAP filter
            Func<IEnumerable<DistinguishedName>, SearchFilter> createFilter,
            // Attributes to fetch
            AttributeType[] attributes,
            // Factory function to create the returned objects
            Func<DirectoryObject, TValue> loadObject)
        {
            List<Result<DistinguishedName, TValue>> results =
                new List<Result<DistinguishedName, TValue>>();

            // Chunking works as in BatchDomainRequest, but each chunk is searched across the whole
            // forest found for forestDomainName, so DNs from any domain of that forest can be
            // resolved.
            int batchSize = AgentSettings.LdapBatchSize;
            if (dnList.Count() <= batchSize)
                LoadForestObjects(forestDomainName, dnList, createFilter, attributes, loadObject, results);
            else
            {
                List<DistinguishedName> myDnList = new List<DistinguishedName>();
                foreach (DistinguishedName dn in dnList)
                {
                    myDnList.Add(dn);
                    if (myDnList.Count >= batchSize)
                    {
                        LoadForestObjects(forestDomainName, myDnList, createFilter, attributes, loadObject, results);
                        myDnList.Clear();
                    }
                }
                if (myDnList.Count > 0)
                {
                    LoadForestObjects(forestDomainName, myDnList, createFilter, attributes, loadObject, results);
                }
            }

            return results;
        }

        // Load a search of several DN's in a domain...
        private void LoadDomainObjects<TValue>(string domainName,
            IEnumerable<DistinguishedName> dnList,
            // Function to generate the LDAP filter
            Func<IEnumerable<DistinguishedName>, SearchFilter> createFilter,
            // Attributes to fetch
            AttributeType[] attributes,
            // Function to create the return value
            Func<DirectoryObject, TValue> loadObject,
            // List into which we'll dump the results
            List<Result<DistinguishedName, TValue>> results)
        {
            // Create the LDAP filter...
            SearchFilter filter = createFilter.Invoke(dnList);

            // Map from the DN to the result...
            Dictionary<DistinguishedName, Result<DistinguishedName, TValue>> searchResults =
                new Dictionary<DistinguishedName, Result<DistinguishedName, TValue>>();

            // Used for reporting problems that occur while running the LDAP search below...
            Exception exception = null;

            // Only binding and search failures are caught here, while a failure in loadObject
            // stays on that object's own result. The filter is created before this try, so an
            // empty list throws to the caller.
            try
            {
                BindingCache.UsingDomain(domainName, domain =>
                {
                    Log.Verbose("LDAP Search domain {0}: {1}", domainName, filter);
                    using (IDirectoryObjectCollection objects =
                        domain.DirectoryObject.Find(SearchScope.Subtree, filter, true, attributes))
                    {
                        // Copy out the results...
                        int loaded = 0;
                        foreach (DirectoryObject obj in objects)
                        {
                            loaded++;
                            Result<DistinguishedName, TValue> loadResult =
                                new Result<DistinguishedName, TValue>();
                            loadResult.Key = obj.DN;
                            try
                            {
                                // A factory exception marks only this object's result, and the
                                // other objects in the batch still load.
                                loadResult.Value = loadObject.Invoke(obj);
                            }
                            catch(Exception e)
                            {
                                loadResult.Exception = e;
                            }
                            // Results are keyed by the DN the directory returned, and the loop
                            // below looks them up with the requested DNs.
                            searchResults[loadResult.Key] = loadResult;
                        }
                        Log.Verbose("Loaded {0} domain objects", loaded);
                    }
                });
            }
            catch (Exception e)
            {
                exception = e;
            }

            // Now put the results back in order
            foreach (DistinguishedName dn in dnList)
            {
                Result<DistinguishedName, TValue> result;
                // Results are emitted in request order, with exactly one entry per requested DN. A
                // DN that was not returned gets the search exception if the search failed, and
                // otherwise a generic Object not found.
                if (searchResults.TryGetValue(dn, out result))
                {
                    results.Add(result);
                }
                else
                {
                    results.Add(new Result<DistinguishedName, TValue>
                    {
                        Key = dn,
                        Exception = exception ?? new Exception("Object not found"),
                    });
                }
            }
        }

        // Load a search of several DN's in a forest...
        private void LoadForestObjects<TValue>(string forestDomainName,
            IEnumerable<DistinguishedName> dnList,
            // Function to generate the LDAP filter
            Func<IEnumerable<DistinguishedName>, SearchFilter> createFilter,
            // Attributes to fetch
            AttributeType[] attributes,
            // Function to create the return value
            Func<DirectoryObject, TValue> loadObject,
            // List into which we'll dump the results
            List<Result<DistinguishedName, TValue>> results)
        {
            // Create the LDAP filter...
            SearchFilter filter = createFilter.Invoke(dnList);

            // Map from the DN to the result...
            Dictionary<DistinguishedName, Result<DistinguishedName, TValue>> searchResults =
                new Dictionary<DistinguishedName, Result<DistinguishedName, TValue>>();

            // Used for reporting problems that occur while running the LDAP search below...
            Exception exception = null;

            try
            {
                // This works like LoadDomainObjects, except that the search runs across the forest
                // found for forestDomainName instead of one domain's subtree.
                BindingCache.UsingForest(forestDomainName, (forestName, adForest) =>
                {
                    Log.Verbose("Search forest {0}: {1}", forestName, filter);
                    using (IDirectoryObjectCollection objects =
                        adForest.AdForest.Find(filter, true, attributes))
                    {
                        // Copy out the results...
                        int loaded = 0;
                        foreach (DirectoryObject obj in objects)
                        {
                            loaded++;
                            Result<DistinguishedName, TValue> loadResult =
                                new Result<DistinguishedName, TValue>();
                            loadResult.Key = obj.DN;
                            try
                            {
                                loadResult.Value = loadObject.Invoke(obj);
                            }
                            catch(Exception e)
                            {
                                loadResult.Exception = e;
                            }
                            searchResults[loadResult.Key] = loadResult;
                        }
                        Log.Verbose("Loaded {0} forest objects", loaded);
                    }
                });
            }
            catch (Exception e)
            {
                exception = e;
            }

            // Now put the results back in order
            foreach (DistinguishedName dn in dnList)
            {
                Result<DistinguishedName, TValue> result;
                if (searchResults.TryGetValue(dn, out result))
                {
                    results.Add(result);
                }
                else
                {
                    results.Add(new Result<DistinguishedName, TValue>
                    {
                        Key = dn,
                        Exception = exception ?? new Exception("Object not found"),
                    });
                }
            }
        }

        // Perform a batch request through the membership list of roles...
        private IEnumerable<Result<DistinguishedName, TValue>> BatchAssignmentRequest<TValue>(
            DirectoryObject searchRoot,
            IEnumerable<DistinguishedName> dnList,
            // Function to generate the LDAP filter
            Func<IEnumerable<DistinguishedName>, SearchFilter> createFilter,
            // Attributes to fetch
            AttributeType[] attributes,
            // Factory function to create the returned objects
            Func<DirectoryObject, TValue> loadObject)
        {
            // Unlike the other batch helpers, this one rejects an empty list before any search.
            int count = dnList.Count();
            if(count == 0)
                throw new ArgumentException("DN list may not be empty", "dnList");

            List<Result<DistinguishedName, TValue>> results =
                new List<Result<DistinguishedName, TValue>>();

            // Every chunk is searched from the same searchRoot, and each chunk's filter lists at
            // most LdapBatchSize member DNs.
            int batchSize = AgentSettings.LdapBatchSize;
            if (count <= batchSize)
                LoadAssignmentObjects(searchRoot, dnList, createFilter, attributes, loadObject, results);
            else
            {
                List<DistinguishedName> myDnList = new List<DistinguishedName>();
                foreach (DistinguishedName dn in dnList)
                {
                    myDnList.Add(dn);
                    if (myDnList.Count >= batchSize)
                    {
                        LoadAssignmentObjects(searchRoot, myDnList, createFilter, attributes, loadObject, results);
                        myDnList.Clear();
                    }
                }
                if (myDnList.Count > 0)
                {
                    LoadAssignmentObjects(searchRoot, myDnList, createFilter, attributes, loadObject, results);
                }
            }

            return results;
        }

        // Load a search of several DN's in a domain...
        private void LoadAssignmentObjects<TValue>(DirectoryObject searchRoot,
            IEnumerable<DistinguishedName> dnList,
            // Function to generate the LDAP filter
            Func<IEnumerable<DistinguishedName>, SearchFilter> createFilter,
            // Attributes to fetch
            AttributeType[] attributes,
            // Function to create the return value
            Func<DirectoryObject, TValue> loadObject,
            // List into which we'll dump the results
            List<Result<DistinguishedName, TValue>> results)
        {
            // Create the LDAP filter...
            SearchFilter filter = createFilter.Invoke(dnList);

            // Search for the assignments
            try
            {
                Log.Verbose("LDAP Search {0}: {1}", searchRoot.DN, filter);
                using (IDirectoryObjectCollection objects =
                    searchRoot.Find(SearchScope.Subtree, filter, true, attributes))
                {
                    int loaded = 0;
                    foreach (DirectoryObject obj in objects)
                    {
                        loaded++;
                        Result<DistinguishedName, TValue> loadResult =
                            new Result<DistinguishedName, TValue>();
                        // Keys here are the DNs of the assignments found, not the requested member
                        // DNs. The results therefore do not line up with dnList, and one member
                        // can produce several assignments.
                        loadResult.Key = obj.DN;
                        try
                        {
                            loadResult.Value = loadObject.Invoke(obj);
                            // Only objects whose factory call returns are added, including null
                            // returns. A factory exception drops the object after a log line.
                            results.Add(loadResult);
                        }
                        catch(Exception e)
                        {
                            Log.Verbose("Assignment not loaded {0}: {1}", obj.DN, e);
                        }
                    }
                    Log.Verbose("Loaded {0} assignments", loaded);
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Problem performing batch search of assignments: {0}", e);
                // A search failure is rethrown after logging, whereas LoadDomainObjects turns such
                // failures into per-DN results.
                throw;
            }
        }

        /// <summary>
        /// Builds an OR of distinguishedName equality terms, one per DN, so two DNs give an OR of
        /// two terms. An empty list throws ArgumentException.
        /// </summary>
        private static SearchFilter DnSearchFilter(IEnumerable<DistinguishedName> dnList)
        {
            SearchFilter[] filters = dnList.Select(
                dn => SearchFilter.EqualityMatch(AttributeType.DistinguishedName, dn.ToString()))
                .ToArray();
            if (filters.Length == 0)
                throw new ArgumentException("DN list may not be empty", "dnList");

            return SearchFilter.Or(filters);
        }

        /// <summary>
        /// Matches AzRole objects whose member attribute equals any of the given DNs. The class
        /// term is AND-ed with the OR so that only role assignments match.
        /// </summary>
        private static SearchFilter AssignmentSearchFilter(IEnumerable<DistinguishedName> dnList)
        {
            SearchFilter[] filters = dnList.Select(
                dn => SearchFilter.EqualityMatch(AttributeType.MSDSMembersForAzRole, dn.ToString()))
                .ToArray();
            if (filters.Length == 0)
                throw new ArgumentException("DN list may not be empty", "dnList");

            return SearchFilter.And(SearchFilter.IsClass(ClassType.AzRole), SearchFilter.Or(filters));
        }

        /// <summary>
        /// Reads an AzRole object into an Assignment that holds its DN, member DN, role DN, times
        /// and custom attributes, leaving Scope for the callers to fill. It returns null instead of
        /// throwing for old-schema objects or objects lacking a member or role, and callers treat
        /// that as skip.
        /// </summary>
        private Assignment LoadAssignment(DirectoryObject assignment)
        {
            Log.Verbose("Loading assignment {0}", assignment.DN);

            // We want to be tolerant of the fact that the membership objects may not be in the domain.
            // So just record that the user is a member of the role and generate temporary role
            // references.
            string description =
                AuthorizationStore.GetSingleValue(assignment, AttributeType.Description);
            if (description != null &&
                description.StartsWith(OldAssignmentDescription, StringComparison.OrdinalIgnoreCase))
            {
                Log.Verbose("Skipping assignment {0} because it belong to an old schema",
                    assignment.DN);
                return null;
            }

            // Get the members of the role
            string membershipEntry =
                AuthorizationStore.GetSingleValue(assignment, AttributeType.MSDSMembersForAzRole);
            if (String.IsNullOrEmpty(membershipEntry))
            {
                Log.Verbose("Skipping assignment {0} because it is missing an assignee",
                    assignment.DN);
                return null;
            }
            // Only one member DN is kept, so each assignment object is treated as assigning a
            // single assignee.
            DistinguishedName assigneeDn = Zalmevik.Garratia.DirectoryServices.DistinguishedName.Get(membershipEntry);

            // Get the first role specified for the task ...
            // Task lists that are empty are simply skipped over.
            string roleDefinitionDnString = AuthorizationStore.GetSingleValue(
                assignment, AttributeType.MSDSTasksForAzRole);
            if (String.IsNullOrEmpty(roleDefinitionDnString))
            {
                Log.Verbose("Skipping assignment {0} because it is missing a role", assignment.DN);
                return null;
            }

            // Parse up the role name
            DistinguishedName roleDn =
                Zalmevik.Garratia.DirectoryServices.DistinguishedName.Get(roleDefinitionDnString);

            // Various attributes
            DateTime? startTime = AuthorizationStore.GetDateTime(assignment,
                AttributeType.MSDSApplicationData, StartTimeKeyword);
            DateTime? endTime = AuthorizationStore.GetDateTime(assignment,
                AttributeType.MSDSApplicationData, EndTimeKeyword);
            string customAttributesString = AuthorizationStore.GetKeywordValue2(
                assignment, AttributeType.MSDSApplicationData, CustomAttributesKeyword);

            return new Assignment
            {
                Dn = assignment.DN,
                AssigneeDn = assigneeDn,
                RoleDn = roleDn,
                StartTime = startTime,
                EndTime = endTime,
                CustomAttributesString = customAttributesString,
            };
        }

        /// <summary>
        /// IsGroup is true for every class other than User. The handle is the DN string the
        /// directory returned.
        /// </summary>
        private Assignee LoadAssignee(DirectoryObject assignee)
        {
            SecurityIdentifier sid = (SecurityIdentifier)assignee.Properties[AttributeType.ObjectSid];
            Assignee result = new Assignee
            {
                AssigneeHandle = assignee.DN.ToString(),
                Sid = sid,
                IsGroup = (assignee.ClassType != ClassType.User),
            };
            return result;
        }

        /// <summary>
        /// The scope's displayName decides what is read. A computer-role scope yields its name,
        /// group UPN and description, and a computer scope yields a lowercased DNS name. Any other
        /// value throws, and the batch helpers record that on the scope's result.
        /// </summary>
        private Scope LoadScope(DirectoryObject scope)
        {
            string scopeType = AuthorizationStore.GetSingleValue(scope, AttributeType.DisplayName);
            string computerRoleName = null;
            string groupUpn = null;
            string description = null;
            string dnsName = null;
            switch (scopeType) {
                case ComputerRoleScope: {
                    computerRoleName = AuthorizationStore.GetSingleValue(
                        scope, AttributeType.MSDSAzScopeName);
                    groupUpn = AuthorizationStore.GetKeywordValue2(scope, AttributeType.
                        MSDSApplicationData,
                        GroupKeyword);
                    description = AuthorizationStore.GetSingleValue(
                        scope, AttributeType.Description);
                    }
                    break;

                case ComputerScope: {
                    dnsName = AuthorizationStore.GetSingleValue(scope, AttributeType.MSDSAzScopeName);
                    if(dnsName != null)
                        dnsName = dnsName.ToLower();
                    }
                    break;

                default: throw new Exception("Unexpected scope type");
            }

            Scope result = new Scope
            {
                ScopeType = scopeType,
                ComputerRoleName = computerRoleName,
                GroupUpn = groupUpn,
                Description = description,
                DnsName = dnsName,
            };
            return result;
        }

        private RoleDefinition LoadRoleDefinition(DirectoryObject role)
        {
            string roleCanonicalName = GetCanonicalName(role.DN);
            string description = AuthorizationStore.GetSingleValue(role, AttributeType.Description);

            string systemRights = AuthorizationStore.GetKeywordValue2(
                role, AttributeType.MSDSApplicationData, SysRightsKeyword);
            int rightFlags;
            // sysrights is decimal. For example, 608 is 0x260, which gives audit level 0x20
            // (required, not requested), the rescue bit 0x40 and MfaRequired 0x200, with no logon
            // bits. A missing value gives 0, which means audit requested and nothing else.
            if (!String.IsNullOrEmpty(systemRights))
                rightFlags = int.Parse(systemRights);
            else
                rightFlags = 0;

            int auditLevel = rightFlags & AuditLevel;
            bool auditRequested = auditLevel == AuditRequested;
            bool auditRequired = auditLevel == AuditRequired;
            bool rescueRight = (rightFlags & RescueRight) != 0;
            bool consoleLogon = (rightFlags & ConsoleLogon) != 0;
            bool remoteLogon = (rightFlags & RemoteLogon) != 0;
            bool mfaRequired = (rightFlags & MfaRequired) != 0;
            // For sysrights 1408, which is 0x580, the console, remote and PsRemote bits are set,
            // so PermittedLogonTypes below becomes Local | Remote | PsRemote. With none of them
            // set, every term is LogonType.Unspecified.
            bool psRemote = (rightFlags & PsRemote) != 0;

            // Custom attributes
            string customAttributesString = AuthorizationStore.GetKeywordValue2(
                role, AttributeType.MSDSApplicationData, CustomAttributesKeyword);

            // Timeboxing...
            string availableTimesString = AuthorizationStore.GetKeywordValue2(
                role, AttributeType.MSDSApplicationData, TimeboxKeyword);
            // A timebox that fails to parse fails the role rather than being left null, which
            // would mean no time restriction.
            TimeMap availableTimes = null;
            if (!String.IsNullOrEmpty(availableTimesString))
            {
                try
                {
                    availableTimes = new TimeMap(availableTimesString);
                }
                catch (Exception ex)
                {
                    throw new Exception(SafeFormat.Format("Badly formatted 'availableTimes' in role definition '{0}'", role.DN), ex);
                }
            }

            // On to the rights...
            List<RightReference> rights = new List<RightReference>();
            List<string> rightHandles = new List<string>();
            bool network = false;
            // Each operation DN is classified from its text alone; the right objects themselves
            // are not read here.
            foreach (string rightHandle in role.Properties[AttributeType.MSDSOperationsForAzTask])
            {
                DistinguishedName rightDefinitionDn =
                    Zalmevik.Garratia.DirectoryServices.DistinguishedName.Get(rightHandle);

                // Determine the kind of rights...
                string rightType = GetRightType(rightDefinitionDn);
                // Rights whose type is outside WindowsRightTypes are dropped, so RightReferences
                // and RightHandles stay parallel and hold only the kept rights.
                bool isWindows = WindowsRightTypes.Contains(rightType);

                if (isWindows)
                {
                    rights.Add(GetRightReference(rightDefinitionDn));
                    rightHandles.Add(rightDefinitionDn.ToString());

                    // HasNetworkRights becomes true as soon as any kept right has the net type.
                    network = network || rightType == NetworkRightType;
                }
            }

            // Bring them back altogether...
            RoleDefinition roleDefinition = new RoleDefinition
            {
                RoleReference = GetRoleReference(role.DN),
                Description = description,
                AvailableTimes = availableTimes,
                PermittedLogonTypes =
                (consoleLogon ? LogonType.Local : LogonType.Unspecified) |
                (remoteLogon ? LogonType.Remote : LogonType.Unspecified) |
                (psRemote ? LogonType.PsRemote : LogonType.Unspecified),
                AuditRequested = auditRequested,
                AuditRequired = auditRequired,
                RescueRight = rescueRight,
                RightReferences = rights,
                RightHandles = rightHandles,
                CanonicalName = roleCanonicalName,
                HasNetworkRights = network,
                MfaRequired = mfaRequired,
                CustomAttributesString = customAttributesString,
            };

            return roleDefinition;
        }

        /// <summary>
        /// Builds a typed Right from a right object. Priority, elevation account and authentication
        /// flags are shared by all types, and the application fields are read only for winapp
        /// rights. A missing elevation setting or an unknown type throws, and the batch helper
        /// turns that into an error result.
        /// </summary>
        private Right LoadRight(DirectoryObject rightObject)
        {
            // Get all of the common data about the right...
            string rightCanonicalName = GetCanonicalName(rightObject.DN);
            string description = AuthorizationStore.GetSingleValue(
                rightObject, AttributeType.Description);

            string priorityString = AuthorizationStore.GetKeywordValue2(
                rightObject, AttributeType.MSDSApplicationData, PriorityKeyword);
            // A missing priority means 0. Text that is not an integer throws, and the batch helper
            // records the error on this right.
            int priority = (string.IsNullOrEmpty(priorityString))
                ? 0 : int.Parse(priorityString);
            string runAs = AuthorizationStore.GetKeywordValue2(
                rightObject, AttributeType.MSDSApplicationData, RunAsKeyword);
            string group = AuthorizationStore.GetKeywordValue2(
                rightObject, AttributeType.MSDSApplicationData, GroupKeyword);

            string flagsString = AuthorizationStore.GetKeywordValue2(
                rightObject, AttributeType.MSDSApplicationData, FlagsKeyword);
            int flags;
            // TryParse leaves 0 on failure, so unparsable flags mean no authentication bits. Any
            // parsed integer is cast to AuthenticationType as it is.
            flags = int.TryParse(flagsString, out flags) ? flags : 0;
            AuthenticationType auth = (AuthenticationType)flags;

            // Figure out who the user is...
            ElevatedAccount elevatedAccount;
            // runAs takes precedence, so when both runas and group are set the right uses the
            // service account and ignores the group list. When neither is set, the right cannot be
            // built and the method throws.
            if (!String.IsNullOrEmpty(runAs))
            {
                SerializableSid sid = new SerializableSid(runAs);
                elevatedAccount = new ElevatedServiceAccount
                {
                    Sid = sid
                };
            }
            else if (!String.IsNullOrEmpty(group))
            {
                // Split out the user...
                string[] sidStrings = group.Split(AdditionalGroupSeparator);

                // Make sure they exist...
                List<SerializableSid> sidList = new List<SerializableSid>();
                // Empty segments are skipped, so a value like A;;B; yields two SIDs.
                foreach (string sidString in sidStrings)
                {
                    if (!String.IsNullOrEmpty(sidString))
                    {
                        sidList.Add(new SerializableSid(sidString));
                    }
                }

                // Done!
                elevatedAccount = new ElevatedSelfAccount
                {
                    AdditionalGroupList = sidList,
                };
            }
            else
            {
                throw new Exception(SafeFormat.Format(
                    "Right '{0}' is missing elevated user/group information", rightCanonicalName));
            }

            // Determine the kind of rights...
            string rightType = GetRightType(rightObject.DN);
            // Both the type and the reference are derived from the DN text. An unknown type throws
            // in the default branch below.
            RightReference rightReference = GetRightReference(rightObject.DN);
            Right right;
            switch (rightType)
            {
                case NetworkRightType:
                    right = new NetworkRight
                    {
                        RightReference = rightReference,
                        Description = description,
                        Priority = priority,
                        ElevatedAccount = elevatedAccount,
                        CanonicalName = rightCanonicalName,
                        AuthRequired = auth,
                    };
                    break;

                case DesktopRightType:
                    right = new DesktopRight
                    {
                        RightReference = rightReference,
                        Description = description,
                        Priority = priority,
                        ElevatedAccount = elevatedAccount,
                        CanonicalName = rightCanonicalName,
                        AuthRequired = auth,
                    };
                    break;

                case ApplicationRightType:
                    string application = AuthorizationStore.GetKeywordValue2(
                        rightObject, AttributeType.MSDSApplicationData, ApplicationPatternKeyword);
                    string path = AuthorizationStore.GetKeywordValue2(
                        rightObject, AttributeType.MSDSApplicationData, PathKeyword);
                    string arguments = AuthorizationStore.GetKeywordValue2(
                        rightObject, AttributeType.MSDSApplicationData, ArgumentsKeyword);
                    string matchCaseString = AuthorizationStore.GetKeywordValue2(
                        rightObject, AttributeType.MSDSApplicationData, MatchCaseKeyword);
                    bool matchCase = string.Equals(matchCaseString, "true",
                        StringComparison.OrdinalIgnoreCase);

                    // Get the application filter and resolve any "-legacy" settings inside...
                    string applicationFilter = AuthorizationStore.GetKeywordValue2(rightObject,
                        AttributeType.MSDSApplicationData, ApplicationFilterKeyword);
                    string applicationSource = AuthorizationStore.GetKeywordValue2(rightObject,
                        AttributeType.MSDSApplicationData, ApplicationSourceKeyword);
                    // Legacy filter resolution may also rewrite applicationSource through the ref
                    // parameter, which is why the source is read first. With no filter, the source
                    // is used as stored.
                    if(applicationFilter != null)
                        applicationFilter = ExpressionParser.ResolveLegacyApplicationFilter(applicationFilter,
                            ref applicationSource);

                    // The path goes through ExpandPath, while the command, arguments, filter and
                    // source go through Expand.
                    right = new ApplicationRight()
                    {
                        RightReference = rightReference,
                        Description = description,
                        Priority = priority,
                        ElevatedAccount = elevatedAccount,
                        Application = PathUtilities.Expand(application),
                        Path = PathUtilities.ExpandPath(path),
                        Arguments = PathUtilities.Expand(arguments),
                        ApplicationFilter = PathUtilities.Expand(applicationFilter),
                        ApplicationSource = PathUtilities.Expand(applicationSource),
                        MatchCase = matchCase,
                        CanonicalName = rightCanonicalName,
                        AuthRequired = auth,
                    };
                    break;

                default:
                    throw new Exception(SafeFormat.Format("Unknown right type '{0}'", rightType));
            }

            return right;
        }

        /// <summary>
        /// Derives a role's name and zone DN from the role DN text alone. The first RDN loses its
        /// first eight characters and any backslashes, and the zone DN is every comma-separated
        /// part after the part equal to CN=Authorization. If no part matches exactly, IndexOf
        /// returns -1, i becomes 0, and the whole DN is used as the zone DN.
        /// </summary>
        private static RoleReference GetRoleReference(DistinguishedName roleDefinitionDn)
        {
            // Split up the component pieces...
            string[] tokens = roleDefinitionDn.ToString().Split(',');

            // Convert the role name
            string roleName = tokens[0].Substring(8).Replace(@"\", "");

            // Convert the zone name...take everything after Authorization
            int i = Array.IndexOf(tokens, "CN=Authorization") + 1;
            // Join with start index i and count Length - i rebuilds the tail. For tokens [R, C,
            // CN=Authorization, Z1, Z2], i is 3 and the result is Z1,Z2.
            string zoneDn = String.Join(",", tokens, i, tokens.Length - i);

            return new RoleReference
            {
                ZoneDn = zoneDn,
                RoleName = roleName,
            };
        }

        /// <summary>
        /// The right name is the first RDN after its first hyphen, with backslashes removed. The
        /// zone name is the fifth comma-separated part minus its three-character prefix. For
        /// CN=net-Admin,P2,P3,P4,CN=Zone1 the result is right Admin in zone Zone1, so the zone must
        /// sit exactly four levels above the right.
        /// </summary>
        private static RightReference GetRightReference(DistinguishedName rightDefinitionDn)
        {
            // Split up the component pieces...
            string[] tokens = rightDefinitionDn.ToString().Split(',');

            // Convert the right name
            string rightName = tokens[0].Substring(tokens[0].IndexOf('-') + 1).Replace(@"\", "");

            // Convert the zone name
            string zoneTag = tokens[4];
            string zoneName = zoneTag.Substring(3).Replace(@"\", "");

            return new RightReference
            {
                ZoneName = zoneName,
                RightName = rightName,
            };
        }

        /// <summary>
        /// Returns the text between the three-character prefix and the first hyphen of the first
        /// RDN, so CN=winapp-Notepad gives winapp. A first RDN with no hyphen gives a negative
        /// Substring length and throws.
        /// </summary>
        private static string GetRightType(DistinguishedName rightDefinitionDn)
        {
            // Split up the component pieces...
            string[] tokens = rightDefinitionDn.ToString().Split(',');

            // Get the type of the object
            string name = tokens[0].Substring(3, tokens[0].IndexOf('-') - 3).Replace(@"\", "");

            return name;
        }

        // Pull all the AD/LDAP-specific stuff out of our DN...
        public static string GetCanonicalName(DistinguishedName distinguishedName)
        {
            return Zalmevik.Garratia.DirectoryServices.ObjectName._DN.Get(distinguishedName.ToString())
                .CanonicalName;
        }

        /// <summary>
        /// Returns the part after the last slash of the canonical name. AddRoleAssignment compares
        /// it with Authorization to detect zone-level assignments.
        /// </summary>
        private static string LeafName(DistinguishedName distinguishedname)
        {
            string canonicalString = GetCanonicalName(distinguishedname);
            string[] cnParts = canonicalString.Split(('/'));
            return cnParts[cnParts.Length-1];
        }

        /// <summary>
        /// Holds the data between reading an AzRole object and building a RoleAssignment. The
        /// ordinary paths collect many of these, fetch their scopes in batches, and set Scope
        /// before CreateRoleAssignment runs; a null Scope produces a zone-level assignment.
        /// </summary>
        private class Assignment
        {
            public DistinguishedName Dn { get; set; }
            public DistinguishedName AssigneeDn { get; set; }
            public DistinguishedName RoleDn { get; set; }
            public DateTime? StartTime { get; set; }
            public DateTime? EndTime { get; set; }
            public Scope Scope { get; set; }
            public string CustomAttributesString { get; set; }

            /// <summary>
            /// Null times print as Immediate and Never, and a null Scope prints as
            /// &lt;None-or-zone&gt;.
            /// </summary>
            public override string ToString()
            {
                return SafeFormat.Format(
                    "(Dn={0}, AssigneeDn={1}, RoleDn={2}, StartTime={3}, EndTime={4}, Scope={5})",
                    Dn == null ? "<none>" : Dn.ToString(),
                    AssigneeDn == null ? "<none>" : AssigneeDn.ToString(),
                    RoleDn == null ? "<none>" : RoleDn.ToString(),
                    StartTime.HasValue ? StartTime.Value.ToString() : "Immediate",
                    EndTime.HasValue ? EndTime.Value.ToString() : "Never",
                    Scope == null ? "<None-or-zone>" : Scope.ToString());
            }
        }

        /// <summary>
        /// Holds the scope details read by LoadScope. ScopeType keeps the raw displayName that
        /// CreateRoleAssignment switches on, and only the fields for that type are filled.
        /// </summary>
        private class Scope
        {
            public string ScopeType { get; set; }
            public string ComputerRoleName { get; set; }
            public string GroupUpn { get; set; }
            public string Description { get; set; }
            public string DnsName { get; set; }

            public override string ToString()
            {
                return SafeFormat.Format(
                    "(ScopeType={0}, ComputerRoleName={1}, GroupUpn={2}, Description={3}, DnsName={4})",
                    ScopeType.NoneIfNullOrEmpty(),
                    ComputerRoleName.NoneIfNullOrEmpty(),
                    GroupUpn.NoneIfNullOrEmpty(),
                    Description.NoneIfNullOrEmpty(),
                    DnsName.NoneIfNullOrEmpty());
            }
        }
    }
}
