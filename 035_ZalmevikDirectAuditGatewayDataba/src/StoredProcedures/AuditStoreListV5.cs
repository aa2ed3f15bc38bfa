/*
 * Lists every audit store with its reporting flag, its agent site affinity and its system type
 * affinity, after the client version check. The query is a fixed string that names each column in
 * the same order as the Output fields. It adds one column to the AuditStoreListV4 query.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class AuditStoreListV5 : GatewayStoredProcedure<AuditStoreListV5, AuditStoreListV5.Input, AuditStoreListV5.Output, AuditStoreListV5.Variables>
    {
        /// <summary>
        /// Parameters:
        /// @ClientVersion  nvarchar(50)
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // Because the column names are literal text, a column that is added or renamed must be
            // changed here and in Output at the same time. The query has no filter, so all stores
            // are returned.
            string sqlText = 
                " SELECT " +
                " [AuditStore].[Id], " +
                " [AuditStore].[Guid], " +
                " [AuditStore].[Name], " +
                " [AuditStore].[TrustedAgentEnabled], " +
                " [AuditStore].[TrustedCollectorEnabled], " +
                " [AuditStore].[ActiveDatabaseId], " +
                " [AuditStore].[IsReportingEnabled], " +
                " [AuditStore].[AgentSiteAffinity], " +
                " [AuditStore].[SystemTypeAffinity] " + 
                " FROM " +
                " [AuditStore] ";

            // The command is sent through the pipe without parameters, and no result is read back
            // in this method.
            using (SqlCommand command = CreateCommand(sqlText))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(AuditStore), (int)AuditStore.Id)]
            public int Id;

            [ColumnMapping(typeof(AuditStore), (int)AuditStore.Guid)]
            public Guid Guid;

            [ColumnMapping(typeof(AuditStore), (int)AuditStore.Name)]
            public string Name;

            [ColumnMapping(typeof(AuditStore), (int)AuditStore.TrustedAgentEnabled)]
            public bool TrustedAgentEnabled;

            [ColumnMapping(typeof(AuditStore), (int)AuditStore.TrustedCollectorEnabled)]
            public bool TrustedCollectorEnabled;

            [ColumnMapping(typeof(AuditStore), (int)AuditStore.ActiveDatabaseId)]
            public int ActiveDatabaseId;

            [ColumnMapping(typeof(AuditStore), (int)AuditStore.IsReportingEnabled)]
            public bool IsReportingEnabled;

            [ColumnMapping(typeof(AuditStore), (int)AuditStore.AgentSiteAffinity)]
            public bool AgentSiteAffinity;

            /// <summary>
            /// SystemTypeAffinity is the column added over AuditStoreListV4. It is typed as
            /// AffinityType rather than bool, so its values are read as that type's members.
            /// </summary>
            [ColumnMapping(typeof(AuditStore), (int)AuditStore.SystemTypeAffinity)]
            public AffinityType SystemTypeAffinity;
        }
        /// <summary>
        /// The client version is the only argument, so there are no input fields or batch
        /// variables.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }
}
