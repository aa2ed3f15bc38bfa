/*
 * Creates, sets up and upgrades audit store databases from SQL scripts built by the audit database
 * assembly, and wraps one registered audit store database so its state can be read and changed
 * through stored procedures. The static members run scripts under an impersonated connection.
 * Instances call procedures in the management database over the inherited Connection, keyed by Id;
 * owner-only work instead calls procedures in the audit store database itself over
 * ConnectionString, and IsOwner chooses between the two routes. Identity values load lazily once
 * through LoadData unless the instance was built with them, and several other properties cache
 * their first answer in nullable fields. Most SqlExceptions are logged and passed to
 * ExceptionHandler, and the methods that change settings also report success or failure to
 * AuditTrail.
 */
extern alias audit;
extern alias gateway;
using GatewayDatabase = gateway::Zalmevik.DirectAudit.GatewayDatabase;
using AuditDatabase = audit::Zalmevik.DirectAudit.AuditDatabase;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAudit.Common.Logic.Properties;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;

using AD = System.DirectoryServices;

using _AuditDatabaseSqlScripts = audit::Zalmevik.DirectAudit.AuditDatabase.SqlScripts;
using _GatewayDatabaseSqlScripts = gateway::Zalmevik.DirectAudit.GatewayDatabase.SqlScripts;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
#pragma warning disable 1591
    /// <summary>
    /// An audit store database as one Database subclass. Instances are made only by Initiate, which
    /// gives null for an id of zero or less, or by the two constructors that take a management
    /// database list row. Instances made from a row have no installation and no AuditStore. Members
    /// that read AuditStore or Install therefore need an instance built through Initiate with a
    /// store.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class AuditStoreDatabase : Database
    {
        // Data section - Only contain data members and methods that set/get the data members directly.
        #region Private fields of AuditStoreDatabase

        private Boolean m_loaded;
        /// <summary>
        /// Guid of the database. It stays at the empty Guid from the id-only Initiate overload
        /// until LoadData copies the stored row in.
        /// </summary>
        private Guid m_guid;
        /// <summary>
        /// Server name. It is read through ServerName, which runs LoadData first, so an unloaded
        /// instance fetches it on first use.
        /// </summary>
        private String m_server;
        private String m_database;
        private String m_name;
        /// <summary>
        /// Owning audit store, given only through Initiate. Every member that dereferences it (the
        /// Allow properties, IsActiveDatabase, LoadActiveTime and the audit trail calls) relies on
        /// it being set.
        /// </summary>
        private AuditStore m_auditStore;
        /// <summary>
        /// Cached Status. It is null until the first read and holds Connected, NotConfigured or
        /// Disconnected afterwards, so the validation procedure runs at most once per successful
        /// read for this instance.
        /// </summary>
        private DatabaseStatus? m_status;
        /// <summary>
        /// Cached IsRetiredDatabase result. It is null until first computed, then reused without
        /// another query.
        /// </summary>
        private Boolean? m_isRetiredDatabase;
        /// <summary>
        /// Cached owner trustee. It is filled only when the owner query returns a row, so while it
        /// stays null each Owner read queries again.
        /// </summary>
        private Trustee m_owner;
        /// <summary>
        /// Cached IsOwner answer. A failed query stores false, so a database that could not be
        /// checked is then treated as not owned and later calls take the management database route.
        /// </summary>
        private Boolean? m_isOwner;
        /// <summary>
        /// Connected and disconnected collector counts. LoadCollectorCount fills both from one
        /// procedure call, so reading either count also caches the other.
        /// </summary>
        private Int32? m_connectedCollectorCount;
        private Int32? m_disconnectedCollectorCount;
        /// <summary>
        /// Active start and end times. LoadActiveTime fills both together, using DateTime.MinValue
        /// where there is no history row or, for the end time, where this is the store's active
        /// database.
        /// </summary>
        private DateTime? m_activeStartTime;
        private DateTime? m_activeEndTime;
        /// <summary>
        /// Set by the Name setter. Commit sends the name to the management database only while this
        /// is true.
        /// </summary>
        private Boolean m_nameDirty;
        /// <summary>
        /// Id of the owning audit store. It comes from the AuditStore passed to the constructor (0
        /// when none), from a list row, or from LoadData.
        /// </summary>
        private Int32 m_auditStoreId;
        /// <summary>
        /// Database type as stored in the management database. Only the row constructors and
        /// LoadData set it.
        /// </summary>
        private Int32 m_type;

        #endregion Private fields of AuditStoreDatabase

        /// <summary>
        /// Runs a caller-supplied server script and then a database script, both over the
        /// impersonated connection's server connection string. Each failure is logged and passed to
        /// ExceptionHandler.HandleSqlException. The database script is tried after a server script
        /// failure only if that handler returns instead of throwing.
        /// </summary>
        public static void Setup (ImpersonateConnectionInfo info, string setupServerScript, string setupDatabaseScript)
        {
            // Setup the database
            using (ImpersonateConnection con = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    // The server-level script goes over ServerConnectionString, not
                    // ConnectionString, and so does the database script below.
                    Database.Execute(con.ServerConnectionString, setupServerScript);
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when setup server (connection={0}) Reason: {1}", con.ServerConnectionString, ex.Message);
                    // Handing the exception on lets ExceptionHandler decide whether setup stops
                    // here or goes on to the database script.
                    ExceptionHandler.HandleSqlException(ex);
                }
                try
                {
                    Database.Execute(con.ServerConnectionString, setupDatabaseScript);
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when setup database (connection={0}) Reason: {1}", con.ServerConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
        }

        /// <summary>
        /// created  for common (x64)installation code flow
        /// </summary>
        public static void NoOp()
        {
            // Calls GetSetupServerScript with empty arguments and discards the result. Any
            // exception is logged as a warning and swallowed, so callers of NoOp never see a
            // failure from it.
            try
            {
                GetSetupServerScript(string.Empty, string.Empty, string.Empty);
            }
            catch (Exception ex)
            {
                Log.Warning("Failed to run AuditStoreDatabase.NoOp. {0}", ex.Message);
                return;
            }

        }

        /// <summary>
        /// Same as the full Setup overload with isAwsRds false and integrityCheckEnabled null.
        /// </summary>
        public static void Setup(string installationName, string auditStoreName, ImpersonateConnectionInfo info, string dataLocation, string logLocation, string fullTextLocation, string setupUserName, string customExecuteAs)
        {
            Setup(installationName, auditStoreName, info, dataLocation, logLocation, fullTextLocation, setupUserName, customExecuteAs, false, null);
        }

        /// <summary>
        /// Wraps the script-running Setup so that any failure is first recorded in the audit trail
        /// against the installation, audit store and target database name, and is then rethrown
        /// unchanged.
        /// </summary>
        public static void Setup(string installationName, string auditStoreName, ImpersonateConnectionInfo info, string dataLocation, string logLocation, string fullTextLocation, string setupUserName, string customExecuteAs, bool isAwsRds, bool? integrityCheckEnabled)
        {
            try
            {
                Setup(info, dataLocation, logLocation, fullTextLocation, setupUserName, customExecuteAs, isAwsRds, integrityCheckEnabled);
            }
            catch (Exception ex)
            {
                // A SqlException is turned into text by AuditTrail.GetExceptionMessage, and any
                // other exception contributes its plain Message. The bare throw that follows keeps
                // the original exception and stack for the caller.
                AuditTrail.NotifyAddAuditStoreDatabaseFailed(installationName, auditStoreName, info.Database,
                    (ex is System.Data.SqlClient.SqlException)
                    ? AuditTrail.GetExceptionMessage(ex as System.Data.SqlClient.SqlException)
                    : ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Same as the full script-running overload with isAwsRds false and integrityCheckEnabled
        /// null.
        /// </summary>
        public static void Setup(ImpersonateConnectionInfo info, string dataLocation, string logLocation, string fullTextLocation, string setupUserName, string customExecuteAs)
        {
            Setup(info, dataLocation, logLocation, fullTextLocation, setupUserName, customExecuteAs, false, null);
        }

        /// <summary>
        /// On Amazon RDS SQL Server the server script leaves out what RDS refuses; the integrity
        /// check setting goes into the database script.
        /// </summary>
        public static void Setup(ImpersonateConnectionInfo info, string dataLocation, string logLocation, string fullTextLocation, string setupUserName, string customExecuteAs, bool isAwsRds, bool? integrityCheckEnabled)
        {
            // The target database's is_trustworthy_on property is read before impersonating, and a
            // database that is not trustworthy counts as cloud-hosted.
            Boolean isCloud = !Validation.GetDatabaseProperty<bool>(info, "is_trustworthy_on");

            // Setup the database
            using (ImpersonateConnection con = ImpersonateConnection.Impersonate(info))
            {
                // The flag passed to the script builder is isCloud OR isAwsRds. For example, a
                // trustworthy database on a non-RDS server gives false, while either an
                // untrustworthy database or isAwsRds true gives true.
                string setupServerScript = _AuditDatabaseSqlScripts.GetSetupServerScript(info.Database, dataLocation, logLocation, isCloud || isAwsRds);
                try
                {
                    Database.Execute(con.ServerConnectionString, setupServerScript);
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when setup server (connection={0}, data location={1}, log location={2}) Reason: {3}", con.ServerConnectionString, dataLocation, logLocation, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                try
                {
                    // The database script is built here from the database name, full-text
                    // location, setup user, custom execute-as account, RDS flag and integrity
                    // check setting. GetSetupDatabaseScript adds the embedded audit database
                    // assembly stream.
                    Database.Execute(con.ServerConnectionString, GetSetupDatabaseScript(info.Database, fullTextLocation, setupUserName, customExecuteAs, isAwsRds, integrityCheckEnabled));
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when setup database (connection={0}, full text location={1}) Reason: {2}", con.ServerConnectionString, fullTextLocation, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
        }

        /// <summary>
        /// Grants an account access to the audit store database by calling DatabaseAccountAdd over
        /// the impersonated connection's database connection string. A SqlException here is only
        /// logged, never handed on, so a failure does not stop the caller.
        /// </summary>
        public static void SetupAuditServerAccount(ImpersonateConnectionInfo info, Account account)
        {

            // Setup the database. Since the server end application uses
            // this during setup and it should not fail install if this fails,
            // we need to handle any exceptions that are generated here.

            using (ImpersonateConnection con = ImpersonateConnection.Impersonate(info))
            {

                try
                {
                    // This has to be run against the DirectAuditAudit
                    // database regardless of what the database is called.
                    Log.Verbose("AuditDatabase.DatabaseAccountAdd: {0} {1} {2}", con.ConnectionString, account.UserName, account.IsWindowsAuthentication);
                    // This uses con.ConnectionString, not the server connection string, so the
                    // procedure runs inside the audit store database named by info.
                    AuditDatabase.StoredProcedures.DatabaseAccountAdd.Output sqlData = Common.SqlClr
                        .StoredProcedure<AuditDatabase.StoredProcedures.DatabaseAccountAdd, AuditDatabase.StoredProcedures.DatabaseAccountAdd.Input>
                        .ExecuteNonQuery(con.ConnectionString, new AuditDatabase.StoredProcedures.DatabaseAccountAdd.Input(account.UserName, account.IsWindowsAuthentication));
                    Log.Verbose("AuditDatabase.DatabaseAccountAdd result: {0}", sqlData.Count);
                }
                catch (SqlException ex)
                {
                    // Unlike the other setup methods, the exception is not passed to
                    // ExceptionHandler. Execution simply leaves the method after logging.
                    Log.Error("Failed to setup Audit Server database account on Audit Store database. (connection={0}) Reason: {1}", con.ConnectionString, ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds the server setup script with the RDS flag false.
        /// </summary>
        public static string GetSetupServerScript(string database, string dataLocation, string logLocation)
        {
            return _AuditDatabaseSqlScripts.GetSetupServerScript(database, dataLocation, logLocation, false);
        }

        /// <summary>
        /// Passes all four values straight to the audit database script builder.
        /// </summary>
        public static string GetSetupServerScript(string database, string dataLocation, string logLocation, bool isAwsRds)
        {
            return _AuditDatabaseSqlScripts.GetSetupServerScript(database, dataLocation, logLocation, isAwsRds);
        }

        /// <summary>
        /// Builds the database setup script with the embedded audit database assembly as a manifest
        /// resource stream. The fourth argument is the literal false where the other overloads pass
        /// a setup user name, so it binds to a different overload of the script builder. RDS is off
        /// and the integrity check setting is null.
        /// </summary>
        public static string GetSetupDatabaseScript(string database, string fullTextLocation, string customExecuteAs)
        {
            return _AuditDatabaseSqlScripts.GetSetupDatabaseScript(database, fullTextLocation, System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectAudit.Common.Logic.Zalmevik.DirectAudit.AuditDatabase.dll"), false, customExecuteAs, false, null);
        }

        public static string GetSetupDatabaseScript(string database, string fullTextLocation, string setupUserName, string customExecuteAs)
        {
            // The resource stream is opened anew on each call and handed to the script builder
            // with the given setup user name and execute-as account. RDS is off and the integrity
            // check setting is null.
            return _AuditDatabaseSqlScripts.GetSetupDatabaseScript(database, fullTextLocation, System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectAudit.Common.Logic.Zalmevik.DirectAudit.AuditDatabase.dll"), setupUserName, customExecuteAs, false, null);
        }

        public static string GetSetupDatabaseScript(string database, string fullTextLocation, string setupUserName, string customExecuteAs, bool isAwsRds, bool? integrityCheckEnabled)
        {
            // Same as the previous overload, but passing the caller's RDS flag and integrity check
            // setting through.
            return _AuditDatabaseSqlScripts.GetSetupDatabaseScript(database, fullTextLocation, System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectAudit.Common.Logic.Zalmevik.DirectAudit.AuditDatabase.dll"), setupUserName, customExecuteAs, isAwsRds, integrityCheckEnabled);
        }

        /// <summary>
        /// Upgrades the audit store database in place. It detects a V1 database, reads the
        /// execute-as account over the same connection, builds the upgrade script from the embedded
        /// assembly, and runs it in one transaction over the impersonated database connection.
        /// </summary>
        public static void Upgrade(ImpersonateConnectionInfo info, Version existingVersion, Version targetVersion)
        {
            using (ImpersonateConnection con = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    // The V1 check runs over its own SqlConnection before the transaction opens,
                    // so it is not part of the upgrade transaction.
                    bool isV1DirectAuditDatabase = IsV1DirectAuditDatabase(con.ConnectionString);
                    // ExecuteInTransaction receives the whole generated script. The execute-as
                    // account name is read from the audit store database itself, and the trailing
                    // false is passed to the script builder unchanged.
                    Database.ExecuteInTransaction(con.ConnectionString,
                        _AuditDatabaseSqlScripts.GetUpgradeDatabaseScript(info.Database, System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectAudit.Common.Logic.Zalmevik.DirectAudit.AuditDatabase.dll")
                            , isV1DirectAuditDatabase, existingVersion, targetVersion, Database.GetExecuteAsAccountName(con.ConnectionString), false)
                    );
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when upgrading database (connection={0}, server={1}, database={2}) Reason: {3}", con.ConnectionString, info.Server, info.Database, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
        }

        /// <summary>
        /// Returns the upgrade script text without running it. The V1 flag and execute-as account
        /// come from the management database when managementDB is given and that lookup succeeds;
        /// otherwise they come from the audit store database through the impersonated connection.
        /// </summary>
        public static string GetUpgradeScript(ImpersonateConnectionInfo info, Version existingVersion, Version targetVersion, Connection managementDB)
        {
            // info and both versions are required. managementDB may be null, which sends both
            // lookups straight to the audit store database.
            if (info == null) { throw new ArgumentNullException("GetUpgradeScript.info"); }
            if (existingVersion == null) { throw new ArgumentNullException("GetUpgradeScript.existingVersion"); }
            if (targetVersion == null) { throw new ArgumentNullException("GetUpgradeScript.targetVersion"); }

            // Generate upgrade scripts
            using (ImpersonateConnection con = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    bool isV1DirectAuditDatabase = false;
                    bool isDbQueryDone = false;

                    if (managementDB != null)
                    {
                        try
                        {
                            Log.Verbose("GatewayDatabase.IsV1DirectAuditDatabase: {0} {1} {2}", managementDB.ConnectionString, info.Server, info.Database);
                            // Only the first result row is used; the loop breaks after it. If the
                            // procedure returns no rows, isV1DirectAuditDatabase stays false while
                            // the query still counts as done.
                            foreach (GatewayDatabase.StoredProcedures.IsV1DirectAuditDatabase.Output sqlData in Common.SqlClr
                                .StoredProcedure<GatewayDatabase.StoredProcedures.IsV1DirectAuditDatabase, GatewayDatabase.StoredProcedures.IsV1DirectAuditDatabase.Input>
                                .Execute(managementDB.ConnectionString, new GatewayDatabase.StoredProcedures.IsV1DirectAuditDatabase.Input(info.Server, info.Database)))
                            {
                                isV1DirectAuditDatabase = sqlData.Result;
                                Log.Verbose("GatewayDatabase.IsV1DirectAuditDatabase result: {0}", isV1DirectAuditDatabase);
                                break;
                            }
                            // Reached only when the call and enumeration finish without an
                            // exception, so a failed management lookup leaves this false and
                            // triggers the direct check below.
                            isDbQueryDone = true;
                        }
                        catch (Exception ex)
                        {
                            // Any failure of the management route is only a warning, because the
                            // direct query below supplies the answer instead.
                            Log.Warning("Failed to check if database is V1 DirectAudit database (connection={0}, server={1}, database={2}) Reason: {3})", managementDB.ConnectionString, info.Server, info.Database, ex.Message);
                        }
                    }

                    if (!isDbQueryDone)
                    {
                        // Fallback path: it counts the serviceConnectionPoint extended property in
                        // the audit store database itself.
                        isV1DirectAuditDatabase = IsV1DirectAuditDatabase(con.ConnectionString);
                    }

                    // accountName can reach the script builder as null, either when the management
                    // procedure returns null or in the case handled by the SqlException filter
                    // below.
                    string accountName = null;
                    bool executeAsQueryDone = false;
                    if (managementDB != null)
                    {
                        try
                        {
                            Log.Verbose("GatewayDatabase.AuditStoreExecuteAsServiceAccountGet: {0} {1} {2}", managementDB.ConnectionString, info.Server, info.Database);
                            accountName = Common.SqlClr
                                .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreExecuteAsServiceAccountGet, GatewayDatabase.StoredProcedures.AuditStoreExecuteAsServiceAccountGet.Input>
                                .ExecuteNonQuery(managementDB.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreExecuteAsServiceAccountGet.Input(info.Server, info.Database))
                                .ExecuteAs;
                            Log.Verbose("GatewayDatabase.AuditStoreExecuteAsServiceAccountGet result: {0}", accountName ?? "<null>");
                            // Marks the management lookup as done so the direct query is skipped,
                            // even when the returned name is null.
                            executeAsQueryDone = true;
                        }
                        catch (SqlException ex)
                        {
                            // A SqlException with this number is treated as a finished lookup:
                            // accountName stays null and no direct query follows. Any other
                            // SqlException is silently ignored and leads to the direct query
                            // below.
                            if (ex.Number == 2812) // Check useful message in ExceptionHandler.cs
                            {
                                // it's expected to get this exception in v1 product,
                                executeAsQueryDone = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Non-SQL failures are logged and leave executeAsQueryDone false, so
                            // the account name is then read directly.
                            Log.Warning("Failed to retrieve 'Execute As' account (connection={0}, server={1}, database={2}) Reason: {3})", managementDB.ConnectionString, info.Server, info.Database, ex.Message);
                        }
                    }

                    if (!executeAsQueryDone)
                    {
                        // Direct lookup over the impersonated audit store connection, used when
                        // there is no management database or its call did not complete.
                        accountName = Database.GetExecuteAsAccountName(con.ConnectionString);
                    }

                    // The script is built from the gathered V1 flag and account name together with
                    // the embedded assembly stream. The trailing false matches the value Upgrade
                    // passes.
                    return _AuditDatabaseSqlScripts.GetUpgradeDatabaseScript(info.Database,
                        System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectAudit.Common.Logic.Zalmevik.DirectAudit.AuditDatabase.dll"),
                        isV1DirectAuditDatabase, existingVersion, targetVersion, accountName, false);
                }
                catch (SqlException ex)
                {
                    Log.Error("Error occurs when generating database upgrade scripts (connection={0}, server={1}, database={2}) Reason: {3}", con.ConnectionString, info.Server, info.Database, ex.Message);
                    // Here the converted exception from ExceptionHandler.GetException is thrown. A
                    // SQL failure during script generation therefore always leaves this method as
                    // an exception rather than a return value.
                    throw ExceptionHandler.GetException(ex);
                }
            }
        }

        /// <summary>
        /// Detects a V1 database by counting the extended properties named serviceConnectionPoint
        /// in the database the connection string points at. It opens its own SqlConnection and
        /// disposes of it before returning.
        /// </summary>
        private static bool IsV1DirectAuditDatabase(string connectionString)
        {
            /* D201 - strongly recommend using V2 procedure to get tdlVersion 
             * the query below is db rename safe in v1 and will locate proper db from linked server
             */
            const string Sql = @"SELECT COUNT(value) FROM sys.extended_properties WHERE name = 'serviceConnectionPoint'";
            bool isV1DirectAuditDatabase = false;
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                con.Open();
                using (SqlCommand com = Common.SqlClr.SqlHelper.CreateCommand(con, Sql))
                {
                    // Only a count of exactly one gives true. For example, a count of 1 returns
                    // true, while 0 or 2 both return false. The scalar is cast to int, which is
                    // what COUNT returns.
                    isV1DirectAuditDatabase = (((int)com.ExecuteScalar() == 1) ? true : false);
                }
            }
            return isV1DirectAuditDatabase;
        }

        /// <summary>
        /// Makes an instance that knows only its id. The guid is empty, the names are null and
        /// loaded is false, so the first read of any identity property fetches the row through
        /// LoadData.
        /// </summary>
        public static AuditStoreDatabase Initiate(Installation install, AuditStore auditStore, int id)
        {
            return Initiate(install, auditStore, id, new Guid(), null, null, null, false);
        }

        /// <summary>
        /// Makes an instance whose identity values are given by the caller and marked loaded, so
        /// LoadData never queries for them. Type and AuditStoreId then come from the auditStore
        /// argument or stay 0.
        /// </summary>
        public static AuditStoreDatabase Initiate(Installation install, AuditStore auditStore, int id, Guid guid, string name, string server, string database)
        {
            return Initiate(install, auditStore, id, guid, name, server, database, true);
        }

        private static AuditStoreDatabase Initiate(Installation install, AuditStore auditStore, int id, Guid guid, string name, string server, string database, bool loaded)
        {
            // Ids of zero or less yield null instead of an instance, so callers of both public
            // Initiate overloads must check for null.
            if (id > 0)
            {
                return new AuditStoreDatabase(install, auditStore, id, guid, name, server, database, loaded);
            }
            return null;
        }

        /// <summary>
        /// Stores the given values. The installation and id go to the Database base, which supplies
        /// Connection, ConnectionString and Id to the rest of the class.
        /// </summary>
        private AuditStoreDatabase(Installation install, AuditStore auditStore, int id, Guid guid, string name, string server, string database, bool loaded)
            : base(install, id)
        {
            m_guid = guid;
            m_server = server;
            m_database = database;
            m_name = name;
            m_auditStore = auditStore;
            // A null store gives a store id of 0 here. The row constructors then overwrite it with
            // the row's own value.
            m_auditStoreId = auditStore == null ? 0 : auditStore.Id;
            m_loaded = loaded;
        }

        /// <summary>
        /// A database read from a management database's list of audit store databases, with no
        /// installation: its values are the row's.
        /// </summary>
        public AuditStoreDatabase(GatewayDatabase.StoredProcedures.AuditStoreDatabaseList.Output row)
            : this(null, null, row.Id, row.Guid, row.Name, row.Server, row.Database, true)
        {
            // Set after the chained constructor, which had no store and so left the id at 0.
            m_auditStoreId = row.AuditStoreId;
            m_type = row.Type;
        }

        /// <summary>
        /// A database read from a management database's list of all audit store databases, with no
        /// installation: its values are the row's.
        /// </summary>
        public AuditStoreDatabase(GatewayDatabase.StoredProcedures.AuditStoreDatabaseListAll.Output row)
            : this(null, null, row.Id, row.Guid, row.Name, row.Server, row.Database, true)
        {
            // As in the other row constructor, the row's own store id and type replace the
            // defaults set by the chained call.
            m_auditStoreId = row.AuditStoreId;
            m_type = row.Type;
        }

        public Guid Guid
        {
            get
            {
                // Each identity getter calls LoadData first. After the first successful load, or
                // for instances built loaded, that call does nothing.
                LoadData();
                return m_guid;
            }
        }
        public string Name
        {
            get
            {
                LoadData();
                return m_name;
            }
            set
            {
                // Loading before assigning matters: if the row were loaded after the assignment,
                // LoadData would overwrite the new name with the stored one. The dirty flag makes
                // Commit write the change.
                LoadData();
                m_name = value;
                m_nameDirty = true;
            }
        }
        public override string ServerName
        {
            get
            {
                LoadData();
                return m_server;
            }
        }
        public override string DatabaseName
        {
            get
            {
                LoadData();
                return m_database;
            }
        }

        /// <summary>
        /// Returns the store given at construction without loading anything. It is null for
        /// instances made from list rows.
        /// </summary>
        public AuditStore AuditStore
        {
            get
            {
                return m_auditStore;
            }
        }

        /// <summary>
        /// The id of the audit store the database belongs to.
        /// </summary>
        public int AuditStoreId
        {
            get
            {
                LoadData();
                return m_auditStoreId;
            }
        }

        /// <summary>
        /// The database's type as the management database keeps it (0 where the database was made
        /// from values given, with no row of its own).
        /// </summary>
        public int Type
        {
            get
            {
                LoadData();
                return m_type;
            }
        }
        /// <summary>
        /// Validates the connection to this database through the management database once and
        /// caches the outcome. A SqlException does not escape from this getter.
        /// </summary>
        public DatabaseStatus Status
        {
            get
            {
                if (m_status == null)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.AuditStoreDatabaseConnectionValidate: {0} {1}", Connection.ConnectionString, Id);
                        GatewayDatabase.StoredProcedures.AuditStoreDatabaseConnectionValidate.Output sqlData = Common.SqlClr
                            .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseConnectionValidate, GatewayDatabase.StoredProcedures.AuditStoreDatabaseConnectionValidate.Input>
                            .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseConnectionValidate.Input(Id));
                        Log.Verbose("GatewayDatabase.AuditStoreDatabaseConnectionValidate result: {0}", sqlData.Result);
                        // A true result maps to Connected and false to NotConfigured.
                        m_status = (sqlData.Result ? DatabaseStatus.Connected : DatabaseStatus.NotConfigured);
                    }
                    catch (SqlException ex)
                    {
                        // A failing call is cached as Disconnected and only logged, not handed to
                        // ExceptionHandler. Later reads return Disconnected without retrying.
                        m_status = DatabaseStatus.Disconnected;
                        Log.Error("Failed to get the Audit Store Database status. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                    }
                }
                return (DatabaseStatus)m_status;
            }
        }
        /// <summary>
        /// Queried on every read, with no caching. It returns 0 when a SqlException is handled and
        /// ExceptionHandler returns instead of throwing.
        /// </summary>
        public int DiskUsage
        {
            get
            {
                int diskUsage = 0;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseDiskUsageGet: {0} {1}", Connection.ConnectionString, Id);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseDiskUsageGet.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseDiskUsageGet, GatewayDatabase.StoredProcedures.AuditStoreDatabaseDiskUsageGet.Input>
                        .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseDiskUsageGet.Input(Id));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseDiskUsageGet result: {0}", sqlData.Size);
                    diskUsage = sqlData.Size;
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get disk usage. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return diskUsage;
            }
        }

        /// <summary>
        /// Same pattern as DiskUsage, using the unallocated-size procedure and returning 0 on a
        /// handled failure.
        /// </summary>
        public int DiskUsageUnallocated
        {
            get
            {
                int diskUsageUnallocated = 0;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseDiskUsageGetUnallocated: {0} {1}", Connection.ConnectionString, Id);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseDiskUsageGetUnallocated.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseDiskUsageGetUnallocated, GatewayDatabase.StoredProcedures.AuditStoreDatabaseDiskUsageGetUnallocated.Input>
                        .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseDiskUsageGetUnallocated.Input(Id));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseDiskUsageGetUnallocated result: {0}", sqlData.Size);
                    diskUsageUnallocated = sqlData.Size;
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get unallocated usage. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return diskUsageUnallocated;
            }
        }


        /// <summary>
        /// Looks up the version by server and database name, not by Id. ServerName and DatabaseName
        /// run LoadData first, so an unloaded instance does one extra query here.
        /// </summary>
        public string DatabaseVersion
        {
            get
            {
                string version = null;

                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseDatabaseVersionGet: {0} {1}",
                        Connection.ConnectionString, Id);


                    foreach (GatewayDatabase.StoredProcedures.AuditStoreDatabaseDatabaseVersionGet.Output sqlData in Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseDatabaseVersionGet, GatewayDatabase.StoredProcedures.AuditStoreDatabaseDatabaseVersionGet.Input>
                        .Execute(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseDatabaseVersionGet.Input(ServerName, DatabaseName)))
                    {
                        version = sqlData.Version;
                        // Only the first row's version is kept. With no rows, the property returns
                        // null.
                        break; // there should be just one row in the result set that we are interested in.
                    }
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseDatabaseVersionGet result: {0}", version);
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get audit store database version. (connection={0}) Reason: {1}",
                        Connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return version;
            }
        }


        /// <summary>
        /// Number of records as reported by the management database. It is queried on every read
        /// and also used by IsRetiredDatabase to decide whether a database without active history
        /// counts as retired.
        /// </summary>
        public int RecordCount
        {
            get
            {
                int recordCount = 0;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseDiskUsageGet: {0} {1}", Connection.ConnectionString, Id);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseRecordCountGetById.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseRecordCountGetById, GatewayDatabase.StoredProcedures.AuditStoreDatabaseRecordCountGetById.Input>
                        .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseRecordCountGetById.Input(Id));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseDiskUsageGet result: {0}", sqlData.Count);
                    recordCount = sqlData.Count;
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get record count. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return recordCount;
            }
        }
        /// <summary>
        /// A Count of zero means the procedure found no record, and the property then returns
        /// DateTime.MinValue instead of the row's StartTime.
        /// </summary>
        public DateTime OldestRecord
        {
            get
            {
                DateTime oldestRecord = DateTime.MinValue;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseOldestRecordGet: {0} {1}", Connection.ConnectionString, Id);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseOldestRecordGet.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseOldestRecordGet, GatewayDatabase.StoredProcedures.AuditStoreDatabaseOldestRecordGet.Input>
                        .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseOldestRecordGet.Input(Id));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseOldestRecordGet result: {0} {1}", sqlData.Count, sqlData.StartTime);
                    if (sqlData.Count > 0)
                    {
                        oldestRecord = sqlData.StartTime;
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get oldest record. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return oldestRecord;
            }
        }
        /// <summary>
        /// Mirrors OldestRecord: DateTime.MinValue when the procedure reports no record or a
        /// handled failure, otherwise the returned StartTime.
        /// </summary>
        public DateTime NewestRecord {
            get
            {
                DateTime newestRecord = DateTime.MinValue;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseNewestRecordGet: {0} {1}", Connection.ConnectionString, Id);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseNewestRecordGet.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseNewestRecordGet, GatewayDatabase.StoredProcedures.AuditStoreDatabaseNewestRecordGet.Input>
                        .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseNewestRecordGet.Input(Id));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseNewestRecordGet result: {0} {1}", sqlData.Count, sqlData.StartTime);
                    if (sqlData.Count > 0)
                    {
                        newestRecord = sqlData.StartTime;
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get newest record. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return newestRecord;
            }
        }
        /// <summary>
        /// Loads both active times on first use. The value comes from the cached field, so later
        /// reads do not query.
        /// </summary>
        public DateTime ActiveStartTime
        {
            get
            {
                if (m_activeStartTime == null)
                {
                    LoadActiveTime();
                }
                return (DateTime)m_activeStartTime;
            }
        }
        /// <summary>
        /// Shares LoadActiveTime with ActiveStartTime, so whichever is read first fills both.
        /// </summary>
        public DateTime ActiveEndTime
        {
            get
            {
                if (m_activeEndTime == null)
                {
                    LoadActiveTime();
                }
                return (DateTime)m_activeEndTime;
            }
        }

        /// <summary>
        /// Reads this database's active-history entry for its audit store by store id and guid.
        /// Guid may run LoadData first, and AuditStore must not be null here.
        /// </summary>
        private void LoadActiveTime()
        {
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreActiveDatabaseHistoryGet: {0} {1} {2}", Connection.ConnectionString, AuditStore.Id, Guid);
                GatewayDatabase.StoredProcedures.AuditStoreActiveDatabaseHistoryGet.Output sqlData = Common.SqlClr
                    .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreActiveDatabaseHistoryGet, GatewayDatabase.StoredProcedures.AuditStoreActiveDatabaseHistoryGet.Input>
                    .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreActiveDatabaseHistoryGet.Input(AuditStore.Id, Guid));
                Log.Verbose("GatewayDatabase.AuditStoreActiveDatabaseHistoryGet result: {0} {1} {2}", sqlData.Count, sqlData.ActiveStartTime, sqlData.ActiveEndTime);
                if (sqlData.Count > 0)
                {
                    m_activeStartTime = sqlData.ActiveStartTime;
                    // For the store's current active database, the end time is DateTime.MinValue
                    // instead of the stored end. For example, a history row with start S and end E
                    // gives (S, MinValue) if this is the active database and (S, E) otherwise.
                    m_activeEndTime = (IsActiveDatabase ? DateTime.MinValue : sqlData.ActiveEndTime);
                }
                else
                {
                    // With no history row, both times become DateTime.MinValue.
                    m_activeStartTime = m_activeEndTime = DateTime.MinValue;
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to get the active start time and end time. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        /// True only when the store has an active database whose Id equals this one. A store
        /// without an active database gives false. It reads AuditStore.ActiveDatabase on each call
        /// without caching.
        /// </summary>
        public bool IsActiveDatabase
        {
            get
            {
                Boolean result = false;
                if (AuditStore.ActiveDatabase != null)
                {
                    result = (AuditStore.ActiveDatabase.Id == Id);
                }
                return result;
            }
        }
        /// <summary>
        /// Computed once and cached. The active database is never retired. Otherwise a database
        /// with an active-history entry is retired, and one without history is still retired if it
        /// holds any records.
        /// </summary>
        public bool IsRetiredDatabase
        {
            get
            {
                if (m_isRetiredDatabase == null)
                {
                    // Returns false without querying the management database.
                    if (IsActiveDatabase)
                    {
                        m_isRetiredDatabase = false;
                    }
                    else
                    {
                        try
                        {
                            Log.Verbose("GatewayDatabase.AuditStoreActiveDatabaseHistoryExists: {0} {1}", Connection.ConnectionString, Guid);
                            GatewayDatabase.StoredProcedures.AuditStoreActiveDatabaseHistoryExists.Output sqlData = Common.SqlClr
                                .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreActiveDatabaseHistoryExists, GatewayDatabase.StoredProcedures.AuditStoreActiveDatabaseHistoryExists.Input>
                                .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreActiveDatabaseHistoryExists.Input(Guid));
                            Log.Verbose("GatewayDatabase.AuditStoreActiveDatabaseHistoryExists result: {0}", sqlData.Exists);
                            // For example, Exists true gives true. Exists false with a RecordCount
                            // of 12 gives true. Exists false with a RecordCount of 0 gives false.
                            m_isRetiredDatabase = sqlData.Exists;
                            if (!((Boolean)m_isRetiredDatabase))
                            {
                                // RecordCount is a second procedure call and is made only when no
                                // history entry exists.
                                m_isRetiredDatabase = (RecordCount > 0);
                            }
                        }
                        catch (SqlException ex)
                        {
                            Log.Error("Failed to get whether this Audit Store database is retired active database or not. (connection={0}, guid={1}) Reason: {2}",
                                Connection.ConnectionString, Guid, ex.Message);
                            ExceptionHandler.HandleSqlException(ex);
                        }
                        catch (DirectAuditException ex)
                        {
                            // A DirectAuditException, which can come out of RecordCount's error
                            // handling, is logged with the guid and then rethrown.
                            Log.Error("Failed to get whether this Audit Store database is retired active database or not. (connection={0}, guid={1}) Reason: {2}",
                                Connection.ConnectionString, Guid, ex.Message);
                            throw;
                        }
                    }
                }
                return (Boolean)m_isRetiredDatabase;
            }
        }

        /// <summary>
        /// Fetches guid, name, server, database, store id and type by Id from the management
        /// database, unless they are already loaded. m_loaded turns true only after a row is found,
        /// so a failed load is retried on the next read.
        /// </summary>
        private void LoadData()
        {
            if (!m_loaded)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseGetById: {0} {1}", Connection.ConnectionString, Id);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetById.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetById, GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetById.Input>
                        .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetById.Input(Id));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseGetById result: {0} {1} {2} {3} {4} {5} {6}",
                        sqlData.Count, sqlData.AuditStoreId, sqlData.Guid, sqlData.Name, sqlData.Server, sqlData.Database, sqlData.Type);
                    // A Count of zero means no row exists for this Id.
                    if (sqlData.Count > 0)
                    {
                        m_loaded = true;
                        m_guid = sqlData.Guid;
                        m_name = sqlData.Name;
                        m_server = sqlData.Server;
                        m_database = sqlData.Database;
                        m_auditStoreId = sqlData.AuditStoreId;
                        m_type = sqlData.Type;
                    }
                    else
                    {
                        /* Use the old error message since we don't know what website is
                         * using this.
                         */
                        throw new ObjectNotFoundException(Resources.ERROR_AUDIT_STORE_DB_NOT_FOUND);
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get Audit Store Database info. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
        }

        /// <summary>
        /// Writes a changed name to the management database and reports the result to the audit
        /// trail. When the name was not changed, it does nothing.
        /// </summary>
        public void Commit()
        {
            if (m_nameDirty)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseNameUpdate: {0} {1} {2}", Connection.ConnectionString, Id, m_name);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseNameUpdate.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseNameUpdate, GatewayDatabase.StoredProcedures.AuditStoreDatabaseNameUpdate.Input>
                        .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseNameUpdate.Input(Id, m_name));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseNameUpdate result: {0}", sqlData.Count);

                    // The audit trail entry uses the new name both as the database name and as the
                    // value that was set.
                    AuditTrail.NotifyAuditStoreDatabaseUpdateSucceeded(Install.Name, AuditStore.Name, m_name,
                        "Name", m_name, "set for");
                }
                catch (SqlException ex)
                {
                    // The log arguments are ordered connection, reason, name, matching the {0},
                    // {1} and {2} placeholders in the message.
                    Log.Error("Failed to update Audit Store Database name to {2}. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message, m_name);
                    AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, AuditStore.Name, m_name,
                        "Name", m_name, "set for", AuditTrail.GetExceptionMessage(ex));
                    ExceptionHandler.HandleSqlException(ex);
                }
                catch (Exception ex)
                {
                    // Failures other than SqlException are reported to the audit trail and then
                    // rethrown unchanged.
                    AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, AuditStore.Name, m_name,
                        "Name", m_name, "set for", ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the owner sid from the audit store database itself over ConnectionString and wraps
        /// it as a user Trustee. It is cached once found.
        /// </summary>
        public Trustee Owner
        {
            get
            {
                if (m_owner == null)
                {
                    try
                    {
                        Log.Verbose("AuditDatabase.DatabaseOwnerGet: {0}", ConnectionString);
                        AuditDatabase.StoredProcedures.DatabaseOwnerGet.Output sqlData = Common.SqlClr
                            .StoredProcedure<AuditDatabase.StoredProcedures.DatabaseOwnerGet, AuditDatabase.StoredProcedures.DatabaseOwnerGet.Input>
                            .ExecuteNonQuery(ConnectionString, new AuditDatabase.StoredProcedures.DatabaseOwnerGet.Input());
                        Log.Verbose("AuditDatabase.DatabaseOwnerGet result: {0} {1}", sqlData.Count, sqlData.OwnerSid);
                        if (sqlData.Count > 0)
                        {
                            // The owner is cached only when a row came back. With no row, the
                            // property returns null and queries again on the next read.
                            m_owner = new Trustee(sqlData.OwnerSid, TrusteeType.User);
                            Log.Verbose("Audit Store owner: {0} {1}", m_owner.Name, m_owner.Sid.ToString());
                        }
                    }
                    catch (SqlException ex)
                    {
                        Log.Error("Failed to get database owner. (connection={0}) Reason: {1}", ConnectionString, ex.Message);
                        ExceptionHandler.HandleSqlException(ex);
                    }
                }
                return m_owner;
            }
        }
        /// <summary>
        /// Checks whether the current connection's user owns the audit store database, calling the
        /// audit database directly. This answer chooses between the direct route and the management
        /// database route in the account, login and SID members below.
        /// </summary>
        public bool IsOwner
        {
            get
            {
                if (m_isOwner == null)
                {
                    try
                    {
                        Log.Verbose("AuditDatabase.IsDatabaseOwner: {0}", ConnectionString);
                        AuditDatabase.StoredProcedures.IsDatabaseOwner.Output sqlData = Common.SqlClr
                            .StoredProcedure<AuditDatabase.StoredProcedures.IsDatabaseOwner, AuditDatabase.StoredProcedures.IsDatabaseOwner.Input>
                            .ExecuteNonQuery(ConnectionString, new AuditDatabase.StoredProcedures.IsDatabaseOwner.Input());
                        Log.Verbose("AuditDatabase.IsDatabaseOwner result: {0}", sqlData.Result);
                        m_isOwner = sqlData.Result;
                    }
                    catch (SqlException ex)
                    {
                        // Failure counts as not the owner and is cached, so those members then go
                        // through the management database.
                        m_isOwner = false;
                        Log.Error("Failed to check if current user is database owner. (connection={0}) Reason: {1}", ConnectionString, ex.Message);
                    }
                }
                return ((bool)m_isOwner);
            }
        }

        /// <summary>
        /// Comes from the owning store's account permission. It needs the instance to have an
        /// AuditStore.
        /// </summary>
        public Boolean AllowManageAccount
        {
            get { return m_auditStore.AllowManageAccount; }
        }

        /// <summary>
        /// Renaming uses the store's manage-database permission, the same one as AllowDelete.
        /// </summary>
        public Boolean AllowModifyName
        {
            get { return m_auditStore.AllowManageDatabase; }
        }

        /// <summary>
        /// Removing the database is governed by the store's manage-database permission too.
        /// </summary>
        public Boolean AllowDelete
        {
            get { return m_auditStore.AllowManageDatabase; }
        }

        /// <summary>
        /// Fills both collector counts on first read of either and returns the cached value
        /// afterwards.
        /// </summary>
        public int ConnectedCollectorCount
        {
            get
            {
                if (m_connectedCollectorCount == null)
                {
                    LoadCollectorCount();
                }
                return (int)m_connectedCollectorCount;
            }
        }

        public int DisconnectedCollectorCount
        {
            get
            {
                if (m_disconnectedCollectorCount == null)
                {
                    LoadCollectorCount();
                }
                return (int)m_disconnectedCollectorCount;
            }
        }

        /// <summary>
        /// One management procedure call sets both counts, so they always come from the same query.
        /// </summary>
        private void LoadCollectorCount()
        {
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorCountGetV2: {0} {1}", Connection.ConnectionString, Id);
                GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorCountGetV2.Output sqlData = Common.SqlClr
                    .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorCountGetV2, GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorCountGetV2.Input>
                    .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorCountGetV2.Input(Id));
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorCountGetV2 result: {0} {1}", sqlData.ConnectedCount, sqlData.DisconnectedCount);
                m_connectedCollectorCount = sqlData.ConnectedCount;
                m_disconnectedCollectorCount = sqlData.DisconnectedCount;
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to get the connected count and disconnected count collector. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        /// Collectors of this database as reported by the management database's first list
        /// procedure. Their version field is left null.
        /// </summary>
        public IEnumerable<Collector> Collectors
        {
            get
            {
                return new CollectorCollection(Connection, this);
            }
        }

        /// <summary>
        /// Collectors from the V2_1 list procedure, which also carries each collector's version.
        /// </summary>
        public IEnumerable<Collector> CollectorsV2
        {
            get
            {
                return new CollectorCollectionV2(Connection, this);
            }
        }

        /// <summary>
        /// Makes a Collector object for the given sid. No query is made here.
        /// </summary>
        public Collector GetCollector(byte[] sid)
        {
            return new Collector(this, sid);
        }

        /// <summary>
        /// Removes the collector with the given sid from this database through the management
        /// database. The sid is written to the verbose log as Base64.
        /// </summary>
        public void RemoveCollector(byte[] collectorSid)
        {
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorRemove: {0} {1} {2}", Connection.ConnectionString, Id, Convert.ToBase64String(collectorSid));
                GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorRemove.Output sqlData = Common.SqlClr
                    .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorRemove, GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorRemove.Input>
                    .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorRemove.Input(Id, collectorSid));
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorRemove result: {0}", sqlData.Count);
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to remove collector. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        /// Owners read collector accounts straight from the audit store database. Everyone else
        /// reads them through the management database by this database's Id.
        /// </summary>
        public IEnumerable<Account> CollectorAccounts
        {
            get
            {
                if (IsOwner)
                {
                    return new CollectorAccountCollection(this);
                }
                else
                {
                    return new AuditStoreDatabaseCollectorAccountCollection(Connection, this);
                }
            }
        }

        /// <summary>
        /// Grants a collector account access, either directly in the audit store database when the
        /// caller is owner, or through the management database otherwise. The outcome is reported
        /// to the audit trail under "Incoming Collectors".
        /// </summary>
        public void AddCollectorAccount(string username, bool isWindowsAuthentication)
        {
            // Records which connection string the chosen route used, so the error log names the
            // right one.
            string connectionString = string.Empty;
            try
            {
                if (IsOwner)
                {
                    connectionString = ConnectionString;
                    Log.Verbose("AuditDatabase.CollectorAccountAdd: {0} {1} {2}", connectionString, username, isWindowsAuthentication);
                    AuditDatabase.StoredProcedures.CollectorAccountAdd.Output sqlData = Common.SqlClr
                        .StoredProcedure<AuditDatabase.StoredProcedures.CollectorAccountAdd, AuditDatabase.StoredProcedures.CollectorAccountAdd.Input>
                        .ExecuteNonQuery(connectionString, new AuditDatabase.StoredProcedures.CollectorAccountAdd.Input(username, isWindowsAuthentication));
                    Log.Verbose("AuditDatabase.CollectorAccountAdd result: {0}", sqlData.Count);
                }
                else
                {
                    connectionString = Connection.ConnectionString;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorAccountAdd: {0} {1} {2} {3}", connectionString, Id, username, isWindowsAuthentication);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountAdd.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountAdd, GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountAdd.Input>
                        .ExecuteNonQuery(connectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountAdd.Input(Id, username, isWindowsAuthentication));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorAccountAdd result: {0}", sqlData.Count);
                }

                // Reached only after either route's procedure returned, so success is reported
                // once whichever route ran.
                AuditTrail.NotifyAuditStoreDatabaseUpdateSucceeded(Install.Name, AuditStore.Name, Name,
                   "Incoming Collectors", username, "added to");
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to add collector account. (connection={0}) Reason: {1}", connectionString, ex.Message);
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, AuditStore.Name, Name,
                    "Incoming Collectors", username, "added to", AuditTrail.GetExceptionMessage(ex));
                ExceptionHandler.HandleSqlException(ex);
            }
            catch (Exception ex)
            {
                // Non-SQL failures, for example from Name running LoadData, are reported to the
                // audit trail and rethrown.
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, AuditStore.Name, Name,
                    "Incoming Collectors", username, "added to", ex.Message);
                throw;
            }

        }

        /// <summary>
        /// Mirror of AddCollectorAccount for removal. It uses the same owner-based route choice and
        /// the same audit trail reporting under "Incoming Collectors".
        /// </summary>
        public void RemoveCollectorAccount(string username)
        {
            string connectionString = string.Empty;
            try
            {
                if (IsOwner)
                {
                    connectionString = ConnectionString;
                    Log.Verbose("AuditDatabase.CollectorAccountRemove: {0} {1}", connectionString, username);
                    AuditDatabase.StoredProcedures.CollectorAccountRemove.Output sqlData = Common.SqlClr
                        .StoredProcedure<AuditDatabase.StoredProcedures.CollectorAccountRemove, AuditDatabase.StoredProcedures.CollectorAccountRemove.Input>
                        .ExecuteNonQuery(connectionString, new AuditDatabase.StoredProcedures.CollectorAccountRemove.Input(username));
                    Log.Verbose("AuditDatabase.CollectorAccountRemove result: {0}", sqlData.Count);
                }
                else
                {
                    // The management route identifies the audit store database by Id, while the
                    // direct route needs no id because it is already connected to that database.
                    connectionString = Connection.ConnectionString;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorAccountRemove: {0} {1} {2}", connectionString, Id, username);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountRemove.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountRemove, GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountRemove.Input>
                        .ExecuteNonQuery(connectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountRemove.Input(Id, username));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorAccountRemove result: {0}", sqlData.Count);
                }

                AuditTrail.NotifyAuditStoreDatabaseUpdateSucceeded(Install.Name, AuditStore.Name, Name,
                    "Incoming Collectors", username, "removed from");
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to remove collector account. (connection={0}) Reason: {1}", connectionString, ex.Message);
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, AuditStore.Name, Name,
                    "Incoming Collectors", username, "removed from", AuditTrail.GetExceptionMessage(ex));
                ExceptionHandler.HandleSqlException(ex);
            }
            catch (Exception ex)
            {
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, AuditStore.Name, Name,
                    "Incoming Collectors", username, "removed from", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Owners list database accounts directly from the audit store database. Others list them
        /// through the management database by Id.
        /// </summary>
        public IEnumerable<Account> DatabaseAccounts
        {
            get
            {
                if (IsOwner)
                {
                    return new DatabaseAccountCollection(this);
                }
                else
                {
                    return new AuditStoreDatabaseAccountCollection(Connection, this);
                }
            }
        }

        /// <summary>
        /// Grants a database account access by the owner-chosen route and reports it to the audit
        /// trail under "Incoming Management Databases".
        /// </summary>
        public void AddDatabaseAccount(string username, bool isWindowsAuthentication)
        {
            try
            {
                if (IsOwner)
                {
                    Log.Verbose("AuditDatabase.DatabaseAccountAdd: {0} {1} {2}", ConnectionString, username, isWindowsAuthentication);
                    AuditDatabase.StoredProcedures.DatabaseAccountAdd.Output sqlData = Common.SqlClr
                        .StoredProcedure<AuditDatabase.StoredProcedures.DatabaseAccountAdd, AuditDatabase.StoredProcedures.DatabaseAccountAdd.Input>
                        .ExecuteNonQuery(ConnectionString, new AuditDatabase.StoredProcedures.DatabaseAccountAdd.Input(username, isWindowsAuthentication));
                    Log.Verbose("AuditDatabase.DatabaseAccountAdd result: {0}", sqlData.Count);
                }
                else
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountAdd: {0} {1} {2} {3}", Connection.ConnectionString, Id, username, isWindowsAuthentication);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountAdd.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountAdd, GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountAdd.Input>
                        .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountAdd.Input(Id, username, isWindowsAuthentication));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountAdd result: {0}", sqlData.Count);
                }

                AuditTrail.NotifyAuditStoreDatabaseUpdateSucceeded(Install.Name, AuditStore.Name, Name,
                    "Incoming Management Databases", username, "added to");
            }
            catch (SqlException ex)
            {
                // The error is logged with the management connection string on both routes.
                Log.Error("Failed to add Audit Store Database account. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, AuditStore.Name, Name,
                    "Incoming Management Databases", username, "added to", AuditTrail.GetExceptionMessage(ex));
                ExceptionHandler.HandleSqlException(ex);
            }
            catch (Exception ex)
            {
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, AuditStore.Name, Name,
                    "Incoming Management Databases", username, "added to", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Mirror of AddDatabaseAccount for removal, with the same route choice and audit trail
        /// category.
        /// </summary>
        public void RemoveDatabaseAccount(string username)
        {
            try
            {
                if (IsOwner)
                {
                    Log.Verbose("AuditDatabase.DatabaseAccountRemove: {0} {1}", ConnectionString, username);
                    AuditDatabase.StoredProcedures.DatabaseAccountRemove.Output sqlData = Common.SqlClr
                        .StoredProcedure<AuditDatabase.StoredProcedures.DatabaseAccountRemove, AuditDatabase.StoredProcedures.DatabaseAccountRemove.Input>
                        .ExecuteNonQuery(ConnectionString, new AuditDatabase.StoredProcedures.DatabaseAccountRemove.Input(username));
                    Log.Verbose("AuditDatabase.DatabaseAccountRemove result: {0}", sqlData.Count);
                }
                else
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountRemove: {0} {1} {2}", Connection.ConnectionString, Id, username);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountRemove.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountRemove, GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountRemove.Input>
                        .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountRemove.Input(Id, username));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountRemove result: {0}", sqlData.Count);
                }

                AuditTrail.NotifyAuditStoreDatabaseUpdateSucceeded(Install.Name, AuditStore.Name, Name,
                    "Incoming Management Databases", username, "removed from");
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to remove Audit Store Database account. (connection={0}) Reason: {1}",
                    Connection.ConnectionString, ex.Message);
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, AuditStore.Name, Name,
                    "Incoming Management Databases", username, "removed from", AuditTrail.GetExceptionMessage(ex));
                ExceptionHandler.HandleSqlException(ex);
            }
            catch (Exception ex)
            {
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, AuditStore.Name, Name,
                    "Incoming Management Databases", username, "removed from", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// SQL logins of the server hosting this database, read directly when owner and through the
        /// management database otherwise.
        /// </summary>
        public IEnumerable<String> SqlLogins
        {
            get
            {
                if (IsOwner)
                {
                    return new SqlLoginCollection(this);
                }
                else
                {
                    return new AuditStoreDatabaseSqlLoginCollection(Connection, this);
                }
            }
        }

        /// <summary>
        /// Checks whether a SQL login exists by the owner-chosen route. It returns false when a
        /// SqlException is handled and ExceptionHandler returns.
        /// </summary>
        public bool ContainsSqlLogin(string username)
        {
            bool contains = false;
            string connectionString = string.Empty;
            try
            {
                if (IsOwner)
                {
                    connectionString = ConnectionString;
                    Log.Verbose("AuditDatabase.SqlLoginExist: {0} {1}", connectionString, username);
                    AuditDatabase.StoredProcedures.SqlLoginExist.Output sqlData = Common.SqlClr
                        .StoredProcedure<AuditDatabase.StoredProcedures.SqlLoginExist, AuditDatabase.StoredProcedures.SqlLoginExist.Input>
                        .ExecuteNonQuery(connectionString, new AuditDatabase.StoredProcedures.SqlLoginExist.Input(username));
                    Log.Verbose("AuditDatabase.SqlLoginExist result: {0}", sqlData.Exist);
                    contains = sqlData.Exist;
                }
                else
                {
                    connectionString = Connection.ConnectionString;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlLoginExist: {0} {1} {2}", connectionString, Id, username);
                    GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginExist.Output sqlData = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginExist, GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginExist.Input>
                        .ExecuteNonQuery(connectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginExist.Input(Id, username));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlLoginExist result: {0}", sqlData.Exist);
                    contains = sqlData.Exist;
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to check sql login. (connection={0}) Reason: {1}", connectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }

            return contains;
        }

        /// <summary>
        /// Creates a SQL login by the owner-chosen route. The password goes only into the procedure
        /// input; the verbose log carries only the user name. No audit trail entry is written and
        /// no result is read.
        /// </summary>
        public void CreateSqlLogin(string username, string password)
        {
            string connectionString = string.Empty;
            try
            {
                if (IsOwner)
                {
                    connectionString = ConnectionString;
                    Log.Verbose("AuditDatabase.SqlLoginAdd: {0} {1}", connectionString, username);
                    Common.SqlClr
                        .StoredProcedure<AuditDatabase.StoredProcedures.SqlLoginAdd, AuditDatabase.StoredProcedures.SqlLoginAdd.Input>
                        .ExecuteNonQuery(connectionString, new AuditDatabase.StoredProcedures.SqlLoginAdd.Input(username, password));
                }
                else
                {
                    connectionString = Connection.ConnectionString;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlLoginAdd: {0} {1} {2}", connectionString, Id, username);
                    Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginAdd, GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginAdd.Input>
                        .ExecuteNonQuery(connectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginAdd.Input(Id, username, password));
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to add sql login. (connection={0}) Reason: {1}", connectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        /// <summary>
        /// Whether SQL Server authentication is enabled on the database's server, read by the
        /// owner-chosen route. It is false on a handled failure.
        /// </summary>
        public bool SqlServerAuthenticationEnabled
        {
            get
            {
                bool enabled = false;
                string connectionString = string.Empty;
                try
                {
                    if (IsOwner)
                    {
                        connectionString = ConnectionString;
                        Log.Verbose("AuditDatabase.IsSqlServerAuthenticationEnabled: {0}", connectionString);
                        enabled = Common.SqlClr
                            .StoredProcedure<AuditDatabase.StoredProcedures.IsSqlServerAuthenticationEnabled, AuditDatabase.StoredProcedures.IsSqlServerAuthenticationEnabled.Input>
                            .ExecuteNonQuery(connectionString, new AuditDatabase.StoredProcedures.IsSqlServerAuthenticationEnabled.Input()).Result;
                    }
                    else
                    {
                        connectionString = Connection.ConnectionString;
                        Log.Verbose("GatewayDatabase.AuditStoreDatabaseIsSqlServerAuthenticationEnabled: {0} {1}", connectionString, Id);
                        enabled = Common.SqlClr
                            .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseIsSqlServerAuthenticationEnabled, GatewayDatabase.StoredProcedures.AuditStoreDatabaseIsSqlServerAuthenticationEnabled.Input>
                            .ExecuteNonQuery(connectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseIsSqlServerAuthenticationEnabled.Input(Id)).Result;
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to check whether SQL Server authentication enabled. (connection={0}) Reason: {1}", connectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return enabled;
            }
        }

        /// <summary>
        /// Domain SID of the service account, read by the owner-chosen route. It returns null when
        /// the procedure returns no sid bytes or when a failure is handled.
        /// </summary>
        public SecurityIdentifier ServiceAccountDomainSid
        {
            get
            {
                SecurityIdentifier sid = null;
                string connectionString = string.Empty;
                try
                {
                    if (IsOwner)
                    {
                        connectionString = ConnectionString;
                        Log.Verbose("AuditDatabase.ServiceAccountDomainSidGet: {0}", connectionString);
                        AuditDatabase.StoredProcedures.ServiceAccountDomainSidGet.Output sqlData = Common.SqlClr
                            .StoredProcedure<AuditDatabase.StoredProcedures.ServiceAccountDomainSidGet, AuditDatabase.StoredProcedures.ServiceAccountDomainSidGet.Input>
                            .ExecuteNonQuery(connectionString, new AuditDatabase.StoredProcedures.ServiceAccountDomainSidGet.Input());
                        /* D055 - sid can be null for v1 and this will cause an exception 
                         */
                        if (sqlData.Sid != null)
                        {
                            // The SecurityIdentifier is parsed from the byte array starting at
                            // offset 0.
                            sid = new SecurityIdentifier(sqlData.Sid, 0);
                        }
                    }
                    else
                    {
                        connectionString = Connection.ConnectionString;
                        Log.Verbose("GatewayDatabase.AuditStoreDatabaseServiceAccountDomainSidGet: {0} {1}", connectionString, Id);
                        GatewayDatabase.StoredProcedures.AuditStoreDatabaseServiceAccountDomainSidGet.Output sqlData = Common.SqlClr
                            .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseServiceAccountDomainSidGet, GatewayDatabase.StoredProcedures.AuditStoreDatabaseServiceAccountDomainSidGet.Input>
                            .ExecuteNonQuery(connectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseServiceAccountDomainSidGet.Input(Id));
                        /* D055 - sid can be null for v1 and this will cause an exception 
                         */
                        if (sqlData.Sid != null)
                        {
                            sid = new SecurityIdentifier(sqlData.Sid, 0);
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to get the domain sid of the service account. (connection={0}) Reason: {1}", connectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return sid;
            }
        }


        /// <summary>
        /// Collects the SPNs the database's SQL instance needs, together with its service account
        /// and sid. It asks the management database first and falls back to querying the audit
        /// store database directly when no management connection is given or that call fails.
        /// </summary>
        public static void GetSqlInstanceRequiredSPNs(Connection connection, ImpersonateConnectionInfo info, out IList<string> requiredSPNs, out string serviceAccount, out byte[] serviceAccountSid)
        {
            // The out values start empty or null, so a route that returns no rows leaves an empty
            // list and null account values.
            requiredSPNs = new List<string>();
            serviceAccount = null;
            serviceAccountSid = null;
            bool sqlInstanceGetRequiredSPNsDone = false;
            if (connection != null)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlInstanceGetRequiredSPNs: {0}", connection.ConnectionString);
                    foreach (GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlInstanceGetRequiredSPNs.Output sqlData in Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlInstanceGetRequiredSPNs, GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlInstanceGetRequiredSPNs.Input>
                        .Execute(connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlInstanceGetRequiredSPNs.Input(info.Server, info.Database)))
                    {
                        // Each row adds one SPN. The account name and sid are overwritten on every
                        // row, so the last row's values win.
                        requiredSPNs.Add(sqlData.RequiredSPN);
                        serviceAccount = sqlData.ServiceAccount;
                        serviceAccountSid = sqlData.ServiceAccountSid;
                        Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlInstanceGetRequiredSPNs result: {0}, {1}, {2}", sqlData.RequiredSPN, sqlData.ServiceAccount, BitConverter.ToString(sqlData.ServiceAccountSid));
                    }
                    // Set only after every row was read without a SqlException, which skips the
                    // direct fallback.
                    sqlInstanceGetRequiredSPNsDone = true;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlInstanceGetRequiredSPNs result count: {0}", requiredSPNs.Count);
                }
                catch (SqlException ex)
                {
                    // Logged only at verbose level and not handed to ExceptionHandler, since the
                    // direct route below supplies the answer.
                    Log.Verbose("Failed to get instance required SPNs via Audit Server. (connection={0}) Reason: {1}", connection.ConnectionString, ex.Message);
                }
            }

            if (!sqlInstanceGetRequiredSPNsDone)
            {
                // The fallback impersonates through info and calls the procedure inside the audit
                // store database itself.
                using (ImpersonateConnection con = ImpersonateConnection.Impersonate(info))
                {
                    try
                    {
                        Log.Verbose("AuditDatabase.SqlInstanceGetRequiredSPNs: {0}", con.ConnectionString);
                        foreach (AuditDatabase.StoredProcedures.SqlInstanceGetRequiredSPNs.Output sqlData in Common.SqlClr
                            .StoredProcedure<AuditDatabase.StoredProcedures.SqlInstanceGetRequiredSPNs, AuditDatabase.StoredProcedures.SqlInstanceGetRequiredSPNs.Input>
                            .Execute(con.ConnectionString, new AuditDatabase.StoredProcedures.SqlInstanceGetRequiredSPNs.Input()))
                        {
                            requiredSPNs.Add(sqlData.RequiredSPN);
                            serviceAccount = sqlData.ServiceAccount;
                            serviceAccountSid = sqlData.ServiceAccountSid;
                            Log.Verbose("AuditDatabase.SqlInstanceGetRequiredSPNs result: {0}, {1}, {2}", sqlData.RequiredSPN, sqlData.ServiceAccount, BitConverter.ToString(sqlData.ServiceAccountSid));
                        }
                        Log.Verbose("AuditDatabase.SqlInstanceGetRequiredSPNs result count: {0}", requiredSPNs.Count);
                    }
                    catch (SqlException ex)
                    {
                        Log.Error("Failed to get instance required SPNs by connecting to Audit Store database directly. (connection={0}) Reason: {1}", con.ConnectionString, ex.Message);
                        ExceptionHandler.HandleSqlException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the trace-enabled flag the management database reports for this database. It is
        /// false when a failure is handled.
        /// </summary>
        public bool GetTraceStatus()
        {
            bool enabled = false;
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseTraceGetStatus: {0}", Connection.ConnectionString);
                GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceGetStatus.Output sqlData = Common.SqlClr
                    .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceGetStatus, GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceGetStatus.Input>
                    .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceGetStatus.Input(Id));
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseTraceGetStatus result: {0}, {1}", sqlData.TraceId, sqlData.Enabled);
                enabled = sqlData.Enabled;
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to get trace status. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
            return enabled;
        }

        /// <summary>
        /// Enables or disables the trace on this database through the management database and
        /// reports the change as an installation-level audit trail update.
        /// </summary>
        public void SetTraceStatus(bool enabled)
        {
            // The audit text combines the new state with the database name. For example, enabled
            // true on a database named Db1 gives "Enabled (Db1)". Name may run LoadData here,
            // before the try block.
            string info = string.Format("{0} ({1})", enabled ? "Enabled" : "Disabled", Name);
            try
            {
                if (enabled)
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseTraceEnable: {0}", Connection.ConnectionString);
                    // Use ExecuteNonQuery() jut for executing the stored procedure.
                    Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceEnable, GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceEnable.Input>
                        .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceEnable.Input(Id));
                }
                else
                {
                    Log.Verbose("GatewayDatabase.AuditDatabaseTraceDisable: {0}", Connection.ConnectionString);
                    // Use ExecuteNonQuery() jut for executing the stored procedure.
                    Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceDisable, GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceDisable.Input>
                        .ExecuteNonQuery(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceDisable.Input(Id));
                }
                // Reported against the installation name under "Database Trace", not against the
                // audit store.
                AuditTrail.NotifyInstallationUpdateSucceeded(Install.Name, "Database Trace",
                    info, "set for");
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to set trace status. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                AuditTrail.NotifyInstallationUpdateFailed(Install.Name, "Database Trace",
                    info, "set for", AuditTrail.GetExceptionMessage(ex));
                ExceptionHandler.HandleSqlException(ex);
            }
            catch (Exception ex)
            {
                AuditTrail.NotifyInstallationUpdateFailed(Install.Name, "Database Trace",
                    info, "set for", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Lists the trace file names the management database returns for this database. The list
        /// is empty on a handled failure.
        /// </summary>
        public IList<string> GetTraceFiles()
        {
            IList<string> traceFiles = new List<string>();
            try
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseTraceGetFiles: {0}", Connection.ConnectionString);

                foreach (GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceGetFiles.Output sqlData in Common.SqlClr
                    .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceGetFiles, GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceGetFiles.Input>
                    .Execute(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceGetFiles.Input(Id)))
                {
                    traceFiles.Add(sqlData.TraceFile);
                }
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseTraceGetFiles result count: {0}", traceFiles.Count);

            }
            catch (SqlException ex)
            {
                Log.Error("Failed to get trace files. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
            return traceFiles;
        }

        /// <summary>
        /// Streams the trace rows for one trace file, within the given time window and login and
        /// host filters, into the caller's exporter.
        /// </summary>
        public void ExportTrace(string traceFile, DateTime fromDateTime, DateTime toDateTime,
            IList<string> sessionLoginNames, IList<string> hostNames, GatewayDatabase.IDataReaderExporter dataReaderExporter)
        {
            try
            {
                // Each filter list is flattened into a single string parameter by the procedure
                // helper's ConvertToInput, and the same strings appear in the verbose log.
                string sessionLoginNamesString = Common.SqlClr.StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceExport, GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceExport.Input>
                    .ConvertToInput(sessionLoginNames);
                string hostNamesString = Common.SqlClr.StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceExport, GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceExport.Input>
                    .ConvertToInput(hostNames);
                // The export goes through GatewayStoredProcedure.Execute with default command
                // behavior, which hands the reader to dataReaderExporter instead of building
                // output rows.
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseTraceExport: {0}, {1}, {2}, {3}, ({4}), ({5})", Connection.ConnectionString, traceFile, fromDateTime, toDateTime, sessionLoginNamesString, hostNamesString);
                // Use ExecuteReader() just for returning the trace file content to exporter.
                GatewayStoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceExport, GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceExport.Input>
                    .Execute(Connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseTraceExport.Input(Id, traceFile, fromDateTime, toDateTime, sessionLoginNamesString, hostNamesString),
                    System.Data.CommandBehavior.Default, dataReaderExporter);
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to export trace. (connection={0}) Reason: {1}", Connection.ConnectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }

        #region Private Classes

        /// <summary>
        /// Enumerates this database's collectors from the management database. The query is issued
        /// in GetInternalCollection, and CreateItem turns each row into a Collector.
        /// </summary>
        private class CollectorCollection : EnumerableBase<Collector, GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorList.Output>
        {
            // Members
            private Connection m_connection;
            private AuditStoreDatabase m_database;

            // Methods
            internal CollectorCollection(Connection connection, AuditStoreDatabase database)
            {
                m_connection = connection;
                m_database = database;
            }
            protected override Collector CreateItem(GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorList.Output itemData)
            {

                Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorList result: {0} {1} {2} {3} {4} {5} {6}", itemData.CollectorName, itemData.IPAddress, itemData.PortNumber,
                    itemData.LastUpdateTime, itemData.UpdateInterval, itemData.CurrentTime, itemData.State);

                // The state maps as follows: AuditStoreNotConnected becomes Disconnected,
                // Initializing becomes Reconnected, and any other state becomes Connected. The
                // version argument is null because this procedure returns none.
                return new Collector(m_database, itemData.CollectorSid, itemData.CollectorName, itemData.IPAddress,
                    itemData.PortNumber, itemData.StartupTime, itemData.LastUpdateTime, itemData.UpdateInterval,
                    itemData.CurrentTime, itemData.State == GatewayDatabase.CollectorState.AuditStoreNotConnected ? CollectorStatus.Disconnected :
                    itemData.State == GatewayDatabase.CollectorState.Initializing ? CollectorStatus.Reconnected : CollectorStatus.Connected, null);
            }
            /// <summary>
            /// Returns null when a SqlException is handled and ExceptionHandler returns.
            /// </summary>
            protected override IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorList.Output> GetInternalCollection()
            {
                IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorList.Output> data = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorList: {0} {1}", m_connection.ConnectionString, m_database.Id);
                    data = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorList, GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorList.Input>
                        .Execute(m_connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorList.Input(m_database.Id));
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list collectors. (connection={0}) Reason: {1}", m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return data;
            }
            /// <summary>
            /// Rows may be read as the enumerator advances, so a SqlException during MoveNext is
            /// logged and handled like one from the initial call. The method returns false in that
            /// case.
            /// </summary>
            protected override bool MoveInternalCollection(IEnumerator<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorList.Output> enumerator)
            {
                bool moveNext = false;
                try
                {
                    moveNext = enumerator.MoveNext();
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list collectors. (connection={0}) Reason: {1}", m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return moveNext;
            }
        }

        /// <summary>
        /// Same as CollectorCollection but built on the V2_1 list procedure, whose rows also carry
        /// the collector version.
        /// </summary>
        private class CollectorCollectionV2 : EnumerableBase<Collector, GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorListV2_1.Output>
        {
            // Members
            private Connection m_connection;
            private AuditStoreDatabase m_database;

            // Methods
            internal CollectorCollectionV2(Connection connection, AuditStoreDatabase database)
            {
                m_connection = connection;
                m_database = database;
            }
            protected override Collector CreateItem(GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorListV2_1.Output itemData)
            {

                Log.Verbose("Collector: Name:{0}, IPAddress:{1}, PortNumber{2}, LastUpdateTime{3}, UpdateInterval{4}, CurrentTime{5}, State{6}, CollectorVersion{7}",
                    itemData.CollectorName, itemData.IPAddress, itemData.PortNumber,
                    itemData.LastUpdateTime, itemData.UpdateInterval, itemData.CurrentTime, itemData.State, itemData.CollectorVersion);

                // Same state mapping as CollectorCollection, with the row's CollectorVersion
                // passed to the Collector.
                return new Collector(m_database, itemData.CollectorSid, itemData.CollectorName, itemData.IPAddress,
                    itemData.PortNumber, itemData.StartupTime, itemData.LastUpdateTime, itemData.UpdateInterval,
                    itemData.CurrentTime, itemData.State == GatewayDatabase.CollectorState.AuditStoreNotConnected ? CollectorStatus.Disconnected :
                    itemData.State == GatewayDatabase.CollectorState.Initializing ? CollectorStatus.Reconnected : CollectorStatus.Connected, itemData.CollectorVersion);
            }
            protected override IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorListV2_1.Output> GetInternalCollection()
            {
                IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorListV2_1.Output> data = null;
                try
                {
                    data = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorListV2_1, GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorListV2_1.Input>
                        .Execute(m_connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorListV2_1.Input(
                        m_database.Id));
                }
                catch (SqlException ex)
                {
                    // This log passes the whole exception rather than its Message as the reason.
                    Log.Error("Failed to list collectors. (connection={0}) Reason: {1}", m_connection.ConnectionString, ex);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return data;
            }
            protected override bool MoveInternalCollection(IEnumerator<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorListV2_1.Output> enumerator)
            {
                bool moveNext = false;
                try
                {
                    moveNext = enumerator.MoveNext();
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list collectors. (connection={0}) Reason: {1}", m_connection.ConnectionString, ex);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return moveNext;
            }
        }
        /// <summary>
        /// Enumerates collector accounts straight from the audit store database over its
        /// ConnectionString. CollectorAccounts uses it when the caller is owner.
        /// </summary>
        private class CollectorAccountCollection : EnumerableBase<Account, AuditDatabase.StoredProcedures.CollectorAccountList.Output>
        {
            // Members
            private Database m_database;

            // Methods
            internal CollectorAccountCollection(Database database)
            {
                m_database = database;
            }
            protected override Account CreateItem(AuditDatabase.StoredProcedures.CollectorAccountList.Output itemData)
            {
                Log.Verbose("AuditDatabase.CollectorAccountList result: {0} {1}", itemData.UserName, itemData.Type);
                // Each row becomes an Account with its user name, sid and type.
                return new Account(itemData.UserName, itemData.Sid, itemData.Type);
            }
            protected override IEnumerable<AuditDatabase.StoredProcedures.CollectorAccountList.Output> GetInternalCollection()
            {
                IEnumerable<AuditDatabase.StoredProcedures.CollectorAccountList.Output> data = null;
                try
                {
                    Log.Verbose("AuditDatabase.CollectorAccountList: {0}", m_database.ConnectionString);
                    data = Common.SqlClr
                        .StoredProcedure<AuditDatabase.StoredProcedures.CollectorAccountList, AuditDatabase.StoredProcedures.CollectorAccountList.Input>
                        .Execute(m_database.ConnectionString, new AuditDatabase.StoredProcedures.CollectorAccountList.Input());
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list collector accounts. (connection={0}) Reason: {1}", m_database.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return data;
            }
            protected override bool MoveInternalCollection(IEnumerator<AuditDatabase.StoredProcedures.CollectorAccountList.Output> enumerator)
            {
                bool moveNext = false;
                try
                {
                    moveNext = enumerator.MoveNext();
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list collector accounts. (connection={0}) Reason: {1}", m_database.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return moveNext;
            }
        }
        /// <summary>
        /// Enumerates collector accounts through the management database by the audit store
        /// database's Id. CollectorAccounts uses it when the caller is not owner.
        /// </summary>
        private class AuditStoreDatabaseCollectorAccountCollection : EnumerableBase<Account, GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountList.Output>
        {
            // Members
            private Connection m_connection;
            private Database m_database;

            // Methods
            internal AuditStoreDatabaseCollectorAccountCollection(Connection connection, Database database)
            {
                m_connection = connection;
                m_database = database;
            }
            protected override Account CreateItem(GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorAccountList result: {0} {1}", itemData.UserName, itemData.Type);
                return new Account(itemData.UserName, itemData.Sid, itemData.Type);
            }
            protected override IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountList.Output> GetInternalCollection()
            {
                IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountList.Output> data = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseCollectorAccountList: {0} {1}", m_connection.ConnectionString, m_database.Id);
                    data = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountList, GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountList.Input>
                        .Execute(m_connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountList.Input(m_database.Id));
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list collector accounts. (connection={0}) Reason: {1}", m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return data;
            }
            protected override bool MoveInternalCollection(IEnumerator<GatewayDatabase.StoredProcedures.AuditStoreDatabaseCollectorAccountList.Output> enumerator)
            {
                bool moveNext = false;
                try
                {
                    moveNext = enumerator.MoveNext();
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list collector accounts. (connection={0}) Reason: {1}", m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return moveNext;
            }
        }
        /// <summary>
        /// Enumerates database accounts directly from the audit store database. DatabaseAccounts
        /// uses it when the caller is owner.
        /// </summary>
        private class DatabaseAccountCollection : EnumerableBase<Account, AuditDatabase.StoredProcedures.DatabaseAccountList.Output>
        {
            // Members
            private Database m_database;

            // Methods
            internal DatabaseAccountCollection(Database database)
            {
                m_database = database;
            }
            protected override Account CreateItem(AuditDatabase.StoredProcedures.DatabaseAccountList.Output itemData)
            {
                Log.Verbose("AuditDatabase.DatabaseAccountList result: {0} {1}", itemData.UserName, itemData.Type);
                return new Account(itemData.UserName, itemData.Sid, itemData.Type);
            }
            protected override IEnumerable<AuditDatabase.StoredProcedures.DatabaseAccountList.Output> GetInternalCollection()
            {
                IEnumerable<AuditDatabase.StoredProcedures.DatabaseAccountList.Output> data = null;
                try
                {
                    Log.Verbose("AuditDatabase.DatabaseAccountList: {0}", m_database.ConnectionString);
                    data = Common.SqlClr
                        .StoredProcedure<AuditDatabase.StoredProcedures.DatabaseAccountList, AuditDatabase.StoredProcedures.DatabaseAccountList.Input>
                        .Execute(m_database.ConnectionString, new AuditDatabase.StoredProcedures.DatabaseAccountList.Input());
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list database accounts. (connection={0}) Reason: {1}", m_database.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return data;
            }
            protected override bool MoveInternalCollection(IEnumerator<AuditDatabase.StoredProcedures.DatabaseAccountList.Output> enumerator)
            {
                bool moveNext = false;
                try
                {
                    moveNext = enumerator.MoveNext();
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list Audit Store accounts. (connection={0}) Reason: {1}", m_database.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return moveNext;
            }
        }
        /// <summary>
        /// Enumerates database accounts through the management database by Id. It is the route for
        /// callers that are not owners.
        /// </summary>
        private class AuditStoreDatabaseAccountCollection : EnumerableBase<Account, GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountList.Output>
        {
            // Members
            private Connection m_connection;
            private Database m_database;

            // Methods
            internal AuditStoreDatabaseAccountCollection(Connection connection, Database database)
            {
                m_connection = connection;
                m_database = database;
            }
            protected override Account CreateItem(GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountList result: {0} {1}", itemData.UserName, itemData.Type);
                return new Account(itemData.UserName, itemData.Sid, itemData.Type);
            }
            protected override IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountList.Output> GetInternalCollection()
            {
                IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountList.Output> data = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountList: {0} {1}", m_connection.ConnectionString, m_database.Id);
                    data = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountList, GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountList.Input>
                        .Execute(m_connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountList.Input(m_database.Id));
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list database accounts. (connection={0}) Reason: {1}", m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return data;
            }
            protected override bool MoveInternalCollection(IEnumerator<GatewayDatabase.StoredProcedures.AuditStoreDatabaseAccountList.Output> enumerator)
            {
                bool moveNext = false;
                try
                {
                    moveNext = enumerator.MoveNext();
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list Audit Store Database accounts. (connection={0}) Reason: {1}", m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return moveNext;
            }
        }
        /// <summary>
        /// Enumerates SQL login names directly from the audit store database. Each row gives just
        /// its Login string.
        /// </summary>
        private class SqlLoginCollection : EnumerableBase<string, AuditDatabase.StoredProcedures.SqlLoginList.Output>
        {
            // Members
            private Database m_database;

            // Methods
            internal SqlLoginCollection(Database database)
            {
                m_database = database;
            }
            protected override String CreateItem(AuditDatabase.StoredProcedures.SqlLoginList.Output itemData)
            {
                Log.Verbose("AuditDatabase.SqlLoginList result: {0}", itemData.Login);
                return itemData.Login;
            }
            protected override IEnumerable<AuditDatabase.StoredProcedures.SqlLoginList.Output> GetInternalCollection()
            {
                IEnumerable<AuditDatabase.StoredProcedures.SqlLoginList.Output> data = null;
                try
                {
                    Log.Verbose("AuditDatabase.SqlLoginList: {0}", m_database.ConnectionString);
                    data = Common.SqlClr
                        .StoredProcedure<AuditDatabase.StoredProcedures.SqlLoginList, AuditDatabase.StoredProcedures.SqlLoginList.Input>
                        .Execute(m_database.ConnectionString, new AuditDatabase.StoredProcedures.SqlLoginList.Input());
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list Audit Store Database sql logins. (connection={0}) Reason: {1}", m_database.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return data;
            }
            protected override bool MoveInternalCollection(IEnumerator<AuditDatabase.StoredProcedures.SqlLoginList.Output> enumerator)
            {
                bool moveNext = false;
                try
                {
                    moveNext = enumerator.MoveNext();
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list Audit Store Database sql logins. (connection={0}) Reason: {1}", m_database.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return moveNext;
            }
        }
        /// <summary>
        /// Enumerates SQL login names through the management database by the audit store database's
        /// Id. SqlLogins uses it for callers that are not owners.
        /// </summary>
        private class AuditStoreDatabaseSqlLoginCollection : EnumerableBase<string, GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginList.Output>
        {
            // Members
            private Connection m_connection;
            private Database m_database;

            // Methods
            internal AuditStoreDatabaseSqlLoginCollection(Connection connection, Database database)
            {
                m_connection = connection;
                m_database = database;
            }
            protected override String CreateItem(GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlLoginList result: {0}", itemData.Login);
                return itemData.Login;
            }
            protected override IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginList.Output> GetInternalCollection()
            {
                IEnumerable<GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginList.Output> data = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlLoginList: {0}", m_connection.ConnectionString, m_database.Id);
                    // The procedure input carries only the audit store database Id, and the rows
                    // are read lazily through MoveInternalCollection.
                    data = Common.SqlClr
                        .StoredProcedure<GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginList, GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginList.Input>
                        .Execute(m_connection.ConnectionString, new GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginList.Input(m_database.Id));
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list Audit Store Database sql logins. (connection={0}) Reason: {1}", m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return data;
            }
            protected override bool MoveInternalCollection(IEnumerator<GatewayDatabase.StoredProcedures.AuditStoreDatabaseSqlLoginList.Output> enumerator)
            {
                bool moveNext = false;
                try
                {
                    moveNext = enumerator.MoveNext();
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to list Audit Store Database sql logins. (connection={0}) Reason: {1}", m_connection.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
                return moveNext;
            }
        }
        #endregion Private Classes
    }
#pragma warning restore 1591
}
