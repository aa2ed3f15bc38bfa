/*
 * Returns every row of the Collector table to the calling client as one result set, with the
 * database server's current UTC time added to each row. StoredProcedure checks the client version,
 * builds the SELECT text from column references with Build and List, then runs it through the SQL
 * CLR pipe. Output describes the columns of that result in the same order.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CollectorList : AuditDatabaseStoredProcedure<CollectorList, CollectorList.Input, CollectorList.Output, CollectorList.Variables>
    {
        public struct Input { }
        public enum Variables { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);
            // The column order here must match the field order of Output. GETUTCDATE() sits
            // between LastUpdateTime and State, which is where Output places CurrentTime.
            string sql = Build(
                "SELECT", List(new object[]
                    {
                        Collector.CollectorSid,
                        Collector.CollectorName,
                        Collector.IPAddress,
                        Collector.PortNumber,
                        Collector.UpdateInterval,
                        Collector.StartupTime,
                        Collector.LastUpdateTime,
                        "GETUTCDATE()",
                        Collector.State,
                        Collector.StateDescription
                    }),
                "FROM", typeof(Collector)
                );

            using (SqlCommand command = CreateCommand(sql))
            {
                // Input declares no fields and the query uses no variables.
                command.Parameters.AddRange(Parameters(new Input()));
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
            /// Has no table mapping because this column comes from GETUTCDATE() rather than from a
            /// Collector column.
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
