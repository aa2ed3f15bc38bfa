using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Client.Properties;

namespace Zalmevik.DirectAuthorize.Agent.Client
{
    /// <summary>
    /// This class manages calling agent APIs to obtain authorization information. The information
    /// is provided via a series of events.
    /// </summary>
    public class DisplayInfoController
    {
        // Events

        /// <summary>
        /// Event triggered when a piece of DisplayInfo has been identified
        /// </summary>
        public event EventHandler<DisplayInfoReportedEventArgs> DisplayInfoReported = (sender, evtArgs) => { };

        /// <summary>
        /// Calls the necessary APIs to retrieve authorization and audit information for a user. Once
        /// retrieved, DisplayInfoReported will fire for each piece of information.  Call DisplayInfo with
        /// the appropriate pieces to build output.
        /// </summary>
        /// <param name="cancellationToken">Allows the calling method to cancel if any calls fail</param>
        /// <param name="samName">The user to display authorization information for (only DZ admins for the given user's zone can request other users' information)</param>
        public void Run(ICancellationToken cancellationToken, SamName samName)
        {
            // Cancellation is checked only before and after the agent call. Once the reporting
            // below starts, it runs to the end.
            cancellationToken.ThrowIfCancellationRequested();

            SamName reportSamName;
            AuthorizationRoleInfo roleInfo;
            List<AuthorizationSession> sessions;
            string reportVersion, reportComputer, reportJoinedDomain, reportZoneCanonicalName;
            AgentState reportAgentState;
            bool isAuditingAvailable;

            // Call the agent to get information. Exceptions here indicate that the agent can't be reached for some reason, so send a DirectAuthorizeException.
            try
            {
                // A null samName asks for the caller's own information. Any other value goes
                // through the Ex call, which can be refused with UnauthorizedAccessException.
                if (samName == null)
                {
                    Client.GetAuthorizationInfo(out reportSamName, out roleInfo, out sessions, out reportVersion, out reportComputer,
                        out reportJoinedDomain, out reportZoneCanonicalName, out reportAgentState, out isAuditingAvailable);
                }
                else
                {
                    Client.GetAuthorizationInfoEx(samName, out reportSamName, out roleInfo, out sessions, out reportVersion, out reportComputer,
                        out reportJoinedDomain, out reportZoneCanonicalName, out reportAgentState, out isAuditingAvailable);
                }
            }
            catch (ZalmevikException e)
            {
                throw new DirectAuthorizeException(
                    SafeFormat.Format(Resources.ErrorRetrieveAuthorizationInformationNotAvailable, 
                    e.Message));
            }
            catch (UnauthorizedAccessException)
            {
                // An access refusal gets a message saying only admins can show another user's
                // information. The original exception is not kept.
                throw new DirectAuthorizeException(
                    SafeFormat.Format(Resources.ErrorRetrieveAuthorizationInformationWithReason,
                    Resources.OnlyAdminDisplayOthersDzInfo));
            }
            catch (Exception e)
            {
                // Other exceptions are kept as the inner exception, so their details survive.
                throw new DirectAuthorizeException(
                    Resources.ErrorRetrieveAuthorizationInformation, e);
            }

            // The reply is only checked and reported if the caller has not cancelled during the
            // agent call.
            cancellationToken.ThrowIfCancellationRequested();

            // Display the information
            try
            {
                // Simple data validation
                if (reportSamName == null)
                {
                    throw new Exception("Missing name in reply");
                }
                if (roleInfo == null)
                {
                    throw new Exception("Missing role information");
                }
                if (sessions == null)
                {
                    throw new Exception("Missing session information");
                }

                // Handlers run on this thread inside the try, so an exception thrown by a listener
                // is also wrapped as a display error.
                DisplayInfo(reportSamName, roleInfo, sessions, reportVersion, reportComputer,
                    reportJoinedDomain, reportZoneCanonicalName, reportAgentState, isAuditingAvailable);
            }
            catch (Exception e)
            {
                throw new DirectAuthorizeException(
                    Resources.ErrorDisplayAuthorizationInformation, e);
            }
        }

