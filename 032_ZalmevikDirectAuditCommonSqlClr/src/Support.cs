using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
    /// <summary>
    /// ExecuteAs value of a StoredProcedureAttribute that asks for no EXECUTE AS clause.
    /// </summary>
    public static class ExecuteAsType
    {
        public const WellKnownSidType Default = WellKnownSidType.NullSid;
    }

    /// <summary>
    /// Stored procedures that take no clientVersion parameter: the client must not send one. They
    /// are the procedures of this assembly whose implementing method does not start with
    /// clientVersion.
    /// </summary>
    public static class ClientVersionParameter
    {
        private static string[] s_excludedStoredProcedures;

        public static IEnumerable<string> ExcludedStoredProcedures
        {
            get
            {
                if (s_excludedStoredProcedures == null)
                {
                    List<string> names = new List<string>();
                    foreach (Type type in typeof(ClientVersionParameter).Assembly.GetTypes())
                    {
                        foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly))
                        {
                            if (Attribute.GetCustomAttribute(method, typeof(StoredProcedureAttribute)) != null)
                            {
                                ParameterInfo[] parameters = method.GetParameters();
                                if (parameters.Length == 0 || !parameters[0].Name.Equals("clientVersion"))
                                {
                                    names.Add(type.Name);
                                }
                                break;
                            }
                        }
                    }
                    s_excludedStoredProcedures = names.ToArray();
                }
                return s_excludedStoredProcedures;
            }
        }
    }

    /// <summary>
    /// Schema version of a database assembly. The version is kept in the database as the extended
    /// property [assembly name].DatabaseVersion, written by the setup and upgrade scripts.
    /// </summary>
    public static class DatabaseVersion
    {
        private const string PROPERTY_SUFFIX = ".DatabaseVersion";

        /// <summary>
        /// Result set of DatabaseVersionGet: one column, Version.
        /// </summary>
        public enum DatabaseVersionGetResultset
        {
            Version
        }

        /// <summary>
        /// The schema version of a database assembly: its assembly version, or the embedded
        /// database version when the assembly carries none.
        /// </summary>
        public static string Get(Assembly assembly)
        {
            Version version = assembly.GetName().Version;
            if (version == null || version.Equals(new Version(0, 0, 0, 0)))
            {
                return SqlHelper.GetDatabaseVersion();
            }
            return version.ToString();
        }

        /// <summary>
        /// The version a client sends as @clientVersion.
        /// </summary>
        public static Version GetCurrentVersion()
        {
            return new Version(Get(typeof(DatabaseVersion).Assembly));
        }

        /// <summary>
        /// The patch level is the revision part of the schema version.
        /// </summary>
        public static int GetPatchLevel(Assembly assembly)
        {
            return new Version(Get(assembly)).Revision;
        }

        public static string GenerateWriteDatabaseVersionSql(Assembly assembly, string assemblyName)
        {
            string propertyName = assembly.GetName().Name + PROPERTY_SUFFIX;
            return string.Format(CultureInfo.InvariantCulture,
                "-- Version of {2}\r\nIF NOT EXISTS(SELECT value FROM sys.extended_properties WHERE class = 0 AND name = N'{0}') BEGIN EXEC sp_addextendedproperty N'{0}', N'{1}' END ELSE EXEC sp_updateextendedproperty N'{0}', N'{1}'",
                propertyName.Replace("'", "''"), Get(assembly), assemblyName);
        }

        public static string GenerateGetDatabaseVersionSql(string assemblyName)
        {
            return string.Format(CultureInfo.InvariantCulture,
                "SELECT CONVERT(NVARCHAR(128), value) AS [{1}] FROM sys.extended_properties WHERE class = 0 AND name = N'{0}'",
                (assemblyName + PROPERTY_SUFFIX).Replace("'", "''"), DatabaseVersionGetResultset.Version);
        }
    }

    /// <summary>
    /// Rights of the login that called the procedure, read over the given connection. The caller
    /// is the original login (procedures run under EXECUTE AS) together with its Windows groups.
    /// </summary>
    public class AccessRight
    {
        private readonly string m_connectionString;
        private string m_loginToken;
        private byte[] m_userSid;

        public AccessRight(string connectionString)
        {
            m_connectionString = connectionString;
        }

        public string LocalConnectionString
        {
            get { return m_connectionString; }
        }

        /// <summary>
        /// SID of the original login.
        /// </summary>
        public byte[] UserSid
        {
            get
            {
                if (m_userSid == null)
                {
                    using (SqlConnection connection = new SqlConnection(m_connectionString))
                    using (SqlCommand command = new SqlCommand("SELECT SUSER_SID(ORIGINAL_LOGIN())", connection))
                    {
                        connection.Open();
                        m_userSid = command.ExecuteScalar() as byte[];
                    }
                }
                return m_userSid;
            }
        }

        /// <summary>
        /// The SIDs of the caller (its login and, for a Windows login, its groups) as a list of
        /// binary literals for an IN (...) clause.
        /// </summary>
        public string LoginToken
        {
            get
            {
                if (m_loginToken == null)
                {
                    List<string> sids = new List<string>();
                    if (UserSid != null)
                    {
                        sids.Add(SqlHelper.BytesToHexString(UserSid));
                    }

                    WindowsIdentity identity = SqlContext.IsAvailable ? SqlContext.WindowsIdentity : null;
                    if (identity != null)
                    {
                        AddSid(sids, identity.User);
                        if (identity.Groups != null)
                        {
                            foreach (IdentityReference group in identity.Groups)
                            {
                                AddSid(sids, group as SecurityIdentifier);
                            }
                        }
                    }
                    m_loginToken = string.Join(",", sids.ToArray());
                }
                return m_loginToken;
            }
        }

        /// <summary>
        /// Whether the caller owns the database or is a member of db_owner.
        /// </summary>
        public bool IsDatabaseOwner
        {
            get
            {
                string token = LoginToken;
                if (string.IsNullOrEmpty(token))
                {
                    return false;
                }

                string sql =
                    "SELECT COUNT(*) FROM sys.databases WHERE database_id = DB_ID() AND owner_sid IN (" + token + ") " +
                    "+ (SELECT COUNT(*) FROM sys.database_role_members AS M " +
                    "INNER JOIN sys.database_principals AS R ON R.principal_id = M.role_principal_id " +
                    "INNER JOIN sys.database_principals AS P ON P.principal_id = M.member_principal_id " +
                    "WHERE R.name = N'db_owner' AND P.sid IN (" + token + "))";
                using (SqlConnection connection = new SqlConnection(m_connectionString))
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    connection.Open();
                    return System.Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
                }
            }
        }

        private static void AddSid(List<string> sids, SecurityIdentifier sid)
        {
            if (sid == null)
            {
                return;
            }
            byte[] binary = new byte[sid.BinaryLength];
            sid.GetBinaryForm(binary, 0);
            string hex = SqlHelper.BytesToHexString(binary);
            if (!sids.Contains(hex))
            {
                sids.Add(hex);
            }
        }
    }
}
