/*
 * Counts collectors as connected or disconnected by how long ago each last reported compared with
 * its own update interval. Both counts come from one batch that fills two output variables. These
 * are then read back into the out parameters. The Collector members name the table and its columns
 * in the generated SQL.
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
    [System.Obsolete("19.92.0.0")]
    public class CollectorCountGet : AuditDatabaseStoredProcedure<CollectorCountGet, CollectorCountGet.Input, CollectorCountGet.Output, CollectorCountGet.Variables>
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

            // A collector counts as connected when the seconds since LastUpdateTime are at most
            // UpdateInterval, and as disconnected otherwise. For example, with an interval of 60,
            // a report 45 s old is connected and one 61 s old is disconnected. Rows with a NULL
            // time or interval fail both comparisons and land in neither count. COUNT skips NULL
            // names. The age is measured against GETUTCDATE, so LastUpdateTime is treated as UTC.
            string storedProcedureSource = Build
                (
                    "SELECT", Variables.ConnectedCount, "=", "COUNT(", Collector.CollectorName, ")", 
                    "FROM", typeof(Collector),
                    "WHERE", "DATEDIFF(second,", Collector.LastUpdateTime, ", GETUTCDATE())", "<=", Collector.UpdateInterval,

                    "SELECT", Variables.DisconnectedCount, "=", "COUNT(", Collector.CollectorName, ")", 
                    "FROM", typeof(Collector), 
                    "WHERE", "DATEDIFF(second,", Collector.LastUpdateTime, ", GETUTCDATE())", ">", Collector.UpdateInterval
                );

            using (SqlCommand cmd = CreateCommand(storedProcedureSource))
            {
                cmd.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(cmd);

                connectedCount = 0;
                disconnectedCount = 0;
                // Both out values are preset to 0 because they are passed by ref, then filled from
                // the two output variables.
                SqlHelper.GetValue(cmd, Variables.ConnectedCount, ref connectedCount);
                SqlHelper.GetValue(cmd, Variables.DisconnectedCount, ref disconnectedCount);
            }
        }
    }
}
