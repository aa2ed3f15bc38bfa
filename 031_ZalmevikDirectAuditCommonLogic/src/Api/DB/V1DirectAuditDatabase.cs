/*
 * Manages one V1 audit database that belongs to an audit store. Static members run the setup
 * script or add the Audit Server account under an impersonated connection. An instance is
 * identified by Id, loads its guid, name, server and database lazily through a gateway procedure,
 * and caches its status and ownership check in nullable fields. Account and SQL login operations
 * branch on IsOwner: owners call audit-database procedures on this object's own ConnectionString,
 * and others call gateway procedures on Connection.ConnectionString, keyed by Id. A changed Name
 * is staged by the setter and written by Commit.
 */
extern alias audit;
extern alias gateway;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using Zalmevik.Garratia;
using audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;
using Zalmevik.DirectAudit.Common.Logic.Properties;
using Zalmevik.DirectAudit.Common.SqlClr;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using SqlLoginList = audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.SqlLoginList;
using SqlLoginExist = audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.SqlLoginExist;
using SqlLoginAdd = audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.SqlLoginAdd;
using IsSqlServerAuthenticationEnabled = audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.IsSqlServerAuthenticationEnabled;
using IsDatabaseOwner = audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.IsDatabaseOwner;
using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// The class couples to many stored procedure wrappers from two aliased assemblies, one per
    /// operation and per route, so the coupling warning is suppressed for the whole class.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class V1DirectAuditDatabase : Database
    {
        #region Setup

        /// <summary>
        /// Setup new V1 DirectAudit database with provided connection parameters
        /// </summary>
        /// <param name="info">Connection parameters to database server</param>
        /// <param name="setupUserName">User name used by the setup script</param>
        public static void Setup(ImpersonateConnectionInfo info, string setupUserName)
        {
            // Disposing the impersonated connection at the end of the using block ends the
            // impersonation, even when the script throws.
            using (ImpersonateConnection connection = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    // The whole script comes from the two-argument GetSetupDatabaseScript, so
                    // setupUserName reaches the generated script.
                    Execute(connection.ConnectionString, GetSetupDatabaseScript(info.Database, setupUserName));
                }
                catch (SqlException e)
                {
                    // The message is logged before the handler runs because HandleSqlException may
                    // rethrow, and then nothing after it would run.
                    Log.Error("Error occurs when setup V1 DirectAudit database (connection={0}) Reason: {1}", connection.ConnectionString, e.Message);
                    // If HandleSqlException returns instead of throwing, Setup returns normally
                    // and the caller sees no failure.
                    ExceptionHandler.HandleSqlException(e);
                }
            }
        }

        /// <summary>
        /// Setup Audit Server service account on V1 database with provided connection parameters.
        /// </summary>
        /// <param name="info">Connection parameters to database server</param>
        /// <param name="account">Audit Server service account</param>
        public static void SetupAuditServerAccount(ImpersonateConnectionInfo info, Account account)
        {
            // It uses the same impersonation pattern as Setup, but the account is added through an
            // audit-database procedure, not a script.
            using (ImpersonateConnection connection = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    Log.Verbose("AuditDatabase.DatabaseAccountAdd: {0} {1} {2}", connection.ConnectionString, account.UserName, account.IsWindowsAuthentication);
                    // The Input pairs the user name with its authentication kind, so a Windows
                    // account and a SQL login are passed the same way.
                    var output = StoredProcedure<DatabaseAccountAdd, DatabaseAccountAdd.Input, DatabaseAccountAdd.Output, DatabaseAccountAdd.Variables>
                        .ExecuteNonQuery(connection.ConnectionString, new DatabaseAccountAdd.Input(account.UserName, account.IsWindowsAuthentication));
                    Log.Verbose("AuditDatabase.DatabaseAccountAdd result: {0}", output.Count);
                }
                catch (SqlException e)
                {
                    // Unlike Setup, this catch only logs. A SqlException is not passed to
                    // ExceptionHandler, so the caller gets no error when the account cannot be
                    // added.
                    Log.Error("Failed to setup Audit Server database account on V1 database. (connection={0}) Reason: {1}", connection.ConnectionString, e.Message);
                }
            }
        }

        /// <summary>
        /// The script text is produced by SqlScripts from the database name and a resource stream
        /// read from the executing assembly. AppendLine adds one newline after it, so the result is
        /// the script plus a trailing line break.
        /// </summary>
        public static string GetSetupDatabaseScript(string database)
        {
            var script = new StringBuilder();
            script.AppendLine(audit::Zalmevik.DirectAudit.AuditDatabase.SqlScripts.GetSetupDatabaseScriptV1(database,
                Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectAudit.Common.Logic.Zalmevik.DirectAudit.AuditDatabase.dll")));
            return script.ToString();
        }

        /// <summary>
        /// Same as the one-argument overload, except that setupUserName is also passed to
        /// SqlScripts. Setup uses this overload.
        /// </summary>
        public static string GetSetupDatabaseScript(string database, string setupUserName)
        {
            var script = new StringBuilder();
            script.AppendLine(audit::Zalmevik.DirectAudit.AuditDatabase.SqlScripts.GetSetupDatabaseScriptV1(database,
                Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectAudit.Common.Logic.Zalmevik.DirectAudit.AuditDatabase.dll"), setupUserName));
            return script.ToString();
        }

        #endregion // Setup


        /// <summary>
        /// True once m_guid, m_name, m_server and m_database hold values, either from the full
        /// constructor or from a successful LoadData. While it is false, every property getter
        /// triggers a gateway query.
        /// </summary>
        private bool m_loaded;
        private Guid m_guid;
        private string m_server;
        private string m_database;
        private string m_name;
        private AuditStore m_auditStore;
        /// <summary>
        /// Null means the status has not been queried yet. After the first query, any value,
        /// failures included, is kept for the life of the object.
        /// </summary>
        private DatabaseStatus? m_status;
        /// <summary>
        /// Null means not yet checked. The value chooses the route of every account and login
        /// operation, so it is computed once and reused.
        /// </summary>
        private bool? m_isOwner;
        /// <summary>
        /// Set by the Name setter and read by Commit. Commit does not clear it, so each later
        /// Commit writes the current name again.
        /// </summary>
        private bool m_nameDirty;

        /// <summary>
        /// Lazy form: only the Id is known here, and the metadata fields stay empty until the first
        /// property read calls LoadData.
        /// </summary>
        internal V1DirectAuditDatabase(Installation install, AuditStore auditStore, int id)
            : base(install, id)
        {
            m_auditStore = auditStore;
        }

        /// <summary>
        /// Preloaded form: the caller already has the metadata, so m_loaded is set and no gateway
        /// lookup will happen.
        /// </summary>
        internal V1DirectAuditDatabase(Installation install, AuditStore auditStore, int id, Guid guid, string name, string server, string database)
            : base(install, id)
        {
            m_auditStore = auditStore;
            m_guid = guid;
            m_server = server;
            m_database = database;
            m_name = name;
            m_loaded = true;
        }


        #region APIs

        public Guid Guid
        {
            get 
            {
                // It forces the lazy load, so a guid read on a lazily built object can throw
                // ObjectNotFoundException when the Id is not found.
                this.LoadData();
                return m_guid; 
            }
        }

        public String Name
        {
            get 
            {
                LoadData();
                return m_name; 
            }
            set
            {
                // Loading before assigning is required. Without it, a later getter on a lazily
                // built object would run LoadData and overwrite the new name with the stored one.
                LoadData();
                m_name = value;
                m_nameDirty = true;
            }
        }

        /// <summary>
        /// The base class reads ServerName and DatabaseName, so they must go through LoadData like
        /// the other metadata.
        /// </summary>
        public override string ServerName
        {
            get
            {
                this.LoadData();
                return m_server;
            }
        }

        public override string DatabaseName
        {
            get
            {
                this.LoadData();
                return m_database;
            }
        }

        public AuditStore AuditStore
        {
            get
            {
                return m_auditStore;
            }
        }

        /// <summary>
        /// Queried only on first read, through the gateway validation procedure for this Id. A true
        /// result maps to Connected, a false result to LoginFailure, and a SqlException to
        /// Disconnected.
        /// </summary>
        public DatabaseStatus Status
        {
            get
            {
                // Because a failure is cached too, one Disconnected result stays until a new
                // object is created.
                if (!m_status.HasValue)
                {
                    try
                    {
                        Log.Verbose("GatewayDatabase.AuditStoreDatabaseConnectionValidate: {0} {1}", Connection.ConnectionString, Id);
                        var output = StoredProcedure<AuditStoreDatabaseConnectionValidate, AuditStoreDatabaseConnectionValidate.Input, AuditStoreDatabaseConnectionValidate.Output, AuditStoreDatabaseConnectionValidate.Variables>
                            .ExecuteNonQuery(Connection.ConnectionString, new AuditStoreDatabaseConnectionValidate.Input(Id));
                        Log.Verbose("GatewayDatabase.AuditStoreDatabaseConnectionValidate result: {0}", output.Result);
                        m_status = (output.Result) ? DatabaseStatus.Connected : DatabaseStatus.LoginFailure;
                    }
                    catch (SqlException e)
                    {
                        m_status = DatabaseStatus.Disconnected;
                        Log.Error("Failed to get the V1 DirectAudit database status. (connection={0}) Reason: {1}", Connection.ConnectionString, e.Message);
                    }
                }
                return m_status.Value;
            }
        }

        /// <summary>
        /// Fetches the row for this Id from the gateway. It sets m_loaded only on success, so a
        /// failed attempt is retried on the next property read.
        /// </summary>
        private void LoadData()
        {
            if (!m_loaded)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseGetById: {0} {1}", this.Connection.ConnectionString, this.Id);
                    var output = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>
                        .ExecuteNonQuery(Connection.ConnectionString, new AuditStoreDatabaseGetById.Input(Id));
                    // AuditStoreId and Type are returned by the procedure but only logged; they
                    // are not stored on this object.
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseGetById result: {0} {1} {2} {3} {4} {5} {6}", output.Count, output.AuditStoreId, output.Guid, output.Name, output.Server, output.Database, output.Type);
                    // A Count of 0 means no database with this Id exists. It becomes
                    // ObjectNotFoundException, which the SqlException catch below does not
                    // intercept, so it reaches the caller.
                    if (output.Count > 0)
                    {
                        m_loaded = true;
                        m_guid = output.Guid;
                        m_name = output.Name;
                        m_server = output.Server;
                        m_database = output.Database;
                    }
                    else
                    {
                        throw new ObjectNotFoundException(Resources.ERROR_V1_DB_NOT_FOUND);
                    }
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to get V1 DirectAudit database info. (connection={0}) Reason: {1}", Connection.ConnectionString, e.Message);
                    // If the handler returns, the fields stay unloaded, and the getter that called
                    // this method returns their current default values.
                    ExceptionHandler.HandleSqlException(e);
                }
            }
        }

        /// <summary>
        /// It writes the staged name only when the setter was used. The audit trail records success
        /// only after the gateway procedure returns.
        /// </summary>
        public void Commit()
        {
            if (m_nameDirty)
            {
                try
                {
                    // Name is read through the getter, but LoadData already ran in the setter, so
                    // no query is triggered here.
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseNameUpdate: {0} {1} {2}", Connection.ConnectionString, Id, Name);
                    var output = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseNameUpdate, AuditStoreDatabaseNameUpdate.Input, AuditStoreDatabaseNameUpdate.Output, AuditStoreDatabaseNameUpdate.Variables>
                        .ExecuteNonQuery(Connection.ConnectionString, new AuditStoreDatabaseNameUpdate.Input(Id, Name));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseNameUpdate result: {0}", output.Count);

                    AuditTrail.NotifyAuditStoreDatabaseUpdateSucceeded(Install.Name, this.AuditStore.Name, Name,
                        "Name", Name, "set for");
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to update V1 DirectAudit database name to {2}. (connection={0}) Reason: {1}", Connection.ConnectionString, e.Message, Name);
                    // The SQL failure is recorded in the audit trail before the handler runs,
                    // because the handler may rethrow and skip anything after it.
                    AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, this.AuditStore.Name, Name,
                        "Name", Name, "set for", AuditTrail.GetExceptionMessage(e));
                    ExceptionHandler.HandleSqlException(e);
                }
                catch (System.Exception e)
                {
                    // An exception thrown from the SqlException block above does not re-enter this
                    // catch, so the failure is not recorded twice. Any other exception is recorded
                    // and then rethrown unchanged.
                    AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, this.AuditStore.Name, Name,
                        "Name", Name, "set for", e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// The check runs on this database's own ConnectionString. A SqlException is cached as
        /// false, so every later account and login call then takes the gateway route instead.
        /// </summary>
        public bool IsOwner
        {
            get
            {
                if (!m_isOwner.HasValue)
                {
                    try
                    {
                        Log.Verbose("AuditDatabase.IsDatabaseOwner: {0}", this.ConnectionString);
                        var output = StoredProcedure<IsDatabaseOwner, IsDatabaseOwner.Input, IsDatabaseOwner.Output, IsDatabaseOwner.Variables>
                            .ExecuteNonQuery(ConnectionString, new IsDatabaseOwner.Input());
                        Log.Verbose("AuditDatabase.IsDatabaseOwner result: {0}", output.Result);
                        m_isOwner = output.Result;
                    }
                    catch (SqlException e)
                    {
                        m_isOwner = false;
                        Log.Error("Failed to check if current user is database owner. (connection={0}) Reason: {1}", ConnectionString, e.Message);
                    }
                }
                return m_isOwner.Value;
           }
        }

        /// <summary>
        /// Renaming, removal and account management are governed by the owning audit store's flags.
        /// No per-database check is made.
        /// </summary>
        public bool AllowModifyName
        {
            get
            {
                return m_auditStore.AllowManageDatabase;
            }
        }

        public bool AllowRemoveDatabase
        {
            get
            {
                return m_auditStore.AllowManageDatabase;
            }
        }

        public bool AllowManageAccount
        {
            get
            {
                return m_auditStore.AllowManageAccount;
            }
        }

        /// <summary>
        /// Lists accounts straight from the audit database, for callers that own it. Each result
        /// row becomes an Account built from its user name, SID and type.
        /// </summary>
        private class DatabaseAccountCollection : EnumerableBase<Account, DatabaseAccountList.Output>
        {
            private Database m_database;
            internal DatabaseAccountCollection(Database database)
            {
                m_database = database;
            }
            protected override Account CreateItem(DatabaseAccountList.Output itemData)
            {
                Log.Verbose("AuditDatabase.DatabaseAccountList result: {0} {1}", itemData.UserName, itemData.Type);
                return new Account(itemData.UserName, itemData.Sid, itemData.Type);
            }
            /// <summary>
            /// Returns null only when the procedure throws and HandleSqlException returns instead
            /// of rethrowing.
            /// </summary>
            protected override IEnumerable<DatabaseAccountList.Output> GetInternalCollection()
            {
                IEnumerable<DatabaseAccountList.Output> accountCollection = null;
                try
                {
                    Log.Verbose("AuditDatabase.DatabaseAccountList: {0}", m_database.ConnectionString);
                    accountCollection = StoredProcedure<DatabaseAccountList, DatabaseAccountList.Input, DatabaseAccountList.Output, DatabaseAccountList.Variables>
                        .Execute(m_database.ConnectionString, new DatabaseAccountList.Input());
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list database accounts. (connection={0}) Reason: {1}", m_database.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                return accountCollection;
            }
            /// <summary>
            /// SQL errors can also surface while advancing the enumerator. They are logged and
            /// passed to the same handler, and if it returns, false ends the enumeration.
            /// </summary>
            protected override bool MoveInternalCollection(IEnumerator<DatabaseAccountList.Output> enumerator)
            {
                bool hasValue = false;
                try
                {
                    hasValue = enumerator.MoveNext();
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list V1 DirectAudit database accounts. (connection={0}) Reason: {1}", m_database.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                return hasValue;
            }
        }

        /// <summary>
        /// Lists the same kind of accounts through the gateway, identified by the database Id, for
        /// callers that do not own the audit database.
        /// </summary>
        private class AuditStoreDatabaseAccountCollection : EnumerableBase<Account, AuditStoreDatabaseAccountList.Output>
        {
            private Connection m_connection;
            private Database m_database;
            internal AuditStoreDatabaseAccountCollection(Connection connection, Database database)
            {
                m_connection = connection;
                m_database = database;
            }
            protected override Account CreateItem(AuditStoreDatabaseAccountList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountList result: {0} {1}", itemData.UserName, itemData.Type);
                return new Account(itemData.UserName, itemData.Sid, itemData.Type);
            }
            protected override IEnumerable<AuditStoreDatabaseAccountList.Output> GetInternalCollection()
            {
                IEnumerable<AuditStoreDatabaseAccountList.Output> accountCollection = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountList: {0} {1}", m_connection.ConnectionString, m_database.Id);
                    accountCollection = StoredProcedure<AuditStoreDatabaseAccountList, AuditStoreDatabaseAccountList.Input, AuditStoreDatabaseAccountList.Output, AuditStoreDatabaseAccountList.Variables>
                        .Execute(m_connection.ConnectionString, new AuditStoreDatabaseAccountList.Input(m_database.Id));
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list database accounts. (connection={0}) Reason: {1}", m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                return accountCollection;
            }
            protected override bool MoveInternalCollection(IEnumerator<AuditStoreDatabaseAccountList.Output> enumerator)
            {
                bool hasValue = false;
                try
                {
                    hasValue = enumerator.MoveNext();
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list V1 DirectAudit database accounts. (connection={0}) Reason: {1}", m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                return hasValue;
            }
        }

        /// <summary>
        /// Each read builds a new collection object. The route is chosen by IsOwner at that moment,
        /// owner going direct and non-owner through the gateway.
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
        /// The account is added through the route chosen by IsOwner. Success is recorded in the
        /// audit trail only after the chosen procedure returns, with the same labels on both
        /// routes.
        /// </summary>
        public void AddDatabaseAccount(string username, bool isWindowsAuthentication)
        {
            try
            {
                // IsOwner catches its own SqlException and reports false. A failed ownership check
                // therefore sends this call down the gateway branch rather than into the catch
                // below.
                if (IsOwner)
                {
                    Log.Verbose("AuditDatabase.DatabaseAccountAdd: {0} {1} {2}", this.ConnectionString, username, isWindowsAuthentication);
                    var output = StoredProcedure<DatabaseAccountAdd, DatabaseAccountAdd.Input, DatabaseAccountAdd.Output, DatabaseAccountAdd.Variables>
                        .ExecuteNonQuery(ConnectionString, new DatabaseAccountAdd.Input(username, isWindowsAuthentication));
                    Log.Verbose("AuditDatabase.DatabaseAccountAdd result: {0}", output.Count);
                }
                else
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountAdd: {0} {1} {2} {3}", this.Connection.ConnectionString, this.Id, username, isWindowsAuthentication);
                    var output = StoredProcedure<AuditStoreDatabaseAccountAdd, AuditStoreDatabaseAccountAdd.Input, AuditStoreDatabaseAccountAdd.Output, AuditStoreDatabaseAccountAdd.Variables>
                        .ExecuteNonQuery(this.Connection.ConnectionString, new AuditStoreDatabaseAccountAdd.Input(this.Id, username, isWindowsAuthentication));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountAdd result: {0}", output.Count);
                }

                AuditTrail.NotifyAuditStoreDatabaseUpdateSucceeded(Install.Name, this.AuditStore.Name, Name,
                    "Incoming Management Databases", username, "added to");
            }
            catch (SqlException e)
            {
                // This log always shows the gateway connection string, even when the owner route
                // on ConnectionString was the one that failed.
                Log.Error("Failed to add V1 DirectAudit database account. (connection={0}) Reason: {1}", Connection.ConnectionString, e.Message);
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, this.AuditStore.Name, Name,
                           "Incoming Management Databases", username, "added to", AuditTrail.GetExceptionMessage(e));
                ExceptionHandler.HandleSqlException(e);
            }
            catch (System.Exception e)
            {
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, this.AuditStore.Name, Name,
                    "Incoming Management Databases", username, "added to", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Mirrors AddDatabaseAccount: the same IsOwner routing, the same audit trail labels with
        /// "removed from", and the same split between SQL and other exceptions.
        /// </summary>
        public void RemoveDatabaseAccount(string username)
        {
            try
            {
                if (IsOwner)
                {
                    Log.Verbose("AuditDatabase.DatabaseAccountRemove: {0} {1}", this.ConnectionString, username);
                    var output = StoredProcedure<DatabaseAccountRemove, DatabaseAccountRemove.Input, DatabaseAccountRemove.Output, DatabaseAccountRemove.Variables>
                        .ExecuteNonQuery(ConnectionString, new DatabaseAccountRemove.Input(username));
                    Log.Verbose("AuditDatabase.DatabaseAccountRemove result: {0}", output.Count);
                }
                else
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountRemove: {0} {1} {2}", this.Connection.ConnectionString, this.Id, username);
                    var output = StoredProcedure<AuditStoreDatabaseAccountRemove, AuditStoreDatabaseAccountRemove.Input, AuditStoreDatabaseAccountRemove.Output, AuditStoreDatabaseAccountRemove.Variables>
                        .ExecuteNonQuery(this.Connection.ConnectionString, new AuditStoreDatabaseAccountRemove.Input(this.Id, username));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseAccountRemove result: {0}", output.Count);
                }
                AuditTrail.NotifyAuditStoreDatabaseUpdateSucceeded(Install.Name, this.AuditStore.Name, Name,
                    "Incoming Management Databases", username, "removed from");
            }
            catch (SqlException e)
            {
                Log.Error("Failed to remove V1 DirectAudit database account. (connection={0}) Reason: {1}", Connection.ConnectionString, e.Message);
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, this.AuditStore.Name, Name,
                           "Incoming Management Databases", username, "removed from", AuditTrail.GetExceptionMessage(e));
                ExceptionHandler.HandleSqlException(e);
            }
            catch (System.Exception e)
            {
                AuditTrail.NotifyAuditStoreDatabaseUpdateFailed(Install.Name, this.AuditStore.Name, Name,
                    "Incoming Management Databases", username, "removed from", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Lists SQL logins directly from the audit database for owners, yielding only the login
        /// name of each row.
        /// </summary>
        private class SqlLoginCollection : EnumerableBase<string, SqlLoginList.Output>
        {
            private Database m_database;
            internal SqlLoginCollection(Database database)
            {
                m_database = database;
            }
            protected override string CreateItem(SqlLoginList.Output itemData)
            {
                Log.Verbose("AuditDatabase.SqlLoginList result: {0}", itemData.Login);
                return itemData.Login;
            }
            protected override IEnumerable<SqlLoginList.Output> GetInternalCollection()
            {
                IEnumerable<SqlLoginList.Output> loginCollection = null;
                try
                {
                    Log.Verbose("AuditDatabase.SqlLoginList: {0}", m_database.ConnectionString);
                    loginCollection = StoredProcedure<SqlLoginList, SqlLoginList.Input, SqlLoginList.Output, SqlLoginList.Variables>
                        .Execute(m_database.ConnectionString, new SqlLoginList.Input());
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list V1 DirectAudit database sql logins. (connection={0}) Reason: {1}", m_database.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                return loginCollection;
            }
            /// <summary>
            /// The enumerator wraps the procedure result, so failures while stepping through it are
            /// handled the same way as failures at the start.
            /// </summary>
            protected override bool MoveInternalCollection(IEnumerator<SqlLoginList.Output> enumerator)
            {
                bool hasValue = false;
                try
                {
                    hasValue = enumerator.MoveNext();
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list V1 DirectAudit database sql logins. (connection={0}) Reason: {1}", m_database.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                return hasValue;
            }
        }

        /// <summary>
        /// The gateway version of the login list, scoped to this database's Id.
        /// </summary>
        private class AuditStoreDatabaseSqlLoginCollection : EnumerableBase<string, AuditStoreDatabaseSqlLoginList.Output>
        {
            private Connection m_connection;
            private Database m_database;
            internal AuditStoreDatabaseSqlLoginCollection(Connection connection, Database database)
            {
                m_connection = connection;
                m_database = database;
            }
            protected override string CreateItem(AuditStoreDatabaseSqlLoginList.Output itemData)
            {
                Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlLoginList result: {0}", itemData.Login);
                return itemData.Login;
            }
            protected override IEnumerable<AuditStoreDatabaseSqlLoginList.Output> GetInternalCollection()
            {
                IEnumerable<AuditStoreDatabaseSqlLoginList.Output> loginCollection = null;
                try
                {
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlLoginList: {0}", m_connection.ConnectionString, m_database.Id);
                    loginCollection = StoredProcedure<AuditStoreDatabaseSqlLoginList, AuditStoreDatabaseSqlLoginList.Input, AuditStoreDatabaseSqlLoginList.Output, AuditStoreDatabaseSqlLoginList.Variables>
                        .Execute(m_connection.ConnectionString, new AuditStoreDatabaseSqlLoginList.Input(m_database.Id));
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list V1 DirectAudit database sql logins. (connection={0}) Reason: {1}", m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                return loginCollection;
            }
            protected override bool MoveInternalCollection(IEnumerator<AuditStoreDatabaseSqlLoginList.Output> enumerator)
            {
                bool hasValue = false;
                try
                {
                    hasValue = enumerator.MoveNext();
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to list V1 DirectAudit database sql logins. (connection={0}) Reason: {1}", m_connection.ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                return hasValue;
            }
        }

        /// <summary>
        /// The same IsOwner routing as DatabaseAccounts, with a new collection object built on each
        /// read.
        /// </summary>
        public IEnumerable<string> SqlLogins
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
        /// Asks the chosen route whether the login exists. It returns false when the query fails
        /// and HandleSqlException does not throw.
        /// </summary>
        public bool ContainsSqlLogin(string username)
        {
            bool containsLogin = false;
            // cs records which connection string was actually used, so the error log names the
            // route that failed. It stays empty only if the failure happens before a branch
            // assigns it.
            var cs = string.Empty;
            try
            {
                if (IsOwner)
                {
                    cs = this.ConnectionString;
                    Log.Verbose("AuditDatabase.SqlLoginExist: {0} {1}", cs, username);
                    var output = StoredProcedure<SqlLoginExist, SqlLoginExist.Input, SqlLoginExist.Output, SqlLoginExist.Variables>
                        .ExecuteNonQuery(cs, new SqlLoginExist.Input(username));
                    Log.Verbose("AuditDatabase.SqlLoginExist result: {0}", output.Exist);
                    containsLogin = output.Exist;
                }
                else
                {
                    cs = this.Connection.ConnectionString;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlLoginExist: {0} {1} {2}", cs, this.Id, username);
                    var output = StoredProcedure<AuditStoreDatabaseSqlLoginExist, AuditStoreDatabaseSqlLoginExist.Input, AuditStoreDatabaseSqlLoginExist.Output, AuditStoreDatabaseSqlLoginExist.Variables>
                        .ExecuteNonQuery(cs, new AuditStoreDatabaseSqlLoginExist.Input(this.Id, username));
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlLoginExist result: {0}", output.Exist);
                    containsLogin = output.Exist;
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to check sql login. (connection={0}) Reason: {1}", cs, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
            return containsLogin;
        }

        /// <summary>
        /// Creates the login through the route chosen by IsOwner. The password is passed to the
        /// procedure but kept out of the verbose log, and unlike the account methods no audit trail
        /// entry is written.
        /// </summary>
        public void CreateSqlLogin(string username, string password)
        {
            var cs = string.Empty;
            try
            {
                if (IsOwner)
                {
                    cs = ConnectionString;
                    Log.Verbose("AuditDatabase.SqlLoginAdd: {0} {1}", cs, username);
                    StoredProcedure<SqlLoginAdd, SqlLoginAdd.Input, SqlLoginAdd.Output, SqlLoginAdd.Variables>
                        .ExecuteNonQuery(cs, new SqlLoginAdd.Input(username, password));
                }
                else
                {
                    cs = this.Connection.ConnectionString;
                    Log.Verbose("GatewayDatabase.AuditStoreDatabaseSqlLoginAdd: {0} {1} {2}", cs, this.Id, username);
                    StoredProcedure<AuditStoreDatabaseSqlLoginAdd, AuditStoreDatabaseSqlLoginAdd.Input, AuditStoreDatabaseSqlLoginAdd.Output, AuditStoreDatabaseSqlLoginAdd.Variables>
                        .ExecuteNonQuery(cs, new AuditStoreDatabaseSqlLoginAdd.Input(this.Id, username, password));
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add sql login. (connection={0}) Reason: {1}", cs, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// This value is not cached. Every read runs a query, and it returns false when the query
        /// fails and HandleSqlException returns.
        /// </summary>
        public bool SqlServerAuthenticationEnabled
        {
            get
            {
                bool value = default(bool);
                string cs = string.Empty;
                try
                {
                    if (IsOwner)
                    {
                        cs = ConnectionString;
                        Log.Verbose("AuditDatabase.IsSqlServerAuthenticationEnabled: {0}", cs);
                        // The owner procedure takes no parameters, so a default Input is passed
                        // and only Result is kept from the output.
                        value = StoredProcedure<IsSqlServerAuthenticationEnabled, IsSqlServerAuthenticationEnabled.Input, IsSqlServerAuthenticationEnabled.Output, IsSqlServerAuthenticationEnabled.Variables>
                            .ExecuteNonQuery(cs, default(IsSqlServerAuthenticationEnabled.Input)).Result;
                    }
                    else
                    {
                        cs = this.Connection.ConnectionString;
                        Log.Verbose("GatewayDatabase.AuditStoreDatabaseIsSqlServerAuthenticationEnabled: {0} {1}", cs, Id);
                        // The gateway form needs the Id so that the gateway can find the server to
                        // ask.
                        value = StoredProcedure<AuditStoreDatabaseIsSqlServerAuthenticationEnabled, AuditStoreDatabaseIsSqlServerAuthenticationEnabled.Input, AuditStoreDatabaseIsSqlServerAuthenticationEnabled.Output, AuditStoreDatabaseIsSqlServerAuthenticationEnabled.Variables>
                            .ExecuteNonQuery(cs, new AuditStoreDatabaseIsSqlServerAuthenticationEnabled.Input(Id)).Result;
                    }
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to check whether SQL Server authentication enabled. (connection={0}) Reason: {1}", cs, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                return value;
            }
        }

        #endregion // APIs
    }
}
