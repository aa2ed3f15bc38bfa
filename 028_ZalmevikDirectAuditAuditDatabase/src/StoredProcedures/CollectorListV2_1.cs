/*
 * Returns every row of the Collector table to the calling client, with the same leading columns as
 * CollectorList plus the CollectorVersion and AuditStoreDBVersion columns. The SQL is written out
 * as a literal string instead of being assembled with Build, and no parameters are bound. The
 * column list here and the field order of Output must therefore be kept in step by hand.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CollectorListV2_1 : AuditDatabaseStoredProcedure<CollectorListV2_1, CollectorListV2_1.Input, CollectorListV2_1.Output, CollectorListV2_1.Variables>
    {
        public struct Input { }
        public enum Variables { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);
            // Each fragment starts or ends with a space so the joined text keeps its tokens apart.
            // The twelve selected columns are, in order, the nine Collector columns read by
            // CollectorList with GETUTCDATE() in eighth place, then the two version columns.
            string sql = @" SELECT " +
                "  [Collector].[CollectorSid] " +
                ",  [Collector].[CollectorName] " +
                ",  [Collector].[IPAddress] " +
                ",  [Collector].[PortNumber] " +
                ",  [Collector].[UpdateInterval] " +
                ",  [Collector].[StartupTime] " +
                ",  [Collector].[LastUpdateTime] " +
                ",  GETUTCDATE() " +
                ",  [Collector].[State] " +
                ",  [Collector].[StateDescription] " +
                ",  [Collector].[CollectorVersion] " +
                ",  [Collector].[AuditStoreDBVersion] " +
                "  FROM " +
                " [Collector] ";

            using (SqlCommand command = CreateCommand(sql))
            {
                // No parameters are added because the statement contains no variables.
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
            /// Corresponds to the GETUTCDATE() column, so it carries no Collector table reference.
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
