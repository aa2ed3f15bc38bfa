extern alias gateway;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.SqlClr;

using NameGet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.ManagementDatabaseNameGet;
using UserAccountList = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.UserAccountList;
using UserAccountAdd = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.UserAccountAdd;
using SqlLoginAdd = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.SqlLoginAdd;
using IsSqlServerAuthenticationEnabled = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.IsSqlServerAuthenticationEnabled;
using ServiceAccountDomainSidGet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.GatewayServiceAccountDomainSidGet;
using PermissionGet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.GetManagementDatabasePermission;
using ManagementDatabaseRight = gateway::Zalmevik.DirectAudit.GatewayDatabase.ManagementDatabaseRight;
using AdministratorSet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.ManagementDatabaseAdministratorSet;
using OwnerSet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.ManagementDatabaseOwnerSet;
using NameUpdate = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.ManagementDatabaseNameUpdate;
using SiteSet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.ManagementDatabaseSiteSet;
using PermissionAdd = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.ManagementDatabasePermissionAdd;
using SiteEntry = gateway::Zalmevik.DirectAudit.GatewayDatabase.SiteEntry;
using DatabaseVersionGet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.DatabaseVersionGet;
using OutgoingAccountGet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.OutgoingAccountGet;
using OutgoingAccountSet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.OutgoingAccountSet;
using _GatewayDatabaseSqlScripts = gateway::Zalmevik.DirectAudit.GatewayDatabase.SqlScripts;
using TraceGetFiles = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.TraceGetFiles;
using TraceExport = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.TraceExport;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// A management database of an installation, as the installation's management database
    /// list holds it.
    /// </summary>
    public class ManagementDatabase : Database
    {
        private readonly Guid m_guid;
        private readonly string m_server;
        private readonly string m_database;
        private string m_name;
        private bool m_nameDirty;
        private DatabaseStatus? m_status;

        /// <summary>
        /// Every defined right; an administrator holds them all.
        /// </summary>
        public static readonly ManagementDatabaseRight FullPermission = GetFullPermission();
        public static readonly ManagementDatabaseRight AdministratorPermission = FullPermission;

        static ManagementDatabaseRight GetFullPermission()
        {
            ManagementDatabaseRight permission = 0;
            foreach (ManagementDatabaseRight right in Enum.GetValues(typeof(ManagementDatabaseRight)))
            {
                permission |= right;
            }
            return permission;
        }

        internal ManagementDatabase(Installation install, int id)
            : this(install, id, Guid.Empty, install.Connection.ServerName, install.Connection.DatabaseName)
        {
        }

        internal ManagementDatabase(Installation install, int id, Guid guid, string server, string database)
            : base(install, id)
        {
            m_guid = guid;
            m_server = server;
            m_database = database;
        }

        public Guid Guid
        {
            get { return m_guid; }
        }

        public override string ServerName
        {
            get { return m_server; }
        }

        public override string DatabaseName
        {
            get { return m_database; }
        }

        /// <summary>
        /// The display name the management database keeps of itself (empty: none set).
        /// </summary>
        public string Name
        {
            get
            {
                if (m_nameDirty)
                {
                    return m_name;
                }
                Log.Verbose("GatewayDatabase.ManagementDatabaseNameGet: {0}", ConnectionString);
                NameGet.Output output = StoredProcedure<NameGet, NameGet.Input, NameGet.Output, NameGet.Variables>
                    .ExecuteNonQuery(ConnectionString, new NameGet.Input());
                return output.Count > 0 ? output.Name : string.Empty;
            }
            // The name is written to the management database by Commit.
            set
            {
                m_name = value;
                m_nameDirty = true;
            }
        }

        /// <summary>
        /// The accounts that may use the management database (read anew on each access).
        /// </summary>
        public IEnumerable<Account> UserAccounts
        {
            get
            {
                List<Account> accounts = new List<Account>();
                foreach (UserAccountList.Output output in StoredProcedure<UserAccountList, UserAccountList.Input, UserAccountList.Output, UserAccountList.Variables>
                    .Execute(ConnectionString, new UserAccountList.Input()))
                {
                    accounts.Add(new Account(output.UserName, output.Sid, output.Type));
                }
                return accounts;
            }
        }

        /// <summary>
        /// Whether the current user may add SQL logins and user accounts to the management database.
        /// </summary>
        public bool AllowManageAccount
        {
            get
            {
                if (Install.IsAdministrator)
                {
                    return true;
                }
                Log.Verbose("GatewayDatabase.GetManagementDatabasePermission: {0}", ConnectionString);
                PermissionGet.Output output = StoredProcedure<PermissionGet, PermissionGet.Input, PermissionGet.Output, PermissionGet.Variables>
                    .ExecuteNonQuery(ConnectionString, new PermissionGet.Input());
                ManagementDatabaseRight rights = (ManagementDatabaseRight)output.AccessRight;
                return (rights & ManagementDatabaseRight.ManageSQLLogin) == ManagementDatabaseRight.ManageSQLLogin;
            }
        }

        /// <summary>
        /// Whether SQL Server authentication is enabled on the management database's server.
        /// </summary>
        public bool SqlServerAuthenticationEnabled
        {
            get
            {
                bool result = false;
                try
                {
                    Log.Verbose("GatewayDatabase.IsSqlServerAuthenticationEnabled: {0}", ConnectionString);
                    result = StoredProcedure<IsSqlServerAuthenticationEnabled, IsSqlServerAuthenticationEnabled.Input, IsSqlServerAuthenticationEnabled.Output, IsSqlServerAuthenticationEnabled.Variables>
                        .ExecuteNonQuery(ConnectionString, new IsSqlServerAuthenticationEnabled.Input()).Result;
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to check whether SQL Server authentication enabled. (connection={0}) Reason: {1}", ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                return result;
            }
        }

        /// <summary>
        /// The domain sid of the SQL Server service account of the management database (null: none).
        /// </summary>
        public SecurityIdentifier ServiceAccountDomainSid
        {
            get
            {
                SecurityIdentifier sid = null;
                try
                {
                    Log.Verbose("GatewayDatabase.GatewayServiceAccountDomainSidGet: {0}", ConnectionString);
                    ServiceAccountDomainSidGet.Output output = StoredProcedure<ServiceAccountDomainSidGet, ServiceAccountDomainSidGet.Input, ServiceAccountDomainSidGet.Output, ServiceAccountDomainSidGet.Variables>
                        .ExecuteNonQuery(ConnectionString, new ServiceAccountDomainSidGet.Input());
                    if (output.Sid != null)
                        sid = new SecurityIdentifier(output.Sid, 0);
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to get the domain sid of the service account. (connection={0}) Reason: {1}", ConnectionString, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
                return sid;
            }
        }

        /// <summary>
        /// Whether the management database answers (queried once, then cached).
        /// </summary>
        public DatabaseStatus Status
        {
            get
            {
                if (m_status == null)
                {
                    try
                    {
                        using (SqlConnection connection = new SqlConnection(ConnectionString))
                        {
                            connection.Open();
                        }
                        m_status = DatabaseStatus.Connected;
                    }
                    catch (SqlException e)
                    {
                        Log.Error("Failed to connect to the management database. (connection={0}) Reason: {1}", ConnectionString, e.Message);
                        m_status = DatabaseStatus.Disconnected;
                    }
                }
                return m_status.Value;
            }
        }

        /// <summary>
        /// Writes a changed name to the management database.
        /// </summary>
        public void Commit()
        {
            if (m_nameDirty)
            {
                try
                {
                    Log.Verbose("GatewayDatabase.ManagementDatabaseNameUpdate: {0} {1}", ConnectionString, m_name);
                    NameUpdate.Output output = StoredProcedure<NameUpdate, NameUpdate.Input, NameUpdate.Output, NameUpdate.Variables>
                        .ExecuteNonQuery(ConnectionString, new NameUpdate.Input(m_name));
                    Log.Verbose("GatewayDatabase.ManagementDatabaseNameUpdate result: {0}", output.Count);
                    m_nameDirty = false;
                }
                catch (SqlException e)
                {
                    Log.Error("Failed to update the management database name to {1}. (connection={0}) Reason: {2}", ConnectionString, m_name, e.Message);
                    ExceptionHandler.HandleSqlException(e);
                }
            }
        }

        /// <summary>
        /// Sets the sites and subnets the management database serves (replacing the ones it has).
        /// </summary>
        public void SetSites(Site[] sites)
        {
            List<SiteEntry> siteEntries = new List<SiteEntry>();
            foreach (Site site in sites)
            {
                Log.Verbose("Site entry: {0} {1}", site.Name, site.Type);
                siteEntries.Add(new SiteEntry(site.Name, (int)site.Type));
            }
            MemoryStream memoryStream = new MemoryStream();
            new BinaryFormatter().Serialize(memoryStream, siteEntries.ToArray());
            try
            {
                Log.Verbose("GatewayDatabase.ManagementDatabaseSiteSet: {0}", ConnectionString);
                SiteSet.Output output = StoredProcedure<SiteSet, SiteSet.Input, SiteSet.Output, SiteSet.Variables>
                    .ExecuteNonQuery(ConnectionString, new SiteSet.Input(memoryStream.GetBuffer()));
                Log.Verbose("GatewayDatabase.ManagementDatabaseSiteSet result: {0}", output.Count);
            }
            catch (SqlException e)
            {
                Log.Error("Failed to set sites. (connection={0}) Reason: {1}", ConnectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// Grants the trustee the rights on the management database; null when nothing was added.
        /// </summary>
        public AccessControlEntry AddPermission(Trustee trustee, ManagementDatabaseRight accessRights)
        {
            if (trustee == null)
            {
                throw new ArgumentNullException("trustee");
            }
            AccessControlEntry entry = null;
            try
            {
                Log.Verbose("GatewayDatabase.ManagementDatabasePermissionAdd: {0} {1} {2} {3}", ConnectionString, Convert.ToBase64String(trustee.SidBytes), trustee.Type, accessRights);
                PermissionAdd.Output output = StoredProcedure<PermissionAdd, PermissionAdd.Input, PermissionAdd.Output, PermissionAdd.Variables>
                    .ExecuteNonQuery(ConnectionString, new PermissionAdd.Input(trustee.SidBytes, (int)trustee.Type, (int)accessRights));
                Log.Verbose("GatewayDatabase.ManagementDatabasePermissionAdd result: {0}", output.Count);
                if (output.Count > 0)
                {
                    entry = new AccessControlEntry(trustee, (int)accessRights);
                }
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add management database ace. (connection={0}) Reason: {1}", ConnectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
            return entry;
        }

        /// <summary>
        /// Creates the management database on its server (server script, then database script);
        /// a failure is recorded in the installation's audit trail and thrown on.
        /// </summary>
        public static void Setup(string installationName, ImpersonateConnectionInfo info, string dataLocation, string logLocation, string fullTextLocation, string customExecuteAs)
        {
            try
            {
                using (ImpersonateConnection con = ImpersonateConnection.Impersonate(info))
                {
                    try
                    {
                        Database.Execute(con.ServerConnectionString, GetSetupServerScript(info.Database, dataLocation, logLocation));
                        Database.Execute(con.ServerConnectionString, GetSetupDatabaseScript(info.Database, fullTextLocation, customExecuteAs));
                    }
                    catch (SqlException ex)
                    {
                        Log.Error("Error occurs when setup management database (connection={0}) Reason: {1}", con.ServerConnectionString, ex.Message);
                        ExceptionHandler.HandleSqlException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                AuditTrail.NotifyAddManagementDatabaseFailed(installationName, info.Database,
                    (ex is SqlException) ? AuditTrail.GetExceptionMessage(ex as SqlException) : ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Makes the user with the sid an administrator of the management database.
        /// </summary>
        public static void SetupAdministrator(ImpersonateConnectionInfo info, string userName, byte[] sid)
        {
            using (ImpersonateConnection con = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    Log.Verbose("GatewayDatabase.ManagementDatabaseAdministratorSet: {0} {1}", con.ConnectionString, userName);
                    AdministratorSet.Output output = StoredProcedure<AdministratorSet, AdministratorSet.Input, AdministratorSet.Output, AdministratorSet.Variables>
                        .ExecuteNonQuery(con.ConnectionString, new AdministratorSet.Input(sid));
                    Log.Verbose("GatewayDatabase.ManagementDatabaseAdministratorSet result: {0}", output.Count);
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to set the management database administrator {0}. (connection={1}) Reason: {2}", userName, con.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
        }

        /// <summary>
        /// Records the owner of the management database.
        /// </summary>
        public static void SetupOwner(ImpersonateConnectionInfo info)
        {
            using (ImpersonateConnection con = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    Log.Verbose("GatewayDatabase.ManagementDatabaseOwnerSet: {0}", con.ConnectionString);
                    StoredProcedure<OwnerSet, OwnerSet.Input, OwnerSet.Output, OwnerSet.Variables>
                        .ExecuteNonQuery(con.ConnectionString, new OwnerSet.Input());
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to set the management database owner. (connection={0}) Reason: {1}", con.ConnectionString, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
        }

        /// <summary>
        /// The version the management database reports (null: it reports none).
        /// </summary>
        public Version DatabaseVersion
        {
            get
            {
                Log.Verbose("GatewayDatabase.DatabaseVersionGet: {0}", ConnectionString);
                foreach (DatabaseVersionGet.Output output in StoredProcedure<DatabaseVersionGet, DatabaseVersionGet.Input, DatabaseVersionGet.Output, DatabaseVersionGet.Variables>
                    .Execute(ConnectionString, new DatabaseVersionGet.Input()))
                {
                    return new Version(output.Version);
                }
                return null;
            }
        }

        /// <summary>
        /// The account the management database connects to the audit store databases with
        /// (null: none set).
        /// </summary>
        public Account OutgoingAccount
        {
            get
            {
                Log.Verbose("GatewayDatabase.OutgoingAccountGet: {0}", ConnectionString);
                OutgoingAccountGet.Output output = StoredProcedure<OutgoingAccountGet, OutgoingAccountGet.Input, OutgoingAccountGet.Output, OutgoingAccountGet.Variables>
                    .ExecuteNonQuery(ConnectionString, new OutgoingAccountGet.Input());
                return output.Count > 0 ? new Account(output.UserName, output.Password, output.IsWindowsAuthentication, output.UserSid) : null;
            }
            set
            {
                Log.Verbose("GatewayDatabase.OutgoingAccountSet: {0} {1} {2}", ConnectionString, value.UserName, value.IsWindowsAuthentication);
                StoredProcedure<OutgoingAccountSet, OutgoingAccountSet.Input, OutgoingAccountSet.Output, OutgoingAccountSet.Variables>
                    .ExecuteNonQuery(ConnectionString, new OutgoingAccountSet.Input(value.IsWindowsAuthentication, value.UserName, value.Password));
            }
        }

        /// <summary>
        /// The script that creates the management database on its server.
        /// </summary>
        public static string GetSetupServerScript(string database, string dataLocation, string logLocation)
        {
            return _GatewayDatabaseSqlScripts.GetSetupServerScript(database, dataLocation, logLocation);
        }

        /// <summary>
        /// The script that creates the management database's tables and procedures, with the
        /// gateway assembly embedded in this assembly.
        /// </summary>
        public static string GetSetupDatabaseScript(string database, string fullTextLocation, string customExecuteAs)
        {
            return _GatewayDatabaseSqlScripts.GetSetupDatabaseScript(database, fullTextLocation, System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalmevik.DirectAudit.Common.Logic.Zalmevik.DirectAudit.GatewayDatabase.dll"), customExecuteAs, false);
        }

        /// <summary>
        /// Creates a SQL Server login with the given password on the management database's server.
        /// </summary>
        public void CreateSqlLogin(string loginName, SecureString password)
        {
            IntPtr ptr = password == null ? IntPtr.Zero : Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                Log.Verbose("GatewayDatabase.SqlLoginAdd: {0} {1}", ConnectionString, loginName);
                StoredProcedure<SqlLoginAdd, SqlLoginAdd.Input, SqlLoginAdd.Output, SqlLoginAdd.Variables>
                    .ExecuteNonQuery(ConnectionString, new SqlLoginAdd.Input(loginName, password == null ? string.Empty : Marshal.PtrToStringUni(ptr)));
            }
            catch (SqlException e)
            {
                Log.Error("Failed to create sql login {0}. (connection={1}) Reason: {2}", loginName, ConnectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
            finally
            {
                if (ptr != IntPtr.Zero) Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        /// <summary>
        /// Grants the account (Windows account or SQL login) access to the management database.
        /// </summary>
        public void AddUserAccount(string loginName)
        {
            try
            {
                Log.Verbose("GatewayDatabase.UserAccountAdd: {0} {1}", ConnectionString, loginName);
                StoredProcedure<UserAccountAdd, UserAccountAdd.Input, UserAccountAdd.Output, UserAccountAdd.Variables>
                    .ExecuteNonQuery(ConnectionString, new UserAccountAdd.Input(loginName));
            }
            catch (SqlException e)
            {
                Log.Error("Failed to add user account {0}. (connection={1}) Reason: {2}", loginName, ConnectionString, e.Message);
                ExceptionHandler.HandleSqlException(e);
            }
        }

        /// <summary>
        /// The management database's own SQL trace files. Returns the list, left empty, when the
        /// query fails and HandleSqlException returns without throwing.
        /// </summary>
        public IList<string> GetTraceFiles()
        {
            IList<string> traceFiles = new List<string>();
            try
            {
                Log.Verbose("GatewayDatabase.TraceGetFiles: {0}", ConnectionString);
                foreach (TraceGetFiles.Output sqlData in StoredProcedure<TraceGetFiles, TraceGetFiles.Input>
                    .Execute(ConnectionString, new TraceGetFiles.Input()))
                {
                    traceFiles.Add(sqlData.TraceFile);
                }
                Log.Verbose("GatewayDatabase.TraceGetFiles result count: {0}", traceFiles.Count);
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to get trace files. (connection={0}) Reason: {1}", ConnectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
            return traceFiles;
        }

        /// <summary>
        /// Streams the rows of one of the management database's trace files, filtered by time,
        /// session login names and host names, to dataReaderExporter.
        /// </summary>
        public void ExportTrace(string traceFile, DateTime fromDateTime, DateTime toDateTime,
            IList<string> sessionLoginNames, IList<string> hostNames, gateway::Zalmevik.DirectAudit.GatewayDatabase.IDataReaderExporter dataReaderExporter)
        {
            try
            {
                string sessionLoginNamesString = StoredProcedure<TraceExport, TraceExport.Input>.ConvertToInput(sessionLoginNames);
                string hostNamesString = StoredProcedure<TraceExport, TraceExport.Input>.ConvertToInput(hostNames);
                Log.Verbose("GatewayDatabase.TraceExport: {0}, {1}, {2}, {3}, ({4}), ({5})", ConnectionString, traceFile, fromDateTime, toDateTime, sessionLoginNamesString, hostNamesString);
                GatewayStoredProcedure<TraceExport, TraceExport.Input>
                    .Execute(ConnectionString, new TraceExport.Input(traceFile, fromDateTime, toDateTime, sessionLoginNamesString, hostNamesString),
                    System.Data.CommandBehavior.Default, dataReaderExporter);
            }
            catch (SqlException ex)
            {
                Log.Error("Failed to export trace. (connection={0}) Reason: {1}", ConnectionString, ex.Message);
                ExceptionHandler.HandleSqlException(ex);
            }
        }
    }
}
