/*
 * Decides what the current SQL Server login may do in the audit system, running inside SQL Server
 * over the in-process context connection. Most checks build a SELECT that matches the login's SIDs
 * in LoginToken against a permission table and tests a bit mask, returning true when the reader
 * finds a row. The public Can* members OR these checks together, usually starting with
 * IsManagementDatabaseAdministrator so that an administrator short-circuits the rest. For audit
 * trail data it turns the login's audit role definitions into a SQL WHERE clause, optionally
 * narrowed to members of groups named in those definitions. It then runs counting queries against
 * an audit store database, using a connection string built from the outgoing account credentials.
 * Nothing is cached in this class, so every property read or call goes back to the database.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Extends the common SqlClr AccessRight, whose inherited members LoginToken, UserSid,
    /// IsDatabaseOwner and LocalConnectionString supply the caller's identity. The connection
    /// string given to a constructor goes only to the base. The other queries in this class do not
    /// use it: they open their own context connection, except IsUser, which uses
    /// LocalConnectionString, and the session and audit event checks, which connect to an audit
    /// store database.
    /// </summary>
    public
    class AccessRight : Zalmevik.DirectAudit.Common.SqlClr.AccessRight
    {
        private
        string m_primaryConnectionString;
        /// <summary>
        /// AuditEventType values that GetAuditTrailsWhereClause appends as
        /// BaseAuditEventGroup.AuditEventType filters when it builds an audit event clause for the
        /// WindowsAudit or UnixAudit target type.
        /// </summary>
        private const int AuditEventType_Windows = 0;
        private const int AuditEventType_Unix = 1;

        /// <summary>
        /// Parameterless form for use inside SQL Server: the base receives the in-process context
        /// connection string, so its queries run on the connection of the session that invoked the
        /// CLR code.
        /// </summary>
        public
        AccessRight()
            : this("context connection=true")
        {
        }

        /// <summary>
        /// Passes connectionString to the base class only; the permission queries below still open
        /// the context connection themselves.
        /// </summary>
        public
        AccessRight(string connectionString)
            : base(connectionString)
        {
            m_primaryConnectionString = string.Empty;
        }

        /// <summary>
        /// Installation-wide check used by most Can* members. It opens a new context connection on
        /// each call and only tests whether a matching row exists.
        /// </summary>
        private
        bool HasInstallationPermission(InstallationRight right)
        {
            bool hasPermission = false;
            // The bit test (AccessRight | right) = AccessRight holds only when OR-ing in right
            // changes nothing. With a stored AccessRight of 6 (binary 110) and right 2, 6|2 is 6,
            // so the row matches; with right 1, 6|1 is 7, so it does not. A right holding several
            // bits needs a single row that has all of them.
            string commandText = SqlHelper.Build
            (
                "SELECT", InstallationPermission.TrusteeSid,
                "FROM", typeof(InstallationPermission),
                "WHERE", InstallationPermission.TrusteeSid,
                "IN (", LoginToken, ")",
                "AND (", InstallationPermission.AccessRight, "|", right, ")=", InstallationPermission.AccessRight
            );

            // Each check opens and disposes its own context connection, so calls stay independent
            // and can be chained with || in any order.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    // SingleRow is enough because only the existence of a row matters. Read
                    // returns false on an empty result, so a login with no matching SID, or with
                    // too few bits, gets false.
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        hasPermission = reader.Read();
                    }

                    SqlTrace.Trace(connection, "HasInstallationPermission result: {0} {1}",
                        right,
                        hasPermission);
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Same existence test as HasInstallationPermission, applied to
        /// ManagementDatabasePermission rows.
        /// </summary>
        private
        bool HasManagementDatabasePermission(ManagementDatabaseRight right)
        {
            bool hasPermission = false;
            string commandText = SqlHelper.Build
            (
                "SELECT", ManagementDatabasePermission.TrusteeSid,
                "FROM", typeof(ManagementDatabasePermission),
                "WHERE", ManagementDatabasePermission.TrusteeSid,
                "IN (", LoginToken, ")",
                "AND (", ManagementDatabasePermission.AccessRight, "|", right, ")=", ManagementDatabasePermission.AccessRight
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        hasPermission = reader.Read();
                    }

                    SqlTrace.Trace(connection, "HasManagementDatabasePermission result: {0} {1}",
                        right,
                        hasPermission);
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Store-scoped form: a row counts only when it belongs to auditStoreId, belongs to one of
        /// the login's SIDs and carries every bit of right. An id with no rows gives false rather
        /// than an error.
        /// </summary>
        private
        bool HasAuditStorePermission(int auditStoreId, AuditStoreRight right)
        {
            bool hasPermission = false;
            string commandText = SqlHelper.Build
            (
                "SELECT", AuditStorePermission.TrusteeSid,
                "FROM", typeof(AuditStorePermission),
                "WHERE", AuditStorePermission.AuditStoreId, "=", auditStoreId.ToString(),
                "AND", AuditStorePermission.TrusteeSid,
                "IN (", LoginToken, ")",
                "AND (", AuditStorePermission.AccessRight, "|", right, ")=", AuditStorePermission.AccessRight
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                // The generated statement is traced with the id before it runs, so the text can be
                // matched to the result traced after it.
                SqlTrace.Trace(connection, "HasAuditStorePermission (id {0}): {1}",
                    auditStoreId,
                    commandText);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        hasPermission = reader.Read();
                    }

                    SqlTrace.Trace(connection, "HasAuditStorePermission (id {0}) result: {1} {2}",
                        auditStoreId,
                        right,
                        hasPermission);
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Database-scoped form used by the per-database Can* members; the right is still an
        /// AuditStoreRight because the grant is looked up on the owning store.
        /// </summary>
        private
        bool HasAuditStoreDatabasePermission(int auditStoreDatabaseId, AuditStoreRight right)
        {
            bool hasPermission = false;
            // Permissions are recorded on audit stores, not on their databases. The join maps
            // auditStoreDatabaseId to its store through AuditStoreDatabase and then applies that
            // store's permission rows, so every database of a store shares the store's grants.
            string commandText = SqlHelper.Build
            (
                "SELECT", AuditStorePermission.TrusteeSid,
                "FROM", typeof(AuditStorePermission),
                "INNER JOIN", typeof(AuditStoreDatabase),
                "ON", AuditStoreDatabase.AuditStoreId, "=", AuditStorePermission.AuditStoreId,
                "WHERE", AuditStoreDatabase.Id, "=", auditStoreDatabaseId.ToString(),
                "AND", AuditStorePermission.TrusteeSid,
                "IN (", LoginToken, ")",
                "AND (", AuditStorePermission.AccessRight, "|", right, ")=", AuditStorePermission.AccessRight
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                SqlTrace.Trace(connection, "HasAuditStoreDatabasePermission (id {0}): {1}",
                    auditStoreDatabaseId,
                    commandText);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        hasPermission = reader.Read();
                    }

                    SqlTrace.Trace(connection, "HasAuditStoreDatabasePermission (id {0}) result: {1} {2}",
                        auditStoreDatabaseId,
                        right,
                        hasPermission);
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Checks whether the login holds right on at least one audit store, whichever it is.
        /// CanUpdatePublication uses it to detect store-level access anywhere.
        /// </summary>
        private
        bool HasAnyAuditStorePermission(AuditStoreRight right)
        {
            bool hasPermission = false;
            string commandText = SqlHelper.Build
            (
                "SELECT", AuditStorePermission.TrusteeSid,
                "FROM", typeof(AuditStorePermission),
                "WHERE", AuditStorePermission.TrusteeSid,
                "IN (", LoginToken, ")",
                "AND (", AuditStorePermission.AccessRight, "|", right, ")=", AuditStorePermission.AccessRight
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        hasPermission = reader.Read();
                    }

                    SqlTrace.Trace(connection, "HasAnyAuditStorePermission (any database) result: {0} {1}",
                        right,
                        hasPermission);
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Per-query check: a QueryPermission row for queryId and one of the login's SIDs must
        /// carry every bit of right. The CanReadQuery family combines it with ownership and
        /// CanPerformAudit.
        /// </summary>
        private
        bool HasQueryPermission(int queryId, QueryRight right)
        {
            bool hasPermission = false;
            string commandText = SqlHelper.Build
            (
                "SELECT", QueryPermission.TrusteeSid,
                "FROM", typeof(QueryPermission),
                "WHERE", QueryPermission.QueryId, "=", queryId.ToString(),
                "AND", QueryPermission.TrusteeSid,
                "IN (", LoginToken, ")",
                "AND (", QueryPermission.AccessRight, "|", right, ")=", QueryPermission.AccessRight
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                SqlTrace.Trace(connection, "HasQueryPermission (id {0}): {1}",
                    queryId,
                    commandText);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        hasPermission = reader.Read();
                    }

                    SqlTrace.Trace(connection, "HasQueryPermission (id {0}) result: {1}",
                        queryId,
                        hasPermission);
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Like HasQueryPermission but across all queries: true when any query grants right to one
        /// of the login's SIDs.
        /// </summary>
        private
        bool HasAnyQueryPermission(QueryRight right)
        {
            bool hasPermission = false;
            string commandText = SqlHelper.Build
            (
                "SELECT", QueryPermission.TrusteeSid,
                "FROM", typeof(QueryPermission),
                "WHERE", QueryPermission.TrusteeSid,
                "IN (", LoginToken, ")",
                "AND (", QueryPermission.AccessRight, "|", right, ")=", QueryPermission.AccessRight
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        hasPermission = reader.Read();
                    }

                    SqlTrace.Trace(connection, "HasAnyQueryPermission (any query) result: {0}",
                        hasPermission);
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Per-role check on AuditRolePermission for roleId. The CanChangeAuditRole* members use it
        /// when CanManageAuditRole is false.
        /// </summary>
        private
        bool HasAuditRolePermission(int roleId, AuditRoleRight right)
        {
            bool hasPermission = false;
            string commandText = SqlHelper.Build
            (
                "SELECT", AuditRolePermission.TrusteeSid,
                "FROM", typeof(AuditRolePermission),
                "WHERE", AuditRolePermission.RoleId, "=", roleId.ToString(),
                "AND", AuditRolePermission.TrusteeSid,
                "IN (", LoginToken, ")",
                "AND (", AuditRolePermission.AccessRight, "|", right, ")=", AuditRolePermission.AccessRight
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                SqlTrace.Trace(connection, "HasAuditRolePermission (id {0}): {1}",
                    roleId,
                    commandText);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        hasPermission = reader.Read();
                    }

                    SqlTrace.Trace(connection, "HasAuditRolePermission (id {0}) result: {1}",
                        roleId,
                        hasPermission);
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// True when the login may change the membership of at least one audit role. It selects
        /// role ids but only uses whether a first row exists.
        /// </summary>
        public
        bool HasAnyAuditRoleChangeMembershipPermission()
        {
            bool hasPermission = false;
            // No parentheses are needed around this bit test, because in T-SQL the bitwise | binds
            // tighter than =. AccessRight | ChangeMembership is therefore computed before the
            // comparison.
            string commandText = SqlHelper.Build
            (
                "SELECT", AuditRolePermission.RoleId, "FROM", typeof(AuditRolePermission),
                "WHERE", AuditRolePermission.TrusteeSid, "IN (", LoginToken,
                ") AND", AuditRolePermission.AccessRight, "|", AuditRoleRight.ChangeMembership,
                "=", AuditRolePermission.AccessRight
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        hasPermission = reader.Read();
                    }

                    SqlTrace.Trace(connection, "HasAnyAuditRoleChangeMembershipPermission (any audit roles) result: {0}",
                        hasPermission);
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Builds the connection string used to reach an audit store database with the outgoing
        /// account. The stored procedure supplies the credentials and authentication mode,
        /// GetConnectionString turns them into an encrypted connection string, and a trace entry
        /// records which server and database were targeted.
        /// </summary>
        public
        string GetAuditStoreDatabaseConnectionString(string server, string database, bool pooling)
        {
            OutgoingAccountCredentialsGet.Output account = new OutgoingAccountCredentialsGet.Output();
            // Called directly as a static method with a null first argument. Its out parameters
            // fill an Output object so the same values can be handed to GetConnectionString.
            OutgoingAccountCredentialsGet.StoredProcedure(
                null,
                out account.IsWindowsAuthentication,
                out account.UserName,
                out account.Password,
                out account.UserSid,
                out account.Count);

            string connectionString = GetConnectionString(server, database, account, pooling);
            // The string written to the trace is a separate copy. With Windows authentication
            // there is no password to hide, so the real string is reused. With SQL authentication
            // a second string is built from the same user name and count but a masked password, so
            // the real password does not reach the trace here.
            string replica =
                (account.IsWindowsAuthentication) ?
                connectionString :
                GetConnectionString(server, database, new OutgoingAccountCredentialsGet.Output()
                {
                    IsWindowsAuthentication = account.IsWindowsAuthentication,
                    UserName = account.UserName,
                    Password = "****************",
                    Count = account.Count
                }, pooling);

            // The trace needs an open connection of its own, so a short-lived context connection
            // is opened and disposed just for this entry.
            using (SqlConnection logger = new SqlConnection("context connection=true"))
            {
                logger.Open();

                SqlTrace.Trace(logger, "Audit Store Database connection string (server:{0}, database:{1}): {2}",
                    server,
                    database,
                    replica);
            }

            // The caller gets the real string with credentials, not the traced copy.
            return connectionString;
        }

        /// <summary>
        /// The additional parameters (keyword=value;...) are set on top of the connection string.
        /// </summary>
        public
        string GetAuditStoreDatabaseConnectionString(string server, string database, string additionalConnectionParameters, bool pooling)
        {
            // Starts from the credential-bearing string of the three-argument overload, then
            // overlays the caller-supplied keywords, which win over the generated values.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(GetAuditStoreDatabaseConnectionString(server, database, pooling));
            if (!string.IsNullOrEmpty(additionalConnectionParameters))
            {
                SqlConnectionStringBuilder additional = new SqlConnectionStringBuilder(additionalConnectionParameters);
                foreach (string key in additional.Keys)
                {
                    object value;
                    // ShouldSerialize is true only for keywords actually present in
                    // additionalConnectionParameters, so the defaults of the parsed builder do not
                    // overwrite generated values. For example, "Connect Timeout=60" changes only
                    // the timeout and leaves encryption, pooling and credentials as generated. An
                    // unrecognised keyword makes the SqlConnectionStringBuilder constructor throw.
                    if (additional.ShouldSerialize(key) && additional.TryGetValue(key, out value))
                    {
                        builder[key] = value;
                    }
                }
            }
            return builder.ConnectionString;
        }

        public
        string GetAuditStoreDatabaseConnectionStringById(int id)
        {
            // Runs AuditStoreDatabaseGetById through the generic StoredProcedure helper on the
            // context connection. Only Server and Database of its output are used, and pooling is
            // always requested.
            AuditStoreDatabaseGetById.Output output =
            StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(
                "context connection=true",
                new AuditStoreDatabaseGetById.Input(id));
            return GetAuditStoreDatabaseConnectionString(output.Server, output.Database, true);
        }

        public
        AuditStoreDatabaseType GetAuditStoreDatabaseTypeById(int id)
        {
            AuditStoreDatabaseGetById.Output output =
            StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(
                "context connection=true",
                new AuditStoreDatabaseGetById.Input(id));
            // The stored procedure returns the type as an int, which is cast straight to
            // AuditStoreDatabaseType. HasAuditTrailPermission and HasDeleteSessionPermission
            // branch on the result.
            return (AuditStoreDatabaseType)output.Type;
        }

        public
        bool IsQueryOwner(int queryId)
        {
            // True only when the Query row with queryId has OwnerSid equal to UserSid. Unlike the
            // permission checks, it compares with the single user SID and not with the LoginToken
            // list, so a group SID cannot make the login an owner.
            bool result = false;
            string commandText = SqlHelper.Build
            (
                "SELECT", Tables.Query.Id,
                "FROM", typeof(Tables.Query),
                "WHERE", Tables.Query.Id, "=", queryId.ToString(),
                "AND", Tables.Query.OwnerSid, "=", UserSid
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        result = reader.Read();
                    }

                    SqlTrace.Trace(connection, "Result: {0}", result);
                }
            }

            return result;
        }

        public
        bool IsUser
        {
            get
            {
                // Database owners count as users without running a query. Otherwise the login's
                // SIDs must map to a database principal that belongs to the database role named
                // user.
                bool result = IsDatabaseOwner;
                if (result)
                    return result;

                // COUNT(*) always yields exactly one row, so Read needs no check and the value is
                // zero when no membership exists. The role is found by the literal name 'user' in
                // sys.database_principals.
                string commandText = "SELECT COUNT(*) FROM SYS.DATABASE_ROLE_MEMBERS A " +
                                        "WHERE A.ROLE_PRINCIPAL_ID = (SELECT PRINCIPAL_ID FROM SYS.DATABASE_PRINCIPALS WHERE NAME='user') " +
                                        "AND A.MEMBER_PRINCIPAL_ID IN (SELECT PRINCIPAL_ID FROM SYS.DATABASE_PRINCIPALS WHERE SID IN (" + LoginToken + "))";
                using (SqlConnection connection = new SqlConnection(LocalConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                    {
                        using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            reader.Read();
                            // COUNT returns an int in SQL Server, so the boxed value unboxes
                            // directly. Any positive count, such as 2 when two of the login's SIDs
                            // are members, means true.
                            result = (int)reader[0] > 0;
                        }

                        SqlTrace.Trace(connection, "Result: {0}", result);
                    }
                }
                return result;
            }
        }
        public
        bool IsManagementDatabaseAdministrator()
        {
            // Administrators are recorded as SystemProperty rows named Administrator whose Value
            // holds a SID. When at least one such row exists, the login is an administrator only
            // if one of those values is in LoginToken. When none exists, database ownership
            // decides.
            bool result = false;
            // The IF EXISTS guard decides whether any result set comes back. With no Administrator
            // rows the batch selects nothing, ExecuteScalar returns null, and the else branch
            // below applies.
            string commandText = SqlHelper.Build
            (
                "IF EXISTS(SELECT 1 FROM", typeof(SystemProperty), "WHERE", SystemProperty.Name, "=", SystemPropertyItem.Administrator, ")",
                "BEGIN",
                    "SELECT COUNT(", SystemProperty.Value, ") FROM", typeof(SystemProperty), "WHERE", SystemProperty.Name, "=", SystemPropertyItem.Administrator,
                    "AND", SystemProperty.Value, "IN (", LoginToken, ") ",
                "END"
            );

            object
            returnValue = null;

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    returnValue = command.ExecuteScalar();
                }

                SqlTrace.Trace(connection, "IsManageDatabaseAdministrator result: {0}",
                    returnValue);
            }

            // An int means an administrator list exists. A count of 1 grants; 0 denies, even to a
            // database owner.
            if (returnValue is int)
            {
                result = (int)returnValue > 0;
            }
            else
            {
                // Reached only when no Administrator property is recorded, so the database owner
                // acts as administrator until one is added.
                result = IsDatabaseOwner;
            }

            return result;
        }

        public
        bool IsAuditStoreAdministrator(int auditStoreId)
        {
            // True when one of the login's SIDs appears in AuditStoreAdministrator for
            // auditStoreId. Every per-store Can* member below accepts a store administrator
            // without a specific permission.
            bool result = false;
            string commandText = SqlHelper.Build
            (
                "SELECT 1 FROM", typeof(AuditStoreAdministrator),
                "WHERE", AuditStoreAdministrator.AuditStoreId, "=", auditStoreId,
                "AND", AuditStoreAdministrator.TrusteeSid, "IN (", LoginToken, ")"
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                SqlTrace.Trace(connection, "IsAuditStoreAdministrator (id {0}): {1}",
                    auditStoreId,
                    commandText);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        result = reader.Read();
                    }

                    SqlTrace.Trace(connection, "IsAuditStoreAdministrator (id {0}) result: {1}",
                        auditStoreId,
                        result);
                }
            }

            return result;
        }

        public
        bool IsAuditStoreDatabaseAdministrator(int auditStoreDatabaseId)
        {
            // Resolves the database to its owning store through the join and applies that store's
            // administrator list, so administering a store covers each of its databases.
            bool result = false;
            string commandText = SqlHelper.Build
            (
                "SELECT 1 FROM", typeof(AuditStoreDatabase),
                "INNER JOIN", typeof(AuditStoreAdministrator),
                "ON ", AuditStoreAdministrator.AuditStoreId, "=", AuditStoreDatabase.AuditStoreId,
                "WHERE", AuditStoreDatabase.Id, "=", auditStoreDatabaseId,
                "AND", AuditStoreAdministrator.TrusteeSid, "IN (", LoginToken, ")"
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                SqlTrace.Trace(connection, "IsAuditStoreDatabaseAdministrator (id {0}): {1}",
                    auditStoreDatabaseId,
                    commandText);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        result = reader.Read();
                    }

                    SqlTrace.Trace(connection, "IsAuditStoreDatabaseAdministrator (id {0}) result: {1}",
                        auditStoreDatabaseId,
                        result);
                }
            }

            return result;
        }

        public
        bool IsAnyAuditStoreAdministrator()
        {
            // True when the login administers at least one audit store, whichever it is.
            bool result = false;
            string commandText = SqlHelper.Build
            (
                "SELECT 1 FROM", typeof(AuditStoreAdministrator),
                "WHERE", AuditStoreAdministrator.TrusteeSid, "IN (", LoginToken, ")"
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                SqlTrace.Trace(connection, "IsAnyAuditStoreAdministrator: {0}",
                    commandText);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        result = reader.Read();
                    }

                    SqlTrace.Trace(connection, "IsAnyAuditStoreAdministrator result: {0}",
                        result);
                }
            }

            return result;
        }

        public
        bool CanChangeInstallationPermission
        {
            // Like the other installation-level properties below, this is administrator OR the
            // matching installation right. || stops after the administrator query when it
            // succeeds, so a non-administrator costs two queries per read.
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ChangePermission);
            }
        }

        public
        bool CanModifyInstallationName
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ModifyName);
            }
        }

        public
        bool CanModifyInstallationPopup
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManagePopup);
            }
        }

        public
        bool CanModifyInstallationAuditOption
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManageAuditOption);
            }
        }

        public
        bool CanManageManagementDatabaseList
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManageMangementDatabaseList);
            }
        }

        public
        bool CanManageAuditStoreList
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManageAuditDatabaseList);
            }
        }

        public
        bool CanManageCollector
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManageCollector);
            }
        }

        public
        bool CanManageAuditedMachine
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManageAuditedMachine);
            }
        }

        public
        bool CanManageQuery
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManageQuery);
            }
        }

        public
        bool CanManagePublication
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManagePublication);
            }
        }

        public
        bool CanManageLicense
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManageLicense);
            }
        }

        public
        bool CanPerformAudit
        {
            get
            {
                // Any audit role assignment for one of the login's SIDs is enough, whatever the
                // role grants. The query-level checks require this before a query permission row
                // counts.
                bool hasPermission = false;
                string commandText = SqlHelper.Build
                (
                    "SELECT", AuditRoleAssignment.TrusteeSid,
                    "FROM", typeof(AuditRoleAssignment),
                    "WHERE", AuditRoleAssignment.TrusteeSid,
                    "IN (", LoginToken, ")"
                );

                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                    {
                        using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            hasPermission = reader.Read();
                        }

                        SqlTrace.Trace(connection, "CanPerformAudit result: {0}",
                            hasPermission);
                    }
                }

                return hasPermission;
            }
        }

        public
        bool CanUpdatePublication
        {
            get
            {
                // Granted when the login holds any of a wide set of management rights anywhere.
                // The 18 checks are tried in order, each running at least one query, until one
                // succeeds, so a login with none of them pays for every query before getting
                // false.
                return
                    IsManagementDatabaseAdministrator() ||

                    // management database
                    HasInstallationPermission(InstallationRight.ModifyName) ||
                    HasInstallationPermission(InstallationRight.ManageAuditDatabaseList) ||
                    HasInstallationPermission(InstallationRight.ManageMangementDatabaseList) ||
                    HasInstallationPermission(InstallationRight.ManageCollector) ||
                    HasInstallationPermission(InstallationRight.ManageAuditedMachine) ||
                    HasInstallationPermission(InstallationRight.ManageLicense) ||
                    HasInstallationPermission(InstallationRight.ManagePublication) ||
                    HasInstallationPermission(InstallationRight.ManageReporting) ||
                    HasManagementDatabasePermission(ManagementDatabaseRight.ModifyName) ||
                    HasManagementDatabasePermission(ManagementDatabaseRight.ManageSite) ||
                    HasManagementDatabasePermission(ManagementDatabaseRight.RemoveDatabase) ||

                    // any access to audit store
                    IsAnyAuditStoreAdministrator() ||
                    HasAnyAuditStorePermission(AuditStoreRight.ModifyName) ||
                    HasAnyAuditStorePermission(AuditStoreRight.ManageSite) ||
                    HasAnyAuditStorePermission(AuditStoreRight.ManageDatabase) ||
                    HasAnyAuditStorePermission(AuditStoreRight.ManageCollector) ||
                    HasAnyAuditStorePermission(AuditStoreRight.ManageAuditedMachine);
            }
        }

        public
        bool CanManageAuditRole
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManageAuditRole);
            }
        }

        public
        bool CanManageReporting
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManageReporting);
            }
        }

        public
        bool CanDeleteAuditTrailEvents
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.DeleteAuditTrailEvents);
            }
        }

        public
        bool CanManageAlerts
        {
            get
            {
                return
                IsManagementDatabaseAdministrator()
                || HasInstallationPermission(InstallationRight.ManageAlerts);
            }
        }

        public
        bool AnyAssignedPermission(byte[] trusteeSid)
        {
            // Tells whether trusteeSid appears anywhere the permission model records a trustee:
            // the seven permission, assignment and administrator tables, plus the Administrator
            // system property. It checks the given SID, not the current login.
            bool hasAnyAssignedPermission = false;
            // UNION ALL with TOP(1) needs only one row from any branch, so duplicates do not
            // matter and no rights are compared. An entry with any AccessRight value, even zero,
            // counts.
            string commandText = SqlHelper.Build
            (
                "SELECT TOP(1) * FROM (",
                    "SELECT", InstallationPermission.TrusteeSid, "FROM", typeof(InstallationPermission),
                    "WHERE", InstallationPermission.TrusteeSid, "=", trusteeSid,
                    "UNION ALL",

                    "SELECT", ManagementDatabasePermission.TrusteeSid, "FROM", typeof(ManagementDatabasePermission),
                    "WHERE", ManagementDatabasePermission.TrusteeSid, "=", trusteeSid,
                    "UNION ALL",

                    "SELECT", AuditStorePermission.TrusteeSid, "FROM", typeof(AuditStorePermission),
                    "WHERE", AuditStorePermission.TrusteeSid, "=", trusteeSid,
                    "UNION ALL",

                    "SELECT", AuditRolePermission.TrusteeSid, "FROM", typeof(AuditRolePermission),
                    "WHERE", AuditRolePermission.TrusteeSid, "=", trusteeSid,
                    "UNION ALL",

                    "SELECT", QueryPermission.TrusteeSid, "FROM", typeof(QueryPermission),
                    "WHERE", QueryPermission.TrusteeSid, "=", trusteeSid,
                    "UNION ALL",

                    "SELECT", AuditRoleAssignment.TrusteeSid, "FROM", typeof(AuditRoleAssignment),
                    "WHERE", AuditRoleAssignment.TrusteeSid, "=", trusteeSid,
                    "UNION ALL",

                    "SELECT", AuditStoreAdministrator.TrusteeSid, "FROM", typeof(AuditStoreAdministrator),
                    "WHERE", AuditStoreAdministrator.TrusteeSid, "=", trusteeSid,
                    "UNION ALL",

                    "SELECT", SystemProperty.Value, "FROM", typeof(SystemProperty),
                    "WHERE", SystemProperty.Value, "=", trusteeSid, "AND", SystemProperty.Name, "=", SystemPropertyItem.Administrator,
                ") AS P"
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        hasAnyAssignedPermission = reader.Read();
                    }

                    SqlTrace.Trace(connection, "AnyAssignedPermission result: {0} {1}",
                        SqlHelper.Build(trusteeSid),
                        hasAnyAssignedPermission);
                }
            }

            return hasAnyAssignedPermission;
        }

        public
        bool CanChangeManagementDatabasePermission()
        {
            // The management-database checks from here follow the same pattern: administrator OR
            // one ManagementDatabasePermission right.
            return IsManagementDatabaseAdministrator()
            || HasManagementDatabasePermission(ManagementDatabaseRight.ChangePermission);
        }

        public
        bool CanModifyDatabaseName()
        {
            return IsManagementDatabaseAdministrator()
            || HasManagementDatabasePermission(ManagementDatabaseRight.ModifyName);
        }

        public
        bool CanManageSite()
        {
            return IsManagementDatabaseAdministrator()
            || HasManagementDatabasePermission(ManagementDatabaseRight.ManageSite);
        }

        public
        bool CanRemoveDatabase()
        {
            return IsManagementDatabaseAdministrator()
            || HasManagementDatabasePermission(ManagementDatabaseRight.RemoveDatabase);
        }

        public
        bool CanManageSQLLogin
        {
            get
            {
                // Database ownership is tested first, before the administrator query. The
                // installation ManageReporting right also grants SQL login management here.
                return IsDatabaseOwner
                    || IsManagementDatabaseAdministrator()
                    || HasManagementDatabasePermission(ManagementDatabaseRight.ManageSQLLogin)
                    || HasInstallationPermission(InstallationRight.ManageReporting);
            }
        }

        public
        bool CanManageTrace()
        {
            return IsManagementDatabaseAdministrator()
            || HasManagementDatabasePermission(ManagementDatabaseRight.ManageTrace);
        }

        public
        bool CanChangeManagementDatabaseAdministrator()
        {
            // No permission row can grant this: only an administrator or the database owner
            // passes. The owner therefore keeps this ability even after an administrator list
            // exists that does not include them.
            return IsManagementDatabaseAdministrator()
                    || IsDatabaseOwner;
        }

        public
        bool CanChangeAuditStoreAdministrator(int auditStoreId)
        {
            // The per-store checks from here grant to a management database administrator, then to
            // that store's administrator, then to the specific store right where one applies.
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreAdministrator(auditStoreId);
        }

        public
        bool CanChangeAuditStorePermission(int auditStoreId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreAdministrator(auditStoreId)
            || HasAuditStorePermission(auditStoreId, AuditStoreRight.ChangePermission);
        }

        public
        bool CanModifyAuditStoreName(int auditStoreId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreAdministrator(auditStoreId)
            || HasAuditStorePermission(auditStoreId, AuditStoreRight.ModifyName);
        }

        public
        bool CanManageAuditStoreSite(int auditStoreId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreAdministrator(auditStoreId)
            || HasAuditStorePermission(auditStoreId, AuditStoreRight.ManageSite);
        }

        public
        bool CanRemoveAuditStore(int auditStoreId)
        {
            // Removing a store is governed by the installation ManageAuditDatabaseList right
            // rather than a store right, besides the two administrator roles.
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreAdministrator(auditStoreId)
            || HasInstallationPermission(InstallationRight.ManageAuditDatabaseList);
        }

        public
        bool CanManageAuditStoreSQLLogin(int auditStoreId)
        {
            // Either installation right for the management database list or the audit database
            // list also grants SQL login management on any store, alongside the per-store grants.
            return IsManagementDatabaseAdministrator()
            || HasInstallationPermission(InstallationRight.ManageMangementDatabaseList)
            || HasInstallationPermission(InstallationRight.ManageAuditDatabaseList)
            || IsAuditStoreAdministrator(auditStoreId)
            || HasAuditStorePermission(auditStoreId, AuditStoreRight.ManageSQLLogin);
        }

        public
        bool CanManageAuditStoreTrace(int auditStoreId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreAdministrator(auditStoreId)
            || HasAuditStorePermission(auditStoreId, AuditStoreRight.ManageTrace);
        }

        public
        bool CanManageAuditStoreCollector(int auditStoreId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreAdministrator(auditStoreId)
            || HasAuditStorePermission(auditStoreId, AuditStoreRight.ManageCollector);
        }

        public
        bool CanManageAuditStoreAuditedMachine(int auditStoreId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreAdministrator(auditStoreId)
            || HasAuditStorePermission(auditStoreId, AuditStoreRight.ManageAuditedMachine);
        }

        public
        bool CanManageAuditStore(int auditStoreId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreAdministrator(auditStoreId)
            || HasAuditStorePermission(auditStoreId, AuditStoreRight.ManageDatabase);
        }

        public
        bool CanModifyAuditStoreDatabaseName(int auditStoreDatabaseId)
        {
            // Database-scoped checks resolve the database to its store. Renaming, managing and
            // removing a database all rely on the store's ManageDatabase right.
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreDatabaseAdministrator(auditStoreDatabaseId)
            || HasAuditStoreDatabasePermission(auditStoreDatabaseId, AuditStoreRight.ManageDatabase);
        }

        public
        bool CanManageAuditStoreDatabase(int auditStoreDatabaseId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreDatabaseAdministrator(auditStoreDatabaseId)
            || HasAuditStoreDatabasePermission(auditStoreDatabaseId, AuditStoreRight.ManageDatabase);
        }

        public
        bool CanRemoveAuditStoreDatabase(int auditStoreDatabaseId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreDatabaseAdministrator(auditStoreDatabaseId)
            || HasAuditStoreDatabasePermission(auditStoreDatabaseId, AuditStoreRight.ManageDatabase);
        }

        public
        bool CanManageAuditStoreDatabaseCollector(int auditStoreDatabaseId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreDatabaseAdministrator(auditStoreDatabaseId)
            || HasAuditStoreDatabasePermission(auditStoreDatabaseId, AuditStoreRight.ManageCollector);
        }

        public
        bool CanManageAuditStoreDatabaseAuditedMachine(int auditStoreDatabaseId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreDatabaseAdministrator(auditStoreDatabaseId)
            || HasAuditStoreDatabasePermission(auditStoreDatabaseId, AuditStoreRight.ManageAuditedMachine);
        }

        public
        bool CanManageAuditStoreDatabaseSQLLogin(int auditStoreDatabaseId)
        {
            // Here ManageDatabase on the owning store is enough, as well as ManageSQLLogin. The
            // installation ManageMangementDatabaseList right also grants it.
            return IsManagementDatabaseAdministrator()
            || HasInstallationPermission(InstallationRight.ManageMangementDatabaseList)
            || IsAuditStoreDatabaseAdministrator(auditStoreDatabaseId)
            || HasAuditStoreDatabasePermission(auditStoreDatabaseId, AuditStoreRight.ManageDatabase)
            || HasAuditStoreDatabasePermission(auditStoreDatabaseId, AuditStoreRight.ManageSQLLogin);
        }

        public
        bool CanManageAuditStoreDatabaseTrace(int auditStoreDatabaseId)
        {
            return IsManagementDatabaseAdministrator()
            || IsAuditStoreDatabaseAdministrator(auditStoreDatabaseId)
            || HasAuditStoreDatabasePermission(auditStoreDatabaseId, AuditStoreRight.ManageTrace);
        }

        public
        bool CanReadQuery(int queryId)
        {
            // Passes for the owner, a query manager, or an audit performer holding Read on this
            // query. The permission row alone is not enough without CanPerformAudit, so a trustee
            // with no audit role assignment is refused.
            return IsQueryOwner(queryId)
            || CanManageQuery
            || (CanPerformAudit && HasQueryPermission(queryId, QueryRight.Read));
        }

        public
        bool CanChangeQueryPermission(int queryId)
        {
            return IsQueryOwner(queryId)
            || CanManageQuery
            || (CanPerformAudit && HasQueryPermission(queryId, QueryRight.ChangePermission));
        }

        public
        bool CanDeleteQuery(int queryId)
        {
            return IsQueryOwner(queryId)
            || CanManageQuery
            || (CanPerformAudit && HasQueryPermission(queryId, QueryRight.Delete));
        }

        public
        bool CanModifyQuery(int queryId)
        {
            // Unlike read, delete and permission changes, CanManageQuery does not grant
            // modification. Only the owner or an audit performer with Modify on the query passes.
            return IsQueryOwner(queryId)
            || (CanPerformAudit && HasQueryPermission(queryId, QueryRight.Modify));
        }

        public
        bool CanChangeAuditRolePermission(int roleId)
        {
            // The audit role checks accept CanManageAuditRole, which itself includes
            // administrators, or the matching right on roleId.
            return CanManageAuditRole
            || HasAuditRolePermission(roleId, AuditRoleRight.ChangePermission);
        }

        public
        bool CanChangeAuditRoleDefinition(int roleId)
        {
            return CanManageAuditRole
            || HasAuditRolePermission(roleId, AuditRoleRight.ChangeDefinition);
        }

        public
        bool CanChangeAuditRoleMembership(int roleId)
        {
            return CanManageAuditRole
            || HasAuditRolePermission(roleId, AuditRoleRight.ChangeMembership);
        }

        public static
        string GetConnectionString(string server, string database, OutgoingAccountCredentialsGet.Output account, bool pooling)
        {
            // Static builder shared by the connection-string methods. DataSource is server, and
            // InitialCatalog is set only for a non-empty database, so the login's default database
            // applies otherwise. Encryption is always requested and the pool is capped at 300
            // connections.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            if (!string.IsNullOrEmpty(database))
            {
                builder.InitialCatalog = database;
            }
            // Integrated security, the user name and the password are all taken from account as
            // they are.
            builder.IntegratedSecurity = account.IsWindowsAuthentication;
            builder.UserID = account.UserName;
            builder.Password = account.Password;

            builder.Encrypt = true;

            builder.MaxPoolSize = 300;
            // Pooling comes from the caller; GetAuditStoreDatabaseConnectionStringById always
            // passes true.
            builder.Pooling = pooling;

            return builder.ConnectionString;
        }

        public static
        string GetConnectionString(string server, string database)
        {
            // Variant that connects with integrated security. It keeps encryption and the
            // 300-connection cap, and pooling keeps the builder's default.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            if (!string.IsNullOrEmpty(database))
            {
                builder.InitialCatalog = database;
            }
            builder.IntegratedSecurity = true;
            builder.Encrypt = true;
            builder.MaxPoolSize = 300;

            return builder.ConnectionString;
        }



        /// <summary>
        /// Get an audit trails where clause for a specific audit store database.
        /// </summary>
        /// <param name="auditDatabaseId">The RecordId of the audit store database.</param>
        /// <param name="auditRight">The required audit trails access right.</param>
        public string GetAuditTrailsWhereClause(int auditDatabaseId, AuditTrailRight auditRight, System.Type callerType)
        {
            // Sets isAuditEvent to false, so the clause targets session data. Through the next
            // overload it also turns group criteria on.
            return GetAuditTrailsWhereClause(auditDatabaseId, auditRight, callerType, false);
        }
        /// <summary>
        /// Parse out the "group = @group1; group = @group2;" definitions from the audit role definition
        /// </summary>
        /// <param name="definition">The audit role definition string</param>
        /// <returns>Return a string which only contains "group = @group1; group = @group2;" definitions</returns>
        private static string ExtractGroupDefinitions(string definition)
        {
            // keep the "group = @groupName1; group = @groupName2;" expression only
            StringBuilder extractedString = new StringBuilder();
            // Works recursively, one "group =" segment per call. Text before the first occurrence
            // is dropped, the segment runs to the next semicolon, and commas inside it become
            // semicolons so the later split sees one item per section. For "x; group = @a, group =
            // @b; y" the first call appends "group = @a; group = @b;", then recurses on " y",
            // which finds no match and appends nothing.
            int nextGroupIndex = definition.IndexOf("group =");
            if (nextGroupIndex != -1)
            {
                // resume the string search from the start of "group =" pattern
                definition = definition.Substring(nextGroupIndex);

                int groupEndIndex = definition.IndexOf(";");
                // if this is the last section, take all the remaining string 
                if (groupEndIndex == -1)
                {
                    // When no semicolon follows, this is the last segment: everything from "group
                    // =" to the end is kept, again with commas turned into semicolons.
                    definition = definition.Replace(',', ';');
                    extractedString.Append(definition);
                }
                else 
                {
                    definition.Trim();

                    // format the group string
                    string groupDefinition = definition.Substring(0, groupEndIndex + 1);
                    extractedString.Append(groupDefinition.Replace(',', ';'));

                    // handle the rest of the string
                    definition = definition.Substring(groupEndIndex + 1);
                    // Each recursive call consumes at least one semicolon, so the recursion ends.
                    // The last call either finds no further "group =" or takes an unterminated
                    // final segment.
                    extractedString.Append(ExtractGroupDefinitions(definition));
                }
            }

            return extractedString.ToString();
        }

        /// <summary>
        /// Parse out the group names for the audit role's definition
        /// </summary>
        /// <param name="definition">The audit role definition string joined by comma. Example: group = @group1, group = @group2</param>
        /// <param name="groups">Pass in a List, out the group names in this list</param>
        public static void GetGroupsFromAuditRoleDefinition(string definition, List<string> groups)
        {
            // definition strings come from both audit events and sessions
            // the group pattern is only for audit event's definition
            if (!string.IsNullOrEmpty(definition) && definition.Contains("group ="))
            {
                // Only text starting at a "group =" survives extraction, so other role criteria do
                // not reach the split below.
                string groupDefinition = ExtractGroupDefinitions(definition);

                // split "group x=@groupName1, group y=@groupName2," definitions
                string[] groupSections = groupDefinition.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Each ';' section is split on '=', and every piece containing '@' is taken as a
                // group value. For "group = @a; group = @b;" the sections are "group = @a" and "
                // group = @b", and the pieces " @a" and " @b" hold the values.
                foreach (string groupSection in groupSections)
                {
                    // split name and value pairs
                    string[] groupRow = groupSection.Split(new char[] {'='}, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string attribute in groupRow)
                    {
                        string trimedAttribute = attribute.Trim();
                        if (trimedAttribute.Contains("@"))
                        {
                            // Substring(1, Length - 2) drops the first and last characters of the
                            // trimmed piece; for a piece of length 6, the four characters at
                            // positions 1 to 4 are kept. A piece of exactly two characters yields
                            // an empty name, which is skipped. Names are appended to the caller's
                            // list without removing duplicates.
                            string group = trimedAttribute.Substring(1, trimedAttribute.Length - 2);    //remove @ [ ],etc.
                            if (!string.IsNullOrEmpty(group))
                            {
                                groups.Add(group);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Format audit role groups into strings as the criteria for AuditTrailEvent table
        /// </summary>
        /// <param name="groupList">Groups that need to be joined</param>
        /// <param name="isAuditEvent">indicate the audit role's definition is for audit event</param>
        /// <param name="dbType">the type of this audit store which the audit group definition in</param>
        /// <returns>the formatted string</returns>
        public static string ApplyGroupCriteria(List<string> groupList, bool isAuditEvent, AuditStoreDatabaseType dbType = AuditStoreDatabaseType.WindowsAndUnix)
        {
            // Turns group names into a user-name filter. It looks up the distinct members of those
            // groups and returns " AND (...)" with one equality per member, ready to append to an
            // existing clause. GetAuditTrailsWhereClause calls it only with a non-empty list.
            string criteria = string.Empty;

            List<string> groupDefinitions = new List<string>();    // formatted group name definition
            List<string> clauses = new List<string>();  // The clauses to be joined by "OR"

            foreach (string groupName in groupList)
            {
                // Each name is escaped with StringPredicate.EscapeNormalString and written as an
                // N'' Unicode literal. The equalities are joined with OR, so membership in any
                // listed group counts.
                string definition = "Groups.GroupName = N'" + Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates.StringPredicate.EscapeNormalString(groupName) + "'";
                groupDefinitions.Add(definition);
            }
            criteria = string.Join(" OR ", groupDefinitions.ToArray());
            // The caller's list is emptied here once its names are captured in criteria, so after
            // this call the group list passed in is empty.
            groupList.Clear();    // Clear the group list
            groupDefinitions.Clear();

            // query adUsers by group criteria
            string groupCommandText = SqlHelper.Build
            (
                "SELECT DISTINCT", GroupMembers.UserName,
                "FROM", typeof(GroupMembers),
                "INNER JOIN", typeof(Groups),
                "ON", Groups.Id, "=", GroupMembers.GroupId,
                "WHERE (", criteria, ")"
            );

            // Membership is resolved over the context connection, so GroupMembers and Groups are
            // read from the database that connection reaches, not from the audit store database.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, groupCommandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The member name is compared with the user-name column of the table
                            // the outer query uses: AuditTrailEvent for audit events, Session
                            // otherwise.
                            if (isAuditEvent)
                            {
                                clauses.Add("[AuditTrailEvent].[Username] = N'" + Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates.StringPredicate.EscapeNormalString(reader[0].ToString()) + "'");
                            }
                            else
                            {
                                clauses.Add("[Session].[UserName] = N'" + Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates.StringPredicate.EscapeNormalString(reader[0].ToString()) + "'");
                            }
                        }

                    }
                }
            }

            // With no members found, the filter is 1=2, which matches nothing. For members u1 and
            // u2 in the session case the result is " AND ([Session].[UserName] = N'u1' OR
            // [Session].[UserName] = N'u2')".
            string groupClause = " AND (1=2)";    // Don't return any record if no user matches the criteria
            if (clauses.Count > 0)
            {
                groupClause = " AND (" + string.Join(" OR ", clauses.ToArray()) + ")";
                clauses.Clear();
            }

            return groupClause;
        }

        public string GetAuditTrailsWhereClause(int auditDatabaseId, AuditTrailRight auditRight, System.Type callerType, bool isAuditEvent)
        {
            // Passes applyGroupCriteria as true, so any group items in role definitions narrow the
            // clause.
            return GetAuditTrailsWhereClause(auditDatabaseId, auditRight, callerType, isAuditEvent, true);
        }

        /// <summary>
        /// Get an audit trails where clause for a specific audit store database.
        /// </summary>
        /// <param name="auditDatabaseId">The RecordId of the audit store database.</param>
        /// <param name="auditRight">The required audit trails access right.</param>
        /// <param name="isAuditEvent">boolean if is an audit event</param>
        public string GetAuditTrailsWhereClause(int auditDatabaseId, AuditTrailRight auditRight, System.Type callerType, bool isAuditEvent, bool applyGroupCriteria)
        {
            // Produces a parenthesised SQL predicate that limits audit trail rows to what the
            // login's audit roles allow for auditRight and the target type callerType. An inner
            // "1=1" means unrestricted and "1=2" means nothing is visible.
            string clause = string.Empty;

            List<string> clauses = new List<string>();
            List<string> auditRoleDefinitions = new List<string>();
            List<string> group = new List<string>();

            // The right is formatted as a number for the bit test on AuditRole.AccessRight, so
            // only roles whose mask contains every bit of auditRight contribute definitions.
            int right = (int)auditRight;
            // One batch answers two questions. The first result set is a single 1 when the login
            // holds the installation ManageAuditRole right. Otherwise it is a 0, followed by a
            // second result set with the definitions of the roles that are assigned to the login's
            // SIDs and carry the right.
            string roleCommandText = SqlHelper.Build
            (
                "IF EXISTS(SELECT 1 FROM", typeof(InstallationPermission),
                "WHERE", InstallationPermission.TrusteeSid, "IN(", LoginToken, ") AND (",
                InstallationPermission.AccessRight, "|", InstallationRight.ManageAuditRole, ") =",
                InstallationPermission.AccessRight, ")",
                    "BEGIN",
                        "SELECT 1",
                    "END",
                    
                "ELSE",
                    "BEGIN",
                        "SELECT 0;",
                        "SELECT", AuditRole.Definition,
                        "FROM", typeof(AuditRole),
                        "INNER JOIN", typeof(AuditRoleAssignment), "ON", AuditRole.Id, "=", AuditRoleAssignment.RoleId,
                        "WHERE", AuditRoleAssignment.TrusteeSid, "IN (", LoginToken, ")",
                        "AND (", AuditRole.AccessRight, "|", right.ToString(), ")=", AuditRole.AccessRight,
                    "END"
            );

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, roleCommandText))
                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // if we have the "Manage audit role" permission
                        if (reader.Read())
                        {
                            // Both branches of the batch select a constant first, so this first
                            // value exists and chooses between the unrestricted clause and reading
                            // the definitions.
                            int hasManageAuditRolePermission = (int)reader[0];
                            if (hasManageAuditRolePermission == 1)
                            {
                                // Holders of ManageAuditRole see everything. Because the string is
                                // now non-empty, the role parsing below is skipped.
                                clause = "1=1";
                            }
                            else
                            {
                                // check each role's right explicitly

                                // read query text
                                if (reader.NextResult())
                                {
                                    // If no rows come back here, the list stays empty and the
                                    // clause ends as 1=2.
                                    while (reader.Read())
                                    {
                                        auditRoleDefinitions.Add(reader[0].ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(clause))
            {
                // The store database's type and store id, plus the store's name, are looked up
                // once and passed to every definition parse.
                AuditStoreDatabaseGetById.Output output =
                StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.
                ExecuteNonQuery("context connection=true",
                    new AuditStoreDatabaseGetById.Input(auditDatabaseId));
                int auditStoreType = output.Type;
                int auditStoreId = output.AuditStoreId;

                AuditStoreGetByIdV3.Output auditStoreOutput =
                    StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.
                    ExecuteNonQuery("context connection=true",
                        new AuditStoreGetByIdV3.Input(auditStoreId));

                string auditStoreName = auditStoreOutput.Name;
                
                // Process each role
                foreach (string definition in auditRoleDefinitions)
                {
                    // Each definition is parsed in the context of this store and database. Only
                    // target types whose runtime type is exactly callerType contribute, so a
                    // WindowsAudit caller ignores UnixAudit targets and vice versa. Subclasses of
                    // callerType do not match, because Type.Equals compares exact types.
                    AqlCommand roleCommand = AqlCommand.Parse(definition, auditStoreId, auditStoreName, auditDatabaseId, auditStoreType, isAuditEvent);
                    foreach (TargetType target in roleCommand.TargetTypes)
                    {
                        if (target.GetType().Equals(callerType))
                        {
                            string clauseFragment = string.Format("({0})", target.GetWhereClause(isAuditEvent));
                            // Group names are collected only from definitions that matched
                            // callerType, and only when group criteria are requested. A definition
                            // adds its names once per matching target.
                            if (applyGroupCriteria && definition.Contains("group ="))
                            {
                                GetGroupsFromAuditRoleDefinition(definition, group);
                            }
                            // For audit events the fragment also pins
                            // BaseAuditEventGroup.AuditEventType. With target clause X and
                            // callerType WindowsAudit it becomes ((X) AND
                            // BaseAuditEventGroup.AuditEventType = 0). Other caller types get no
                            // event-type filter.
                            if (isAuditEvent)   // for auditTrailEvent should conbine BaseAuditEventGroup
                            {
                                if (callerType.Equals(typeof(Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes.WindowsAudit)))
                                {
                                    clauseFragment = "(" + clauseFragment + " AND BaseAuditEventGroup.AuditEventType = " + AuditEventType_Windows + ")";
                                }
                                else if (callerType.Equals(typeof(Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes.UnixAudit)))
                                {
                                    clauseFragment = "(" + clauseFragment + " AND BaseAuditEventGroup.AuditEventType = " + AuditEventType_Unix + ")";
                                }
                            }

                            // Identical fragments from different roles are kept once, so two roles
                            // granting the same target add a single term.
                            if (!clauses.Contains(clauseFragment))
                            {
                                clauses.Add(clauseFragment);
                            }
                        }
                    }
                }

                // Default when no role contributes a fragment: the login sees nothing rather than
                // everything.
                clause = "1=2";
                if (clauses.Count > 0)
                {
                    clause = string.Join(" OR ", clauses.ToArray());
                    // The group filter from ApplyGroupCriteria is appended as text after the
                    // OR-joined fragments, and the group list is emptied by that call.
                    if (group.Count > 0)     // if some audit roles puts group criteria in definition, format the group criteria and join the original criteria with AND operator
                    {
                        clause += ApplyGroupCriteria(group, isAuditEvent, (AuditStoreDatabaseType)auditStoreType);
                    }
                }
            }

            // Wrapped so callers can AND it into a WHERE clause: "1=1" becomes "(1=1)", and
            // fragments (A) and (B) become "((A) OR (B))".
            return string.Format("({0})", clause);
        }

        /// <summary>
        /// Retrieve whether the user has the specified permission on the specified unix session type audit trail data
        /// </summary>
        /// <param name="sessionId">the special sessionId</param>
        /// <param name="auditDatabaseId">the special database id</param>
        /// <param name="right">the required audit trails access right</param>
        public
        bool HasAuditTrailPermission(Guid sessionId, int auditDatabaseId, AuditTrailRight right)
        {
            // Checks one session on an audit store database. It first applies the compliance
            // policies that can stop users reviewing or deleting their own sessions, then counts
            // the session under the role where clause and returns true when the count is positive.
            string connectionString = GetAuditStoreDatabaseConnectionStringById(auditDatabaseId);
            AuditStoreDatabaseType databaseType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
            string commandText = string.Empty;
            SessionType sessionType = SessionType.Unix;

            // Unix-only databases keep sessions in USession, with the initiator's SID stored as
            // text. Mixed databases use Session, with a binary SID and a session type.
            if (databaseType == AuditStoreDatabaseType.Unix)
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = SqlHelper.CreateCommand(conn
                        , SqlHelper.Build("SELECT", USession.AdUserSid, "FROM", typeof(USession), "WHERE", USession.Id, "=", sessionId)))
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // The textual SID is converted to binary form with
                                // SecurityIdentifier so it can be compared byte by byte with
                                // UserSid. A value that is not a valid SID string makes the
                                // constructor throw.
                                string initiatorSidStr = reader[0] is DBNull ? null : reader[0].ToString();
                                if (!string.IsNullOrEmpty(initiatorSidStr))
                                {
                                    System.Security.Principal.SecurityIdentifier initSid = new System.Security.Principal.SecurityIdentifier(initiatorSidStr);
                                    byte[] initiatorSid = new byte[initSid.BinaryLength];
                                    initSid.GetBinaryForm(initiatorSid, 0);

                                    // && evaluates the policy property last, so the compliance
                                    // stored procedure runs only when the right matches and the
                                    // session belongs to the caller. An enabled policy returns
                                    // false without running the count.
                                    if (right == AuditTrailRight.UpdateStatus && AreEqual(initiatorSid, this.UserSid) && this.DisableReviewingOwnSession)
                                        return false;
                                    if (right == AuditTrailRight.Delete && AreEqual(initiatorSid, this.UserSid) && this.DisableDeletingOwnSession)
                                        return false;
                                }
                            }
                        }
                    }
                }
                // A session id that is not in USession is not an error on this path: the count
                // comes back 0 and the method returns false.
                commandText = SqlHelper.Build(
                    "SELECT COUNT(", USession.Id, ") FROM", typeof(USession),
                    "LEFT JOIN", typeof(UStatus),"WITH (NOLOCK)", "ON", USession.Id, "=", UStatus.Session_Id,
                    "WHERE", USession.Id, "=", sessionId,
                    "AND", GetAuditTrailsWhereClause(auditDatabaseId, right, typeof(UnixAudit))
                );
            }
            else if (databaseType == AuditStoreDatabaseType.WindowsAndUnix)
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = SqlHelper.CreateCommand(conn
                        , SqlHelper.Build("SELECT", Session.SessionType, ",", Session.AdUserSid, 
                            "FROM", typeof(Session), "WHERE", Session.SessionId, "=", sessionId)))
                    {
                        using (SqlDataReader sessionReader = cmd.ExecuteReader())
                        {
                            if (sessionReader.Read())
                            {
                                sessionType = (SessionType)sessionReader[0];
                                // A NULL AdUserSid becomes null, which AreEqual treats as
                                // different from any user, so the own-session policies never block
                                // sessions without an initiator.
                                byte[] initiatorSid = sessionReader[1] is DBNull ? null : (byte[])sessionReader[1];

                                if (right == AuditTrailRight.UpdateStatus && AreEqual(initiatorSid, this.UserSid) && this.DisableReviewingOwnSession)
                                    return false;
                                if (right == AuditTrailRight.Delete && AreEqual(initiatorSid, this.UserSid) && this.DisableDeletingOwnSession)
                                    return false;
                            }
                            else
                            {
                                // Unlike the Unix path, a missing session on a mixed database
                                // throws instead of returning false.
                                throw new Exception(string.Format("Cannot find session by id :{0}", sessionId));
                            }
                        }
                    }
                }
                // The session type chooses whose role clauses apply: UnixAudit for Unix sessions,
                // WindowsAudit for Windows ones.
                Type targetType = null;
                if (sessionType == SessionType.Unix)
                {
                    targetType = typeof(UnixAudit);
                }
                else if (sessionType == SessionType.Windows)
                {
                    targetType = typeof(WindowsAudit);
                }
                else
                {
                    throw new Exception("Unknown session type");
                }
                // The left joins to Status and SessionDetail keep sessions with no such rows in
                // the count. NOLOCK hints are applied to all three tables.
                commandText = SqlHelper.Build(
                    "SELECT COUNT(", Session.SessionId, ") FROM", typeof(Session),"WITH (NOLOCK)", "LEFT JOIN", typeof(Status), "WITH (NOLOCK)",
                    "ON", Session.SessionId, "=", Status.SessionId,
                    "LEFT JOIN", typeof(SessionDetail),"WITH (NOLOCK)", "ON", Session.SessionId, "=", SessionDetail.SessionId,
                    "WHERE", Session.SessionId, "=", sessionId,
                    "AND", GetAuditTrailsWhereClause(auditDatabaseId, right, targetType)
                );
            }
            else
            {
                // Any database type other than Unix or WindowsAndUnix throws.
                throw new Exception("Unknown database type");
            }

            bool result = false;
            // The count runs on the audit store database. The role clause inside commandText was
            // built earlier over context connections.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, commandText))
                {
                    result = (int)cmd.ExecuteScalar() > 0;
                }
            }
            return result;
        }

        private static bool AreEqual(byte[] array1, byte[] array2)
        {
            // Byte-by-byte SID comparison. If either array is null the result is false, so a
            // missing SID never counts as the caller's own; arrays of different length are unequal
            // without a scan.
            if (array1 == null || array2 == null)
                return false;

            if (array1.Length != array2.Length)
                return false;

            for (int i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                    return false;
            }
            return true;
        }

        public bool DisableReviewingOwnSession
        {
            get
            {
                // Reads the policy through CompliancePolicyGet on every access, keyed by the
                // SystemPropertyItem name. Nothing is cached, so a policy change takes effect on
                // the next check.
                var output = StoredProcedure<CompliancePolicyGet, CompliancePolicyGet.Input, CompliancePolicyGet.Output, CompliancePolicyGet.Variables>
                        .ExecuteNonQuery("context connection=true",
                        new CompliancePolicyGet.Input(SystemPropertyItem.DisableReviewingOwnSession.ToString()));

                return output.Enabled;
            }
        }

        public bool DisableDeletingOwnSession
        {
            get
            {
                // Same lookup as DisableReviewingOwnSession, for the policy that blocks deleting
                // one's own sessions.
                var output = StoredProcedure<CompliancePolicyGet, CompliancePolicyGet.Input, CompliancePolicyGet.Output, CompliancePolicyGet.Variables>
                        .ExecuteNonQuery("context connection=true",
                        new CompliancePolicyGet.Input(SystemPropertyItem.DisableDeletingOwnSession.ToString()));

                return output.Enabled;
            }
        }

        /// <summary>
        /// Determine a special session can be deleted or not
        /// </summary>
        public bool? HasDeleteSessionPermission(Guid sessionId, int auditDatabaseId, AuditTrailRight right)
        {

            // Delete-oriented variant of HasAuditTrailPermission that reports missing data with
            // null instead of throwing. An unknown database type, a session id missing from a
            // mixed database, or an unknown session type returns null. Only the own-session delete
            // policy is applied.
            string connectionString = GetAuditStoreDatabaseConnectionStringById(auditDatabaseId);
            AuditStoreDatabaseType databaseType = GetAuditStoreDatabaseTypeById(auditDatabaseId);
            string commandText = string.Empty;
            SessionType sessionType = SessionType.Unix;

            if (databaseType == AuditStoreDatabaseType.Unix)
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = SqlHelper.CreateCommand(conn
                        , SqlHelper.Build("SELECT", USession.AdUserSid, "FROM", typeof(USession), "WHERE", USession.Id, "=", sessionId)))
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                string initiatorSidStr = reader[0] is DBNull ? null : reader[0].ToString();
                                if (!string.IsNullOrEmpty(initiatorSidStr))
                                {
                                    System.Security.Principal.SecurityIdentifier initSid = new System.Security.Principal.SecurityIdentifier(initiatorSidStr);
                                    byte[] initiatorSid = new byte[initSid.BinaryLength];
                                    initSid.GetBinaryForm(initiatorSid, 0);

                                    // A Unix session that is missing, or has no initiator SID,
                                    // skips this test and goes on to the count, which yields false
                                    // for a missing id rather than null.
                                    if (right == AuditTrailRight.Delete && AreEqual(initiatorSid, this.UserSid) && this.DisableDeletingOwnSession)
                                        return false;
                                }
                            }
                        }
                    }
                }
                commandText = SqlHelper.Build(
                    "SELECT COUNT(", USession.Id, ") FROM", typeof(USession), "LEFT JOIN", typeof(UStatus),
                    "WITH (NOLOCK)", "ON", USession.Id, "=", UStatus.Session_Id,
                    "WHERE", USession.Id, "=", sessionId, "AND",
                    GetAuditTrailsWhereClause(auditDatabaseId, right, typeof(UnixAudit))
                );
            }
            else if (databaseType == AuditStoreDatabaseType.WindowsAndUnix)
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = SqlHelper.CreateCommand(conn
                        , SqlHelper.Build("SELECT", Session.SessionType, ",", Session.AdUserSid, 
                            "FROM", typeof(Session), "WHERE", Session.SessionId, "=", sessionId)))
                    {
                        using (SqlDataReader sessionReader = cmd.ExecuteReader())
                        {
                            if (sessionReader.Read())
                            {
                                sessionType = (SessionType)sessionReader[0];
                                byte[] initiatorSid = sessionReader[1] is DBNull ? null : (byte[])sessionReader[1];
                                if (right == AuditTrailRight.Delete && AreEqual(initiatorSid, this.UserSid) && this.DisableDeletingOwnSession)
                                    return false;
                            }
                            else
                            {
                                SqlTrace.Trace(conn, "Cannot find session by id :{0}", sessionId);
                                // The missing session is traced on the audit store connection
                                // before returning null, so callers can tell it apart from a
                                // refusal, which is false.
                                return null;
                            }
                        }
                    }
                    Type targetType = null;
                    if (sessionType == SessionType.Unix)
                    {
                        targetType = typeof(UnixAudit);
                    }
                    else if (sessionType == SessionType.Windows)
                    {
                        targetType = typeof(WindowsAudit);
                    }
                    else
                    {
                        SqlTrace.Trace(conn, "Unknown session type");
                        return null;
                    }
                    // Built inside the audit store connection's using block, but
                    // GetAuditTrailsWhereClause opens its own context connections, so nothing in
                    // it runs on conn.
                    commandText = SqlHelper.Build(
                        "SELECT COUNT(", Session.SessionId, ") FROM", typeof(Session), "WITH (NOLOCK)", "LEFT JOIN", typeof(Status), "WITH (NOLOCK)",
                        "ON", Session.SessionId, "=", Status.SessionId,
                        "LEFT JOIN", typeof(SessionDetail),"WITH (NOLOCK)", "ON", Session.SessionId, "=", SessionDetail.SessionId,
                        "WHERE", Session.SessionId, "=", sessionId,
                        "AND", GetAuditTrailsWhereClause(auditDatabaseId, right, targetType)
                    );
                }
            }
            else
            {
                return null;
            }
            bool result = false;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, commandText))
                {
                    result = (int)cmd.ExecuteScalar() > 0;
                }
            }
            return result;
        }

        ///<summary>
        /// Check AuditTrailEvent is not only audit event but Is Session Event as well
        ///</summary>
        public bool HasAuditEventPermission(int auditDatabaseId, AuditTrailRight right)
        {
            // Any login without an audit role assignment gets false without touching the audit
            // store.
            bool result = false;
            if (CanPerformAudit)
            {
                string auditStoreConnectionString = GetAuditStoreDatabaseConnectionStringById(auditDatabaseId);
                // Both clauses are built with isAuditEvent true, so each carries its
                // BaseAuditEventGroup.AuditEventType filter, and they are ORed together. With no
                // Windows grants and Unix clause X, whereClause is ((1=2)OR(X)); the missing
                // spaces do not matter because each clause is already parenthesised.
                string winAnalyzerClause = GetAuditTrailsWhereClause(auditDatabaseId, right, typeof(WindowsAudit), true);
                string unixAnalyzerClause = GetAuditTrailsWhereClause(auditDatabaseId, right, typeof(UnixAudit), true);
                string whereClause = "(" + winAnalyzerClause + "OR" + unixAnalyzerClause + ")";

                // The joins go from AuditTrailEvent to BaseAuditTrailEvent by Id, to its category
                // by CategoryID, and to BaseAuditEventGroup by both category and event id, so the
                // event-type and role filters can see each event's group.
                string commandText = SqlHelper.Build(
                    "SELECT Count(", AuditTrailEvent.UniqueId, ") FROM", typeof(AuditTrailEvent),
                    "WITH (NOLOCK)", "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", AuditTrailEvent.Id, "=", BaseAuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                    "INNER JOIN", typeof(BaseAuditEventGroup), "ON (",
                    BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category, "AND",
                    BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID,
                    ")", "WHERE", whereClause);

                // The counts run on the audit store database, and the statement is traced before
                // either runs.
                using (SqlConnection connection = new SqlConnection(auditStoreConnectionString))
                {
                    connection.Open();

                    SqlTrace.Trace(connection, "HasAuditEventPermission sql: {0}",
                        commandText);

                    int auditCount = 0;
                    using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                    {
                        auditCount = (int)command.ExecuteScalar();
                    }
                    int sessionCount = 0;
                    using (SqlCommand command = SqlHelper.CreateCommand(connection, commandText))
                    {
                        sessionCount = (int)command.ExecuteScalar();
                    }
                    result = 0 < auditCount || auditCount == sessionCount;
                }
            }
            return result;
        }
    }
}
