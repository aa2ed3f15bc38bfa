/*
 * Reads and writes authorization records in a directory. It finds a zone's authorization store and
 * the task and role containers under it, checks for a "Windows Login" role and for an assignment
 * of the computer domain's Domain Admins group to that role, and creates both with audit events.
 * It also parses key/value application data and writes join time, license type and
 * privilege-elevation entries onto a computer object. The three public role entry points follow
 * the same chain: resolve the Domain Admins SID, then the store (GetZoneDzStoreObject), then the
 * containers (GetZoneDzContainer), then the role (FindRole). Every member is static, so calls
 * share no state apart from the constant names and keys.
 */
using Zalmevik.Garratia.DirectoryServices;
using SearchScope = Zalmevik.Garratia.DirectoryServices.SearchScope;
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using Zalmevik.Garratia;
using System.Collections.Generic;
using Zalmevik.DirectAuthorize.Common.Properties;
using System.Management;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Declares only constants and static methods, so instances carry nothing and calls are
    /// independent of each other.
    /// </summary>
    public class AuthorizationStore
    {
        /// <summary>
        /// Result of CheckRoleAssignmentStatus. The role is checked before the assignment, so
        /// NeedRole is returned whenever the role is missing, whether or not an assignment exists.
        /// </summary>
        public enum RoleAssignmentStatus
        {
            Normal = 0,
            NeedRole = 1,
            NeedAssignment = 2
        }

        // DirectAuthorize store
        private const string AZAPP_NAME = "SystemAuthorization";

        // DirectAuthorize store containers
        private const string AZROLE_CONTAINER_NAME_PREFIX = "AzRoleObjectContainer-";
        /// <summary>
        /// Container names are one of these prefixes followed by the store's common name. For a
        /// store named "X" the task container is "AzTaskObjectContainer-X".
        /// </summary>
        private const string AZTASK_CONTAINER_NAME_PREFIX = "AzTaskObjectContainer-";

        // Roles (AzTask)
        private const string WINDOWS_LOGIN_ROLE_NAME = "Windows Login";
        /// <summary>
        /// Written as the description of the AzTask that CreateWindowsLoginRole creates.
        /// </summary>
        private const string WINDOWS_LOGIN_ROLE_DESC = "Predefined system role for general Windows login users.";

        // Well-known object name prefix
        private const string ROLE_NAME_PREFIX = "role-";
        /// <summary>
        /// Role objects are named ROLE_NAME_PREFIX plus the role name, for example "role-Windows
        /// Login". Assignment objects are named ASSIGNMENT_NAME_PREFIX plus a new GUID, so repeated
        /// creations never reuse a name.
        /// </summary>
        private const string ASSIGNMENT_NAME_PREFIX = "CRA_";

        // Keys for role app data stored in directory
        private const string ROLE_APPDATA_SYSRIGHTS = "sysrights";
        /// <summary>
        /// SetCrammedAttributeWithoutCommit lower-cases keys, so this one is stored as
        /// "allowlocaluser". GetKeywordValue2 matches keys case-insensitively, so either spelling
        /// reads it back.
        /// </summary>
        private const string ROLE_APPDATA_ALLOW_LOCAL_USER = "allowLocalUser";

        // Bit assignments for values specified by sysrights in the above attribute.
        private const int SYSRIGHTS_CONSOLE_LOGON   = 0x0080; // interactive console logon
        private const int SYSRIGHTS_REMOTE_LOGON     = 0x0100; // 'remote interactive' including RDP and Remote Desktop
        private const int SYSRIGHTS_PSREMOTE_ACCESS = 0x0400; // PowerShell remote access/execution

        /// <summary>
        /// Combines to 0x0580, which is 1408 in decimal. CreateWindowsLoginRole stores it as the
        /// decimal string "1408".
        /// </summary>
        private const int SYSRIGHTS_DEFAULT = SYSRIGHTS_CONSOLE_LOGON
                                        | SYSRIGHTS_REMOTE_LOGON
                                        | SYSRIGHTS_PSREMOTE_ACCESS;

        // Keys for assignment app data stored in directory
        private const string ASSIGNMENT_APPDATA_PTYPE = "ptype";

        // Values for assignment app data stored in directory
        private const string PTYPE_GROUP = "g";
        /// <summary>
        /// Chosen by GetPrincipalType from the assignee's class. Any other class gets an empty
        /// string.
        /// </summary>
        private const string PTYPE_USER = "u";

        /// <summary>
        /// Reads the keyword from the single-valued '='-style data via GetKeywordValue2 and treats
        /// the number as a Windows FILETIME in UTC. It returns null when the key is absent, empty
        /// or not a number. A negative number parses, but FromFileTimeUtc throws on it instead of
        /// returning null.
        /// </summary>
        public static DateTime? GetDateTime(DirectoryObject directoryObject, AttributeType attrType, string keyword)
        {
            DateTime? result = null;
            string value = GetKeywordValue2(directoryObject, attrType, keyword);
            if (!string.IsNullOrEmpty(value))
            {
                long ft;
                if (long.TryParse(value, out ft))
                {
                    result = DateTime.FromFileTimeUtc(ft);
                }
            }
            return result;
        }

        /// <summary>
        /// Scans every value of a multi-valued attribute shaped like "key:value". Only the text
        /// before the first ':' is compared, ignoring case. The first match wins, and everything
        /// after that colon is returned, including any further colons. For example, "JoinTime:42"
        /// with keyword "jointime" gives "42". Returns null when nothing matches.
        /// </summary>
        public static string GetKeywordValue(DirectoryObject directoryObject, AttributeType attrType, string keyword)
        {
            foreach (string value in directoryObject.Properties[attrType])
            {
                int pos = value.IndexOf(':');
                if (pos >= 0 && string.Compare(value.Substring(0, pos), keyword, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return value.Remove(0, pos + 1);
                }
            }
            return null;
        }

        /// <summary>
        /// Differs from GetKeywordValue in both format and shape. The attribute must hold exactly
        /// one value, and that value is split into segments by SplitAppData, each read as
        /// "key=value". For "sysrights=1408|allowlocaluser=True", the keyword "SysRights" returns
        /// "1408".
        /// </summary>
        public static string GetKeywordValue2(DirectoryObject directoryObject, AttributeType attrType, string keyword)
        {
            string appdata = GetSingleValue(directoryObject, attrType);
            if (string.IsNullOrEmpty(appdata))
            {
                return null;
            }

            // appdata is encoded as CRAMMED - Compressed and Reformatted ADaM Data.
            // Parse it here to search for the specific keyword
            foreach (string s in SplitAppData(appdata))
            {
                int pos = s.IndexOf('=');
                if (pos >= 0 && string.Compare(s.Substring(0, pos), keyword, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return s.Remove(0, pos + 1);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for a missing or empty attribute. It throws when there is more than one
        /// value, so callers never silently get an arbitrary one.
        /// </summary>
        public static string GetSingleValue(DirectoryObject directoryObject, AttributeType attrType)
        {
            ValueCollection values = directoryObject.Properties[attrType];
            if (values == null || values.Count == 0)
            {
                return null;
            }
            if (values.Count > 1)
            {
                throw new Exception("Extra attribute values");
            }
            return values.First().ToString();
        }

        /// <summary>
        /// Throws on null arguments, on a missing Domain Admins group, and (through the helpers) on
        /// a missing store or container. It reports a status only once the store structure exists.
        /// </summary>
        internal static RoleAssignmentStatus CheckRoleAssignmentStatus(DirectoryService ds, AdGuid ZoneGuid)
        {
            if (ds == null)
            {
                throw new ArgumentNullException("ds");
            }
            if (ZoneGuid == null)
            {
                throw new ArgumentNullException("ZoneGuid");
            }
            using (DirectoryObject zoneObject = ChangeZone.GetZoneObject(ds, ZoneGuid))
            {
                // The SID comes from the domain this computer is joined to, not from ds. ds is
                // then used only to resolve it to an object.
                SecurityIdentifier sid = GetDomainAdministratorsGroupSid();
                if (sid == null)
                {
                    throw new DirectAuthorizeException(Resources.ErrorCannotFindDomainAdministratorsGroup);
                }

                // Find store object and container objects
                using (DirectoryObject storeObject = GetZoneDzStoreObject(zoneObject))
                {
                    using (DirectoryObject domainObject = ds.GetDirectoryObject(sid))
                    {
                        if (domainObject == null || !domainObject.IsExists)
                        {
                            throw new DirectAuthorizeException(Resources.ErrorCannotFindDomainAdministratorsGroup);
                        }

                        // The role container is searched only after the role is found, because
                        // without a role there is nothing to match an assignment against.
                        using (DirectoryObject taskContainerObject = GetZoneDzContainer(storeObject, AZTASK_CONTAINER_NAME_PREFIX))
                        {
                            // Role objects is there or not
                            using (DirectoryObject roleObject = FindRole(taskContainerObject, WINDOWS_LOGIN_ROLE_NAME))
                            {
                                if (roleObject == null)
                                {
                                    return RoleAssignmentStatus.NeedRole;
                                }

                                using (DirectoryObject roleContainerObject = GetZoneDzContainer(storeObject, AZROLE_CONTAINER_NAME_PREFIX))
                                {
                                    // Role assignment objects is there or not
                                    if (!HasRoleAssignment(roleContainerObject, domainObject, roleObject))
                                    {
                                        return RoleAssignmentStatus.NeedAssignment;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return RoleAssignmentStatus.Normal;
        }

        /// <summary>
        /// A permission probe. The result is false if the role is missing and an AzTask cannot be
        /// created, or if an AzRole cannot be created in the role container. The second check runs
        /// even when the role already exists. It does not check whether an assignment is already
        /// present.
        /// </summary>
        internal static bool CanCreateRoleAssignment(DirectoryService ds, AdGuid ZoneGuid, bool performAuditTrail = false, 
            SecurityIdentifier userSid = null, string auditTrailMessge = null, bool alternateUser = false)
        {
            bool canCreate = true;

            if (ds == null)
            {
                throw new ArgumentNullException("ds");
            }
            if (ZoneGuid == null)
            {
                throw new ArgumentNullException("ZoneGuid");
            }
            using (DirectoryObject zoneObject = ChangeZone.GetZoneObject(ds, ZoneGuid))
            {
                SecurityIdentifier sid = GetDomainAdministratorsGroupSid();
                if (sid == null)
                {
                    throw new DirectAuthorizeException(Resources.ErrorCannotFindDomainAdministratorsGroup);
                }

                // Find store object and container objects
                using (DirectoryObject storeObject = GetZoneDzStoreObject(zoneObject))
                {
                    using (DirectoryObject domainObject = ds.GetDirectoryObject(sid))
                    {
                        if (domainObject == null || !domainObject.IsExists)
                        {
                            throw new DirectAuthorizeException(Resources.ErrorCannotFindDomainAdministratorsGroup);
                        }

                        using (DirectoryObject taskContainerObject = GetZoneDzContainer(storeObject, AZTASK_CONTAINER_NAME_PREFIX))
                        {
                            using (DirectoryObject roleObject = FindRole(taskContainerObject, WINDOWS_LOGIN_ROLE_NAME))
                            {
                                // Role objects is there or not
                                if (roleObject == null && !taskContainerObject.CanCreateChild(ClassType.AzTask))
                                {
                                    canCreate = false;
                                }

                                using (DirectoryObject roleContainerObject = GetZoneDzContainer(storeObject, AZROLE_CONTAINER_NAME_PREFIX))
                                {
                                    if (!roleContainerObject.CanCreateChild(ClassType.AzRole))
                                    {
                                        canCreate = false;
                                    }
                                }

                                // Neither role or role assignment can be created.
                                // Record the AD permission issues
                                if (performAuditTrail && !canCreate)
                                {
                                    // The current identity is fetched only when no userSid was
                                    // supplied. using accepts the null and disposes only a real
                                    // identity.
                                    using (var wi = userSid == null ? WindowsIdentity.GetCurrent() : null)
                                    {
                                        // Log the error
                                        ClientAudit.SendAddRoleAssignmentFailure(
                                           userSid ?? wi.User, (string)zoneObject.Properties[AttributeType.Rdn],
                                           zoneObject.CanonicalName.Domain, WINDOWS_LOGIN_ROLE_NAME,
                                           domainObject.CanonicalName.ToString(), auditTrailMessge, alternateUser);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return canCreate;
        }

        /// <summary>
        /// Returns silently when ds is null. Otherwise it creates the role if needed and then
        /// always creates a new assignment, without looking for an existing one, so each call adds
        /// another CRA_ object. The caller keeps ownership of zoneObject, which is not disposed
        /// here.
        /// </summary>
        internal static void GenerateDefaultRoleAssignments(DirectoryService ds, DirectoryObject zoneObject, SecurityIdentifier userSid, bool alternateUser)
        {
            if (ds == null)
            {
                return;
            }

            SecurityIdentifier sid = GetDomainAdministratorsGroupSid();
            if (sid == null)
            {
                throw new DirectAuthorizeException(Resources.ErrorCannotFindDomainAdministratorsGroup);
            }

            // Find store object and container objects
            Log.Verbose("Generate default role assignments: zone = {0}", zoneObject.CanonicalName);
            using (DirectoryObject storeObject = GetZoneDzStoreObject(zoneObject))
            {
                using (DirectoryObject domainObject = ds.GetDirectoryObject(sid))
                {
                    if (domainObject == null || !domainObject.IsExists)
                    {
                        throw new DirectAuthorizeException(Resources.ErrorCannotFindDomainAdministratorsGroup);
                    }

                    using (DirectoryObject roleContainerObject = GetZoneDzContainer(storeObject, AZROLE_CONTAINER_NAME_PREFIX))
                    {
                        using (DirectoryObject taskContainerObject = GetZoneDzContainer(storeObject, AZTASK_CONTAINER_NAME_PREFIX))
                        {
                            // Fetched unconditionally here; it is used only as the audit fallback
                            // when userSid is null.
                            using (var wi = WindowsIdentity.GetCurrent())
                            {
                                // Declared outside the try so that the finally block disposes
                                // whichever object ends up here, whether it was found or newly
                                // created.
                                DirectoryObject roleObject = null;
                                try
                                {
                                    //Role objects are cretead per zone
                                    roleObject = FindRole(taskContainerObject, WINDOWS_LOGIN_ROLE_NAME);
                                    if (roleObject == null || !roleObject.IsExists)
                                    {
                                        if (!taskContainerObject.CanCreateChild(ClassType.AzTask))
                                        {
                                            // Thrown outside the audited try blocks, so a missing
                                            // permission produces no role-failure audit event.
                                            throw new InsufficientPermissionException(Resources.ErrorInsufficientPermissionToCreateRoleAssignment);
                                        }

                                        try
                                        {
                                            roleObject = CreateWindowsLoginRole(taskContainerObject, WINDOWS_LOGIN_ROLE_NAME, WINDOWS_LOGIN_ROLE_DESC);
                                            ClientAudit.SendAddRoleSuccess(
                                                userSid ?? wi.User, (string)zoneObject.Properties[AttributeType.Rdn],
                                                zoneObject.CanonicalName.Domain, WINDOWS_LOGIN_ROLE_NAME, alternateUser);
                                        }
                                        catch (Exception ex)
                                        {
                                            ClientAudit.SendAddRoleFailure(
                                                userSid ?? wi.User, (string)zoneObject.Properties[AttributeType.Rdn],
                                                zoneObject.CanonicalName.Domain, WINDOWS_LOGIN_ROLE_NAME, ex.Message, alternateUser);
                                            // Rethrowing after the audit stops the assignment step
                                            // from running when there is no role to point it at.
                                            throw;
                                        }
                                    }

                                    try
                                    {
                                        // The returned object is not used; success is judged only
                                        // by the absence of an exception.
                                        CreateRoleAssignment(roleContainerObject, roleObject, domainObject);
                                        ClientAudit.SendAddRoleAssignmentSuccess(
                                            userSid ?? wi.User, (string)zoneObject.Properties[AttributeType.Rdn],
                                           zoneObject.CanonicalName.Domain, WINDOWS_LOGIN_ROLE_NAME,
                                           domainObject.CanonicalName.ToString(), alternateUser);
                                    }
                                    catch (Exception ex)
                                    {
                                        ClientAudit.SendAddRoleAssignmentFailure(
                                           userSid ?? wi.User, (string)zoneObject.Properties[AttributeType.Rdn],
                                           zoneObject.CanonicalName.Domain, WINDOWS_LOGIN_ROLE_NAME,
                                           domainObject.CanonicalName.ToString(), ex.Message, alternateUser);
                                        throw;
                                    }
                                }
                                finally
                                {
                                    if (roleObject != null)
                                    {
                                        roleObject.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region Joined computer object attributes
        /// <summary>
        /// Rewrites PostalAddress in full. It keeps each "key:value" entry except JoinTime and
        /// Precreated (compared ignoring case), drops any value without a colon, and appends the
        /// new JoinTime. For example, ["A:1","Precreated:x","plain"] with date 5 becomes
        /// ["A:1","JoinTime:5"].
        /// </summary>
        internal static void SetComputerJoinDate(DirectoryObject computerObject, long date)
        {
            ValueCollection postalAddresses = computerObject.Properties[AttributeType.PostalAddress];
            var newValue = new List<string>();
            foreach (string value in postalAddresses)
            {
                int pos = value.IndexOf(':');
                if (pos >= 0)
                {
                    string key = value.Substring(0, pos);
                    if (!string.Equals(key, "JoinTime", StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(key, "Precreated", StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        newValue.Add(value);
                    }
                }
            }
            newValue.Add(string.Format("JoinTime:{0}", date));
            // A failed write or commit is logged as a warning and swallowed, so callers cannot
            // tell that the join time was not stored.
            try
            {
                computerObject.Properties[AttributeType.PostalAddress].Set(newValue.ToArray());
                computerObject.Commit();
            }
            catch (Exception e)
            {
                Log.Warning("Failed to add JoinTime on the computer '{0}'. Error Message: {1}", computerObject.DN, e.Message);
            }
        }

        internal static void SetComputerLicenseType(DirectoryObject computerObject)
        {
            // Stored through SetCrammedData under the key "LicenseType" in PostalAddress, next to
            // the JoinTime entries.
            computerObject.SetCrammedData("LicenseType", GetComputerLicenseType(), AttributeType.PostalAddress);
        }

        /// <summary>
        /// The licence this computer takes: "Workstation" or "Server"
        /// </summary>
        internal static string GetComputerLicenseType()
        {
            // The result is nullable, and an unknown (null) result is classed as "Server".
            var isWorkstation = OSProductInfo.IsWorkstation();
            return (isWorkstation != null && isWorkstation.Value) ? "Workstation" : "Server";
        }

        internal static void SetPrivilegeElevationEnabled(DirectoryObject computerObject, bool isEnabled)
        {
            // bool.ToString stores "True" or "False".
            computerObject.SetCrammedData("PrivilegeElevationEnabled", isEnabled.ToString(), AttributeType.PostalAddress);
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Builds the Domain Admins SID (relative ID 512) from the computer domain's own SID
        /// instead of searching for the group by name. Domain.GetComputerDomain throws when the
        /// computer is not joined to a domain.
        /// </summary>
        private static SecurityIdentifier GetDomainAdministratorsGroupSid()
        {
            // Fast way to get device group SID
            Log.Verbose("Getting Domain Admins group SID from the computer's domain...");
            using (var domain = Domain.GetComputerDomain())
            {
                if (domain == null)
                {
                    return null;
                }
                using (DirectoryEntry domainEntry = domain.GetDirectoryEntry())
                {
                    // objectSID holds the binary SID, which is read starting at offset 0.
                    var domainSid = new SecurityIdentifier((byte[])domainEntry.Properties["objectSID"].Value, 0);
                    return new SecurityIdentifier(WellKnownSidType.AccountDomainAdminsSid, domainSid);
                }
            }
        }

        /// <summary>
        /// Searches the whole subtree under the zone for AzApplication objects named
        /// SystemAuthorization. It accepts only one whose grandparent DN equals the zone's own DN,
        /// meaning it sits exactly two levels down (zone, then a container, then the store). Throws
        /// when no such store exists.
        /// </summary>
        private static DirectoryObject GetZoneDzStoreObject(DirectoryObject zoneObject)
        {
            // Find foundation store object under new AzApplication objectbs container
            DirectoryObject foundationStoreObject = null;
            using (var col = zoneObject.Find(SearchScope.Subtree,
                    SearchFilter.And(
                        SearchFilter.IsClass(ClassType.AzApplication),
                        SearchFilter.EqualityMatch(AttributeType.MSDSApplicationName, AZAPP_NAME)),
                new[]
                {
                    AttributeType.MSDSApplicationName,
                    AttributeType.MSDSApplicationVersion,
                    AttributeType.ObjectGuid,
                    AttributeType.CommonName
                }))
            {
                // Compare parent DNs so we don't mistake the old store for the new one
                DistinguishedName zoneParentDN = zoneObject.DN;

                foreach (DirectoryObject storeObject in col)
                {
                    // For example, "CN=S,CN=C,CN=Zone,..." matches the zone "CN=Zone,...", while
                    // "CN=S,CN=C,CN=Sub,CN=Y,CN=Zone,..." does not.
                    DistinguishedName storeParentDN = storeObject.DN.ParentDN.ParentDN;
                    if (zoneParentDN.Equals(storeParentDN))
                    {
                        foundationStoreObject = storeObject;
                        break;
                    }
                }
            }
            
            // IsExists also rejects a matched entry that no longer exists.
            if (foundationStoreObject == null || !foundationStoreObject.IsExists)
            {
                throw new DirectAuthorizeException(string.Format(Resources.ErrorCannotFindZoneAuthorizationStore, zoneObject.CanonicalName));
            }
            return foundationStoreObject;
        }

        /// <summary>
        /// Finds the direct child of the store whose CN is the prefix plus the store's CN. Throws
        /// when it is missing.
        /// </summary>
        private static DirectoryObject GetZoneDzContainer(DirectoryObject storeObject, string prefix)
        {
            // Build the container name from the store object's common name
            string name = prefix + (string)storeObject.Properties[AttributeType.CommonName];

            // Find the container object with that name within the store
            using (var col = storeObject.Find(SearchScope.OneLevel, SearchFilter.EqualityMatch(AttributeType.CommonName, name)))
            {
                DirectoryObject zoneObject = col.GetOne();
                if (zoneObject == null || !zoneObject.IsExists)
                {
                    // The store's grandparent is the zone, so the error names the zone rather than
                    // the store.
                    throw new DirectAuthorizeException(string.Format(Resources.ErrorCannotFindZoneAuthorizationStore, storeObject.DN.ParentDN.ParentDN.CanonicalName));
                }
                return zoneObject;
            }
        }

        /// <summary>
        /// Searches one level only. It returns true when at least one AzRole lists both the
        /// assignee DN among its members and the role DN among its tasks; the number of matches is
        /// ignored.
        /// </summary>
        private static bool HasRoleAssignment(
            DirectoryObject containerObject,
            DirectoryObject assigneeObject,
            DirectoryObject roleObject)
        {
            SearchFilter filter = SearchFilter.And(
                SearchFilter.IsClass(ClassType.AzRole),
                SearchFilter.EqualityMatch(AttributeType.MSDSMembersForAzRole, assigneeObject.DN.ToString()),
                SearchFilter.EqualityMatch(AttributeType.MSDSTasksForAzRole, roleObject.DN.ToString()));

            using (var col = containerObject.Find(SearchScope.OneLevel, filter))
            {
                if (col == null || col.Count == 0)
                {
                    Log.Verbose("No assignments found for {0}.", assigneeObject.CanonicalName);
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Looks only at direct children of the container, and only for AzTask objects named
        /// ROLE_NAME_PREFIX plus roleName. Returns null when none is found.
        /// </summary>
        private static DirectoryObject FindRole(
            DirectoryObject containerObject,
            string roleName
            )
        {
            SearchFilter filter = SearchFilter.And(
                SearchFilter.IsClass(ClassType.AzTask),
                SearchFilter.EqualityMatch(AttributeType.CommonName, String.Format("{0}{1}", ROLE_NAME_PREFIX, roleName)));

            using (var col = containerObject.Find(SearchScope.OneLevel, filter))
            {
                if (col == null || col.Count == 0)
                {
                    Log.Verbose(@"No role found for {0}.", roleName);
                    return null;
                }
                else
                {
                    return col.GetOne();
                }
            }
        }

        /// <summary>
        /// Builds the role in memory (name, description, role-definition flag, and app data such as
        /// "sysrights=1408|allowlocaluser=True"), then writes it with a single Commit. Nothing is
        /// stored until that Commit succeeds.
        /// </summary>
        private static DirectoryObject CreateWindowsLoginRole(
            DirectoryObject containerObject,
            string roleName,
            string description
            )
        {
            DirectoryObject roleObject = containerObject.CreateChild(String.Format("{0}{1}", ROLE_NAME_PREFIX, roleName), ClassType.AzTask);
            var appData = new Dictionary<string, string>();
            appData[ROLE_APPDATA_SYSRIGHTS] = SYSRIGHTS_DEFAULT.ToString();
            appData[ROLE_APPDATA_ALLOW_LOCAL_USER] = bool.TrueString;
            roleObject.Properties[AttributeType.Description].Set(description);
            roleObject.Properties[AttributeType.MSDSTaskIsRoleDefinition].Set(true);
            SetCrammedAttributeWithoutCommit(roleObject, AttributeType.MSDSApplicationData, appData);
            roleObject.Commit();
            return roleObject;
        }

        private static DirectoryObject CreateRoleAssignment(
            DirectoryObject containerObject,
            DirectoryObject roleObject,
            DirectoryObject assigneeObject
            )
        {
            // Guid.NewGuid gives each assignment a distinct name, such as "CRA_" followed by 36
            // hex-and-hyphen characters.
            DirectoryObject roleAssignmentObject = containerObject.CreateChild(String.Format("{0}{1}", ASSIGNMENT_NAME_PREFIX, Guid.NewGuid()), ClassType.AzRole);
            var appData = new Dictionary<string, string>();
            appData[ASSIGNMENT_APPDATA_PTYPE] = GetPrincipalType(assigneeObject);
            // Each assignment links exactly one task (the role) and one member (the assignee).
            // HasRoleAssignment matches on these two attributes.
            roleAssignmentObject.Properties[AttributeType.MSDSTasksForAzRole].Set(new DistinguishedName[] { roleObject.DN });
            roleAssignmentObject.Properties[AttributeType.MSDSMembersForAzRole].Set(new DistinguishedName[] { assigneeObject.DN });
            SetCrammedAttributeWithoutCommit(roleAssignmentObject, AttributeType.MSDSApplicationData, appData);
            roleAssignmentObject.Commit();

            return assigneeObject;
        }

        private static string GetPrincipalType(DirectoryObject assigneeObject)
        {
            if (assigneeObject.ClassType == ClassType.Group)
            {
                return PTYPE_GROUP;
            }

            if (assigneeObject.ClassType == ClassType.User)
            {
                return PTYPE_USER;
            }

            // Any class other than group or user leads to the stored pair "ptype=".
            return System.String.Empty;
        }

        private static void SetCrammedAttributeWithoutCommit(
            DirectoryObject dsObject,
            AttributeType key,
            Dictionary<string, string> values)
        {
            // Joins the pairs as lower-cased "key=value" with '|' between them and none before the
            // first. For example, {sysrights:1408, allowLocalUser:True} becomes
            // "sysrights=1408|allowlocaluser=True". Values must not contain '|', because this
            // writer produces no @len form and SplitAppData would cut a value at that character.
            var crammed = values.Aggregate(String.Empty, (a, b) => { return String.Format("{0}{1}{2}", a, string.IsNullOrEmpty(a) ? "" : "|", String.Format("{0}={1}", b.Key.ToLower(), b.Value)); });
            // The value is only staged on the object here; the caller has to Commit it.
            dsObject.Properties[key].Set(crammed);
        }

        // Split the CRAMMED (Compressed and Reformatted ADaM Data) appdata
        private static string [] SplitAppData(string source)
        {
            // Segments are either plain text ending at '|' or at the end, or "@len " followed by
            // exactly len characters. For "@5 a=b|c|x=1" this gives "a=b|c" and "x=1". For "a||b"
            // it gives "a", "" and "b". A trailing '|' adds no empty segment.
            if (string.IsNullOrEmpty(source)) return new string[0];

            var dest = new List<string>();

            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] == '@') // data is @len prefixed
                {
                    var idxSpace = source.IndexOf(' ', i);
                    if (idxSpace >= i)
                    {
                        int len;
                        // The parsed text includes the trailing space, for example "5 ". The
                        // default int.TryParse style accepts trailing white space, so this parses
                        // as 5.
                        if (int.TryParse(source.Substring(i + 1, idxSpace - i), out len))
                        {
                            i = idxSpace + 1;
                            // A length longer than the remaining text makes Substring throw.
                            string section = source.Substring(i, len);
                            dest.Add(section);
                            // This leaves i on the character right after the section. The loop's
                            // increment then skips it as the '|' separator.
                            i += len;
                        }
                        else
                        {
                            // After logging, the next pass starts one character past the '@', so
                            // the rest up to the next '|' is read as a plain segment. For example,
                            // "@x a|b" gives "x a" and "b".
                            Log.Verbose("malformed @len prefix, appdata: {0}, index: {1}", source, i);
                        }
                    }
                    else
                    {
                        Log.Verbose("malformed appdata string {0}, index: {1}", source, i);
                    }
                }
                else
                {
                    var idxSep = source.IndexOf('|', i);
                    if (idxSep >= i)
                    {
                        string section = source.Substring(i, idxSep - i);
                        dest.Add(section);
                        // i stops on the '|', and the loop increment moves past it.
                        i = idxSep;
                    }
                    else
                    {
                        string section = source.Substring(i);
                        dest.Add(section);
                        i = source.Length;
                    }
                }

                if (i >= source.Length)
                    break;
            }

            return dest.ToArray();
        }

        #endregion
    }
}
