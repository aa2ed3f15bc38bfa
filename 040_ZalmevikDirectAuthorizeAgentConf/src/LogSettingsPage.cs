/*
 * Provides the property page that edits the agent's log folder and logging level, with all
 * controls bound through m_bindingSource to a private Model. The constructor wires the model's
 * change events to the page and then makes the model the binding source. The page's LoadData,
 * ValidateData and ApplyData each call the base class first and then the matching model method,
 * stopping at the first false. The model keeps a single LoggingLevel that six boolean properties
 * expose as one radio button each. An IsLoading flag keeps values read during loading from being
 * reported as user edits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.PropertyPage;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Config.Properties;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    /// <summary>
    /// User interface for the log settings property page
    /// </summary>
    public partial class LogSettingsPage : PropertyPage
    {
        /// <summary>
        /// Sole data source for every binding on the page; the page talks to it only through its
        /// public members.
        /// </summary>
        private readonly Model m_model = new Model();

        /// <summary>
        /// Set the value of the browse button, will the box be showed on Server Core
        /// </summary>
        public bool IsServerCore
        {
            // The Server Core flag is stored as the inverse of the browse button's bound Enabled
            // state, so there is no separate field for it.
            get { return !m_model.BrowseButtonEnable; }
            // Goes through the model setter, so a real change raises a BrowseButtonEnable event;
            // outside LoadData that event also reaches ContentChanged.
            set { m_model.BrowseButtonEnable = !value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LogSettingsPage()
        {
            // Must run first: m_bindingSource and every binding are created inside
            // InitializeComponent.
            InitializeComponent();
            // Subscribed before the data source is set so no model change is missed once bindings
            // are live.
            m_model.PropertyChanged += ModelPropertyChanged;
            m_bindingSource.DataSource = m_model;
        }

        /// <summary>
        /// Load config data here
        /// </summary>
        /// <returns>true if success, otherwise false.</returns>
        protected override bool LoadData()
        {
            // Short-circuits: the model reads stored settings only if the base page loaded
            // successfully.
            return base.LoadData() && m_model.LoadData();
        }

        /// <summary>
        /// Validate config data here. This function is called when applying data.
        /// </summary>
        /// <returns>true if validation succeeds, otherwise false</returns>
        protected override bool ValidateData()
        {
            // Model validation, including any offer to create the folder, runs only after base
            // validation passes.
            return base.ValidateData() && m_model.ValidateData();
        }

        /// <summary>
        /// Commit the changes.
        /// </summary>
        /// <returns>true if success, otherwise false.</returns>
        protected override bool ApplyData()
        {
            // Settings are written only when the base apply succeeds; the result is false if
            // either step fails.
            return base.ApplyData() && m_model.Commit();
        }

        /// <summary>
        /// Handle the model's property changed event
        /// </summary>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Skips events raised while the model is loading, so showing stored values does not
            // count as an edit.
            if (m_model.IsLoading) return;
            ContentChanged(sender, e);
        }

        /// <summary>
        /// Click handler of the "Browse" button for [Log folder]
        /// </summary>
        private void BrowseLogFolderButtonClick(object sender, EventArgs e)
        {
            m_model.BrowseLogFolder();
        }

        /// <summary>
        /// Called to display help
        /// </summary>
        /// <param name="hevent">help event argument</param>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Shows the fixed help topic for this page; Handled is set so the request does not
            // also go to parent controls.
            HelpUtils.ShowHelp(this, "DZ_WinAgent_D_LogOptions.html");
            hevent.Handled = true;

        }
        /// <summary>
        /// Model
        /// </summary>
        private class Model : INotifyPropertyChanged
        {
            /// <summary>
            /// Log folder path
            /// </summary>
            private string m_logFolderPath;

            /// <summary>
            /// Log level.
            /// </summary>
            private LoggingLevel m_logLevel;

            /// <summary>
            /// Whether the browse button is enabled
            /// </summary>
            private bool m_browseButtonEnable;

            /// <summary>
            /// Property changed event <br/>
            /// Use an empty handler to avoid null check
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "WinForm binding standard")]
            public event PropertyChangedEventHandler PropertyChanged = delegate { };

            /// <summary>
            /// If it is loading data
            /// </summary>
            public bool IsLoading { get; private set; }

            /// <summary>
            /// Bound to the text box with OnPropertyChanged, so it is set as the text changes; an
            /// unchanged value raises no event.
            /// </summary>
            public string LogFolderPath
            {
                get { return m_logFolderPath; }
                set { ChangeProperty(ref m_logFolderPath, value, "LogFolderPath"); }
            }

            /// <summary>
            /// Bound to the browse button's Enabled property; only IsServerCore sets it.
            /// </summary>
            public bool BrowseButtonEnable
            {
                get { return m_browseButtonEnable; }
                set { ChangeProperty(ref m_browseButtonEnable, value, "BrowseButtonEnable"); }

            }

            /// <summary>
            /// All six level properties share m_logLevel, so exactly one returns true. Setting
            /// false is ignored because unchecking a radio button writes false back through its
            /// binding. A true value changes the level and raises events for all six options and
            /// Description, so every radio button refreshes. Example: with the level at Error,
            /// checking Trace sets the level to Trace, and ErrorMessagesChecked then reads false.
            /// </summary>
            public bool NoLogMessageChecked
            {
                get { return m_logLevel == LoggingLevel.Off; }
                set
                {
                    if (!value) return;
                    ChangeProperty(ref m_logLevel, LoggingLevel.Off, "NoLogMessageChecked", "ErrorMessagesChecked", "WarningMessagesChecked", "InformationalMessagesChecked", "VerboseMessagesChecked", "TraceMessagesChecked", "Description");
                }
            }

            /// <summary>
            /// Same pattern as NoLogMessageChecked, for LoggingLevel.Error.
            /// </summary>
            public bool ErrorMessagesChecked
            {
                get { return m_logLevel == LoggingLevel.Error; }
                set
                {
                    if (!value) return;
                    ChangeProperty(ref m_logLevel, LoggingLevel.Error, "NoLogMessageChecked", "ErrorMessagesChecked", "WarningMessagesChecked", "InformationalMessagesChecked", "VerboseMessagesChecked", "TraceMessagesChecked", "Description");
                }
            }

            /// <summary>
            /// Same pattern, for LoggingLevel.Warning.
            /// </summary>
            public bool WarningMessagesChecked
            {
                get { return m_logLevel == LoggingLevel.Warning; }
                set
                {
                    if (!value) return;
                    ChangeProperty(ref m_logLevel, LoggingLevel.Warning, "NoLogMessageChecked", "ErrorMessagesChecked", "WarningMessagesChecked", "InformationalMessagesChecked", "VerboseMessagesChecked", "TraceMessagesChecked", "Description");
                }
            }

            /// <summary>
            /// Same pattern, for LoggingLevel.Informational.
            /// </summary>
            public bool InformationalMessagesChecked
            {
                get { return m_logLevel == LoggingLevel.Informational; }
                set
                {
                    if (!value) return;
                    ChangeProperty(ref m_logLevel, LoggingLevel.Informational, "NoLogMessageChecked", "ErrorMessagesChecked", "WarningMessagesChecked", "InformationalMessagesChecked", "VerboseMessagesChecked", "TraceMessagesChecked", "Description");
                }
            }
            /// <summary>
            /// Same pattern, for LoggingLevel.Verbose.
            /// </summary>
            public bool VerboseMessagesChecked
            {
                get { return m_logLevel == LoggingLevel.Verbose; }
                set
                {
                    if (!value) return;
                    ChangeProperty(ref m_logLevel, LoggingLevel.Verbose, "NoLogMessageChecked", "ErrorMessagesChecked", "WarningMessagesChecked", "InformationalMessagesChecked", "VerboseMessagesChecked", "TraceMessagesChecked", "Description");
                }
            }

            /// <summary>
            /// Same pattern, for LoggingLevel.Trace.
            /// </summary>
            public bool TraceMessagesChecked
            {
                get { return m_logLevel == LoggingLevel.Trace; }
                set
                {
                    if (!value) return;
                    ChangeProperty(ref m_logLevel, LoggingLevel.Trace, "NoLogMessageChecked", "ErrorMessagesChecked", "WarningMessagesChecked", "InformationalMessagesChecked", "VerboseMessagesChecked", "TraceMessagesChecked", "Description");
                }
            }

            /// <summary>
            /// Read-only text for the selected level; its binding uses DataSourceUpdateMode.Never,
            /// so the label never writes back.
            /// </summary>
            public string Description
            {
                get
                {
                    switch (m_logLevel)
                    {
                        case LoggingLevel.Off: return Resources.DESC_LOG_OPTIONS_LEVEL_NONE;
                        case LoggingLevel.Error: return Resources.DESC_LOG_OPTIONS_LEVEL_ERROR;
                        case LoggingLevel.Warning: return Resources.DESC_LOG_OPTIONS_LEVEL_WARNING;
                        case LoggingLevel.Informational: return Resources.DESC_LOG_OPTIONS_LEVEL_INFORMATIONAL;
                        case LoggingLevel.Verbose: return Resources.DESC_LOG_OPTIONS_LEVEL_VERBOSE;
                        case LoggingLevel.Trace: return Resources.DESC_LOG_OPTIONS_LEVEL_TRACE;
                        // Any level outside the six shown gives an empty description.
                        default: return string.Empty;
                    }
                }
            }

            /// <summary>
            /// Load the log level and folder
            /// </summary>
            public bool LoadData()
            {
                // While set, ModelPropertyChanged does not report changes to the page. Fields are
                // assigned directly below, bypassing the setters, and change events are then raised
                // so the bindings show the loaded values.
                IsLoading = true;
                try
                {
                    // Fields are assigned directly instead of through the setters, which would
                    // skip unchanged values and send no event for them.
                    m_logFolderPath = LogSettings.LogDirectory;
                    m_logLevel = AgentSettings.LoggingLevel;
                    // Lists every bound property except BrowseButtonEnable, which is not part of
                    // the stored settings.
                    foreach (var propertyName in new[] { "LogFolderPath", "NoLogMessageChecked", "ErrorMessagesChecked", "WarningMessagesChecked", "InformationalMessagesChecked", "VerboseMessagesChecked", "TraceMessagesChecked", "Description" })
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                    }
                }
                catch (ZalmevikException e)
                {
                    // Only ZalmevikException is caught here; any other exception passes to the
                    // caller.
                    Log.Error(@"Failed to load log settings: {0}", e);
                    MessageBox.ShowError(e.Message);
                    return false;
                }
                IsLoading = false;
                return true;
            }

            /// <summary>
            /// Validate the log folder platform specific characters
            /// </summary>
            /// <returns>true if validation succeeds, otherwise false.</returns>
            public bool ValidateData()
            {
                // Checks run in order: empty path, malformed path, relative path, then a missing
                // folder. The first failure shows a message and returns false.
                var path = LogFolderPath;
                if (string.IsNullOrEmpty(path))
                {
                    MessageBox.ShowError(Resources.ERROR_LOG_OPTIONS_FOLDER_PATH_EMPTY);
                    return false;
                }
                try
                {
                    // The DirectoryInfo is built only so its constructor can reject a malformed
                    // path; the object is not used.
                    var d = new DirectoryInfo(path);
                }
                catch (SecurityException)
                {
                    MessageBox.ShowWarning(Resources.ERROR_LOG_OPTIONS_FOLDER_ACCESS_DENIED);
                    return false;
                }
                catch (Exception)
                {
                    MessageBox.ShowWarning(Resources.ERROR_LOG_OPTIONS_FOLDER_PATH_INVALID);
                    return false;
                }
                // Rejects relative or unnormalized paths, since such a path would resolve against
                // the current directory.
                if (!IsFullPath(path))
                {
                    MessageBox.ShowWarning(Resources.ERROR_LOG_OPTIONS_FOLDER_FULL_PATH_REQUIRED);
                    return false;
                }
                // if the log path does not exist, ask to create it.
                if (!Directory.Exists(path))
                {
                    // If the user declines, validation fails and nothing is created.
                    if (DialogResult.Yes == MessageBox.ShowQuestion(string.Format(CultureInfo.CurrentCulture, Resources.CONFIRM_LOG_OPTIONS_FOLDER_CREATE, path)))
                    {
                        // create the folder.
                        try
                        {
                            // On success the folder exists, and validation continues to the final
                            // true.
                            Directory.CreateDirectory(path);
                        }
                        catch (IOException ex)
                        {
                            MessageBox.ShowWarning(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_LOG_OPTIONS_FOLDER_CREATE_FAILED, path, ex.Message));
                            return false;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            MessageBox.ShowWarning(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_LOG_OPTIONS_FOLDER_INSUFFICIENT_RIGHT, path));
                            return false;
                        }
                        catch (ArgumentException ex)
                        {
                            MessageBox.ShowWarning(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_LOG_OPTIONS_FOLDER_CREATE_FAILED, path, ex.Message));
                            return false;
                        }
                        catch (NotSupportedException ex)
                        {
                            MessageBox.ShowWarning(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_LOG_OPTIONS_FOLDER_CREATE_FAILED, path, ex.Message));
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Save log level and folder.
            /// </summary>
            /// <returns>true if success, otherwise false.</returns>
            public bool Commit()
            {
                // Both settings stores must allow changes; otherwise nothing is written and the
                // apply fails.
                var canModify = LogSettings.AllowModify && AgentSettings.AllowModify;
                if (canModify) {
                    // Updates the running logger's level as well as the two stored settings.
                    Log.LoggingLevel = m_logLevel;
                    LogSettings.LogDirectory = m_logFolderPath;
                    AgentSettings.LoggingLevel = m_logLevel;
                }
                else {
                    Log.Error("No permission to modify log settings.");
                    MessageBox.ShowError(Resources.ERROR_LOG_NO_PERMISSION);
                }
                return canModify;
            }

            /// <summary>
            /// Click handler of the "Browse" button for [Log folder]
            /// </summary>
            public void BrowseLogFolder()
            {
                using (var folderBrowserDialog = new FolderBrowserDialog())
                {
                    // Cancelling the dialog leaves LogFolderPath unchanged.
                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                    {
                        LogFolderPath = folderBrowserDialog.SelectedPath;
                    }
                }
            }

            private bool IsFullPath(string path)
            {
                // A path counts as full only if normalizing it changes nothing apart from letter
                // case. Example: "logs" becomes "<current directory>\logs" and fails, and
                // "C:\Logs\..\Temp" becomes "C:\Temp" and fails.
                return string.Equals(path, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Writes the field and raises one PropertyChanged event for each name given, so a
            /// single change can refresh several bound properties.
            /// </summary>
            private void ChangeProperty<T>(ref T field, T value, params string[] propertyNames)
            {
                // Uses EqualityComparer<T>.Default; an equal value returns early, so re-checking
                // the selected radio button raises no events.
                if (EqualityComparer<T>.Default.Equals(field, value)) return; // this value is no changed
                field = value;
                foreach (var propertyName in propertyNames)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