        /// <summary>
        /// Write out authorization and audit information by creating events. This does almost no work, it just
        /// sends events with the data that's needed with some minimal reprocessing.
        /// </summary>
        private void DisplayInfo(SamName samName, AuthorizationRoleInfo roleInfo, List<AuthorizationSession> sessions,
            string version, string computer, string joinedDomain, string zoneCanonicalName,
            AgentState agentState, bool isAuditingAvailable)
        {
            // User
            OnDisplayInfoReported(new UserDisplayInfo {
                Name = samName.ToString(),
            });

            // Effective roles
            OnDisplayInfoReported(new EffectiveRoleCountDisplayInfo {
                SamName = samName.ToString(),
                Count = roleInfo.EffectiveRoles.Count
            });

            foreach (var role in roleInfo.EffectiveRoles)
            {
                string canonicalName = null;
                if (!string.IsNullOrEmpty(role.RoleHandle))
                {
                    try
                    {
                        // If the handle cannot be translated, a warning is logged and the role is
                        // still reported, with a null canonical name.
                        canonicalName = DistinguishedName.Get(role.RoleHandle).CanonicalName.ToString();
                    }
                    catch (TranslationException e)
                    {
                        Log.Warning("Cannot get the role CanonicalName from effective role: {0}", e);
                    }
                }

                OnDisplayInfoReported(new EffectiveRoleDisplayInfo {
                    RoleCanonicalName = canonicalName,
                    RoleReference = role.RoleReference == null ? null : role.RoleReference.ToShortString(),
                    ZoneDistinguishedName = role.RoleReference == null ? null : role.RoleReference.ZoneDn,
                    IsActive = role.IsActive
                });
            }

            // Login permissions
            OnDisplayInfoReported(new LoginDisplayInfo
            {
                SamName = samName.ToString(),
                ConsoleLoginType = roleInfo.PermittedLogonTypes & LogonType.Console,
                ConsoleAuditRequested = roleInfo.ConsoleAuditRequested,
                ConsoleAuditRequired = roleInfo.ConsoleAuditRequired,
                RemoteLoginType = roleInfo.PermittedLogonTypes & LogonType.Remote,
                RemoteAuditRequested = roleInfo.RemoteAuditRequested,
                RemoteAuditRequired = roleInfo.RemoteAuditRequired,
                PsRemoteLoginType = roleInfo.PermittedLogonTypes & LogonType.PowerShellRemote,
                PsRemoteAuditRequested = roleInfo.PsRemoteAuditRequested,
                PsRemoteAuditRequired = roleInfo.PsRemoteAuditRequired
            });

            // Assignments
            OnDisplayInfoReported(new RoleAssignmentCountDisplayInfo
            {
                SamName = samName.ToString(),
                Count = roleInfo.Assignments.Count
            });

            foreach (var assignment in roleInfo.Assignments)
            {
                string canonicalName = null;
                if (!string.IsNullOrEmpty(assignment.RoleHandle))
                {
                    try
                    {
                        // If the handle cannot be translated, a warning is logged and the
                        // assignment is still reported, with a null canonical name.
                        canonicalName = DistinguishedName.Get(assignment.RoleHandle).CanonicalName.ToString();
                    }
                    catch (TranslationException e)
                    {
                        Log.Warning("Cannot get the role CanonicalName from role assignment: {0}", e);
                    }
                }

                OnDisplayInfoReported(new RoleAssignmentDisplayInfo
                {
                    RoleCanonicalName = canonicalName,
                    RoleReference = assignment.RoleReference == null ? null : assignment.RoleReference.ToShortString(),
                    CanonicalName = assignment.CanonicalName,
                    IsActive = assignment.IsActive,
                    SamName = assignment.SamName == null ? null : assignment.SamName.ToString(),
                    ScopeType = assignment.ScopeType,
                    Computer = assignment.Computer,
                    ComputerRole = assignment.ComputerRole,
                    RoleUpn = assignment.RoleUpn,
                    Description = assignment.Description,
                    ZoneCanonicalName = assignment.ZoneCanonicalName,
                    IsLocalAssignment = assignment.IsLocalAssignment,
                    IsNetworkAssignment = assignment.IsNetworkAssignment,
                    EffectiveDateTime = assignment.EffectiveDateTime,
                    ExpirationDateTime = assignment.ExpirationDateTime,
                    CustomAttributes = assignment.GetCustomAttributes().Select(attr=>new CustomAttribute { Name = attr.Name, Value = attr.Value }).ToArray()
                });
            }

            // Definitions
            OnDisplayInfoReported(new RoleDefinitionCountDisplayInfo
            {
                Count = roleInfo.Roles.Count
            });

            foreach (var role in roleInfo.Roles)
            {
                if (role.RoleReference != null)  // The agent has a tendency to provide an empty collection of roles instead of null, so the RoleReference ends up null
                {
                    OnDisplayInfoReported(new RoleDefinitionDisplayInfo
                    {
                        RoleReference = role.RoleReference.ToShortString(),
                        CanonicalName = role.CanonicalName,
                        ZoneDistinguishedName = role.RoleReference.ZoneDn,
                        IsActive = role.IsActive,
                        Description = role.Description,
                        LoginType = role.LogonType,
                        AuditRequired = role.AuditRequired,
                        AuditRequested = role.AuditRequested,
                        RescueRight = role.RescueRight,
                        AvailableHours = role.AvailableHours == null ? null : role.AvailableHours.MapBytes,
                        MfaRequired = role.MfaRequired,
                        CustomAttributes = role.GetCustomAttributes().Select(attr => new CustomAttribute { Name = attr.Name, Value = attr.Value }).ToArray()
                    });

                    // This count includes every right, even the ones skipped below for having no
                    // RightReference.
                    OnDisplayInfoReported(new RoleDefinitionRightCountDisplayInfo
                    {
                        Count = role.Rights.Count
                    });

                    foreach (var right in role.Rights)
                    {
                        if (right.RightReference != null)  // The agent also has a tendency to provide an empty collection of Rights, so no RightReference.
                        {
                            OnDisplayInfoReported(new RoleDefinitionRightDisplayInfo
                            {
                                RoleCanonicalName = role.CanonicalName,
                                RightReference = right.RightReference.ToString(),
                                CanonicalName = right.CanonicalName,
                                RightType = right.RightType,
                                Description = right.Description,
                                Priority = right.Priority,
                                AccountType = right.AccountType,
                                AdditionalGroups = right.AdditionalGroups == null ? null : right.AdditionalGroups.ToArray(),
                                ServiceAccount = right.ServiceAccount,
                                ShowApplication = (right.RightType == RightType.Application && right.ApplicationCriteria.Count == 0), // No matches means that application is used for matching
                                Application = right.Application,
                                Paths = right.Path == null ? null : right.Path.ToArray(),
                                Arguments = right.Arguments,
                                MatchCase = right.MatchCase,
                                AuthRequired = right.AuthRequired
                            });

                            // A criteria count is sent only for application rights. The loop below
                            // still sends an event for every criterion, whatever the right type
                            // is.
                            if (right.RightType == RightType.Application)
                            {
                                OnDisplayInfoReported(new RightDefinitionCriteriaCountDisplayInfo
                                {
                                    Count = right.ApplicationCriteria.Count
                                });
                            }

                            foreach (var criteria in right.ApplicationCriteria)
                            {
                                OnDisplayInfoReported(new RightDefinitionCriteriaDisplayInfo
                                {
                                    RoleCanonicalName = role.CanonicalName,
                                    RightReference = right.RightReference.ToString(),
                                    Description = criteria.Description,
                                    FileType = criteria.FileType,
                                    ShowFile = (criteria.FileName != null && criteria.Paths != null),
                                    FileName = criteria.FileName,
                                    Paths = criteria.Paths == null ? null : criteria.Paths.ToArray(),
                                    ShowArguments = criteria.Arguments != null,
                                    Arguments = criteria.Arguments,
                                    MatchCase = criteria.MatchCase,
                                    MatchWholeString = criteria.MatchWholeString,
                                    ShowCompanyName = criteria.CompanyName != null,
                                    CompanyName = criteria.CompanyName,
                                    CompanyNameMatchType = criteria.CompanyNameMatchType,
                                    ShowFileDescription = criteria.FileDescription != null,
                                    FileDescription = criteria.FileDescription,
                                    FileDescriptionMatchType = criteria.FileDescriptionMatchType,
                                    ShowFileVersion = criteria.FileVersion != null,
                                    FileVersion = criteria.FileVersion,
                                    FileVersionMatchType = criteria.FileVersionMatchType,
                                    ShowProductName = criteria.ProductName != null,
                                    ProductName = criteria.ProductName,
                                    ProductNameMatchType = criteria.ProductNameMatchType,
                                    ShowProductVersion = criteria.ProductVersion != null,
                                    ProductVersion = criteria.ProductVersion,
                                    ProductVersionMatchType = criteria.ProductVersionMatchType,
                                    ShowFileHash = criteria.FileHash != null,
                                    FileHash = criteria.FileHash,
                                    ShowFileOwner = criteria.FileOwner != null,
                                    FileOwner = criteria.FileOwner,
                                    FileOwnerType = criteria.FileOwnerType,
                                    ShowPublisher = criteria.Publisher != null,
                                    Publisher = criteria.Publisher,
                                    PublisherMatchType = criteria.PublisherMatchType,
                                    ShowSerialNumber = criteria.SerialNumber != null,
                                    SerialNumber = criteria.SerialNumber,
                                    SerialNumberMatchType = criteria.SerialNumberMatchType,
                                    ShowRequireAdministrator = (criteria.FileType == FileType.Executable),
                                    RequireAdministrator = criteria.RequireAdministrator
                                });
                            }
                        }
                    }
                }
            }

            // Agent information
            OnDisplayInfoReported(new GeneralDisplayInfo
            {
                Version = version,
                Computer = computer,
                JoinedDomain = joinedDomain,
                ZoneCanonicalName = zoneCanonicalName,
                AgentState = agentState
            });

            // Audit sessions
            OnDisplayInfoReported(new AuditSessionCountDisplayInfo
            {
                SamName = samName.ToString(),
                Count = sessions.Count
            });
            
            // Each session event carries its desktop count, and the desktop events for that
            // session follow it straight away.
            foreach (var session in sessions)
            {
                OnDisplayInfoReported(new AuditSessionDisplayInfo
                {
                    SessionId = session.SessionId,
                    DesktopCount = session.Desktops.Count
                });

                foreach (var desktop in session.Desktops)
                {
                    OnDisplayInfoReported(new AuditSessionDesktopDisplayInfo
                    {
                        SessionId = session.SessionId,
                        DesktopName = desktop.DesktopName,
                        AuditNow = desktop.AuditNow,
                        IsAuditingAvailable = isAuditingAvailable
                    });
                }
            }

            // Audit monitor
            OnDisplayInfoReported(new AuditingDisplayInfo
            {
                IsAuditingAvailable = isAuditingAvailable
            });
        }

