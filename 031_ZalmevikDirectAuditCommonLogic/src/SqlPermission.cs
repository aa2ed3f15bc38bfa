/*
 * Checks, through a connection opened under impersonation, whether the current SQL Server login
 * holds given permissions, server roles, database roles or database ownership. Each public check
 * builds an ImpersonateConnection from the stored connection info, opens a fresh SqlConnection,
 * runs one query and disposes both, so no connection state is kept between calls. Enum arguments
 * become SQL Server names through four static lookup tables built once when the class is
 * initialised and only read afterwards. GrantedPermissions compares those names against the rows
 * fn_my_permissions returns, while SqlSecurable only groups string constants for stored procedure
 * and role names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using Zalmevik.Garratia;
using System.Globalization;

using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Holds name constants only; the private constructor below keeps it from being instantiated,
    /// and sealed keeps it from being derived.
    /// </summary>
    public sealed class SqlSecurable
    {
        public const string Null = "null";
        public const string AddExtendedProperty = "sp_addextendedproperty";
        public const string DropExtendedProperty = "sp_dropextendedproperty";
        public const string AddLinkedServer = "sp_addlinkedserver";
        public const string AddLinkedSrvLogin = "sp_addlinkedsrvlogin";
        public const string Configure = "sp_configure";
        public const string FullTextDatabase = "sp_fulltext_database";
        public const string AddRoleMember = "sp_addrolemember";
        public const string DBDataReader = "db_datareader";

        private SqlSecurable()
        {
        }
    }
    /// <summary>
    /// Silences the code-analysis naming rule that the Permission suffix of this class name would
    /// otherwise trigger.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    public class SqlPermission
    {
        // For querying securables
        const string ENTITY_NAME = "entity_name";
        /// <summary>
        /// Like ENTITY_NAME, these name columns of the fn_my_permissions result and are used both
        /// to build the SELECT list and to read each row, so they must match the function's column
        /// names.
        /// </summary>
        const string SUBENTITY_NAME = "subentity_name";
        const string PERMISSION_NAME = "permission_name";
        /// <summary>
        /// Parameter names for the two fn_my_permissions arguments; each appears in the SQL text
        /// and in AddWithValue, so both uses must change together.
        /// </summary>
        const string SECURABLE_PARAM = "@securable";
        const string SECURABLE_CLASS_PARAM = "@securable_class";

        /// <summary>
        /// Connection settings shared by every check; each call impersonates and connects anew from
        /// them.
        /// </summary>
        ImpersonateConnectionInfo m_info;

        /// <summary>
        /// Uses the server and database with the connection helper's default settings.
        /// </summary>
        public SqlPermission(string server, string database)
        {
            m_info = new ImpersonateConnectionInfo(server, database);
        }
        /// <summary>
        /// Passes null for the two middle arguments and hands the extra connection parameters
        /// through.
        /// </summary>
        public SqlPermission(string server, string database, string additionalConnectionParameters)
        {
            m_info = new ImpersonateConnectionInfo(server, database, null, null, additionalConnectionParameters);
        }
        /// <summary>
        /// Uses a prepared connection info directly instead of building one.
        /// </summary>
        public SqlPermission(ImpersonateConnectionInfo info)
        {
            m_info = info;
        }

        /// <summary>
        /// Each EnumToString overload looks the value up in its table; a value with no entry throws
        /// KeyNotFoundException, so a new enum member needs a matching Add in that table's
        /// constructor.
        /// </summary>
        private static string EnumToString(SqlPermissionType permission)
        {
            return g_permissionTypes.Mapping[permission];
        }
        private static string EnumToString(SqlSecurableClass securableClass)
        {
            return g_securableClasses.Mapping[securableClass];
        }

        private static string EnumToString(SqlServerRole role)
        {
            return g_serverRoles.Mapping[role];
        }

        private static string EnumToString(SqlDatabaseRole role)
        {
            return g_databaseRoles.Mapping[role];
        }

        /// <summary>
        /// Turns the requested permissions into their names in the given order, keeping duplicates;
        /// an empty argument list yields an empty list.
        /// </summary>
        private static List<string> GetPermissionStrings(params SqlPermissionType[] permissions)
        {
            List<string> permissionStrings = new List<string>();
            foreach (SqlPermissionType p in permissions)
            {
                permissionStrings.Add(EnumToString(p));
            }
            return permissionStrings;
        }

        private static SecurableClassMapping g_securableClasses = new SecurableClassMapping();
        /// <summary>
        /// Maps securable classes to the class names passed as the second argument of
        /// fn_my_permissions.
        /// </summary>
        private class SecurableClassMapping
        {
            private const string Server = "server";
            private const string Database = "database";
            private const string Schema = "schema";
            private const string User = "user";
            private const string Object = "object";
            private const string Role = "role";

            /// <summary>
            /// Dictionary.Add throws on a repeated key, so each enum value can be mapped only once.
            /// </summary>
            private readonly Dictionary<SqlSecurableClass, string> m_mapping =
                new Dictionary<SqlSecurableClass, string>();

            public SecurableClassMapping()
            {
                m_mapping.Add(SqlSecurableClass.Server, Server);
                m_mapping.Add(SqlSecurableClass.Database, Database);
                m_mapping.Add(SqlSecurableClass.Schema, Schema);
                m_mapping.Add(SqlSecurableClass.User, User);
                m_mapping.Add(SqlSecurableClass.Object, Object);
                m_mapping.Add(SqlSecurableClass.Role, Role);
            }

            public Dictionary<SqlSecurableClass, string> Mapping
            {
                get { return m_mapping; }
            }

        }

        private static PermissionTypeMapping g_permissionTypes = new PermissionTypeMapping();
        /// <summary>
        /// Maps permission enums to the lowercase names that GrantedPermissions compares with the
        /// lowered permission_name column; a name stored with any upper case would never match.
        /// </summary>
        private class PermissionTypeMapping
        {
            private const string AuthenticateServer = "authenticate server";
            private const string ExternalAccessAssembly = "external access assembly";
            private const string CreateAnyDatabase = "create any database";
            private const string CreateTable = "create table";
            private const string CreateRole = "create role";
            private const string CreateFullTextCatalog = "create fulltext catalog";
            private const string AlterAnyLinkedServer = "alter any linked server";
            private const string AlterSettings = "alter settings";
            private const string AlterAnyUser = "alter any user";
            private const string AlterAnyLogin = "alter any login";
            private const string Alter = "alter";

            private const string References = "references";

            private const string Execute = "execute";
            private const string Select = "select";
            private const string Update = "update";
            private const string Insert = "insert";
            private const string Delete = "delete";
            private const string Control = "control";

            private readonly Dictionary<SqlPermissionType, string> m_mapping =
                new Dictionary<SqlPermissionType, string>();

            public PermissionTypeMapping()
            {
                m_mapping.Add(SqlPermissionType.AuthenticateServer, AuthenticateServer);
                m_mapping.Add(SqlPermissionType.ExternalAccessAssembly, ExternalAccessAssembly);
                m_mapping.Add(SqlPermissionType.CreateAnyDatabase, CreateAnyDatabase);
                m_mapping.Add(SqlPermissionType.CreateTable, CreateTable);
                m_mapping.Add(SqlPermissionType.CreateFullTextCatalog, CreateFullTextCatalog);
                m_mapping.Add(SqlPermissionType.CreateRole, CreateRole);
                m_mapping.Add(SqlPermissionType.AlterAnyLinkedServer, AlterAnyLinkedServer);
                m_mapping.Add(SqlPermissionType.AlterSettings, AlterSettings);
                m_mapping.Add(SqlPermissionType.AlterAnyUser, AlterAnyUser);
                m_mapping.Add(SqlPermissionType.AlterAnyLogin, AlterAnyLogin);
                m_mapping.Add(SqlPermissionType.Alter, Alter);

                m_mapping.Add(SqlPermissionType.References, References);

                m_mapping.Add(SqlPermissionType.Execute, Execute);
                m_mapping.Add(SqlPermissionType.Select, Select);
                m_mapping.Add(SqlPermissionType.Update, Update);
                m_mapping.Add(SqlPermissionType.Insert, Insert);
                m_mapping.Add(SqlPermissionType.Delete, Delete);
                m_mapping.Add(SqlPermissionType.Control, Control);
            }

            public Dictionary<SqlPermissionType, string> Mapping
            {
                get { return m_mapping; }
            }

        }

        private static ServerRoleMapping g_serverRoles = new ServerRoleMapping();
        /// <summary>
        /// Server role names that IsRoleMember writes into IS_SRVROLEMEMBER calls.
        /// </summary>
        private class ServerRoleMapping
        {
            private const string SysAdmin = "sysadmin";
            private const string DBCreator = "dbcreator";
            private const string BulkAdmin = "bulkadmin";
            private const string DiskAdmin = "diskadmin";
            private const string ProcessAdmin = "processadmin";
            private const string ServerAdmin = "serveradmin";
            private const string SetupAdmin = "setupadmin";
            private const string SecurityAdmin = "securityadmin";

            private readonly Dictionary<SqlServerRole, string> m_mapping =
                new Dictionary<SqlServerRole, string>();

            public ServerRoleMapping()
            {
                m_mapping.Add(SqlServerRole.SysAdmin, SysAdmin);
                m_mapping.Add(SqlServerRole.DBCreator, DBCreator);
                m_mapping.Add(SqlServerRole.BulkAdmin, BulkAdmin);
                m_mapping.Add(SqlServerRole.DiskAdmin, DiskAdmin);
                m_mapping.Add(SqlServerRole.ProcessAdmin, ProcessAdmin);
                m_mapping.Add(SqlServerRole.ServerAdmin, ServerAdmin);
                m_mapping.Add(SqlServerRole.SetupAdmin, SetupAdmin);
                m_mapping.Add(SqlServerRole.SecurityAdmin, SecurityAdmin);
            }

            public Dictionary<SqlServerRole, string> Mapping
            {
                get { return m_mapping; }
            }

        }

        private static DatabaseRoleMapping g_databaseRoles = new DatabaseRoleMapping();
        /// <summary>
        /// Fixed database role names matched against ROLES.NAME in the database-role membership
        /// query.
        /// </summary>
        private class DatabaseRoleMapping
        {
            private const string AccessAdmin = "db_accessadmin";
            private const string BackupOperator = "db_backupoperator";
            private const string DataReader = "db_datareader";
            private const string DataWriter = "db_datawriter";
            private const string DdlAdmin = "db_ddladmin";
            private const string DenyDataReader = "db_denydatareader";
            private const string DenyDataWriter = "db_denydatawriter";
            private const string Owner = "db_owner";
            private const string SecurityAdmin = "db_securityadmin";

            private readonly Dictionary<SqlDatabaseRole, string> m_mapping =
                new Dictionary<SqlDatabaseRole, string>();

            public DatabaseRoleMapping()
            {
                m_mapping.Add(SqlDatabaseRole.AccessAdmin, AccessAdmin);
                m_mapping.Add(SqlDatabaseRole.BackupOperator, BackupOperator);
                m_mapping.Add(SqlDatabaseRole.DataReader, DataReader);
                m_mapping.Add(SqlDatabaseRole.DataWriter, DataWriter);
                m_mapping.Add(SqlDatabaseRole.DdlAdmin, DdlAdmin);
                m_mapping.Add(SqlDatabaseRole.DenyDataReader, DenyDataReader);
                m_mapping.Add(SqlDatabaseRole.DenyDataWriter, DenyDataWriter);
                m_mapping.Add(SqlDatabaseRole.Owner, Owner);
                m_mapping.Add(SqlDatabaseRole.SecurityAdmin, SecurityAdmin);
            }

            public Dictionary<SqlDatabaseRole, string> Mapping
            {
                get { return m_mapping; }
            }

        }

        /// <summary>
        /// Returns true only when every requested permission appears in a row for this securable
        /// with no sub-entity, that is, granted on the securable itself rather than on one of its
        /// columns. Matched names are removed from a working list and reading stops once it is
        /// empty. For example, asking for Select and Insert on a table starts with [select,
        /// insert]; a SELECT row removes select, an INSERT row removes insert, the list empties and
        /// the result is true. With no permissions requested the list starts empty and the result
        /// is true.
        /// </summary>
        public bool GrantedPermissions(string securable, SqlSecurableClass securableClass, params SqlPermissionType[] permissions)
        {
            Log.Verbose("GrantedPermissions: Securable - {0} SecurableClass - {1}", securable, securableClass);
            // A permission given twice needs two matching rows, since each match removes only one
            // entry.
            List<string> permissionStrings = GetPermissionStrings(permissions);
            bool result = false;
            using (ImpersonateConnection conn = ImpersonateConnection.Impersonate(m_info))
            using (SqlConnection sqlConn = conn.GetConnection())
            {
                sqlConn.Open();

                string securableClassName = SqlPermission.EnumToString(securableClass);

                string sql = string.Format(CultureInfo.InvariantCulture,
                    "SELECT {0}, {1}, {2} FROM fn_my_permissions({3}, {4})",
                    ENTITY_NAME, SUBENTITY_NAME, PERMISSION_NAME,
                    SECURABLE_PARAM, SECURABLE_CLASS_PARAM);
                Log.Verbose("GrantedPermissions: {0}", sql);

                using (SqlCommand cmd = sqlConn.CreateCommand(sql))
                {
                    // based on the securable class we need to select different securable params
                    if (securableClass == SqlSecurableClass.Server || securableClass == SqlSecurableClass.Database)
                    {
                        // fn_my_permissions takes NULL as the securable for server and database
                        // scope, which are named only by the class argument.
                        cmd.Parameters.AddWithValue(SECURABLE_PARAM, System.DBNull.Value);
                        cmd.Parameters.AddWithValue(SECURABLE_CLASS_PARAM, securableClassName);

                        // server/db permissions do not fill in entity name but we need it for match
                        securable = securableClassName;
                    }
                    else
                    {
                        // For other classes the caller's name must equal the returned entity_name
                        // exactly, since the later Equals is a case-sensitive comparison.
                        cmd.Parameters.AddWithValue(SECURABLE_PARAM, securable);
                        cmd.Parameters.AddWithValue(SECURABLE_CLASS_PARAM, securableClassName);
                    }

                    // With no rows the loop does nothing and the requested list stays as built,
                    // giving false unless it was empty.
                    SqlDataReader reader = cmd.ExecuteReader();
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            // The as casts give null for database NULLs, so a missing
                            // subentity_name counts as empty and a missing entity_name never
                            // equals the securable.
                            string entityName = reader[ENTITY_NAME] as string;
                            string subEntityName = reader[SUBENTITY_NAME] as string;
                            // In SQLServer2000, the result of this function is lower-case.
                            // In SQLServerI2005, the result of this function is in upper-case.
                            string permission = ((string)reader[PERMISSION_NAME]).ToLower(CultureInfo.InvariantCulture);
                            Log.Verbose("GrantedPermissions: Entity name - {0} Sub entity name - {1} Permission - {2}", entityName, subEntityName, permission);

                            // All three tests must hold; a second row for a permission already
                            // removed fails the Contains test and is ignored.
                            if (securable.Equals(entityName) && string.IsNullOrEmpty(subEntityName) && permissionStrings.Contains(permission))
                            {
                                Log.Verbose("GrantedPermissions: Checked permission - {0}", permission);
                                permissionStrings.Remove(permission);
                                if (permissionStrings.Count == 0)
                                    // already checked all needed permissions
                                    break;
                            }
                        }
                    }
                }
            }
            // Any name left in the list was not found, so a leftover gives false.
            result = (permissionStrings.Count == 0) ? true : false;
            Log.Verbose("GrantedPermissions result: {0}", result);
            return result;
        }

        /// <summary>
        /// Asks IS_SRVROLEMEMBER about the login of the impersonated connection. The function
        /// returns 1, 0 or NULL; NULL comes back as DBNull, which is not an int, so NULL and 0 both
        /// yield false.
        /// </summary>
        public bool IsRoleMember(SqlServerRole role)
        {
            bool result = false;
            using (ImpersonateConnection conn = ImpersonateConnection.Impersonate(m_info))
            using (SqlConnection sqlConn = conn.GetServerConnection())
            {
                sqlConn.Open();

                // The role name comes from the fixed table, so it is written into the SQL text
                // directly.
                string sql = string.Format(CultureInfo.InvariantCulture, "SELECT IS_SRVROLEMEMBER('{0}')", EnumToString(role));
                Log.Verbose("IsRoleMember: {0}", sql);
                using (SqlCommand cmd = sqlConn.CreateCommand(sql))
                {
                    Object resultObj = cmd.ExecuteScalar();
                    if (resultObj is int)
                        result = ((int)resultObj == 1);
                }
            }
            Log.Verbose("IsRoleMember result: {0}", result);
            return result;
        }

        /// <summary>
        /// Same check for a named login; a null or empty login throws before any connection is
        /// made.
        /// </summary>
        public bool IsRoleMember(SqlServerRole role, string login)
        {
            if (string.IsNullOrEmpty(login))
            {
                throw new ArgumentException("IsRoleMember.login");
            }

            bool result = false;
            using (ImpersonateConnection conn = ImpersonateConnection.Impersonate(m_info))
            using (SqlConnection sqlConn = conn.GetServerConnection())
            {
                sqlConn.Open();

                // Doubling single quotes keeps a quote in the login inside the SQL string literal,
                // e.g. ab'c becomes ab''c.
                string sql = string.Format(CultureInfo.InvariantCulture, "SELECT IS_SRVROLEMEMBER('{0}','{1}')", EnumToString(role), login.Replace("'", "''"));
                Log.Verbose("IsRoleMember: {0}", sql);
                using (SqlCommand cmd = sqlConn.CreateCommand(sql))
                {
                    Object resultObj = cmd.ExecuteScalar();
                    if (resultObj is int)
                        result = ((int)resultObj == 1);
                }
            }
            Log.Verbose("IsRoleMember result: {0}", result);
            return result;
        }

        /// <summary>
        /// Checks a fixed database role in the connection's database by joining role memberships to
        /// principal names for both the role and the member; the member must carry the name
        /// SUSER_NAME() returns. ExecuteScalar gives the first column of the first row, or null
        /// when no row matches, so a null or empty name means false.
        /// </summary>
        public bool IsRoleMember(SqlDatabaseRole role)
        {
            bool result = false;
            using (ImpersonateConnection conn = ImpersonateConnection.Impersonate(m_info))
            using (SqlConnection sqlConn = conn.GetConnection())
            {
                sqlConn.Open();

                string sql = string.Format(CultureInfo.InvariantCulture, @"SELECT MEMBERS.NAME FROM SYS.DATABASE_ROLE_MEMBERS LEFT JOIN SYS.DATABASE_PRINCIPALS AS ROLES ON
                      SYS.DATABASE_ROLE_MEMBERS.ROLE_PRINCIPAL_ID = ROLES.PRINCIPAL_ID
                      LEFT JOIN SYS.DATABASE_PRINCIPALS AS MEMBERS ON 
                      SYS.DATABASE_ROLE_MEMBERS.MEMBER_PRINCIPAL_ID = MEMBERS.PRINCIPAL_ID
                      WHERE ROLES.NAME = '{0}' AND MEMBERS.NAME = SUSER_NAME()", EnumToString(role));

                Log.Verbose("IsRoleMember: {0}", sql);
                using (SqlCommand cmd = sqlConn.CreateCommand(sql))
                {
                    string user = cmd.ExecuteScalar() as string;
                    result = !string.IsNullOrEmpty(user);
                }
            }
            Log.Verbose("IsRoleMember result: {0}", result);
            return result;
        }

        /// <summary>
        /// Reports whether the current login's SID is recorded as owner of the named database in
        /// sys.databases. The database is passed as a parameter rather than taken from the
        /// connection, and a null name is sent as NULL, which matches no row. No row makes
        /// ExecuteScalar return null, giving false; a match returns the int 1.
        /// </summary>
        public bool IsDbo(string database)
        {
            bool result = false;
            using (ImpersonateConnection conn = ImpersonateConnection.Impersonate(m_info))
            using (SqlConnection sqlConn = conn.GetServerConnection())
            {
                sqlConn.Open();

                string sql = "SELECT 1 FROM SYS.DATABASES WHERE [NAME]=@database AND [OWNER_SID]=SUSER_SID()";
                Log.Verbose("IsDbo: {0}", sql);
                using (SqlCommand cmd = sqlConn.CreateCommand(sql))
                {
                    cmd.Parameters.AddWithValue("@database", (object)database ?? System.DBNull.Value);
                    Object resultObj = cmd.ExecuteScalar();
                    if (resultObj is int)
                        result = ((int)resultObj == 1);
                }
            }
            Log.Verbose("IsDbo result: {0}", result);
            return result;
        }
    }
}
