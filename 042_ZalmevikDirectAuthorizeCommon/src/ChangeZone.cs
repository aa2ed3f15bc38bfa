using System;
using System.Security.Principal;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Outcome of a zone join, change or leave, under the names its callers use
    /// </summary>
    public enum ChangeZoneResult
    {
        Success,
        Succeeded = Success,
        Done = Success,
        Failure,
        Failed = Failure,
        FailedToContactDomain,
        HaveLicenseAgreementViolatedSuccess,
        SucceededButUnlicensed = HaveLicenseAgreementViolatedSuccess,
        LicenseWarning,
        LicenseError,
        NoLicense,
        OnlyJoin,
        OnlyLeave,
        ComputerScpAlreadyExistsException,
        RemoveComputerOverrideAndRoleAssignmentError,
        RemoveComputerOverrideAndRoleAssignmentError_RoleAssignment,
        RemoveComputerOverrideAndRoleAssignmentError_ComputerOverride
    }

    /// <summary>
    /// Joins this computer to a zone, moves it to another or takes it out of its zone. The old and
    /// new zones are given by AdGuid (domain and object GUID).
    /// </summary>
    public partial class ChangeZone
    {
        public AdGuid OldZoneGuid { get; set; }
        public AdGuid NewZoneGuid { get; set; }
        public string AgentVersion { get; set; }
        /// <summary>
        /// null: ask whether a role assignment is needed
        /// </summary>
        public bool? IsCreateRoleAssignment { get; set; }
        public bool IsLocalLeave { get; set; }
        public bool IsForceJoin { get; set; }
        public bool AlternateUser { get; set; }
        public SecurityIdentifier UserSid { get; set; }
        public bool RemoveComputerOverrideAndRoleAssignment { get; set; }

        /// <summary>
        /// The zone's directory object, found by its GUID in the given directory
        /// </summary>
        public static DirectoryObject GetZoneObject(DirectoryService ds, AdGuid zoneGuid)
        {
            if (ds == null)
                throw new ArgumentNullException("ds");
            if (zoneGuid == null)
                throw new ArgumentNullException("zoneGuid");
            DirectoryObject zone = ds.GetDirectoryObject(zoneGuid.Guid);
            if (zone == null)
                throw new ObjectNotFoundException(string.Format("Zone {0} not found", zoneGuid));
            return zone;
        }

        /// <summary>
        /// Canonical name of a zone given by canonical name (domain/path/zone) or distinguished
        /// name; ArgumentException for anything else
        /// </summary>
        public static CanonicalName GetZoneCanonicalName(string zone, string domainController)
        {
            if (string.IsNullOrEmpty(zone))
                throw new ArgumentException("No zone given", "zone");
            if (zone.IndexOf('=') > 0)
                return DistinguishedName.Get(zone).CanonicalName;
            if (zone.IndexOf('/') > 0)
                return CanonicalName.Get(zone);
            throw new ArgumentException(string.Format("'{0}' is no canonical or distinguished name of a zone", zone), "zone");
        }
    }
}
