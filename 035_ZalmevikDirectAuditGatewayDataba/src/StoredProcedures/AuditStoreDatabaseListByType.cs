using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// Stored procedure for listing the audit store databases managed by the gateway
    /// with given type.
    /// </summary>
    [Obsolete]
    public class AuditStoreDatabaseListByType
        : GatewayStoredProcedure<AuditStoreDatabaseListByType, AuditStoreDatabaseListByType.Input, AuditStoreDatabaseListByType.Output, AuditStoreDatabaseListByType.Variables>
    {
        /// <summary>
        /// Connect to the Gateway database and return the list of audit store databases managed by the gateway.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, int type)
        {
            CheckVersion(clientVersion);

            // For type 2 no statement runs and no result set is sent at all, so callers must cope
            // with receiving nothing rather than an empty set.
            if (type != 2)
            {
                // Type is used only in the filter and is not among the selected columns, which
                // matches Output having no Type field.
                string sql = Build("SELECT", List(
                    AuditStoreDatabase.Id, AuditStoreDatabase.AuditStoreId,
                    AuditStoreDatabase.Guid, AuditStoreDatabase.Name,
                    AuditStoreDatabase.Server, AuditStoreDatabase.Database), "FROM", typeof(AuditStoreDatabase), "WHERE", AuditStoreDatabase.AuditStoreId, "=", Variables.AuditStoreId, "AND", AuditStoreDatabase.Type, "=", Variables.Type);

                using (SqlCommand command = CreateCommand(sql))
                {
                    // Both values are sent as parameters, ordered as in Variables: AuditStoreId at
                    // 0 and Type at 1.
                    command.Parameters.AddRange(Parameters(new Input(auditStoreId, type)));
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
        }

        /// <summary>
        /// Input parameters for stored procedure AuditStoreDatabaseListByType
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Id of the Audit Store database
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreId;

            /// <summary>
            /// Id of the database type
            /// </summary>
            [InputMapping(1)]
            public int Type;

            /// <summary>
            /// Input parameters for stored procedure AuditStoreDatabaseListByType
            /// </summary>
            public Input(int auditStoreId, int type)
            {
                AuditStoreId = auditStoreId;
                Type = type;
            }
        }

        /// <summary>
        ///  Outputs for stored procedure AuditStoreDatabaseListByType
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

            /// <summary>
            /// Maps to Type parameter
            /// </summary>
            [Variable(Direction.Input)]
            Type = 1,
        };
    }
}
