/*
 * A WinForms configuration page that lets the user switch logging on or off, pick a log folder and
 * open today's log files in viewer windows. A ConfigGeneralModel built from the passed settings is
 * the binding source, and its property changes re-check which view buttons are enabled and restart
 * a FileSystemWatcher on the log folder. The watcher's file create, delete and rename events run
 * the same enable check, so the buttons follow files appearing in or leaving the folder. Each view
 * button resolves today's file name, then opens one viewer per log kind or brings the already open
 * one forward.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Zalmevik;
using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Mobile.Model;
using Zalmevik.Cloud.Mobile.ProxyClient;
using Zalmevik.Cloud.Mobile.Properties;

namespace Zalmevik.Cloud.Mobile
{
    internal class ConfigGeneral: ConfigPageBase
    {
        #region Constants
        /// <summary>
        /// File name patterns whose {0} is filled with GetTodayString's stamp; they contain no
        /// wildcards, so GetFiles matches only the exact name.
        /// </summary>
        private const string PROXY_UI_LOG_FILE_FORMAT = "zalmevikcloud_proxyui_{0}.log";
        private const string ADUC_LOG_FILE_FORMAT     = "zalmevikcloud_aduc_{0}.log";
        private const string GPOE_LOG_FILE_FORMAT     = "Cloud_GpConsole_{0}.log";
        #endregion

        #region Private data members
        private readonly ConfigGeneralModel m_model;
        /// <summary>
        /// Viewer windows, one per log kind; each is null while no viewer of that kind is open and
        /// is reset to null by its FormClosed handler.
        /// </summary>
        private ViewLogForm m_viewProxyUILogForm;
        private ViewLogForm m_viewADUCLogForm;
        private ViewLogForm m_viewGPOELogForm;
        /// <summary>
        /// Replaced on every LogFolderPath change, and left null when the path is empty or the
        /// folder cannot be created.
        /// </summary>
        private FileSystemWatcher m_watcher = null;
        #endregion

        #region Constructor
        public ConfigGeneral(ProxySettings settings, LogSettings logSettings)
        {
            InitializeComponent();

            // The model is bound before PropertyChanged is subscribed, and the buttons and watcher
            // are then set up once by hand, since no change event fires for the initial values.
            m_model = new ConfigGeneralModel(settings, logSettings);
            m_bindingSource.DataSource = m_model;
            m_model.PropertyChanged += ModelPropertyChanged;
            UpdateLogButtonsEnabled();
            StartFileSystemWatcher();
            
            // Visibility depends only on the AD flag, while Enabled is driven separately by
            // UpdateLogButtonsEnabled, so a hidden button can still be enabled.
            bool isADModule = Configuration.IsADIntegrated;
            m_logSettingsViewADUCLogButton.Visible = isADModule;
            m_logSettingsViewGPOELogButton.Visible = isADModule;
            m_logDescriptionLabel.Visible = isADModule;
            m_logDescriptionProxyUIOnlyLabel.Visible = !isADModule;

            // Stops the watcher when the page is disposed so no further folder events reach this
            // control.
            Disposed += ConfigGeneralDisposed;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Disposes any previous watcher first, so at most one watcher exists; returns with no
        /// watcher if the path is empty, or if the folder is missing and creating it throws.
        /// </summary>
        private void StartFileSystemWatcher()
        {
            if (m_watcher != null)
            {
                m_watcher.EnableRaisingEvents = false;
                m_watcher.Dispose();
                m_watcher = null;
            }

            if (string.IsNullOrEmpty(m_model.LogFolderPath))
            {
                return;
            }

            if (!Directory.Exists(m_model.LogFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(m_model.LogFolderPath);
                }
                catch
                {
                    return;
                }
            }

            m_watcher = new FileSystemWatcher();
            // Marshals the watcher's events onto this control's UI thread, so the handler can
            // safely set button states.
            m_watcher.SynchronizingObject = this;

            // Only file name changes are reported (create, delete, rename); writes to an existing
            // log do not trigger a re-check.
            m_watcher.NotifyFilter = NotifyFilters.FileName;
            m_watcher.Created += FileSystemWatcherChanged;
            m_watcher.Deleted += FileSystemWatcherChanged;
            m_watcher.Renamed += FileSystemWatcherChanged;

            m_watcher.Path = m_model.LogFolderPath;
            m_watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Property names are compared as literal strings and must match the model's exact names,
        /// or the page silently stops reacting.
        /// </summary>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsLogEnabled":
                    UpdateLogButtonsEnabled();
                    break;
                case "LogFolderPath":
                    UpdateLogButtonsEnabled();
                    StartFileSystemWatcher();
                    break;
            }
        }

        private void ConfigGeneralDisposed(object sender, EventArgs e)
        {
            if (m_watcher != null)
            {
                m_watcher.EnableRaisingEvents = false;
                m_watcher.Dispose();
            }
        }

        /// <summary>
        /// Events can already be queued on the UI thread when the control is disposed, so the
        /// IsDisposed check avoids touching disposed buttons.
        /// </summary>
        private void FileSystemWatcherChanged(object sender, FileSystemEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            UpdateLogButtonsEnabled();
        }

        private void UpdateLogButtonsEnabled()
        {
            // di is null when logging is off or the folder does not exist, and then all three
            // buttons are disabled.
            var di = m_model.IsLogEnabled && Directory.Exists(m_model.LogFolderPath) ? new DirectoryInfo(m_model.LogFolderPath) : null;
            // Computed once so all three checks use the same stamp.
            string today = this.GetTodayString();

            m_logSettingsViewLogButton.Enabled = di != null && di.GetFiles(string.Format(PROXY_UI_LOG_FILE_FORMAT, today)).Any();
            m_logSettingsViewADUCLogButton.Enabled = di != null && di.GetFiles(string.Format(ADUC_LOG_FILE_FORMAT, today)).Any();
            m_logSettingsViewGPOELogButton.Enabled = di != null && di.GetFiles(string.Format(GPOE_LOG_FILE_FORMAT, today)).Any();
        }
        #endregion

        #region ConfigPageBase overrides
        public override string Title
        {
            get
            {
                return m_model.Title;
            }
            // The setter ignores its value, so the Title = "General" assignment in
            // InitializeComponent has no effect and the title always comes from the model.
            set { }
        }
        #endregion

        #region Event handlers
        private void LogSettingsBrowseButtonClick(object sender, EventArgs e)
        {
            m_model.BrowseLogFolderPath(this);
        }

        /// <summary>
        /// Returns null silently when no folder is set, or after showing an error when today's file
        /// is missing, which can happen if it was removed after the button was enabled; otherwise
        /// it returns the full path.
        /// </summary>
        private string GetFilePath(string fileFormat)
        {
            if (string.IsNullOrEmpty(m_model.LogFolderPath))
            {
                return null;
            }

            var fullPath = Path.Combine(m_model.LogFolderPath, string.Format(fileFormat, GetTodayString()));
            var fileInfo = new FileInfo(fullPath);
            if (!fileInfo.Exists)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Resx.FormatString(() => Resources.ERROR_FILE_NOT_FOUND, fullPath));
                return null;
            }

            return fileInfo.FullName;
        }

        private void ViewLogButtonClick(object sender, EventArgs e)
        {
            var filePath = GetFilePath(PROXY_UI_LOG_FILE_FORMAT);
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            // Keeps a single viewer per log kind: a second click reuses the open window instead of
            // creating another.
            if (m_viewProxyUILogForm == null)
            {
                m_viewProxyUILogForm = new ViewLogForm(filePath, Resx.FormatString(() => Resources.TITLE_VIEW_PROXYUI_LOG, filePath));
                // Disposing and clearing the field on close lets the next click build a fresh
                // viewer.
                m_viewProxyUILogForm.FormClosed += (o, args) =>
                {
                    m_viewProxyUILogForm.Dispose();
                    m_viewProxyUILogForm = null;
                };
                m_viewProxyUILogForm.Show();
            }
            else
            {
                // A minimized window is restored first so that activating it actually shows it to
                // the user.
                if (m_viewProxyUILogForm.WindowState == FormWindowState.Minimized)
                {
                    m_viewProxyUILogForm.WindowState = FormWindowState.Normal;
                }
                m_viewProxyUILogForm.Activate();
            }
        }

        /// <summary>
        /// Same single-viewer pattern as the proxy UI log, using the ADUC file pattern, field and
        /// title.
        /// </summary>
        private void ViewADUCLogButtonClick(object sender, EventArgs e)
        {
            var filePath = GetFilePath(ADUC_LOG_FILE_FORMAT);
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            if (m_viewADUCLogForm == null)
            {
                m_viewADUCLogForm = new ViewLogForm(filePath, Resx.FormatString(() => Resources.TITLE_VIEW_ADUC_LOG, filePath));
                m_viewADUCLogForm.FormClosed += (o, args) =>
                {
                    m_viewADUCLogForm.Dispose();
                    m_viewADUCLogForm = null;
                };
                m_viewADUCLogForm.Show();
            }
            else
            {
                if (m_viewADUCLogForm.WindowState == FormWindowState.Minimized)
                {
                    m_viewADUCLogForm.WindowState = FormWindowState.Normal;
                }
                m_viewADUCLogForm.Activate();
            }
        }

        /// <summary>
        /// Same single-viewer pattern as the proxy UI log, using the GPOE file pattern, field and
        /// title.
        /// </summary>
        private void ViewGPOELogButtonClick(object sender, EventArgs e)
        {
            var filePath = GetFilePath(GPOE_LOG_FILE_FORMAT);
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            if (m_viewGPOELogForm == null)
            {
                m_viewGPOELogForm = new ViewLogForm(filePath, Resx.FormatString(() => Resources.TITLE_VIEW_GPOE_LOG, filePath));
                m_viewGPOELogForm.FormClosed += (o, args) =>
                {
                    m_viewGPOELogForm.Dispose();
                    m_viewGPOELogForm = null;
                };
                m_viewGPOELogForm.Show();
            }
            else
            {
                if (m_viewGPOELogForm.WindowState == FormWindowState.Minimized)
                {
                    m_viewGPOELogForm.WindowState = FormWindowState.Normal;
                }
                m_viewGPOELogForm.Activate();
            }
        }
        #endregion

        private string GetTodayString()
        {
            var today = DateTime.Now;
            return $"{today.Year}_{today.Month}_{today.Day}_{Assembly.GetExecutingAssembly().GetName().Version}";
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components can be null when the designer added no container-managed components,
            // hence the check.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigGeneral));
            this.m_generalLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_logGroupBox = new System.Windows.Forms.GroupBox();
            this.m_logLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_logEnableCheckbox = new System.Windows.Forms.CheckBox();
            this.m_logSettingsLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_logSettingsLogFolderPathLabel = new System.Windows.Forms.Label();
            this.m_logSettingsLogFolderPath = new System.Windows.Forms.TextBox();
            this.m_logSettingsBrowseButton = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_logSettingsViewLogButton = new System.Windows.Forms.Button();
            this.m_logSettingsViewADUCLogButton = new System.Windows.Forms.Button();
            this.m_logSettingsViewGPOELogButton = new System.Windows.Forms.Button();
            this.m_logDescriptionLabel = new System.Windows.Forms.Label();
            this.m_logDescriptionProxyUIOnlyLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.m_generalLayout.SuspendLayout();
            this.m_logGroupBox.SuspendLayout();
            this.m_logLayout.SuspendLayout();
            this.m_logSettingsLayout.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_generalLayout
            // 
            resources.ApplyResources(this.m_generalLayout, "m_generalLayout");
            this.m_generalLayout.Controls.Add(this.m_logGroupBox, 0, 1);
            this.m_generalLayout.Name = "m_generalLayout";
            // 
            // m_logGroupBox
            // 
            resources.ApplyResources(this.m_logGroupBox, "m_logGroupBox");
            this.m_logGroupBox.Controls.Add(this.m_logLayout);
            this.m_logGroupBox.Name = "m_logGroupBox";
            this.m_logGroupBox.TabStop = false;
            // 
            // m_logLayout
            // 
            resources.ApplyResources(this.m_logLayout, "m_logLayout");
            this.m_logLayout.Controls.Add(this.m_logEnableCheckbox, 0, 1);
            this.m_logLayout.Controls.Add(this.m_logSettingsLayout, 0, 2);
            this.m_logLayout.Controls.Add(this.flowLayoutPanel2, 0, 0);
            this.m_logLayout.Name = "m_logLayout";
            // 
            // m_logEnableCheckbox
            // 
            resources.ApplyResources(this.m_logEnableCheckbox, "m_logEnableCheckbox");
            this.m_logEnableCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsLogEnabled", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_logEnableCheckbox.Name = "m_logEnableCheckbox";
            this.m_logEnableCheckbox.UseVisualStyleBackColor = true;
            // 
            // m_logSettingsLayout
            // 
            resources.ApplyResources(this.m_logSettingsLayout, "m_logSettingsLayout");
            this.m_logSettingsLayout.Controls.Add(this.m_logSettingsLogFolderPathLabel, 0, 0);
            this.m_logSettingsLayout.Controls.Add(this.m_logSettingsLogFolderPath, 1, 0);
            this.m_logSettingsLayout.Controls.Add(this.m_logSettingsBrowseButton, 2, 0);
            this.m_logSettingsLayout.Controls.Add(this.flowLayoutPanel1, 0, 1);
            this.m_logSettingsLayout.Name = "m_logSettingsLayout";
            // 
            // m_logSettingsLogFolderPathLabel
            // 
            resources.ApplyResources(this.m_logSettingsLogFolderPathLabel, "m_logSettingsLogFolderPathLabel");
            this.m_logSettingsLogFolderPathLabel.Name = "m_logSettingsLogFolderPathLabel";
            // 
            // m_logSettingsLogFolderPath
            // 
            resources.ApplyResources(this.m_logSettingsLogFolderPath, "m_logSettingsLogFolderPath");
            this.m_logSettingsLogFolderPath.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "LogFolderPath", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_logSettingsLogFolderPath.Name = "m_logSettingsLogFolderPath";
            this.m_logSettingsLogFolderPath.ReadOnly = true;
            // 
            // m_logSettingsBrowseButton
            // 
            this.m_logSettingsBrowseButton.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsLogEnabled", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            resources.ApplyResources(this.m_logSettingsBrowseButton, "m_logSettingsBrowseButton");
            this.m_logSettingsBrowseButton.Name = "m_logSettingsBrowseButton";
            this.m_logSettingsBrowseButton.UseVisualStyleBackColor = true;
            this.m_logSettingsBrowseButton.Click += new System.EventHandler(this.LogSettingsBrowseButtonClick);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.m_logSettingsLayout.SetColumnSpan(this.flowLayoutPanel1, 3);
            this.flowLayoutPanel1.Controls.Add(this.m_logSettingsViewGPOELogButton);
            this.flowLayoutPanel1.Controls.Add(this.m_logSettingsViewADUCLogButton);
            this.flowLayoutPanel1.Controls.Add(this.m_logSettingsViewLogButton);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // flowLayoutPanel2
            // 
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Controls.Add(this.m_logDescriptionLabel);
            this.flowLayoutPanel2.Controls.Add(this.m_logDescriptionProxyUIOnlyLabel);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // m_logSettingsViewLogButton
            // 
            resources.ApplyResources(this.m_logSettingsViewLogButton, "m_logSettingsViewLogButton");
            this.m_logSettingsViewLogButton.Name = "m_logSettingsViewLogButton";
            this.m_logSettingsViewLogButton.UseVisualStyleBackColor = true;
            this.m_logSettingsViewLogButton.Click += new System.EventHandler(this.ViewLogButtonClick);
            // 
            // m_logSettingsViewADUCLogButton
            // 
            resources.ApplyResources(this.m_logSettingsViewADUCLogButton, "m_logSettingsViewADUCLogButton");
            this.m_logSettingsViewADUCLogButton.Name = "m_logSettingsViewADUCLogButton";
            this.m_logSettingsViewADUCLogButton.UseVisualStyleBackColor = true;
            this.m_logSettingsViewADUCLogButton.Click += new System.EventHandler(this.ViewADUCLogButtonClick);
            // 
            // m_logSettingsViewGPOELogButton
            // 
            resources.ApplyResources(this.m_logSettingsViewGPOELogButton, "m_logSettingsViewGPOELogButton");
            this.m_logSettingsViewGPOELogButton.Name = "m_logSettingsViewGPOELogButton";
            this.m_logSettingsViewGPOELogButton.UseVisualStyleBackColor = true;
            this.m_logSettingsViewGPOELogButton.Click += new System.EventHandler(this.ViewGPOELogButtonClick);
            // 
            // m_logDescriptionLabel
            // 
            resources.ApplyResources(this.m_logDescriptionLabel, "m_logDescriptionLabel");
            this.m_logDescriptionLabel.Name = "m_logDescriptionLabel";
            // 
            // m_logDescriptionProxyUIOnlyLabel
            // 
            resources.ApplyResources(this.m_logDescriptionProxyUIOnlyLabel, "m_logDescriptionProxyUIOnlyLabel");
            this.m_logDescriptionProxyUIOnlyLabel.Name = "m_logDescriptionProxyUIOnlyLabel";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_generalLayout);
            this.Name = "ConfigGeneral";
            this.Title = "General";
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.m_generalLayout.ResumeLayout(false);
            this.m_generalLayout.PerformLayout();
            this.m_logGroupBox.ResumeLayout(false);
            this.m_logGroupBox.PerformLayout();
            this.m_logLayout.ResumeLayout(false);
            this.m_logLayout.PerformLayout();
            this.m_logSettingsLayout.ResumeLayout(false);
            this.m_logSettingsLayout.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }

        private IContainer components;
        private TableLayoutPanel m_generalLayout;
        private GroupBox m_logGroupBox;
        private TableLayoutPanel m_logLayout;
        private CheckBox m_logEnableCheckbox;
        private TableLayoutPanel m_logSettingsLayout;
        private Label m_logSettingsLogFolderPathLabel;
        private TextBox m_logSettingsLogFolderPath;
        private Button m_logSettingsBrowseButton;
        private FlowLayoutPanel flowLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel2;
        /// <summary>
        /// Enabled for these three buttons is set in code by UpdateLogButtonsEnabled rather than
        /// through data binding.
        /// </summary>
        private Button m_logSettingsViewLogButton;
        private Button m_logSettingsViewADUCLogButton;
        private Button m_logSettingsViewGPOELogButton;
        private Label m_logDescriptionLabel;
        private Label m_logDescriptionProxyUIOnlyLabel;
        #endregion
    }
}
