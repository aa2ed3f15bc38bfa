/*
 * Runs the agent's zone join, change and leave workflow behind a Windows Forms dialog. With no
 * zone stored in AgentSettings.Zone, the static ShowDialog joins straight from an object picker,
 * in four steps. It validates a ChangeZone inside the picker's closing handler and asks for
 * Windows credentials again after authentication or permission failures. Then it runs the change,
 * tells the running agent over a named pipe and offers cloud tenant enrollment. With a zone
 * already set, it shows the form, whose private Model holds the bound state and runs the change or
 * leave on a BackgroundWorker. Completion handlers on the UI thread ask to force a leave or join,
 * ask for credentials again, or start tenant validation, enrollment or unenrollment workers, and
 * finally raise ChangeCompleted, which closes the form. Credentials typed into a prompt are kept
 * and used to impersonate the later directory, audit and tenant calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Linq;
using System.Windows.Forms;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectControl.API;
using Zalmevik.DirectControl.UI;
using Zalmevik.DirectControl.Util.AD;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using ObjectPicker = Zalmevik.DirectControl.UI.ObjectPicker;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
	/// <summary>
	/// Modal form whose controls are data-bound to a Model through m_bindingSource. Its constructor
	/// is private, so ShowDialog is the only way to create it, and only when the computer already
	/// has a zone.
	/// </summary>
	public class ChangeZoneDialog : Form
	{
		#region Class Member Variables

		/// <summary>
		/// The single state object behind every binding on this form, and the handler of Browse and
		/// OK. It is built with this form's window handle so that its credential prompts use this
		/// form as their parent.
		/// </summary>
		private readonly Model m_model;

		private System.Windows.Forms.TableLayoutPanel m_dialogLayout;
		private System.Windows.Forms.TableLayoutPanel m_mainLayout;
		private BindingSource m_bindingSource;
		private Label label1;
        private System.Windows.Forms.TableLayoutPanel m_changeZoneLayout;
        private Label m_zoneLocationLabel;
        private Button m_okButton;
        private Button m_cancelButton;
        private Button m_browseZoneButton;
        private TextBox m_zoneLocation;
        /// <summary>
        /// Designer container that owns m_bindingSource, which is created with it. It is disposed
        /// in Dispose(bool).
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		#endregion

		#region Constructors and Destructor

        /// <summary>
        /// InitializeComponent must run first because it creates m_bindingSource. Reading Handle
        /// makes the window handle exist before the form is shown, which Model needs as a prompt
        /// parent. DataSource is assigned last, and that activates every binding against the
        /// finished model.
        /// </summary>
        private ChangeZoneDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_model = new Model(Handle);
			// The model raises ChangeCompleted once the change and any tenant follow-up have
			// finished, and the form closes in response.
			m_model.ChangeCompleted += ModelChangeCompleted;
			m_bindingSource.DataSource = m_model;
		}

		#endregion

		#region Class Public Methods

        /// <summary>
        /// Chooses the path from AgentSettings.Zone: an empty setting joins from the picker with no
        /// form, anything else shows the form for change or leave. ClientAudit is loaded before
        /// either path and unloaded after it, so every audit event raised on the way falls between
        /// those two calls.
        /// </summary>
        public static void ShowDialog(IntPtr formHandle, string zoneCanonicalName, string agentVersion)
        {
            string version = agentVersion;
            ClientAudit.Load();

            //
            // If the client has already joined in a zone then show the zone params page
            // and let them navigate from there
            //
            AdGuid newZoneGuid = null;
            // For example, an empty Zone setting gives a null oldZoneGuid and takes the join
            // branch below.
            AdGuid oldZoneGuid = !string.IsNullOrEmpty(AgentSettings.Zone) ? new AdGuid(AgentSettings.Zone) : null;
            if (oldZoneGuid == null)
            {
                string lastWindowsLoginErrorMessage = null;
                bool repeatPrompt = false;
                WindowsCredentials credentials = null;
                // Starts as OnlyLeave so that, if the picker is cancelled or the change never
                // runs, the success checks after the loop are false and no agent notice or
                // enrollment happens.
                ChangeZoneResult result = ChangeZoneResult.OnlyLeave;
                // The first pass browses under the current Windows identity. Only an
                // AuthenticationException escaping the browse sets repeatPrompt, and the next pass
                // then asks for credentials and browses while impersonating them.
                do
                {
                    ImpersonationContext browseZoneContext = null;
                    try
                    {
                        browseZoneContext = repeatPrompt ?
                            PromptForCredentials(ref credentials, lastWindowsLoginErrorMessage, formHandle, null) : null;
                        // A null context means the user cancelled the credential prompt. The loop
                        // ends with result unchanged, so nothing else is done.
                        if (repeatPrompt && browseZoneContext == null)
                        {
                            break;
                        }
                        repeatPrompt = false;
                        lastWindowsLoginErrorMessage = null;

                        // Runs while the picker is closing, which lets the handler keep the picker
                        // open by setting e.Cancel = true. The user can then pick another zone
                        // after a refusal or failure. It acts only when the picker closes with OK
                        // and something is selected.
                        BrowseCurrentDomainHZ((o, e) => {
                            var picker = (ObjectPicker)o;
                            if (picker.DialogResult == DialogResult.OK)
                            {
                                if (picker.SelectedObjects.Count > 0)
                                {
                                    // Only the first selected object is used, even if the picker
                                    // returned several.
                                    var entry = picker.SelectedObjects[0];
                                    // The request starts with no answer about role assignments and
                                    // with neither local-only leave nor forced join. The catch
                                    // blocks below fill in IsForceJoin and IsCreateRoleAssignment
                                    // from the user's answers before a retry.
                                    var changeZone = new ChangeZone
                                    {
                                        AgentVersion = version,
                                        IsCreateRoleAssignment = null,
                                        IsLocalLeave = false,
                                        IsForceJoin = false
                                    };
                                    // retry repeats validation for the same selection. repeatLogin
                                    // also asks for credentials first. loginErrorMessage carries
                                    // the last failure text into that prompt.
                                    bool retry = false;
                                    bool repeatLogin = false;
                                    string loginErrorMessage = null;
                                    do
                                    {
                                        bool runChange = false;
                                        if (retry)
                                        {
                                            // The browse impersonation is released before a new
                                            // context is made for the retry. Free returns null, so
                                            // the variable is cleared in the same step.
                                            browseZoneContext = Free(browseZoneContext);
                                        }
                                        // Picks the identity for this pass. After a login failure,
                                        // the user is prompted, and failed impersonations are
                                        // audited as join failures. On other retries the saved
                                        // credentials are impersonated again. On the first pass no
                                        // new context is made, so any browse context from the
                                        // outer loop stays in effect.
                                        using (var context = repeatLogin ?
                                            PromptForCredentials(ref credentials, loginErrorMessage, picker.Handle,
                                                (user, domain, message) =>
                                                {
                                                    // NewZoneGuid was set on the pass that failed, so
                                                    // the audit entry names the zone being joined.
                                                    PerformAuditTrail(user, domain, message, true, changeZone.NewZoneGuid);
                                                }) :
                                            (retry && credentials != null ?
                                                new ImpersonationContext(credentials.Username, credentials.Password, credentials.Domain) : null))
                                        {
                                            // The user cancelled the prompt. If credentials are
                                            // still known, the browse impersonation is rebuilt;
                                            // the picker stays open and the retry loop ends.
                                            if (repeatLogin && context == null)
                                            {
                                                if (credentials != null)
                                                {
                                                    try
                                                    {
                                                        browseZoneContext = new ImpersonationContext(credentials.Username, credentials.Password, credentials.Domain);
                                                    }
                                                    catch (Win32Exception w32e)
                                                    {
                                                        Log.Warning("Unable to revert browse zone impersonation: {0}", w32e.Message);
                                                    }
                                                }
                                                e.Cancel = true;
                                                break;
                                            }
                                            try
                                            {
                                                // Every flag is reset here, so only one of the catch
                                                // blocks below can ask for another pass.
                                                retry = false;
                                                repeatLogin = false;
                                                loginErrorMessage = null;
                                                if (credentials != null)
                                                {
                                                    // ResolveUserSid returns null when the lookup fails,
                                                    // so UserSid may stay null even with credentials.
                                                    changeZone.UserSid = ResolveUserSid(credentials.Username, credentials.Domain);
                                                }
                                                // Marked as an alternate user whenever any
                                                // credentials were entered, including ones typed
                                                // only to browse.
                                                changeZone.AlternateUser = credentials != null;
                                                // The picker's LDAP path becomes a canonical name
                                                // and is resolved to a zone GUID. The outer
                                                // newZoneGuid gets the same value, and the tenant
                                                // lookup after the loop uses it.
                                                changeZone.NewZoneGuid = newZoneGuid =
                                                    ResolveAdGuid(DirectoryServices.GetCanonicalNameFromLdapPath(entry.Path));
                                                // Validation runs synchronously on the UI thread
                                                // with a token tied to no worker. The exception it
                                                // throws picks what happens next below.
                                                changeZone.Validate(new CancellationToken(null));
                                                runChange = true;
                                            }
                                            catch (AuthenticationException authEx)
                                            {
                                                Log.Error("Cannot authenticate user for joining new zone: {0}", authEx.Message);
                                                loginErrorMessage = authEx.Message;
                                                // Authentication failure: the next pass asks for
                                                // credentials, showing this message, and then
                                                // validates again.
                                                repeatLogin = retry = true;
                                            }
                                            catch (InsufficientPermissionException permEx)
                                            {
                                                Log.Error("Has insufficient permission for joining new zone, error = {0}", permEx);
                                                loginErrorMessage = permEx.Message;
                                                // Missing permission is handled like a failed login:
                                                // ask for other credentials and validate again.
                                                repeatLogin = retry = true;
                                            }
                                            catch (ComputerScpAlreadyExistsException scpEx)
                                            {
                                                // The computer already has a service connection
                                                // point in another zone. Answering Yes sets
                                                // IsForceJoin and retries. Answering No keeps the
                                                // picker open.
                                                retry = changeZone.IsForceJoin = MessageBox.ShowWarningQuestion(
                                                    SafeFormat.Format(Properties.Resources.WARNING_FORCE_JOIN_ZONE, scpEx.Zone)) == DialogResult.Yes;
                                                e.Cancel = !retry;
                                            }
                                            catch (ComputerScpNotFoundException scpEx)
                                            {
                                                // Only the error is shown. Neither retry nor
                                                // runChange is set, so this pass ends without
                                                // running the change.
                                                MessageBox.ShowError(scpEx.Message);
                                            }
                                            catch (LicenseWarningException lwe)
                                            {
                                                Log.Warning(lwe.Message);
                                                MessageBox.ShowWarning(Properties.Resources.WARNING_LICENSE);
                                                // A license warning does not block the join. The
                                                // change runs, and the user has already been warned.
                                                runChange = true;
                                            }
                                            catch (LicenseErrorException lee)
                                            {
                                                Log.Error("Failed to join to zone: {0}", lee.Message);
                                                MessageBox.ShowError(Properties.Resources.ERROR_LICENSE);
                                                // License errors stop the join, and the picker stays
                                                // open so the user can choose again or cancel.
                                                e.Cancel = true;
                                            }
                                            catch (NoLicenseException nle)
                                            {
                                                Log.Error("Failed to join to zone: {0}", nle.Message);
                                                MessageBox.ShowError(Properties.Resources.ERROR_NO_LICENSE);
                                                e.Cancel = true;
                                            }
                                            catch (RoleAssignmentNotFoundException ranfe)
                                            {
                                                // The zone lacks a needed role assignment. Answering
                                                // OK stores the user's choice in
                                                // IsCreateRoleAssignment and validates again. Any
                                                // other answer keeps the picker open.
                                                using (var dlg = new AskCreateRoleAssignmentDialog())
                                                {
                                                    dlg.IsCreateRoleRequired = ranfe.NeedWindowsLoginRole;
                                                    if (dlg.ShowDialog() == DialogResult.OK)
                                                    {
                                                        changeZone.IsCreateRoleAssignment = dlg.IsAccepted;
                                                        retry = true;
                                                    }
                                                    else
                                                    {
                                                        e.Cancel = true;
                                                    }
                                                }
                                            }
                                            catch (OperationCanceledException)
                                            {
                                            }
                                            catch (ZalmevikException ce)
                                            {
                                                Log.Error("Failed to join to zone: {0}", ce.Message);
                                                MessageBox.ShowError(ce.Message);
                                                e.Cancel = true;
                                            }
                                            if (runChange)
                                            {
                                                // Run happens inside the same using block as
                                                // validation, so it runs under the same impersonated
                                                // identity. Its result is the only value that later
                                                // enables the after-join steps.
                                                result = changeZone.Run(new CancellationToken(null));
                                            }
                                        }
                                    } while (retry);
                                }
                            }
                        });
                    }
                    catch (AuthenticationException aex)
                    {
                        Log.Error("Fail to authenticate user for joining this computer to zone, error = {0}", aex);
                        lastWindowsLoginErrorMessage = aex.Message;
                        repeatPrompt = true;
                    }
                    finally
                    {
                        // Runs on every pass, so a browse impersonation never carries over into
                        // the next prompt or the post-join work.
                        browseZoneContext = Free(browseZoneContext);
                    }
                } while (repeatPrompt);
            	
				// Post-join steps run only after a successful join, licensed or not.
				if (result == ChangeZoneResult.Succeeded ||
					result == ChangeZoneResult.SucceededButUnlicensed)
                {
					// When the named pipe is present, meaning this call returns false, the agent
					// is told about the join. A non-empty string returned by NotifyChangeZone is
					// an error message to show.
					if (!Zalmevik.Garratia.WindowsApi.NamedPipeDoesNotExist("DirectAuthorizeUser", AgentSettings.ConnectAgentTimeout))
					{
						string error = Zalmevik.DirectAuthorize.Agent.Client.Client.NotifyChangeZone(
							Zalmevik.DirectAuthorize.Agent.Common.ZoneChangeType.JoinZone);
						if (!string.IsNullOrEmpty(error))
						{
							MessageBox.ShowError(error);
						}
					}
					else
					{
						Log.Warning("Unable to contact the DirectAuthorize agent.");
					}

					try
                    {
						// The tenant lookup impersonates the last saved credentials, if any; using
						// a null resource is allowed in C# and disposes nothing. newZoneGuid is
						// the zone from the last validation pass.
						using (credentials != null
							? new ImpersonationContext(credentials.Username, credentials.Password, credentials.Domain)
							: null)
						using (var forest = ADForest.CreateInstance())
						using (var zone = ChangeZone.GetZoneObject(forest, newZoneGuid))
						{
							// Enrollment is offered for the first tenant only. With no tenant
							// configured on the zone, nothing is shown.
							var listTenant = CloudConfig.GetZoneTenant(zone);
							// Enroll with zone cloud tenant
							if (listTenant != null && listTenant.Any())
							{
								using (var enroll = new EnrollDialog(listTenant.First()))
								{
									enroll.ShowDialog();
								}
							}
						}
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to do auto cloud config {0}", e.Message);
                        MessageBox.ShowError(Properties.Resources.ERROR_MFA_CONFIG_FAIL);
                    }
                }
			}
            else
            {
                using (var dialog = new ChangeZoneDialog())
                {
                    dialog.AgentVersion = version;
                    dialog.OldZoneGuid = oldZoneGuid;
                    // The ZoneLocation setter also sets the mode: a non-empty zoneCanonicalName
                    // opens the form in change mode, and an empty or null one in leave mode.
                    dialog.ZoneLocation = zoneCanonicalName;
                    // Both force flags start false. They are only turned on later, through the
                    // worker's completion questions.
                    dialog.IsForceLeave = false;
                    dialog.IsForceJoin = false;

                    dialog.ShowDialog();
                }            
            }

            // Reached after either path. An exception that escapes one of the paths above skips
            // this call.
            ClientAudit.Unload();
        }

        /// <summary>
        /// PerformAuditTrail is for audit event using submitted timepoint because when user's change is aborted, 
        /// current audit failed event will change datetime timepoint to restart event. 
        /// PerformAuditTrail is for audit failed even using original submit datetime.
        /// </summary>
        private static void PerformAuditTrail(string username, string domain, string message, bool joinZone, AdGuid zoneGuid)
        {
            SecurityIdentifier sid = null;
            try
            {
                sid = ResolveUserSid(username, domain);
            }
            catch { }

            PerformAuditTrail(sid, message, joinZone, zoneGuid);
        }

        /// <summary>
        /// PerformAuditTrail is for audit event using submitted timepoint because when user's change is aborted, 
        /// current audit failed event will change datetime timepoint to restart event. 
        /// PerformAuditTrail is for audit failed even using original submit datetime.
        /// </summary>
        private static void PerformAuditTrail(SecurityIdentifier userSid, string message, bool joinZone, AdGuid zoneGuid)
        {
            ADForest forest = null;
            DirectoryObject zone = null;
            WindowsIdentity identity = null;
            try
            {
                string zoneName = string.Empty;
                try
                {
                    forest = ADForest.CreateInstance(SystemInfo.GetDomainName());
                    zone = ChangeZone.GetZoneObject(forest, zoneGuid);
                    zoneName = zone != null ? zone.CanonicalName.ToString() :
                        zoneGuid != null ? zoneGuid.ToString() : string.Empty;
                }
                catch { }
                // The identity is taken only when it is needed as the fallback. Free skips it when
                // it is null.
                if (userSid == null)
                {
                    identity = WindowsIdentity.GetCurrent();
                }
                if (joinZone)
                {
                    // The domain comes from the zone GUID and is empty when no GUID is known, for
                    // example when a failure happens before the zone is resolved.
                    ClientAudit.SendJoinToZoneFailure(userSid ?? identity.User, zoneName, zoneGuid != null ? zoneGuid.DomainName : string.Empty, message,true);
                }
                else
                {
                    ClientAudit.SendLeaveFromZoneFailure(userSid ?? identity.User, zoneName, zoneGuid != null ? zoneGuid.DomainName : string.Empty, message,true);
                }
            }
            finally
            {
                Free(identity);
                Free(zone);
                Free(forest);
            }
        }

		#endregion

		#region Class Public Properties

        public string AgentVersion
        {
            // Forwards to the model, which copies it into each ChangeZone request.
            get { return m_model.AgentVersion; }
            set { m_model.AgentVersion = value; }
        }

        public string ZoneLocation
        {
            get { return m_model.ZoneLocation; }
            set
            {
                // Assigning the location switches the mode: non-empty means change, empty or null
                // means leave. The model's mode setters ignore false, so switching is done by
                // setting the other flag to true.
                m_model.ZoneLocation = value;
                if (!string.IsNullOrEmpty(value))
                {
                    m_model.IsChangeZone = true;
                }
                else
                {
                    m_model.IsLeaveZone = true;
                }
            }
        }

        public AdGuid OldZoneGuid
        {
            get { return m_model.OldZoneGuid; }
            set { m_model.OldZoneGuid = value; }
        }

        /// <summary>
        /// Exposed as IsForceLeave but stored as the model's IsLocalLeave. A completion handler can
        /// also set it on the cached arguments when the user agrees to a local-only leave.
        /// </summary>
        public bool IsForceLeave
        {
            get { return m_model.IsLocalLeave; }
            set { m_model.IsLocalLeave = value; }
        }

        public bool IsForceJoin
        {
            get { return m_model.IsForceJoin; }
            set { m_model.IsForceJoin = value; }
        }

		#endregion

		#region Class's Overrided Methods and Event Handlers

		//Protected Method

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
            base.OnFormClosing(e);
            // Asks each running worker to stop: change, validate and enroll. This also runs on the
            // close raised by ChangeCompleted, and Cancel only acts on workers whose IsBusy is
            // true.
            m_model.Cancel();
		}

		//Private Event Handlers

        private void BrowseZoneButtonClick(object sender, EventArgs e)
        {
            // May ask for credentials, and stores the selection and any credentials in the model
            // for Commit.
            m_model.BrowseZone();
        }

		private void OkButtonClick(object sender, EventArgs e)
		{
            // The OK button is bound to IsValid, so this is reached only when the model is not
            // busy and either a location is set or leave mode is chosen.
            m_model.Commit();
		}

        private void ModelChangeCompleted(object sender, EventArgs e)
        {
            Close();
        }

		#endregion

        #region Class Private Methods

        /// <summary>
        /// Connects to the forest of this computer's domain and points the picker at its server.
        /// The picker lists hierarchical zones for which the user has Write permission. The
        /// caller's handler is attached to FormClosing, so it runs while the picker is still open
        /// and can keep it open with e.Cancel. The forest and picker are disposed in finally, even
        /// when ShowDialog throws.
        /// </summary>
        private static void BrowseCurrentDomainHZ(FormClosingEventHandler closingEvent)
        {
            ADForest forest = null;
            ObjectPicker picker = null;
            try
            {
                string server = null;
                forest = ADForest.CreateInstance(SystemInfo.GetDomainName());
                forest.Connect();

                server = forest.ServerHostName;

                picker = new ObjectPicker(new Cims(server, null, null),
                                          ObjectPickerType.HierarchicalZone,
                                          ObjectPicker.RequiredPermissions.Write,
                                          ~ObjectPicker.ObjectPickFlags.AllowCloudZones,
                                          false);
                picker.HelpDocument = HelpUtils.HelpPath;
                picker.HelpKeyword = "DZ_WinAgent_FindZones.html";
                picker.Scope = BrowserScope.Global;
                picker.Text = Properties.Resources.TITLE_OBJECT_PICKER_CHANGE_ZONE;
                picker.FormClosing += closingEvent;
                picker.ShowDialog();
            }
            finally
            {
                forest = Free(forest);
                picker = Free(picker);
            }
        }

        /// <summary>
        /// Resolve the sid of a user account
        /// </summary>
        /// <param name="user">User name</param>
        /// <param name="domain">Domain of the user or null or empty</param>
        /// <returns>The user sid, or null if the lookup failed</returns>
        private static SecurityIdentifier ResolveUserSid(string user, string domain)
        {
            if (string.IsNullOrEmpty(user))
            {
                throw new ArgumentNullException("user");
            }

            user = string.IsNullOrEmpty(domain) ? user : string.Format("{0}\\{1}", domain, user);
            SecurityIdentifier sid = null;
            try
            {
                string sidString = Account.LookupAccountName(null, user);
                if (!string.IsNullOrEmpty(sidString))
                {
                    sid = new SecurityIdentifier(sidString);
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Cannot lookup account sid for user {0}", user), e);
            }
            return sid;
        }

        /// <summary>
        /// Resolve the zone guid from a zone canonical name or distinguished name
        /// </summary>
        /// <param name="targetCanonicalName">Zone canonical name or distinguished name</param>
        /// <returns>zone guid</returns>
        private static AdGuid ResolveAdGuid(string targetCanonicalName)
        {
            bool isCanonical = false;
            if (Validation.IsValidCanonicalName(targetCanonicalName))
            {
                isCanonical = true;
            }
            else if (!Validation.IsValidDn(targetCanonicalName))
            {
                throw new DirectAuthorizeException(string.Format(Properties.Resources.ERROR_INVALID_ZONE, targetCanonicalName));
            }

            string zoneDomain = isCanonical ? DirectoryServices.GetDomainNameFromCanonicalName(targetCanonicalName) :
                DirectoryServices.GetDomainNameFromDN(targetCanonicalName);
            bool validDomain = DirectControl.Util.Validation.IsValidDnsName(zoneDomain);
            if (!validDomain)
            {
                throw new DirectAuthorizeException(string.Format(Properties.Resources.ERROR_INVALID_ZONE, targetCanonicalName));
            }

            using (var forest = ADForest.CreateInstance(SystemInfo.GetDomainName()))
            using (DirectoryObject zone = isCanonical ? forest.GetDirectoryObject(CanonicalName.Get(targetCanonicalName)) :
                forest.GetDirectoryObject(DistinguishedName.Get(targetCanonicalName)))
            {
                // A non-null object can still be missing from the directory, so IsExists is
                // checked as well.
                if (zone != null && zone.IsExists)
                {
                    return new AdGuid(zone.ObjectGuid, zone.CanonicalName.Domain);
                }
                else
                {
                    throw new ObjectNotFoundException(string.Format(Properties.Resources.ERROR_CANNOT_FIND_ZONE, targetCanonicalName));
                }
            }
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            HelpUtils.ShowHelp(this, "DZ_WinAgent_D_ChangeZone.html");
            // Marks the event as handled so that help is not also looked for on parent controls.
            hevent.Handled = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Bindings wire the form to the model. The main area is enabled from IsEnabled and OK from
        /// IsValid, the zone panel from IsChangeZone, and the wait cursor from IsBusy; these are
        /// read-only, so they never write back. The zone text box writes ZoneLocation on every
        /// property change, so IsValid and the OK button follow each keystroke. The Cancel button's
        /// DialogResult closes the modal form without calling the model.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeZoneDialog));
            this.m_dialogLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_browseZoneButton = new System.Windows.Forms.Button();
            this.m_zoneLocation = new System.Windows.Forms.TextBox();
            this.m_zoneLocationLabel = new System.Windows.Forms.Label();
            this.m_changeZoneLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_dialogLayout.SuspendLayout();
            this.m_mainLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.m_changeZoneLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_dialogLayout
            // 
            resources.ApplyResources(this.m_dialogLayout, "m_dialogLayout");
            this.m_dialogLayout.Controls.Add(this.m_mainLayout, 0, 0);
            this.m_dialogLayout.Controls.Add(this.m_okButton, 0, 1);
            this.m_dialogLayout.Controls.Add(this.m_cancelButton, 1, 1);
            this.m_dialogLayout.Name = "m_dialogLayout";
            // 
            // m_mainLayout
            // 
            resources.ApplyResources(this.m_mainLayout, "m_mainLayout");
            this.m_dialogLayout.SetColumnSpan(this.m_mainLayout, 2);
            this.m_mainLayout.Controls.Add(this.label1, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_changeZoneLayout, 0, 1);
            this.m_mainLayout.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsEnabled", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_mainLayout.Name = "m_mainLayout";
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsValid", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_browseZoneButton
            // 
            resources.ApplyResources(this.m_browseZoneButton, "m_browseZoneButton");
            this.m_browseZoneButton.Name = "m_browseZoneButton";
            this.m_browseZoneButton.UseVisualStyleBackColor = true;
            this.m_browseZoneButton.Click += new System.EventHandler(this.BrowseZoneButtonClick);
            // 
            // m_zoneLocation
            // 
            resources.ApplyResources(this.m_zoneLocation, "m_zoneLocation");
            this.m_zoneLocation.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "ZoneLocation", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_zoneLocation.Name = "m_zoneLocation";
            // 
            // m_zoneLocationLabel
            // 
            resources.ApplyResources(this.m_zoneLocationLabel, "m_zoneLocationLabel");
            this.m_zoneLocationLabel.Name = "m_zoneLocationLabel";
            // 
            // m_changeZoneLayout
            // 
            resources.ApplyResources(this.m_changeZoneLayout, "m_changeZoneLayout");
            this.m_changeZoneLayout.Controls.Add(this.m_zoneLocationLabel, 0, 0);
            this.m_changeZoneLayout.Controls.Add(this.m_zoneLocation, 1, 0);
            this.m_changeZoneLayout.Controls.Add(this.m_browseZoneButton, 2, 0);
            this.m_changeZoneLayout.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsChangeZone", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_changeZoneLayout.Name = "m_changeZoneLayout";
            // 
            // ChangeZoneDialog
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_dialogLayout);
            this.DataBindings.Add(new System.Windows.Forms.Binding("UseWaitCursor", this.m_bindingSource, "IsBusy", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeZoneDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.m_dialogLayout.ResumeLayout(false);
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.m_changeZoneLayout.ResumeLayout(false);
            this.m_changeZoneLayout.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        #region Common Methods
        /// <summary>
        /// Disposes a non-null object and always returns null, so callers can write x = Free(x) to
        /// dispose and clear a variable in one step. A null argument is allowed and does nothing.
        /// </summary>
        private static T Free<T>(T obj)
            where T:class, IDisposable
        {
            if (obj != null)
            {
                obj.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Shows the Windows credential prompt and returns the impersonation context it produced.
        /// Every caller treats a null context as the user cancelling. Each failed impersonation
        /// attempt is passed to auditTrail with the entered username, domain and error message. The
        /// ref credentials are replaced only when the prompt yields new ones, so a cancel keeps the
        /// previous value.
        /// </summary>
        private static ImpersonationContext PromptForCredentials(
            ref WindowsCredentials credentials, string message, IntPtr formHandle, Action<string, string, string> auditTrail, int lastErrorCode = 0)
        {
            WindowsCredentials newCredentials;
            ImpersonationContext context = WindowsCredentials.Ask(
                out newCredentials, message, username: null, parentHandle: formHandle, impersonateFails: (c, err) =>
                {
                    if (auditTrail != null)
                    {
                        auditTrail(c.Username, c.Domain, err.Message);
                    }
                }, lastErrorCode:lastErrorCode);
            if (newCredentials != null)
            {
                credentials = newCredentials;
            }
            return context;
        }

        /// <summary>
        /// View model behind the form. Bound properties change through ChangeProperty, which also
        /// raises the names of dependent properties. It runs the change or leave on m_worker, and
        /// after success runs the tenant validate and enroll workers, and it raises ChangeCompleted
        /// when the whole chain ends.
        /// </summary>
        private class Model : INotifyPropertyChanged
        {
            #region Class Private Variables

            /// <summary>
            /// Operation type(Change zone or Leave zone)
            /// </summary>
            private enum OperationType
            {
                Change,
                Leave
            }

            /// <summary>
            /// Argument passed to the change worker. One instance, m_argsCache, is reused for every
            /// retry, and the completion handlers change its flags before starting the worker
            /// again.
            /// </summary>
            private class StartArguments
            {
                public AdGuid OldZoneGuid { get; set; }
                public AdGuid NewZoneGuid { get; set; }
                public string AgentVersion { get; set; }
                public bool? IsCreateRoleAssignment { get; set; }
                public bool IsLocalLeave { get; set; }
                public bool IsForceJoin { get; set; }
                public bool SkipValidation { get; set; }
                public WindowsCredentials Credentials { get; set; }
                public SecurityIdentifier UserSid { get; set; }
                /// <summary>
                /// Set by the worker while it impersonates, and freed in its finally block.
                /// </summary>
                public ImpersonationContext Context { get; set; }
                public StartArguments()
                {
                }

                /// <summary>
                /// Copies the request fields from a ChangeZone. Credentials, Context and
                /// SkipValidation keep their defaults, so callers set Credentials afterwards.
                /// </summary>
                public StartArguments(ChangeZone changeZone)
                {
                    OldZoneGuid = changeZone.OldZoneGuid;
                    NewZoneGuid = changeZone.NewZoneGuid;
                    AgentVersion = changeZone.AgentVersion;
                    IsCreateRoleAssignment = changeZone.IsCreateRoleAssignment;
                    IsLocalLeave = changeZone.IsLocalLeave;
                    IsForceJoin = changeZone.IsForceJoin;
                    UserSid = changeZone.UserSid;
                }
            }

            private string m_zoneLocation;
            /// <summary>
            /// Defaults to Change, the enum's zero value, until ZoneLocation or IsLeaveZone sets
            /// it.
            /// </summary>
            private OperationType m_type;
            private bool m_isBusy;
            private bool m_isLocalLeave;
            private bool m_isForceJoin;
            /// <summary>
            /// Created by BrowseZone or Commit and kept between runs. It carries browse credentials
            /// into Commit and retry answers into later worker runs.
            /// </summary>
            private StartArguments m_argsCache;
            private IntPtr m_formHandle;
            /// <summary>
            /// Created once, on the first Commit, and reused for every later run, including the
            /// restarts from completion handlers.
            /// </summary>
            private BackgroundWorker m_worker;
            #endregion

            #region Event Handlers

            /// <summary>
            /// Both events start with an empty handler, so raising them works with no subscriber.
            /// </summary>
            public event EventHandler ChangeCompleted = delegate { };
            public event PropertyChangedEventHandler PropertyChanged = delegate{};

            #endregion

            #region Constructors and Destructor

            public Model(IntPtr formHandle)
            {
                m_formHandle = formHandle;
                // The model listens to its own notifications so that any change to ZoneLocation
                // clears NewZoneGuid.
                this.PropertyChanged += ModelPropertyChanged;
            }

            #endregion

            #region Public Properties

            public string AgentVersion { get; set; }

            //
            // The CurentZoneID of the agent
            //
            public AdGuid OldZoneGuid { get; set; }

            //
            // The new ZoneGuid to join to
            //
            public AdGuid NewZoneGuid { get; private set; }

            /// <summary>
            /// Determines if the dialog is valid.
            /// </summary>
            public bool IsValid
            {
                // For example, in change mode with an empty location the result is false and OK is
                // disabled. In leave mode it is true whenever the model is not busy.
                get
                {
                    return !IsBusy && (IsLeaveZone || !string.IsNullOrEmpty(ZoneLocation));
                }
            }

            /// <summary>
            /// Determines if the dialog is enabled.
            /// </summary>
            public bool IsEnabled
            {
                get
                {
                    return !IsBusy;
                }
            }

            public bool IsBusy
            {
                get { return m_isBusy; }
                // IsValid and IsEnabled are derived from IsBusy, so their names are raised too to
                // refresh the bound controls.
                set { ChangeProperty(ref m_isBusy, value, "IsBusy", "IsValid", "IsEnabled"); }
            }
            /// <summary>
            /// The location of the zone objects
            /// </summary>
            public string ZoneLocation
            {
                get { return m_zoneLocation; }
                // A changed location also clears NewZoneGuid through ModelPropertyChanged, so
                // Commit resolves the text again.
                set { ChangeProperty(ref m_zoneLocation, value, "ZoneLocation", "IsValid"); }
            }

            /// <summary>
            /// The operation type is change zone
            /// </summary>
            public bool IsChangeZone
            {
                get { return m_type == OperationType.Change; }
                set
                {
                    // False is ignored, so the mode changes only when one of the two flags is set
                    // to true.
                    if (!value)
                        return;

                    // Both mode names are raised because one flag changing always flips the other,
                    // and IsValid depends on the mode.
                    ChangeProperty(ref m_type, OperationType.Change, "IsChangeZone", "IsLeaveZone", "IsValid");
                }
            }

            /// <summary>
            /// The operation type is leave zone
            /// </summary>
            public bool IsLeaveZone
            {
                get { return m_type == OperationType.Leave; }
                set
                {
                    if (!value)
                        return;

                    ChangeProperty(ref m_type, OperationType.Leave, "IsLeaveZone", "IsChangeZone", "IsValid");
                }
            }

            /// <summary>
            /// Plain field with no change notification, because no control binds to it.
            /// </summary>
            public bool IsLocalLeave
            {
                get { return m_isLocalLeave; }
                set { m_isLocalLeave = value; }
            }

            public bool IsForceJoin
            {
                get { return m_isForceJoin; }
                set { m_isForceJoin = value; }
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Same prompt-and-browse loop as the join path in ShowDialog, but no validation
            /// happens here. The first picked zone is resolved and stored, along with any browse
            /// credentials, for Commit. Only AuthenticationException causes a retry with a
            /// credential prompt.
            /// </summary>
            public void BrowseZone()
            {
                bool repeatPrompt = false;
                string lastWindowsLoginErrorMessage = null;

                WindowsCredentials browseCredentials = null;
                do
                {
                    try
                    {
                        using (var browseZoneContext = repeatPrompt ?
                            PromptForCredentials(ref browseCredentials, lastWindowsLoginErrorMessage, m_formHandle, null): null)
                        {
                            // A cancelled prompt ends browsing and keeps the previous selection.
                            if (repeatPrompt && browseZoneContext == null)
                            {
                                break;
                            }
                            repeatPrompt = false;
                            lastWindowsLoginErrorMessage = null;
                            ChangeZoneDialog.BrowseCurrentDomainHZ((o, e) =>
                                {
                                    var picker = (ObjectPicker)o;
                                    if (picker.DialogResult == DialogResult.OK)
                                    {
                                        // The foreach ends with break, so only the first selected
                                        // object is used.
                                        foreach (SearchResult entry in picker.SelectedObjects)
                                        {
                                            var newZone = new ChangeZone
                                                {
                                                    IsCreateRoleAssignment = null,
                                                    IsLocalLeave = false,
                                                    IsForceJoin = false
                                                };
                                            var selectedObjectDn = DirectoryServices.GetCanonicalNameFromLdapPath(entry.Path);
                                            // Resolution runs inside the picker's closing handler,
                                            // under the browse impersonation if there is one.
                                            newZone.NewZoneGuid = ResolveAdGuid(selectedObjectDn);
                                            NewZoneGuid = newZone.NewZoneGuid;
                                            ZoneLocation = selectedObjectDn;

                                            // Replaces any earlier cache. The browse credentials
                                            // stored here are the ones Commit first impersonates.
                                            m_argsCache = new StartArguments(newZone);
                                            m_argsCache.Credentials = browseCredentials;
                                            break;
                                        }

                                    }
                                });
                        }
                    }
                    catch (AuthenticationException aex)
                    {
                        Log.Error("Fail to authenticate user for joining this computer to zone, error = {0}", aex);
                        lastWindowsLoginErrorMessage = aex.Message;
                        repeatPrompt = true;
                    }
                } while (repeatPrompt);
            }

            /// <summary>
            /// Refreshes the cached arguments from the current model state. It then impersonates
            /// the saved credentials, asking for new ones after a failure, and resolves the zone
            /// GUID if needed. Finally it starts the change worker and sets IsBusy. If the prompt
            /// is cancelled or resolution fails, it returns without starting the worker and IsBusy
            /// stays false.
            /// </summary>
            public void Commit()
            {
                //
                // On a successful commit, close the dialog
                //
                var credentials = m_argsCache != null ? m_argsCache.Credentials : null;
                // In leave mode the typed location is ignored, so no zone is resolved.
                var zone = IsLeaveZone ? null : ZoneLocation;
                // Ignores a second OK while a change is still running.
                if (m_worker != null && m_worker.IsBusy) return;

                bool repeatPrompt = false;
                string lastWindowsLoginErrorMessage = null;
                int lastErrorCode = 0;
                if (m_argsCache == null)
                {
                    m_argsCache = new StartArguments();
                }
                m_argsCache.OldZoneGuid = OldZoneGuid;
                m_argsCache.AgentVersion = AgentVersion;
                // Per-run answers are reset so that a new Commit asks about role assignments and
                // validates again from the start.
                m_argsCache.IsCreateRoleAssignment = null;
                m_argsCache.IsLocalLeave = IsLocalLeave;
                m_argsCache.IsForceJoin = IsForceJoin;
                m_argsCache.SkipValidation = false;
                // For a leave, the new zone stays null; that null is also how HandleException and
                // OnChangeCompleted tell a leave from a change.
                m_argsCache.NewZoneGuid = IsLeaveZone ? null : NewZoneGuid;

                // The first pass impersonates the saved credentials without a prompt. After an
                // authentication or Win32 failure, the credentials are dropped and the next pass
                // asks for new ones, passing the message or native error code to the prompt.
                do
                {
                    try
                    {
                        using (var context = repeatPrompt ?
                            PromptForCredentials(ref credentials, lastWindowsLoginErrorMessage, m_formHandle, 
                                    (user, domain, messg) =>
                                    {
                                        // In change mode, failed logins are audited as join
                                        // failures for the new zone; otherwise as leave failures
                                        // for the old zone.
                                        ChangeZoneDialog.PerformAuditTrail(user, domain, messg, IsChangeZone, IsChangeZone ? m_argsCache.NewZoneGuid : m_argsCache.OldZoneGuid);
                                    }, lastErrorCode) :
                            (credentials != null ? new ImpersonationContext(credentials.Username, credentials.Password, credentials.Domain) : null))
                        {
                            if (repeatPrompt && context == null)
                            {
                                // The user cancelled the prompt, so the commit is abandoned
                                // without starting the worker.
                                return;
                            }
                            repeatPrompt = false;
                            lastWindowsLoginErrorMessage = null;
                            lastErrorCode = 0;
                            // The lookup runs inside the using block, so it uses the impersonated
                            // identity. It happens only when no GUID is known and a location was
                            // typed.
                            if (m_argsCache.NewZoneGuid == null && !string.IsNullOrEmpty(zone))
                            {
                                m_argsCache.NewZoneGuid = ResolveAdGuid(zone);
                            }
                        }
                    }
                    catch (AuthenticationException aex)
                    {
                        Log.Error("Cannot authenticate user for changing/leaving zone: {0}", aex.Message);
                        lastWindowsLoginErrorMessage = aex.Message;
                        credentials = null;
                        repeatPrompt = true;
                    }
                    catch (Win32Exception w32e)
                    {
                        Log.Error("Cannot authenticate user for changing/leaving zone: {0} - {1}", w32e.Message, w32e.NativeErrorCode);
                        // The native code is kept so the next prompt can reflect the cause of the
                        // failure.
                        lastErrorCode = w32e.NativeErrorCode;
                        credentials = null;
                        repeatPrompt = true;
                    }
                    catch (ZalmevikException e)
                    {
                        Log.Error("Failed to get zone guid from name {0}: {1}", zone, e);
                        MessageBox.ShowError(e.Message);
                        return;
                    }
                } while (repeatPrompt);

                if (m_worker == null)
                {
                    m_worker = new BackgroundWorker();
                    m_worker.WorkerSupportsCancellation = true;
                    m_worker.DoWork += WorkerDoWork;
                    m_worker.RunWorkerCompleted += WorkerRunWorkerCompleted;
                }

                // The worker creates its own impersonation from these credentials. The context
                // above has already been disposed when its using block ended.
                m_argsCache.Credentials = credentials;
                m_worker.RunWorkerAsync(m_argsCache);
                // Busy is set after the worker starts, which disables the main area and OK until a
                // completion handler clears it.
                IsBusy = true;
            }

            private void ModelPropertyChanged(Object sender, PropertyChangedEventArgs e)
            {
                // Any change to ZoneLocation, whether typed or from browsing, clears the resolved
                // GUID so that it can't belong to a different location. The name comparison
                // ignores case.
                if (string.Equals(e.PropertyName, "ZoneLocation", StringComparison.OrdinalIgnoreCase))
                {
                    NewZoneGuid = null;
                }
            }
            #endregion //Public Methods

            #region Cancel

            /// <summary>
            /// Only asks running workers to stop. Each worker sees the request through its
            /// CancellationToken or CancellationPending.
            /// </summary>
            public void Cancel()
            {
                if (m_worker != null && m_worker.IsBusy)
                {
                    Log.Verbose("Cancelling change zone...");
                    m_worker.CancelAsync();
                }
                if (m_validateWorker != null && m_validateWorker.IsBusy)
                {
                    Log.Verbose("Cancelling change zone...");
                    m_validateWorker.CancelAsync();
                }
                if (m_enrolleWorker != null && m_enrolleWorker.IsBusy)
                {
                    Log.Verbose("Cancelling change zone...");
                    m_enrolleWorker.CancelAsync();
                }
            }

            #endregion //Cancel

            #region Worker Methods

            /// <summary>
            /// Runs on a worker thread. It builds the ChangeZone from the cached arguments,
            /// impersonates any credentials, and validates unless SkipValidation is set, then runs
            /// the change. The completion handler turns the stored result or exception into the
            /// next step. Expected outcomes such as cancellation, an existing service connection
            /// point or license errors become results. Other exceptions, including impersonation
            /// failures, become e.Error for HandleException.
            /// </summary>
            private void WorkerDoWork(object sender, DoWorkEventArgs e)
            {
                var worker = (BackgroundWorker)sender;
                // Ignores events from any worker other than the current one.
                if (worker != m_worker) return;

                var startArguments = e.Argument as StartArguments;
                var cancellationToken = new CancellationToken(worker);
                try
                {
                    var changeZone = new ChangeZone
                    {
                        OldZoneGuid = startArguments.OldZoneGuid,
                        NewZoneGuid = startArguments.NewZoneGuid,
                        AgentVersion = startArguments.AgentVersion,
                        IsCreateRoleAssignment = startArguments.IsCreateRoleAssignment,
                        IsLocalLeave = startArguments.IsLocalLeave,
                        IsForceJoin = startArguments.IsForceJoin,
                        AlternateUser = (startArguments.Credentials != null)
                    };
                    if (startArguments.Credentials != null)
                    {
                        try
                        {
                            startArguments.Context = new ImpersonationContext(
                                startArguments.Credentials.Username,
                                startArguments.Credentials.Password,
                                startArguments.Credentials.Domain);
                        }
                        catch (Exception ex)
                        {
                            SecurityIdentifier userSid = null;
                            if (!string.IsNullOrEmpty(startArguments.Credentials.Username))
                            {
                                userSid = ChangeZoneDialog.ResolveUserSid(startArguments.Credentials.Username, startArguments.Credentials.Domain);
                            }
                            // A failed impersonation is audited before it is rethrown. In change
                            // mode it counts as a join failure for the new zone, otherwise as a
                            // leave failure for the old zone.
                            ChangeZoneDialog.PerformAuditTrail(userSid, ex.Message, IsChangeZone, IsChangeZone ? startArguments.NewZoneGuid : startArguments.OldZoneGuid);
                            throw;
                        }
                        // The SID is looked up only after impersonation works, and is null if the
                        // lookup fails.
                        changeZone.UserSid = ChangeZoneDialog.ResolveUserSid(startArguments.Credentials.Username, startArguments.Credentials.Domain);
                    }

                    bool licenseWarning = false;
                    if (!startArguments.SkipValidation)
                    {
                        try
                        {
                            changeZone.Validate(cancellationToken);
                        }
                        catch (LicenseWarningException lwe)
                        {
                            Log.Warning(lwe.Message);
                            // A license warning does not stop the run. It only downgrades the
                            // reported result below.
                            licenseWarning = true;
                        }
                    }
                    // The previous tenant is recorded before Run so that a later leave can
                    // unenroll it. For example, an empty ConfiguredTenantUrl gives null, and a
                    // leave then has nothing to unenroll.
                    OldCloudTenant = string.IsNullOrEmpty(AgentSettings.ConfiguredTenantUrl) ?
                        null : new Uri(AgentSettings.ConfiguredTenantUrl);
                    var result = changeZone.Run(cancellationToken);
                    // For example, a license warning followed by Succeeded reports
                    // SucceededButUnlicensed. Every other result passes through unchanged.
                    e.Result = licenseWarning && result == ChangeZoneResult.Succeeded ?
                        ChangeZoneResult.SucceededButUnlicensed : result;
                }
                catch (OperationCanceledException)
                {
                    Log.Verbose("Change zone operation is cancelled.");
                    e.Cancel = true;
                }
                catch (ComputerScpAlreadyExistsException exc)
                {
                    Log.Verbose(exc.Message);
                    // An existing service connection point becomes OnlyJoin, which makes the
                    // completion handler offer a forced join.
                    e.Result = ChangeZoneResult.OnlyJoin;
                }
                catch (LicenseErrorException lee)
                {
                    Log.Error(lee.Message);
                    e.Result = ChangeZoneResult.LicenseError;
                }
                catch (NoLicenseException ele)
                {
                    Log.Error(ele.Message);
                    e.Result = ChangeZoneResult.NoLicense;
                }
                finally
                {
                    // The impersonation is released on every path, including exceptions passed to
                    // the completion handler.
                    startArguments.Context = Free(startArguments.Context);
                }
            }

            /// <summary>
            /// Handle special exception and child change zone operation, call in main thread context
            /// </summary>
            /// <param name="ex">Exception</param>
            /// <returns>True: handled; False: unhandled exception</returns>
            private bool HandleException(Exception ex)
            {
                // Logs the failure as a leave or change, asks for new Windows credentials, and
                // restarts the worker when the user gives them. It returns whether a restart
                // happened, and callers store that value in IsBusy.
                Func<string, int, bool> showWindowsLoginDlg = (message, error) =>
                    {
                        if (m_argsCache.NewZoneGuid == null)
                        {
                            Log.Error("Fail to leave zone: {0}", message);
                        }
                        else
                        {
                            Log.Error("Fail to change zone: {0}", message);
                        }

                        // The previous entry is filled into the prompt only for a logon failure:
                        // for example, a code equal to ERROR_LOGON_FAILURE with saved credentials
                        // pre-fills their OriginalInput, and any other code starts with an empty
                        // name.
                        string userId = error == WindowsCredentials.ERROR_LOGON_FAILURE ?
                            (m_argsCache.Credentials != null ? m_argsCache.Credentials.OriginalInput : null): null;

                        // The assignment stores the prompt's result even when it is null. A cancel
                        // therefore clears the saved credentials, and the next Commit starts
                        // without them.
                        if ((m_argsCache.Credentials = WindowsCredentials.Ask(
                            message, username:userId, parentHandle: m_formHandle, lastErrorCode: error)) != null)
                        {
                            // prompt for Windows login if failed because of the current user does not have Windows login right
                            // try change zone again
                            m_worker.RunWorkerAsync(m_argsCache);
                            return true;
                        }
                        return false;
                    };

                if (ex is RoleAssignmentNotFoundException)
                {
                    Log.Error("Failed to check role assignments for the new zone: {0}", ex);
                    using (var dlg = new AskCreateRoleAssignmentDialog())
                    {
                        dlg.IsCreateRoleRequired = ((RoleAssignmentNotFoundException)ex).NeedWindowsLoginRole;
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            // The answer is stored in the reused arguments. The restart keeps the
                            // current SkipValidation, so this usually validates again with the
                            // answer.
                            m_argsCache.IsCreateRoleAssignment = dlg.IsAccepted;
                            m_worker.RunWorkerAsync(m_argsCache);
                            IsBusy = true;
                        }
                        else
                        {
                            IsBusy = false;
                        }
                    }
                    return true;
                }
                if (ex is InsufficientPermissionException)
                {
                    // Insufficient permission, authentication failures and access denial all
                    // prompt with no error code.
                    IsBusy = showWindowsLoginDlg(ex.Message, 0);
                    return true;
                }
                if (ex is AuthenticationException)
                {
                    IsBusy = showWindowsLoginDlg(ex.Message, 0);
                    return true;
                }
                if (ex is UnauthorizedAccessException)
                {
                    IsBusy = showWindowsLoginDlg(ex.Message, 0);
                    return true;
                }

                if (ex is Win32Exception)
                {
                    var nativeErrorCode = ((Win32Exception)ex).NativeErrorCode;
                    // The Win32 native code goes to the prompt, which also decides whether the
                    // username is pre-filled.
                    IsBusy = showWindowsLoginDlg(ex.Message, nativeErrorCode);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Handles the change worker's result on the UI thread. Errors go to HandleException
            /// and otherwise to an error box. Results either ask the user to force the operation,
            /// report license problems, or continue to OnChangeCompleted. Cancellation just clears
            /// IsBusy.
            /// </summary>
            private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                var worker = (BackgroundWorker)sender;
                if (worker != m_worker) return;

                // Asks a yes/no question. Yes applies the given changes to the cached arguments
                // and restarts the worker, returning true so IsBusy stays set. No returns false,
                // which clears IsBusy.
                Func<string, Action, bool> question = (message, action) =>
                    {
                        if (MessageBox.ShowWarningQuestion(message)
                            == DialogResult.Yes)
                        {
                            action();
                            m_worker.RunWorkerAsync(m_argsCache);
                            return true;
                        }
                        return false;
                    };
                if (e.Error != null)
                {
                    if (HandleException(e.Error))
                    {
                        return;
                    }
                    Log.Error("Failed to change or leave zone: {0}", e.Error);

                    MessageBox.ShowError(e.Error.Message);
                    IsBusy = false;
                }
                else if (!e.Cancelled)
                {
                    switch ((ChangeZoneResult)e.Result)
                    {
                        case ChangeZoneResult.OnlyLeave:
                            // Only a leave of the directory was not possible. Answering Yes
                            // retries as a local-only leave, and validation is skipped for that
                            // retry.
                            IsBusy = question(string.Format(Properties.Resources.WARNING_FORCE_LEAVE_ZONE, 
                                OldZoneGuid.DomainName),
                            () =>
                            {
                                m_argsCache.IsLocalLeave = true;
                                m_argsCache.SkipValidation = true;
                            });
                            break;

                        case ChangeZoneResult.OnlyJoin:
                            // The computer already belongs to a zone. Answering Yes retries as a
                            // forced join, and validation still runs.
                            IsBusy = question(Properties.Resources.WARNING_FORCE_CHANGE_ZONE, 
                            () =>
                            {
                                m_argsCache.IsForceJoin = true;
                                m_argsCache.SkipValidation = false;
                            });
                	        break;

						case ChangeZoneResult.SucceededButUnlicensed:
							// Licensing warned but the change succeeded. The user is warned, and
							// the same follow-up as a plain success runs.
							MessageBox.ShowWarning(Properties.Resources.WARNING_LICENSE);
							OnChangeCompleted(m_argsCache.NewZoneGuid);
							break;

						case ChangeZoneResult.LicenseError:
							MessageBox.ShowError(Properties.Resources.ERROR_LICENSE);
							IsBusy = false;
							break;

						case ChangeZoneResult.NoLicense:
							MessageBox.ShowError(Properties.Resources.ERROR_NO_LICENSE);
							IsBusy = false;
							break;

                        case ChangeZoneResult.Succeeded:
                            OnChangeCompleted(m_argsCache.NewZoneGuid);
                            break;
                        
                        default:
							// Any other result just makes the form usable again, without raising
							// ChangeCompleted.
							IsBusy = false;
							break;
                    }
                }
                else
                {
                    // A cancelled run clears busy without raising ChangeCompleted.
                    IsBusy = false;
                }
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Starts the follow-up after a successful change. For a new zone it checks the
            /// PowerShell remoting config, then looks up the zone's cloud tenant under the saved
            /// credentials. If a tenant is found, a validate worker starts; if not, an enroll
            /// worker starts with no argument, which unenrolls any old tenant. For a leave, the
            /// enroll worker starts only when an old tenant was recorded. When no worker starts,
            /// IsBusy is cleared and ChangeCompleted is raised here. Otherwise the last worker's
            /// completion handler does both.
            /// </summary>
            private void OnChangeCompleted(AdGuid newZone)
            {
                if (newZone != null)
                {
                    // Check Powershell remote config and prompt if conflict
                    CheckPsConfigWithPrompt();

					try
					{
						// Using a null resource is allowed in C#, so without credentials the
						// lookup runs as the current user.
						using (m_argsCache.Credentials != null
							? new ImpersonationContext(
								m_argsCache.Credentials.Username,
								m_argsCache.Credentials.Password,
								m_argsCache.Credentials.Domain)
							: null)
						using (var forest = ADForest.CreateInstance())
                        using (var zone = ChangeZone.GetZoneObject(forest, newZone))
						{
							var listTenant = CloudConfig.GetZoneTenant(zone);
                            // Validate cloud tenant
                            if (listTenant != null && listTenant.Any())
                            {
                                // Only the first tenant is used. It is stored in CloudTenant so
                                // that the enroll step after validation gets the same value.
                                CloudTenant = listTenant.First();
                                m_validateWorker = new BackgroundWorker();
                                m_validateWorker.WorkerSupportsCancellation = true;
                                m_validateWorker.DoWork += ValidateWorker_DoWork;
                                m_validateWorker.RunWorkerCompleted += ValidateWorkerCompleted;
                                m_validateWorker.RunWorkerAsync(CloudTenant);
								return;
                            }
                            else
                            {
								// No tenant on the new zone: the enroll worker gets no argument,
								// so it takes the unenroll branch for OldCloudTenant.
								m_enrolleWorker = new BackgroundWorker();
								m_enrolleWorker.WorkerSupportsCancellation = true;
								m_enrolleWorker.DoWork += EnrollWorker_DoWork;
								m_enrolleWorker.RunWorkerCompleted += EnrollWorkerCompleted;
								m_enrolleWorker.RunWorkerAsync();
								return;
                            }
						}
					}
					catch (Exception e)
					{
						// A failed tenant lookup is reported, but the code falls through to clear
						// busy and complete, because the change itself has succeeded.
						Log.Error("Failed to do auto cloud config {0}", e.Message);
						MessageBox.ShowError(Properties.Resources.ERROR_MFA_CONFIG_FAIL);
                    }
                }
				else
				{
                    // Unenroll cloud tenant
                    if (OldCloudTenant != null)
                    {
                        m_enrolleWorker = new BackgroundWorker();
                        m_enrolleWorker.WorkerSupportsCancellation = true;
                        m_enrolleWorker.DoWork += EnrollWorker_DoWork;
                        m_enrolleWorker.RunWorkerCompleted += EnrollWorkerCompleted;
                        m_enrolleWorker.RunWorkerAsync();
                        return;
                    }
				}
                IsBusy = false;
                if(ChangeCompleted != null)
                {
                    ChangeCompleted(this, EventArgs.Empty);
                }
            }

            private void CheckPsConfigWithPrompt()
            {
                try
                {
                    var psRemoteConfig = new PsRemoteConfig();
                    // Only the Different status warns the user. The change has already been made.
                    if (psRemoteConfig.Status == PsRemoteConfig.PsConfigStatus.Different)
                    {
                        MessageBox.ShowWarning(Properties.Resources.PS_CONFIG_CONFLICT);
                    }
                }
                catch (Exception e)
                {
                    // If PS remote was not available, ignore it
                    Log.Verbose("PS remote config is unavailable: {0}", e);
                }
            }

            #endregion Class Private Methods
            #region Enroll

            /// <summary>
            /// OldCloudTenant is read from settings by the change worker before it runs.
            /// CloudTenant is the first tenant of the new zone, set in OnChangeCompleted.
            /// </summary>
            public Uri OldCloudTenant { get; private set; }
            public Uri CloudTenant { get; private set; }

            /// <summary>
            /// Set only after the user accepts the certificate warning, and then passed to Enroll.
            /// </summary>
            public bool IgnoreHttpsError { get; private set; }
            /// <summary>
            /// A new worker is created for each use, and its own completion handler disposes it.
            /// </summary>
            private BackgroundWorker m_validateWorker, m_enrolleWorker;

            /// <summary>
            /// Checks that the tenant has a usable connector. Completing without an exception means
            /// valid. A certificate problem throws UntrustedTlsException with the host, and the
            /// completion handler can turn that into a prompt. Cancellation is checked only after
            /// the connector lookup returns.
            /// </summary>
            private void ValidateWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                var worker = (BackgroundWorker)sender;
                if (worker != m_validateWorker) return;

                var tenant = e.Argument as Uri;
                bool ignoreCertError;
                var cType = Zalmevik.DirectAuthorize.Mfa.MfaHelper.GetConnectorType(false);
                var connector = Zalmevik.DirectAuthorize.Mfa.ConfigClient.GetValidConnector(
                    tenant.OriginalString, null, cType, out ignoreCertError);
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                if (ignoreCertError)
                {
                    throw new UntrustedTlsException(tenant.DnsSafeHost);
                }
                if (connector == null)
                {
                    throw new ZalmevikException("Cannot find a valid connector");
                }
           }
            /// <summary>
            /// On success it enrolls into CloudTenant. On an untrusted certificate it asks, and Yes
            /// enrolls with IgnoreHttpsError set. A cancellation error is ignored, and other errors
            /// or a No answer are reported. Whenever no enroll worker starts, it clears busy and
            /// raises ChangeCompleted itself. The validate worker is disposed in finally on every
            /// path.
            /// </summary>
            private void ValidateWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                try
                {
                    if (!e.Cancelled)
                    {
                        if (e.Error != null)
                        {
                            if (e.Error is UntrustedTlsException)
                            {
                                if (MessageBox.ShowWarningQuestion(
                                    string.Format(Properties.Resources.WARN_HTTPS_CERT_ERROR, e.Error.Message),
                                    buttons: MessageBoxButtons.YesNo) == DialogResult.Yes)
                                {
                                    IgnoreHttpsError = true;

                                    m_enrolleWorker = new BackgroundWorker();
                                    m_enrolleWorker.WorkerSupportsCancellation = true;
                                    m_enrolleWorker.DoWork += EnrollWorker_DoWork;
                                    m_enrolleWorker.RunWorkerCompleted += EnrollWorkerCompleted;
                                    m_enrolleWorker.RunWorkerAsync(CloudTenant);
                                    return;
                                }
                                else
                                {
                                    Log.Error("Failed to do auto cloud config {0}", e.Error);
                                    MessageBox.ShowError(Properties.Resources.ERROR_MFA_CONFIG_FAIL);
                                }
                            }
                            else if (e.Error is OperationCanceledException)
                            {
                                // operation cancelled
                            }
                            else
                            {
                                Log.Error("Failed to do auto cloud config {0}", e.Error);
                                MessageBox.ShowError(Properties.Resources.ERROR_MFA_CONFIG_FAIL);
                            }
                        }
                        else
                        {
                            m_enrolleWorker = new BackgroundWorker();
                            m_enrolleWorker.WorkerSupportsCancellation = true;
                            m_enrolleWorker.DoWork += EnrollWorker_DoWork;
                            m_enrolleWorker.RunWorkerCompleted += EnrollWorkerCompleted;
                            m_enrolleWorker.RunWorkerAsync(CloudTenant);
                            return;
                        }
                    }
                    IsBusy = false;
                    if (ChangeCompleted != null)
                    {
                        ChangeCompleted(this, EventArgs.Empty);
                    }
                }
                finally
                {
                    if (m_validateWorker != null)
                    {
                        m_validateWorker.Dispose();
                    }
                }
            }
            /// <summary>
            /// With a Uri argument it enrolls into that tenant, and the enroll call's result
            /// becomes the worker result. With no argument it reports true and unenrolls
            /// OldCloudTenant if one was recorded. An unenroll failure therefore appears as an
            /// error, not as false.
            /// </summary>
            private void EnrollWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                var worker = (BackgroundWorker)sender;
                if (worker != m_enrolleWorker) return;

                var cancellationToken = new CancellationToken(worker);
                var tenant = e.Argument as Uri;
                if (tenant != null)
                {
                    e.Result = Zalmevik.DirectAuthorize.Mfa.ConfigClient.Enroll(
                        tenant, IgnoreHttpsError);
                }
                else
                {
                    e.Result = true;
                    if (OldCloudTenant != null)
                    {
                        using (var client = new Zalmevik.DirectAuthorize.Mfa.
                            ConfigClient(null, cancellationToken))
                        {
                            client.Unenroll(OldCloudTenant, false);
                        }
                    }
                }
            }

            /// <summary>
            /// Always raises ChangeCompleted, which closes the form, and clears busy in finally. An
            /// error box is shown first for a failure other than cancellation, or for a false
            /// result.
            /// </summary>
            private void EnrollWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                try
                {
                    if (e.Error != null && e.Error is OperationCanceledException)
                    {
                    }
                    else if (!e.Cancelled && (e.Error != null || !(bool)e.Result))
                    {
                        Log.Error("Failed to do auto cloud config {0}", e.Error);
                        MessageBox.ShowError(Properties.Resources.ERROR_MFA_CONFIG_FAIL);
                    }
                    if (ChangeCompleted != null)
                    {
                        ChangeCompleted(this, EventArgs.Empty);
                    }
                }
                finally
                {
                    IsBusy = false;
                    if (m_enrolleWorker != null)
                    {
                        m_enrolleWorker.Dispose();
                    }
                }
            }
            #endregion

            #region Private Methods

            /// <summary>
            /// Does nothing when the value is unchanged, so no events are raised. Otherwise it sets
            /// the field first, so handlers see the new value, then raises each name in order. For
            /// example, IsBusy going from false to true raises IsBusy, IsValid and IsEnabled.
            /// </summary>
            private void ChangeProperty<T>(ref T field, T value,
                params string[] propertyNames)
            {
                if (EqualityComparer<T>.Default.Equals(field, value)) return;

                field = value;
                if (PropertyChanged == null) return;
                foreach (var propertyName in propertyNames)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #endregion
        }
        #endregion   
    }
}
