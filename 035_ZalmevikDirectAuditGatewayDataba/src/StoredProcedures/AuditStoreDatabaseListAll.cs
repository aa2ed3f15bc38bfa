namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using System.Data.SqlClient;
    using System;

    /// <summary>
    /// List all the audit databases managed on a gateway.
    /// </summary>
    public class AuditStoreDatabaseListAll :
        GatewayStoredProcedure<AuditStoreDatabaseListAll, AuditStoreDatabaseListAll.Input, AuditStoreDatabaseListAll.Output, AuditStoreDatabaseListAll.Variables>
    {
        /// <summary>
        /// Connect to the Gateway database and return all the audit store databases managed by the gateway.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            // The version check runs before any query so a mismatched client gets no data.
            CheckVersion(clientVersion);


            // Despite the name, only rows with Type 1 are returned, and the column list is written
            // out by hand rather than built from the table mapping.
            string sql = (" SELECT " +
                          " [AuditStoreDatabase].[Id]" +
                          ", [AuditStoreDatabase].[AuditStoreId]" +
                          ", [AuditStoreDatabase].[Guid]" +
                          ", [AuditStoreDatabase].[Name]" +
                          ", [AuditStoreDatabase].[Server]" +
                          ", [AuditStoreDatabase].[Database]" +
                          ", [AuditStoreDatabase].[Type] " +
                          " FROM " +
                          " [AuditStoreDatabase] WHERE [Type] = 1");

            // No parameters are needed because the filter is fixed in the statement text.
            using (SqlCommand command = CreateCommand(sql))
            {
                // An empty table gives an empty result set, not an error.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        ///  Outputs for stored procedure AuditStoreDatabaseListAll
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Database primary key
            /// </summary>
            [ColumnMapping(typeof(AuditStoreDatabase), 0)]
            public int Id;

            /// <summary>
            /// Audit store database id
            /// </summary>
            [ColumnMapping(typeof(AuditStoreDatabase), 1)]
            public int AuditStoreId;

            /// <summary>
            /// Database Guid
            /// </summary>
            [ColumnMapping(typeof(AuditStoreDatabase), 2)]
            public Guid Guid;

            /// <summary>
            /// Diplay name for the database
            /// </summary>
            [ColumnMapping(typeof(AuditStoreDatabase), 3)]
            public string Name;

            /// <summary>
            /// Database server
            /// </summary>
            [ColumnMapping(typeof(AuditStoreDatabase), 4)]
            public string Server;

            /// <summary>
            /// Database name
            /// </summary>
            [ColumnMapping(typeof(AuditStoreDatabase), 5)]
            public string Database;

            /// <summary>
            /// Database type
            /// </summary>
            [ColumnMapping(typeof(AuditStoreDatabase), 7)]
            public int Type;
        }
    }
}
