/*
 * Runs the identity-platform enable step as two chained background workers behind a modal progress
 * page. Commit snapshots the MFA user list and shows the page, and the page's Loaded event starts
 * a validation worker that looks for a connector for the tenant taken from IdentityInfo. Its
 * completion handler may ask the user to accept a certificate error, or clear the tenant on
 * failure. Its finally block then starts a commit worker, which saves proxy settings from step 1,
 * enrolls, stores tenant and MFA settings and starts the agent service. The commit completion
 * handler audits the result and closes the page, and Commit maps the page's result to CloseAction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows;

using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.WinAgent.ServiceConfig.Model;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.WinAgent.ServiceConfig.Properties;
using Zalmevik.WinAgent.ServiceConfig.View;
using Zalmevik.WinAgent.ServiceConfig.Util;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;


namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    public class IdentityStep2 : ViewModelBase
    {
        /// <summary>
        /// True when machine policy holds a non-empty zoneless MFA enabled value; then the checkbox
        /// is locked and the commit worker leaves the stored setting alone.
        /// </summary>
        private bool m_isGPEnableConfigured;
        /// <summary>
        /// True when machine policy holds a non-empty zoneless MFA user list; then the user list
        /// control is disabled and the commit worker does not save users.
        /// </summary>
        private bool m_isGPUsersConfigured;
        private BackgroundWorker m_validateWorker;
        private BackgroundWorker m_commitWorker;
        /// <summary>
        /// Progress model shared by the page and every worker handler; recreated on each Commit and
        /// disposed on the next Commit or on dispose.
        /// </summary>
        private Progress m_progress;
        private IdentityInfo m_info;
        private MfaUserList m_mfaControl;

        public bool IsMfaChecked { get; set; }
        public bool EnableMfaOption { get; set; }
        public Command CommitCommand { get; protected set; }
        public Action<bool> CloseAction { get; set; }
        public Window Parent {get;set;}

        #region Properties
        private IdentityStep1 m_step1;
        public Uri CloudTenant { get; set; }
        public string CloudTenantId { get; set; }
        public bool IgnoreHttpsError { get; set; }
        #endregion

        /// <summary>
        /// Copy of the control's user list taken on the UI thread in Commit, so the commit worker
        /// reads it without touching the control.
        /// </summary>
        private IList<String> m_mfaUsers = new List<String>();


        public IdentityStep2(IdentityStep1 step1, IdentityInfo info, MfaUserList mfaControl)
        {
            m_step1 = step1;
            m_info = info;
            m_mfaControl = mfaControl;

            CommitCommand = new Command(c =>
                {
                    Commit();
                });

            m_isGPEnableConfigured = !string.IsNullOrEmpty(RegistryReader.GetPolicyMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_MFA_ENABLED, string.Empty));
            // With a policy value the checkbox mirrors the stored setting; without one MFA
            // defaults to checked.
            IsMfaChecked = m_isGPEnableConfigured ? AgentSettings.ZonelessMfaEnabled : true;
            EnableMfaOption = !m_isGPEnableConfigured;

            m_isGPUsersConfigured = !string.IsNullOrEmpty(RegistryReader.GetPolicyMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_MFA_USERS, string.Empty));
            // The user list is editable only when policy does not own it and MFA is checked.
            m_mfaControl.Enabled = !m_isGPUsersConfigured && IsMfaChecked;

            // The new credential provider forces MFA off and locked, overriding the policy-based
            // values above.
            if (Install.IsNewAgentCredProvEnabled())
            {
                //disable MFA
                EnableMfaOption = false;
                IsMfaChecked = false;
                m_mfaControl.Enabled = false;
            }
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            if (disposing)
            {
                DisposeProgress();
            }
        }

        public void Commit()
        {
            // Captured before the dialog opens because the commit worker runs off the UI thread.
            m_mfaUsers = m_mfaControl.MfaUsers;

            //Show progress page
            DisposeProgress();
            // The previous progress object was disposed just above, so repeated commits do not
            // keep old ones alive.
            m_progress = new Progress();

            ProgressPage progressPage = new ProgressPage(m_progress);
            // Validation starts only once the page has loaded, so status reports always have a
            // page to show on.
            progressPage.Loaded += new System.Windows.RoutedEventHandler(Progress_Start);
            progressPage.Owner = Parent;

            bool? ret = null;
            using (new CurrentActiveWindow(progressPage))
            {
                // Blocks until the page closes, which the commit completion handler triggers
                // through the progress CloseAction.
                ret = progressPage.ShowDialog();
            }

            if (ret != null)
            {
                if ((bool)ret)
                {
                    // CloseAction is invoked without a null check, so the caller must set it
                    // before Commit runs.
                    CloseAction.Invoke(true);
                }
                else
                {
                    Cancel();
                    CloseAction.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Only requests cancellation; each worker must notice CancellationPending itself, and the
        /// commit worker copies it into its result.
        /// </summary>
        public void Cancel()
        {
            if (null != m_validateWorker && m_validateWorker.IsBusy)
            {
                Log.Verbose("Cancelling zoneless validate worker...");
                m_validateWorker.CancelAsync();
            }

            if (null != m_commitWorker && m_commitWorker.IsBusy)
            {
                Log.Verbose("Cancelling zoneless commit worker...");
                m_commitWorker.CancelAsync();
            }
        }

        private void DisposeProgress()
        {
            if (null == m_progress) return;

            m_progress.Dispose();
            m_progress = null;
        }

        private void Progress_Start(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies the tenant into the properties both workers read; the completion handler may
            // clear them to stop the commit.
            CloudTenant = m_info.Tenant;
            CloudTenantId = m_info.TenantId;

            m_validateWorker = new BackgroundWorker();
            m_validateWorker.WorkerReportsProgress = true;
            m_validateWorker.WorkerSupportsCancellation = true;
            m_validateWorker.DoWork +=new DoWorkEventHandler(m_validateWorker_DoWork);
            m_validateWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_validateWorker_RunWorkerCompleted);
            m_validateWorker.ProgressChanged += new ProgressChangedEventHandler(m_validateWorker_ProgressChanged);
            m_validateWorker.RunWorkerAsync();
        }

        private void m_validateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bgw = (BackgroundWorker)sender;
            // Wraps the worker so library calls can see its cancellation.
            DzCancellationToken bgwToken = new DzCancellationToken(bgw);
            bgw.ReportProgress(0, "Validating enrollment...");

            // Validate connector exist or not
            bool disallow;
            ConnectorType connectorType = MfaHelper.GetConnectorType(true);
            Connector validConnector = ConfigClient.GetValidConnector(CloudTenant.OriginalString, null, connectorType, out disallow);
            // A disallow result becomes UntrustedTlsException with the tenant host, which the
            // completion handler treats as a certificate prompt rather than a plain failure.
            if (disallow) throw new UntrustedTlsException(CloudTenant.DnsSafeHost);
            if (validConnector == null)
            {
                throw new ZalmevikException("Cannot find a valid connector");
            }
        }

        private void m_validateWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the thread that started the worker; null or empty status text is skipped so
            // the previous message stays visible.
            if (e.UserState != null)
            {
                if (m_progress != null)
                {
                    string sStatus = (string)e.UserState;
                    if (!string.IsNullOrEmpty(sStatus))
                    {
                        m_progress.Status = sStatus;
                    }
                }
            }
        }

        private void m_validateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Outcomes: certificate error with Yes sets both ignore flags and keeps the
                // tenant; certificate error with No or any other error shows the failure message;
                // OperationCanceledException is silent and keeps the tenant.
                if (!e.Cancelled)
                {
                    if (null != e.Error)
                    {
                        bool bret = false;
                        if (e.Error is UntrustedTlsException)
                        {
                            if (MessageBox.ShowWarningQuestion(string.Format(Resources.WARN_HTTPS_CERT_ERROR, e.Error.Message), MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                IgnoreHttpsError = true;
                                m_step1.IgnoreIwaCertError = true;
                                bret = true;
                            }
                            else
                            {
                                MessageBox.ShowError(Resources.ERROR_MFA_CONFIG_FAIL);
                            }
                        }
                        else
                        {
                            bret = (e.Error is OperationCanceledException) ? true : false;
                            if (!bret)
                            {
                                MessageBox.ShowError(Resources.ERROR_MFA_CONFIG_FAIL);
                            }
                        }

                        // When the step failed, MFA is disabled and the tenant cleared, so the
                        // commit worker throws InvalidOperationException at its first check and no
                        // second error box is shown.
                        if (!bret) //Pause commit worker.
                        {
                            AgentSettings.ZonelessMfaEnabled = false;
                            CloudTenant = null;
                            CloudTenantId = null;
                        }
                    }
                }
            }
            finally
            {
                // The commit worker starts whatever the validation outcome, cancellation included,
                // as long as the progress object has a CloseAction; cancelling is turned off for
                // the commit phase.
                if ((null != m_progress) && (null != m_progress.CloseAction))
                {
                    m_progress.AllowCancel = false;

                    m_commitWorker = new BackgroundWorker();
                    m_commitWorker.WorkerReportsProgress = true;
                    m_commitWorker.WorkerSupportsCancellation = true;
                    m_commitWorker.DoWork += new DoWorkEventHandler(m_commitWorker_DoWork);
                    m_commitWorker.ProgressChanged += new ProgressChangedEventHandler(m_commitWorker_ProgressChanged);
                    m_commitWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_commitWorker_RunWorkerCompleted);
                    m_commitWorker.RunWorkerAsync();
                }

                if (m_validateWorker != null)
                {
                    m_validateWorker.Dispose();
                }
            }
        }

        private void m_commitWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bgw = (BackgroundWorker)sender;
            DzCancellationToken bgwToken = new DzCancellationToken(bgw);
            try 
            {
                // Catches a tenant cleared by a failed validation; the completion handler shows no
                // message for this exception type.
                if (CloudTenant == null) throw new InvalidOperationException();

                bgw.ReportProgress(0, "Saving Proxy Server Settings ...");
                SaveProxyServerSetting();

                bgw.ReportProgress(0, "Enrolling with the Zalmevik Identity Services platform...");
                if (CloudTenant != null)
                {
                    // After a successful enroll, the tenant id and URL are written only when no
                    // computer SCP is set and only into empty settings, so existing values are
                    // kept.
                    if (ConfigClient.Enroll(CloudTenant, IgnoreHttpsError))
                    {
                        if (AgentSettings.ComputerScp == null)
                        {
                            if (string.IsNullOrEmpty(AgentSettings.ZonelessTenantId))
                                AgentSettings.ZonelessTenantId = CloudTenantId;

                            if (string.IsNullOrEmpty(AgentSettings.ZonelessTenantUrl))
                                AgentSettings.ZonelessTenantUrl = CloudTenant.OriginalString;
                        }
                    }
                    else
                    {
                        // A failed enroll is undone by unenrolling before the failure is raised to
                        // the completion handler.
                        using (ConfigClient cc = new ConfigClient(null, bgwToken))
                        {
                            cc.Unenroll(CloudTenant, false);
                            throw new ApplicationException(Resources.ERROR_MFA_CONFIG_FAIL);
                        }
                    }
                }

                bgw.ReportProgress(0, "Saving user settings...");

                // Settings owned by policy are never overwritten; the MFA flag is saved only when
                // policy does not set it.
                if (!m_isGPEnableConfigured)
                {
                    AgentSettings.ZonelessMfaEnabled = IsMfaChecked;
                }

                // Users are saved, and the SID list refreshed from them, only when MFA is checked
                // and policy does not own the list.
                if (!m_isGPUsersConfigured && IsMfaChecked)
                {
                    AgentSettings.ZonelessMfaUsers = m_mfaUsers;
                    CloudConfig.UpdateZonelessMfaSids();
                }

                //Start agent Service
                bgw.ReportProgress(0, "Starting service...");

                Service agentSvc = new Service("DirectAuthorize Agent");
                agentSvc.Start(bgwToken);
            }
            finally
            {
                // Runs even when a step throws, so a pending cancel request is always reflected in
                // the result.
                e.Cancel = bgw.CancellationPending;
            }
        }

        private void m_commitWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState != null)
            {
                if (m_progress != null)
                {
                    string sStatus = (string)e.UserState;
                    if (!string.IsNullOrEmpty(sStatus))
                    {
                        m_progress.Status = sStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Marks step 1 as failed on any error. On error it audits a failure, closes the page with
        /// false and disables MFA. On success it audits and closes with true. A cancelled run
        /// without error does neither.
        /// </summary>
        private void m_commitWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_step1.HasError = (null != e.Error);
            if (null != e.Error)
            {
                //Audit event
                AuditTrailHelper.LogEnableIdentityServicePlatformEvent(m_info.Name, true, e.Error.Message);

                if ((null != m_progress) && (null != m_progress.CloseAction))
                {
                    m_progress.CloseAction.Invoke(false);
                }
                AgentSettings.ZonelessMfaEnabled = false;

                // Cancellation gets the generic MFA failure message, InvalidOperationException
                // gets none because validation already reported it, and any other error is shown
                // with its details.
                if (e.Error is OperationCanceledException)
                {
                    MessageBox.ShowError(Resources.ERROR_MFA_CONFIG_FAIL);
                }
                else if (!(e.Error is InvalidOperationException))
                {
                    MessageBox.ShowError("Failed to enable service", e.Error);
                }
            }
            else if (!e.Cancelled)
            {
                //Audit event
                AuditTrailHelper.LogEnableIdentityServicePlatformEvent(m_info.Name, false, null);

                if ((null != m_progress) && (null != m_progress.CloseAction))
                {
                    m_progress.CloseAction.Invoke(true);
                }
            }
        }

        #region Save proxy settings
        /// <summary>
        /// The proxy URL is normalized and its credentials stored only when step 1 enables a proxy.
        /// The machine setting is written only when the proxy can be configured, so a disabled but
        /// configurable proxy writes an empty URL.
        /// </summary>
        void SaveProxyServerSetting()
        {
            string webProxyUrl = string.Empty;

            // Validate machine proxy and user credentials
            if (m_step1.ProxyEnabled)
            {
                webProxyUrl = m_step1.ProxyServer.PathFormatTest();
                m_step1.ProxyServer.SaveUserCredentials(webProxyUrl);
            }

            // Save machine proxy
            if (m_step1.CanProxyConfigure)
            {
                AgentSettings.WebProxyUrl = webProxyUrl;
            }
        }
        #endregion
    }
}
