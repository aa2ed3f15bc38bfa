/*
 * Counts collectors as connected or disconnected, allowing each one twice its update interval
 * before it counts as disconnected. One batch fills both output variables, and these are read back
 * into the out parameters. The Collector members name the table and columns used.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.AuditDatabase.Resources;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CollectorCountGetV2 : AuditDatabaseStoredProcedure<CollectorCountGetV2, CollectorCountGetV2.Input, CollectorCountGetV2.Output, CollectorCountGetV2.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Output)]
            ConnectedCount,
            [Variable(Direction.Output)]
            DisconnectedCount
        };

        public struct Output
        {
            [OutputMapping(0, SqlDbType.Int)]
            public int ConnectedCount;
            [OutputMapping(1, SqlDbType.Int)]
            public int DisconnectedCount;
        }

        /// <summary>
        /// The managed procedure.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out int connectedCount, out int disconnectedCount)
        {
            CheckVersion(clientVersion);

            // The " * 2" binds to UpdateInterval before the comparison. With an interval of 60, a
            // report 100 s old is connected here (100 <= 120), though it would fail the
            // single-interval test. One 121 s old is disconnected. Rows where the age or interval
            // is NULL fall into neither count. COUNT skips NULL names. Ages are taken against
            // GETUTCDATE.
            string storedProcedureSource = Build
                (
                    "SELECT", Variables.ConnectedCount, "=", "COUNT(", Collector.CollectorName, ")",
                    "FROM", typeof(Collector),
                    "WHERE", "DATEDIFF(second,", Collector.LastUpdateTime, ", GETUTCDATE())", "<=", Collector.UpdateInterval, " * 2",

                    "SELECT", Variables.DisconnectedCount, "=", "COUNT(", Collector.CollectorName, ")",
                    "FROM", typeof(Collector),
                    "WHERE", "DATEDIFF(second,", Collector.LastUpdateTime, ", GETUTCDATE())", ">", Collector.UpdateInterval, " * 2"
                );

            using (SqlCommand cmd = CreateCommand(storedProcedureSource))
            {
                cmd.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(cmd);

                connectedCount = 0;
                disconnectedCount = 0;
                // The out values start at 0 because ref arguments must be assigned, then GetValue
                // reads each output variable into its counterpart.
                SqlHelper.GetValue(cmd, Variables.ConnectedCount, ref connectedCount);
                SqlHelper.GetValue(cmd, Variables.DisconnectedCount, ref disconnectedCount);
            }
        }
    }
}
