/*
 * Returns every row of the audit store table to the caller after the client version is checked,
 * with one result column for each field of Output. Each Output field names the AuditStore column
 * it maps to.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class AuditStoreList : GatewayStoredProcedure<AuditStoreList, AuditStoreList.Input, AuditStoreList.Output, AuditStoreList.Variables>
    {
        /// <summary>
        /// Parameters:
        /// @ClientVersion  nvarchar(50)
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // There is no WHERE clause, so every store is listed, and an empty table gives an
            // empty result set. The select list comes from AllColumns rather than from written-out
            // names.
            string sqlText = Build(
                "SELECT", AllColumns,
                "FROM", typeof(AuditStore));

            using (SqlCommand command = CreateCommand(sqlText))
            {
                // Rows are streamed straight to the client through the SQL pipe; nothing is read
                // back here.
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
        }
        /// <summary>
        /// There are no input fields and no batch variables; the client version argument is used
        /// only for the check.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }
}
