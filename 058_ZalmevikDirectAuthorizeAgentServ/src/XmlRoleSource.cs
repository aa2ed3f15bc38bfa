/*
 * Serves zones, rights, role definitions and role assignments to the agent by reading an XML role
 * document supplied at construction. Each lookup by zone starts from GetZoneNode, which scans
 * /root/zones/zone for a zone whose expanded name matches. Names read from the document pass
 * through Expand, which substitutes $(DOMAIN), $(MACHINE), $(LOCALHOST) and $(CURRENT_USER) with
 * values fixed in the constructor. GetRoleDefinition calls GetRight for each referenced right to
 * learn whether the role holds network rights. Both assignment lookups hand each matching node to
 * AddRoleAssignment, which picks the assignment type from where the node sits in the tree. Batch
 * methods wrap per-item failures into Result objects, while bad parts inside one item, such as an
 * unresolvable group or right reference, are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Net;
using System.Xml;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Role data access implementation that pulls data from an XML DOM tree
    /// </summary>
    public class XmlRoleSource : IRoleSource
    {
        /// <summary>
        /// Priority handed to SelectString as the second argument when a right's priority is read.
        /// </summary>
        private const int DefaultPriority = 100;
        /// <summary>
        /// Document every query runs against; it is held for the life of the object and never
        /// modified here.
        /// </summary>
        private readonly XmlDocument m_roleDocument;
        /// <summary>
        /// Substitution values for Expand, computed once in the constructor, so a later change of
        /// domain or host name is not seen until a new instance is built.
        /// </summary>
        private readonly string m_domain;
        private readonly string m_machine;
        private readonly string m_localhost;
        private readonly string m_currentUser;

        /// <summary>
        /// initializes a new instance of the XmlRoleSource class with the specified role document
        /// </summary>
        public XmlRoleSource(XmlDocument roleDocument)
        {
            if (roleDocument == null)
                throw new ArgumentNullException("roleDocument");
            m_roleDocument = roleDocument;
            // The domain DNS name comes from the ADSI ADSystemInfo COM object, created from its
            // CLSID; a failure to create it or read the name makes the constructor throw.
            var adsysType = Type.GetTypeFromCLSID(ADSystemInfo.Clsid);
            var ads = (IADsADSystemInfo)Activator.CreateInstance(adsysType);
            m_domain = ads.DomainDnsName;
            m_machine = Environment.MachineName;
            // Dns.GetHostEntry with an empty string resolves the local host; lower-casing makes
            // $(LOCALHOST) always expand to a lower-case host name.
            m_localhost = Dns.GetHostEntry(string.Empty).HostName.ToLower();
            m_currentUser = string.Empty;
        }

        /// <summary>
        /// Gets the requested zone.
        /// </summary>
        public Zone GetZone(string zoneHandle)
        {
            // The handle is used both as the zone's lookup name and as the returned zone's Name
            // and ZoneHandle.
            if (string.IsNullOrEmpty(zoneHandle))
                throw new ArgumentException("Zone may not be null or empty", "zoneHandle");
            var zoneNode = GetZoneNode(zoneHandle);
            // Description and parent zone are expanded just as the zone name was, so a parent
            // written as "$(DOMAIN)" resolves to the same text a zone name would.
            var description = Expand(zoneNode.SelectString("description"));
            var parentZone = Expand(zoneNode.SelectString("parentZone"));
            return new Zone {Name = zoneHandle, ZoneHandle = zoneHandle, Description = description, ParentZoneHandle = parentZone};
        }

        /// <summary>
        /// Gets the specified rights from a zone.  Rights that could not be fetched are returned with their exception.
        /// </summary>
        public IEnumerable<Result<string, Right>> GetRights(IEnumerable<string> rightHandles)
        {
            // Returns one Result per handle in input order; a handle that fails, including a null
            // one, yields a Result carrying the exception instead of a value, so one bad right
            // never stops the batch.
            var results = new List<Result<string, Right>>();
            foreach (var rightHandle in rightHandles)
            {
                try
                {
                    var ret = GetRight(rightHandle);
                    results.Add(new Result<string, Right> {Key = rightHandle, Value = ret});
                }
                catch (Exception ex)
                {
                    results.Add(new Result<string, Right> {Key = rightHandle, Exception = ex});
                }
            }
            return results;
        }

        /// <summary>
        /// Gets the specified right from a zone.
        /// </summary>
        public Right GetRight(string rightHandle)
        {
            if (rightHandle == null)
                throw new ArgumentNullException("rightHandle");
            // RightReference splits the handle into the zone name and right name used below.
            var rightReference = new RightReference(rightHandle);
            var zoneNode = GetZoneNode(rightReference.ZoneName);
            XmlNode rightNode = null;
            // The first rightDefinition in the zone whose expanded name equals the right name
            // wins; later duplicates are never reached.
            foreach (XmlNode node in zoneNode.SelectNodes("rightDefinitions/rightDefinition"))
            {
                var rightName = Expand(node.SelectString("name"));
                if (rightName == rightReference.RightName)
                {
                    rightNode = node;
                    break;
                }
            }
            if (rightNode == null)
                throw new Exception(SafeFormat.Format("Right '{0}' not found", rightReference));

            var description = Expand(rightNode.SelectString("description"));
            // int.Parse throws on text that is not an integer, so a malformed priority fails the
            // whole right.
            var priority = int.Parse(rightNode.SelectString("priority", DefaultPriority.ToString()));
            var runAs = rightNode.SelectNodes("runAs");
            // Zero or several runAs elements fail the right here, before its type is read.
            if (runAs.Count != 1)
                throw new Exception(SafeFormat.Format("Right '{0}' should have exactly one 'runAs' element", rightReference));
            var runAsType = rightNode.SelectString("runAs/@type");
            ElevatedAccount elevatedAccount;
            switch (runAsType)
            {
                case "serviceAccount":
                    // Get SID of the service account.  We only have the account name from the XML to work with.
                    var serviceAccount = Expand(rightNode.SelectString("runAs/userName"));
                    // WindowsIdentity built from a name resolves the account and throws if it
                    // cannot, which fails the right; only its User SID is kept.
                    elevatedAccount = new ElevatedServiceAccount {Sid = (SerializableSid)new WindowsIdentity(serviceAccount).User};
                    break;
                case "self":
                    var additionalGroups = new List<SerializableSid>();
                    // Each additional group is resolved on its own: one that cannot be found is
                    // logged and dropped, so the right still loads with the remaining groups.
                    foreach (var upn in rightNode.SelectStrings("runAs/additionalGroups/upn"))
                    {
                        var expandedUpn = Expand(upn);
                        try
                        {
                            additionalGroups.Add(GetGroupSid(expandedUpn));
                        }
                        catch (Exception ex)
                        {
                            Log.Warning("Skipping additional group '{0}' in right '{1}': {2}", expandedUpn, rightReference, ex);
                        }
                    }
                    elevatedAccount = new ElevatedSelfAccount {AdditionalGroupList = additionalGroups};
                    break;
                default:
                    throw new Exception(SafeFormat.Format("Don't know about runAs type '{0}' in right '{1}'", runAsType,
                                                          rightReference));
            }

            // Flags are OR-ed together, so passwordRequired and mfaRequired both true give Static
            // | Mfa, and neither gives None.
            var authRequired = AuthenticationType.None;
            authRequired |= rightNode.SelectBool("passwordRequired") ? AuthenticationType.Static : AuthenticationType.None;
            authRequired |= rightNode.SelectBool("mfaRequired") ? AuthenticationType.Mfa : AuthenticationType.None;
            // The type attribute on the right element picks the concrete Right class; any value
            // other than application, desktop or network fails the right.
            var rightType = rightNode.SelectString("@type");
            Right right;
            switch (rightType)
            {
                case "application":
                    var application = rightNode.SelectString("application");
                    var path = rightNode.SelectString("path");
                    var arguments = rightNode.SelectString("arguments");
                    var matchCase = rightNode.SelectBool("matchCase");
                    var filter = rightNode.SelectString("filter");
                    var appsrc = rightNode.SelectString("appsrc");

                    // Resolve legacy application filter string
                    if (filter != null) 
                    {
                        // ResolveLegacyApplicationFilter can rewrite appsrc through the ref
                        // argument, so it must run before appsrc is expanded into
                        // ApplicationSource below.
                        filter = ExpressionParser.ResolveLegacyApplicationFilter(filter, ref appsrc);
                    }

                    // Application fields are expanded with PathUtilities rather than Expand, so
                    // the $(...) tokens handled by Expand are not applied to them; Path uses
                    // ExpandPath, the rest Expand.
                    right = new ApplicationRight
                                {
                                    RightReference = rightReference,
                                    Description = description,
                                    Priority = priority,
                                    ElevatedAccount = elevatedAccount,
                                    CanonicalName = rightReference.ToString(),
                                    AuthRequired = authRequired,
                                    Application =  PathUtilities.Expand(application),
                                    Path = PathUtilities.ExpandPath(path),
                                    Arguments = PathUtilities.Expand(arguments),
                                    MatchCase = matchCase,
                                    ApplicationFilter = PathUtilities.Expand(filter),
                                    ApplicationSource = PathUtilities.Expand(appsrc)
                                };
                    break;
                case "desktop":
                    right = new DesktopRight
                                {
                                    RightReference = rightReference,
                                    Description = description,
                                    Priority = priority,
                                    ElevatedAccount = elevatedAccount,
                                    CanonicalName = rightReference.ToString(),
                                    AuthRequired = authRequired
                                };
                    break;
                case "network":
                    right = new NetworkRight
                                {
                                    RightReference = rightReference,
                                    Description = description,
                                    Priority = priority,
                                    ElevatedAccount = elevatedAccount,
                                    CanonicalName = rightReference.ToString(),
                                    AuthRequired = authRequired
                                };
                    break;
                default:
                    throw new Exception(SafeFormat.Format("Don't know about right type '{0}' in right '{1}'", rightType,
                                                          rightReference));
            }
            return right;
        }

        /// <summary>
        /// Returns the specified role definitions.
        /// </summary>
        public IEnumerable<Result<string, RoleDefinition>> GetRoleDefinitions(IEnumerable<string> roleHandles)
        {
            // Same batching rule as GetRights: one Result per handle, in order, with failures
            // carried as exceptions rather than thrown.
            var results = new List<Result<string, RoleDefinition>>();
            foreach (var roleHandle in roleHandles)
            {
                try
                {
                    var ret = GetRoleDefinition(roleHandle);
                    results.Add(new Result<string, RoleDefinition> {Key = roleHandle, Value = ret});
                }
                catch (Exception ex)
                {
                    results.Add(new Result<string, RoleDefinition> {Key = roleHandle, Exception = ex});
                }
            }
            return results;
        }

        /// <summary>
        /// Looks up the role definition by role name.
        /// </summary>
        /// <param name="roleHandle">name of the role</param>
        /// <returns>the specified role definition</returns>
        public RoleDefinition GetRoleDefinition(string roleHandle)
        {
            if (roleHandle == null)
                throw new ArgumentNullException("roleHandle");
            // RoleReference supplies the zone (ZoneDn) whose node is searched and the role name
            // matched against each expanded roleDefinition name.
            var roleReference = new RoleReference(roleHandle);
            var zoneNode = GetZoneNode(roleReference.ZoneDn);
            XmlNode roleNode = null;
            // As with rights, the first roleDefinition whose expanded name matches is used.
            foreach (XmlNode node in zoneNode.SelectNodes("roleDefinitions/roleDefinition"))
            {
                var roleName = Expand(node.SelectString("name"));
                if (roleName == roleReference.RoleName)
                {
                    roleNode = node;
                    break;
                }
            }
            if (roleNode == null)
                throw new Exception(SafeFormat.Format("Unable to find role '{0}'", roleReference));

            // Unlike the right name and description, availableTimes and logonType are read without
            // Expand.
            var description = Expand(roleNode.SelectString("description"));
            TimeMap availableTimes = null;
            var availableTimesString = roleNode.SelectString("availableTimes");
            if (!string.IsNullOrEmpty(availableTimesString))
            {
                // A malformed availableTimes fails the role rather than leaving AvailableTimes
                // null, which would mean no time restriction.
                try
                {
                    availableTimes = new TimeMap(availableTimesString);
                }
                catch (Exception ex)
                {
                    throw new Exception(SafeFormat.Format("Badly formatted 'availableTimes' in role definition '{0}'", roleReference), ex);
                }
            }

            // LogonType.Any is kept when logonType is missing. Names match in any letter case, so
            // "console" is Console; a value that is not a name of the enum fails the role.
            var logonType = LogonType.Any;
            var logonTypeStr = roleNode.SelectString("logonType");
            try
            {
                if (!string.IsNullOrEmpty(logonTypeStr))
                    logonType = (LogonType)Enum.Parse(typeof(LogonType), logonTypeStr, true);
            }
            catch (Exception ex)
            {
                throw new Exception(SafeFormat.Format("Unknown logonType '{0}' in role definition '{1}'", logonTypeStr, roleReference), ex);
            }
            // These three flags are read as they stand and copied onto the definition unchanged.
            var auditRequested = roleNode.SelectBool("auditRequested");
            var auditRequired = roleNode.SelectBool("auditRequired");
            var rescueRight = roleNode.SelectBool("rescueRight");

            var rightReferences = new List<RightReference>();
            bool hasNetworkRights = false;
            // Each right reference is handled inside its own try, so a bad one is logged and
            // skipped while the rest of the role still loads.
            foreach (var rightStr in roleNode.SelectStrings("rights/rightReference"))
            {
                try
                {
                    var expandedRightStr = Expand(rightStr);
                    var rightReference = new RightReference(expandedRightStr);
                    // Duplicates are judged by RightReference equality; a repeat throws into the
                    // catch below, so only the first occurrence is kept.
                    if (rightReferences.Contains(rightReference))
                        throw new Exception("Right already referenced");
                    // The reference is added before GetRight runs, so a reference whose right
                    // fails to load stays in RightReferences but does not count toward
                    // HasNetworkRights.
                    rightReferences.Add(rightReference);

                    // check whether this references a network right or not
                    var right = GetRight(expandedRightStr);
                    // Once any referenced right is a NetworkRight the flag stays true; a role with
                    // no loadable rights keeps it false.
                    hasNetworkRights |= right is NetworkRight;
                } catch (Exception ex)
                {
                    Log.Warning("Skipping right '{0}' in role '{1}': {2}", rightStr, roleReference, ex);
                }
            }

            // RightHandles mirrors RightReferences in the same order, as the string form of each
            // reference.
            var roleDefinition = new RoleDefinition
                                     {
                                         RoleReference = roleReference,
                                         Description = description,
                                         AvailableTimes = availableTimes,
                                         PermittedLogonTypes = logonType,
                                         AuditRequested = auditRequested,
                                         AuditRequired = auditRequired,
                                         RescueRight = rescueRight,
                                         CanonicalName = roleReference.ToString(),
                                         HasNetworkRights = hasNetworkRights,
                                         RightReferences = rightReferences,
                                         RightHandles = new List<string>(rightReferences.Select(right => right.ToString()))
                                     };
            return roleDefinition;
        }

        /// <summary>
        /// Collects all role assignments that affect the members of the specified role directory data object for the
        /// specified users or groups.
        /// </summary>
        /// <param name="sids">the user and group SIDs for which to fetch role assignments</param>
        /// <returns>the role assignments granted to the specific users</returns>
        public IEnumerable<Result<SerializableSid, RoleAssignmentList>> GetRoleAssignments(IEnumerable<SerializableSid> sids)
        {
            // Each input SID yields exactly one Result, in input order; a lookup failure for one
            // SID is stored on its Result and the loop moves on.
            var results = new List<Result<SerializableSid, RoleAssignmentList>>();
            foreach (SerializableSid s in sids)
            {
                // The SID is converted to a SecurityIdentifier for the private overload and used,
                // converted back, as the Result key.
                SecurityIdentifier sid = (SecurityIdentifier)s;
                var ret = new Result<SerializableSid, RoleAssignmentList>();
                ret.Key = sid;
                try
                {
                    ret.Value = GetRoleAssignments(sid);
                }
                catch (Exception ex)
                {
                    ret.Exception = ex;
                }
                results.Add(ret);
            }
            return results;
        }

        /// <summary>
        /// Collects all role assignments that affect the members of the specified role directory data object for the
        /// specified user or group.  This method is invoked by the public method above.
        /// </summary>
        RoleAssignmentList GetRoleAssignments(SecurityIdentifier memberSid)
        {
            if (memberSid == null)
                throw new ArgumentNullException("memberSid");
            var roleAssignments = new RoleAssignmentList();
            string memberUpn;
            // Two fixed SIDs map to the reserved names AllAd and AllWindows, the same pairing
            // GetAllAssignments uses in reverse, so assignments written with those names match
            // without a directory lookup.
            if (memberSid.Equals(new SecurityIdentifier("S-1-5-37-38")))
            {
                memberUpn = "AllAd";
            }
            else if (memberSid.Equals(new SecurityIdentifier("S-1-5-37-37")))
            {
                memberUpn = "AllWindows";
            }
            else
            {
                // Other SIDs are turned into an account name, then translated from the
                // SAM-compatible form to a UPN; if translation gives nothing, the account name
                // itself is compared, so only assignments written in that form will match.
                var memberName = NameFormats.GetAccountName(memberSid);
                if (string.IsNullOrEmpty(memberName))
                    throw new Exception(SafeFormat.Format("Unable to find SAM name of SID {0}", memberSid));
                memberUpn = NameFormats.TranslateName(memberName, NameFormats.ExtendedNameFormat.NameSamCompatible,
                                                      NameFormats.ExtendedNameFormat.NameUserPrincipal);
                if (string.IsNullOrEmpty(memberUpn))
                {
                    memberUpn = memberName;
                }
            }
            // The // path searches the whole document, so assignments in any zone, computer role
            // or computer are found, not one zone's.
            foreach (XmlNode assignment in m_roleDocument.SelectNodes("//roleAssignments/roleAssignment"))
            {
                var upnStr = Expand(assignment.SelectString("upn"));
                if (string.IsNullOrEmpty(upnStr))
                {
                    Log.Verbose("Ignoring assignment node that is missing a upn: {0}", assignment.OuterXml);
                    continue;
                }
                // Matching is an exact, case-sensitive string comparison of the expanded upn with
                // the member name worked out above.
                if (upnStr != memberUpn)
                    continue;
                
                try
                {
                    // The upn type is checked only for matching nodes; a missing or unknown type
                    // skips that assignment with a warning instead of failing the lookup.
                    var upnType = assignment.SelectString("upn/@type");
                    if (upnType == null ||
                        (upnType != "user" && upnType != "group"))
                        throw new Exception(SafeFormat.Format("Invalid UPN type: '{0}'", upnType.NoneIfNullOrEmpty()));
                    bool upnIsGroup = upnType == "group";

                    AddRoleAssignment(memberSid, upnStr, upnIsGroup, assignment, roleAssignments);
                }
                catch (Exception ex)
                {
                    Log.Warning("Skipping role assignment for '{0}': {1}", memberUpn, ex);
                }
            }
            return roleAssignments;
        }

        /// <summary>
        /// Returns all role assignments in the specified zone.
        /// </summary>
        public RoleAssignmentList GetAllAssignments(string zoneHandle)
        {
            // Unlike the per-SID lookup, only assignments directly under this zone's
            // roleAssignments element are read, so assignments under computer roles or computers
            // are not returned.
            if (string.IsNullOrEmpty(zoneHandle))
                throw new ArgumentException("Zone may not be null or empty", "zoneHandle");
            var zoneNode = GetZoneNode(zoneHandle);
            var roleAssignments = new RoleAssignmentList();
            foreach (XmlNode assignment in zoneNode.SelectNodes("roleAssignments/roleAssignment"))
            {
                try 
                {
                    // A missing or invalid upn type is thrown inside the try, so the assignment is
                    // logged and skipped rather than failing the whole list.
                    var upnType = assignment.SelectString("upn/@type");
                    if (upnType == null || 
                        (upnType != "user" && upnType != "group"))
                        throw new Exception(SafeFormat.Format("Invalid UPN type: '{0}'", upnType.NoneIfNullOrEmpty()));
                    bool upnIsGroup = upnType == "group";

                    var memberName = Expand(assignment.SelectString("upn"));
                    SecurityIdentifier memberSid;
                    // The reserved names AllAd and AllWindows map straight to their fixed SIDs;
                    // any other name must resolve through LookupAccountName with no system name,
                    // or the assignment is skipped.
                    switch (memberName)
                    {
                        case "AllAd":
                            memberSid = new SecurityIdentifier("S-1-5-37-38");
                            break;
                        case "AllWindows":
                            memberSid = new SecurityIdentifier("S-1-5-37-37");
                            break;
                        default:
                            var memberSidString = Account.LookupAccountName(null, memberName);
                            if (string.IsNullOrEmpty(memberSidString))
                                throw new Exception(SafeFormat.Format("Unable to find SID for '{0}'", memberName));
                            memberSid = new SecurityIdentifier(memberSidString);
                            break;
                    }

                    AddRoleAssignment(memberSid, memberName, upnIsGroup, assignment, roleAssignments);
                }
                catch (Exception ex)
                {
                    Log.Warning("Skipping role assignment: {0}", ex);
                }
            }
            return roleAssignments;
        }

        /// <summary>
        /// Assignee lookup is not supported by the XML role source.
        /// </summary>
        public IEnumerable<Result<string, Assignee>> GetAssignees(string zoneHandle, IEnumerable<string> assigneeHandles)
        {
            throw new NotSupportedException("Assignee lookup is not supported by the XML role source");
        }

        void AddRoleAssignment(
            SecurityIdentifier memberSid, string memberUpn, bool upnIsGroup,
            XmlNode assignmentNode, RoleAssignmentList roleAssignments)
        {
            // Start and end times are passed through as read.
            DateTime? startTime = assignmentNode.SelectDateTime("startTime");
            DateTime? endTime = assignmentNode.SelectDateTime("endTime");

            // The roleReference text is expanded before parsing, so tokens such as $(DOMAIN) can
            // appear in it.
            var roleReference = new RoleReference(Expand(assignmentNode.SelectString("roleReference")));
            // The assignment node is assumed to sit under a roleAssignments element inside its
            // container, so two ParentNode steps reach the zone, computerRole or computer that
            // scopes it.
            XmlNode containerNode = assignmentNode.ParentNode.ParentNode;
            // Zone-scoped assignments take the zone name straight from the container and, unlike
            // the other branches, never check it for empty.
            if (containerNode.LocalName == "zone")
            {
                // zone-scoped role assignment
                var zoneName = containerNode.SelectString("name");
                roleAssignments.Add(new ZoneRoleAssignment
                                        {
                                            AssigneeHandle = memberUpn,
                                            ZoneHandle = zoneName,
                                            Sid = memberSid,
                                            SidIsGroup = upnIsGroup,
                                            SidIsLocal = false,
                                            StartTime = startTime,
                                            EndTime = endTime,
                                            RoleReference = roleReference,
                                            RoleHandle = roleReference.ToString(),
                                            CanonicalName = "N/A",
                                            ZoneCanonicalName = zoneName
                                        });
            }
            else if (containerNode.LocalName == "computerRole")
            {
                // computer role-scoped role assignment
                var zoneName = containerNode.ParentNode.ParentNode.SelectString("name");
                var computerRoleName = containerNode.SelectString("name");
                var description = containerNode.SelectString("description");
                var groupName = containerNode.SelectString("groupName");
                // An empty zone name or group name throws, which the callers catch and log,
                // skipping this assignment.
                if (string.IsNullOrEmpty(zoneName))
                    throw new Exception("Unable to determine computer role's zone");
                if (string.IsNullOrEmpty(groupName))
                    throw new Exception("Computer role is missing a computer group");
                roleAssignments.Add(new ComputerRoleRoleAssignment
                                        {
                                            AssigneeHandle = memberUpn,
                                            ZoneHandle = zoneName,
                                            Sid = memberSid,
                                            SidIsGroup = upnIsGroup,
                                            SidIsLocal = false,
                                            StartTime = startTime,
                                            EndTime = endTime,
                                            RoleReference = roleReference,
                                            RoleHandle = roleReference.ToString(),
                                            CanonicalName = "N/A",
                                            ZoneCanonicalName = zoneName,
                                            ComputerRoleName = groupName,
                                            Description = description
                                        });
            }
            else if (containerNode.LocalName == "computer")
            {
                // computer-scoped role assignment
                var zoneName = containerNode.ParentNode.ParentNode.SelectString("name");
                var dnsName = containerNode.SelectString("name");
                roleAssignments.Add(new ComputerRoleAssignment
                                        {
                                            AssigneeHandle = memberUpn,
                                            ZoneHandle = zoneName,
                                            Sid = memberSid,
                                            SidIsGroup = upnIsGroup,
                                            SidIsLocal = false,
                                            StartTime = startTime,
                                            EndTime = endTime,
                                            RoleReference = roleReference,
                                            RoleHandle = roleReference.ToString(),
                                            CanonicalName = "N/A",
                                            ZoneCanonicalName = zoneName,
                                            DnsName = dnsName
                                        });
            }
            else
                throw new Exception("Misplaced role assignment");
        }

        /// <summary>
        /// Returns the first zone under /root/zones whose expanded name equals the argument
        /// exactly; no match throws, so callers never receive null.
        /// </summary>
        XmlNode GetZoneNode(string zoneName)
        {
            foreach (XmlNode zoneNode in m_roleDocument.SelectNodes("/root/zones/zone"))
            {
                var zoneNameInDoc = Expand(zoneNode.SelectString("name"));
                if (zoneNameInDoc == zoneName)
                    return zoneNode;
            }
            throw new Exception(SafeFormat.Format("Zone '{0}' not found", zoneName));
        }

        SerializableSid GetGroupSid(string upn)
        {
            Log.Verbose("Loading group '{0}'", upn);

            string accountName;
            // A string with exactly one '@' is looked up as name and domain, so "ops@dom" searches
            // domain "dom" for "ops"; no '@' or several, as in "a@b@c", passes the whole string
            // with no domain.
            var split = upn.Split('@');
            if (split.Length == 2)
            {
                var samName = split[0];
                var domain = split[1];
                accountName = Account.LookupAccountName(domain, samName);
            }
            else
            {
                accountName = Account.LookupAccountName(null, upn);
            }
            // An empty result means the account was not found and throws, which GetRight catches
            // to skip this one group.
            if (string.IsNullOrEmpty(accountName))
                throw new Exception(SafeFormat.Format("Unable to find SID of '{0}'", upn));
            return new SerializableSid(accountName);
        }

        /// <summary>
        /// Null passes through as null so optional elements stay absent; other text has each token
        /// replaced in turn, case-sensitively, with the values fixed at construction.
        /// </summary>
        private string Expand(string val)
        {
            if (val == null)
                return null;
            val = val.Replace("$(DOMAIN)", m_domain);
            val = val.Replace("$(MACHINE)", m_machine);
            val = val.Replace("$(LOCALHOST)", m_localhost);
            val = val.Replace("$(CURRENT_USER)", m_currentUser);
            return val;
        }
    }
}
