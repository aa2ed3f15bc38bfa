/*
 * Builds, seeds, upgrades and queries the reporting SQL database. Setup runs a server-level script
 * and then a database-level script, both generated by the reporting library. SetupDefaultData then
 * fills lookup tables from enum values and stores the installation id, and Upgrade runs the
 * upgrade script on an existing database. Every database call runs inside an ImpersonateConnection
 * opened from an ImpersonateConnectionInfo, and each SqlException is logged with its context and
 * passed to ExceptionHandler.HandleSqlException. Instance properties take the server and database
 * names from the Installation, check the cached IsOwner, and then query either the reporting
 * database directly or the gateway database on its behalf.
 */
extern alias gateway;
extern alias reporting;
using System;
using System.Data.SqlClient;
using SDevPrincipal = System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using reporting::Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures;
using Zalmevik.Garratia;
using GatewaySP = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using SessionReview = gateway::Zalmevik.DirectAudit.GatewayDatabase.SessionStatus;
using WindowsEventType = gateway::Zalmevik.DirectAudit.GatewayDatabase.WashEventType;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// A representation of the Reporting database
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class ReportingDatabase : Database
    {
        //The default database name
        public const string DEFAULT_DATABASE_NAME = "DirectAuditReport";

        /// <summary>
        /// Setup Reporting database on specified server by using the connection info
        /// </summary>
        /// <param name="info">Connection info to an existing instance</param>
        /// <param name="dataLocation">Database data file location</param>
        /// <param name="logLocation">Database log file location</param>
        /// <param name="fullTextLocation">Full-text location</param>
        /// <param name="reportingEngine">Reporting engine service account domain name.</param>
        public static void Setup(ImpersonateConnectionInfo info, string dataLocation, string logLocation, string fullTextLocation, string reportingEngine)
        {
            // Only info is checked here; the data, log and full-text locations go to the script
            // generators exactly as given.
            if (info == null)
                throw new System.ArgumentNullException("info");

            // A null or empty engine account is replaced by this computer's account name before
            // any script is built. SetupReportingEngine does not do this: it rejects an empty
            // account.
            if (string.IsNullOrEmpty(reportingEngine))
                reportingEngine = Zalmevik.Garratia.SystemInfo.GetComputerAccountName();

            Log.Verbose("Setting up Reporting database on {0}-{1}. Data location = {2} Log location = {3} Full-text location = {4} Reporting Engine = {5}",
                info.Server, info.Database, dataLocation, logLocation, fullTextLocation, reportingEngine);

            //Do setup.
            bool useTrustworthy = !Validation.GetDatabaseProperty<bool>(info, "is_trustworthy_on");
            // useTrustworthy is read just above, before this impersonation scope opens, and is the
            // inverse of the database's is_trustworthy_on property. For example, when the property
            // reads false, true is passed to the server script; when it already reads true, false
            // is passed. The impersonated connection is disposed when this block ends, after both
            // scripts have run or failed.
            using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    // The server script runs on the server-level ServerConnectionString, not the
                    // database-level ConnectionString that Upgrade uses. It receives the database
                    // name, both file locations and the trustworthy flag.
                    Execute(impersonate.ServerConnectionString, reporting::Zalmevik.DirectAudit.ReportingDatabase.SqlScripts.GetSetupServerScript(
                        info.Database, dataLocation, logLocation, useTrustworthy));
                }
                catch (SqlException e)
                {
                    // Each script has its own try block, so the log names the failing step and
                    // only the locations that step used.
                    Log.Error("Error occurs when setup server (connection={0}, data location={1}, log location={2}) Reason: {3}",
                        impersonate.ServerConnectionString, dataLocation, logLocation, e.Message);

                    // Whether control goes on to the database script after a server-script failure
                    // depends on whether HandleSqlException throws or returns.
                    Logic.ExceptionHandler.HandleSqlException(e);
                }

                try
                {
                    // The database script runs after the server script, in the same impersonation
                    // scope and on the same server connection string. It is built from the
                    // database name, the full-text location, the engine account and the embedded
                    // reporting assembly, as GetSetupDatabaseScript shows.
                    Execute(impersonate.ServerConnectionString, GetSetupDatabaseScript(info.Database, 
                        fullTextLocation, reportingEngine));
                }
                catch (SqlException e)
                {
                    Log.Error("Error occurs when setup database (connection={0}, full text location={1}) Reason: {2}",
                        impersonate.ServerConnectionString, fullTextLocation, e.Message);

                    Logic.ExceptionHandler.HandleSqlException(e);
                }
                // This line is reached whenever neither handler call threw, so by itself it does
                // not show that both scripts succeeded.
                Log.Verbose("Reporting database setup completed.");
            }
        }

        /// <summary>
        /// Get the script to set up server
        /// </summary>
        /// <param name="database">Database Name in SQL</param>
        /// <param name="dataLocation">Database data file location</param>
        /// <param name="logLocation">Database log file location</param>
        /// <returns>the script</returns>
        public static string GetSetupServerScript(string database, string dataLocation, string logLocation)
        {
            // This public helper calls the three-argument generator, which takes no trustworthy
            // flag. Setup calls the four-argument form instead, so a script obtained here can
            // differ from the one Setup executes.
            return reporting::Zalmevik.DirectAudit.ReportingDatabase.SqlScripts.GetSetupServerScript(database, dataLocation, logLocation);
        }

        /// <summary>
        /// Get the script to set up database
        /// </summary>
        /// <param name="database">Database Name in SQL</param>
        /// <param name="fullTextLocation">Full-text location</param>
        /// <param name="reportingEngine">Reporting engine service account domain name.</param>
        /// <returns>the script</returns>
        public static string GetSetupDatabaseScript(string database, string fullTextLocation, string reportingEngine)
        {
            // The reporting assembly is embedded in this assembly as a manifest resource. The name
            // passed here must match the embedded name exactly, including its namespace prefix,
            // because GetManifestResourceStream returns null when no resource has that name.
            // Upgrade reads the same resource.
            return reporting::Zalmevik.DirectAudit.ReportingDatabase.SqlScripts.GetSetupDatabaseScript(database, fullTextLocation, reportingEngine, Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectAudit.Common.Logic.Zalmevik.DirectAudit.ReportingDatabase.dll"));
        }

        /// <summary>
        /// Setup default data for the Reporting database
        /// </summary>
        /// <param name="info">Connection info to an existing Reporting database on SQL Server</param>
        public static void SetupDefaultData(ImpersonateConnectionInfo info, Guid installationId)
        {
            // Only info is checked before any lookup rows are written; installationId is stored as
            // given at the end.
            if (info == null)
                throw new System.ArgumentNullException("info");

            // One try wraps all the seeding. Each Add helper catches its own SqlException, so this
            // outer catch sees failures from the installation-id step or from a handler that
            // rethrows.
            try
            {
                // Lookup rows are written group by group, each as an id and name taken from an
                // enum member. For AgentState.Running, the id is (byte)AgentState.Running and the
                // name is its ToString result, "Running". Renaming an enum member therefore
                // changes the stored name, and changing its numeric value changes the stored key.
                Log.Verbose(SafeFormat.Format("Setting default data for Reporting database {0}-{1}", info.Server, info.Database));
                //AuditStoreDatabaseType
                AddAuditStoreDatabaseType(info, (byte)AuditStoreDatabaseType.WindowsAndUnix, AuditStoreDatabaseType.WindowsAndUnix.ToString());
                // Each helper call opens and disposes its own impersonated connection. This method
                // therefore opens one connection per lookup row, plus one more for the
                // installation id.
                AddAuditStoreDatabaseType(info, (byte)AuditStoreDatabaseType.Unix, AuditStoreDatabaseType.Unix.ToString());
                
                // AgentState
                AddAgentStateType(info, (byte)AgentState.Unknown, AgentState.Unknown.ToString());
                // AgentState values are cast to byte to match AddAgentStateType's id parameter.
                // Under C#'s default unchecked conversion, a member value above 255 would wrap
                // around rather than fail.
                AddAgentStateType(info, (byte)AgentState.Stopped, AgentState.Stopped.ToString());
                AddAgentStateType(info, (byte)AgentState.Initializing, AgentState.Initializing.ToString());
                AddAgentStateType(info, (byte)AgentState.DeterminingInstallation, AgentState.DeterminingInstallation.ToString());
                AddAgentStateType(info, (byte)AgentState.InstallationNotConfigured, AgentState.InstallationNotConfigured.ToString());
                AddAgentStateType(info, (byte)AgentState.DeterminingAuditStore, AgentState.DeterminingAuditStore.ToString());
                AddAgentStateType(info, (byte)AgentState.AgentNotInAuditStoreScope, AgentState.AgentNotInAuditStoreScope.ToString());
                AddAgentStateType(info, (byte)AgentState.CollectorNotConnected, AgentState.CollectorNotConnected.ToString());
                AddAgentStateType(info, (byte)AgentState.SpoolPartitionFull, AgentState.SpoolPartitionFull.ToString());
                AddAgentStateType(info, (byte)AgentState.Running, AgentState.Running.ToString());

                // AgentType
                AddAgentType(info, (byte)AgentType.Unknown, AgentType.Unknown.ToString());
                // AgentType rows go through AddAgentType and its own procedure, separate from the
                // agent state rows above.
                AddAgentType(info, (byte)AgentType.Windows, AgentType.Windows.ToString());
                AddAgentType(info, (byte)AgentType.Unix, AgentType.Unix.ToString());

                // CollectorState
                AddCollectorStateType(info, (byte)CollectorState.Unknown, CollectorState.Unknown.ToString());
                // Collector states are seeded from their own enum, not from the agent state list.
                // They include members that the agent states lack, such as AddressInUse and the
                // audit store conditions.
                AddCollectorStateType(info, (byte)CollectorState.Stopped, CollectorState.Stopped.ToString());
                AddCollectorStateType(info, (byte)CollectorState.Initializing, CollectorState.Initializing.ToString());
                AddCollectorStateType(info, (byte)CollectorState.DeterminingInstallation, CollectorState.DeterminingInstallation.ToString());
                AddCollectorStateType(info, (byte)CollectorState.InstallationNotConfigured, CollectorState.InstallationNotConfigured.ToString());
                AddCollectorStateType(info, (byte)CollectorState.DeterminingAuditStore, CollectorState.DeterminingAuditStore.ToString());
                AddCollectorStateType(info, (byte)CollectorState.CollectorNotInAuditStoreScope, CollectorState.CollectorNotInAuditStoreScope.ToString());
                AddCollectorStateType(info, (byte)CollectorState.AuditStoreNotConnected, CollectorState.AuditStoreNotConnected.ToString());
                AddCollectorStateType(info, (byte)CollectorState.AddressInUse, CollectorState.AddressInUse.ToString());
                AddCollectorStateType(info, (byte)CollectorState.Running, CollectorState.Running.ToString());
                AddCollectorStateType(info, (byte)CollectorState.AuditStoreDiskSpaceLow, CollectorState.AuditStoreDiskSpaceLow.ToString());
                AddCollectorStateType(info, (byte)CollectorState.AuditStoreNotCompatible, CollectorState.AuditStoreNotCompatible.ToString());
                AddCollectorStateType(info, (byte)CollectorState.AuditStoreFull, CollectorState.AuditStoreFull.ToString());

                // SessionReview
                AddSessionReviewType(info, (byte)SessionReview.None, SessionReview.None.ToString());
                // SessionReview is an alias for the gateway library's SessionStatus enum, so these
                // ids and names come from that enum.
                AddSessionReviewType(info, (byte)SessionReview.ToBeReviewed, SessionReview.ToBeReviewed.ToString());
                AddSessionReviewType(info, (byte)SessionReview.Reviewed, SessionReview.Reviewed.ToString());
                AddSessionReviewType(info, (byte)SessionReview.PendingForAction, SessionReview.PendingForAction.ToString());
                AddSessionReviewType(info, (byte)SessionReview.KeepForever, SessionReview.KeepForever.ToString());                
                AddSessionReviewType(info, (byte)SessionReview.ToBeDeleted, SessionReview.ToBeDeleted.ToString());

                // SessionState
                AddSessionStateType(info, (short)SessionState.Unknown, SessionState.Unknown.ToString());
                // SessionState is the only group cast to short, to match the short id that
                // AddSessionStateType and SessionStateTypeAdd.Input take.
                AddSessionStateType(info, (short)SessionState.InProgress, SessionState.InProgress.ToString());
                AddSessionStateType(info, (short)SessionState.Terminated, SessionState.Terminated.ToString());
                AddSessionStateType(info, (short)SessionState.Disconnected, SessionState.Disconnected.ToString());
                AddSessionStateType(info, (short)SessionState.Completed, SessionState.Completed.ToString());

                // SessionType
                AddSessionType(info, (byte)SessionType.Windows, SessionType.Windows.ToString());
                // Only the Windows and Unix session types are written; no Unknown row is added for
                // sessions, unlike the agent types.
                AddSessionType(info, (byte)SessionType.Unix, SessionType.Unix.ToString());

                // WindowsEventType
                AddWindowsEventType(info, (byte)WindowsEventType.Create, WindowsEventType.Create.ToString());
                // WindowsEventType is an alias for the gateway library's WashEventType enum, so
                // renaming a member there changes the name stored here.
                AddWindowsEventType(info, (byte)WindowsEventType.Destroy, WindowsEventType.Destroy.ToString());
                AddWindowsEventType(info, (byte)WindowsEventType.Activate, WindowsEventType.Activate.ToString());
                AddWindowsEventType(info, (byte)WindowsEventType.Deactivate, WindowsEventType.Deactivate.ToString());
                AddWindowsEventType(info, (byte)WindowsEventType.RectangleChange, WindowsEventType.RectangleChange.ToString());
                AddWindowsEventType(info, (byte)WindowsEventType.Minimize, WindowsEventType.Minimize.ToString());
                AddWindowsEventType(info, (byte)WindowsEventType.Maximize, WindowsEventType.Maximize.ToString());
                AddWindowsEventType(info, (byte)WindowsEventType.Restore, WindowsEventType.Restore.ToString());
                AddWindowsEventType(info, (byte)WindowsEventType.Settext, WindowsEventType.Settext.ToString());
                AddWindowsEventType(info, (byte)WindowsEventType.Clicktext, WindowsEventType.Clicktext.ToString());
                AddWindowsEventType(info, (byte)WindowsEventType.ConsoleText, WindowsEventType.ConsoleText.ToString());
                AddWindowsEventType(info, (byte)WindowsEventType.WindowActivate, WindowsEventType.WindowActivate.ToString());
                AddWindowsEventType(info, (byte)WindowsEventType.Desktop, WindowsEventType.Desktop.ToString());

                //Install report configuration
                using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
                {
                    // The installation id is written last, in its own impersonation scope, through
                    // InstallationIdSet on the database-level ConnectionString.
                    StoredProcedure<InstallationIdSet, InstallationIdSet.Input, InstallationIdSet.Output, InstallationIdSet.Variables>.ExecuteNonQuery(
                        impersonate.ConnectionString, new InstallationIdSet.Input(installationId));
                }

                Log.Verbose("Default Reporting data added.");
            }
            catch (SqlException e)
            {
                // Only the message text is logged; the exception object itself goes to the
                // handler.
                Log.Error("Failed to add default Reporting data. {0}", e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }
        
        /// <summary>
        /// Writes one agent type row through the AgentTypeAdd procedure. It opens an impersonated
        /// connection, runs the procedure on that connection's database-level ConnectionString,
        /// logs the Count from the output and disposes the connection. A SqlException is logged and
        /// handled here, not in SetupDefaultData's catch, so the next row is still attempted if the
        /// handler returns.
        /// </summary>
        static void AddAgentType(ImpersonateConnectionInfo info, byte id, string name)
        {
            try
            {
                using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
                {
                    // The connection string, id and name are logged before the call, so a failing
                    // row can be identified from the log.
                    Log.Verbose("ReportingDatabase.AgentTypeAdd: {0} {1} {2}", impersonate.ConnectionString, id, name);
                    AgentTypeAdd.Output output = StoredProcedure<AgentTypeAdd, AgentTypeAdd.Input, AgentTypeAdd.Output, AgentTypeAdd.Variables>.ExecuteNonQuery(
                        impersonate.ConnectionString, new AgentTypeAdd.Input(id, name));
                    // Count is only logged and never checked, so seeding continues whatever value
                    // the procedure reports.
                    Log.Verbose("ReportingDatabase.AgentTypeAdd result: {0}", output.Count);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add agent type. {0}", e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Same pattern as AddAgentType, for agent state rows through AgentStateTypeAdd.
        /// </summary>
        static void AddAgentStateType(ImpersonateConnectionInfo info, byte id, string name)
        {
            try
            {
                using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
                {
                    Log.Verbose("ReportingDatabase.AgentStateTypeAdd: {0} {1} {2}", impersonate.ConnectionString, id, name);
                    AgentStateTypeAdd.Output output = StoredProcedure<AgentStateTypeAdd, AgentStateTypeAdd.Input, AgentStateTypeAdd.Output, AgentStateTypeAdd.Variables>.ExecuteNonQuery(
                        impersonate.ConnectionString, new AgentStateTypeAdd.Input(id, name));
                    Log.Verbose("ReportingDatabase.AgentStateTypeAdd result: {0}", output.Count);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add agent state type. {0}", e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Same pattern, for collector state rows through CollectorStateTypeAdd, with one
        /// connection per row.
        /// </summary>
        static void AddCollectorStateType(ImpersonateConnectionInfo info, byte id, string name)
        {
            try
            {
                using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
                {
                    Log.Verbose("ReportingDatabase.CollectorStateTypeAdd: {0} {1} {2}", impersonate.ConnectionString, id, name);
                    CollectorStateTypeAdd.Output output = StoredProcedure<CollectorStateTypeAdd, CollectorStateTypeAdd.Input, CollectorStateTypeAdd.Output, CollectorStateTypeAdd.Variables>.ExecuteNonQuery(
                        impersonate.ConnectionString, new CollectorStateTypeAdd.Input(id, name));
                    Log.Verbose("ReportingDatabase.CollectorStateTypeAdd result: {0}", output.Count);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add collector state type. {0}", e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Same pattern, for audit store database type rows through AuditStoreDatabaseTypeAdd.
        /// </summary>
        static void AddAuditStoreDatabaseType(ImpersonateConnectionInfo info, byte id, string name)
        {
            try
            {
                using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
                {
                    Log.Verbose("ReportingDatabase.AuditStoreDatabaseTypeAdd: {0} {1} {2}", impersonate.ConnectionString, id, name);
                    AuditStoreDatabaseTypeAdd.Output output = StoredProcedure<AuditStoreDatabaseTypeAdd, AuditStoreDatabaseTypeAdd.Input, AuditStoreDatabaseTypeAdd.Output, AuditStoreDatabaseTypeAdd.Variables>.ExecuteNonQuery(
                        impersonate.ConnectionString, new AuditStoreDatabaseTypeAdd.Input(id, name));
                    Log.Verbose("ReportingDatabase.AuditStoreDatabaseTypeAdd result: {0}", output.Count);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add audit store database type. {0}", e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }
        
        /// <summary>
        /// Same pattern, for session type rows through SessionTypeAdd.
        /// </summary>
        static void AddSessionType(ImpersonateConnectionInfo info, byte id, string name)
        {
            try
            {
                using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
                {
                    Log.Verbose("ReportingDatabase.SessionTypeAdd: {0} {1} {2}", impersonate.ConnectionString, id, name);
                    SessionTypeAdd.Output output = StoredProcedure<SessionTypeAdd, SessionTypeAdd.Input, SessionTypeAdd.Output, SessionTypeAdd.Variables>.ExecuteNonQuery(
                        impersonate.ConnectionString, new SessionTypeAdd.Input(id, name));
                    Log.Verbose("ReportingDatabase.SessionTypeAdd result: {0}", output.Count);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add session type. {0}", e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Same pattern, except the id is a short, because SetupDefaultData casts SessionState
        /// values to short before calling.
        /// </summary>
        static void AddSessionStateType(ImpersonateConnectionInfo info, short id, string name)
        {
            try
            {
                using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
                {
                    Log.Verbose("ReportingDatabase.SessionStateTypeAdd: {0} {1} {2}", impersonate.ConnectionString, id, name);
                    SessionStateTypeAdd.Output output = StoredProcedure<SessionStateTypeAdd, SessionStateTypeAdd.Input, SessionStateTypeAdd.Output, SessionStateTypeAdd.Variables>.ExecuteNonQuery(
                        impersonate.ConnectionString, new SessionStateTypeAdd.Input(id, name));
                    Log.Verbose("ReportingDatabase.SessionStateTypeAdd result: {0}", output.Count);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add session state type. {0}", e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Same pattern, for SessionReview rows through SessionReviewTypeAdd.
        /// </summary>
        static void AddSessionReviewType(ImpersonateConnectionInfo info, byte id, string name)
        {
            try
            {
                using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
                {
                    Log.Verbose("ReportingDatabase.SessionReviewTypeAdd: {0} {1} {2}", impersonate.ConnectionString, id, name);
                    SessionReviewTypeAdd.Output output = StoredProcedure<SessionReviewTypeAdd, SessionReviewTypeAdd.Input, SessionReviewTypeAdd.Output, SessionReviewTypeAdd.Variables>.ExecuteNonQuery(
                        impersonate.ConnectionString, new SessionReviewTypeAdd.Input(id, name));
                    Log.Verbose("ReportingDatabase.SessionReviewTypeAdd result: {0}", output.Count);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add session review state type. {0}", e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Same pattern, for window event rows through WindowsEventTypeAdd.
        /// </summary>
        static void AddWindowsEventType(ImpersonateConnectionInfo info, byte id, string name)
        {
            try
            {
                using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
                {
                    Log.Verbose("ReportingDatabase.WindowsEventTypeAdd: {0} {1} {2}", impersonate.ConnectionString, id, name);
                    WindowsEventTypeAdd.Output output = StoredProcedure<WindowsEventTypeAdd, WindowsEventTypeAdd.Input, WindowsEventTypeAdd.Output, WindowsEventTypeAdd.Variables>.ExecuteNonQuery(
                        impersonate.ConnectionString, new WindowsEventTypeAdd.Input(id, name));
                    Log.Verbose("ReportingDatabase.WindowsEventTypeAdd result: {0}", output.Count);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add windows event type. {0}", e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Setup Reporting Engine account in Reporting database.
        /// </summary>
        /// <param name="reportingServer">The connection to Reporting database.</param>
        /// <param name="reportingEngine">The service account domain name of the Reporting Engine.</param>
        public static void SetupReportingEngine(ImpersonateConnectionInfo reportingServer, string reportingEngine)
        {
            // Both arguments are required here. Unlike Setup, this method does not replace an
            // empty engine account with the computer account; it throws ArgumentException.
            if (reportingServer == null)
                throw new ArgumentNullException("reportingServer");
            if (string.IsNullOrEmpty(reportingEngine))
                throw new ArgumentException("reportingEngine");

            Log.Verbose("Setting Reporting Engine account {0} in Reporting database {1}-{2}",
                reportingEngine, reportingServer.Server, reportingServer.Database);
            try
            {
                //Impersonate current login.
                using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(reportingServer))
                {
                    // ReportingEngineAdd runs on the database-level ConnectionString, not the
                    // server string Setup uses, so it acts inside the database named by
                    // reportingServer.
                    StoredProcedure<ReportingEngineAdd, ReportingEngineAdd.Input, ReportingEngineAdd.Output, ReportingEngineAdd.Variables>
                        .ExecuteNonQuery(impersonate.ConnectionString, new ReportingEngineAdd.Input(reportingEngine));
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to setup Reporting Engine account in database. {0}", e.Message);
                Logic.ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Upgrade Reporting database to current version.
        /// </summary>
        /// <param name="info">Connection info to an existing Reporting database</param>
        public static void Upgrade(ImpersonateConnectionInfo info)
        {
            // Only info is checked; the database name for the upgrade script comes from
            // info.Database.
            if (info == null)
                throw new System.ArgumentNullException("info");

            using (ImpersonateConnection impersonate = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    // Runs on the database-level ConnectionString. It passes the database name and
                    // the same embedded reporting assembly stream that GetSetupDatabaseScript
                    // uses.
                    Execute(impersonate.ConnectionString,
                        reporting::Zalmevik.DirectAudit.ReportingDatabase.SqlScripts.GetUpgradeDatabaseScript(info.Database,
                        Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectAudit.Common.Logic.Zalmevik.DirectAudit.ReportingDatabase.dll")));
                }
                catch (SqlException e)
                {
                    // The log gives the server and database separately as well as the full
                    // connection string, so the target can be found even when the string is long.
                    Log.Error(
                        "Error occurs when upgrading database (connection={0}, server={1}, database={2}) Reason: {3}",
                        impersonate.ConnectionString, info.Server, info.Database, e.Message);

                    Logic.ExceptionHandler.HandleSqlException(e);
                }
            }
        }


        /// <summary>
        /// Create a new instance of a Reporting Database.
        /// </summary>
        /// <param name="installation">The installation option</param>
        /// <returns>The instance of Reporting Database</returns>
        public static ReportingDatabase Initialize(Installation installation)
        {
            // Initialize always passes -1 as the database object id. The internal constructor lets
            // code in this assembly supply a different id.
            return new ReportingDatabase(installation, -1);
        }

        /// <summary>
        /// Initializes a new instance of the Reporting database for internal use.
        /// </summary>
        /// <param name="install">The installation object</param>
        /// <param name="id">Database object ID</param>
        internal ReportingDatabase(Installation install, int id)
            : base(install, id)
        {
        }

        /// <summary>
        /// Gets the Reporting database server name
        /// </summary>
        public override string ServerName
        {
            // Read through Install on every access, so the value follows the Installation object
            // rather than being copied at construction.
            get { return Install.ReportingDatabaseServer; }
        }

        /// <summary>
        /// Gets the Reporting database name
        /// </summary>
        public override string DatabaseName
        {
            // Also read from Install on each access; the gateway lookups below send this name
            // together with ServerName.
            get { return Install.ReportingDatabaseName; }
        }

        /// <summary>
        /// Null means ownership has not been checked yet. After the first read it holds true or
        /// false for the rest of this instance's life, including a false recorded after a failure.
        /// </summary>
        bool? m_isOwner;
        /// <summary>
        /// Whether current user is database owner.
        /// </summary>
        public bool IsOwner
        {
            get
            {
                // Only the first read queries the database; every later read returns the cached
                // value, even if permissions change in the meantime.
                if (m_isOwner == null)
                {
                    try
                    {
                        Log.Verbose("ReportingDatabase.IsDatabaseOwner: {0}", ConnectionString);
                        // IsDatabaseOwner takes no input and runs on this instance's
                        // ConnectionString from the base class.
                        IsDatabaseOwner.Output output = StoredProcedure<IsDatabaseOwner, IsDatabaseOwner.Input, IsDatabaseOwner.Output, IsDatabaseOwner.Variables>.ExecuteNonQuery(
                            ConnectionString, new IsDatabaseOwner.Input());
                        Log.Verbose("ReportingDatabase.IsDatabaseOwner result: {0}", output.Result);
                        m_isOwner = output.Result;
                    }
                    catch (SqlException e)
                    {
                        // This SqlException is not passed to ExceptionHandler. It is logged and
                        // treated as "not owner", which sends ServiceAccountDomainSid and
                        // SqlServerAuthenticationEnabled down their gateway branch.
                        m_isOwner = false;
                        Log.Error("Failed to check if current user is database owner. (connection={0}) Reason: {1}",
                            ConnectionString, e.Message);
                    }
                }

                // m_isOwner is set by this point: both branches above assign it, and any other
                // exception leaves the getter before this line.
                return m_isOwner.Value;
            }
        }

        /// <summary>
        /// Gets the domain sid of the service account.
        /// </summary>
        public SDevPrincipal.SecurityIdentifier ServiceAccountDomainSid
        {
            // Unlike IsOwner, the sid is not cached, so each read runs a stored procedure.
            get
            {
                // sid stays null when the procedure returns no sid bytes, or when a SqlException
                // is handled without being rethrown.
                SDevPrincipal.SecurityIdentifier sid = null;
                // connection records which connection string was used, so the error log shows
                // whether the direct or the gateway path failed.
                string connection = string.Empty;
                try
                {
                    // An owner reads the sid directly from the reporting database. Any other user
                    // asks the gateway database, through the base class Connection, for the sid
                    // stored against this server and database name.
                    if (IsOwner)
                    {
                        connection = ConnectionString;
                        Log.Verbose("ReportingDatabase.ServiceAccountDomainSidGet: {0}", connection);

                        ServiceAccountDomainSidGet.Output output = StoredProcedure<ServiceAccountDomainSidGet,
                            ServiceAccountDomainSidGet.Input, ServiceAccountDomainSidGet.Output,
                            ServiceAccountDomainSidGet.Variables>.ExecuteNonQuery(connection, new ServiceAccountDomainSidGet.Input());

                        // The sid bytes are parsed from offset 0 into a SecurityIdentifier.
                        if (output.Sid != null)
                            sid = new SDevPrincipal.SecurityIdentifier(output.Sid, 0);
                    }
                    else
                    {
                        // Connection.ConnectionString is the gateway connection, separate from
                        // this instance's own ConnectionString. Id is logged to tie the call to
                        // this database object.
                        connection = Connection.ConnectionString;
                        Log.Verbose("GatewayDatabase.ReportingDatabaseServiceAccountDomainSidGet: {0} {1}", connection, Id);

                        // The gateway procedure finds the reporting database by ServerName and
                        // DatabaseName, both read from Install.
                        GatewaySP.ReportingDatabaseServiceAccountDomainSidGet.Output output = StoredProcedure<GatewaySP.ReportingDatabaseServiceAccountDomainSidGet,
                            GatewaySP.ReportingDatabaseServiceAccountDomainSidGet.Input, GatewaySP.ReportingDatabaseServiceAccountDomainSidGet.Output,
                            GatewaySP.ReportingDatabaseServiceAccountDomainSidGet.Variables>.ExecuteNonQuery(connection,
                            new GatewaySP.ReportingDatabaseServiceAccountDomainSidGet.Input(ServerName, DatabaseName));

                        if (output.Sid != null)
                            sid = new SDevPrincipal.SecurityIdentifier(output.Sid, 0);
                    }
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to get the domain sid of the service account. (connection={0}) Reason: {1}",
                        connection, e.Message);
                    // If the handler returns instead of throwing, the getter returns a null sid.
                    ExceptionHandler.HandleSqlException(e);
                }
                return sid;
            }
        }

        /// <summary>
        /// Gets a value indicating whether SQL Server authentiaction enabled on the Reporting database server.
        /// </summary>
        public bool SqlServerAuthenticationEnabled
        {
            get
            {
                // result defaults to false, so a SqlException handled without a rethrow reports
                // authentication as disabled.
                bool result = false;
                string connection = string.Empty;
                try
                {
                    // Same choice as ServiceAccountDomainSid: an owner queries the reporting
                    // database, anyone else goes through the gateway database.
                    if (IsOwner)
                    {
                        connection = ConnectionString;
                        Log.Verbose("ReportingDatabase.IsSqlServerAuthenticationEnabled: {0}", connection);

                        IsSqlServerAuthenticationEnabled.Output output = StoredProcedure<IsSqlServerAuthenticationEnabled,
                            IsSqlServerAuthenticationEnabled.Input, IsSqlServerAuthenticationEnabled.Output,
                            IsSqlServerAuthenticationEnabled.Variables>.ExecuteNonQuery(connection, new IsSqlServerAuthenticationEnabled.Input());
                        result = output.Result;
                    }
                    else
                    {
                        // The gateway branch identifies the reporting database by server and
                        // database name, not by Id, which is only logged.
                        connection = Connection.ConnectionString;
                        Log.Verbose("GatewayDatabase.ReportingDatabaseIsSqlServerAuthenticationEnabled: {0} {1}", connection, Id);

                        GatewaySP.ReportingDatabaseIsSqlServerAuthenticationEnabled.Output output = StoredProcedure<GatewaySP.ReportingDatabaseIsSqlServerAuthenticationEnabled,
                            GatewaySP.ReportingDatabaseIsSqlServerAuthenticationEnabled.Input, GatewaySP.ReportingDatabaseIsSqlServerAuthenticationEnabled.Output,
                            GatewaySP.ReportingDatabaseIsSqlServerAuthenticationEnabled.Variables>.ExecuteNonQuery(connection,
                            new GatewaySP.ReportingDatabaseIsSqlServerAuthenticationEnabled.Input(ServerName, DatabaseName));
                        result = output.Result;
                    }
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to check whether SQL Server authentication enabled. (connection={0}) Reason: {1}",
                        connection, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                // Like the sid, this result is not cached, so each read runs one procedure and
                // also reads IsOwner, which is cached after its first check.
                return result;
            }
        }

    }
}
