/*
 * Returns every Collector row to the calling SQL client, like the older list procedure, but with
 * CollectorVersion and AuditStoreDBVersion appended after StateDescription. The client version is
 * checked first. Build then turns the column list into a SELECT over the Collector table, with the
 * server's UTC time as the eighth value. The SQL CLR pipe streams the rows back to the caller.
 * Output describes each row, its fields in the same order as the SELECT list.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class CollectorListV2_1 : AuditDatabaseStoredProcedure<CollectorListV2_1, CollectorListV2_1.Input, CollectorListV2_1.Output, CollectorListV2_1.Variables>
    {
       
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // Output lists its fields in this same order, so a column added here needs a matching
            // field there. The two newer columns sit at the end, which leaves the earlier
            // positions unchanged.
            var sql = Build(
                "SELECT", List(
                    Collector.CollectorSid, 
                    Collector.CollectorName,
                    Collector.IPAddress, 
                    Collector.PortNumber, 
                    Collector.UpdateInterval, 
                    Collector.StartupTime, 
                    Collector.LastUpdateTime,
                    "GETUTCDATE()", 
                    Collector.State, 
                    Collector.StateDescription,
                    Collector.CollectorVersion,
                    Collector.AuditStoreDBVersion), "FROM", typeof(Collector));
       
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input()));
                // Rows go to the caller through the pipe, and the method itself returns nothing.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(Collector), 0)]
            public byte[] CollectorSid;
            [ColumnMapping(typeof(Collector), 1)]
            public string CollectorName;
            [ColumnMapping(typeof(Collector), 2)]
            public string IPAddress;
            [ColumnMapping(typeof(Collector), 3)]
            public int PortNumber;
            [ColumnMapping(typeof(Collector), 4)]
            public int UpdateInterval;
            [ColumnMapping(typeof(Collector), 5)]
            public DateTime StartupTime;
            [ColumnMapping(typeof(Collector), 6)]
            public DateTime LastUpdateTime;
            /// <summary>
            /// CurrentTime has no table column behind it; it receives the GETUTCDATE() value from
            /// the SELECT list.
            /// </summary>
            [ColumnMapping]
            public DateTime CurrentTime;
            [ColumnMapping(typeof(Collector), 7)]
            public CollectorState State;
            [ColumnMapping(typeof(Collector), 8)]
            public string StateDescription;
            [ColumnMapping(typeof(Collector), 10)]
            public string CollectorVersion;
            [ColumnMapping(typeof(Collector), 11)]
            public string AuditStoreDBVersion;
        }
    }
}
