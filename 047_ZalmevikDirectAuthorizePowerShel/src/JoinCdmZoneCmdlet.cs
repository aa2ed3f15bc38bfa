/*
 * Joins this computer to a zone, or moves it from its current zone to another. BeginProcessing
 * requires local admin rights, loads the audit trail library, builds the shared ChangeZone with
 * the current zone's GUID and the force flag, and picks the target zone. ProcessRecord runs the
 * join, under the supplied credential when one is given, then checks PowerShell remoting, notifies
 * the agent and decides whether to restart. EndProcessing and StopProcessing unload the audit
 * library, and EndProcessing restarts the system only when Reboot ends up true.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Reflection;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using WindowsIdentity = System.Security.Principal.WindowsIdentity;

namespace Zalmevik.DirectAuthorize.PowerShell
{
    [Cmdlet(VerbsCommon.Join, "CdmZone")]
    public class JoinCdmZoneCmdlet : CmdletBase
    {
        #region Fields

        /// <summary>
        /// Created in InnerBeginProcessing and used by every later stage. A null OldZoneGuid means
        /// the computer was not in a zone before this command.
        /// </summary>
        private ChangeZone changeZone;
        /// <summary>
        /// The target zone, taken from DN, CanonicalName or Name in that order. It stays null in
        /// self-serve mode when none of them is given.
        /// </summary>
        private string zone;
        private bool m_force = false;
        private bool m_self = false;
        /// <summary>
        /// Defaults to PSCredential.Empty, which makes ImpersonateTask run the join without
        /// impersonation.
        /// </summary>
        private PSCredential cred = PSCredential.Empty;

        #endregion

        #region Cmdlet Parameters

        [Parameter]
        public string CanonicalName { get; set; }

        [Parameter]
        [Alias("DistinguishedName")]
        public string DN { get; set; }

        [Parameter]
        public string DomainController { get; set; }

        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public SwitchParameter Force
        {
            get { return m_force; }
            set { m_force = value; }
        }

        /// <summary>
        /// Null means the caller did not choose. For a first join, InnerProcessRecord then fills it
        /// in from Force or from a prompt.
        /// </summary>
        [Parameter]
        public bool? Reboot { get; set; }

        [Parameter]
        public SwitchParameter SelfServe
        {
            get { return m_self; }
            set { m_self = value; }
        }

        /// <summary>
        /// Taken from the pipeline, so each piped credential triggers another ProcessRecord call
        /// and another join attempt.
        /// </summary>
        [Parameter(ValueFromPipeline = true)]
        [Credential]
        [Alias("User")]
        public PSCredential Credential
        {
            get { return this.cred; }
            set { this.cred = value; }
        }

        #endregion

        #region Utilities methods

        /// <summary>
        /// Unenrolls from the tenant before the zone changes, and does nothing for an empty URL.
        /// Any failure, including a malformed URL, becomes a non-terminating error, so the join
        /// still goes ahead.
        /// </summary>
        private void Unenroll(string tenantUrl)
        {
            try
            {
                if (!string.IsNullOrEmpty(tenantUrl))
                {
                    WriteVerbose("Unenrolling Zalmevik Identity Services Platform...");
                    Console.Out.Flush();
                    // Redirect all console output from Config client to nul device
                    Console.SetOut(new StreamWriter(Stream.Null));
                    ConfigClient cc = null;
                    try
                    {
                        var currentdir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                        // The config client is rooted at the parent of the folder that holds this
                        // assembly. For an assembly in ...\Product\PowerShell, the root is
                        // ...\Product.
                        cc = new ConfigClient(currentdir.Parent.FullName, null);
                        cc.Unenroll(new Uri(tenantUrl), false);
                    }
                    finally
                    {
                        cc?.Dispose();
                        // Console output is restored with a fresh auto-flushing writer on standard
                        // output even when unenrollment throws. Otherwise the null writer set
                        // above would swallow all later console output.
                        var nowDefOut = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
                        Console.SetOut(nowDefOut);
                    }
                }
            }
            catch (Exception e)
            {
                WriteError(new ErrorRecord(e, e.GetType().ToString(), ErrorCategory.InvalidOperation, tenantUrl));
            }
        }
        
        /// <summary>
        /// Returns true only when JoinZone reports Success or HaveLicenseAgreementViolatedSuccess.
        /// Every exception is reported as a non-terminating error plus warnings, and the method
        /// returns false.
        /// </summary>
        private bool PerformJoinZone(SecurityIdentifier alternateUserSid = null)
        {
            var succeeded = false;

            // Patch validation runs only when AgentSettings.ComputerScp is null, and each missing
            // patch is reported through HandlePatchNotFound.
            if (AgentSettings.ComputerScp == null && !Install.ValidatePatches(Install.PrivilegeElevationPatches, HandlePatchNotFound))
                return false;

            // A SID from the supplied credentials marks the join as done on behalf of that user.
            if (alternateUserSid != null)
            {
                changeZone.AlternateUser = true;
                changeZone.UserSid = alternateUserSid;
            }

            // Unenrollment happens before the join is attempted, and it stands even if the join
            // then fails.
            Unenroll(AgentSettings.ConfiguredTenantUrl);

            ChangeZoneResult? result = null;
            try
            {
                result = changeZone.JoinZone(zone, DomainController);
                if (result == ChangeZoneResult.Success || result == ChangeZoneResult.HaveLicenseAgreementViolatedSuccess)
                {
                    WriteInformation("Successfully join to the zone");
                    succeeded = true;
                }
            }
            catch (LicenseErrorException ex)
            {
                WriteError(new ErrorRecord(ex, ex.GetType().ToString(), ErrorCategory.InvalidOperation, null));
                WriteWarning("Failed to join to the zone.");
                WriteWarning("The number of licenses currently in use has exceeded the allowed capacity. Computers already joined to the domain will continue to be managed by Zalmevik Access Manager, but new computers cannot join the domain or a zone until you install additional licenses. Contact Zalmevik to purchase additional licenses, and install the licenses through the Zalmevik Licensing Service.");
            }
            catch (NoLicenseException ex)
            {
                WriteError(new ErrorRecord(ex, ex.GetType().ToString(), ErrorCategory.InvalidOperation, null));
                WriteWarning("Failed to join to the zone.");
                WriteWarning("Valid Zalmevik license information for this computer was not found. Verify that the Zalmevik Licensing Service is installed, running and proper license is installed, and then try to join the computer to a zone again.");
            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, ex.GetType().ToString(), ErrorCategory.InvalidOperation, null));
                WriteWarning("Failed to join to the zone.");
            }
            // The follow-up warnings apply only to a successful join: one for the licence overage
            // result, and one for a zone where Domain Admins may have no logon role.
            if (succeeded && result != null)
            {
                if (result == ChangeZoneResult.HaveLicenseAgreementViolatedSuccess)
                {
                    WriteWarning("The number of joined systems has exceeded the licensed number.");
                    WriteWarning("System will be able to join to a zone at this time but the software licensing agreement is violated. To purchase new license, please contact Zalmevik.");
                }
                if (changeZone.MayNeedRoleAssignment(DomainController))
                {
                    WriteWarning("Domain Admins group has not been assigned to a logon role in this zone.");
                    WriteWarning("No user would be able to logon if there is no other logon role assigned.");
                }
            }
            return succeeded;
        }

        private void CheckPSRemoteConfig()
        {
            try
            {
                var psConfig = new PsRemoteConfig();
                // Only the Disabled status produces a warning. If the status cannot be read, the
                // failure is logged as verbose and the join continues.
                if (psConfig.Status == PsRemoteConfig.PsConfigStatus.Disabled)
                {
                    WriteWarning("A third-party PowerShell Remote Management software is already registered on this computer. Zalmevik PowerShell Remote Management feature won't be available until the third-party software is unregistered.");
                }
            }
            catch (Exception ex)
            {
                WriteVerbose($"PS remote config is unavailable: {ex}");
            }
        }

        private void HandlePatchNotFound(Install.PatchRequirements patch)
        {
            // Serves as the callback for patch validation. A required patch is reported as an
            // error record, and an optional one only as a warning.
            if (patch.FailureOnMissing)
            {
                WriteError(new ErrorRecord(new ApplicationException(patch.ErrorMessage), typeof(ApplicationException).Name, ErrorCategory.InvalidOperation, patch));
            }
            else
            {
                WriteWarning(patch.ErrorMessage);
            }
        }

        /// <summary>
        /// Sends a join-failure audit event for the current Windows identity, carrying the
        /// impersonation error message.
        /// </summary>
        private void WriteImpersonateFailureAuditTrail(string msg)
        {
            WindowsIdentity securityIdentity = null;
            try
            {
                string canonicalName;
                string domainName;
                try
                {
                    var cn = ChangeZone.GetZoneCanonicalName(zone, DomainController);
                    canonicalName = cn.ToString();
                    domainName = cn.Domain;
                }
                catch (ArgumentException)
                {
                    // 'un-joined' case, which is occur when user select the zone to join.
                    canonicalName = zone;
                    domainName = "Unknown";
                }
                securityIdentity = WindowsIdentity.GetCurrent();
                ClientAudit.SendJoinToZoneFailure(securityIdentity.User, canonicalName, domainName, msg, false);
            }
            finally
            {
                // The identity is disposed even when resolving the name or sending the audit event
                // throws.
                securityIdentity?.Dispose();
            }
        }

        #endregion

        #region Cmdlet Overrides

        protected override void InnerBeginProcessing()
        {
            // This check runs before the audit library is loaded, so the terminating error passes
            // unload false.
            if (!Validation.IsAdministrator())
                ThrowTerminatingError(new ErrorRecord(new ApplicationException("You do not have local administrative privileges."), typeof(ApplicationException).Name, ErrorCategory.PermissionDenied, null), false);

            WriteVerbose("Initializing audit trail library...");
            ClientAudit.Load();

            WriteVerbose("Configuring join zone information...");
            changeZone = new ChangeZone
            {
                OldZoneGuid = !string.IsNullOrEmpty(AgentSettings.Zone) ? new AdGuid(AgentSettings.Zone) : null,
                IsForceJoin = Force
            };

            // Zone precedence is DN first, then CanonicalName, then Name. For example, passing
            // both -Name and -DN uses the DN.
            if (!String.IsNullOrEmpty(DN))
            {
                zone = DN;
            }
            else if (!String.IsNullOrEmpty(CanonicalName))
            {
                zone = CanonicalName;
            }
            else if (!String.IsNullOrEmpty(Name))
            {
                zone = Name;
            }
            else if (!SelfServe)
            {
                // A self-serve run with no zone continues with zone null; any other run without a
                // zone ends here.
                ThrowTerminatingError(new ErrorRecord(new ArgumentException("Please specify a zone"), typeof(ArgumentException).Name, ErrorCategory.InvalidArgument, null), true);
            }
        }

        protected override void InnerProcessRecord()
        {
            ImpersonateTask(Credential,
                sid =>
                {
                    // PerformJoinZone receives the SID from ImpersonateTask, or null when no
                    // credential was given. A failed join sets Reboot to false, overriding any
                    // -Reboot value, so no restart follows.
                    if (PerformJoinZone(sid))
                    {
                        CheckPSRemoteConfig();
                        // The agent is told whether this was a first join or a move between zones,
                        // based on whether a zone was set before.
                        NotifyZoneStatus(changeZone.OldZoneGuid == null ? ZoneChangeType.JoinZone : ZoneChangeType.ChangeZone);

                        // Restart handling applies only to a first join; for a zone change, Reboot
                        // keeps whatever the caller passed. On a first join, -Force without
                        // -Reboot restarts without asking, neither option leads to a prompt, and
                        // an explicit -Reboot value is kept.
                        if (changeZone.OldZoneGuid == null)
                        {
                            // If we don't have forceful prompt and the reboot option is not specified, just force reboot.
                            // Otherwise, post prompt before anything.
                            if (Force && Reboot == null)
                            {
                                WriteVerbose("Force option is specified and restart option is not, perform restart without prompt.");
                                Reboot = true;
                            }

                            if (Reboot == null)
                                Reboot = AskYesOrNoQuestion("You must restart your system for this service to take effect", "Do you want to restart now?");
                        }
                    }
                    else
                        Reboot = false;
                },
                WriteImpersonateFailureAuditTrail);
        }

        protected override void InnerEndProcessing()
        {
            WriteVerbose("Unloading audit trail library...");
            ClientAudit.Unload();

            // The system restarts only when Reboot is true after processing; null and false both
            // skip the restart.
            if (Reboot.HasValue && Reboot.Value)
            {
                WriteVerbose("Restarting system now...");
                Install.Restart();
            }
        }

        /// <summary>
        /// Runs when the pipeline is stopped, and unloads the audit library so it is released even
        /// when the command is interrupted.
        /// </summary>
        protected override void StopProcessing()
        {
            WriteVerbose("Unloading audit trail library...");
            ClientAudit.Unload();
            base.StopProcessing();
        }

        #endregion
    }
}
