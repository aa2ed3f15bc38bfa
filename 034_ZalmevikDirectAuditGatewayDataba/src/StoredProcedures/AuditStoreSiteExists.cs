/*
 * Reports whether any audit store other than a given one already has a site with a given name. The
 * stored procedure checks the client version and builds one IF EXISTS batch that sets an output
 * variable to 1 or 0. It binds the Input fields as parameters, runs the batch through the SQL CLR
 * pipe and reads the variable back into the exists out parameter.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreSiteExists : GatewayStoredProcedure<AuditStoreSiteExists, AuditStoreSiteExists.Input, AuditStoreSiteExists.Output, AuditStoreSiteExists.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public int ExcludeAuditStoreId;
            [InputMapping(1)]
            public string Name;

            public Input(int excludeAuditStoreId, string name)
            {
                this.ExcludeAuditStoreId = excludeAuditStoreId;
                this.Name = name;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.Bit)]
            public bool Exists;
        }

        /// <summary>
        /// Each member names a batch variable in the SQL text. The two Input entries are bound from
        /// the Input struct, and Exists is the one read back after execution.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ExcludeAuditStoreId,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Output)]
            Exists
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int excludeAuditStoreId, string name, out bool exists)
        {
            CheckVersion(clientVersion);

            // Excluding one store id checks a store against all the others. For store 5 keeping
            // its site "A", only rows of other stores named "A" make Exists 1.
            string sql = Build("IF EXISTS(SELECT", AuditStoreSite.Name, 
                                "FROM", typeof(AuditStoreSite), 
                                "WHERE", AuditStoreSite.Name, "=", Variables.Name, "AND", AuditStoreSite.AuditStoreId, "!=", Variables.ExcludeAuditStoreId, 
                                ")",
                                "SET", Variables.Exists, "=", "1",
                                "ELSE", "SET", Variables.Exists, "=", "0");
            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(excludeAuditStoreId, name)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Starts at false, so the result stays false if GetValue leaves the ref unchanged.
                exists = false;
                SqlHelper.GetValue<bool>(command, Variables.Exists, ref exists);
            }
        }
    }
}
