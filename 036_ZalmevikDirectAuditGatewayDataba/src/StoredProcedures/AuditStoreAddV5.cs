/*
 * Inserts one row into the AuditStore table, with reporting, agent site and system type affinity
 * settings, from a SQL CLR stored procedure and returns the new identity and the inserted row
 * count. The client version is checked and the permission to manage the audit store list is tested
 * before any SQL is built. The INSERT is composed from AuditStore columns and Variables members
 * and run through the SQL context pipe. Then the output variables are read from the command.
 * Input, Output and Variables describe the parameter layout to the base class.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;

    public class AuditStoreAddV5 : GatewayStoredProcedure<AuditStoreAddV5, AuditStoreAddV5.Input, AuditStoreAddV5.Output, AuditStoreAddV5.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled, bool isReportingEnabled,
            bool agentSiteAffinity, byte systemTypeAffinity, out int id, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreList)
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreAddV5 stored procedure.");
            }

            // Both outputs start at 0, which is what a call that inserts nothing returns.
            id = 0;
            count = 0;
            // Columns and values pair up by position: the literal 0 for ActiveDatabaseId is fifth
            // in both lists, and the three later settings follow it in the same order. @@ROWCOUNT
            // reflects only the most recent statement, so Count is captured before the SET for Id.
            var sql = Build(
                "INSERT INTO", typeof(Tables.AuditStore),
                "(", List(Tables.AuditStore.Guid, Tables.AuditStore.Name, Tables.AuditStore.TrustedAgentEnabled, Tables.AuditStore.TrustedCollectorEnabled,
                        Tables.AuditStore.ActiveDatabaseId, Tables.AuditStore.IsReportingEnabled, Tables.AuditStore.AgentSiteAffinity, Tables.AuditStore.SystemTypeAffinity), ")",
                "VALUES",
                "(", List(Variables.Guid, Variables.Name, Variables.TrustedAgentEnabled, Variables.TrustedCollectorEnabled, 0, Variables.IsReportingEnabled,
                    Variables.AgentSiteAffinity, Variables.SystemTypeAffinity), ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()"
                );
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(guid, name, trustedAgentEnabled, trustedCollectorEnabled, isReportingEnabled,
                    agentSiteAffinity, systemTypeAffinity)).DefineReferenceTableColumn(Variables.Name, Tables.AuditStore.Name));
                
                // Output variables hold values only after the batch has run.
                SqlContext.Pipe.ExecuteAndSend(command);
                command.GetValue(Variables.Count, ref count);
                // With no inserted row SCOPE_IDENTITY() is NULL, so Id is read only for a positive
                // count. For example, count 1 returns the new identity, and count 0 leaves id at
                // 0.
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
            /// Indices follow the Variables ordinals rather than the method's parameter order, so 4
            /// is left to Id and these run 5, 6 and 7.
            /// </summary>
            [InputMapping(index: 5)]
            public bool IsReportingEnabled;
            [InputMapping(index: 6)]
            public bool AgentSiteAffinity;
            [InputMapping(index: 7)]
            public byte SystemTypeAffinity;
            
            public Input(Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled, bool isReportingEnabled,
                bool agentSiteAffinity, byte systemTypeAffinity)
            {
                Guid = guid;
                Name = name;
                TrustedAgentEnabled = trustedAgentEnabled;
                TrustedCollectorEnabled = trustedCollectorEnabled;
                IsReportingEnabled = isReportingEnabled;
                AgentSiteAffinity = agentSiteAffinity;
                SystemTypeAffinity = systemTypeAffinity;
            }
        }

        public struct Output
        {
            [OutputMapping(index: 4, dataType: SqlDbType.Int)]
            public int Id;
            /// <summary>
            /// Count is the ninth and last Variables member, so its index is 8.
            /// </summary>
            [OutputMapping(index: 8, dataType: SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Member order sets the mapping indices in Input and Output, and Count is kept last.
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
            [Variable(Direction.Input)]
            SystemTypeAffinity,
            [Variable(Direction.Output)]
            Count
        }
    }
}
