/*
 * This dialog creates a new desktop that runs as the chosen local and network roles, and makes the
 * elevation call on a BackgroundWorker so the form stays responsive. The OK click, or OnLoad in
 * simplify mode, calls CreateDesktop. CreateDesktop copies the current selection into a
 * CreateDesktopArgs and starts the worker with ElevatePrivilege attached. The completion handler
 * reads the error. An authentication failure asks for credentials and reruns the worker with
 * AuthenticatePrivilege. A justification exception gets a justification and reruns it with
 * JustifyPrivilege. Any other error shows a warning. m_isBusy blocks closing while a run is in
 * progress, and the Desktop property is locked because the worker thread sets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.SysTray.Properties;
using Zalmevik.DirectAudit.Common.Logic;
using DesktopInfo = Zalmevik.DirectAuthorize.Agent.Common.DesktopInfo;
using AgentSettings = Zalmevik.DirectAuthorize.Common.AgentSettings;
using RegistrySchema = Zalmevik.DirectAuthorize.Common.RegistrySchema;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// Create a new desktop to elevate privilege
    /// </summary>
    public class CreateDesktopDialog : RunAsRoleDialog
    {
        /// <summary>
        /// Invoke the worker to create desktop
        /// </summary>
        private BackgroundWorker m_worker;

        /// <summary>
        /// Define a variable to indicate it's working
        /// </summary>
        private bool m_isBusy;

        /// <summary>
        /// Define a variable to indicate he local role to use when user requests to simplify the dialog
        /// </summary>
        private RoleReference m_simplifyLocalRoleReference = null;

        /// <summary>
        /// Define a variable to indicate he network roles to use when user requests to simplify the dialog
        /// </summary>
        private List<RoleReference> m_simplifyNetworkRoleReferences = new List<RoleReference>();
        
        /// <summary>
        /// Justification used automatically in simplify mode
        /// </summary>
        private Zalmevik.DirectAuthorize.Common.Justification m_autoJustification = null;

        /// <summary>
        /// The created desktop
        /// </summary>
        private DesktopInfo m_desktop;

        /// <summary>
        /// Define a mutex for m_desktop
        /// </summary>
        private readonly object m_desktopMutex = new object();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public CreateDesktopDialog(List<Role> roles, List<Role> networkRoles, bool isLocalUser, List<string> desktops, bool simplify)
            : base(simplify)
        {
            // The designer setup runs first, so the desktop mode, the role lists and the user type
            // are applied to a form that is already built.
            InitializeComponent();
            SetModeAsDesktop(desktops);
            SetRoles(roles, networkRoles);
            SetLocalUser(isLocalUser);

            // A zero opacity hides the form during an unattended simplify run. OnLoad also reads
            // zero opacity as the sign that simplify was requested but did not enter simplify
            // mode, and then closes the form.
            if (IsSimplifyRequested)
            {
                Opacity = 0;
            }
        }

        /// <summary>
        /// Checks whether the simplify mode is permitted or not from the registry settings and last browsing values.
        /// </summary>
        /// <returns>Whether creating new desktop by simplify is allowed or not</returns>
        protected override bool IsSimplifyPermitted()
        {
            Log.Verbose("Simplify dekstop is requested.");
            // The stored value is the negation of the restricted-token setting. GetUserBool is
            // given the desktop key, the setting name, its policy counterpart and a default.
            UseUnrestrictedToken = !RegistryReader.GetUserBool(RegistrySchema.Desktop.DESKTOP_KEY,
                RegistrySchema.Desktop.DESTKOP_USE_RESTRICTED_TOKEN_DEFAULT,
                RegistrySchema.Desktop.DESTKOP_USE_RESTRICTED_TOKEN_DEFAULT_GP,
                RegistrySchema.Desktop.DESTKOP_USE_RESTRICTED_TOKEN_DEFAULT_DEFAULT);
            // Network drive mapping is read only for non-local users. For a local user,
            // MapNetworkDrives keeps whatever value it already had.
            if (!m_isLocalUser)
            {
                MapNetworkDrives = RegistryReader.GetUserBool(RegistrySchema.Desktop.DESKTOP_KEY,
                    RegistrySchema.Desktop.DESTKOP_MAPNETWORKDRIVES_DEFAULT,
                    RegistrySchema.Desktop.DESTKOP_MAPNETWORKDRIVES_DEFAULT_GP,
                    RegistrySchema.Desktop.DESTKOP_MAPNETWORKDRIVES_DEFAULT_DEFAULT);
            }

            // The configured local role is compared, case-insensitively, with both the full and
            // the short string form of every local role.
            var configuredLocalRoleReference = Desktops.ConfiguredLocalRole();

            // This is reset on each call so that a role chosen by an earlier call cannot survive a
            // check that later fails or finds nothing.
            m_simplifyLocalRoleReference = null;
            if (!string.IsNullOrEmpty(configuredLocalRoleReference))
            {
                foreach (var role in LocalRoles)
                {
                    var roleReference = role.ToRoleReference();
                    if (
                        configuredLocalRoleReference.Equals(roleReference.ToString(),
                            StringComparison.OrdinalIgnoreCase) ||
                        configuredLocalRoleReference.Equals(roleReference.ToShortString(),
                            StringComparison.OrdinalIgnoreCase))
                    {
                        // A second match makes the configured name ambiguous, so simplify is
                        // refused. For example, if the configured text equals the short form of
                        // two different local roles, the second one reaches this branch and the
                        // method returns false.
                        if (m_simplifyLocalRoleReference != null)
                        {
                            Log.Verbose("Simplify dekstop: Duplicated local role name has found.");
                            return false;
                        }
                        m_simplifyLocalRoleReference = roleReference;
                    }
                }
            }

            // The network references are collected in a local list and stored only at the end. An
            // early false return therefore leaves the previous m_simplifyNetworkRoleReferences
            // unchanged.
            List<RoleReference> simplifyNetworkRoleReferences = new List<RoleReference>();
            foreach (var configuredNetworkRole in Desktops.ConfiguredNetworkRoles())
            {
                // This flag is tracked separately for each configured name, so each name may
                // resolve to at most one role. A configured name that matches no role is skipped
                // without failing. With two configured names that each match one role, two
                // references are added.
                bool foundNetworkRole = false;
                foreach (var role in NetworkRoles)
                {
                    var roleReference = role.ToRoleReference();
                    if (
                        configuredNetworkRole.Equals(roleReference.ToString(),
                            StringComparison.OrdinalIgnoreCase) ||
                        configuredNetworkRole.Equals(roleReference.ToShortString(),
                            StringComparison.OrdinalIgnoreCase))
                    {
                        if(foundNetworkRole)
                        {
                            Log.Verbose("Simplify dekstop: Duplicated network role name has found.");
                            return false;
                        }
                        foundNetworkRole = true;
                        simplifyNetworkRoleReferences.Add(roleReference);
                    }
                }
            }
            m_simplifyNetworkRoleReferences = simplifyNetworkRoleReferences;

            // Simplify needs at least one resolved role, local or network. An empty network list
            // gives a null FirstOrDefault here.
            if (m_simplifyLocalRoleReference == null && m_simplifyNetworkRoleReferences.FirstOrDefault() == null)
            {
                Log.Verbose("Simplify dekstop: No roles are available to use.");
                return false;
            }

            Log.Verbose("Simplify dekstop: is permitted");
            return true;
        }

        /// <summary>
        /// The worker thread sets the desktop inside the DoWork handlers, and other code reads it
        /// from the UI thread after the dialog returns, so both accessors take the same lock.
        /// </summary>
        public DesktopInfo Desktop
        {
            get
            {
                lock (m_desktopMutex)
                {
                    return m_desktop;
                }
            }
            private set
            {
                lock (m_desktopMutex)
                {
                    m_desktop = value;
                }
            }
        }

        /// <summary>
        /// If the simplify request is made and met the requirements,
        /// create a new desktop automatically
        /// Otherwise close the dialog
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The automatic justification is created before the first run so that a
            // JustificationException in simplify mode can be retried without prompting.
            if (IsSimplifyMode)
            {
                m_autoJustification = new Zalmevik.DirectAuthorize.Common.Justification(Zalmevik.DirectAuthorize.Common.Justification.ReasonType.AutomaticPrivilegedDesktop,
                    "Automatic privileged desktop");
                CreateDesktop();
            }
            else if(Opacity==0)
            {
                Log.Verbose("Simplify dekstop: Skipping due to failing to meet the prerequisite");
                Close();
            }
        }

        /// <summary>
        /// If after clicked OK, should not close the dialog immediately
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // While a run is in progress, closing is cancelled. The completion handler clears
            // m_isBusy before its own Close call so that call can succeed.
            base.OnFormClosing(e);
            if (m_isBusy)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Only used in simplified mode to get the role to use to create the desktop
        /// </summary>
        protected override RoleReference SelectedLocalRoleReference
        {
            get
            {
                // When simplify is requested, this returns the role resolved by
                // IsSimplifyPermitted instead of the role picked in the form. The network override
                // and DesktopName follow the same rule.
                return IsSimplifyRequested ? m_simplifyLocalRoleReference : base.SelectedLocalRoleReference;
            }
        }

        /// <summary>
        /// Only used in simplified mode to get the roles to use to create the desktop
        /// </summary>
        protected override List<RoleReference> SelectedNetworkRoleReferences
        {
            get
            {
                return IsSimplifyRequested ? m_simplifyNetworkRoleReferences : base.SelectedNetworkRoleReferences;
            }
        }

        protected override string DesktopName
        {
            get
            {
                // In simplify mode the desktop name is generated from the local role name, or from
                // the first network role when there is no local role. An empty list is passed as
                // the names argument.
                return IsSimplifyRequested ? Zalmevik.DirectAuthorize.Common.Desktop.GenerateValidDesktopName(
                    new List<string>(),
                    SelectedLocalRoleReference != null
                    ? SelectedLocalRoleReference.RoleName
                    : SelectedNetworkRoleReferences.FirstOrDefault().RoleName) : base.DesktopName;
            }
        }

        /// <summary>
        /// Create a desktop which runs as the selected roles
        /// </summary>
        private bool CreateDesktop()
        {
            // A second start while the worker runs is refused. Returning false leaves the OK click
            // event uncancelled.
            if (m_worker != null && m_worker.IsBusy)
            {
                return false;
            }
            m_isBusy = true;
            SetBusyControls();
            // The worker is created once and reused for every run and retry. ElevatePrivilege is
            // its first DoWork handler.
            if (m_worker == null)
            {
                m_worker = new BackgroundWorker() { WorkerSupportsCancellation = true };
                m_worker.DoWork += ElevatePrivilege;
                m_worker.RunWorkerCompleted += m_worker_RunWorkerCompleted;
            }
            // The selection is copied on the UI thread before the worker starts. Each role is
            // rebuilt from its string form, and empty strings are dropped from the network list.
            var args = new CreateDesktopArgs
            {
                DesktopName = DesktopName,
                LocalRoleReference = SelectedLocalRoleReference != null ? new RoleReference(SelectedLocalRoleReference.ToString()) : null,
                NetworkRoleReferences = SelectedNetworkRoleReferences.Select(r => r.ToString()).Where(s => !String.IsNullOrEmpty(s)).Select(s => new RoleReference(s)).ToList(),
                UseUnrestrictedToken = UseUnrestrictedToken,
                MapNetworkDrives = MapNetworkDrives
            };
            m_worker.RunWorkerAsync(args);
            return true;
        }

        /// <summary>
        /// Create a desktop with the role
        /// </summary>
        private void CreateDesktopDialog_OKClick(object sender, CancelEventArgs e)
        {
            // Cancelling the OK event keeps the dialog open while the worker runs. The completion
            // handler later sets DialogResult to OK if the run succeeds.
            if (CreateDesktop())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Start creating a desktop and elevating privilege
        /// </summary>
        private void ElevatePrivilege(object sender, DoWorkEventArgs e)
        {
            // The handler ignores any worker other than m_worker and any argument that is not a
            // CreateDesktopArgs.
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != m_worker)
            {
                return;
            }
            CreateDesktopArgs args = e.Argument as CreateDesktopArgs;
            if (args == null) return;
            // The client expects a restricted-token flag, so UseUnrestrictedToken is inverted
            // here. An exception thrown by this call reaches the completion handler as e.Error,
            // and in that case Desktop is not set.
            Client.ElevatePrivilege(args.LocalRoleReference, args.NetworkRoleReferences, args.DesktopName, !args.UseUnrestrictedToken, args.MapNetworkDrives);
            Desktop = new DesktopInfo {
                DesktopName = args.DesktopName,
                RoleReference = args.LocalRoleReference,
                NetworkRoleReferences = args.NetworkRoleReferences
            };
            // If cancellation was requested, the run is reported as cancelled even though the
            // desktop was already recorded. The completion handler then skips all result handling.
            e.Cancel = worker.CancellationPending;
        }

        /// <summary>
        /// Retry privilege elevation after authentication
        /// </summary>
        private void AuthenticatePrivilege(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != m_worker)
            {
                return;
            }
            CreateDesktopArgs args = e.Argument as CreateDesktopArgs;
            if (args == null) return;
            // This retry sends only the session id from the failure and the encrypted credential
            // package. The token and drive flags are not passed again.
            Client.AuthenticatePrivilege(args.SessionId, args.KerberosAuthentication);
            Desktop = new DesktopInfo {
                DesktopName = args.DesktopName,
                RoleReference = args.LocalRoleReference,
                NetworkRoleReferences = args.NetworkRoleReferences
            };
            e.Cancel = worker.CancellationPending;
        }

        /// <summary>
        /// Retry privilege elevation after justification
        /// </summary>
        private void JustifyPrivilege(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != m_worker)
            {
                return;
            }
            CreateDesktopArgs args = e.Argument as CreateDesktopArgs;
            if (args == null) return;
            // This retry sends only the justification. The desktop name and roles in the args are
            // used only to record Desktop.
            DirectAuthorize.Agent.Client.Client.JustifyPrivilege(args.Justification);
            Desktop = new DesktopInfo {
                DesktopName = args.DesktopName,
                RoleReference = args.LocalRoleReference,
                NetworkRoleReferences = args.NetworkRoleReferences
            };
            e.Cancel = worker.CancellationPending;
        }

        /// <summary>
        /// Get result of creating desktop
        /// </summary>
        private void m_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run skips the error and success handling and goes straight to resetting
            // the controls and busy state.
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    // Retry for authentication failure
                    AuthenticationFailureException authFailure = e.Error as AuthenticationFailureException;
                    if (authFailure != null)
                    {
                        // The failure carries its authentication type as a value that is cast to
                        // AuthenticationType. It chooses how AskForCredentials prompts.
                        var authType = (AuthenticationType)authFailure.AuthType;
                        try
                        {
                            AuthenticationPackage.EncryptedContent kerbAuth = null;
                            // Need to send re-authentication request to server to get new authentication package
                            using (var pkg = AskForCredentials(authFailure, authType,
                                Resources.NewDesktopReauthenticateTitle, Resources.ReauthenticateCreateDesktopDesc))
                            {
                                // The credential package is encrypted with the failure's
                                // encryption property inside the using block, so the unencrypted
                                // package is disposed as soon as encryption is done.
                                kerbAuth = AuthenticationPackage.EncryptAuthPackage(pkg, authFailure.EncryptProperty);
                            }
                            // The retry args take the current selection again and add the session
                            // id from the failure, so the server can match the new credentials to
                            // the pending request.
                            CreateDesktopArgs args = new CreateDesktopArgs
                            {
                                DesktopName = DesktopName,
                                LocalRoleReference =
                                    (SelectedLocalRoleReference != null)
                                        ? new RoleReference(SelectedLocalRoleReference.ToString())
                                        : null,
                                NetworkRoleReferences =
                                    SelectedNetworkRoleReferences.Select(
                                        r => r.ToString())
                                        .Where(
                                            s =>
                                                !String.IsNullOrEmpty(s))
                                        .Select(s => new RoleReference(s))
                                        .ToList(),
                                SessionId = authFailure.SessionId,
                                KerberosAuthentication = kerbAuth
                            };

                            // unregister the callback to remove duplicated one
                            m_worker.DoWork -= ElevatePrivilege;
                            // Removing a handler that is not attached has no effect. After these
                            // removals exactly one handler is added. If several DoWork handlers
                            // were attached, each would run for one RunWorkerAsync, and the client
                            // call would be made more than once.
                            m_worker.DoWork -= AuthenticatePrivilege;
                            m_worker.DoWork -= JustifyPrivilege;
                            m_worker.DoWork += AuthenticatePrivilege;
                            m_worker.RunWorkerAsync(args);
                            // Returning here skips the idle and busy reset at the end, because a
                            // new run is already in progress and its completion will reset them.
                            return;
                        }
                        catch (System.Threading.Tasks.TaskCanceledException)
                        {
                            // unregister the callback to remove duplicated one
                            m_worker.DoWork -= ElevatePrivilege;
                            // A TaskCanceledException while asking for credentials ends the retry
                            // without a warning. ElevatePrivilege is restored so the next OK click
                            // starts from the beginning.
                            m_worker.DoWork -= AuthenticatePrivilege;
                            m_worker.DoWork -= JustifyPrivilege;

                            m_worker.DoWork += ElevatePrivilege;
                        }
                        catch (Win32Exception wEx)
                        {
                            // unregister the callback to remove duplicated one
                            m_worker.DoWork -= ElevatePrivilege;
                            m_worker.DoWork -= AuthenticatePrivilege;
                            m_worker.DoWork -= JustifyPrivilege;

                            // For a Win32Exception the warning includes the exception's message.
                            // Any other exception, handled below, shows a general message.
                            m_worker.DoWork += ElevatePrivilege;
                            Log.Error("Error occurred in reauthentication: {0}", wEx);
                            MessageBox.ShowWarning(this, SafeFormat.Format(Resources.ErrorReauthentication, wEx.Message));
                        }
                        catch (Exception ex)
                        {
                            // unregister the callback to remove duplicated one
                            m_worker.DoWork -= ElevatePrivilege;
                            m_worker.DoWork -= AuthenticatePrivilege;
                            m_worker.DoWork -= JustifyPrivilege;

                            m_worker.DoWork += ElevatePrivilege;
                            Log.Error("Error occurred in reauthentication: {0}", ex);
                            MessageBox.ShowWarning(this, Resources.ErrorReauthenticationGeneral);
                        }
                    }
                    // Retry for justification
                    else if (e.Error is JustificationException)
                    {
                        // In simplify mode, when the validator path is empty or whitespace, the
                        // automatic justification is sent at once without showing any prompt.
                        if (IsSimplifyMode && string.IsNullOrWhiteSpace(AgentSettings.ValidatorPath))
                        {
                            var args = new CreateDesktopArgs
                            {
                                DesktopName = DesktopName,
                                LocalRoleReference = SelectedLocalRoleReference != null ? new RoleReference(SelectedLocalRoleReference.ToString()) : null,
                                NetworkRoleReferences = SelectedNetworkRoleReferences.Select(r => r.ToString()).Where(s => !String.IsNullOrEmpty(s)).Select(s => new RoleReference(s)).ToList(),
                                Justification = m_autoJustification
                            };
                            // unregister the callback to remove duplicated one
                            m_worker.DoWork -= ElevatePrivilege;
                            m_worker.DoWork -= AuthenticatePrivilege;
                            m_worker.DoWork -= JustifyPrivilege;

                            m_worker.DoWork += JustifyPrivilege;
                            m_worker.RunWorkerAsync(args);
                            return;
                        }
                        // Otherwise the justification box is shown modally. Its ticket, reason and
                        // comment become the justification for the retry.
                        using (JustBox box = new JustBox(this.Text, null))
                        {
                            if (box.ShowDialog(this) == DialogResult.OK)
                            {
                                var args = new CreateDesktopArgs
                                {
                                    DesktopName = DesktopName,
                                    LocalRoleReference = SelectedLocalRoleReference != null ? new RoleReference(SelectedLocalRoleReference.ToString()) : null,
                                    NetworkRoleReferences = SelectedNetworkRoleReferences.Select(r => r.ToString()).Where(s => !String.IsNullOrEmpty(s)).Select(s => new RoleReference(s)).ToList(),
                                    Justification = new DirectAuthorize.Common.Justification(box.Ticket, box.Reason, box.Comment)
                                };

                                // unregister the callback to remove duplicated one
                                m_worker.DoWork -= ElevatePrivilege;
                                m_worker.DoWork -= AuthenticatePrivilege;
                                m_worker.DoWork -= JustifyPrivilege;

                                m_worker.DoWork += JustifyPrivilege;
                                m_worker.RunWorkerAsync(args);
                                return;
                            }
                            // unregister the callback to remove duplicated one
                            m_worker.DoWork -= ElevatePrivilege;
                            // If the box is dismissed without OK, ElevatePrivilege is restored and
                            // the method falls through to the idle reset, which leaves the dialog
                            // open outside simplify mode.
                            m_worker.DoWork -= AuthenticatePrivilege;
                            m_worker.DoWork -= JustifyPrivilege;

                            m_worker.DoWork += ElevatePrivilege;
                        }
                    }
                    else
                    {
                        // Inform error information
                        Log.Error("Failed to create new desktop. {0}", e.Error);
                        // Register call back for next click
                        m_worker.DoWork -= ElevatePrivilege;
                        m_worker.DoWork -= AuthenticatePrivilege;
                        m_worker.DoWork -= JustifyPrivilege;
                        // ElevatePrivilege is put back as the only handler, so the next OK click
                        // starts a fresh elevation rather than repeating a retry step.
                        m_worker.DoWork += ElevatePrivilege;

                        // The warning is hidden only in simplify mode with no validator path. An
                        // expired privileged session gets its own message; every other error shows
                        // its text in the generic message.
                        if (!IsSimplifyMode || !string.IsNullOrWhiteSpace(AgentSettings.ValidatorPath))
                        {
                            // Generic error message
                            String msg = (e.Error is PrivilegedSessionExpiredException) ?
                                Resources.ErrorPrivilegedSessionExpired :
                                SafeFormat.Format(Resources.ErrorCreateNewDesktop, e.Error.Message);
                            MessageBox.ShowWarning(this, msg);
                        }
                    }
                }
                else
                {
                    // Close window
                    DialogResult = DialogResult.OK;
                }
            }
            // This point is reached after success, cancellation, or any failure that was not
            // retried. The controls are restored first, and then the busy flag is cleared so the
            // Close call below is not cancelled by OnFormClosing.
            SetIdleControls();
            m_isBusy = false;
            // In simplify mode the hidden dialog closes after every finished run, whatever the
            // outcome.
            if (IsSimplifyMode)
            {
                Log.Verbose("Simplify dekstop: Close the dialog");
                Close();
            }
        }

        /// <summary>
        /// Show help
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Help opens only when the current desktop is the default one, and the page depends on
            // whether the advanced panel is showing. The event is marked handled in every case, so
            // no other help handling takes place.
            if (Zalmevik.DirectAuthorize.Common.Desktop.IsDefaultDesktop(Zalmevik.DirectAuthorize.Common.Desktop.GetCurrentDesktopName()))
            {
                if (m_advancedPanel.Visible)
                {
                    HelpUtils.ShowHelp(this, "DZ_WinAgent_D_New_Desktop_Adv.html");
                }
                else
                {
                    HelpUtils.ShowHelp(this, "DZ_WinAgent_D_New_Desktop.html");
                }
            }
            hevent.Handled = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. The worker and the other fields are
            // left to the base class.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateDesktopDialog));
            this.SuspendLayout();
            // 
            // CreateDesktopDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(371, 513);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CreateDesktopDialog";
            this.Text = "Zalmevik System Tray";
            this.OKClick += new System.ComponentModel.CancelEventHandler(this.CreateDesktopDialog_OKClick);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Arguments for creating desktop
        /// </summary>
        private class CreateDesktopArgs
        {
            /// <summary>
            /// One instance holds the input for a single worker run. ElevatePrivilege reads the
            /// name, the roles and the two flags. AuthenticatePrivilege reads SessionId and
            /// KerberosAuthentication. JustifyPrivilege reads Justification. All three copy the
            /// name and the roles into Desktop.
            /// </summary>
            public string DesktopName { get; set; }
            
            public RoleReference LocalRoleReference { get; set; }

            public List<RoleReference> NetworkRoleReferences { get; set; }

            /// <summary>
            /// This is true when the user asked for an unrestricted token. It is inverted when
            /// passed to the client.
            /// </summary>
            public bool UseUnrestrictedToken { get; set; }
            
            public bool MapNetworkDrives { get; set; }

            /// <summary>
            /// This is set only for authentication retries, taken from the
            /// AuthenticationFailureException.
            /// </summary>
            public string SessionId { get; set; }

            public AuthenticationPackage.EncryptedContent KerberosAuthentication { get; set; }

            public Zalmevik.DirectAuthorize.Common.Justification Justification { get; set; }
            
            public CreateDesktopArgs() { }
        }
    }
}
