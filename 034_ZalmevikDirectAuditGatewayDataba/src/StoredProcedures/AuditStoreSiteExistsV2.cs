/*
 * Reports whether a site name is already used by another audit store with compatible system type
 * affinity. The stored procedure builds a T-SQL IF EXISTS statement from table columns and
 * variable placeholders. It binds the Input values as parameters and runs the statement through
 * SqlContext.Pipe. It then reads the Exists output back into the out argument. No audit store
 * connection string is looked up; the query runs against the gateway's own AuditStore and
 * AuditStoreSite tables.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    using System.Data;
    using System.Security.Principal;
    using System.Data.SqlClient;
    using Microsoft.SqlServer.Server;

    /// <summary>
    /// Checks if a site name exists although excluding the specified audit store.
    /// </summary>
    public class AuditStoreSiteExistsV2
        : GatewayStoredProcedure<AuditStoreSiteExistsV2, AuditStoreSiteExistsV2.Input, AuditStoreSiteExistsV2.Output, AuditStoreSiteExistsV2.Variables>
    {
        /// <summary>
        /// Checks if a site name exists although excluding the specified audit store.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int excludeAuditStoreId, string name, byte systemTypeAffinity, out bool exists)
        {
            CheckVersion(clientVersion);

            // Affinities match when they are equal or when either one is 0, so 0 acts as a
            // wildcard. For example, a request with affinity 2 matches stores with affinity 2 or 0
            // but not 1. Sites belonging to excludeAuditStoreId are left out, so a store's own
            // sites never count as a clash.
            string commandText = StoredProcedure<AuditStoreSiteExistsV2, Input, Output, Variables>.Build(
                "IF EXISTS(SELECT", AuditStoreSite.Name, 
                "FROM", typeof(AuditStoreSite), 
                "INNER JOIN", typeof(AuditStore),
                "ON", AuditStore.Id, "=", AuditStoreSite.AuditStoreId, 
                "AND", "(", AuditStore.SystemTypeAffinity, "=", Variables.SystemTypeAffinity, "OR", Variables.SystemTypeAffinity, "=", "0", "OR", AuditStore.SystemTypeAffinity, "=", "0", ")",
                "WHERE", AuditStoreSite.Name, "=", Variables.Name,
                "AND", AuditStoreSite.AuditStoreId, "!=", Variables.ExcludeAuditStoreId, ")",
                "SET", Variables.Exists, "=", "1",
                "ELSE", "SET", Variables.Exists, "=", "0"
                );
            // Unlike the audit store procedures, no SqlConnection is opened here; the command is
            // sent through SqlContext.Pipe.
            using (SqlCommand command = StoredProcedure<AuditStoreSiteExistsV2, Input, Output, Variables>.CreateCommand(commandText))
            {
                // The three input values go in at mapping positions 0 to 2.
                command.Parameters.AddRange(StoredProcedure<AuditStoreSiteExistsV2, Input, Output, Variables>.Parameters(new Input(excludeAuditStoreId, name, systemTypeAffinity)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // An out parameter must be assigned before it can be passed by ref, so false is
                // the starting value handed to GetValue.
                exists = false;
                SqlHelper.GetValue<bool>(command, Variables.Exists, ref exists); // Read the value of exists from the output parameter
            }
        }

        /// <summary>Input</summary>
        public struct Input
        {
            [InputMapping(0)]
            public int ExcludeAuditStoreId;
            [InputMapping(1)]
            public string Name;
            [InputMapping(2)]
            public byte SystemTypeAffinity;
			 
            /// <summary>Constructor</summary>
            public Input(int excludeAuditStoreId, string name, byte systemTypeAffinity)
            {
                this.ExcludeAuditStoreId = excludeAuditStoreId;
                this.Name = name;
                this.SystemTypeAffinity = systemTypeAffinity;
            }
        }
        
        /// <summary>Output</summary>
        public struct Output
        {
            /// <summary>
            /// Position 3 comes right after the three inputs, matching the place of Exists in
            /// Variables.
            /// </summary>
            [OutputMapping(3, SqlDbType.Bit)]
            public bool Exists;
        }

        /// <summary>Local variables</summary>
        public enum Variables
        {
            /// <summary>
            /// This order matches the mapping positions 0 to 3.
            /// </summary>
            [Variable(Direction.Input)]  ExcludeAuditStoreId,
            [Variable(Direction.Input)]  Name,
            [Variable(Direction.Input)]  SystemTypeAffinity,
            [Variable(Direction.Output)] Exists,
        }
    }
}
