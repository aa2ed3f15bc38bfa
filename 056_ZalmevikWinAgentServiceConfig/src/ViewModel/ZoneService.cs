/*
 * Leaves the computer's current zone from the service configuration UI and, when a tenant URL was
 * configured, then unenrolls from that tenant. Disconnect confirms with the user, fills the shared
 * m_disconnectArgs and starts a background worker that runs the zone change. Its completion
 * handler either retries on the same worker (forced local leave or alternate credentials) or moves
 * on to a second worker that checks a connector can be reached. A third worker then unenrolls.
 * Paths that end the request call FinishDisconnect, which disposes the workers, clears
 * credentials, resets IsBusy and raises EndServiceDisconnect.
 */
using Cfw = Zalmevik.Garratia;
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms;
using DirectInput = System.Windows.Input;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.WinAgent.ServiceConfig.Properties;
using Zalmevik.WinAgent.ServiceConfig.Util;

using Zalmevik.DirectAuthorize.Agent.Config;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectControl.UI.MMC.NGZone;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// Service entry for zone membership. It exposes disconnect and settings commands, and status
    /// properties whose setters recompute the warning text and icon.
    /// </summary>
    class ZoneService : ServiceControlBase
    {
        /// <summary>
        /// Inputs for one leave attempt. A single instance is kept for the object's lifetime and
        /// rewritten between retries, so Force and Credentials carry over from one attempt to the
        /// next until Disconnect or FinishDisconnect resets them.
        /// </summary>
        private class DisconnectArguments
        {
            public Cfw.DirectoryServices.AdGuid OldZoneGuid { get; set; }
            public bool Force { get; set; }
            public bool RemoveComputerOverrideAndRoleAssignment { get; set; }

            public WindowsCredentials Credentials { get; set; }
        }

        /// <summary>
        /// Passed as the worker argument to m_disconnectWorker2 rather than through a field.
        /// </summary>
        class UnenrollArguments
        {
            public Uri TenantUri { get; set; }
            public bool SkipCertValidation { get; set; }
        }

        /// <summary>
        /// Runs ChangeZone. It is created lazily in Disconnect and reused for every retry of the
        /// same request.
        /// </summary>
        private BackgroundWorker m_disconnectWorker;
        private DisconnectArguments m_disconnectArgs = new DisconnectArguments();
        /// <summary>
        /// Snapshot of the configured tenant URL taken when Disconnect starts. After a successful
        /// leave, a non-empty value sends the flow into connector validation and unenrollment; an
        /// empty value goes straight to the restart prompt.
        /// </summary>
        private string m_configuratedTenant = null;
        /// <summary>
        /// Checks that a connector for the tenant can be reached before unenrolling.
        /// </summary>
        private BackgroundWorker m_validateWorker;
        /// <summary>
        /// Performs the unenrollment itself.
        /// </summary>
        private BackgroundWorker m_disconnectWorker2;

        public ZoneService()
        {
            // Both commands ignore their parameter; Disconnect throws if AllowDisconnect is false.
            DisconnectCommand = new Command(c => { Disconnect(); });
            SettingsCommand = new Command(c => { ShowSettings(); });
        }

        public override string ImagePath { get { return "Images/zone.jpg"; } }
        public override string Name { get { return ZoneServiceName; } }
        public override string Description { get { return ZoneServiceDescConnected; } }
        public override ServiceType Type { get { return ServiceType.Zone; } }

        #region Disconnected

        /// <summary>
        /// Starts a leave request on the UI thread and returns at once; the outcome arrives through
        /// the worker's completion handler.
        /// </summary>
        public void Disconnect()
        {
            // Precondition: disconnecting must be allowed by AllowDisconnect.
            if (!AllowDisconnect)
                throw new InvalidOperationException("Disconnect is not allowed.");

            using (AskDeleteComputer dialog = new AskDeleteComputer(Zalmevik.WinAgent.ServiceConfig.Properties.Resources.CONFIRM_REMOVE_PRIVILEGESERVICE, Zalmevik.WinAgent.ServiceConfig.Properties.Resources.ASK_REMOVE_COMPUTER_ZONE))
            {
                if (dialog.ShowDialog() == DialogResult.Cancel)
                {
                    return;
                }
                // The user's choice about removing the computer override and role assignment is
                // forwarded to ChangeZone.RemoveComputerOverrideAndRoleAssignment.
                m_disconnectArgs.RemoveComputerOverrideAndRoleAssignment = dialog.IsDeleteComputerZone;
            }

            // Only one leave request may be in flight; a second call while the worker is busy is
            // logged and dropped.
            if (m_disconnectWorker != null && m_disconnectWorker.IsBusy)
            {
                Log.Information("Skip request because it is already disconnecting service.");
                return;
            }
            IsBusy = true;
            // Each new request starts unforced under the current identity, with the zone taken
            // from this service's Id.
            m_disconnectArgs.Credentials = null;
            m_disconnectArgs.OldZoneGuid = new Cfw.DirectoryServices.AdGuid(this.Id);
            m_disconnectArgs.Force = false;
            m_configuratedTenant = AgentSettings.ConfiguredTenantUrl;

            // FinishDisconnect disposes the worker and sets it to null, so each new request builds
            // a fresh one with the handlers attached once.
            if (m_disconnectWorker == null)
            {
                m_disconnectWorker = new BackgroundWorker();
                m_disconnectWorker.WorkerSupportsCancellation = true;
                m_disconnectWorker.DoWork += m_disconnectWorker_DoWork;
                m_disconnectWorker.RunWorkerCompleted += m_disconnectWorker_RunWorkerCompleted;
            }
            m_disconnectWorker.RunWorkerAsync();

            // Listeners are told the disconnect began only after the worker has been started.
            if (StartServiceDisconnect != null) StartServiceDisconnect();
        }

        /// <summary>
        /// Decides whether a failed leave deserves a retry prompt rather than a forced-leave offer.
        /// code is non-zero only for a Win32Exception, where it holds NativeErrorCode. The other
        /// three permission types return true with code 0, and the completion handler uses that 0
        /// to show the three-choice prompt instead of going straight to credential entry.
        /// </summary>
        static bool IsInsufficientPermissionException(Exception ex, out int code)
        {
            code = 0;

            if (ex is InsufficientPermissionException)
            {
                return true;
            }
            else if (ex is Cfw.DirectoryServices.AuthenticationException)
            {
                return true;
            }
            else if (ex is UnauthorizedAccessException)
            {
                return true;
            }
            else if (ex is System.ComponentModel.Win32Exception)
            {
                code = ((System.ComponentModel.Win32Exception)ex).NativeErrorCode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs on the worker thread. Exceptions not caught here reach RunWorkerCompleted as
        /// e.Error. The caught outcomes are turned into a ChangeZoneResult, or into e.Cancel.
        /// </summary>
        private void m_disconnectWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            // Lets ChangeZone observe cancellation requests made on this worker.
            DzCancellationToken ct = new DzCancellationToken(worker);
            bool hooksUpdated = false;
            RegistryPrivilegeElevation regPriv = null;
            ImpersonationContext impersonation = null;

            // A failed domain lookup is only logged; null is then passed to Validate and Run.
            string localDomain = null;
            try { localDomain = SystemInfo.GetDomainName(); }
            catch (Exception ex)
            {
                Log.Verbose("Cannot get the domain name. Reason: {0}", ex);
            }

            try
            {
                // ClientAudit is loaded for the whole operation and unloaded in the finally block.
                ClientAudit.Load();

                // Force drives both IsForceJoin and IsLocalLeave, so a forced retry also leaves
                // locally.
                ChangeZone action = new ChangeZone() { OldZoneGuid = m_disconnectArgs.OldZoneGuid, IsForceJoin = m_disconnectArgs.Force, IsLocalLeave = m_disconnectArgs.Force, RemoveComputerOverrideAndRoleAssignment = m_disconnectArgs.RemoveComputerOverrideAndRoleAssignment };
                if (m_disconnectArgs.Credentials != null)
                {
                    // Privilege elevation and impersonation happen only when alternate credentials
                    // were entered. If either fails, a leave-failure audit is sent and the
                    // exception is rethrown so the completion handler can classify it and prompt
                    // again.
                    try
                    {
                        regPriv = new RegistryPrivilegeElevation(RegistryPrivilegeElevation.Permission.LIMITED_CLEANUP_RIGHT);
                        impersonation = new ImpersonationContext(m_disconnectArgs.Credentials.Username, m_disconnectArgs.Credentials.Password, m_disconnectArgs.Credentials.Domain);
                    }
                    catch (Exception ex)
                    {
                        SecurityIdentifier userSid2 = null;
                        if (!string.IsNullOrEmpty(m_disconnectArgs.Credentials.Username))
                        {
                            userSid2 = ResolveUserSid(m_disconnectArgs.Credentials.Username, m_disconnectArgs.Credentials.Domain);
                        }
                        PerformAuditTrail(userSid2, ex.Message, false, m_disconnectArgs.OldZoneGuid, false);
                        throw;
                    }

                    // Tags the action with the alternate user's SID, which is null when the lookup
                    // fails.
                    action.UserSid = ResolveUserSid(m_disconnectArgs.Credentials.Username, m_disconnectArgs.Credentials.Domain);
                    action.AlternateUser = true;
                }
                // A forced leave skips validation and goes straight to Run.
                if (!m_disconnectArgs.Force)
                {
                    action.Validate(false, true, ct, localDomain);
                }

                // e.Result is the ChangeZoneResult that the completion handler casts and switches
                // on.
                e.Result = action.Run(false, true, ct, localDomain);
                hooksUpdated = action.HooksUpdated;
                // The agent user pipe is notified of the zone change only when the named pipe
                // check reports it present.
                if (!Cfw.WindowsApi.NamedPipeDoesNotExist("DirectAuthorizeUser", AgentSettings.ConnectAgentTimeout))
                {
                    Zalmevik.DirectAuthorize.Agent.Client.Client.NotifyChangeZone(Zalmevik.DirectAuthorize.Agent.Common.ZoneChangeType.ChangeZoneBegin);
                }
            }
            catch (OperationCanceledException)
            {
                Log.Verbose("Change zone operation is cancelled.");
                // Marks the run as cancelled, so the completion handler skips both its error and
                // result branches.
                e.Cancel = true;
            }
            catch (ComputerScpAlreadyExistsException ex)
            {
                Log.Verbose(ex.Message);
                e.Result = ChangeZoneResult.ComputerScpAlreadyExistsException;
            }
            catch (LicenseErrorException ex)
            {
                Log.Error(ex.Message);
                e.Result = ChangeZoneResult.LicenseError;
            }
            catch (NoLicenseException ex)
            {
                Log.Error(ex.Message);
                e.Result = ChangeZoneResult.NoLicense;
            }
            catch (RemoveComputerOverrideAndRoleAssignmentException ex)
            {
                Log.Error(ex.Message);
                // Example: ComputerOverride and RoleAssignment both true gives the combined error;
                // only RoleAssignment true gives the _RoleAssignment value. Every other
                // combination, including both false, gives the _ComputerOverride value.
                e.Result = (ex.ComputerOverride && ex.RoleAssignment) ? ChangeZoneResult.RemoveComputerOverrideAndRoleAssignmentError : ( ex.RoleAssignment ? ChangeZoneResult.RemoveComputerOverrideAndRoleAssignmentError_RoleAssignment : ChangeZoneResult.RemoveComputerOverrideAndRoleAssignmentError_ComputerOverride);
            }
            finally
            {
                // Impersonation is undone before the privilege elevation is released, the reverse
                // of the order in which they were acquired.
                if (impersonation != null)
                {
                    impersonation.Dispose();
                }
                if (regPriv != null)
                {
                    regPriv.Dispose();
                }
                ClientAudit.Unload();
            }

            // Reached after impersonation has ended, so hooks are unregistered under the process's
            // own identity. This runs on success and on the caught outcomes, but not when an
            // uncaught exception leaves the method.
            if (!hooksUpdated)
            {
                Log.Verbose("Retry update hooks with original user context.");

                ManageHooks.UnregisterHooks();
            }
        }

        static SecurityIdentifier ResolveUserSid(string user, string domain)
        {
            if (string.IsNullOrEmpty(user))
            {
                throw new ArgumentNullException("user");
            }
            user = string.IsNullOrEmpty(domain) ? user : string.Format("{0}\\{1}", domain, user);
            SecurityIdentifier sid = null;
            try
            {
                string sidString = Cfw.Account.LookupAccountName(null, user);
                if (!String.IsNullOrEmpty(sidString))
                {
                    sid = new SecurityIdentifier(sidString);
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Cannot lookup account sid for user {0}", user), ex);
            }
            return sid;
        }

        /// <summary>
        /// Overload that starts from a user name. It swallows the ArgumentNullException for an
        /// empty name, so a null SID reaches the SID overload and the current identity is audited
        /// instead.
        /// </summary>
        static void PerformAuditTrail(string username, string domain, string message, bool joinZone, Cfw.DirectoryServices.AdGuid zoneGuid, bool alternateUser)
        {
            SecurityIdentifier userSid = null;
            try
            {
                userSid = ResolveUserSid(username, domain);
            }
            catch
            { }
            PerformAuditTrail(userSid, message, joinZone, zoneGuid, alternateUser);
        }

        /// <summary>
        /// Sends a join or leave failure audit event. The zone name falls back from the zone's
        /// canonical name to the GUID string, then to empty. Directory errors while building it are
        /// ignored so the audit is still sent.
        /// </summary>
        static void PerformAuditTrail(SecurityIdentifier userSid, string message, bool joinZone, Cfw.DirectoryServices.AdGuid zoneGuid, bool alternateUser)
        {
            Cfw.DirectoryServices.ActiveDirectory.ADForest adForest = null;
            Cfw.DirectoryServices.DirectoryObject zoneObject = null;
            WindowsIdentity wid = null;
            try
            {
                string zoneName = string.Empty;
                try
                {
                    adForest = Cfw.DirectoryServices.ActiveDirectory.ADForest.CreateInstance(SystemInfo.GetDomainName());
                    zoneObject = ChangeZone.GetZoneObject(adForest, zoneGuid);
                    zoneName = zoneObject != null ? zoneObject.CanonicalName.ToString() : (zoneGuid != null ? zoneGuid.ToString() : string.Empty);
                }
                catch { }

                if (userSid == null)
                {
                    // The current Windows identity is fetched only when no SID was resolved;
                    // wid.User then supplies the SID.
                    wid = WindowsIdentity.GetCurrent();
                }
                if (joinZone)
                {
                    ClientAudit.SendJoinToZoneFailure(userSid ?? wid.User, zoneName, zoneGuid != null ? zoneGuid.DomainName : string.Empty, message, alternateUser);
                }
                else
                {
                    ClientAudit.SendLeaveFromZoneFailure(userSid ?? wid.User, zoneName, zoneGuid != null ? zoneGuid.DomainName : string.Empty, message, alternateUser);
                }
            }
            finally
            {
                // Free returns null, so each local is cleared as it is disposed.
                wid = Free(wid);
                zoneObject = Free(zoneObject);
                adForest = Free(adForest);
            }
        }
        /// <summary>
        /// Disposes a non-null object and returns null, so a caller can dispose and clear a
        /// reference in one assignment.
        /// </summary>
        static T Free<T>(T obj) where T : class, IDisposable
        {
            if (obj != null)
                obj.Dispose();
            return null;
        }

        #endregion

        #region unenroll

        /// <summary>
        /// Runs on the UI thread and decides the next step. It can retry on the same worker, start
        /// connector validation, or end the request. Branches that return keep the request alive;
        /// every other path ends in FinishDisconnect.
        /// </summary>
        private void m_disconnectWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            if (e.Error != null)
            {
                int errorCode;
                bool insufficientPermission = IsInsufficientPermissionException(e.Error, out errorCode);

                // Permission failures offer a local leave or alternate credentials. Any other
                // exception only offers a forced leave.
                if (insufficientPermission)
                {
                    Log.Verbose("Fail to leave zone and retry: {0}", e.Error.Message);

                    string[] buttons = {
                        "Leave &Locally",
                        "&Enter an alternate credential",
                        "&Cancel"
                    };

                    // Defaults to credential entry. Only when errorCode is 0 (not a
                    // Win32Exception) is the user shown the three-way choice.
                    string choice = buttons[1];
                    if (errorCode == 0)
                    {
                        choice = MessageBoxDialog.Popup(OSStandardIcon.Type.Warning,
                            string.Format(Resources.WARNING_LEAVE_ZONE_INSUFFICIENT_PERMISSION, AgentSettings.ZoneCanonicalName),
                            buttons, 0);
                    }
                    // Local leave reruns the same worker with Force set. IsBusy has already been
                    // cleared by the time this handler runs, so RunWorkerAsync can be called
                    // again.
                    if (choice == buttons[0])
                    {
                        m_disconnectArgs.Force = true;
                        m_disconnectWorker.RunWorkerAsync();
                        return;
                    }
                    else if (choice == buttons[1])
                    {
                        // The explanatory text is shown only for non-Win32 failures. Earlier input
                        // is offered for reuse only after a logon failure with credentials already
                        // entered.
                        string error = (errorCode == 0) ? String.Format(Resources.ERROR_LEAVE_ZONE_INSUFFICIENT_PERMISSION, AgentSettings.ZoneCanonicalName) : string.Empty;
                        string originalInput = (errorCode == WindowsCredentials.ERROR_LOGON_FAILURE) && m_disconnectArgs.Credentials != null ? m_disconnectArgs.Credentials.OriginalInput : null;

                        m_disconnectArgs.Credentials = WindowsCredentials.Ask(error, originalInput, IntPtr.Zero, errorCode);
                        // Null credentials mean the user cancelled the credential prompt, so the
                        // request falls through to FinishDisconnect.
                        if (m_disconnectArgs.Credentials != null)
                        {
                            m_disconnectWorker.RunWorkerAsync();
                            return;
                        }
                    }
                }
                else
                {
                    Log.Error("Failed to leave zone: {0}", e.Error);

                    // Any other error: if the user agrees, the leave is retried with Force set.
                    string message = string.Format(Resources.WARNING_FORCE_LEAVE_ZONE, m_disconnectArgs.OldZoneGuid.DomainName);
                    if (MessageBox.ShowWarningQuestion(message) == DialogResult.Yes)
                    {
                        m_disconnectArgs.Force = true;
                        m_disconnectWorker.RunWorkerAsync();
                        return;
                    }
                }
            }
            else if (!e.Cancelled)
            {
                // Safe to cast here, because every non-cancelled run without an error set e.Result
                // in DoWork.
                ChangeZoneResult r = (ChangeZoneResult)e.Result;
                switch (r)
                {
                    case ChangeZoneResult.Failure:
                        string message = string.Format(Resources.WARNING_FORCE_LEAVE_ZONE, m_disconnectArgs.OldZoneGuid.DomainName);
                        if (MessageBox.ShowWarningQuestion(message) == DialogResult.Yes)
                        {
                            m_disconnectArgs.Force = true;
                            // The forced retry after Failure also stops trying to remove the
                            // computer override and role assignment.
                            m_disconnectArgs.RemoveComputerOverrideAndRoleAssignment = false;
                            m_disconnectWorker.RunWorkerAsync();
                            return;
                        }
                        break;
                    case ChangeZoneResult.LicenseWarning:
                        MessageBox.ShowWarning(Resources.WARNING_LICENSE);
                        break;
                    case ChangeZoneResult.LicenseError:
                        MessageBox.ShowError(Resources.ERROR_LICENSE);
                        break;
                    case ChangeZoneResult.NoLicense:
                        MessageBox.ShowError(Resources.ERROR_NO_LICENSE);
                        break;
                    case ChangeZoneResult.Success:
                    case ChangeZoneResult.RemoveComputerOverrideAndRoleAssignmentError:
                    case ChangeZoneResult.RemoveComputerOverrideAndRoleAssignmentError_RoleAssignment:
                    case ChangeZoneResult.RemoveComputerOverrideAndRoleAssignmentError_ComputerOverride:
                        // Success maps to an empty string and shows no warning. Each removal error
                        // shows its own warning, but the leave itself still counts as done.
                        string messageResult =
                            r == ChangeZoneResult.RemoveComputerOverrideAndRoleAssignmentError_RoleAssignment ? Resources.ErrorRemoveComputerRoleAssignment :
                            r == ChangeZoneResult.RemoveComputerOverrideAndRoleAssignmentError_ComputerOverride ? Resources.ErrorRemoveComputerOverride :
                            r == ChangeZoneResult.RemoveComputerOverrideAndRoleAssignmentError ? Resources.ErrorRemoveComputerOverrideAndRoleAssignment : String.Empty;
                        if (!String.IsNullOrEmpty(messageResult))
                        {
                            MessageBox.ShowWarning(messageResult);
                        }
                        // The return skips FinishDisconnect because the request continues in the
                        // validation worker.
                        if (!String.IsNullOrEmpty(m_configuratedTenant))
                        {
                            m_validateWorker = new BackgroundWorker();
                            m_validateWorker.WorkerSupportsCancellation = true;
                            m_validateWorker.DoWork += m_validateWorker_DoWork;
                            m_validateWorker.RunWorkerCompleted += m_validateWorker_RunWorkerCompleted;
                            m_validateWorker.RunWorkerAsync();
                            return;
                        }
                        else
                        {
                            // With no tenant configured, the request ends here with a restart
                            // prompt.
                            Zalmevik.WinAgent.ServiceConfig.Util.Util.RestartWithPrompt(Resources.QUESTION_RESTART_REMOVE_PRIVILEGESERVICE);
                        }
                        break;
                    default:
                        break;
                }
            }

            // Ends the request for cancellation, declined prompts, license results and completed
            // non-tenant leaves.
            FinishDisconnect();
        }

        /// <summary>
        /// Validate that a connector for the configured tenant can be reached.
        /// </summary>
        void m_validateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // An empty tenant URL leaves the worker with no error.
            if (string.IsNullOrEmpty(m_configuratedTenant))
            {
                return;
            }
            Uri tenant = new Uri(m_configuratedTenant);

            // C# allows a null resource in using. Impersonation applies only if alternate
            // credentials from the last leave attempt are still set.
            using (m_disconnectArgs.Credentials == null ? null : new ImpersonationContext(m_disconnectArgs.Credentials.Username, m_disconnectArgs.Credentials.Password, m_disconnectArgs.Credentials.Domain))
            {
                // The connector is checked only when client certificate authentication does not
                // succeed.
                if (!ConfigClient.CheckClientCertAuthentication(tenant.OriginalString))
                {
                    bool untrustedTLS;
                    var type = MfaHelper.GetConnectorType(false);
                    var connector = ConfigClient.GetValidConnector(tenant.OriginalString, null, type, out untrustedTLS);

                    if (untrustedTLS)
                    {
                        // Untrusted TLS is thrown rather than returned so the completion handler
                        // can ask whether to skip certificate validation.
                        throw new UntrustedTlsException(tenant.DnsSafeHost);
                    }

                    if (connector == null)
                    {
                        throw new ZalmevikException("Cannot find a valid connector");
                    }
                }
            }
        }
        

        /// <summary>
        /// Prompt to continue working on un-enrolling.
        /// </summary>
        void m_validateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The finally block makes the decision. A non-null arguments starts unenrollment, and
            // a null one ends the request. The early return for no tenant or a cancelled run
            // therefore still reaches FinishDisconnect.
            UnenrollArguments arguments = null;
            try
            {
                if (string.IsNullOrEmpty(m_configuratedTenant) || e.Cancelled)
                {
                    return;
                }
                arguments = new UnenrollArguments
                {
                    TenantUri = new Uri(m_configuratedTenant),
                    SkipCertValidation = false
                };

                // Only the untrusted TLS error is handled here. Other validation errors, such as
                // no valid connector, still proceed to unenroll with certificate validation on.
                if (e.Error != null && e.Error is UntrustedTlsException)
                {
                    if (MessageBox.ShowWarningQuestion(string.Format(Properties.Resources.WARN_HTTPS_CERT_ERROR_UNENROLL, e.Error.Message), MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        arguments.SkipCertValidation = true;
                    }
                }
            }
            finally
            {
                if (arguments != null)
                {
                    // This worker is created without cancellation support.
                    m_disconnectWorker2 = new BackgroundWorker();
                    m_disconnectWorker2.DoWork += m_disconnectWorker2_DoWork;
                    m_disconnectWorker2.RunWorkerCompleted += m_disconnectWorker2_RunWorkerCompleted;
                    m_disconnectWorker2.RunWorkerAsync(arguments);
                }
                else
                {
                    FinishDisconnect();
                }
            }
        }

        private void m_disconnectWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            // With no arguments or tenant URI nothing is unenrolled, and the result reports
            // Completed.
            UnenrollArguments arguments = e.Argument as UnenrollArguments;
            if (arguments != null && arguments.TenantUri != null)
            {
                using (ConfigClient client = new ConfigClient(null, null))
                {
                    // RADIUS settings are removed before Unenroll is called with the tenant and
                    // the certificate-validation choice.
                    client.RemoveRadiusSettings();
                    e.Result = client.Unenroll(arguments.TenantUri, arguments.SkipCertValidation);
                }
            }
            else
            {
                e.Result = Zalmevik.DirectAuthorize.Mfa.CloudJoin.EnrollResult.Completed;
            }
        }

        void m_disconnectWorker2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // FinishDisconnect runs before the error is reported, so IsBusy and the end event are
            // still reset when unenrollment fails.
            FinishDisconnect();

            if (e.Error != null)
            {
                Log.Error("Failed to unenroll: {0}", e.Error);
                MessageBox.ShowError(e.Error.Message);
            }
            // The restart prompt follows the error message too, as long as the run was not
            // cancelled.
            if (!e.Cancelled)
            {
                Zalmevik.WinAgent.ServiceConfig.Util.Util.RestartWithPrompt(Zalmevik.WinAgent.ServiceConfig.Properties.Resources.QUESTION_RESTART_REMOVE_PRIVILEGESERVICE);
            }
        }
        #endregion

        /// <summary>
        /// Ends a request and clears its state. Credentials are dropped so they are not reused by
        /// the next Disconnect. Each worker is disposed and set to null so the next request builds
        /// fresh ones. IsBusy is reset before listeners receive EndServiceDisconnect.
        /// </summary>
        private void FinishDisconnect()
        {
            m_disconnectArgs.Credentials = null;

            if (m_disconnectWorker != null)
            {
                m_disconnectWorker.Dispose();
                m_disconnectWorker = null;
            }

            if (m_validateWorker != null)
            {
                m_validateWorker.Dispose();
                m_validateWorker = null;
            }

            if (m_disconnectWorker2 != null)
            {
                m_disconnectWorker2.Dispose();
                m_disconnectWorker2 = null;
            }
            IsBusy = false;

            if (EndServiceDisconnect != null)
            {
                EndServiceDisconnect();
            }
        }


        /// <summary>
        /// Opens the settings form as a modal dialog owned by the active WPF window. When that
        /// window's DataContext is a MainPage, the page's dispose container is disposed first and
        /// the form gets a callback that registers its disposables there. Otherwise the callback is
        /// null.
        /// </summary>
        public void ShowSettings()
        {
            System.Windows.Window wnd = CurrentActiveWindow.Current();
            Action<IDisposable> addAction = null;
            MainPage mainPage = wnd.DataContext as MainPage;
            if (mainPage != null)
            {
                mainPage.DisposeContainer.Dispose();
                addAction = ((obj) => mainPage.DisposeContainer.Add(obj));
            }

            using (MainForm mainForm = new MainForm(addAction))
            {
                Log.Information("Privilege Elevation Service Setting opens");
                // Wraps the WPF window so the form is modal to it.
                mainForm.ShowDialog(new WpfWin32Window(wnd));
                Log.Verbose("Privilege Elevation Service Setting is closed");
            }
        }

        /// <summary>
        /// Always false here, which makes AllowDisconnect always true.
        /// </summary>
        public override bool IsGPControlled
        {
            get { return false; }
        }

        /// <summary>
        /// The computer counts as connected whenever AgentSettings reports a computer SCP.
        /// </summary>
        public static bool IsConnected()
        {
            return AgentSettings.ComputerScp != null;
        }

        public override bool AllowDisconnect { get { return IsGPControlled == false; } }

        private bool m_isRebootRequired = false;
        /// <summary>
        /// Each status setter stores the flag, recomputes Status before raising its change
        /// notification, then notifies.
        /// </summary>
        public bool IsRebootRequired {
            get
            {
                return m_isRebootRequired;
            }
            set
            {
                m_isRebootRequired = value;
                RefreshStatus();
                OnPropertyChanged("IsRebootRequired");
            }
        }

        private bool m_isGetZoneFailed = false;
        public bool IsGetZoneFailed
        {
            get
            {
                return m_isGetZoneFailed;
            }
            set
            {
                m_isGetZoneFailed = value;
                RefreshStatus();
                OnPropertyChanged("IsGetZoneFailed");
            }
        }

        private bool m_isGetScpFailed = false;
        public bool IsGetScpFailed
        {
            get
            {
                return m_isGetScpFailed;
            }
            set
            {
                m_isGetScpFailed = value;
                RefreshStatus();
                OnPropertyChanged("IsGetScpFailed");
            }
        }

        /// <summary>
        /// Flags are checked in priority order: reboot required, then zone failure, then SCP
        /// failure. For example, with both IsRebootRequired and IsGetZoneFailed true, only the
        /// reboot message shows. With no flag set, status and icon are cleared to null.
        /// </summary>
        private void RefreshStatus()
        {
            if (IsRebootRequired)
            {
                Status = "Reboot is required to activate this service";
                StatusImagePath = "Images/warn.ico";
            }
            else if (IsGetZoneFailed)
            {
                Status = "Failed to contact zone.";
                StatusImagePath = "Images/warn.ico";
            }
            else if (IsGetScpFailed)
            {
                Status = "This machine may have been removed from zone.";
                StatusImagePath = "Images/warn.ico";
            }
            else
            {
                Status = null;
                StatusImagePath = null;
            }
        }

    }
}
