/*
 * Runs cloud enrollment against a tenant URI behind a modal progress dialog, using two background
 * workers in sequence. Once the dialog is shown, a validation worker looks for a valid connector
 * for the tenant. If it succeeds, or if the user accepts an untrusted TLS certificate, an
 * enrollment worker calls ConfigClient.Enroll. Its completion handler sets DialogResult to OK or
 * Cancel, or shows an error, and then closes the dialog. Closing the form at any point requests
 * cancellation of whichever worker is still busy.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Client;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    /// <summary>
    /// The dialog for doing cloud enroll
    /// </summary>
    public partial class EnrollDialog : Form
    {
        private BackgroundWorker m_validateWorker;
        /// <summary>
        /// Created only when validation succeeds or the certificate warning is accepted, so it
        /// stays null if validation fails.
        /// </summary>
        private BackgroundWorker m_enrolleWorker;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tenant">Dz tenant</param>
        public EnrollDialog(Uri tenant)
        {
            CloudTenant = tenant;
            Application.EnableVisualStyles();
            InitializeComponent();
            // The progress bar uses the marquee style, so this speed only sets the animation rate;
            // no real progress is reported.
            m_progressBar.MarqueeAnimationSpeed = 100;
            // Validation starts on Shown rather than in the constructor, so the dialog is visible
            // before any completion handler can show a message box or call Close.
            this.Shown += (s, e) =>
            {
                m_validateWorker = new BackgroundWorker();
                m_validateWorker.WorkerSupportsCancellation = true;
                m_validateWorker.DoWork += ValidateWorker_DoWork;
                m_validateWorker.RunWorkerCompleted += ValidateWorkerCompleted;
                m_validateWorker.RunWorkerAsync(CloudTenant);
            };
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Requests cancellation but does not stop the form from closing; a worker that is
            // mid-call still finishes, and its completion handler runs afterwards.
            Cancel();
        }

        private void Cancel()
        {
            if (m_validateWorker != null && m_validateWorker.IsBusy)
            {
                m_validateWorker.CancelAsync();
            }
            if (m_enrolleWorker != null && m_enrolleWorker.IsBusy)
            {
                m_enrolleWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Get or set Dz tenant
        /// </summary>
        public Uri CloudTenant { get; set; }

        /// <summary>
        /// Whether to ignore Https error.
        /// </summary>
        public bool IgnoreHttpsError { get; set; }

        /// <summary>
        /// Background worker to do validate
        /// </summary>
        /// <param name="sender">Background worker</param>
        /// <param name="e">Doworkevent args</param>
        private void ValidateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            if (worker != m_validateWorker) return;

            Uri tenant = e.Argument as Uri;
            bool unTrusteCert;
            // The connector type and the tenant's original string are passed to GetValidConnector,
            // which also reports through unTrusteCert whether the certificate was untrusted.
            ConnectorType connType = MfaHelper.GetConnectorType(false);
            var validConn = ConfigClient.GetValidConnector(tenant.OriginalString, null, connType, out unTrusteCert);
            // Cancellation is checked only once the connector lookup has returned, so a cancel
            // during the call takes effect afterwards.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            // The untrusted-certificate case is raised before the null-connector check, so the
            // completion handler can offer the user an override.
            if (unTrusteCert) throw new UntrustedTlsException(tenant.DnsSafeHost);
            if (validConn == null)
            {
                throw new ZalmevikException(@"Cannot find a valid connector");
            }
        }

        /// <summary>
        /// Invoked when the validate worker completed.
        /// </summary>
        /// <param name="sender">Background worker</param>
        /// <param name="e">Runworkercompletedeventsargs</param>
        private void ValidateWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // None keeps the modal dialog open while the handler decides whether to close it
                // or to go on to enrollment.
                DialogResult = System.Windows.Forms.DialogResult.None;
                if (!e.Cancelled)
                {
                    if (e.Error != null)
                    {
                        if (e.Error is UntrustedTlsException)
                        {
                            if (MessageBox.ShowWarningQuestion(
                                string.Format(Properties.Resources.WARN_HTTPS_CERT_ERROR, e.Error.Message),
                                MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                            {
                                // Setting this flag makes EnrollWorker_DoWork pass true to
                                // ConfigClient.Enroll. Declining the warning falls through to the
                                // log, the error message and Close below.
                                IgnoreHttpsError = true;
                                m_enrolleWorker = new BackgroundWorker();
                                m_enrolleWorker.WorkerSupportsCancellation = true;
                                m_enrolleWorker.DoWork += EnrollWorker_DoWork;
                                m_enrolleWorker.RunWorkerCompleted += EnrollWorkerCompleted;
                                m_enrolleWorker.RunWorkerAsync(CloudTenant);
                                return;
                            }
                        }
                        else if (e.Error is OperationCanceledException)
                        {
                            DialogResult = System.Windows.Forms.DialogResult.Cancel;
                            Close();
                            return;
                        }

                        // Reached for any error other than cancellation, including a declined
                        // certificate warning or a missing connector.
                        Log.Error(@"Failed to do auto cloud config {0}", e.Error);
                        MessageBox.ShowError(Properties.Resources.ERROR_MFA_CONFIG_FAIL);
                        Close();
                    }
                    else
                    {
                        // A successful validation starts enrollment right away with the same
                        // tenant, leaving the dialog open.
                        m_enrolleWorker = new BackgroundWorker();
                        m_enrolleWorker.WorkerSupportsCancellation = true;
                        m_enrolleWorker.DoWork += EnrollWorker_DoWork;
                        m_enrolleWorker.RunWorkerCompleted += EnrollWorkerCompleted;
                        m_enrolleWorker.RunWorkerAsync(CloudTenant);
                        return;
                    }
                }
            }
            finally
            {
                if (m_validateWorker != null)
                {
                    // Runs on every path, including the ones that start enrollment and return
                    // early.
                    m_validateWorker.Dispose();
                }
            }
        }

        private void EnrollWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker) sender;
            if (worker != m_enrolleWorker) return;

            var token = new CancellationToken(worker);
            // Cancellation is checked once, before the call; after that, Enroll runs to completion
            // even if the dialog is closed.
            token.ThrowIfCancellationRequested();
            // The result is cast to bool in EnrollWorkerCompleted, so Enroll's return value must
            // box as a bool.
            e.Result = ConfigClient.Enroll(e.Argument as Uri, IgnoreHttpsError);
        }

        private void EnrollWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                DialogResult = System.Windows.Forms.DialogResult.None;
                if (e.Error != null && e.Error is OperationCanceledException)
                {
                    DialogResult = System.Windows.Forms.DialogResult.Cancel;
                }
                else if (!e.Cancelled && (e.Error != null || !(bool)e.Result))
                {
                    MessageBox.ShowError(Properties.Resources.ERROR_MFA_CONFIG_FAIL);
                    Log.Error(@"Failed to do auto cloud config {0}", e.Error);
                }
                else
                {
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                }
                // Every outcome closes the dialog, and the DialogResult set above tells the caller
                // whether enrollment succeeded.
                Close();
            }
            finally
            {
                if (m_enrolleWorker != null)
                {
                    m_enrolleWorker.Dispose();
                }
            }
        }
    }
}
