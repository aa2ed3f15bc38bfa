/*
 * Lets the user pick a SQL Server database from a list that fills in while a background worker
 * checks each database in turn. The constructor only stores the settings. The Load handler adds a
 * placeholder row, disables the list and starts LoadDatabaseThread with those settings. The worker
 * lists the server's databases and runs the checks for the wanted database type on each one. It
 * turns their outcome, or the exception they throw, into a BrowseDatabaseResult and reports that
 * as progress. The progress handler drops the placeholder and puts selectable rows ahead of
 * grayed-out ones. SelectedDatabase and the OK button both judge a row through IsValidItem and the
 * result kept in its Tag.
 */
extern alias gateway;
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    public sealed partial class BrowseDatabaseDialog : Form
    {
        /// <summary>
        /// Created in the Load handler; the designer's Dispose override disposes it when it is not
        /// null.
        /// </summary>
        private LoadDatabaseThread m_thread = null;

        private Connection m_connection;

        private string m_server;

        private DatabaseType m_type;

        private bool m_isV1DirectAudit;

        /// <summary>
        /// Insertion point for the next valid row, which is also the number of valid rows added so
        /// far. Example: results arrive as valid A, invalid B, valid C. A goes in at 0 and the
        /// index becomes 1. B is appended, giving [A, B]. C goes in at 1, giving [A, C, B], and the
        /// index becomes 2.
        /// </summary>
        private int m_lastValidDatabaseIndex = 0;

        private bool m_allowEmptyDatabase;

        /// <summary>
        /// Not passed to the worker: it only changes which rows IsValidItem accepts, not how
        /// databases are classified.
        /// </summary>
        private bool m_allowAccessDeniedDatabase;
        
        private bool m_checkDatabaseGuid;

        private string m_additionalConnectionParameters;

        public BrowseDatabaseDialog(Connection connection, string server, string additionalConnectionParameters, DatabaseType type,
                                    bool isV1DirectAudit, bool allowEmptyDatabase, bool allowAccessDeniedDatabase, bool checkDatabaseGuid)
        {
            // The connection may be null here; it is only traced when present.
            if (connection != null)
            {
                connection.Trace();
            }
            Log.Verbose("Server: {0}", server);
            Log.Verbose("Database type: {0}", type);
            Log.Verbose("V1 Database: {0}", isV1DirectAudit);
            Log.Verbose("Allow Empty Database: {0}", allowEmptyDatabase);
            Log.Verbose("Allow Access Denied Database: {0}", allowAccessDeniedDatabase);

            InitializeComponent();

            m_connection = connection;
            m_server = server;
            m_type = type;
            m_isV1DirectAudit = isV1DirectAudit;
            m_allowEmptyDatabase = allowEmptyDatabase;
            m_allowAccessDeniedDatabase = allowAccessDeniedDatabase;
            m_checkDatabaseGuid = checkDatabaseGuid;
            m_additionalConnectionParameters = additionalConnectionParameters;
        }

        /// <summary>
        /// Returns an empty string when nothing is selected or when the selected row is a
        /// grayed-out, non-selectable result.
        /// </summary>
        public string SelectedDatabase
        {
            get
            {
                string selected = string.Empty;
                if (m_databases.SelectedItems.Count > 0 && IsValidItem(m_databases.SelectedItems[0]))
                {
                    selected = m_databases.SelectedItems[0].Text;
                }

                return selected;
            }
        }

        /// <summary>
        /// The placeholder is found by key, because its Name was set to its own text. Both the
        /// progress and completed handlers call this. Only the first call finds the placeholder and
        /// re-enables the list; later calls do nothing.
        /// </summary>
        private void RemoveLoadingNode()
        {
            if (m_databases.Items.ContainsKey(Properties.Resources.RETRIEVING_DATA))
            {
                m_databases.Items.RemoveByKey(Properties.Resources.RETRIEVING_DATA);
                m_databases.Enabled = true;
            }
        }

        /// <summary>
        /// Relies on every row except the placeholder having its Tag set to a BrowseDatabaseResult
        /// in LoadDatabaseProgress. Valid is always accepted; AccessDenied is accepted only when
        /// access-denied databases are allowed; Invalid, AlreadyExists and Unknown never are.
        /// </summary>
        private bool IsValidItem(ListViewItem item)
        {
            BrowseDatabaseResult result = (BrowseDatabaseResult)item.Tag;

            return result == BrowseDatabaseResult.Valid || m_allowAccessDeniedDatabase && result == BrowseDatabaseResult.AccessDenied;
        }

        private void BrowseDatabaseDialog_Load(object sender, EventArgs e)
        {
            // Name equals the text so that RemoveLoadingNode can remove this row by key.
            m_databases.Items.Add(new ListViewItem(Properties.Resources.RETRIEVING_DATA) { Name = Properties.Resources.RETRIEVING_DATA });

            m_thread = new LoadDatabaseThread();
            m_thread.ProgressChanged += LoadDatabaseProgress;
            m_thread.Completed += LoadDatabaseCompleted;

            // The values after the form must stay in this order, because Run reads them by index 0
            // to 6.
            m_thread.Start(this, m_connection, m_server, m_type, m_isV1DirectAudit, m_allowEmptyDatabase, m_checkDatabaseGuid, m_additionalConnectionParameters);

            // The list stays disabled until the placeholder is removed, so the placeholder row
            // cannot be selected.
            m_databases.Enabled = false;

            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        }

        private void LoadDatabaseCompleted(object sender, LoadDatabaseThread.CompletedEventArgs e)
        {
            // Also removes the placeholder here, so it does not linger when no progress ever
            // arrived, for example with no databases or an early failure.
            this.Cursor = System.Windows.Forms.Cursors.Default;
            RemoveLoadingNode();

            if (e.Error != null)
            {
                MessageBox.ShowGlobalExceptionDialog(e.Error);
            }
        }

        private void LoadDatabaseProgress(object sender, LoadDatabaseThread.ProgressChangedEventArgs e)
        {
            RemoveLoadingNode();

            // Populate with new data.
            foreach (LoadDatabaseThread.ProgressData data in e.ProgressObjects)
            {
                // The first column is the database name and the second is the display text for its
                // result; the raw result goes into Tag so IsValidItem can judge the row later.
                ListViewItem databaseItem = new ListViewItem(new string[] { data.Database, DisplayString.Get(data.BrowseResult) })
                {
                    Tag = data.BrowseResult
                };

                bool isValidDatabase = IsValidItem(databaseItem);
                if (!isValidDatabase)
                {
                    databaseItem.ForeColor = Color.FromKnownColor(KnownColor.GrayText);
                }

                // put valid database first
                if (isValidDatabase)
                {
                    // Valid rows are inserted after the earlier valid rows, while non-valid rows
                    // are appended, so all valid rows stay above the grayed-out ones in arrival
                    // order.
                    this.m_databases.Items.Insert(this.m_lastValidDatabaseIndex++, databaseItem);
                }
                else
                {   
                    this.m_databases.Items.Add(databaseItem);
                }
            }
        }

        private void m_databases_SelectedIndexChanged(object sender, EventArgs e)
        {
            // OK is enabled only while a selectable row is selected, which keeps it in step with
            // SelectedDatabase.
            m_okButton.Enabled = m_databases.SelectedItems.Count > 0 && IsValidItem(m_databases.SelectedItems[0]);
        }

        private void m_databases_DoubleClick(object sender, EventArgs e)
        {
            if (m_databases.SelectedItems.Count > 0)
            {
                // When a grayed-out row is selected, the OK button has been disabled by the
                // selection handler, and WinForms' PerformClick does nothing on a disabled button,
                // so the dialog does not close.
                m_okButton.PerformClick();
            }
        }

        private void BrowseDatabaseDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "DA-AdGd_D_Browse_DB.html");
        }

        #region ----> Load database thread <----
        private partial class LoadDatabaseThread : WorkerThread<LoadDatabaseThread.ProgressData, LoadDatabaseThread.ResultData>
        {
            public LoadDatabaseThread()
                : base()
            {

            }

            /// <summary> The databases come as progress; the thread has no result of its own. </summary>
            internal struct ResultData { }

            /// <summary>
            /// Name given to the worker thread.
            /// </summary>
            protected override string Name { get { return "Load database thread"; } }

            /// <summary>
            /// Argument indices match the order of the values given to Start in the Load handler.
            /// </summary>
            protected override void Run(object[] arguments)
            {
                // Get all the arguments in this specified order
                Connection connection = (Connection)arguments[0];
                string server = (string)arguments[1];
                DatabaseType type = (DatabaseType)arguments[2];
                bool isV1DirectAudit = (bool)arguments[3];
                bool allowEmptyDatabase = (bool)arguments[4];
                bool checkDatabaseGuid = (bool)arguments[5];
                string additionalConnectionParameters = (string) arguments[6];
                // Server name used for validation and in the error logs; it starts as the plain
                // server name for each database.
                string fqdnServer = null;

                Log.Verbose("Load databases in server {0}, type = {1}, is version 1 database = {2}, " + 
                    "allow empty database = {3} ConnectionParameters = {4}",
                            server, type, isV1DirectAudit, allowEmptyDatabase, additionalConnectionParameters);

                try
                {
                    // Loop getting all the databases from the SqlServer.
                    foreach (string database in ServerInstance.GetDatabases(server, additionalConnectionParameters))
                    {
                        Log.Verbose("Loaded database: {0}", database);
                        //
                        // This is code concurrency; we check the flag as soon as we extract the 
                        // next item, but the validate below may take a while.  The code is still
                        // thread-safe while it is being changed -- we'll see the change first.
                        //
                        if (IsCancellationPending)
                        {
                            // Rows already reported stay in the list; the remaining databases are
                            // simply not checked.
                            break;
                        }

                        // Reset on every database, because the non-V1 audit store path may have
                        // replaced it with a resolved name on the previous pass.
                        fqdnServer = server;
                        // Stays Unknown if no type branch matches, for example any DatabaseType
                        // other than ManagementDatabase or AuditStoreDatabase.
                        BrowseDatabaseResult dbType = BrowseDatabaseResult.Unknown;
                        try
                        {
                            // validate database name, disallow to select a database with invalid name (System namespace collision)
                            Validation.ValidateDatabaseName(database);
                            // An empty management database is accepted without further checks. A
                            // non-empty one must pass ValidateManagementDatabase, or its exception
                            // is mapped to a result by the catch clauses below.
                            if (type == DatabaseType.ManagementDatabase)
                            {
                                if (!Validation.IsEmptyDatabase(connection, fqdnServer, database, additionalConnectionParameters))
                                {
                                    Validation.ValidateManagementDatabase(connection, fqdnServer, database, additionalConnectionParameters);
                                }

                                dbType = BrowseDatabaseResult.Valid;
                            }
                            else if (type == DatabaseType.AuditStoreDatabase)
                            {
                                if (isV1DirectAudit)
                                {
                                    bool isV1DirectAuditDatabase = Validation.IsV1DirectAuditDatabase(connection, fqdnServer, database, additionalConnectionParameters);
                                    if (isV1DirectAuditDatabase)
                                    {
                                        Validation.ValidateV1DirectAuditDatabase(connection, fqdnServer, database, additionalConnectionParameters);
                                    }

                                    // A database that is not a V1 database is marked Invalid
                                    // without any exception; a V1 database that fails its
                                    // validation is classified by the catch clauses instead.
                                    dbType = isV1DirectAuditDatabase ? BrowseDatabaseResult.Valid : BrowseDatabaseResult.Invalid;
                                }
                                else
                                {
                                    // Detection uses the plain server name; only the resolved name
                                    // that comes out of it is used for the checks that follow.
                                    if (Validation.IsAwsRdsSqlServer(connection, server, database, additionalConnectionParameters))
                                    {
                                        ImpersonateConnectionInfo impersonateConnectionInfo = new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters);

                                        fqdnServer = ServerInstance.GetAwsRdsFqdnServerName(connection.ADForest, connection, impersonateConnectionInfo, server);
                                    }

                                    // get fqdn server name for validation
                                    // fqdn server name is not currently used for failover scenarios, so no need to check for latency.
                                    // fqdn server name might return null if naming context or dns name has not been loaded yet
                                    else
                                    {
                                        fqdnServer = ServerInstance.GetFqdnServerName(connection.ADForest, server);
                                    }

                                    if (Validation.IsEmptyDatabase(connection, fqdnServer, database, additionalConnectionParameters))
                                    {
                                        // Empty audit stores are accepted or grayed out according
                                        // to allowEmptyDatabase; they are not validated.
                                        dbType = allowEmptyDatabase ? BrowseDatabaseResult.Valid : BrowseDatabaseResult.Invalid;
                                    }
                                    else
                                    {
                                        Validation.ValidateAuditStoreDatabase(connection, fqdnServer, database, additionalConnectionParameters, checkDatabaseGuid);
                                        dbType = BrowseDatabaseResult.Valid;
                                    }
                                }
                            }
                        }
                        catch (AlreadyUsedByAnotherInstallationException ex)
                        {
                            Log.Error("Database already used by another installation failed:{0}, server:{1}, type:{2}, error={3}", database, fqdnServer, type, ex);
                            dbType = BrowseDatabaseResult.Invalid;
                        }
                        catch (AlreadyExistsException ex)
                        {
                            Log.Error("Database already exists failed:{0}, server:{1}, type:{2}, error={3}", database, fqdnServer, type, ex);
                            dbType = BrowseDatabaseResult.AlreadyExists;
                        }
                        catch (AuthenticationException ex)
                        {
                            Log.Error("Database authentication failed:{0}, server:{1}, type:{2}, error={3}",
                                      database, fqdnServer, type, ex);
                            // These rows become selectable only when the dialog was built to allow
                            // access-denied databases.
                            dbType = BrowseDatabaseResult.AccessDenied;
                        }
                        catch (ValidationException ex)
                        {
                            Log.Error("Database validation failed:{0}, server:{1}, type:{2}, error={3}",
                                      database, fqdnServer, type, ex);
                            dbType = BrowseDatabaseResult.Invalid;
                        }
                        catch (StoredProcedureNotFoundException ex)
                        {
                            Log.Error("Database stored procedure not found failed:{0}, server:{1}, type:{2}, error={3}",
                                      database, fqdnServer, type, ex);
                            dbType = BrowseDatabaseResult.Invalid;
                        }
                        catch (DirectAuditException ex)
                        {
                            Log.Error("Invalid database:{0}, server:{1}, type:{2}, error={3}",
                                      database, fqdnServer, type, ex);
                            // Unknown is the same result left when no type branch applied, and
                            // IsValidItem never accepts it.
                            dbType = BrowseDatabaseResult.Unknown;
                        }

                        // Every checked database is reported exactly once, whatever its result,
                        // unless an exception not listed above ends the loop first.
                        ReportProgress(new ProgressData(database, dbType));
                    }
                }
                catch (SqlException ex)
                {
                    // A SqlException from either the enumeration or a validation ends the whole
                    // loop; databases already reported remain in the list.
                    ExceptionHandler.HandleSqlException(ex);
                }
                // Set after the loop whether it ended normally, by cancellation or after a
                // SqlException.
                IsCancelled = IsCancellationPending;
            }

            #region ----> Progress/Result formats <----

            /// <summary>
            /// One reported database: its name and how it was classified, which become one row's
            /// text and Tag.
            /// </summary>
            public struct ProgressData
            {
                public string Database;
                public BrowseDatabaseResult BrowseResult;

                public ProgressData(string database, BrowseDatabaseResult browseResult)
                {
                    Database = database;
                    BrowseResult = browseResult;
                }
            }
            #endregion

        }

        #endregion
    }
}
