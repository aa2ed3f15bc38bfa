/*
 * Runs the settings dialog: it creates the proxy settings, proxy controller and log settings
 * models, routes their message and confirm events to message boxes, and picks which configuration
 * pages to show. The inner Model combines the change flags of the two settings models, and the
 * binding source uses that combined flag to enable the Apply button. On load the form retrieves
 * settings, wraps each page in a tab, removes the pages that are not visible and starts status
 * polling. Apply validates both settings models, then commits them and restarts the service
 * through the pages when the proxy settings ask for it. Closing lets every page object, offers to
 * apply unsaved changes and cancels the controller's pending work. Static helpers write and read
 * the SchUseStrongCrypto value under the 64-bit and 32-bit (Wow6432Node) .NET Framework registry
 * views.
 */
namespace Zalmevik.Cloud.Mobile
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Zalmevik.Garratia.Windows;
    using Zalmevik.Cloud.Mobile.Model;
    using Zalmevik.Cloud.Mobile.Properties;
    using Zalmevik.Cloud.Mobile.ProxyClient;
    using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

    public class MainForm : BaseForm
    {
        /// <summary>
        /// Paths relative to HKEY_LOCAL_MACHINE; callers put the hive prefix in front of them.
        /// </summary>
        public static string REGKEY_STRONG_ENCRYPTION_64 = "SOFTWARE\\Microsoft\\.NetFramework\\v4.0.30319";

        public static string REGKEY_STRONG_ENCRYPTION_32 = "SOFTWARE\\Wow6432Node\\Microsoft\\.NetFramework\\v4.0.30319";

        public static string REGVAL_STRONG_ENCRYPTION = "SchUseStrongCrypto";

        private readonly Model m_model;

        private readonly LogSettings m_logSettingsModel;

        private readonly ConfigPageBase[] m_pages;

        private readonly ProxyController m_proxyControllerModel;

        private readonly ProxySettings m_proxySettingsModel;

        /// <summary>
        /// Set by ApplyChanges before the commit and read only after ApplyChanges returns true, to
        /// decide whether the pages restart the service.
        /// </summary>
        private bool m_checkRestart;

        /// <summary>
        /// Set only after an apply-and-close succeeds, so the second Close call skips the page
        /// checks and the unsaved-changes prompt.
        /// </summary>
        private bool m_isClosingReady;

        private IContainer components;

        private Button m_applyButton;

        private Button m_closeButton;

        private TabControl m_tabControl;

        private TabPage tabPage1;

        private TabPage tabPage2;

        private BindingSource m_bindingSource;

        private Button m_aboutButton;

        internal MainForm()
        {
            this.InitializeComponent();

            this.m_proxySettingsModel = new ProxySettings();
            this.m_proxySettingsModel.MessagePrompt += ModelMessagePrompt;
            this.m_proxySettingsModel.ConfirmPrompt += ModelConfirmPrompt;

            // Receives the synchronization context that is current on the thread that constructs
            // the form.
            this.m_proxyControllerModel = new ProxyController(SynchronizationContext.Current);
            this.m_proxyControllerModel.MessagePrompt += ModelMessagePrompt;
            this.m_proxyControllerModel.ConfirmPrompt += ModelConfirmPrompt;

            this.m_logSettingsModel = new LogSettings();
            this.m_logSettingsModel.MessagePrompt += ModelMessagePrompt;
            this.m_logSettingsModel.ConfirmPrompt += ModelConfirmPrompt;

            var configPageList = new List<ConfigPageBase>();
            bool isGpModeDisabled = Zalmevik.Cloud.iOS.Proxy.iOSSettings.GpMode == Zalmevik.Cloud.Core.Interfaces.GpMode.Disabled.ToString();
            bool isOuFilterMode = Zalmevik.Cloud.iOS.Proxy.iOSSettings.OuManagementMode == Zalmevik.Cloud.Core.Interfaces.OuManagementMode.AdOuManagement.ToString();
            bool shouldShowMobileSettings = Zalmevik.Cloud.iOS.Proxy.iOSSettings.MustShowMobileSettings;

            configPageList.Add(new ConfigStatus(this.m_proxyControllerModel, this.m_proxySettingsModel));
            configPageList.Add(new ConfigProxy(this.m_proxyControllerModel, this.m_proxySettingsModel));
            // The iOS page appears if mobile settings are forced on, or if the setup is
            // AD-integrated, GP mode is not "Disabled" and OU management is AdOuManagement. For
            // example, an AD-integrated setup with GpMode "Disabled" shows the page only when
            // MustShowMobileSettings is true.
            if (shouldShowMobileSettings || (Configuration.IsADIntegrated && !isGpModeDisabled && isOuFilterMode))
            {
                configPageList.Add(new ConfigIos(this.m_proxySettingsModel));
            }

            // The pages stay in this order (status, proxy, then iOS if present) for tab creation,
            // closing checks and service restarts.
            this.m_pages = configPageList.ToArray();

            // Initialize main form
            this.m_model = new Model(this.m_proxySettingsModel, this.m_logSettingsModel);
            // The Apply button's Enabled binding reads Model.HasChanged through this source.
            this.m_bindingSource.DataSource = this.m_model;
        }

        #region Public Method

        /// <summary>
        /// Passing true writes 1 to both registry views, and Registry.SetValue creates the keys if
        /// they are missing. Passing false deletes the value from each key that exists; a missing
        /// key is skipped, and the exception DeleteValue throws for an absent value is swallowed.
        /// Both paths need write access to HKEY_LOCAL_MACHINE.
        /// </summary>
        public static void SetStrongEncryptionFlagInRegistry(bool flagVal)
        {
            if (flagVal)
            {
                Registry.SetValue("HKEY_LOCAL_MACHINE\\" + REGKEY_STRONG_ENCRYPTION_64, REGVAL_STRONG_ENCRYPTION, 1);
                Registry.SetValue("HKEY_LOCAL_MACHINE\\" + REGKEY_STRONG_ENCRYPTION_32, REGVAL_STRONG_ENCRYPTION, 1);
                return;
            }

            using (RegistryKey key64 = Registry.LocalMachine.OpenSubKey(REGKEY_STRONG_ENCRYPTION_64, true))
            {
                if (key64 != null)
                {
                    try
                    {
                        key64.DeleteValue(REGVAL_STRONG_ENCRYPTION);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            using (RegistryKey key32 = Registry.LocalMachine.OpenSubKey(REGKEY_STRONG_ENCRYPTION_32, true))
            {
                if (key32 != null)
                {
                    try
                    {
                        key32.DeleteValue(REGVAL_STRONG_ENCRYPTION);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the 64-bit view and treats a missing key or value as 0, i.e. off.
        /// </summary>
        public static bool GetStrongEncryptionFlagFromRegistry()
        {
            // A stored value that is not an int also reads as off, because the `as int?` cast
            // yields null.
            return (Registry.GetValue("HKEY_LOCAL_MACHINE\\" + REGKEY_STRONG_ENCRYPTION_64, REGVAL_STRONG_ENCRYPTION, 0) as int?) == 1;
        }

        #endregion

        #region Override

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Settings are retrieved before the tabs are built, so the visibility check below runs
            // on loaded data.
            this.m_proxySettingsModel.RetrieveData(true);

            // Add sub page to tab control
            this.m_tabControl.TabPages.Clear();
            foreach (ConfigPageBase page in this.m_pages)
            {
                page.Dock = DockStyle.Fill;
                var tabPage = new TabPage
                {
                    Padding = new Padding(9),
                    Text = page.Title
                };
                tabPage.Controls.Add(page);
                // The tabs whose page reports not visible are removed next. The query is copied to
                // a list first so that removal does not change the collection being enumerated.
                this.m_tabControl.TabPages.Add(tabPage);
            }

            // Remove invisible sub pages.
            this.m_tabControl.TabPages.OfType<TabPage>()
                .Select(tabPage => new { tabPage, page = tabPage.Controls[0] as ConfigPageBase })
                .Where(a => a.page == null || !a.page.IsVisible).Select(a => a.tabPage).ToList()
                .ForEach(p => this.m_tabControl.TabPages.Remove(p));

            // Polling starts only after the tabs exist; OnClosing stops it through
            // CancelPollStatus.
            this.m_proxyControllerModel.StartPollStatus();
        }

        /// <summary>
        /// When the user closes the form, every page can veto. If data changed and the user answers
        /// Yes, the close is cancelled and an asynchronous apply runs. If the apply succeeds, that
        /// code closes the form again with m_isClosingReady set. A No answer closes the form
        /// without saving, and a failed apply leaves it open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Close form by user
            if (!this.m_isClosingReady)
            {
                // The loop does not break, so every page's OnClosing runs even after one page
                // refuses.
                foreach (ConfigPageBase page in this.m_pages)
                {
                    if (!page.OnClosing())
                    {
                        e.Cancel = true;
                    }
                }

                // Check changed data
                if (!e.Cancel && this.m_model.HasChanged
                    && DialogResult.Yes == MessageBox.ShowWarningQuestion(Resx.GetString(() => Resources.CONFIRM_APPLY_CHANGES)))
                {
                    // The close must be cancelled here because ApplyChanges is asynchronous;
                    // ApplyChangesAndClose calls Close again only when the apply succeeds.
                    e.Cancel = true;
                    this.ApplyChangesAndClose();
                }
            }

            // Confirm close
            if (!e.Cancel)
            {
                // The controller's work is cancelled only when the close actually goes ahead.
                this.m_proxyControllerModel.CancelStartOrStopService();
                this.m_proxyControllerModel.CancelPollStatus();
            }

            base.OnClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private async void ApplyChangesAndClose()
        {
            if (await this.ApplyChanges())
            {
                if (this.m_checkRestart)
                {
                    this.RestartProxyServer();
                }

                this.m_isClosingReady = true;
                this.Close();
            }
        }

        /// <summary>
        /// Message types other than the three listed show nothing.
        /// </summary>
        private static void ModelMessagePrompt(object sender, MessagePromptEventArgs e)
        {
            switch (e.Type)
            {
                case MessagePromptEventArgs.MessageType.Information:
                    MessageBox.ShowInformation(e.Message);
                    break;
                case MessagePromptEventArgs.MessageType.Warning:
                    MessageBox.ShowWarning(e.Message);
                    break;
                case MessagePromptEventArgs.MessageType.Error:
                    MessageBox.ShowError(e.Message);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The result starts at No, so an unknown confirm type, or any answer other than Yes, sets
        /// Cancel on the event.
        /// </summary>
        private static void ModelConfirmPrompt(object sender, ConfirmPromptEventArgs e)
        {
            var result = DialogResult.No;
            switch (e.Type)
            {
                case ConfirmPromptEventArgs.ConfirmType.Warning:
                    result = MessageBox.ShowWarningQuestion(e.Message);
                    break;
                case ConfirmPromptEventArgs.ConfirmType.Question:
                    result = MessageBox.ShowQuestion(e.Message);
                    break;
                default:
                    break;
            }

            if (result != DialogResult.Yes)
            {
                e.Cancel = true;
            }
        }

        #endregion

        #region Event Handler

        private void AboutButtonClick(object sender, EventArgs e)
        {
            using (var aboutDialog = new AboutDialog(this.Text))
            {
                aboutDialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// The restart runs only when the apply succeeded and the proxy settings reported that a
        /// restart is needed.
        /// </summary>
        private async void ApplyButtonClick(object sender, EventArgs e)
        {
            if (await this.ApplyChanges() && this.m_checkRestart)
            {
                this.RestartProxyServer();
            }
        }

        private void CloseButtonClick(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Both models are validated before either one is committed. The proxy settings commit
        /// first; if their commit fails, the log settings are not committed. If the log commit
        /// fails, the proxy settings are already saved and the method still returns false.
        /// </summary>
        private async Task<bool> ApplyChanges()
        {
            // Validate Data
            if (!this.m_proxySettingsModel.Validate())
            {
                return false;
            }

            if (!this.m_logSettingsModel.Validate())
            {
                return false;
            }

            // Save Data
            this.m_checkRestart = this.m_proxySettingsModel.CheckRestart();
            if (!await this.m_proxySettingsModel.Commit())
            {
                return false;
            }

            if (!this.m_logSettingsModel.Commit())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each page decides what its own RestartService does.
        /// </summary>
        private void RestartProxyServer()
        {
            foreach (ConfigPageBase page in this.m_pages)
            {
                page.RestartService();
            }
        }

        /// <summary>
        /// The Apply button's Enabled is bound one way to HasChanged and is never written back. The
        /// Close button is the dialog's Cancel button. tabPage1 and tabPage2 are placeholders that
        /// OnLoad clears.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(MainForm));
            this.m_applyButton = new Button();
            this.m_bindingSource = new BindingSource(this.components);
            this.m_closeButton = new Button();
            this.m_tabControl = new TabControl();
            this.tabPage1 = new TabPage();
            this.tabPage2 = new TabPage();
            this.m_aboutButton = new Button();
            ((ISupportInitialize)this.m_bindingSource).BeginInit();
            this.m_tabControl.SuspendLayout();
            this.SuspendLayout();

            // m_applyButton
            resources.ApplyResources(this.m_applyButton, "m_applyButton");
            this.m_applyButton.DataBindings.Add(new Binding("Enabled", this.m_bindingSource, "HasChanged", true, DataSourceUpdateMode.Never));
            this.m_applyButton.Name = "m_applyButton";
            this.m_applyButton.UseVisualStyleBackColor = true;
            this.m_applyButton.Click += this.ApplyButtonClick;

            // m_closeButton
            resources.ApplyResources(this.m_closeButton, "m_closeButton");
            this.m_closeButton.DialogResult = DialogResult.Cancel;
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.UseVisualStyleBackColor = true;
            this.m_closeButton.Click += this.CloseButtonClick;

            // m_tabControl
            resources.ApplyResources(this.m_tabControl, "m_tabControl");
            this.m_tabControl.Controls.Add(this.tabPage1);
            this.m_tabControl.Controls.Add(this.tabPage2);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;

            // tabPage1
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;

            // tabPage2
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;

            // m_aboutButton
            resources.ApplyResources(this.m_aboutButton, "m_aboutButton");
            this.m_aboutButton.Name = "m_aboutButton";
            this.m_aboutButton.UseVisualStyleBackColor = true;
            this.m_aboutButton.Click += this.AboutButtonClick;

            // MainForm
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_tabControl);
            this.Controls.Add(this.m_aboutButton);
            this.Controls.Add(this.m_applyButton);
            this.Controls.Add(this.m_closeButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            ((ISupportInitialize)this.m_bindingSource).EndInit();
            this.m_tabControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Inner Class

        /// <summary>
        /// Exposes one HasChanged flag for binding, built from both settings models, and raises a
        /// notification for it whenever either model reports a change-flag update.
        /// </summary>
        private class Model : ViewModel
        {
            private readonly LogSettings m_logSettingsModel;

            private readonly ProxySettings m_proxySettingsModel;

            public Model(ProxySettings proxySettingsModel, LogSettings logSettingsModel)
            {
                this.m_proxySettingsModel = proxySettingsModel;
                this.m_proxySettingsModel.PropertyChanged += this.DataChanged;

                this.m_logSettingsModel = logSettingsModel;
                this.m_logSettingsModel.PropertyChanged += this.DataChanged;
            }

            /// <summary>
            /// True if the proxy settings have cloud or registry changes, or the log settings have
            /// registry changes.
            /// </summary>
            public bool HasChanged
            {
                get
                {
                    return this.m_proxySettingsModel.HasCloudSettingsChanged
                        || this.m_proxySettingsModel.HasRegistrySettingsChanged
                        || this.m_logSettingsModel.HasRegistrySettingsChanged;
                }
            }

            /// <summary>
            /// Only the two change-flag property names are passed on, under the name HasChanged.
            /// The local value starts false on every call and is discarded afterwards.
            /// </summary>
            private void DataChanged(object sender, PropertyChangedEventArgs e)
            {
                var result = false;
                switch (e.PropertyName)
                {
                    case "HasRegistrySettingsChanged":
                    case "HasCloudSettingsChanged":
                        this.ChangeProperty(ref result, true, "HasChanged");
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion
    }
}
