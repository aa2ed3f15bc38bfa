namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Common.SqlClr;
    using System.Security.Principal;
    using System.Data.SqlClient;
    using Microsoft.SqlServer.Server;
    using System;

    /// <summary>
    /// Represents a stored procedure to list Audit Store sites.
    /// </summary>
    public class AuditStoreSiteList : GatewayStoredProcedure<AuditStoreSiteList, AuditStoreSiteList.Input, AuditStoreSiteList.Output, AuditStoreSiteList.Variables>
    {
        /// <summary>
        /// Returns the names of the Audit Store sites of the given type.
        /// </summary>
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, int type)
        {
            // Listing checks only the client version and applies no per-store rights check.
            CheckVersion(clientVersion);

            // Both filters are parameters, so a store or type with no matching sites returns an
            // empty result set rather than an error.
            var sql = Build(new object[]
                             {
                                 "SELECT", Tables.AuditStoreSite.Name,
                                 "FROM", typeof(Tables.AuditStoreSite),
                                 "WHERE", Tables.AuditStoreSite.AuditStoreId, "=", Variables.AuditStoreId,
                                 "AND", Tables.AuditStoreSite.Type, "=", Variables.Type
                             });

            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, type)));
                // The rows go straight back to the caller through the pipe; this procedure has no
                // output parameters or count.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Represents input parameters for this stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Represents Audit Store ID.
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreId;

            /// <summary>
            /// Represents Audit Store site type.
            /// </summary>
            [InputMapping(1)]
            public int Type;

            /// <summary>
            /// Inits the Input struct with the given values.
            /// </summary>
            public Input(int auditStoreId, int type)
            {
                AuditStoreId = auditStoreId;
                Type = type;
            }
        }
        
        /// <summary>
        /// Represents output parameters for this stored procedure.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Represents Name column.
            /// </summary>
            [ColumnMapping(typeof(Tables.AuditStoreSite), 1)]
            public string Name;
        }

        /// <summary>
        /// Represents variables used in this stored procedure.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// The order of these members matches the Input fields, store ID first and then type.
            /// </summary>
            [Common.SqlClr.Variable(Direction.Input)]
            AuditStoreId,

            [Common.SqlClr.Variable(Direction.Input)]
            Type
        }
    }
}
