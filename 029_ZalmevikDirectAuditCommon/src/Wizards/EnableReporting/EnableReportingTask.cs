/*
 * Performs one pass of reporting configuration for an audit installation, choosing between three
 * paths by the mode and the script flag: disabling reporting, enabling it directly, or writing SQL
 * setup scripts. Run loads the installation through the connection. It then either clears
 * reporting on the audit stores and in the stored settings, or creates and fills the reporting
 * database, grants the reporting engine access on each management database, enables the chosen
 * audit stores, saves the sync frequency and publishes the settings. Failures in the per-store,
 * sync and settings steps are logged and gathered into one error text on the result. Loading,
 * database setup, permission grants and script generation are not wrapped, so their exceptions
 * leave Run. Progress steps go through the base Task, and the maximum of that progress depends on
 * the script flag.
 */
extern alias gateway;
namespace Zalmevik.DirectAudit.Common.Wizards.EnableReporting
{
    using System;
    using System.Security.Permissions;
    using System.Text;

    using Zalmevik.Garratia;
    using Zalmevik.DirectAudit.Common.Logic;
    using Zalmevik.DirectAudit.Common.Logic.Api;
    using Zalmevik.DirectAudit.Common.Logic.Api.DB;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase;
    using StoredProcedures = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

    public sealed class EnableReportingTask : Task
    {
        /// <summary>
        /// Matches the script path, which calls ReportProgress twice, once before each of the two
        /// script files.
        /// </summary>
        private const int SCRIPT_PROGRESS_MAX = 2;
        /// <summary>
        /// Upper bound used whenever the script flag is off. The direct-configure path calls
        /// ReportProgress three times, or four when the database is created first.
        /// </summary>
        private const int CONFIG_PROGRESS_MAX = 9;

        /// <summary>
        /// Name pattern handed to CreateScriptTask.CreateReportingServerScriptFile. This class
        /// never fills its four placeholders itself.
        /// </summary>
        private const string SETUP_SERVER =
            "Script1_ReportingServer_Setup_Server_{0}_{1}_{2}{3}.sql";

        /// <summary>
        /// Name pattern for the second script, passed the same way to
        /// CreateReportingDatabaseScriptFile.
        /// </summary>
        private const string SETUP_DATABASE =
            "Script2_ReportingServer_Database_{0}_{1}_{2}{3}.sql";

        /// <summary>
        /// Wizard input that drives every branch: mode, script flag, reporting server and database,
        /// engine, per-store choices, sync settings and script location.
        /// </summary>
        private readonly ReportingConfigurationData m_data;
        /// <summary>
        /// Used to load the Installation and, on the configure path, as the target of the
        /// sync-frequency stored procedure.
        /// </summary>
        private readonly Connection m_connection;

        public EnableReportingTask(
            ReportingConfigurationData data,
            Connection connection,
            ProgressFunc progFunc)
            : base(progFunc)
        {
            m_data = data;
            m_connection = connection;
        }

        /// <summary>
        /// Two steps in script mode, otherwise nine. This also applies to the disable path, which
        /// reports no progress.
        /// </summary>
        protected override int ProgressMax => 
            this.m_data.IsGenerateScript ? SCRIPT_PROGRESS_MAX : CONFIG_PROGRESS_MAX;

        protected override string ProgressStatus => m_data.IsGenerateScript ? 
            Properties.Resources.CONFIG_REPORTING_PROGRESS_SCRIPT : 
            Properties.Resources.CONFIG_REPORTING_PROGRESS_INSTALL;

