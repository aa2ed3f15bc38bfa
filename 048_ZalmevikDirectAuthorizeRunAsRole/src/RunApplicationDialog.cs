/*
 * Runs an application under a chosen role: a hidden dialog asks the agent client, through
 * RunApplicationModel, which local and network roles apply to the application, then either
 * launches at once or shows itself so the user can pick roles. Each agent call runs inside a modal
 * ProgressForm, whose DoWork handler calls the model and whose completion handler updates the
 * dialog. A launch may come back asking for reauthentication or a justification; the dialog
 * gathers what is needed and resubmits, and every resubmission ends in the same completion
 * handler, so such prompts can follow one another. The dialog and the model share state through
 * the model's role lists, alternate user name and CriticalError flag. The dialog closes itself on
 * a successful launch or on a critical load error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.RunAsRole.Common.Properties;
using RoleReference = Zalmevik.DirectAuthorize.Common.RoleReference;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using Client = Zalmevik.DirectAuthorize.Agent.Client;

namespace Zalmevik.DirectAuthorize.RunAsRole.Common
{
    public class RunApplicationDialog : RunAsRoleDialog
    {
        // Property
        private const int NO_ERROR = 0;
        /// <summary>
        /// Holds the application details and role lists; the dialog reads it and does not dispose
        /// it.
        /// </summary>
        private readonly RunApplicationModel m_model;
        /// <summary>
        /// A disabled dialog is hidden and fully transparent, so it stays invisible while roles
        /// load or while a simplified launch runs without showing the form.
        /// </summary>
        bool Disabled
        {
            get { return !Visible; }
            set
            {
                Visible = !value;
                Opacity = value ? 0 : 1;
            }
        }

        // Constructor
        public RunApplicationDialog(RunApplicationModel model, bool simplified) : base(simplified)
        {
            // Hidden from the start, so nothing flashes on screen before OnLoad decides whether
            // the form needs to appear.
            Disabled = true;

            m_model = model;
            InitializeComponent();

            UseCurrentEnvironment = model.UseCurrentEnvironment;
            SupportCurrentEnvironment = model.SupportCurrentEnvironment;
            MapNetworkDrives = model.MapNetworkDrives;
            // The command line is shown as application and arguments joined by one space.
            SetModeAsApplication(SafeFormat.Format(@"{0} {1}", model.Application, model.ApplicationArguments));
            // The alternate user option follows the agent setting, which RefreshRoleDefinition
            // also consults.
            IsAllowAlternateUser = AgentSettings.EnableRunAsRoleAlternateUser;
        }

        /// <summary>
        /// Allows skipping the dialog when the role choice is not ambiguous. For example, one local
        /// role and one network role that share a name and ZoneDn count as a single choice; two
        /// roles with different names keep the dialog.
        /// </summary>
        protected override bool IsSimplifyPermitted()
        {
            // Both lists start empty in the model constructor, so the sum is zero, not an
            // exception, before roles are loaded.
            var roleCount = m_model.LocalRoleCollections.Count + m_model.NetworkRoleCollections.Count;
            if (roleCount == 1)
            {
                // Simplify permitted if only one role exists in client
                return true;
            }
            
            // With two roles in total and exactly one local role, there is exactly one network
            // role, so both [0] indexes are valid.
            if( roleCount == 2 && 
                m_model.LocalRoleCollections.Count == 1 && 
                m_model.LocalRoleCollections[0].Name == m_model.NetworkRoleCollections[0].Name &&
                m_model.LocalRoleCollections[0].ZoneDn == m_model.NetworkRoleCollections[0].ZoneDn )
            {
                // Simplify permitted if network role and local role is same.
                return true;
            }

            // Always show dialog for others
            return false;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Toggling TopMost on and then off raises the window in front of others without
            // leaving it permanently on top.
            TopMost = true;

            TopMost = false;

            // Loads roles for the current user, with no alternate credentials; the action runs
            // after the load finishes, whether it succeeded or failed.
            RefreshRoleDefinition(null, ()=>
            {
                var isSimplified = IsSimplifyMode;
                // GetRoleDefinition sets CriticalError on failures that leave nothing to choose
                // from, so the dialog closes without ever becoming visible.
                if (m_model.CriticalError)
                {
                    // close future if critical error
                    Close();
                    return;
                }
                
                // In simplified mode the launch starts while the form is still hidden; the form
                // appears only if the launch fails and needs the user.
                if (isSimplified)
                {
                    // run application directly
                    LaunchApplication();
                    return;
                }
                // Reached only when the user must choose roles, so the form is shown here.
                Disabled = false;
            });
        }


        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
        }



        /// <summary>
        /// Opens an empty credential prompt with no error code; a confirmed prompt reloads the
        /// roles under the entered user.
        /// </summary>
        private void RunApplicationDialog_AlternateUserClicked(object sender, EventArgs e)
        {
            PopupAlternateUserSecurityDialog(null, NO_ERROR);
        }

        private void RunApplicationDialog_CancelClick(object sender, CancelEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancel is set so the click alone does not end the dialog; closing is left to
        /// RequestLaunchApplicationCompleted once the launch succeeds.
        /// </summary>
        private void RunApplicationDialog_OKClick(object sender, CancelEventArgs e)
        {
            LaunchApplication();
            e.Cancel = true;
        }

        /// <summary>
        /// Loads the role definition off the UI thread inside a modal progress form. The credential
        /// package passed in is owned here and disposed after the load, even when the load throws.
        /// </summary>
        private void RefreshRoleDefinition(AuthenticationPackage alternateUser, Action postAction)
        {
            using (var dialog = new ProgressForm())
            {
                dialog.StatusText = Resources.RunAsRoleGetRoleDefinitionProgress;
                dialog.DoWork += (obj, evt) =>
                {
                    try
                    {
                        // Becomes the model's roleNotFoundThrow flag. With alternate users
                        // disabled it is always true, so a missing role is critical. With them
                        // enabled it is true only when no credentials were given and simplified
                        // mode was requested; otherwise a missing role yields empty lists and the
                        // dialog stays open.
                        var isSimpleModePreferred = !AgentSettings.EnableRunAsRoleAlternateUser || (alternateUser == null && IsSimplifyRequested);
                        m_model.GetRoleDefinition(alternateUser, isSimpleModePreferred);
                    }
                    finally
                    {
                        if (alternateUser != null)
                        {
                            alternateUser.Dispose();
                        }
                    }
                };
                dialog.RunWorkerCompleted += (obj, evt) =>
                {
                    this.RefreshRoleDefintionCompleted(evt);
                    if (postAction != null)
                    {
                        postAction();
                    }
                };
                // Blocks until the progress form closes.
                ShowPopupDialog(dialog);
            }
        }

        /// <summary>
        /// Handles the load result. A credential failure reopens the credential prompt with the
        /// same user and the failure code, and that prompt can start another load. Any other error
        /// is only shown, because the caller's action then checks CriticalError.
        /// </summary>
        private void RefreshRoleDefintionCompleted(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (e.Error is AuthenticationFailureException)
                {
                    var ex = e.Error as AuthenticationFailureException;
                    PopupAlternateUserSecurityDialog(m_model.AlternateUserName, ex.ErrorCode);

                }
                else
                {
                    MessageBox.ShowError(e.Error.Message);
                }
            }
            else
            {
                SetRoles(m_model.LocalRoleCollections, m_model.NetworkRoleCollections);
                // With no roles at all the dialog is put in local-user mode, just as when the
                // model reports a local user.
                SetLocalUser(m_model.IsLocalUser || m_model.NoRoles);
                if (AgentSettings.EnableRunAsRoleAlternateUser)
                {
                    // With no alternate user given, the current Windows account is shown as the
                    // user; the identity is disposed right after its name is read.
                    if (string.IsNullOrEmpty(m_model.AlternateUserName))
                    {
                        using (var identity = WindowsIdentity.GetCurrent())
                        {
                            AlternateUser = identity.Name;
                        }
                    }
                    else
                    {
                        AlternateUser = m_model.AlternateUserName;
                    }
                }
            }
        }

        /// <summary>
        /// A prompt the user cancels changes nothing. A confirmed prompt reloads the roles under
        /// the new credentials with no follow-up action, so the dialog stays open on the refreshed
        /// lists.
        /// </summary>
        private void PopupAlternateUserSecurityDialog(string username, int errorCode)
        {
            var dialog = new CredentialDialog
            {
                Title = Resources.RunAsRoleAlternateUserDialogTitle,
                Description = Resources.RunAsRoleAlternateUserDialogDesc,
                UseVistaDialog = true,
                TargetName = "DirectAuthorize Agent"
            };
            if (errorCode != NO_ERROR)
            {
                dialog.LastErrorCode = errorCode;
            }
            // Prefills the user name, e.g. after a failed attempt, so only the password needs
            // entering again.
            dialog.UserName = username;
            if (dialog.ShowDialog(Handle) == DialogResult.Cancel)
            {
                return;
            }
            // The package becomes owned by RefreshRoleDefinition, which disposes it after the
            // load.
            RefreshRoleDefinition(dialog.Package, null);
        }

        /// <summary>
        /// Collects the current choices into a launch setting and sends it. Controls stay busy
        /// until RequestLaunchApplicationCompleted sets them idle again or closes the form.
        /// </summary>
        private void LaunchApplication()
        {
            SetBusyControls();
            var roleReference = SelectedLocalRoleReference;
            // Role references are rebuilt from their text into the Common RoleReference type. An
            // empty or missing selection becomes a null local role instead of a reference with
            // empty text.
            var localRoleText = roleReference != null ? roleReference.ToString() : null;

            var setting = new RunApplicationModel.LaunchApplicationSetting
            {
                LocalRoleReference = !string.IsNullOrEmpty(localRoleText) ? new RoleReference(localRoleText) : null,
                NetworkRoleReferences = SelectedNetworkRoleReferences.Select(r =>new RoleReference(r.ToString())).ToList(),
                UseCurrentEnvironment = UseCurrentEnvironment,
                MapNetworkDrives = MapNetworkDrives
            };
            RequestLaunchApplication(setting);
        }

        /// <summary>
        /// First of three request methods that share one shape: the model call runs in DoWork and
        /// the result goes to RequestLaunchApplicationCompleted.
        /// </summary>
        private void RequestLaunchApplication(RunApplicationModel.LaunchApplicationSetting setting)
        {
            using (var dialog = new ProgressForm())
            {
                dialog.StatusText = Resources.RunAsRoleProgressStatus;
                dialog.DoWork += (sender, evt) =>
                {
                    m_model.LaunchApplicationRequest(setting);
                };
                dialog.RunWorkerCompleted += (sender, evt) =>
                {
                    this.RequestLaunchApplicationCompleted(evt);
                };
                ShowPopupDialog(dialog);
            }
            
        }

        /// <summary>
        /// Resubmits the session named by sessionId with freshly encrypted credentials after the
        /// agent asked for reauthentication.
        /// </summary>
        private void RequestAuthenticateApplication(string sessionId, AuthenticationPackage.EncryptedContent kerberosAuthentication)
        {
            using (var dialog = new ProgressForm())
            {
                dialog.StatusText = Resources.RunAsRoleProgressStatus;
                dialog.DoWork += (sender, evt) =>
                {
                    m_model.AuthenticateApplicationRequest(sessionId, kerberosAuthentication);
                };
                dialog.RunWorkerCompleted += (sender, evt) =>
                {
                    // Uses the same completion handler as a launch, so a further reauthentication
                    // or justification request is handled the same way.
                    this.RequestLaunchApplicationCompleted(evt);
                };
                ShowPopupDialog(dialog);
            }
        }

        /// <summary>
        /// Resubmits after the user entered ticket, reason and comment in response to a
        /// justification request.
        /// </summary>
        private void RequestJustifyApplication(Justification justification)
        {
            using (var dialog = new ProgressForm())
            {
                dialog.StatusText = Resources.RunAsRoleProgressStatus;
                dialog.DoWork += (sender, evt) =>
                {
                    m_model.JustifyApplicationRequest(justification);
                };
                dialog.RunWorkerCompleted += (sender, evt) =>
                {
                    this.RequestLaunchApplicationCompleted(evt);
                };
                ShowPopupDialog(dialog);
            }
        }

        /// <summary>
        /// While the dialog is hidden there is no visible owner, so the progress form is centered
        /// on screen without one; otherwise it is owned by and centered on this dialog.
        /// </summary>
        private void ShowPopupDialog(Form pf)
        {
            if (Disabled)
            {
                // We are just setup, show progress in center screen
                pf.StartPosition = FormStartPosition.CenterScreen;
                pf.ShowDialog();
            }
            else
            {
                pf.StartPosition = FormStartPosition.CenterParent;
                pf.ShowDialog(this);
            }
        }

        /// <summary>
        /// Ends every launch attempt. It closes on success, chains to reauthentication or
        /// justification when the agent asks for them, and on every other path shows the form again
        /// with idle controls so the user can retry or cancel.
        /// </summary>
        private void RequestLaunchApplicationCompleted(RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                SetIdleControls();
            }
            else if (e.Error == null)
            {
                Disabled = false;
                Close();
                SetIdleControls();
            }
            else if (e.Error is AuthenticationFailureException)
            {
                AuthenticationFailureException ex = e.Error as AuthenticationFailureException;
                // The exception's AuthType number is cast to AuthenticationType to choose which
                // kind of credential prompt AskForCredentials shows.
                var authTypeMfa = (AuthenticationType) ex.AuthType;
                try
                {
                    AuthenticationPackage.EncryptedContent content = null;
                    // The package is disposed as soon as it has been encrypted with the
                    // exception's EncryptProperty; only the encrypted content is sent.
                    using(var package = AskForCredentials(ex, authTypeMfa, Resources.ReauthenticateTitle, SafeFormat.Format(Resources.ReauthenticateRunAsRoleDesc, m_model.Application + " " + m_model.ApplicationArguments)))
                    {
                        content = AuthenticationPackage.EncryptAuthPackage(package, ex.EncryptProperty);
                    }
                    
                    // The session id from the failure ties the new credentials to the pending
                    // launch.
                    RequestAuthenticateApplication(ex.SessionId, content);
                }
                catch (TaskCanceledException)
                {
                    // User cancel
                    Disabled = false;
                    SetIdleControls();
                }
                catch (Win32Exception w32Error)
                {
                    Log.Error(@"Error occurred in reauthentication: {0}", w32Error);
                    MessageBox.ShowWarning(SafeFormat.Format(Resources.ErrorReauthentication, w32Error.Message));
                    Disabled = false;
                    SetIdleControls();
                }
                catch (Exception CE2)
                {
                    Log.Error(@"Error occurred in reauthentication: {0}", CE2);
                    MessageBox.ShowWarning(Resources.ErrorReauthenticationGeneral);
                    Disabled = false;
                    SetIdleControls();
                }
            }
            else if (e.Error is JustificationException)
            {
                // JustBox collects ticket, reason and comment; the dialog's title text is passed
                // to it.
                using (JustBox dialog = new JustBox(this.Text, null))
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        RequestJustifyApplication(new Justification(dialog.Ticket, dialog.Reason, dialog.Comment));
                    }
                    else
                    {
                        Disabled = false;
                        SetIdleControls();
                    }
                }
            }
            else
            {
                // An expired privileged session gets its own warning; every other error goes to
                // the generic start failure message together with the exception.
                if (e.Error is PrivilegedSessionExpiredException)
                {
                    MessageBox.ShowWarning(Resources.ErrorPrivilegedSessionExpired);
                }
                else
                {
                    MessageBox.ShowWarning(Resources.ErrorStartApplication, e.Error);
                }
                Disabled = false;
                SetIdleControls();
            }
        }


        #region Dispose
        // Fields
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The standard designer dispose pattern: owned components are disposed only when disposing
        /// is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, this wires the OK, Cancel and alternate user events that drive the whole
        /// flow.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunApplicationDialog));
            this.SuspendLayout();
            // 
            // RunApplicationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(483, 779);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "RunApplicationDialog";
            this.Text = "Zalmevik Run with Privilege";
            this.OKClick += new System.ComponentModel.CancelEventHandler(this.RunApplicationDialog_OKClick);
            this.CancelClick += new System.ComponentModel.CancelEventHandler(this.RunApplicationDialog_CancelClick);
            this.AlternateUserClicked += new System.EventHandler(RunApplicationDialog_AlternateUserClicked);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Dispose
    }

    /// <summary>
    /// Holds one application's launch request: its command line and options, the roles the agent
    /// client returned, and whether loading failed critically. Disposing it asks the client to
    /// remove the run-as session.
    /// </summary>
    public class RunApplicationModel : IDisposable
    {
        /// <summary>
        /// Reset at the start of each GetRoleDefinition and set there on every failure that should
        /// close the dialog.
        /// </summary>
        public bool CriticalError { get; private set; }

        /// <summary>
        /// The user's choices passed from the dialog to LaunchApplicationRequest.
        /// </summary>
        public class LaunchApplicationSetting
        {
            public RoleReference LocalRoleReference { get; set; }
            public List<RoleReference> NetworkRoleReferences { get; set; }
            public bool UseCurrentEnvironment { get; set; }
            public bool MapNetworkDrives { get; set; }
        }

        public string Application { get; private set; }

        public string ApplicationArguments { get; private set; }

        public string StartIn { get; private set; }

        public List<Role> LocalRoleCollections { get; private set; }

        public List<Role> NetworkRoleCollections { get; private set; }

        public bool IsLocalUser { get; private set; }

        public bool UseCurrentEnvironment { get; private set; }

        public bool SupportCurrentEnvironment { get; private set; }

        public bool MapNetworkDrives { get; private set; }

        public string AlternateUserName { get; private set; }

        /// <summary>
        /// True only when both lists are null or empty.
        /// </summary>
        public bool  NoRoles => LocalRoleCollections.IsNullOrEmpty() && NetworkRoleCollections.IsNullOrEmpty();

        #region IDisposable Support
        private bool m_disposed;

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose removes the run-as session; the finalizer path just marks the
        /// object disposed. A failed removal is logged at verbose level and ignored, so disposal
        /// never throws from here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        Client.Client.RemoveRunAsSession();
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose("Fail to remove run as session. Skipping. Reason: {0}", ex.Message);
                    }
                }

                m_disposed = true;
            }
        }

        ~RunApplicationModel()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// The lists start empty so counts and NoRoles work before GetRoleDefinition runs.
        /// </summary>
        public RunApplicationModel(string application, string applicationArguments, string startIn,bool useCurrentEnvironment, bool supportEnvOption, bool mapNetworkDrives)
        {
            LocalRoleCollections = new List<Role>();
            NetworkRoleCollections = new List<Role>();

            this.Application = application;
            this.ApplicationArguments = applicationArguments;
            this.StartIn = startIn;
            this.UseCurrentEnvironment = useCurrentEnvironment;
            this.SupportCurrentEnvironment = supportEnvOption;
            this.MapNetworkDrives = mapNetworkDrives;

            // Machine policy can switch the current environment option on but never off: a caller
            // value of false with policy true gives true, and a caller value of true stays true.
            if (supportEnvOption)
            {
                var policySetting = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.RUNASROLE_USECURRENTENV_DEFAULT, RegistrySchema.Agent.RUNASROLE_USECURRENTENV_DEFAULT_GP, RegistrySchema.Agent.RUNASROLE_USECURRENTENV_DEFAULT_DEFAULT);
                this.UseCurrentEnvironment |= policySetting;
            }

            // When the caller did not ask for mapped drives, the machine policy value decides; a
            // caller value of true is kept.
            if (!mapNetworkDrives)
            {
                var policySetting = RegistryReader.GetMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.RUNASROLE_MAPNETWORKDRIVES_DEFAULT, RegistrySchema.Agent.RUNASROLE_MAPNETWORKDRIVES_DEFAULT_GP, RegistrySchema.Agent.RUNASROLE_MAPNETWORKDRIVES_DEFAULT_DEFAULT);
                this.MapNetworkDrives = policySetting;
            }
        }

        /// <summary>
        /// Asks the agent client for roles that apply to the application on the current desktop,
        /// optionally as an alternate user. The catch clauses sort failures into critical ones,
        /// which set CriticalError, and recoverable ones that the dialog can answer.
        /// </summary>
        public void GetRoleDefinition(AuthenticationPackage alternateUserPackage, bool roleNotFoundThrow)
        {
            try
            {
                CriticalError = false;
                AuthenticationPackage.EncryptedContent encryptedUserCrendential = null;
                if (alternateUserPackage != null)
                {
                    var encryptProperty = Client.Client.GetEncryptProperty();
                    // A missing domain is replaced by an empty string before the credentials are
                    // encrypted.
                    alternateUserPackage.Domain = alternateUserPackage.Domain ?? string.Empty;
                    encryptedUserCrendential = AuthenticationPackage.EncryptAuthPackage(alternateUserPackage, encryptProperty);
                }

                Client.Client.GetRolesForApplication(
                    this.Application,
                    this.ApplicationArguments,
                    Desktop.GetCurrentDesktopName(),
                    encryptedUserCrendential,
                    out var localRoleCollections,
                    out var networkRoleCollection,
                    out var isLocalUser);

                // The lists are replaced, not merged, so a reload as another user drops the roles
                // found earlier.
                this.LocalRoleCollections = localRoleCollections;
                this.NetworkRoleCollections = networkRoleCollection;
                this.IsLocalUser = isLocalUser;
                this.AlternateUserName = GetUsername(alternateUserPackage);
            }
            catch (RoleNotFoundException)
            {
                if (roleNotFoundThrow)
                {
                    CriticalError = true;
                    throw;
                }
                
                this.LocalRoleCollections = Enumerable.Empty<Role>().ToList();
                this.NetworkRoleCollections = Enumerable.Empty<Role>().ToList();
                this.IsLocalUser = false;
                this.AlternateUserName = GetUsername(alternateUserPackage);
            }
            catch (AuthenticationFailureException e)
            {
                // Throw the error if the authentication information is provided by user himself. Otherwise, terminate the task
                if (alternateUserPackage == null)
                {
                    CriticalError = true;
                    throw new DirectAuthorizeException(Resources.ErrorLoadRoles, e);
                }
                else
                {
                    // The name is recorded before rethrowing so the dialog can prefill it in the
                    // next credential prompt.
                    this.AlternateUserName = GetUsername(alternateUserPackage);
                    throw;
                }
            }
            catch (DirectAuthorizeException e)
            {
                CriticalError = true;
                throw new DirectAuthorizeException(SafeFormat.Format(Resources.ErrorOpenApplication, e.Message));
            }
            catch (TimeoutException e)
            {
                CriticalError = true;
                throw new DirectAuthorizeException(Resources.ErrorLoadRolesAgentIsNotRunning, e);
            }
            catch (Exception e)
            {
                CriticalError = true;
                throw new DirectAuthorizeException(Resources.ErrorLoadRoles, e);
            }
        }

        /// <summary>
        /// Sends the elevation request with the chosen roles and options, the current desktop name
        /// and this process's id. Failures propagate to the completion handler, which chooses the
        /// follow-up prompt by exception type.
        /// </summary>
        public void LaunchApplicationRequest(LaunchApplicationSetting setting)
        {
            Client.Client.ElevatePrivilege(
                this.Application,
                this.ApplicationArguments,
                this.StartIn,
                setting.LocalRoleReference,
                setting.NetworkRoleReferences,
                setting.UseCurrentEnvironment,
                Desktop.GetCurrentDesktopName(),
                Process.GetCurrentProcess().Id,
                false,
                null,
                null,
                null,
                false,
                setting.MapNetworkDrives);

        }

        public void AuthenticateApplicationRequest(string sessionId, AuthenticationPackage.EncryptedContent kerberosAuthentication)
        {
            Client.Client.AuthenticatePrivilege(sessionId, kerberosAuthentication);
        }

        public void JustifyApplicationRequest(Justification Justification)
        {
            Client.Client.JustifyPrivilege(Justification);
        }

        /// <summary>
        /// Builds the display name of the user behind a package. No package gives an empty string.
        /// A blank domain or a name containing '@' returns the name as entered; otherwise domain
        /// and name are combined through SamName.
        /// </summary>
        private string GetUsername(AuthenticationPackage package)
        {
            if (package == null)
            {
                return string.Empty;
            }
            if (string.IsNullOrWhiteSpace(package.Domain) || package.Username.Contains('@'))
            {
                return package.Username;
            }
            return new SamName(package.Domain, package.Username).ToString();
        }

    }

    /// <summary>
    /// A plain holder for a thread id, a process id and a process handle.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible"), SuppressMessage("Microsoft.Design", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    internal class ProcessInfo
    {
        public int ThreadId { get; set; }
        public int ProcessId { get; set; }
        public IntPtr ProcessHandle { get; set; }
    }
}
