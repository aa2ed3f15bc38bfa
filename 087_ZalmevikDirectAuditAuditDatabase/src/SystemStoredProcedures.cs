/*
 * System-level stored procedures that management, setup and collector callers use to identify the
 * audit database. Two of them return constants through output parameters, one runs version SQL
 * generated from the executing assembly's name, and one checks extended properties over the
 * in-process context connection.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Reflection;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class VersionGet : AuditDatabaseStoredProcedure<
        VersionGet, VersionGet.Input, VersionGet.Output, VersionGet.Variables>
    {
        [Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "managementdb,setup_user")]
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "VersionGet")]
        public static void StoredProcedure(string clientVersion, out string version)
        {
            CheckVersion(clientVersion);
            // The value is a fixed literal; its length must stay within the 10 characters declared
            // for the output column below.
            version = "1.1";
        }

        public struct Output
        {
            /// <summary>
            /// Index 0 is the procedure's only output parameter after the clientVersion input.
            /// </summary>
            [OutputMapping(0, System.Data.SqlDbType.NVarChar, 10)]
            public string Version;
        }

        public enum Variables
        {
            [Variable(Common.SqlClr.Direction.Output)]
            Version,
        }

    }

    public class DatabaseTypeGet : AuditDatabaseStoredProcedure<
        DatabaseTypeGet, DatabaseTypeGet.Input, DatabaseTypeGet.Output, DatabaseTypeGet.Variables>
    {
        [Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(out int type)
        {
            type = 1;
        }

        public struct Output
        {
            [OutputMapping(0, System.Data.SqlDbType.Int)]
            public int Type;
        }

        public enum Variables
        {
            [Variable(Common.SqlClr.Direction.Output)]
            Type,
        }

    }

    public class DatabaseVersionGet : AuditDatabaseStoredProcedure<
        DatabaseVersionGet, DatabaseVersionGet.Input, DatabaseVersionGet.Output, DatabaseVersionGet.Variables>
    {
        [Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "collector,managementdb,setup_user",
            DoNotRegister = true)]
        public static void StoredProcedure()
        {
            // The SQL is derived from this assembly's own name, so the query follows whatever name
            // the assembly is deployed under.
            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            string sql = DatabaseVersion.GenerateGetDatabaseVersionSql(assemblyName);

            using (SqlCommand command = CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(DatabaseVersion.DatabaseVersionGetResultset), 0)]
            public string Version;
        }
    }

    public class IsV1DirectAuditDatabase : AuditDatabaseStoredProcedure<
        IsV1DirectAuditDatabase, IsV1DirectAuditDatabase.Input, IsV1DirectAuditDatabase.Output, IsV1DirectAuditDatabase.Variables>
    {
        [Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "collector,managementdb,setup_user")]
        public static void StoredProcedure(out bool result)
        {
            result = false;

            // Counts extended properties named serviceConnectionPoint; the name is a constant, not
            // caller input.
            string sql = string.Format("SELECT COUNT(value) FROM sys.extended_properties WHERE name = '{0}'", "serviceConnectionPoint");
            // The context connection runs the query inside the calling session rather than opening
            // a new one.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (SqlCommand command = CreateCommand(connection, sql))
                {
                    int count = (int)command.ExecuteScalar();
                    // COUNT yields an int, so the cast holds. Only exactly one property gives
                    // true; zero or two or more give false.
                    result = (count == 1);
                }
            }
        }

        public struct Output
        {
            [OutputMapping(0, System.Data.SqlDbType.Bit)]
            public bool Result;
        }

        public enum Variables
        {
            [Variable(Common.SqlClr.Direction.Output)]
            Result,
        }
    }
}
