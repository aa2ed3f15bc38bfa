/*
 * Inserts one row into the AuditStore table from a SQL CLR stored procedure and returns the new
 * row's identity and the number of rows inserted. The client version is checked and the caller's
 * right to manage the audit store list is tested before any SQL is built. An INSERT is then
 * composed from AuditStore columns and Variables members and run through the SQL context pipe. The
 * two output variables are read back from the command afterwards. Input, Output and Variables give
 * the base class the procedure's parameter layout.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;

    public class AuditStoreAdd : GatewayStoredProcedure<AuditStoreAdd, AuditStoreAdd.Input, AuditStoreAdd.Output, AuditStoreAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled, out int id, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreList)
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreAdd stored procedure.");
            }

            // Both outputs start at 0, so a call that inserts nothing returns id 0 and count 0.
            id = 0;
            count = 0;
            // @@ROWCOUNT reflects only the latest statement, so Count is captured right after the
            // INSERT and before the SET for Id. ActiveDatabaseId gets the literal 0 for every new
            // row, and it sits fifth in both lists so the values line up with the columns.
            var sql = Build(
                "INSERT INTO", typeof(Tables.AuditStore),
                "(", List(Tables.AuditStore.Guid, Tables.AuditStore.Name, Tables.AuditStore.TrustedAgentEnabled, Tables.AuditStore.TrustedCollectorEnabled,
                        Tables.AuditStore.ActiveDatabaseId), ")",
                "VALUES",
                "(", List(Variables.Guid, Variables.Name, Variables.TrustedAgentEnabled, Variables.TrustedCollectorEnabled, 0), ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()"
                );
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(guid, name, trustedAgentEnabled, trustedCollectorEnabled)).DefineReferenceTableColumn(Variables.Name, Tables.AuditStore.Name));
                
                // The output variables are read only after the batch has run here.
                SqlContext.Pipe.ExecuteAndSend(command);
                command.GetValue(Variables.Count, ref count);
                // Id is read only when a row went in, because with no insert SCOPE_IDENTITY()
                // yields NULL; id then keeps its 0. For one inserted row, count is 1 and id is the
                // new identity.
                if (count > 0)
                {
                    command.GetValue(Variables.Id, ref id);
                }
            }
        }

        public struct Input
        {
            [InputMapping(index: 0)]
            public Guid Guid;
            [InputMapping(index: 1)]
            public string Name;
            [InputMapping(index: 2)]
            public bool TrustedAgentEnabled;
            [InputMapping(index: 3)]
            public bool TrustedCollectorEnabled;

            public Input(Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled)
            {
                Guid = guid;
                Name = name;
                TrustedAgentEnabled = trustedAgentEnabled;
                TrustedCollectorEnabled = trustedCollectorEnabled;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Indices match the ordinal of the same member in Variables: Id is fifth (4) and Count
            /// sixth (5).
            /// </summary>
            [OutputMapping(index: 4, dataType: SqlDbType.Int)]
            public int Id;
            [OutputMapping(index: 5, dataType: SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Guid,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Input)]
            TrustedAgentEnabled,
            [Variable(Direction.Input)]
            TrustedCollectorEnabled,
            [Variable(Direction.Output)]
            Id,
            [Variable(Direction.Output)]
            Count
        }
    }
}
