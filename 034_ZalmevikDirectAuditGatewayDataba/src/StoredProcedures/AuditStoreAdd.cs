/*
 * Inserts one audit store row from inside the server and returns the new identity and the inserted
 * row count through out parameters. The Variables enum names each SQL variable the batch uses and
 * marks its direction, while Input and Output bind struct fields to those variables by their
 * position. The stored procedure checks the client version and the caller's right to manage the
 * audit store list, then builds, runs and reads back a single batch.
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
    [Obsolete("19.45.0.0")]
    public class AuditStoreAdd : GatewayStoredProcedure<AuditStoreAdd, AuditStoreAdd.Input, AuditStoreAdd.Output, AuditStoreAdd.Variables>
    {
        /// <summary>
        /// Members are numbered by position: Guid 0, Name 1, TrustedAgentEnabled 2,
        /// TrustedCollectorEnabled 3, Id 4, Count 5; the mapping numbers in Input and Output refer
        /// to these positions.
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
            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// Carries the four input values; each InputMapping number equals the position of the
        /// Variables member with the same name.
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
            public Input(Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled)
            {
                Guid = guid;
                Name = name;
                TrustedAgentEnabled = trustedAgentEnabled;
                TrustedCollectorEnabled = trustedCollectorEnabled;
            }
        }

        /// <summary>
        /// Receives the two output variables at positions 4 and 5, both read as SQL int.
        /// </summary>
        public struct Output
        {
            [OutputMapping(4, SqlDbType.Int)]
            public int Id;
            [OutputMapping(5, SqlDbType.Int)]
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
        /// <param name="id" type="System.Int32">Id of new audit store.</param>
        /// <param name="count" type="System.Int32">0 if audit store with given unique id is already existing.</param>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled, out int id, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreList)
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreAdd stored procedure.");
            }

            // The out parameters get a value before any SQL runs, so id stays 0 when no row is
            // inserted.
            id = count = 0;

            // 1. Insert new audit store
            var sql = Build(
                "INSERT INTO", typeof(Tables.AuditStore), "(", List(Tables.AuditStore.Guid, Tables.AuditStore.Name, Tables.AuditStore.TrustedAgentEnabled, Tables.AuditStore.TrustedCollectorEnabled, Tables.AuditStore.ActiveDatabaseId), ")",
                "VALUES",
                "(", List(Variables.Guid, Variables.Name, Variables.TrustedAgentEnabled, Variables.TrustedCollectorEnabled, 0), ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()");
            // The batch copies @@ROWCOUNT into Count before the second SET, because a SET
            // statement resets @@ROWCOUNT. ActiveDatabaseId is written as the literal 0, not as a
            // parameter. SCOPE_IDENTITY returns the identity generated by this INSERT in the same
            // scope.
            using (var command = CreateCommand(sql))
            {
                // The Name parameter is passed through DefineReferenceTableColumn together with
                // the AuditStore.Name column before the whole parameter set is added.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(new Input(guid, name, trustedAgentEnabled, trustedCollectorEnabled)), Variables.Name, Tables.AuditStore.Name));
                // ExecuteAndSend runs the batch and sends any results to the calling client; after
                // that the output variables can be read from the command.
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
                // Id is read only when Count shows that a row was inserted; with Count 0, id keeps
                // the 0 set earlier.
                if (count > 0)
                {
                    SqlHelper.GetValue(command, Variables.Id, ref id);
                }
            }
        }
    }
}