        private void OnDisplayInfoReported(object info)
        {
            // The event starts with a no-op handler that outside code cannot unsubscribe, so this
            // check does not normally fail. Handlers are called one after another, on the caller's
            // thread.
            if (DisplayInfoReported != null)
            {
                DisplayInfoReported(this, new DisplayInfoReportedEventArgs(info));
            }
        }
    }

    /// <summary>
    /// A name-value pair describing a custom attribute of a role or role assignment.
    /// </summary>
    public class CustomAttribute
    {
        /// <summary>
        /// Name and Value are copied as given and may be null.
        /// </summary>
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Class used during reporting user name out DisplayInfo
    /// </summary>
    public class UserDisplayInfo
    {
        /// <summary>
        /// User samName
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Class used during reporting effective role to user out DisplayInfo
    /// </summary>
    public class EffectiveRoleCountDisplayInfo
    {
        /// <summary>
        /// User samName
        /// </summary>
        public string SamName { get; set; }
        /// <summary>
        /// Effective Role count
        /// </summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// Class used during reporting effective role to user out DisplayInfo
    /// </summary>
    public class EffectiveRoleDisplayInfo
    {
        /// <summary>
        /// Role Cannonical Name
        /// </summary>
        public string RoleCanonicalName { get; set; }
        
