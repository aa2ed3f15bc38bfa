/*
 * Exposes a SQL CLR stored procedure that reads a connected count and a disconnected count from
 * the CollectorCountGetV2 procedure on the audit store database chosen by databaseId. The flow is:
 * a version check, setting both out values to 0, building the connection string, opening a
 * connection, adding two Int output parameters, executing, and then reading each value through
 * SqlHelper.GetValue. Apart from the name of the procedure it runs, the body matches the obsolete
 * AuditStoreDatabaseCollectorCountGet. The Input, Output and Variables structs keep the same
 * positions: databaseId at 0 and the two counts at 1 and 2.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Get collector count.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces")]
    public class AuditStoreDatabaseCollectorCountGetV2 : GatewayStoredProcedure<AuditStoreDatabaseCollectorCountGetV2,
        AuditStoreDatabaseCollectorCountGetV2.Input, AuditStoreDatabaseCollectorCountGetV2.Output,
        AuditStoreDatabaseCollectorCountGetV2.Variables>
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
            // This is the first step, ahead of any assignment or connection; no permission check
            // follows it.
            CheckVersion(clientVersion);
            // Both out parameters need assignment before any normal return. Doing it before the
            // try covers the path where the catch block finishes after RaiseError.
            connectedCount = 0;
            disconnectedCount = 0;

            // Only SqlException is caught and converted by RaiseError; other exception types reach
            // the caller unchanged.
            try
            {
                // The only use of databaseId is to choose the connection string; the command
                // itself receives no input parameter.
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // The using blocks dispose this command and then the connection, even if
                    // execution or a read throws.
                    using (SqlCommand cmd = CreateCommand(conn, "CollectorCountGetV2", true))
                    {
                        // @ConnectedCount is declared as an Int with Output direction, so
                        // CollectorCountGetV2 alone sets it.
                        SqlParameter parameter = new SqlParameter("@ConnectedCount", SqlDbType.Int);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);

                        // Reassigning the local variable leaves the first parameter in the
                        // collection; @DisconnectedCount is added as a second entry.
                        parameter = new SqlParameter("@DisconnectedCount", SqlDbType.Int);
                        parameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(parameter);

                        // Output parameter values exist only after execution, so the two reads
                        // below must come after this line.
                        cmd.ExecuteNonQuery();
                        // The enum member given to SqlHelper.GetValue must correspond to the ref
                        // target: ConnectedCount goes with connectedCount, and DisconnectedCount
                        // goes with disconnectedCount.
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
            /// The input takes index 0 and the outputs take 1 and 2, which matches databaseId,
            /// connectedCount and disconnectedCount in the method signature after clientVersion.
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
