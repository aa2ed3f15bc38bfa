/*
 * Lists every audit store for the caller after the client version check, in the same way as
 * AuditStoreList but with the reporting flag as an extra result column.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class AuditStoreListV3 : GatewayStoredProcedure<AuditStoreListV3, AuditStoreListV3.Input, AuditStoreListV3.Output, AuditStoreListV3.Variables>
    {
        /// <summary>
        /// Parameters:
        /// @ClientVersion  nvarchar(50)
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // The select list comes from AllColumns, and there is no filter, so all stores are
            // returned, and an empty table yields an empty result set.
            string sqlText = Build(
                "SELECT", AllColumns,
                "FROM", typeof(AuditStore));

            using (SqlCommand command = CreateCommand(sqlText))
            {
                // Results are sent directly to the client through the pipe, with no processing in
                // this method.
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

            /// <summary>
            /// This is the one column this list adds over AuditStoreList; the other six fields map
            /// to the same AuditStore columns as before.
            /// </summary>
            [ColumnMapping(typeof(AuditStore), (int)AuditStore.IsReportingEnabled)]
            public bool IsReportingEnabled;
        }
        /// <summary>
        /// Only the client version is passed in, so there are no input fields and no variables to
        /// bind.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }
}
