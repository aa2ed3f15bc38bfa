using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;

using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Configuration.Controls;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.DirectAudit.Configuration.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectAudit.Configuration.Dialogs {
	/// <summary>
	/// Control panel for advanced configuration items. Base class for both the Collector and the Agent.
	/// </summary>
	public partial class ControlPanel : Form {
		/// <summary>
		/// Guards only the m_retrieving flag. RetrieveData itself runs outside the lock, so
		/// overlapping callers are turned away rather than queued.
		/// </summary>
		private readonly object m_retrieveMutex = new object();
		/// <summary>
		/// The timer refreshes the data once a second for as long as the form is open.
		/// </summary>
		const int REFRESH_DATA_MILLISECOND = 1000;
		/// <summary>
		/// {0} is filled with "DirectAudit" in SaveSettings. For a service named "X" the file
		/// becomes "X_settings_DirectAudit.log".
		/// </summary>
		const string SETTING_FILE_FORMAT = "settings_{0}.log";

		private Form m_viewLogDialog;
		protected string m_registryKey;
		protected bool m_isServerCore;
		/// <summary>
		/// It is not started until the first GetInstallation call. Elapsed stays zero until then,
		/// so the first fetch relies on the id or string comparison.
		/// </summary>
		private Stopwatch m_cacheStopWatch = new Stopwatch();

		/// <summary>
		/// Constructor. Behavior customization is done in derived classes.
		/// </summary>
		/// <param name="registryKey">The key of the product component settings. Used to
		/// detect outside changes and reflect them in the data.</param>
		public ControlPanel(string registryKey) {
			m_registryKey = registryKey;
			InitializeComponent();
			m_servicePanel.ServiceStopped += new EventHandler(m_servicePanel_ServiceStopped);
			m_servicePanel.StatusChanged += new EventHandler<ServicePanel.StatusChangedEventArgs>(m_servicePanel_StatusChanged);

			// Attach to registry watcher
			if (m_registryKey != null) {
				// Watches only value changes under HKLM for this key. A change raises Changed,
				// which triggers the same refresh as the timer tick.
				m_registryWatcher = new RegistryWatcher(Microsoft.Win32.RegistryHive.LocalMachine, m_registryKey,
					RegistryWatcher.RegChangeNotifyFilter.Value);
				m_registryWatcher.Changed += new EventHandler(m_registryWatcher_Changed);
				m_registryWatcher.Start();
			}
			// These are virtual properties read from the base constructor. An override runs before
			// the derived constructor body, so it must not depend on fields that body sets.
			if (DisableDiagnostics)
				groupBox1.Enabled = false;
			if (HideServicePanel)
				m_servicePanel.Visible = false;
		}

		/// <summary>
		/// Constructor called by the code generator.
		/// </summary>
		private ControlPanel() {
			// This constructor skips the watcher and the service panel events. It is only for the
			// designer.
			InitializeComponent();
		}

		/// <summary>
		/// Gets the current tab.
		/// </summary>
		protected TabPage SelectedTab {
			get { return tabControl1.SelectedTab; }
		}

		/// <summary>
		/// Gets or sets the name of the Agent service.
		/// </summary>
		protected string ServiceName {
			get { return m_servicePanel.ServiceName; }
			set { m_servicePanel.ServiceName = value; }
		}

		/// <summary>
		/// Virtual function for retrieving and updating the data. If derived class has
		/// nothing to update, don't implement.
		/// </summary>
		protected virtual void RetrieveData() {
			/* Derived classes can override this method if they have data upon which it is dependent */
		}

		/// <summary>
		/// Virtual function for configuring the settings. Implement in derived classes.
		/// </summary>
		protected virtual void ConfigureSetting() {
		}

		private void ControlPanel_Load(object sender, EventArgs e) {
			// Version.
			Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
			var version = string.Format(
				"{0}.{1}.{2}-{3}",
				 assemblyVersion.Major.ToString(),
				 assemblyVersion.Minor.ToString(),
				 assemblyVersion.Build.ToString(),
				 assemblyVersion.Revision.ToString());
			m_verLabel.Text = string.Format("{0} (Version: {1})", Resources.__SUITE_NAME_ABOUT, version);
			Service service = new Service(LoggerServiceName);
			int nFileVersion = 0;
			// The logger's executable path is read from the service's ImagePath value. If the key,
			// the value or the file is missing, the version stays 0.
			using (Microsoft.Win32.RegistryKey RegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format(@"System\CurrentControlSet\Services\{0}", LoggerServiceName))) {
				if (RegKey != null) {
					string filename = RegKey.GetValue("ImagePath") as string;
					if (!string.IsNullOrEmpty(filename)) {
						// ImagePath may be quoted. Only the outer quotes are stripped, so any
						// arguments after the path would make File.Exists fail.
						filename = filename.Trim('\"');

						if (File.Exists(filename)) {
							nFileVersion = FileVersionInfo.GetVersionInfo(filename).FileMajorPart;
						}
					}
				}
			}
			// Log and Options are disabled when the logger service is not installed or its file
			// major version is below 2. A version that could not be read counts as 0.
			m_logButton.Enabled = (service.Status == ServiceStatus.NotInstalled || nFileVersion < 2) ? false : true ;
			m_optionsButton.Enabled = m_logButton.Enabled;
			m_isServerCore = SystemInfo.GetInstallationState() == SystemInfo.InstallationState.ServerCore;
			// On Server Core there is no folder browser. Save writes straight to the temp folder
			// instead.
			m_saveButton.Text = m_isServerCore ? "&Save" : "&Save As...";
			m_timer.Interval = REFRESH_DATA_MILLISECOND;
			m_timer.Start();
		}

		#region ServicePane Notiofications
		/// <summary>
		/// Notification that the service we control was stopped.
		/// </summary>
		/// <param name="sender">The object that caused the notification.</param>
		/// <param name="e">Any associated event arguments.</param>
		void m_servicePanel_ServiceStopped(object sender, EventArgs e) {
			ServiceStopped(sender, e);
		}

		/// <summary>
		/// Notification that the status of the service we control switched to <see cref="ServiceStatus.Started"/> or
		/// <paramref name="ServiceStatus.Stopped"/>. Only one or the other (never both) will be generated whenever the
		/// status of the service we manage changes.
		/// </summary>
		/// <param name="sender">The object that caused the notification.</param>
		/// <param name="e">Notification event arguments, giving the new status of the service we control.</param>
		void m_servicePanel_StatusChanged(object sender, ServicePanel.StatusChangedEventArgs e) {
			StatusChanged(sender, e);
		}

		/// <summary>
		/// Override this method in derived classes. Called when the service the <see cref="ServicePanel"/>
		/// in <see cref="ControlPanel"/> manages has been stopped.
		/// </summary>
		/// <param name="sender">The object that caused the notification.</param>
		/// <param name="e">Any associated event arguments.</param>
		protected virtual void ServiceStopped(object sender, EventArgs e) {
		}

		/// <summary>
		/// Override this method in derived classes. Called whenever the status of the service the
		/// <see cref="ServicePanel"/> in <see cref="ControlPanel"/> manages changes. The status will be one of
		/// <see cref="ServiceStatus.Started"/> or <paramref name="ServiceStatus.Stopped"/>.
		/// </summary>
		/// <param name="sender">The object that caused the notification.</param>
		/// <param name="e">Notification event arguments, giving the new status of the service we control.</param>
		protected virtual void StatusChanged(object sender, ServicePanel.StatusChangedEventArgs e) {
		}
		#endregion

		/// <summary>
		/// This runs on the UI thread, because it is a Windows Forms timer.
		/// </summary>
		private void m_timer_Tick(object sender, EventArgs e) {
			// Every ticket anything the UI is displayed, refresh the display and buttons.
			InvokeRetrieveData();
		}

		/// <summary>
		/// An outside force changed the registry for this form, so refresh our data.
		/// </summary>
		/// <param name="sender">The object that caused the notification.</param>
		/// <param name="e">Any associated event arguments.</param>
		private void m_registryWatcher_Changed(object sender, EventArgs e) {
			// This may run on the watcher's thread rather than the UI thread. In that case
			// RetrieveData can overlap a timer tick, and the m_retrieving flag skips the second
			// call.
			InvokeRetrieveData();
		}

		/// <summary>
		/// Called when the Configure button is clicked. Configures the settings through the derived class.
		/// </summary>
		/// <param name="sender">The object that triggered the event. In this case, the Configure button.</param>
		/// <param name="e">Associated event argument.</param>
		private void m_configureButton_Click(object sender, EventArgs e) {
			// Configure the settings in the derived class.
			ConfigureSetting();
 
			// Refresh appropriate UI elements
			InvokeRetrieveData();
			m_servicePanel.RefreshStatus();
		}	

		/// <summary>
		/// Call the virtual <see cref="RetrieveData"/> function in the derived class. There can only be one instance 
		/// of the retrieve running at a time; if one is already in progress this function returns immediately 
		/// without doing anything.
		/// </summary>
		protected void InvokeRetrieveData() {
			// If a retrieve is already running, this call is dropped rather than waiting, so that
			// refresh is lost until the next tick.
			lock(m_retrieveMutex) {
				if (m_retrieving)
					return;
				else
					m_retrieving = true;
			}
			// Keep the retrieving flag set until the retrieve actually completes
			try {
				RetrieveData();
			}
			finally {
				// Runs in the finally block so the flag is cleared even if RetrieveData throws.
				// Otherwise every later refresh would be skipped.
				lock(m_retrieveMutex) {
					m_retrieving = false;
				}
			}
		}

		/// <summary>
		/// Cached call to the Installation get with internal caching to avoid excessive roundtrip overhead.
		/// </summary>
		/// <param name="installationId">Installation ID to get.</param>
		/// <param name="securedInstallation">Secured installation string to verify that the caller was privledged.</param>
		/// <returns>The installation, or null if it could not be retrieved.</returns>
		protected Installation GetInstallation(Guid installationId, string securedInstallation) {
			// The cache is refreshed after 20 seconds or when either argument changes. A null
			// result is also cached for up to 20 seconds.
			if (m_cacheStopWatch.Elapsed > TimeSpan.FromSeconds(20) ||
				m_lastInstallationId != installationId || m_lastSecuredInstallation != securedInstallation) {
				m_installation = Installation.GetConfiguredInstallation(installationId, securedInstallation);
				m_lastInstallationId = installationId;
				m_lastSecuredInstallation = securedInstallation;
				// Reset then Start restarts the 20-second window from the moment of this fetch.
				m_cacheStopWatch.Reset();
				m_cacheStopWatch.Start();
			}
			return m_installation;
		}

		private void m_saveButton_Click(object sender, EventArgs e) {
			if (m_isServerCore) {
				string docPath = System.IO.Path.GetTempPath();
				SaveSettings(docPath);
				Zalmevik.Garratia.Windows.MessageBox.ShowInformation(string.Format(Resources.SAVING_LOG, docPath));
			} else {
				using (FolderBrowserDialog folderBrowserDlg = new FolderBrowserDialog()) {
					folderBrowserDlg.Description = Resources.BROWSE_FOLDER_DESC;
					folderBrowserDlg.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
					if (DialogResult.OK == folderBrowserDlg.ShowDialog(this))
						SaveSettings(folderBrowserDlg.SelectedPath);
				}
			}
		}

		private void SaveSettings(string folder) {
			using (new CursorSwitch(this, Cursors.WaitCursor)) {
				// The logger's log file is copied first. A failed copy is only logged, and the
				// settings file is still written.
				CopyFile(LoggerLogFile, folder);
				// The service name is put in front of the format, giving
				// "{Service}_settings_{0}.log". A "{" or "}" in the service name would break the
				// second Format.
				string log = string.Format(CultureInfo.CurrentCulture, "{0}_{1}", ServiceName, SETTING_FILE_FORMAT);
				// The file is opened in append mode, so saving repeatedly to the same folder adds
				// another settings block each time.
				using (FileStream fs = new FileStream(Path.Combine(folder, string.Format(log, "DirectAudit")), FileMode.Append, FileAccess.Write)) {
					using (StreamWriter sw = new StreamWriter(fs)) {
						sw.WriteLine(ExportSetting());
					}
				}
			}
		}

		/// <summary>
		/// Called when the Close button is clicked. Close the dialog.
		/// </summary>
		/// <param name="sender">The object that triggered the event. In this case, the Close button.</param>
		/// <param name="e">Associated event argument.</param>
		private void m_closeButton_Click(object sender, EventArgs e) {
			Close();
		}

		/// <summary>
		/// Stops the refresh sources so no retrieve starts after the form has closed.
		/// </summary>
		private void CollectorControlPanel_FormClosed(object sender, FormClosedEventArgs e) {
			m_timer.Stop();
			if (null != m_registryWatcher) {
				m_registryWatcher.Dispose();
				m_registryWatcher = null;
			}
		}

		private void viewLogDialog_FormClosed(object sender, FormClosedEventArgs e) {
			// This is a modeless window, so it is disposed here. Clearing the field lets the Log
			// button open a new one.
			m_viewLogDialog.Dispose();
			m_viewLogDialog = null;
		}

		private void m_logButton_Click(object sender, EventArgs e) {
			// Only one log window exists at a time. A second click restores and focuses the
			// existing window.
			if(null == m_viewLogDialog) {
				m_viewLogDialog = new ViewLogDialog();
				ViewLogDialog dlg = m_viewLogDialog as ViewLogDialog;
				dlg.IsServerCore = m_isServerCore;
				dlg.LoggerServiceName = LoggerServiceName;
				dlg.LoggerLogFile = LoggerLogFile;
				dlg.SaveLogFile = SaveLogFile;
				m_viewLogDialog.FormClosed += new FormClosedEventHandler(viewLogDialog_FormClosed);
				m_viewLogDialog.Show();
			} else {
				if(m_viewLogDialog.WindowState == FormWindowState.Minimized) {
					m_viewLogDialog.WindowState = FormWindowState.Normal;
				}
				m_viewLogDialog.Activate();
			}
		}

		private void m_OptionsButton_Click(object sender, EventArgs e) {
			// it is best effort, we should allow use to check/change the DCLogger settings 
			// even the logger cannot be started automatically.
			Service logger = new Service(LoggerServiceName);
			// Options are shown even if starting the logger fails or is refused.
			logger.Start();
			ShowOptions();
		}

		/// <summary>
		/// Virtual function for retrieving the diagnostics page. Implement in derived classes, specific to the
		/// different development environments.
		/// </summary>
		protected virtual void ShowDiagnostics() { }

		/// <summary>
		/// Virtual function for pop-up the options page. Implement in derived classes, specific to the
		/// different development environments.
		/// </summary>
		protected virtual void ShowOptions() { }

		/// <summary>
		/// Return the the value or 'Not available' string if the service is stopped.
		/// </summary>
		/// <param name="stopped">If the service is stopped.</param>
		/// <param name="val">The value to return.</param>
		/// <returns></returns>
		protected string StringOrNA(bool stopped, string val) {
			// The result is the same "not available" text whether the service is stopped or the
			// value is null or empty.
			if (!stopped && !string.IsNullOrEmpty(val))
				return val;
			else
				return Resources.NOT_AVAILABLE;
		}

		/// <summary>
		/// Initiates the sequence from performing the diagnostics.
		/// </summary>
		/// <param name="sender">Object that initiated the event.</param>
		/// <param name="e">Associated event arguments.</param>
		private void m_diagnoseButton_Click(object sender, EventArgs e) {
			// Diagnostics need the Administrators role. If the identity is null the check is
			// skipped.
			using (var identity = WindowsIdentity.GetCurrent()) {
				if (null != identity) {
					var principal = new WindowsPrincipal(identity);
					if (!principal.IsInRole(WindowsBuiltInRole.Administrator)) {
						Zalmevik.Garratia.Windows.MessageBox.ShowWarning(Resources.ERROR_NO_PERMISSION_TO_RUN_DIAGNOSTICS);
						return;
					}
				}
			}

			ShowDiagnostics();
		}

		/// <summary>
		/// Dispose the components.
		/// </summary>
		/// <param name="disposing">True if disposing.</param>
		protected override void Dispose(bool disposing) {
			// The watcher may already have been disposed and cleared in FormClosed. The null check
			// keeps a second dispose from running.
			if (disposing && (components != null)) {
				if (null != m_registryWatcher) {
					m_registryWatcher.Dispose();
					m_registryWatcher = null;
				}
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private RegistryWatcher m_registryWatcher;
		bool m_retrieving = false;
		Installation m_installation;
		Guid m_lastInstallationId;
		string m_lastSecuredInstallation;

		/// <summary>
		/// Gets or Sets the value whether disable collector diagnosis, which is not supported in Cloud mode.
		/// </summary>
		protected virtual bool DisableDiagnostics {
			get { return false; }
		}

		/// <summary>
		/// Gets or Sets the value whether hide the service panel on the control panel, which is not supported in FIPS U-Agent mode.
		/// </summary>
		protected virtual bool HideServicePanel {
			get { return false; }
		}

		/// <summary>
		/// Gets logger service name. 
		/// </summary>
		protected virtual string LoggerServiceName {
			get { return LogSettings.ServiceName; }
		}

		/// <summary>
		/// Gets logger log file
		/// </summary>
		protected virtual string LoggerLogFile {
			get { return LogSettings.LogFile; }
		}

		/// <summary>
		/// Gets a string which is the file name when saving logs and the settings. {0} means the product name, {1} means the server core or not.
		/// </summary>
		protected virtual string SaveLogFile {
			// Four placeholders are filled by the log window.
			get { return @"DirectAudit_{0}_{1}_{2}_{3}.log"; }
		}

		/// <summary>
		/// Copy file to destination folder.
		/// </summary>
		/// <param name="sourceFile">The source file</param>
		/// <param name="destFolder">The destination folder</param>
		static protected void CopyFile(string sourceFile, string destFolder) {
			// A null or empty source is skipped without an error. Only access and IO failures are
			// caught; anything else propagates.
			if (!string.IsNullOrEmpty(sourceFile)) {
				try {
					FileInfo fi = new FileInfo(sourceFile);
					// Overwrites any earlier copy with the same name in the destination.
					File.Copy(sourceFile, Path.Combine(destFolder, fi.Name), /* overwrite = */ true);
				}
				catch (UnauthorizedAccessException ex) {
					Log.Error("Error occurs when copying log file, error={0}", ex);
				} catch (IOException ex) {
					Log.Error("Error occurs when copying log file, error={0}", ex);
				}
			}
		}

		/// <summary>
		/// Export the settings to string.
		/// </summary>
		/// <returns>The string of the settings.</returns>
		protected virtual string ExportSetting() { return string.Empty; }
	}
}
