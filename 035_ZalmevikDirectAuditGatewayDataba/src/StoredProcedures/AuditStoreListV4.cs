/*
 * Lists every audit store along with its reporting and agent site affinity flags, after the client
 * version check. The type is marked obsolete. Unlike the earlier lists, the query is a fixed
 * string that names each column.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.190.0.0")]
    public partial class AuditStoreListV4 : GatewayStoredProcedure<AuditStoreListV4, AuditStoreListV4.Input, AuditStoreListV4.Output, AuditStoreListV4.Variables>
    {
        /// <summary>
        /// Parameters:
        /// @ClientVersion  nvarchar(50)
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // The columns are written out by hand, so when a column is added or renamed, this text
            // and the Output fields have to be changed together. The names here do not follow
            // changes to the table mapping.
            string sqlText = 
                " SELECT " +
                " [AuditStore].[Id], " +
                " [AuditStore].[Guid], " +
                " [AuditStore].[Name], " +
                " [AuditStore].[TrustedAgentEnabled], " +
                " [AuditStore].[TrustedCollectorEnabled], " +
                " [AuditStore].[ActiveDatabaseId], " +
                " [AuditStore].[IsReportingEnabled], " +
                " [AuditStore].[AgentSiteAffinity] " +  
                " FROM " +
                " [AuditStore] ";

            // The command carries no parameters and no filter, so every store row goes back to the
            // client.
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

            /// <summary>
            /// AgentSiteAffinity is the column added over AuditStoreListV3, and it is read as a
            /// bool.
            /// </summary>
            [ColumnMapping(typeof(AuditStore), (int)AuditStore.AgentSiteAffinity)]
            public bool AgentSiteAffinity;
        }
        /// <summary>
        /// There are no input fields or variables, because the procedure takes only the client
        /// version.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }
}
