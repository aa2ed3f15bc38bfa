namespace CustomUpdateUI
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Forms;
    using Zalmevik.Cloud.Mobile.ProxyClient;
    using Zalmevik.Cloud.Mobile.ProxyClient.Properties;
    using Action = System.Action;

    public partial class CustomUpdateUI : Form
    {
        private readonly AutoUpdateModel m_model;
        private bool m_canClose;

        /// <summary>
        /// Subscribes to the model for the life of the form. The bar starts at a fixed 50 and only
        /// jumps to 100 when an end state arrives, because no intermediate progress is reported.
        /// </summary>
        public CustomUpdateUI(AutoUpdateModel model)
        {
            InitializeComponent();
            m_model = model;
            m_model.UpdateStatusChanged += HandleUpdateStatusChanged;
            m_progressBar.Value = 50;

        }

        void HandleUpdateStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                // Status changes can be raised on the worker task started in UpdateStarting, so
                // the handler calls itself again on the UI thread.
                BeginInvoke(new Action(() => { HandleUpdateStatusChanged(sender, e); }));
                return;
            }

            if (!String.Equals(e.PropertyName, "UpdateStatus", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Idle and Error count as end states here too. A cancel or a failed check therefore
            // also closes the dialog and restarts the application.
            if (m_model.UpdateStatus == AutoUpdateModel.Status.UpdateFinished
                || m_model.UpdateStatus == AutoUpdateModel.Status.Error
                || m_model.UpdateStatus == AutoUpdateModel.Status.Idle)
            {
                m_progressBar.Value = 100;
                m_progressText.Text = String.Format(Resources.UPDATE_PROCESS_FORMAT, 100);
                // Must be set before Close, or FormClosing cancels the close.
                m_canClose = true;
                Close();

                if (m_model.UpdateStatus == AutoUpdateModel.Status.UpdateFinished)
                {
                    // It will not be called because when the update has finished, the application
                    // will restart, so this dialog will be destroyed.
                    MessageBox.Show(Resources.UPDATE_FINISH_MEG_SUCCESS,
                                    Resources.UPDATE_FINISH_MEG_TITLE,
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    MessageBox.Show(Resources.UPDATE_DISPLAY_FAIL_TO_APPLY_UPDATE, 
                                    Resources.UPDATE_FINISH_MEG_TITLE,
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                //NOTE::
                // In .NET 4.6 or later, update is restarted by the framework. 
                // In .NET 4.5 or earlier, it is the application's responsibility to restart the application.
                Process.Start(Application.ExecutablePath, "/restart");
                Application.Exit();
            }
        }

        /// <summary>
        /// The cancel button at top-right corner.
        /// Some updates may need the update dialog presented all the time, so disable operation here.
        /// The developer needs to make sure the updater work correctly.
        /// </summary>
        private void CustomUpdateUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every close, including Alt+F4, is refused until an end status has set m_canClose.
            if (!m_canClose)
            {
                e.Cancel = true;
            }
        }
    }
}
