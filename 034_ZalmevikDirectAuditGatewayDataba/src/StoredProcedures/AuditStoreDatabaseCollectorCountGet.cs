/*
 * Exposes a SQL CLR stored procedure, marked Obsolete, that reads two counts from the
 * CollectorCountGet procedure on the audit store database chosen by databaseId. After a version
 * check, both out values are set to 0. The method then connects with that database's connection
 * string, registers the @ConnectedCount and @DisconnectedCount output parameters in that order,
 * executes the command, and copies each value out through SqlHelper.GetValue. Its body matches
 * AuditStoreDatabaseCollectorCountGetV2 except for the procedure name, which is CollectorCountGet
 * here rather than CollectorCountGetV2.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>Deprecated, use AuditStoreDatabaseCollectorCountGetV2 instead.</summary>
    [Obsolete("19.92.0.0")]
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public class AuditStoreDatabaseCollectorCountGet : GatewayStoredProcedure<AuditStoreDatabaseCollectorCountGet,
        AuditStoreDatabaseCollectorCountGet.Input, AuditStoreDatabaseCollectorCountGet.Output,
        AuditStoreDatabaseCollectorCountGet.Variables>
    {
        /// <summary>
        /// Get collector count.
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="databaseId">Database ID.</param>
        /// <param name="connectedCount">Connected count.</param>
        /// <param name="disconnectedCount">Disonnected count.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
        public static void StoredProcedure(string clientVersion, int databaseId, out int connectedCount, out int disconnectedCount)
        {
            // Runs before the out parameters are set and before any connection work; there is no
            // permission check in this method.
            CheckVersion(clientVersion);
            // Both out parameters must be definitely assigned before a normal return. Setting them
            // before the try covers the path where the catch block ends after RaiseError.
            connectedCount = 0;
            disconnectedCount = 0;

            // Only SqlException is passed to RaiseError; any other exception type propagates to
            // the caller as is.
            try
            {
                // databaseId is used only here, to choose the connection string; no input
                // parameter is added to the command.
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // The command object is reused for both output parameters and is disposed
                    // before the connection when the using blocks exit.
                    using (SqlCommand cmd = CreateCommand(conn, "CollectorCountGet", true))
                    {
                        // Each output parameter is an Int with Output direction and no input
                        // value, so only CollectorCountGet supplies its value.
                        SqlParameter parameter = new SqlParameter("@ConnectedCount", SqlDbType.Int);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);

                        // The local variable is reassigned to a new SqlParameter, so the first
                        // parameter stays in the collection while the second is added after it.
                        parameter = new SqlParameter("@DisconnectedCount", SqlDbType.Int);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);

                        // Output values are filled in only when execution completes, so both reads
                        // must follow this call.
                        cmd.ExecuteNonQuery();
                        // Each enum member picks the value that SqlHelper.GetValue writes through
                        // ref, so Variables.ConnectedCount must go with connectedCount and
                        // Variables.DisconnectedCount with disconnectedCount.
                        SqlHelper.GetValue(cmd, Variables.ConnectedCount, ref connectedCount);
                        SqlHelper.GetValue(cmd, Variables.DisconnectedCount, ref disconnectedCount);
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
            /// DatabaseId is InputMapping 0, and the outputs follow it: ConnectedCount is 1 and
            /// DisconnectedCount is 2, matching the method's parameter order after clientVersion.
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
            /// <summary>Connected count.</summary>
            [OutputMapping(1, SqlDbType.Int)]
            [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields")]
            public int ConnectedCount;

            /// <summary>Disonnected count.</summary>
            [OutputMapping(2, SqlDbType.Int)]
            [SuppressMessage("Microsoft.Usage", "CA2235:MarkAllNonSerializableFields")]
            public int DisconnectedCount;
        }

        /// <summary>
        /// Stored procedure variable.
        /// </summary>
        public enum Variables
        {
            /// <summary>Database ID.</summary>
            [Variable(Direction.Input)]
            DatabaseId,

            /// <summary>Conneted count.</summary>
            [Variable(Direction.Output)]
            ConnectedCount,

            /// <summary>Disonneted count.</summary>
            [Variable(Direction.Output)]
            DisconnectedCount,
        };
    }
}
