using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Base class of the management database procedures: the client version check, the errors
    /// raised to the client, the caller's rights (AccessRight), the connection to an audit store
    /// database and the SystemProperty reads and writes.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
    public class GatewayStoredProcedure<T, TInput, TOutput, TVariables> :
        Common.SqlClr.StoredProcedure<T, TInput, TOutput, TVariables>
        where TInput : struct
        where TOutput : struct
        where TVariables : struct
    {
        /// <summary>
        /// The rights of the caller of the procedure (context connection).
        /// </summary>
        protected static AccessRight AccessRight
        {
            get { return new AccessRight(); }
        }

        protected static bool IsDatabaseOwner
        {
            get { return AccessRight.IsDatabaseOwner; }
        }

        /// <summary>
        /// Whether the caller owns the database or is in its [user] role.
        /// </summary>
        protected static bool IsUser
        {
            get { return AccessRight.IsUser; }
        }

        protected static bool IsManagementDatabaseAdministrator
        {
            get { return AccessRight.IsManagementDatabaseAdministrator(); }
        }

        /// <summary>
        /// The caller's SID.
        /// </summary>
        protected static byte[] UserSid
        {
            get { return AccessRight.UserSid; }
        }

        /// <summary>
        /// The SIDs of the caller and its groups, as a list of binary SQL literals for IN (...).
        /// </summary>
        protected static string LoginToken
        {
            get { return AccessRight.LoginToken; }
        }

        #region SQL words

        // Tokens for Build, for procedures that spell their statements with them.
        protected const string SELECT = "SELECT";
        protected const string FROM = "FROM";
        protected const string WHERE = "WHERE";
        protected const string Where = WHERE;
        protected const string AND = "AND";
        protected const string OR = "OR";
        protected const string NOT_LIKE = "NOT LIKE";
        protected const string INNER_JOIN = "INNER JOIN";
        protected const string ON = "ON";
        protected const string EQUAL = "=";
        protected const string BITWISE_OR = "|";
        protected const string LPAR = "(";
        protected const string RPAR = ")";
        protected const string Order_by = "ORDER BY";

        #endregion

        #region Version and errors

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static void CheckVersion(string clientVersion)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);
        }

        protected static void RaiseInvalidDatabaseOwnerRemoveException()
        {
            RaiseError(ErrorState.InvalidManagerRemove, "The database owner cannot be removed");
        }

        protected static void RaiseUnauthorizedException(string msg)
        {
            RaiseError(ErrorState.AccessDenied, msg);
        }

        /// <summary>
        /// A SQL error met on another connection (an audit store database) is passed to the
        /// caller with its number and message.
        /// </summary>
        protected internal static void RaiseError(SqlException exception)
        {
            RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", exception.Number, exception.Message));
        }

        protected internal static void RaiseError(ErrorState error, string msg)
        {
            StoredProcedureHelper.RaiseError(error, msg);
        }

        #endregion

        #region Rights of the caller

        protected static bool CanChangeInstallationPermission { get { return AccessRight.CanChangeInstallationPermission; } }
        protected static bool CanModifyInstallationName { get { return AccessRight.CanModifyInstallationName; } }
        protected static bool CanModifyInstallationPopup { get { return AccessRight.CanModifyInstallationPopup; } }
        protected static bool CanModifyInstallationAuditOption { get { return AccessRight.CanModifyInstallationAuditOption; } }
        protected static bool CanManageManagementDatabaseList { get { return AccessRight.CanManageManagementDatabaseList; } }
        protected static bool CanManageAuditStoreList { get { return AccessRight.CanManageAuditStoreList; } }
        protected static bool CanManageCollector { get { return AccessRight.CanManageCollector; } }
        protected static bool CanManageAuditedMachine { get { return AccessRight.CanManageAuditedMachine; } }
        protected static bool CanManageQuery { get { return AccessRight.CanManageQuery; } }
        protected static bool CanManagePublication { get { return AccessRight.CanManagePublication; } }
        protected static bool CanManageLicense { get { return AccessRight.CanManageLicense; } }
        protected static bool CanPerformAudit { get { return AccessRight.CanPerformAudit; } }
        protected static bool CanUpdatePublication { get { return AccessRight.CanUpdatePublication; } }
        protected static bool CanManageAuditRole { get { return AccessRight.CanManageAuditRole; } }
        protected static bool CanManageReporting { get { return AccessRight.CanManageReporting; } }
        protected static bool CanManageAlerts { get { return AccessRight.CanManageAlerts; } }
        protected static bool CanManageSQLLogin { get { return AccessRight.CanManageSQLLogin; } }

        protected static bool CanChangeManagementDatabasePermission() { return AccessRight.CanChangeManagementDatabasePermission(); }
        protected static bool CanModifyDatabaseName() { return AccessRight.CanModifyDatabaseName(); }
        protected static bool CanManageSite() { return AccessRight.CanManageSite(); }
        protected static bool CanRemoveDatabase() { return AccessRight.CanRemoveDatabase(); }
        protected static bool CanManageTrace() { return AccessRight.CanManageTrace(); }
        protected static bool CanChangeManageDatabaseAdministrator() { return AccessRight.CanChangeManagementDatabaseAdministrator(); }
        protected static bool CanChangeAuditStoreAdministrator(int auditStoreId) { return AccessRight.CanChangeAuditStoreAdministrator(auditStoreId); }
        protected static bool CanChangeAuditStorePermission(int auditStoreId) { return AccessRight.CanChangeAuditStorePermission(auditStoreId); }
        protected static bool CanModifyAuditStoreName(int auditStoreId) { return AccessRight.CanModifyAuditStoreName(auditStoreId); }
        protected static bool CanManageAuditStoreSite(int auditStoreId) { return AccessRight.CanManageAuditStoreSite(auditStoreId); }
        protected static bool CanRemoveAuditStore(int auditStoreId) { return AccessRight.CanRemoveAuditStore(auditStoreId); }
        protected static bool CanManageAuditStoreSQLLogin(int auditStoreId) { return AccessRight.CanManageAuditStoreSQLLogin(auditStoreId); }
        protected static bool CanManageAuditStoreTrace(int auditStoreId) { return AccessRight.CanManageAuditStoreTrace(auditStoreId); }
        protected static bool CanManageAuditStoreCollector(int auditStoreId) { return AccessRight.CanManageAuditStoreCollector(auditStoreId); }
        protected static bool CanManageAuditStoreAuditedMachine(int auditStoreId) { return AccessRight.CanManageAuditStoreAuditedMachine(auditStoreId); }
        protected static bool CanManageAuditStore(int auditStoreId) { return AccessRight.CanManageAuditStore(auditStoreId); }
        protected static bool CanModifyAuditStoreDatabaseName(int auditStoreDatabaseId) { return AccessRight.CanModifyAuditStoreDatabaseName(auditStoreDatabaseId); }
        protected static bool CanModifyAuditStoreDatabaseProperties(int auditStoreDatabaseId) { return AccessRight.CanManageAuditStoreDatabase(auditStoreDatabaseId); }
        // A management database's properties are guarded like its name, as an audit store database's are.
        protected static bool CanChangeManagementDatabaseProperties() { return AccessRight.CanModifyDatabaseName(); }
        protected static bool CanManageAuditStoreDatabase(int auditStoreDatabaseId) { return AccessRight.CanManageAuditStoreDatabase(auditStoreDatabaseId); }
        protected static bool CanRemoveAuditStoreDatabase(int auditStoreDatabaseId) { return AccessRight.CanRemoveAuditStoreDatabase(auditStoreDatabaseId); }
        protected static bool CanManageAuditStoreDatabaseCollector(int auditStoreDatabaseId) { return AccessRight.CanManageAuditStoreDatabaseCollector(auditStoreDatabaseId); }
        protected static bool CanManageAuditStoreDatabaseAuditedMachine(int auditStoreDatabaseId) { return AccessRight.CanManageAuditStoreDatabaseAuditedMachine(auditStoreDatabaseId); }
        protected static bool CanManageAuditStoreDatabaseSQLLogin(int auditStoreDatabaseId) { return AccessRight.CanManageAuditStoreDatabaseSQLLogin(auditStoreDatabaseId); }
        protected static bool CanManageAuditStoreDatabaseTrace(int auditStoreDatabaseId) { return AccessRight.CanManageAuditStoreDatabaseTrace(auditStoreDatabaseId); }
        protected static bool CanReadQuery(int queryId) { return AccessRight.CanReadQuery(queryId); }
        protected static bool CanChangeQueryPermission(int queryId) { return AccessRight.CanChangeQueryPermission(queryId); }
        protected static bool CanDeleteQuery(int queryId) { return AccessRight.CanDeleteQuery(queryId); }
        protected static bool CanModifyQuery(int queryId) { return AccessRight.CanModifyQuery(queryId); }
        protected static bool CanChangeAuditRolePermission(int roleId) { return AccessRight.CanChangeAuditRolePermission(roleId); }
        protected static bool CanChangeAuditRoleDefinition(int roleId) { return AccessRight.CanChangeAuditRoleDefinition(roleId); }
        protected static bool CanChangeAuditRoleMembership(int roleId) { return AccessRight.CanChangeAuditRoleMembership(roleId); }
        protected static bool IsQueryOwner(int queryId) { return AccessRight.IsQueryOwner(queryId); }

        protected internal static bool CanReadAuditTrail(Guid sessionId, int auditDatabaseId)
        {
            return AccessRight.HasAuditTrailPermission(sessionId, auditDatabaseId, AuditTrailRight.Read);
        }

        protected static bool CanUpdateAuditTrailStatus(Guid sessionId, int auditDatabaseId)
        {
            return AccessRight.HasAuditTrailPermission(sessionId, auditDatabaseId, AuditTrailRight.UpdateStatus);
        }

        protected static bool CanReplayAuditTrail(Guid sessionId, int auditDatabaseId)
        {
            return AccessRight.HasAuditTrailPermission(sessionId, auditDatabaseId, AuditTrailRight.Replay);
        }

        /// <summary>
        /// Null when the session is not found.
        /// </summary>
        protected static bool? CanDeleteAuditTrail(Guid sessionId, int auditDatabaseId)
        {
            return AccessRight.HasDeleteSessionPermission(sessionId, auditDatabaseId, AuditTrailRight.Delete);
        }

        #endregion

        /// <summary>
        /// Runs the command and sends its result sets to the caller; the command may be on the
        /// context connection or on an audit store database connection.
        /// </summary>
        protected static void Execute(SqlCommand command)
        {
            using (SqlDataReader reader = command.ExecuteReader())
            {
                SqlContext.Pipe.Send(reader);
            }
        }

        protected static void Execute(SqlCommand command, CommandBehavior behavior)
        {
            using (SqlDataReader reader = command.ExecuteReader(behavior))
            {
                SqlContext.Pipe.Send(reader);
            }
        }

        #region Audit store databases

        protected static string GetAuditStoreDatabaseConnectionString(int auditDatabaseId)
        {
            return AccessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId);
        }

        protected static string GetAuditStoreDatabaseConnectionString(string server, string database)
        {
            return AccessRight.GetAuditStoreDatabaseConnectionString(server, database, true);
        }

        /// <summary>
        /// The additional parameters (keyword=value;...) are appended to the connection string.
        /// </summary>
        protected static string GetAuditStoreDatabaseConnectionString(string server, string database, string additionalConnectionParameters)
        {
            return AccessRight.GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters, true);
        }

        /// <summary>
        /// A connection to the server of the audit store database (no database selected).
        /// </summary>
        protected static string GetAuditStoreDatabaseServerConnectionString(int auditDatabaseId)
        {
            AuditStoreDatabaseGetById.Output output =
                StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(
                    SqlHelper.ContextConnectionString, new AuditStoreDatabaseGetById.Input(auditDatabaseId));
            return AccessRight.GetAuditStoreDatabaseConnectionString(output.Server, null, true);
        }

        /// <summary>
        /// The reporting database is reached with the same outgoing account as the audit stores.
        /// </summary>
        protected static string GetReportingDatabaseConnectionString(string server, string database)
        {
            return AccessRight.GetAuditStoreDatabaseConnectionString(server, database, true);
        }

        protected static AuditStoreDatabaseType GetAuditStoreDatabaseTypeById(int auditDatabaseId)
        {
            return AccessRight.GetAuditStoreDatabaseTypeById(auditDatabaseId);
        }

        protected static void ClearConnectionPool(string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                SqlConnection.ClearPool(connection);
            }
        }

        /// <summary>
        /// Whether the audit store has an active database that exists.
        /// </summary>
        protected static bool HasActiveAuditStoreDatabase(int auditStoreId)
        {
            string sql = Build(
                "SELECT", AuditStoreDatabase.Id,
                "FROM", typeof(AuditStoreDatabase),
                "INNER JOIN", typeof(AuditStore), "ON", AuditStore.ActiveDatabaseId, "=", AuditStoreDatabase.Id,
                "WHERE", AuditStore.Id, "=", auditStoreId);

            using (var connection = new SqlConnection(SqlHelper.ContextConnectionString))
            {
                connection.Open();
                using (var command = SqlHelper.CreateCommand(connection, sql))
                using (var reader = command.ExecuteReader())
                {
                    return reader.Read();
                }
            }
        }

        /// <summary>
        /// The id of the audit store that holds the database of this server and name.
        /// </summary>
        protected static int GetAuditStoreId(string server, string database)
        {
            string sql = Build(
                "SELECT", AuditStoreDatabase.AuditStoreId,
                "FROM", typeof(AuditStoreDatabase),
                "WHERE", AuditStoreDatabase.Server, "=", "@server",
                "AND", AuditStoreDatabase.Database, "=", "@database");

            using (var connection = new SqlConnection(SqlHelper.ContextConnectionString))
            {
                connection.Open();
                using (var command = SqlHelper.CreateCommand(connection, sql))
                {
                    command.Parameters.Add(new SqlParameter("@server", server));
                    command.Parameters.Add(new SqlParameter("@database", database));
                    using (var reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        reader.Read();
                        return (int)reader[0];
                    }
                }
            }
        }

        /// <summary>
        /// Whether the session is stored in the audit store database.
        /// </summary>
        protected internal static bool SessionExists(Guid sessionId, int auditDatabaseId)
        {
            string sql = GetAuditStoreDatabaseTypeById(auditDatabaseId) == AuditStoreDatabaseType.Unix
                ? Build("SELECT", USession.Id, "FROM", typeof(USession), "WHERE", USession.Id, "=", sessionId)
                : Build("SELECT", Session.SessionId, "FROM", typeof(Session), "WHERE", Session.SessionId, "=", sessionId);

            using (var connection = new SqlConnection(GetAuditStoreDatabaseConnectionString(auditDatabaseId)))
            {
                connection.Open();
                using (var command = SqlHelper.CreateCommand(connection, sql))
                using (var reader = command.ExecuteReader())
                {
                    return reader.Read();
                }
            }
        }

        #endregion

        #region System properties

        /// <summary>
        /// SELECT of a SystemProperty value into a variable, converted to the item's type;
        /// the count variable, when given, gets @@ROWCOUNT.
        /// </summary>
        protected static string BuildGetSystemProperty(SystemPropertyItem item, object variable)
        {
            return BuildGetSystemProperty(item, SystemProperty.Value, variable, null, false);
        }

        protected static string BuildGetSystemProperty(SystemPropertyItem item, object variable, object count)
        {
            return BuildGetSystemProperty(item, SystemProperty.Value, variable, count, false);
        }

        protected static string BuildGetSystemProperty(SystemPropertyItem item, object variable, object count, bool decrypt)
        {
            return BuildGetSystemProperty(item, SystemProperty.Value, variable, count, decrypt);
        }

        protected static string BuildGetSystemProperty(SystemPropertyItem item, SystemProperty column, object variable, object count)
        {
            return BuildGetSystemProperty(item, column, variable, count, false);
        }

        /// <summary>
        /// An encrypted value is decrypted with the database name as passphrase.
        /// </summary>
        protected static string BuildGetSystemProperty(SystemPropertyItem item, SystemProperty column, object variable, object count, bool decrypt)
        {
            string value = decrypt
                ? "DECRYPTBYPASSPHRASE(DB_NAME(), CONVERT(VARBINARY(8000), " + Build(column) + "))"
                : Build(column);

            string sql = Build(
                "SELECT", variable, "=", SqlHelper.Convert(item, value),
                "FROM", typeof(SystemProperty),
                "WHERE", SystemProperty.Name, "=", item);

            if (count != null)
            {
                sql = Build(sql, "SET", count, "= @@ROWCOUNT");
            }
            return sql;
        }

        /// <summary>
        /// Writes a SystemProperty value (inserted when the property is not there yet); the
        /// value is a variable or an SQL expression such as "GETDATE()". The count variable,
        /// when given, gets @@ROWCOUNT.
        /// </summary>
        protected static string BuildSetSystemProperty(SystemPropertyItem item, object value)
        {
            return BuildSetSystemProperty(item, SystemProperty.Value, value, null, false);
        }

        protected static string BuildSetSystemProperty(SystemPropertyItem item, object value, object count)
        {
            return BuildSetSystemProperty(item, SystemProperty.Value, value, count, false);
        }

        protected static string BuildSetSystemProperty(SystemPropertyItem item, object value, object count, bool encrypt)
        {
            return BuildSetSystemProperty(item, SystemProperty.Value, value, count, encrypt);
        }

        protected static string BuildSetSystemProperty(SystemPropertyItem item, SystemProperty column, object value)
        {
            return BuildSetSystemProperty(item, column, value, null, false);
        }

        /// <summary>
        /// An encrypted value is encrypted with the database name as passphrase.
        /// </summary>
        protected static string BuildSetSystemProperty(SystemPropertyItem item, SystemProperty column, object value, object count, bool encrypt)
        {
            string expression = Build(value);
            if (encrypt)
            {
                expression = "ENCRYPTBYPASSPHRASE(DB_NAME(), " + expression + ")";
            }

            string sql = Build(
                "MERGE", typeof(SystemProperty), "AS [Target]",
                "USING (SELECT", item, "AS [Name]) AS [Source] ON [Target].[Name] = [Source].[Name]",
                "WHEN MATCHED THEN UPDATE SET [" + column + "] =", expression,
                "WHEN NOT MATCHED THEN INSERT ([Name], [" + column + "]) VALUES ([Source].[Name],", expression, ");");

            if (count != null)
            {
                sql = Build(sql, "SET", count, "= @@ROWCOUNT");
            }
            return sql;
        }

        /// <summary>
        /// Stamps the installation's LastUpdateTime with the current time.
        /// </summary>
        protected static void SetInstallationLastUpdate()
        {
            using (var command = SqlHelper.CreateCommand(BuildSetSystemProperty(SystemPropertyItem.LastUpdateTime, "GETDATE()")))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #endregion

        #region Trustees and buffers

        /// <summary>
        /// The account name of the SID held in the input's variable, or null.
        /// </summary>
        protected static string ResolveTrusteeName(TInput input, TVariables trusteeSid)
        {
            using (var connection = new SqlConnection(SqlHelper.ContextConnectionString))
            {
                connection.Open();
                using (var command = SqlHelper.CreateCommand(connection, Build("SELECT SUSER_SNAME(", trusteeSid, ")")))
                {
                    command.Parameters.AddRange(Parameters(input));
                    return command.ExecuteScalar() as string;
                }
            }
        }

        protected static object DeserializeBuffer(byte[] buffer)
        {
            var stream = new MemoryStream(buffer);

            var binformatter = new BinaryFormatter { Binder = new IgnoreVersionBinder() };
            return binformatter.Deserialize(stream);
        }

        /// <summary>
        /// Deserializes a buffer sent by the client; only the named types (and arrays of them)
        /// are bound, any other type in the stream fails.
        /// </summary>
        protected static object DeserializeBuffer(byte[] buffer, params string[] allowedTypes)
        {
            var stream = new MemoryStream(buffer);

            var binformatter = new BinaryFormatter { Binder = new IgnoreVersionBinder(allowedTypes) };
            return binformatter.Deserialize(stream);
        }

        internal class IgnoreVersionBinder : SerializationBinder
        {
            private readonly string[] m_allowedTypes;

            public IgnoreVersionBinder()
            {
            }

            public IgnoreVersionBinder(string[] allowedTypes)
            {
                m_allowedTypes = allowedTypes;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                if (m_allowedTypes != null && Array.IndexOf(m_allowedTypes, typeName.TrimEnd('[', ']')) < 0)
                {
                    throw new SerializationException(string.Format("Type '{0}' is not allowed", typeName));
                }
                return Type.GetType(typeName) ?? typeof(GatewayStoredProcedure<T, TInput, TOutput, TVariables>).Assembly.GetType(typeName);
            }
        }

        #endregion
    }
}
