/*
 * Lists SQL Server instances in two tabs so the user can pick one: local instances are filled in
 * synchronously on Load, network instances arrive from a background LoadServerThread. The worker
 * walks the SQL data-source enumeration, filters by major version, builds "server" or
 * "server\instance" names and reports each one as progress. While loading, the network tree holds
 * one placeholder node and is disabled. The first progress or the completion removes the
 * placeholder and re-enables the tree. SelectedServer reads whichever tab is active, and
 * RefreshButton keeps OK enabled only while that value is non-empty; the caller reads
 * SelectedServer after the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Sql;
using System.Globalization;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Properties;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;


namespace Zalmevik.DirectAudit.Common.Dialogs
{
    /// <summary>
    /// This class implements browse SQL server dialog
    /// </summary>
    public partial class BrowseServerDialog : Form
    {
        #region members
        private partial class LoadServerThread : WorkerThread<LoadServerThread.ProgressData, LoadServerThread.ResultData>
        {
            /// <summary> The servers come as progress; the thread has no result of its own. </summary>
            internal struct ResultData { }

            #region contants
            /// <summary>
            /// Column names of the DataTable returned by SqlDataSourceEnumerator.GetDataSources.
            /// </summary>
            private const string COLUMN_NAME = "Name";
            private const string COLUMN_VERSION = "Version";
            private const string COLUMN_SERVER_NAME = "ServerName";
            private const string COLUMN_INSTANCE_NAME = "InstanceName";

            // major version 9 is SQL server version 2005
            private const int SQL_SERVER_MAJOR_VERSION = 9;
            #endregion

            #region structures
            /// <summary>
            /// One discovered server name, passed from the worker to the form through
            /// ReportProgress.
            /// </summary>
            public struct ProgressData
            {
                public string Server;

                public ProgressData(string server)
                {
                    Server = server;
                }
            }
            #endregion
            #region methods

            protected override string Name { get { return "Load SQL server thread"; } }

            protected override void Run(object[] arguments)
            {
                // This call blocks until the enumeration is done, so cancellation is only seen
                // later, between rows.
                DataTable tbl = SqlDataSourceEnumerator.Instance.GetDataSources();
                if (tbl != null && tbl.Rows != null)
                {
                    foreach (DataRow row in tbl.Rows)
                    {
                        // Checked once per row, so a cancel stops further reports but not the
                        // enumeration already returned.
                        if (IsCancellationPending)
                        {
                            break;
                        }
                        string version = row[COLUMN_VERSION].ToString();
                        if (!string.IsNullOrEmpty(version))
                        {
                            // the version would be like '9.00.3282.00", here only need the first number
                            try
                            {
                                Version v = new Version(version);
                                // Rows below the minimum major version are dropped silently; for
                                // example "10.50.1600.1" has Major 10 and passes, while "8.00.194"
                                // has Major 8 and is skipped.
                                if (v.Major >= SQL_SERVER_MAJOR_VERSION)
                                {
                                    string fullServerName = string.Empty;
                                    // With server "DBHOST" and an empty instance the name is
                                    // "DBHOST"; with instance "SQLEXPRESS" it becomes
                                    // "DBHOST\SQLEXPRESS".
                                    if (string.IsNullOrEmpty(row[COLUMN_INSTANCE_NAME].ToString()))
                                    {
                                        fullServerName = row[COLUMN_SERVER_NAME].ToString();
                                    }
                                    else
                                    {
                                        fullServerName = string.Format(CultureInfo.InvariantCulture, @"{0}\{1}", row[COLUMN_SERVER_NAME].ToString(), row[COLUMN_INSTANCE_NAME].ToString());
                                    }
                                    if (!string.IsNullOrEmpty(fullServerName))
                                    {
                                        ReportProgress(new ProgressData(fullServerName));
                                    }
                                }
                            }
                            catch (FormatException ex)
                            {
                                // A version string that cannot be parsed skips only that row; the
                                // loop goes on with the next one.
                                Log.Error("Failed to parse SQL server version '{0}', error = {1}", version, ex.Message);
                            }
                        }
                    }
                }
                // Records whether the walk stopped because cancellation was requested rather than
                // by reaching the last row.
                IsCancelled = IsCancellationPending;
            }
            #endregion
        }
        /// <summary>
        /// Null until the Load handler creates it; Dispose checks for that before disposing it.
        /// </summary>
        private LoadServerThread m_thread;
        #endregion
        #region constructors
        /// <summary>
        /// the default constructor
        /// </summary>
        public BrowseServerDialog()
        {
            InitializeComponent();
        }
        #endregion
        #region Properties
        /// <summary>
        /// The selected server
        /// </summary>
        public string SelectedServer
        {
            get
            {
                string server = string.Empty;
                // The local tab returns its own selection even if that selection is empty, and
                // never falls back to the network list.
                if (tabControl.SelectedTab.Equals(m_localPage))
                {
                    if (m_localServers.SelectedNode != null)
                    {
                        server = m_localServers.SelectedNode.Text;
                    }
                }
                else if (m_networkServers.Enabled && m_networkServers.SelectedNode != null)
                {
                    server = m_networkServers.SelectedNode.Text;
                }
                return server;
            }
        }
        #endregion
        #region methods

        private void StartLoadServers()
        {
            // Refresh stays disabled until LoadServerCompleted re-enables it, so two loads cannot
            // overlap from the button.
            m_thread.Start(this);
            m_refreshButton.Enabled = false;
            m_networkServers.Nodes.Clear();
            // The resource string is used as both key and text, so RemoveLoadingNode can find this
            // node by key.
            m_networkServers.Nodes.Add(Resources.LOADING_SQL_SERVERS, Resources.LOADING_SQL_SERVERS);
            m_networkServers.Enabled = false;
            // On the network tab the tree is now disabled, so SelectedServer returns empty and OK
            // is disabled.
            RefreshButton();

        }

        private void RemoveLoadingNode()
        {
            // Only the first call after a start finds the placeholder; later progress calls leave
            // the tree as it is.
            if (m_networkServers.Nodes.ContainsKey(Resources.LOADING_SQL_SERVERS))
            {
                m_networkServers.Nodes.RemoveByKey(Resources.LOADING_SQL_SERVERS);
                m_networkServers.Enabled = true;
            }
        }

        private void RefreshButton()
        {
            m_okButton.Enabled = !string.IsNullOrEmpty(this.SelectedServer);
        }

        private static void AddServerToView(string server, TreeView view)
        {
            // Names are upper-cased and used as node keys, so "dbhost" and "DBHOST" end up as one
            // node and repeat reports add nothing.
            server = server.ToUpper(CultureInfo.CurrentCulture);
            if (!view.Nodes.ContainsKey(server))
            {
                view.Nodes.Add(server, server);
            }
        }

        private void InitializeLocalServers()
        {
            m_localServers.SuspendLayout();
            try
            {
                m_localServers.Nodes.Clear();
                // The wait cursor covers the synchronous local enumeration, which blocks the UI
                // thread.
                using (new CursorSwitch(this, Cursors.WaitCursor))
                {
                    foreach (string server in ServerInstance.GetLocalServers())
                    {
                        AddServerToView(server, m_localServers);
                    }
                    // Select the first one
                    if (m_localServers.Nodes.Count > 0)
                    {
                        // Setting SelectedNode raises AfterSelect, which runs RefreshButton, so OK
                        // is enabled as soon as a local server exists.
                        m_localServers.SelectedNode = m_localServers.Nodes[0];
                    }
                }
            }
            finally
            {
                // In finally so layout resumes even if the local enumeration throws.
                m_localServers.ResumeLayout(true);
            }
        }

        private void BrowseServer_Load(object sender, EventArgs e)
        {
            InitializeLocalServers();
            // Start a SQL server enumeration thread
            m_thread = new LoadServerThread();
            // Handlers are attached before StartLoadServers so no progress or completion is
            // missed.
            m_thread.ProgressChanged += new EventHandler<LoadServerThread.ProgressChangedEventArgs>(LoadServerProgress);
            m_thread.Completed += new EventHandler<LoadServerThread.CompletedEventArgs>(LoadServerCompleted);
            StartLoadServers();
        }

        private void LoadServerProgress(object sender, LoadServerThread.ProgressChangedEventArgs e)
        {
            RemoveLoadingNode();
            // One event may carry several servers; each goes through the same de-duplication.
            foreach (LoadServerThread.ProgressData server in e.ProgressObjects)
            {
                AddServerToView(server.Server, m_networkServers);
            }
        }

        private void LoadServerCompleted(object sender, LoadServerThread.CompletedEventArgs e)
        {
            // Also covers a run that found no servers: the placeholder goes away and the tree is
            // left empty but enabled.
            RemoveLoadingNode();
            m_refreshButton.Enabled = true;

            if (e.Error != null)
            {
                // An enumeration failure is reported only after the tree and Refresh button are
                // restored.
                MessageBox.ShowGlobalExceptionDialog(e.Error);
            }
        }

        private void m_servers_AfterSelect(object sender, TreeViewEventArgs e)
        {
            RefreshButton();
        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshButton();
        }

        private void m_refreshButton_Click(object sender, EventArgs e)
        {
            StartLoadServers();
        }

        private void localServers_DoubleClick(object sender, EventArgs e)
        {
            if (m_localServers.SelectedNode != null)
            {
                // OK has DialogResult.OK, so this closes the dialog with the current selection.
                m_okButton.PerformClick();
            }
        }

        private void networkServers_DoubleClick(object sender, EventArgs e)
        {
            if (m_networkServers.SelectedNode != null)
            {
                m_okButton.PerformClick();
            }
        }

        private void BrowseServerDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            // Opens the help page for this dialog by its file name.
            HelpUtils.ShowHelp(this, "DA-AdGd_D_Browse_Servers.html");
        }
        #endregion
    }
}
