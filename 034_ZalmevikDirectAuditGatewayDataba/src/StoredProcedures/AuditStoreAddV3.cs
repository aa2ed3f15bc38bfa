/*
 * Inserts one audit store row, including its reporting flag, and returns the new identity and the
 * inserted row count through out parameters. The Variables enum declares every SQL variable and
 * its direction, and Input and Output attach struct fields to those variables by position. The
 * stored procedure checks the client version and the right to manage the audit store list, builds
 * one INSERT batch, runs it through the pipe and reads Count and, when a row was added, Id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Add new audit store.
    /// </summary>
    public class AuditStoreAddV3 : GatewayStoredProcedure<AuditStoreAddV3, AuditStoreAddV3.Input, AuditStoreAddV3.Output, AuditStoreAddV3.Variables>
    {
        /// <summary>
        /// IsReportingEnabled is at position 5, between Id and Count, so Id stays at 4 and Count
        /// moves to 6; the mapping numbers below follow these positions.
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
            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// InputMapping jumps from 3 to 5 because position 4 is the output Id; each number must
        /// match the position of the Variables member with the same name.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid Guid;
            [InputMapping(1)]
            public string Name;
            [InputMapping(2)]
            public bool TrustedAgentEnabled;
            [InputMapping(3)]
            public bool TrustedCollectorEnabled;
            [InputMapping(5)]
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

        /// <summary>
        /// Id maps to position 4 and Count to position 6, both read back as SQL int.
        /// </summary>
        public struct Output
        {
            [OutputMapping(4, SqlDbType.Int)]
            public int Id;
            [OutputMapping(6, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Add new audit store.
        /// </summary>
        /// <param name="clientVersion">Client version.</param>
        /// <param name="guid">Unique id of audit store.</param>
        /// <param name="name">Name of audit store.</param>
        /// <param name="trustedAgentEnabled">Whether audit data from trusted agent is allowed.</param>
        /// <param name="trustedCollectorEnabled">Whether audit data from trusted collector is allowed.</param>
        /// <param name="isReportingEnabled">Whether this auditstore is allowing reporting.</param>
        /// <param name="id" type="System.Int32">Id of new audit store.</param>
        /// <param name="count" type="System.Int32">0 if audit store with given unique id is already existing.</param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled, bool isReportingEnabled, out int id, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreList)
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreAddV3 stored procedure.");
            }

            // Both out parameters start at 0, so a batch that inserts nothing leaves id at 0.
            id = count = 0;

            // 1. Insert new audit store
            var sql = Build(
                "INSERT INTO", typeof(Tables.AuditStore), "(", List(Tables.AuditStore.Guid, Tables.AuditStore.Name, Tables.AuditStore.TrustedAgentEnabled, Tables.AuditStore.TrustedCollectorEnabled, Tables.AuditStore.ActiveDatabaseId, Tables.AuditStore.IsReportingEnabled), ")",
                "VALUES",
                "(", List(Variables.Guid, Variables.Name, Variables.TrustedAgentEnabled, Variables.TrustedCollectorEnabled, 0, Variables.IsReportingEnabled), ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()");
            // Count is set from @@ROWCOUNT before SCOPE_IDENTITY is assigned, because the first
            // SET resets @@ROWCOUNT. ActiveDatabaseId is always inserted as the literal 0, and
            // IsReportingEnabled is the sixth column, paired with the sixth value.
            using (var command = CreateCommand(sql))
            {
                // The parameter set built from Input has its Name entry tied to the
                // AuditStore.Name column by DefineReferenceTableColumn before it is added to the
                // command.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(new Input(guid, name, trustedAgentEnabled, trustedCollectorEnabled, isReportingEnabled)), Variables.Name, Tables.AuditStore.Name));
                // The batch runs through the SQL CLR pipe, which passes any results back to the
                // caller; output variables can be read from the command afterwards.
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
                // The identity is read only for a positive Count; otherwise id keeps its initial
                // 0.
                if (count > 0)
                {
                    SqlHelper.GetValue(command, Variables.Id, ref id);
                }
            }
        }
    }
}
