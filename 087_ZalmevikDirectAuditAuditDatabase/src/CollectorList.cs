/*
 * Returns every row of the Collector table to the calling SQL client, with the server's current
 * UTC time added to each row. The stored procedure checks the client version, then builds a SELECT
 * over the Collector columns with Build and List. It runs the query through the SQL CLR pipe. The
 * nested Output struct gives the shape of each returned row, with its fields in the same order as
 * the SELECT list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    [Obsolete("19.39.0.0")]
    public partial class CollectorList : AuditDatabaseStoredProcedure<CollectorList, CollectorList.Input, CollectorList.Output, CollectorList.Variables>
    {
       
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // GETUTCDATE() is a computed value with no table source. It lands in
            // Output.CurrentTime, the eighth item in this list.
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
                    Collector.StateDescription), "FROM", typeof(Collector));
       
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input()));
                // ExecuteAndSend runs the command and sends its result set straight to the caller,
                // so this method reads and buffers nothing.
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
            /// The bare ColumnMapping names no Collector column, because CurrentTime receives the
            /// GETUTCDATE() value rather than a stored field.
            /// </summary>
            [ColumnMapping]
            public DateTime CurrentTime;
            [ColumnMapping(typeof(Collector), 7)]
            public CollectorState State;
            [ColumnMapping(typeof(Collector), 8)]
            public string StateDescription;
        }
    }
}