        /// <summary>
        /// Role Reference
        /// </summary>
        public string RoleReference { get; set; }

        /// <summary>
        /// Role Zone distinguished name
        /// </summary>
        public string ZoneDistinguishedName { get; set; }

        /// <summary>
        /// Is role active *with current time restriction*
        /// </summary>
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Class used during reporting login permission to user out DisplayInfo
    /// </summary>
    public class LoginDisplayInfo
    {
        /// <summary>
        /// User sam name
        /// </summary>
        public string SamName { get; set; }

        /// <summary>
        /// Indicates which types of logon are permited for console
        /// </summary>
        public LogonType ConsoleLoginType { get; set; }

        /// <summary>
        /// Indicates that audit is required for console
        /// </summary>
        public bool ConsoleAuditRequired { get; set; }

        /// <summary>
        /// Indicates that audit is requested for console
        /// </summary>
        public bool ConsoleAuditRequested { get; set; }

        /// <summary>
        /// Indicates which types of logon are permited for remote
        /// </summary>
        public LogonType RemoteLoginType { get; set; }

        /// <summary>
        /// Indicates that audit is required for remote
        /// </summary>
        public bool RemoteAuditRequired { get; set; }

        /// <summary>
        /// Indicates that audit is requested for remote
        /// </summary>
        public bool RemoteAuditRequested { get; set; }

