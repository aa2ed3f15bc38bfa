namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// Stored procedure for listing the audit store databased managed by the gateway.
    /// </summary>
    public class AuditStoreDatabaseList
        : GatewayStoredProcedure<AuditStoreDatabaseList, AuditStoreDatabaseList.Input, AuditStoreDatabaseList.Output, AuditStoreDatabaseList.Variables>
    {
        /// <summary>
        /// Connect to the Gateway database and return the list of audit store databased managed by the gateway.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId)
        {
            // The version check runs before any query so a mismatched client gets no data.
            CheckVersion(clientVersion);

            // The id is passed as a parameter rather than concatenated, so the value cannot change
            // the statement text.
            string sql = Build(
                "SELECT", AllColumns, "FROM", typeof(AuditStoreDatabase), "WHERE", AuditStoreDatabase.AuditStoreId, "=", Variables.AuditStoreId);

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId)));
                // Rows go straight to the client pipe; an unknown store id gives an empty result
                // set, not an error.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Input parameters for stored procedure AuditStoreDatabaseList
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Id of the Audit Store database
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreId;

            /// <summary>
            /// Input parameters for stored procedure AuditStoreDatabaseList
            /// </summary>
            public Input(int auditStoreId)
            {
                AuditStoreId = auditStoreId;
            }
        }

        /// <summary>
        /// Outputs for stored procedure AuditStoreDatabaseList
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

        /// <summary>
        /// Enumeration values mapping variable names used to reference the parameters
        /// in the underlying query
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Maps to AuditStoreId parameter
            /// </summary>
            [Variable(Direction.Input)]
            AuditStoreId = 0,
        };
    }
}
