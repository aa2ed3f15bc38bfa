/*
 * Inserts one row into the AuditStore table, including its reporting flag, from a SQL CLR stored
 * procedure and returns the new identity and the inserted row count. The client version is checked
 * and the permission to manage the audit store list is tested before any SQL is built. The INSERT
 * is composed from AuditStore columns and Variables members and run through the SQL context pipe.
 * The output variables are then read from the command. Input, Output and Variables describe the
 * parameter layout to the base class.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;

    public class AuditStoreAddV3 : GatewayStoredProcedure<AuditStoreAddV3, AuditStoreAddV3.Input, AuditStoreAddV3.Output, AuditStoreAddV3.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled, bool isReportingEnabled,
            out int id, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreList)
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreAddV3 stored procedure.");
            }

            // Starting both outputs at 0 means a call that inserts nothing reports id 0 and count
            // 0.
            id = 0;
            count = 0;
            // Columns and values pair up by position: the literal 0 for ActiveDatabaseId is fifth
            // in both lists, and IsReportingEnabled follows it. Count is set straight after the
            // INSERT, because @@ROWCOUNT reflects only the latest statement and the SET for Id
            // would replace it.
            var sql = Build(
                "INSERT INTO", typeof(Tables.AuditStore),
                "(", List(Tables.AuditStore.Guid, Tables.AuditStore.Name, Tables.AuditStore.TrustedAgentEnabled, Tables.AuditStore.TrustedCollectorEnabled,
                        Tables.AuditStore.ActiveDatabaseId, Tables.AuditStore.IsReportingEnabled), ")",
                "VALUES",
                "(", List(Variables.Guid, Variables.Name, Variables.TrustedAgentEnabled, Variables.TrustedCollectorEnabled, 0, Variables.IsReportingEnabled), ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()"
                );
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(guid, name, trustedAgentEnabled, trustedCollectorEnabled, isReportingEnabled)).DefineReferenceTableColumn(Variables.Name, Tables.AuditStore.Name));
                
                // Output variables can be read only once the command has run.
                SqlContext.Pipe.ExecuteAndSend(command);
                command.GetValue(Variables.Count, ref count);
                // With no inserted row SCOPE_IDENTITY() is NULL, so Id is fetched only for count
                // above 0. For example, count 1 gives the new identity, and count 0 leaves id at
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
            /// Index 5 rather than 4, because the indices follow the Variables ordinals, and there
            /// Id takes ordinal 4 ahead of IsReportingEnabled.
            /// </summary>
            [InputMapping(index: 5)]
            public bool IsReportingEnabled;
            
            public Input(Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled, bool isReportingEnabled)
            {
                Guid = guid;
                Name = name;
                TrustedAgentEnabled = trustedAgentEnabled;
                TrustedCollectorEnabled = trustedCollectorEnabled;
                IsReportingEnabled = isReportingEnabled;
            }
        }

        public struct Output
        {
            [OutputMapping(index: 4, dataType: SqlDbType.Int)]
            public int Id;
            /// <summary>
            /// Count is the last Variables member, ordinal 6.
            /// </summary>
            [OutputMapping(index: 6, dataType: SqlDbType.Int)]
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
            [Variable(Direction.Input)]
            IsReportingEnabled,
            [Variable(Direction.Output)]
            Count
        }
    }
}