        /// <summary>
        /// Indicates which types of logon are permited for PowerShell remote
        /// </summary>
        public LogonType PsRemoteLoginType { get; set; }

        /// <summary>
        /// Indicates that audit is required for PowerShell remote
        /// </summary>
        public bool PsRemoteAuditRequired { get; set; }

        /// <summary>
        /// Indicates that audit is requested for PowerShell remote
        /// </summary>
        public bool PsRemoteAuditRequested { get; set; }
    }

    /// <summary>
    /// Class used during reporting role assignment count to user out DisplayInfo
    /// </summary>
    public class RoleAssignmentCountDisplayInfo
    {
        /// <summary>
        /// Sam name of user who is assigned with roles
        /// </summary>
        public string SamName { get; set; }
        
        /// <summary>
        /// Count of role assignments
        /// </summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// Class used during reporting role assignment to user out DisplayInfo
    /// </summary>
    public class RoleAssignmentDisplayInfo
    {
        /// <summary>
        /// Role Cannonical Name
        /// </summary>
        public string RoleCanonicalName { get; set; }
        
        /// <summary>
        /// Role Reference
        /// </summary>
        public string RoleReference { get; set; }

        /// <summary>
        /// Role Cannonical Name based on role.ZoneDn
        /// </summary>
        public string CanonicalName { get; set; }

        /// <summary>
        /// Is role active *with current time restriction*
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Assignee sam name
        /// </summary>
        public string SamName { get; set; }

        /// <summary>
        /// Assignment Scope
        /// </summary>
        public ScopeType ScopeType { get; set; }

        /// <summary>
        /// Computer Hostname
        /// </summary>
        public string Computer { get; set; }

        /// <summary>
        /// Computer role name
        /// </summary>
        public string ComputerRole { get; set; }

        /// <summary>
        /// Role UPN
        /// </summary>
        public string RoleUpn { get; set; }

        /// <summary>
        /// Description of assignment
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Role zone canonical name
        /// </summary>
        public string ZoneCanonicalName { get; set; }

        /// <summary>
        /// Indicates that this is local assignment
        /// </summary>
        public bool IsLocalAssignment { get; set; }
        
        /// <summary>
        /// Indicates that this is network assignment
        /// </summary>
        public bool IsNetworkAssignment { get; set; }

        /// <summary>
        /// Effective time of assignment, null for no start time
        /// </summary>
        public DateTime? EffectiveDateTime { get; set; }

        /// <summary>
        /// Expiration time of assignment, null for no end time
        /// </summary>
        public DateTime? ExpirationDateTime { get; set; }

        /// <summary>
        /// Custom Attributes
        /// </summary>
        public CustomAttribute[] CustomAttributes { get; set; }
    }

    /// <summary>
    /// Class used during reporting role definition count to user out DisplayInfo
    /// </summary>
    public class RoleDefinitionCountDisplayInfo
    {
        /// <summary>
        /// Count of role definitions
        /// </summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// Class used during reporting role definition to user out DisplayInfo
    /// </summary>
    public class RoleDefinitionDisplayInfo
    {
        /// <summary>
        /// Role Reference
        /// </summary>
        public string RoleReference { get; set; }
        
        /// <summary>
        /// Role Cannonical Name based on role.ZoneDn
        /// </summary>
        public string CanonicalName { get; set; }

        /// <summary>
        /// Role Zone Dn
        /// </summary>
        public string ZoneDistinguishedName { get; set; }

        /// <summary>
        /// Is role active *with current time restriction*
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Role description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Login permission
        /// </summary>
        public LogonType LoginType { get; set; }

        /// <summary>
        /// Is audit required
        /// </summary>
        public bool AuditRequired { get; set; }

        /// <summary>
        /// Is audit requested
        /// </summary>
        public bool AuditRequested { get; set; }

        /// <summary>
        /// Is this a recovery mode role
        /// </summary>
        public bool RescueRight { get; set; }

        /// <summary>
        /// Available hour
        /// </summary>
        public byte[] AvailableHours { get; set; }

        /// <summary>
        /// Is MFA required when assuming role
        /// </summary>
        public bool MfaRequired { get; set; }

