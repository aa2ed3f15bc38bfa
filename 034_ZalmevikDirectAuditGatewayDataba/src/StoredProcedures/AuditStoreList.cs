/*
 * Returns every audit store row to the caller as a result set. After the client version check, the
 * procedure builds a plain SELECT of AllColumns from the AuditStore table and streams the result
 * through the SQL CLR pipe. The query has no filter, and the method makes no permission check of
 * its own. Output describes a returned row as AuditStore columns 0 to 5.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Data.SqlClient;
    using System.Security.Authentication;
    using System.Security.Principal;

    /// <summary>
    /// <para>Stored procedure for AuditStoreList.</para>
    /// <para>This stored procedure lists all audit stores.</para>
    /// </summary>
    public partial class AuditStoreList : GatewayStoredProcedure<AuditStoreList, AuditStoreList.Input, AuditStoreList.Output, AuditStoreList.Variables>
    {
        /// <summary>
        /// This stored procedure lists all audit stores.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // With no WHERE clause, an empty table yields an empty result set rather than an
            // error.
            string sql = Build("SELECT", AllColumns, "FROM", typeof(AuditStore));

            using (SqlCommand command = CreateCommand(sql))
            {
                // ExecuteAndSend sends the rows straight to the client, so no data comes back to
                // the C# method.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Represents the return columns.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// ColumnMapping indices are column positions in AuditStore, and AuditStoreListV3
            /// extends the same numbering with position 6.
            /// </summary>
            [ColumnMapping(typeof(AuditStore), 0)]
            public Int32 Id;
            [ColumnMapping(typeof(AuditStore), 1)]
            public Guid Guid;
            [ColumnMapping(typeof(AuditStore), 2)]
            public String Name;
            [ColumnMapping(typeof(AuditStore), 3)]
            public Boolean TrustedAgentEnabled;
            [ColumnMapping(typeof(AuditStore), 4)]
            public Boolean TrustedCollectorEnabled;
            [ColumnMapping(typeof(AuditStore), 5)]
            public Int32 ActiveDatabaseId;
        }
    }
}
