using System;
using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Logic;
using System.Data.SqlClient;
using Zalmevik.Garratia;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms")]
    public partial class BrowseLoginDialog : Form
    {
        #region ----> Private members <----

        private LoadLoginThread m_thread = null;
        
        private string m_server;

        private string m_database;

        private string m_additionalConnectionParameters;

        #endregion


        #region ----> Construction <----

        public BrowseLoginDialog(string server, string database, string additionalConnectionParameters)
        {
            InitializeComponent();

            m_server = server;
            m_database = database;
            m_additionalConnectionParameters = additionalConnectionParameters;
        }

        #endregion

        #region ---> Public <----

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms")]
        public string SelectedLogin
        {
            // Returns null when nothing is selected.
            get { return m_loginList.SelectedItem as string; }
        }

        #endregion

        #region ----> Events <----

        private void m_loginList_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_okButton.Enabled = (m_loginList.SelectedItems.Count > 0);
        }

        private void BrowseLoginDialog_Load(object sender, EventArgs e)
        {
            m_thread = new LoadLoginThread();
            m_thread.ProgressChanged += LoadLoginProgressChanged;
            m_thread.Completed += LoadLoginCompleted;

            // The argument order here must match the casts at the top of LoadLoginThread.Run.
            m_thread.Start(this, m_server, m_database, m_additionalConnectionParameters);
        }

        private void LoadLoginCompleted(object sender, LoadLoginThread.CompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.ShowGlobalExceptionDialog(e.Error);
            }

            // Preselects the first login after loading, unless the user has already chosen one, so
            // that OK is enabled.
            if (m_loginList.Items.Count > 0 && m_loginList.SelectedItems.Count == 0)
            {
                m_loginList.SelectedIndex = 0;
            }
        }

        private void LoadLoginProgressChanged(object sender, LoadLoginThread.ProgressChangedEventArgs e)
        {
            m_loginList.BeginUpdate();
            try
            {
                foreach (LoginData loginData in e.ProgressObjects)
                {
                    // The same login can arrive from both the named database and master.
                    // Items.Contains uses ordinal string equality, so only exact duplicates are
                    // skipped, and names that differ only in case both appear.
                    if (!m_loginList.Items.Contains(loginData.Login))
                    {
                        m_loginList.Items.Add(loginData.Login);
                    }
                }
            }
            finally
            {
                m_loginList.EndUpdate();
            }
        }

        private void m_loginList_DoubleClick(object sender, EventArgs e)
        {
            // PerformClick does nothing while OK is disabled, which is the case when nothing is
            // selected.
            m_okButton.PerformClick();
        }

        private void BrowseLoginDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "DA-AdGd_D_Browse_Login.html");
        }

        #endregion

        #region ----> Progress/Result formats <----

        private struct LoginData
        {
            public string Login;

            public LoginData(string login)
            {
                Login = login;
            }
        }

        /// <summary> The logins come as progress; the thread has no result of its own. </summary>
        private struct ResultData { }
        #endregion

        #region ----> Load login thread <----
        private class LoadLoginThread : WorkerThread<LoginData, ResultData>
        {
            public LoadLoginThread()
                : base()
            {

            }

            protected override string Name { get { return "Load sql logins thread."; } }

            /// <summary>
            /// Logins are listed in two passes: first from the named database, if one was given,
            /// and then from master. A failure in the first pass still lets the second pass run.
            /// </summary>
            protected override void Run(object[] arguments)
            {
                string server = (string)arguments[0];
                string database = (string)arguments[1];
                string additionalConnectionParameters = (string)arguments[2];

                // Get login list from database
                if (!string.IsNullOrEmpty(database))
                {
                    try
                    {
                        foreach (string login in ServerInstance.GetSqlLogins(server, database, additionalConnectionParameters))
                        {
                            //
                            // WorkerThread Concurrency - This code works fine because the
                            // flag is checked immediately before we extract an item; the
                            // queued items are thread-safe while the flag changes.  While
                            // in our local loop we'll just assume that there is something
                            // for us to do.
                            //
                            if (IsCancellationPending)
                            {
                                break;
                            }

                            // Does not need to compare case insensitive here. Because if we remove duplicates here, 
                            // other database item will lose the chance to get populated.
                            // Thanks to the code in BrowseLoginDialog.LoadLoginProgressChanged, duplicates are ignored there.
                            ReportProgress(new LoginData(login));
                        }
                    }
                    catch(SqlException ex)
                    {
                        // Only the message goes to the log. The dialog shows no error, so a
                        // permissions failure just yields fewer logins.
                        Log.Error("Failed to execute SqlLoginList stored proc, server: {0}, database: {1}, connection params: {3}, error: {2}",
                            server, database, ex.Message, additionalConnectionParameters);
                        // intentionally swallow up the exception to hide the detail about SqlServer Permission
                    }
                }

                // Get login list from master database
                try
                {
                    foreach (string login in ServerInstance.GetSqlLogins(server, additionalConnectionParameters))
                    {
                        //
                        // WorkerThread Concurrency - This code works fine because the
                        // flag is checked immediately before we extract an item; the
                        // queued items are thread-safe while the flag changes.  While
                        // in our local loop we'll just assume that there is something
                        // for us to do.
                        //
                        if (IsCancellationPending)
                        {
                            break;
                        }

                        // Does not need to compare case insensitive here. Because if we remove duplicates here, 
                        // other database item will lose the chance to get populated.
                        // Thanks to the code in BrowseLoginDialog.LoadLoginProgressChanged, duplicates are ignored there.
                        ReportProgress(new LoginData(login));
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get sql logins, server: {0}, connection params: {2}, error: {1}",
                        server, ex.Message, additionalConnectionParameters);

                    // intentionally swallow up the exception to hide the detail about SqlServer Permission
                }

                // A cancellation during the first pass does not skip the master pass. The master
                // loop breaks on its first item instead.
                IsCancelled = IsCancellationPending;
            }
        }
        #endregion

    }
}