        /// <summary>
        /// Custom Attributes
        /// </summary>
        public CustomAttribute[] CustomAttributes { get; set; }
    }

    /// <summary>
    /// Class used during reporting role definition right count to user out DisplayInfo
    /// </summary>
    public class RoleDefinitionRightCountDisplayInfo
    {
        /// <summary>
        /// Count of role definition rights
        /// </summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// Class used during reporting role definition to user out DisplayInfo
    /// </summary>
    public class RoleDefinitionRightDisplayInfo
    {
        /// <summary>
        /// Role Cannonical Name
        /// </summary>
        public string RoleCanonicalName { get; set; }

        /// <summary>
        /// Right Reference
        /// </summary>
        public string RightReference { get; set; }

        /// <summary>
        /// Right Cannonical Name based on right.RoleZoneDn
        /// </summary>
        public string CanonicalName { get; set; }
        /// <summary>
        /// Right Type
        /// </summary>
        public RightType RightType { get; set; }

        /// <summary>
        /// Right description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Right Priority
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Indicates the type of elevated account that should be used when performing the elevated actions
        /// </summary>
        public ElevatedAccountType AccountType { get; set; }

        /// <summary>
        /// Used if AccountType == ElevatedAccountType.User, this indicates a user name to use as the impersonation identity
        /// </summary>
        public string ServiceAccount { get; set; }

        /// <summary>
        /// Additional group legacy names that should be added to the process token
        /// </summary>
        public string[] AdditionalGroups { get; set; }

        /// <summary>
        /// Should show Application
        /// </summary>
        public bool ShowApplication { get; set; }
        
        /// <summary>
        /// Application name
        /// </summary>
        public string Application { get; set; }
        
        /// <summary>
        /// Paths
        /// </summary>
        public string[] Paths { get; set; }
        
        /// <summary>
        /// Arguments
        /// </summary>
        public string Arguments { get; set; }
        
        /// <summary>
        /// Should match case
        /// </summary>
        public bool MatchCase { get; set; }
        
        /// <summary>
        /// Indicates whether additional authentication is required
        /// </summary>
        public AuthenticationType AuthRequired { get; set; }
    }

    /// <summary>
    /// Class used during reporting count of criteria a right has to user out DisplayInfo
    /// </summary>
    public class RightDefinitionCriteriaCountDisplayInfo
    {
        /// <summary>
        /// Count
        /// </summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// Class used during reporting criteria a right has to user out DisplayInfo
    /// </summary>
    public class RightDefinitionCriteriaDisplayInfo
    {
        /// <summary>
        /// Role Cannonical Name
        /// </summary>
        public string RoleCanonicalName { get; set; }

