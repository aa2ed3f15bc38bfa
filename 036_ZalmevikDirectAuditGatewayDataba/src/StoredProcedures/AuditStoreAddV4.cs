/*
 * Inserts one row into the AuditStore table, with its reporting flag and agent site affinity, from
 * a SQL CLR stored procedure and returns the new identity and the inserted row count. The client
 * version is checked and the permission to manage the audit store list is tested first. Only then
 * is the INSERT composed from AuditStore columns and Variables members and run through the SQL
 * context pipe. The output variables are read from the command after that. Input, Output and
 * Variables together lay out the procedure's parameters for the base class.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;

    public class AuditStoreAddV4 : GatewayStoredProcedure<AuditStoreAddV4, AuditStoreAddV4.Input, AuditStoreAddV4.Output, AuditStoreAddV4.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled, bool isReportingEnabled,
            bool agentSiteAffinity, out int id, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreList)
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreAddV4 stored procedure.");
            }

            // With both outputs at 0 up front, a call that inserts nothing reports id 0 and count
            // 0.
            id = 0;
            count = 0;
            // The column list and value list must line up by position: ActiveDatabaseId takes the
            // literal 0 in fifth place, followed by IsReportingEnabled and AgentSiteAffinity.
            // Count is set before Id because @@ROWCOUNT reflects only the most recent statement.
            var sql = Build(
                "INSERT INTO", typeof(Tables.AuditStore),
                "(", List(Tables.AuditStore.Guid, Tables.AuditStore.Name, Tables.AuditStore.TrustedAgentEnabled, Tables.AuditStore.TrustedCollectorEnabled,
                        Tables.AuditStore.ActiveDatabaseId, Tables.AuditStore.IsReportingEnabled, Tables.AuditStore.AgentSiteAffinity), ")",
                "VALUES",
                "(", List(Variables.Guid, Variables.Name, Variables.TrustedAgentEnabled, Variables.TrustedCollectorEnabled, 0, Variables.IsReportingEnabled,
                    Variables.AgentSiteAffinity), ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()"
                );
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(guid, name, trustedAgentEnabled, trustedCollectorEnabled, isReportingEnabled,
                    agentSiteAffinity)).DefineReferenceTableColumn(Variables.Name, Tables.AuditStore.Name));
                
                // Output values exist only after the batch has run.
                SqlContext.Pipe.ExecuteAndSend(command);
                command.GetValue(Variables.Count, ref count);
                // SCOPE_IDENTITY() is NULL when nothing was inserted, so Id is read only for a
                // positive count. One inserted row gives count 1 and the new identity, while zero
                // rows leave id at 0.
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
            /// <summary>
            /// Input indices skip 4 because they follow the Variables ordinals, where Id holds 4:
            /// IsReportingEnabled is 5 and AgentSiteAffinity 6.
            /// </summary>
            [InputMapping(index: 5)]
            public bool IsReportingEnabled;
            [InputMapping(index: 6)]
            public bool AgentSiteAffinity;
            
            public Input(Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled, bool isReportingEnabled,
                bool agentSiteAffinity)
            {
                Guid = guid;
                Name = name;
                TrustedAgentEnabled = trustedAgentEnabled;
                TrustedCollectorEnabled = trustedCollectorEnabled;
                IsReportingEnabled = isReportingEnabled;
                AgentSiteAffinity = agentSiteAffinity;
            }
        }

        public struct Output
        {
            [OutputMapping(index: 4, dataType: SqlDbType.Int)]
            public int Id;
            /// <summary>
            /// Count is the last Variables member, ordinal 7, so its index changes whenever a
            /// member is inserted before it.
            /// </summary>
            [OutputMapping(index: 7, dataType: SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Member order sets the mapping indices in Input and Output, so reordering here means
        /// renumbering those.
        /// </summary>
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
            [Variable(Direction.Input)]
            IsReportingEnabled,
            [Variable(Direction.Input)]
            AgentSiteAffinity,
            [Variable(Direction.Output)]
            Count
        }
    }
}