        /// <summary>
        /// Code access security demands unmanaged-code permission from the immediate caller when it
        /// links to Run.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public EnableReportingResult Run()
        {
            Log.Verbose("Configuring Reporting. Mode = {0}.", m_data.Mode);
            // Gets one line per caught failure so that one failure does not hide another. It turns
            // into an empty string when nothing failed.
            StringBuilder errorMessage = new StringBuilder();
            // Copying the flag lets the caller know which fields are filled in: the script file
            // paths, or Server and Database.
            EnableReportingResult returnData = new EnableReportingResult()
            {
                IsGenerateScript = m_data.IsGenerateScript
            };

            Log.Verbose("Loading installation information");
            // A failure here propagates before anything has been changed.
            Installation installation = m_connection.LoadInstall();

            if (m_data.Mode == ReportingOperationMode.DisableReporting)
            {
                // To disable the reporting, reset each audit store.
                Log.Verbose("Disabling Reporting for installation {0}.", installation.Name);
                // Each store has its own try, so one store that fails is recorded and the loop
                // goes on to the rest. Only stores that are enabled at the moment are changed and
                // committed.
                foreach (AuditStore auditStore in installation.AuditStores)
                {
                    try
                    {
                        if (auditStore.IsReportingEnabled)
                        {
                            Log.Verbose(
                                "Disabling Reporting for Audit Store {0}.",
                                auditStore.Name);
                            auditStore.IsReportingEnabled = false;
                            auditStore.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = SafeFormat.Format(
                            Properties.Resources.ERROR_REPORTING_DISABLE_AUDIT_STORE,
                                auditStore.Name,
                                ex.Message);
                        Log.Error(message);
                        errorMessage.AppendLine(message);
                    }

                    Log.Verbose("Disabled Reporting for all Audit Stores.");
                }

                // Save to SCP
                Log.Verbose("Cleaning up Reporting settings from SCP.");
                // The stored settings are cleared even when some stores failed. Only
                // DirectAuditException is caught here; other exceptions leave Run.
                try
                {
                    // Empty strings wipe server, database and engine. CommitReporting saves them,
                    // then PublishAll republishes the installation.
                    installation.ReportingDatabaseServer = string.Empty;
                    installation.ReportingDatabaseName = string.Empty;
                    installation.ReportingEngine = string.Empty;
                    installation.CommitReporting();

                    ADPublication pub = new ADPublication(installation);
                    pub.PublishAll();
                    Log.Verbose("Cleaned up Reporting settings from SCP.");
                }
                catch (DirectAuditException ex)
                {
                    string message = SafeFormat.Format(
                        Properties.Resources.ERROR_REPORTING_SAVE_SETTINGS,
                        ex.Message);
                    Log.Error(message);
                    errorMessage.AppendLine(message);
                }
            }
            else if (m_data.Mode == ReportingOperationMode.ConfigureReporting)
            {
                // Enable the reporting.
                {
                    // Direct mode runs the SQL work against the servers now, instead of writing
                    // script files.
                    if (!m_data.IsGenerateScript)
                    {
                        // Create reporting database.
                        if (!Validation.DatabaseExists(m_data.ReportingServer) ||
                            Validation.IsEmptyDatabase(null, m_data.ReportingServer))
                        {
                            ReportProgress();

                            Log.Verbose("Creating Reporting database");
                            // This step, default data and the permission loop have no try. An
                            // exception here ends Run, so stores, sync frequency and settings stay
                            // unchanged.
                            ReportingDatabase.Setup(
                                m_data.ReportingServer,
                                string.Empty,
                                string.Empty,
                                string.Empty,
                                m_data.ReportingEngine);
                        }

                        ReportProgress();

                        Log.Verbose("Setting default data in Reporting database");
                        // Writes the default data tied to this installation's Id, so it has to run
                        // after the database exists.
                        ReportingDatabase.SetupDefaultData(
                            m_data.ReportingServer,
                            installation.Id);

                        ReportProgress();

                        // Assign user role on audit server database
                        Log.Verbose("Assigning permissions to Reporting Engine on Audit Server database.");
                        // Every management database gets the reporting engine account added
                        // through UserAccountAdd.
                        foreach (ManagementDatabase manDatabase in installation.ManagementDatabases)
                        {
                            Log.Verbose("Assigning user role to Reporting Engine {0} on Audit Server database {1}-{2}",
                                m_data.ReportingServer,
                                manDatabase.ServerName,
                                manDatabase.DatabaseName);
                            // Opens an impersonated connection to that server and database. The
                            // using block releases it after each call.
                            using (var imp = ImpersonateConnection.Impersonate(new ImpersonateConnectionInfo(
                                manDatabase.ServerName, manDatabase.DatabaseName, null, null, null)))
                            {
                                StoredProcedures.UserAccountAdd.Input spInput =
                                    new StoredProcedures.UserAccountAdd.Input(m_data.ReportingEngine);
                                StoredProcedures.UserAccountAdd.ExecuteNonQuery(imp.ConnectionString, spInput);
                            }
                        }
                        ReportProgress();

                        // Enable Audit Stores
                        Log.Verbose("Enabling Audit Stores for Reporting.");
                        // The loop walks the wizard's choices, not the installation's stores. An
                        // entry whose EnableReporting is false is looked up but left alone, so
                        // this path never turns reporting off.
                        foreach (ReportingDataSource reportingDataSource in m_data.AuditStores)
                        {
                            try
                            {
                                Log.Verbose(
                                    "Enabling Reporting for Audit Store {0}.",
                                    reportingDataSource.AuditStoreName);
                                // The lookup sits inside the try, so a bad id is recorded for that
                                // store only.
                                AuditStore auditStore = installation.GetAuditStore(reportingDataSource.AuditStoreId);
                                if (reportingDataSource.EnableReporting)
                                {
                                    auditStore.IsReportingEnabled = true;
                                    auditStore.Commit();
                                }
                            }
                            catch (Exception ex)
                            {
                                string message = SafeFormat.Format(
                                    Properties.Resources.ERROR_REPORTING_ENABLE_AUDIT_STORE,
                                    reportingDataSource.AuditStoreName,
                                    ex.Message);
                                Log.Error(message);
                                errorMessage.AppendLine(message);
                            }
                        }

                        // Save Reporting Sync Frequency setting in Audit Server database.
                        try
                        {
                            // The interval unit enum is cast to int for the stored procedure. The
                            // procedure runs on the connection's database, not on the reporting
                            // server.
                            var spInput = new StoredProcedures.ReportingSyncFrequencySet.Input(
                                    m_data.SyncInterval,
                                    (int)m_data.SyncIntervalUnit,
                                    m_data.SyncSchedule);
                            StoredProcedures.ReportingSyncFrequencySet
                                .ExecuteNonQuery(m_connection.ConnectionString, spInput);
                        }
                        catch (Exception ex)
                        {
                            string message = SafeFormat.Format(
                                Properties.Resources.ERROR_SAVE_REPORTING_SETTINGS,
                                ex.Message);
                            Log.Error(message);
                            errorMessage.AppendLine(message);
                        }

                        // Save Reporting setting in SCP.
                        Log.Verbose("Saving Reporting settings in SCP.");
                        try
                        {
                            // Stores the reporting location and engine that the disable path later
                            // clears, then commits and publishes them as in that path.
                            installation.ReportingDatabaseServer = m_data.ReportingServer.Server;
                            installation.ReportingDatabaseName = m_data.ReportingServer.Database;
                            installation.ReportingEngine = m_data.ReportingEngine;
                            installation.CommitReporting();

                            ADPublication pub = new ADPublication(installation);
                            pub.PublishAll();
                            Log.Verbose("Saved Reporting settings in SCP.");
                        }
                        catch (DirectAuditException ex)
                        {
                            string message = SafeFormat.Format(
                                Properties.Resources.ERROR_REPORTING_SAVE_SETTINGS,
                                ex.Message);
                            Log.Error(message);
                            errorMessage.AppendLine(message);
                        }

                        // Set even when saving the settings failed; ErrorMessages tells the caller
                        // about such failures.
                        returnData.Server = m_data.ReportingServer.Server;
                        returnData.Database = m_data.ReportingServer.Database;
                    }
                    else
                    {
                        // Generate scripts.
                        ReportProgress();

                        Log.Verbose("Generating SQL server script to create Reporting Database");
                        // Only writes files to ScriptLocation and runs nothing on the server. The
                        // returned path of each file goes to the caller.
                        returnData.SetupServerScriptFile = CreateScriptTask.CreateReportingServerScriptFile(
                            m_data.ReportingServer.Database,
                            m_data.ScriptLocation,
                            SETUP_SERVER);

                        ReportProgress();

                        Log.Verbose("Generating SQL database script to create Reporting Database");
                        // Unlike the server script, this one also receives the reporting engine.
                        returnData.SetupDatabaseScriptFile = CreateScriptTask.CreateReportingDatabaseScriptFile(
                            m_data.ReportingServer.Database,
                            m_data.ScriptLocation,
                            SETUP_DATABASE,
                            m_data.ReportingEngine);
                    }
                }
            }

            // In disable mode, and for any other mode, only ErrorMessages and IsGenerateScript are
            // set on the result.
            returnData.ErrorMessages = errorMessage.ToString();
            return returnData;
        }
    }

}