        /// <summary>
        /// Right Reference
        /// </summary>
        public string RightReference { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// File type
        /// </summary>
        public FileType FileType { get; set; }

        /// <summary>
        /// Should show File
        /// </summary>
        public bool ShowFile { get; set; }

        /// <summary>
        /// FileName
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Paths
        /// </summary>
        public string[] Paths { get; set; }

        /// <summary>
        /// Should show Arguments
        /// </summary>
        public bool ShowArguments { get; set; }

        /// <summary>
        /// Arguments
        /// </summary>
        public string Arguments { get; set; }

        /// <summary>
        /// Should match case
        /// </summary>
        public bool MatchCase { get; set; }

        /// <summary>
        /// Should Match whole string
        /// </summary>
        public bool MatchWholeString { get; set; }

        /// <summary>
        /// Should show Company Name
        /// </summary>
        public bool ShowCompanyName { get; set; }

        /// <summary>
        /// Company Name
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Match type in company name
        /// </summary>
        public MatchType CompanyNameMatchType { get; set; }

        /// <summary>
        /// Should show File Description
        /// </summary>
        public bool ShowFileDescription { get; set; }

        /// <summary>
        /// File description
        /// </summary>
        public string FileDescription { get; set; }

        /// <summary>
        /// Match type in File Description
        /// </summary>
        public MatchType FileDescriptionMatchType { get; set; }

        /// <summary>
        /// Should show File Version
        /// </summary>
        public bool ShowFileVersion { get; set; }

        /// <summary>
        /// File version
        /// </summary>
        public string FileVersion { get; set; }

        /// <summary>
        /// Match type in File Version
        /// </summary>
        public MatchType FileVersionMatchType { get; set; }

        /// <summary>
        /// Should show Product Name
        /// </summary>
        public bool ShowProductName { get; set; }

        /// <summary>
        /// Product Name
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Match type in Product Name
        /// </summary>
        public MatchType ProductNameMatchType { get; set; }

        /// <summary>
        /// Should show Product Version
        /// </summary>
        public bool ShowProductVersion { get; set; }

        /// <summary>
        /// Product Version
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Match type in Product Version
        /// </summary>
        public MatchType ProductVersionMatchType { get; set; }

        /// <summary>
        /// Should show File Hash
        /// </summary>
        public bool ShowFileHash { get; set; }

        /// <summary>
        /// File Hash
        /// </summary>
        public string FileHash { get; set; }

        /// <summary>
        /// Should show File Owner
        /// </summary>
        public bool ShowFileOwner { get; set; }

        /// <summary>
        /// File Owner
        /// </summary>
        public string FileOwner { get; set; }

        /// <summary>
        /// File Owner Type
        /// </summary>
        public FileOwnerType FileOwnerType { get; set; }

        /// <summary>
        /// Should show Publisher
        /// </summary>
        public bool ShowPublisher { get; set; }

        /// <summary>
        /// Publisher
        /// </summary>
        public string Publisher { get; set; }

        /// <summary>
        /// Match type in Publisher
        /// </summary>
        public MatchType PublisherMatchType { get; set; }

        /// <summary>
        /// Should show Serial Number
        /// </summary>
        public bool ShowSerialNumber { get; set; }

        /// <summary>
        /// Serial Number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Match type in Serial Number
        /// </summary>
        public MatchType SerialNumberMatchType { get; set; }

        /// <summary>
        /// Should show requires elevated privileges
        /// </summary>
        public bool ShowRequireAdministrator { get; set; }

        /// <summary>
        /// requires elevated privileges
        /// </summary>
        public bool RequireAdministrator { get; set; }
    }

    /// <summary>
    /// Class used during reporting general info to user out DisplayInfo
    /// </summary>
    public class GeneralDisplayInfo
    {
        /// <summary>
        /// Server version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Computer
        /// </summary>
        public string Computer { get; set; }

        /// <summary>
        /// Joined domain
        /// </summary>
        public string JoinedDomain { get; set; }

        /// <summary>
        /// Zone name
        /// </summary>
        public string ZoneCanonicalName { get; set; }

        /// <summary>
        /// Server state
        /// </summary>
        public AgentState AgentState { get; set; }
    }

    /// <summary>
    /// Class used during reporting audit session to user out DisplayInfo
    /// </summary>
    public class AuditSessionCountDisplayInfo
    {
        /// <summary>
        /// Sam name for which audit is reported
        /// </summary>
        public string SamName { get; set; }

        /// <summary>
        /// Count of sessions
        /// </summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// Class used during reporting audit session to user out DisplayInfo
    /// </summary>
    public class AuditSessionDisplayInfo
    {
        /// <summary>
        /// Session id
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// Count of desktops
        /// </summary>
        public int DesktopCount { get; set; }
    }

    /// <summary>
    /// Class used during reporting audit session to user out DisplayInfo
    /// </summary>
    public class AuditSessionDesktopDisplayInfo
    {
        /// <summary>
        /// Session id
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// Desktop name
        /// </summary>
        public string DesktopName { get; set; }

        /// <summary>
        /// Is audited in this desktop
        /// </summary>
        public bool AuditNow { get; set; }

        /// <summary>
        /// Is desktop auditing available
        /// </summary>
        public bool IsAuditingAvailable { get; set; }
    }

    /// <summary>
    /// Class used during reporting audit to user out DisplayInfo
    /// </summary>
    public class AuditingDisplayInfo
    {
        /// <summary>
        /// Is audit available
        /// </summary>
        public bool IsAuditingAvailable { get; set; }
    }

    /// <summary>
    /// Event arguments containing all of the event pertinent information.
    /// </summary>
    public class DisplayInfoReportedEventArgs : EventArgs
    {
        // Constructors

        /// <summary>
        /// Constructs the event args and stores the information that was supplied
        /// </summary>
        /// <param name="info">The reported piece of information</param>
        public DisplayInfoReportedEventArgs(object info)
        {
            // Info is typed as object. Listeners tell the kinds apart by the runtime type of the
            // DisplayInfo class it holds.
            Info = info;
        }

        // Properties

        /// <summary>
        /// The reported piece of information
        /// </summary>
        public object Info { get; private set; }
    }
}
