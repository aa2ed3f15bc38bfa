using System;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Licensing;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// The change itself. A joined computer has a profile (a service connection point named after
    /// the computer) in the "Computers" container of its zone; the agent keeps the zone, its
    /// canonical name and the profile's GUID in its settings. Joining creates the profile (and, if
    /// asked, the zone's default Windows Login role assignment), leaving deletes it - with
    /// RemoveComputerOverrideAndRoleAssignment together with the computer's own overrides and role
    /// assignments below it. A local leave touches only this computer's settings. A join first asks
    /// the licensing service for this computer's licence; leaving needs none.
    /// </summary>
    public partial class ChangeZone
    {
        private const string COMPUTERS_CONTAINER = "Computers";

        /// <summary>
        /// True once Run has re-registered the logon hooks itself. The hooks are left to the caller
        /// (ManageHooks), so it stays false.
        /// </summary>
        public bool HooksUpdated { get; private set; }

        /// <summary>
        /// Joins the zone given by canonical or distinguished name (leaving the current one).
        /// </summary>
        public ChangeZoneResult JoinZone(string zone, string domainController)
        {
            CanonicalName zoneName = GetZoneCanonicalName(zone, domainController);
            // Without a licence no zone is looked up.
            RequestLicense(zoneName.Domain);
            using (var forest = Connect(domainController, zoneName.Domain))
            using (var zoneObject = forest.GetDirectoryObject(zoneName))
            {
                if (zoneObject == null || !zoneObject.IsExists)
                    throw new ObjectNotFoundException(string.Format("Zone {0} not found", zoneName));
                NewZoneGuid = new AdGuid(zoneObject.ObjectGuid, zoneName.Domain);
            }
            bool leave = OldZoneGuid != null;
            try
            {
                Validate(true, leave, null, domainController);
            }
            catch (LicenseWarningException e)
            {
                // The join goes on; Run reports it unlicensed.
                Log.Warning(e.Message);
            }
            return Run(true, leave, null, domainController);
        }

        public void Validate(ICancellationToken cancellationToken)
        {
            Validate(NewZoneGuid != null, OldZoneGuid != null, cancellationToken, null);
        }

        public ChangeZoneResult Run(ICancellationToken cancellationToken)
        {
            return Run(NewZoneGuid != null, OldZoneGuid != null, cancellationToken, null);
        }

        /// <summary>
        /// Checks, before anything changes, that the join (of NewZoneGuid) and the leave (of
        /// OldZoneGuid) can be done; each problem is thrown. A join without a licence is refused
        /// before any directory is contacted; one over the licensed number is warned of last
        /// (LicenseWarningException), once everything else is checked.
        /// </summary>
        public void Validate(bool join, bool leave, ICancellationToken cancellationToken, string domainController)
        {
            CheckArguments(join, leave);
            bool overLicensed = join && RequestLicense(NewZoneGuid.DomainName);
            if (leave && !IsLocalLeave && !IsSameZone(join))
            {
                Cancel(cancellationToken);
                using (var forest = Connect(domainController, OldZoneGuid.DomainName))
                using (var profile = GetComputerProfile(forest))
                {
                    if (profile == null && !IsForceJoin)
                        throw new ComputerScpNotFoundException(string.Format("The profile of computer {0} is not found in zone {1}.", Environment.MachineName, OldZoneGuid));
                }
            }
            if (join)
            {
                Cancel(cancellationToken);
                using (var forest = Connect(domainController, NewZoneGuid.DomainName))
                using (var zone = GetZoneObject(forest, NewZoneGuid))
                using (var computers = GetComputersContainer(forest, zone))
                {
                    if (!computers.CanCreateChild(ClassType.Scp))
                        throw new InsufficientPermissionException(string.Format("Insufficient permission to add computer {0} to zone {1}.", Environment.MachineName, zone.CanonicalName));
                    using (var existing = GetChild(forest, computers, Environment.MachineName))
                    {
                        if (existing != null && !IsForceJoin && !IsSameZone(join))
                            throw new ComputerScpAlreadyExistsException(zone.CanonicalName.ToString());
                    }
                    if (IsCreateRoleAssignment == null)
                    {
                        var status = AuthorizationStore.CheckRoleAssignmentStatus(forest, NewZoneGuid);
                        if (status != AuthorizationStore.RoleAssignmentStatus.Normal)
                            throw new RoleAssignmentNotFoundException(status == AuthorizationStore.RoleAssignmentStatus.NeedRole);
                    }
                    else if (IsCreateRoleAssignment.Value && !AuthorizationStore.CanCreateRoleAssignment(forest, NewZoneGuid, true, UserSid, null, AlternateUser))
                    {
                        throw new InsufficientPermissionException(string.Format("Insufficient permission to create the role assignment in zone {0}.", zone.CanonicalName));
                    }
                }
            }
            if (overLicensed)
                throw new LicenseWarningException(string.Format("The number of joined computers exceeds the licensed number; computer {0} joins zone {1} unlicensed.", Environment.MachineName, NewZoneGuid));
        }

        /// <summary>
        /// Leaves OldZoneGuid (when leave) and joins NewZoneGuid (when join), records each in the
        /// audit trail and in the agent's settings. A join is licensed before anything changes;
        /// one over the licensed number ends in HaveLicenseAgreementViolatedSuccess.
        /// </summary>
        public ChangeZoneResult Run(bool join, bool leave, ICancellationToken cancellationToken, string domainController)
        {
            CheckArguments(join, leave);
            HooksUpdated = false;
            bool overLicensed = join && RequestLicense(NewZoneGuid.DomainName);
            if (leave && !IsSameZone(join))
            {
                Cancel(cancellationToken);
                Leave(domainController);
            }
            if (join)
            {
                Cancel(cancellationToken);
                Join(domainController);
            }
            return overLicensed ? ChangeZoneResult.HaveLicenseAgreementViolatedSuccess : ChangeZoneResult.Success;
        }

        /// <summary>
        /// True when the zone's Windows Login role or its assignment to the domain administrators is
        /// missing, so that nobody may be able to log on.
        /// </summary>
        public bool MayNeedRoleAssignment(string domainController)
        {
            AdGuid zoneGuid = NewZoneGuid ?? OldZoneGuid;
            if (zoneGuid == null)
                return false;
            using (var forest = Connect(domainController, zoneGuid.DomainName))
            {
                return AuthorizationStore.CheckRoleAssignmentStatus(forest, zoneGuid) != AuthorizationStore.RoleAssignmentStatus.Normal;
            }
        }

        /// <summary>
        /// Asks the licensing service for this computer's licence (its type as
        /// AuthorizationStore.SetComputerLicenseType records it) to join a zone of the domain.
        /// True when the licensed number is exceeded but the join may go on; a join that may not is
        /// refused with LicenseErrorException or NoLicenseException.
        /// </summary>
        private static bool RequestLicense(string domain)
        {
            string licenseType = AuthorizationStore.GetComputerLicenseType();
            LicenseStatus status = LicensingService.RequestComputerLicense(domain, Environment.MachineName, licenseType);
            Log.Verbose("{0} licence of computer {1} in {2}: {3}", licenseType, Environment.MachineName, domain, status);
            switch (status)
            {
                case LicenseStatus.Licensed:
                    return false;
                case LicenseStatus.OverLicensed:
                    return true;
                case LicenseStatus.CapacityExceeded:
                    throw new LicenseErrorException(string.Format("The {0} licences in use exceed the allowed capacity; computer {1} cannot join a zone of {2}.", licenseType, Environment.MachineName, domain));
                default:
                    throw new NoLicenseException(string.Format("No valid {0} licence was found for computer {1} to join a zone of {2}.", licenseType, Environment.MachineName, domain));
            }
        }

        private void CheckArguments(bool join, bool leave)
        {
            if (!join && !leave)
                throw new ArgumentException("Neither a zone to join nor one to leave");
            if (join && NewZoneGuid == null)
                throw new ArgumentException("No zone to join");
            if (leave && OldZoneGuid == null)
                throw new ArgumentException("This computer has not joined a zone");
        }

        /// <summary>
        /// A join of the zone the computer is in already repairs its profile; nothing is left.
        /// </summary>
        private bool IsSameZone(bool join)
        {
            return join && OldZoneGuid != null && NewZoneGuid != null && OldZoneGuid.Guid == NewZoneGuid.Guid;
        }

        private void Leave(string domainController)
        {
            SecurityIdentifier sid = AuditSid;
            string zoneName = AgentSettings.ZoneCanonicalName ?? OldZoneGuid.ToString();
            try
            {
                if (!IsLocalLeave)
                {
                    using (var forest = Connect(domainController, OldZoneGuid.DomainName))
                    using (var profile = GetComputerProfile(forest))
                    {
                        if (profile != null)
                        {
                            if (RemoveComputerOverrideAndRoleAssignment)
                            {
                                try
                                {
                                    profile.DeleteTree();
                                }
                                catch (Exception e)
                                {
                                    throw new RemoveComputerOverrideAndRoleAssignmentException(string.Format("Cannot remove the overrides and role assignments of computer {0}: {1}", Environment.MachineName, e.Message), e, true, true);
                                }
                            }
                            else
                            {
                                profile.Delete();
                            }
                        }
                    }
                }
                AgentSettings.Zone = string.Empty;
                AgentSettings.ZoneCanonicalName = string.Empty;
                AgentSettings.ComputerScp = null;
                ClientAudit.SendLeaveFromZoneSuccess(sid, zoneName, OldZoneGuid.DomainName, AlternateUser);
            }
            catch (Exception e)
            {
                ClientAudit.SendLeaveFromZoneFailure(sid, zoneName, OldZoneGuid.DomainName, e.Message, AlternateUser);
                throw;
            }
        }

        private void Join(string domainController)
        {
            SecurityIdentifier sid = AuditSid;
            string zoneName = NewZoneGuid.ToString();
            try
            {
                using (var forest = Connect(domainController, NewZoneGuid.DomainName))
                using (var zone = GetZoneObject(forest, NewZoneGuid))
                using (var computers = GetComputersContainer(forest, zone))
                {
                    zoneName = zone.CanonicalName.ToString();
                    DirectoryObject profile = GetChild(forest, computers, Environment.MachineName);
                    try
                    {
                        if (profile == null)
                        {
                            profile = computers.CreateChild(Environment.MachineName, ClassType.Scp);
                            profile.Commit();
                        }
                        AuthorizationStore.SetComputerJoinDate(profile, DateTime.UtcNow.ToFileTimeUtc());
                        AuthorizationStore.SetComputerLicenseType(profile);
                        AuthorizationStore.SetPrivilegeElevationEnabled(profile, true);
                        if (!string.IsNullOrEmpty(AgentVersion))
                            profile.SetCrammedData("AgentVersion", AgentVersion, AttributeType.PostalAddress);

                        if (IsCreateRoleAssignment == true &&
                            AuthorizationStore.CheckRoleAssignmentStatus(forest, NewZoneGuid) != AuthorizationStore.RoleAssignmentStatus.Normal)
                        {
                            AuthorizationStore.GenerateDefaultRoleAssignments(forest, zone, sid, AlternateUser);
                        }

                        AgentSettings.Zone = NewZoneGuid.ToString();
                        AgentSettings.ZoneCanonicalName = zoneName;
                        AgentSettings.ComputerScp = new AdGuid(profile.ObjectGuid, NewZoneGuid.DomainName);
                    }
                    finally
                    {
                        if (profile != null)
                            profile.Dispose();
                    }
                }
                ClientAudit.SendJoinToZoneSuccess(sid, zoneName, NewZoneGuid.DomainName, AlternateUser);
            }
            catch (Exception e)
            {
                ClientAudit.SendJoinToZoneFailure(sid, zoneName, NewZoneGuid.DomainName, e.Message, AlternateUser);
                throw;
            }
        }

        private SecurityIdentifier AuditSid
        {
            get
            {
                if (UserSid != null)
                    return UserSid;
                using (var wi = WindowsIdentity.GetCurrent())
                    return wi.User;
            }
        }

        private static void Cancel(ICancellationToken cancellationToken)
        {
            if (cancellationToken != null)
                cancellationToken.ThrowIfCancellationRequested();
        }

        private static ADForest Connect(string domainController, string domain)
        {
            var forest = ADForest.CreateInstance(string.IsNullOrEmpty(domainController) ? domain : domainController);
            try
            {
                forest.Connect();
                return forest;
            }
            catch
            {
                forest.Dispose();
                throw;
            }
        }

        private static DirectoryObject GetComputersContainer(DirectoryService ds, DirectoryObject zone)
        {
            DirectoryObject computers = GetChild(ds, zone, COMPUTERS_CONTAINER);
            if (computers == null)
                throw new ObjectNotFoundException(string.Format("Zone {0} has no {1} container", zone.CanonicalName, COMPUTERS_CONTAINER));
            return computers;
        }

        private static DirectoryObject GetChild(DirectoryService ds, DirectoryObject parent, string name)
        {
            DirectoryObject child = ds.GetDirectoryObject(CanonicalName.Get(parent.CanonicalName + "/" + name));
            if (child != null && !child.IsExists)
            {
                child.Dispose();
                return null;
            }
            return child;
        }

        /// <summary>
        /// This computer's profile in the zone it is joined to, or null
        /// </summary>
        private static DirectoryObject GetComputerProfile(DirectoryService ds)
        {
            AdGuid scp = AgentSettings.ComputerScp;
            if (scp == null)
                return null;
            DirectoryObject profile = ds.GetDirectoryObject(scp.Guid);
            if (profile != null && !profile.IsExists)
            {
                profile.Dispose();
                return null;
            }
            return profile;
        }
    }

    /// <summary>
    /// The zone has a profile of this computer already (a join without IsForceJoin).
    /// </summary>
    [Serializable]
    public class ComputerScpAlreadyExistsException : DirectAuthorizeException
    {
        public ComputerScpAlreadyExistsException(string zone)
            : base(string.Format("Computer {0} is already a member of zone {1}.", Environment.MachineName, zone))
        {
            Zone = zone;
        }

        public string Zone { get; private set; }
    }

    /// <summary>
    /// The zone to leave has no profile of this computer.
    /// </summary>
    [Serializable]
    public class ComputerScpNotFoundException : DirectAuthorizeException
    {
        public ComputerScpNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The zone has no Windows Login role (NeedWindowsLoginRole) or no assignment of it to the domain
    /// administrators; the caller sets IsCreateRoleAssignment and validates again.
    /// </summary>
    [Serializable]
    public class RoleAssignmentNotFoundException : DirectAuthorizeException
    {
        public RoleAssignmentNotFoundException(bool needWindowsLoginRole)
            : base(needWindowsLoginRole ? "The zone has no Windows Login role." : "The domain administrators have no Windows Login role assignment in the zone.")
        {
            NeedWindowsLoginRole = needWindowsLoginRole;
        }

        public bool NeedWindowsLoginRole { get; private set; }
    }

    /// <summary>
    /// The licences in use exceed the licensed number; the join may go on.
    /// </summary>
    [Serializable]
    public class LicenseWarningException : DirectAuthorizeException
    {
        public LicenseWarningException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The licences in use exceed the allowed capacity; no new computer may join.
    /// </summary>
    [Serializable]
    public class LicenseErrorException : DirectAuthorizeException
    {
        public LicenseErrorException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// No valid licence was found for this computer.
    /// </summary>
    [Serializable]
    public class NoLicenseException : DirectAuthorizeException
    {
        public NoLicenseException(string message) : base(message)
        {
        }
    }
}
