/*
 * Builds a ConfigProxyModel from the controller and settings and makes it the binding source's
 * data source, so most fields read and write the model through the designer's bindings. The
 * handlers here cover what bindings can't: the registration wizard, service start, stop and
 * restart, the credentials and schedule dialogs, and the strong-encryption registry flag. A
 * FileSystemWatcher on the log file's directory keeps the View log button's Enabled state current,
 * and at most one log viewer window is kept open at a time. Text-box handlers and OnClosing turn
 * empty numeric fields back into parseable values.
 */
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Mobile.Model;
using Zalmevik.Cloud.Mobile.Properties;
using Zalmevik.Cloud.Mobile.View;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using SetupWizard = Zalmevik.Cloud.Mobile.Model.SetupWizard;
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Win32;

namespace Zalmevik.Cloud.Mobile
{
    internal partial class ConfigProxy : ConfigPageBase
    {
        readonly ConfigProxyModel m_model;
        readonly FileSystemWatcher m_watcher;
        /// <summary>
        /// Null while no log window is open; ViewLogButtonClick creates it and
        /// ViewLogFormFormClosed clears it.
        /// </summary>
        ViewLogForm m_viewLogForm;

        public ConfigProxy(ProxyController controller, ProxySettings settings)
        {
            // Must run first: it creates the controls and the binding source that the next lines
            // use.
            InitializeComponent();
            m_model = new ConfigProxyModel(controller, settings);
            m_bindingSource.DataSource = m_model;

            m_viewLogButton.Enabled = m_model.CanViewLog;

            // watch for file existence changes, enable and disable the "View log file..." menu accordingly
            var filePath = m_model.GetLogFilePath();
            m_watcher = new FileSystemWatcher();
            // Raises the watcher's events on this control's UI thread, so FileSystemWatcherChanged
            // can touch m_viewLogButton directly.
            m_watcher.SynchronizingObject = this;
            // Only file name changes are reported, so Created, Deleted and Renamed fire but
            // content writes to the log do not.
            m_watcher.NotifyFilter = NotifyFilters.FileName;
            m_watcher.Created += FileSystemWatcherChanged;
            m_watcher.Deleted += FileSystemWatcherChanged;
            m_watcher.Renamed += FileSystemWatcherChanged;
            // The watcher is pointed at the directory rather than the file, so the log can be seen
            // appearing after a delete; events for other files are filtered out in the handler.
            m_watcher.Path = Path.GetDirectoryName(filePath); // monitor directory
            m_watcher.EnableRaisingEvents = true;

            // AD-related options are only valid for AD integrated proxies
            var isADIntegrated = Configuration.IsADIntegrated;
            m_checkUserIntervalDesc.Visible = isADIntegrated;
            m_checkUserIntervalPanel.Visible = isADIntegrated;
            m_checkUserIntervalLabel.Visible = isADIntegrated;

            // Read the "Enable strong encryption" state from the system registry
            m_cbEnableStrongEncryption.Checked = ((Registry.GetValue("HKEY_LOCAL_MACHINE\\" + MainForm.REGKEY_STRONG_ENCRYPTION_64, MainForm.REGVAL_STRONG_ENCRYPTION, 0) as int?) == 1);

            // The watcher is not in the designer's components container, so it is released through
            // this handler instead of Dispose(bool).
            Disposed += ConfigProxyDisposed;
        }

