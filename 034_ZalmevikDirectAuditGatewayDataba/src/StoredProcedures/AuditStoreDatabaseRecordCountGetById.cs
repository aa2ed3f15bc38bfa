/*
 * Exposes a SQL CLR stored procedure that returns the @Count value written by the RecordCountGet
 * procedure on the audit store database chosen by databaseId. After a version check, count is set
 * to 0, the connection string is looked up from the ID, and the command runs with one Int output
 * parameter that is read back after execution. AuditStoreDatabaseRecordCountGet calls the same
 * RecordCountGet procedure; the only difference is that it finds the database from a server name
 * and a database name.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Get total records of audit store database.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public class AuditStoreDatabaseRecordCountGetById : GatewayStoredProcedure<AuditStoreDatabaseRecordCountGetById,
        AuditStoreDatabaseRecordCountGetById.Input, AuditStoreDatabaseRecordCountGetById.Output,
        AuditStoreDatabaseRecordCountGetById.Variables>
    {
        /// <summary>
        /// Get audit store database records.
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="databaseId">Database ID.</param>
        /// <param name="count">Number of records.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
        public static void StoredProcedure(string clientVersion, int databaseId, out int count)
        {
            // The version check comes first, before count is assigned and before any connection;
            // no permission check follows it.
            CheckVersion(clientVersion);

            // An out parameter must be assigned before any normal return. Doing it before the try
            // covers the path where the catch block completes after RaiseError.
            count = 0;

            // Only SqlException reaches RaiseError; exceptions of any other type propagate to the
            // caller.
            try
            {
                // databaseId only selects the connection string and is not passed to the command.
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = CreateCommand(conn, "RecordCountGet", true))
                    {
                        // @Count is declared as an Int with Output direction, so RecordCountGet is
                        // the only source of its value.
                        SqlParameter parameter = new SqlParameter("@Count", SqlDbType.Int);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);

                        // The output value becomes available only once execution completes, so the
                        // read must follow this call.
                        cmd.ExecuteNonQuery();
                        // Variables.Count and the command are passed to SqlHelper.GetValue, which
                        // takes count by ref so it can set the caller's out value.
                        SqlHelper.GetValue(cmd, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException exception)
            {
                RaiseError(exception);
            }
        }

        /// <summary>
        /// Stored procedure input.
        /// </summary>
        public struct Input
        {
            /// <summary>Database ID.</summary>
            [InputMapping(0)]
            [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "databaseId", Justification = "Case sensitive")]
            public int DatabaseId;

            /// <summary>
            /// DatabaseId is InputMapping 0, and Output.Count is index 1, matching databaseId and
            /// count in the method signature after clientVersion.
            /// </summary>
            public Input(int databaseId)
            {
                DatabaseId = databaseId;
            }
        }

        /// <summary>
        /// Stored procedure output.
        /// </summary>
        public struct Output
        {
            /// <summary>Number of records.</summary>
            [OutputMapping(1, SqlDbType.Int)]
            [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields")]
            public int Count;
        }

        /// <summary>
        /// Stored procedure variable.
        /// </summary>
        public enum Variables
        {
            /// <summary>Database ID.</summary>
            [Variable(Direction.Input)]
            DatabaseId,

            /// <summary>Number of records.</summary>
            [Variable(Direction.Output)]
            Count,
        };
    }
}