        /// <summary>
        /// Event handler for Register/Re-register button
        /// </summary>
        void RegisterButtonClick(object sender, EventArgs e)
        {
            // Only ServerNotOperationalException is caught and shown; any other exception from the
            // wizard propagates to the caller.
            try
            {
                ISetupWizardModel setupWizardModel = new SetupWizard { ReRegister = true };
                setupWizardModel.Initialize();
                using (ISetupWizardView setupWizardView = UI.CreateWizard<Zalmevik.Cloud.Mobile.View.SetupWizard>())
                {
                    setupWizardView.Model = setupWizardModel;
                    setupWizardView.Run();

                    // Settings are reloaded only after a successful run; a cancelled or failed
                    // wizard leaves the model as it was.
                    if (setupWizardModel.Success)
                    {
                        // reload new settings
                        m_model.RetrieveSettings();
                        // reload the proxy web proxy settings
                        m_model.RetrieveWebProxySettings();
                    }
                }
            }
            catch (ServerNotOperationalException ex)
            {
                MessageBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Event handler for Start Service button
        /// </summary>
        void StartServiceButtonClick(object sender, EventArgs e)
        {
            m_model.StartService();
        }

        /// <summary>
        /// Event handler for Stop Service button
        /// </summary>
        void StopServiceButtonClick(object sender, EventArgs e)
        {
            m_model.StopService();
        }

        public override void RestartService()
        {
            // Returns without asking anything when the service isn't in a stoppable state.
            if (!m_model.CanStopService)
            {
                return;
            }

            if (MessageBox.ShowQuestion(Resx.GetString(() => Resources.MSG_PROXY_RESTART)) == DialogResult.Yes)
            {
                // Runs off the UI thread so the polling sleeps don't freeze the window. It stops
                // the service, then checks CanStartService every 200 ms up to 300 times (about 60
                // seconds). It starts the service once when it becomes startable and otherwise
                // gives up without a message.
                Task.Factory.StartNew(() =>
                {
                    var countDown = 300;
                    m_model.StopService();
                    do
                    {
                        Thread.Sleep(200);
                        if (m_model.CanStartService)
                        {
                            m_model.StartService();
                            break;
                        }
                        countDown--;
                    } while (countDown != 0);
                });
            }
        }

        void ConfigProxyDisposed(object sender, EventArgs e)
        {
            if (m_watcher != null)
            {
                // Events are turned off before disposing so no further callbacks reach this
                // control.
                m_watcher.EnableRaisingEvents = false;
                m_watcher.Dispose();
            }
        }

        void FileSystemWatcherChanged(object sender, FileSystemEventArgs e)
        {
            // A queued watcher event can still arrive after the page has been torn down.
            if (m_viewLogButton.IsDisposed)
            {
                return;
            }

            var filePath = m_model.GetLogFilePath();
            // A rename counts if the log was renamed away (old path matches) or renamed into place
            // (new path matches). Paths are compared case-insensitively.
            if (e.ChangeType == WatcherChangeTypes.Renamed)
            {
                // changed by a file rename
                var file = e as RenamedEventArgs;

                // ignore if neither old file name or new file name does not refer to the proxy log file
                if (!string.Equals(file.OldFullPath, filePath, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(file.FullPath, filePath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            else if (!string.Equals(e.FullPath, filePath, StringComparison.OrdinalIgnoreCase)) // ignore other files
            {
                return;
            }

            // Asks the model again instead of deriving the state from the change type, so the
            // result reflects the file's current state.
            m_viewLogButton.Enabled = m_model.CanViewLog;
        }

        void ViewLogButtonClick(object sender, EventArgs e)
        {
            // Opening the viewer checks the file again, because the button state may lag behind
            // the file system.
            if (null == m_viewLogForm)
            {
                var filePath = m_model.GetLogFilePath();

                // double-check the log file existence
                if (!new FileInfo(filePath).Exists)
                {
                    MessageBox.ShowError(Resx.FormatString(() => Resources.ERROR_FILE_NOT_FOUND, filePath));
                    return;
                }

                m_viewLogForm = new ViewLogForm(filePath, Resx.FormatString(() => Resources.TITLE_VIEW_PROXY_LOG, filePath));
                m_viewLogForm.FormClosed += ViewLogFormFormClosed;
                m_viewLogForm.Show();
            }
            else
            {
                // A second click reuses the open window, restoring it if minimized and bringing it
                // to the front.
                if (m_viewLogForm.WindowState == FormWindowState.Minimized)
                {
                    m_viewLogForm.WindowState = FormWindowState.Normal;
                }
                m_viewLogForm.Activate();
            }
        }

        void ViewLogFormFormClosed(object sender, FormClosedEventArgs e)
        {
            // Disposes and clears the form so the next click opens a fresh viewer.
            m_viewLogForm.Dispose();
            m_viewLogForm = null;
        }

        void NumericalFieldKeyPress(object sender, KeyPressEventArgs e)
        {
            // only accept a numeric or backspace or delete
            if (!char.IsNumber(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        void NumericalFieldLeave(object sender, EventArgs e)
        {
            // Whitespace-only text counts as empty, and an empty field becomes "0" so the bound
            // interval gets a number.
            if (string.IsNullOrEmpty(m_updateInterval.Text.Trim()))
            {
                m_updateInterval.Text = "0";
            }
        }

        void CheckUserNumericalFieldLeave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(m_checkUserInterval.Text.Trim()))
            {
                m_checkUserInterval.Text = "0";
            }
        }

        void CheckPortLeave(object sender, EventArgs e)
        {
            // An empty port box is refilled from Value, the last committed number. For example, a
            // cleared "8080" shows 8080 again after leaving the field.
            if (string.IsNullOrEmpty(m_port.Text.Trim()))
            {
                m_port.Text = m_port.Value.ToString();
            }
        }

        void EscapeKeyPress(object sender, KeyPressEventArgs e)
        {
            // Prohibit user from inputting invalid chars that cannot be casted to int
            if ((e.KeyChar == '-') || (e.KeyChar == '.') || (e.KeyChar == ','))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the same empty-field fallbacks as the Leave handlers, in case the page closes
        /// while a field still has focus. It always returns true, so closing is never cancelled.
        /// </summary>
        public override bool OnClosing()
        {
            if (string.IsNullOrEmpty(m_port.Text.Trim()))
            {
                m_port.Text = m_port.Value.ToString();
            }

            if (string.IsNullOrEmpty(m_updateInterval.Text.Trim()))
            {
                m_updateInterval.Text = "0";
            }

            if (string.IsNullOrEmpty(m_checkUserInterval.Text.Trim()))
            {
                m_checkUserInterval.Text = "0";
            }

            return true;
        }

        void m_credentials_Click(object sender, EventArgs e)
        {
            using (var dialog = new ProxyAuthenticationDialog()) {
                dialog.UserName = m_model.WebProxyUsername;
                dialog.Password = m_model.WebProxyPassword;
                // The model's credentials change only on OK; Cancel keeps the stored username and
                // password.
                if (dialog.ShowDialog() == DialogResult.OK) {
                    m_model.WebProxyUsername = dialog.UserName;
                    m_model.WebProxyPassword = dialog.Password;
                }
            }
        }

        void m_schedule_Click(object sender, EventArgs e)
        {
            using (var dialog = new AutoUpdateScheduleDialog()) {
                // No stored schedule keeps the dialog's default selection.
                if (m_model.AutoUpdateSchedule != null) {
                    dialog.Data = m_model.AutoUpdateSchedule;
                }
                // The schedule is written back only on OK.
                if (dialog.ShowDialog() == DialogResult.OK) {
                    m_model.AutoUpdateSchedule = dialog.Data;
                }
            }
        }

        /// <summary>
        ///  A handler for the strong encryption checkbox checked state change event.
        /// </summary>
        private void m_cbEnableStrongEncryption_CheckedChanged(object sender, EventArgs e)
        {
            // Enable or disable strong encryption of key
            MainForm.SetStrongEncryptionFlagInRegistry(m_cbEnableStrongEncryption.Checked);
        }
    }
}
