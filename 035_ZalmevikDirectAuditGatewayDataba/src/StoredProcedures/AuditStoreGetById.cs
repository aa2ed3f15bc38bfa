/*
 * Looks up one audit store by its integer Id and returns its guid, name, two trust flags, active
 * database id and a match count through out parameters. Input carries the Id at index 0, and
 * Output's indices 1 to 6 follow the Variables order. The SELECT copies columns into output
 * variables instead of sending rows, and @@ROWCOUNT is then stored in Count. The stored values are
 * read back only when Count is above zero. Only the client version is checked before the query
 * runs.
 */
using System;
using System.Data;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreGetById : GatewayStoredProcedure<AuditStoreGetById, AuditStoreGetById.Input, AuditStoreGetById.Output, AuditStoreGetById.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public Int32 Id;

            public Input(Int32 id)
            {
                this.Id = id;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.UniqueIdentifier)]
            public Guid Guid;

            /// <summary>
            /// The name variable is declared as NVarChar with a length of 64.
            /// </summary>
            [OutputMapping(2, SqlDbType.NVarChar, 64)]
            public String Name;

            [OutputMapping(3, SqlDbType.Bit)]
            public Boolean TrustedAgentEnabled;

            [OutputMapping(4, SqlDbType.Bit)]
            public Boolean TrustedCollectorEnabled;

            [OutputMapping(5, SqlDbType.Int)]
            public Int32 ActiveDatabaseId;

            [OutputMapping(6, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id = 0,

            [Variable(Direction.Output)]
            Guid,

            [Variable(Direction.Output)]
            Name,

            [Variable(Direction.Output)]
            TrustedAgentEnabled,

            [Variable(Direction.Output)]
            TrustedCollectorEnabled,

            [Variable(Direction.Output)]
            ActiveDatabaseId,

            [Variable(Direction.Output)]
            Count
        }
        
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Int32 id, out Guid guid, out String name, out Boolean trustedAgentEnabled, out Boolean trustedCollectorEnabled, out Int32 activeDatabaseId, out Int32 count)
        {
            CheckVersion(clientVersion);
            // Every out parameter gets a default first. This satisfies C# before the ref calls
            // below and is what the caller sees when no row matches.
            count = 0;
            guid = Guid.Empty;
            name = String.Empty;
            trustedAgentEnabled = false;
            trustedCollectorEnabled = false;
            activeDatabaseId = 0;

            // A SELECT that assigns to variables returns no result set and leaves the variables
            // untouched when no row has the Id. Count is taken right after, so it reflects the
            // SELECT.
            String command = Build
            (
                "SELECT",
                List
                (
                    ToSql(Variables.Guid, "=", AuditStore.Guid),
                    ToSql(Variables.Name, "=", AuditStore.Name),
                    ToSql(Variables.TrustedAgentEnabled, "=", AuditStore.TrustedAgentEnabled),
                    ToSql(Variables.TrustedCollectorEnabled, "=", AuditStore.TrustedCollectorEnabled),
                    ToSql(Variables.ActiveDatabaseId, "=", AuditStore.ActiveDatabaseId)
                ),
                "FROM", typeof(AuditStore),
                "WHERE", AuditStore.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT"
            );

            using (var sqlCommand = CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(Parameters(new Input(id)));
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                SqlHelper.GetValue(sqlCommand, Variables.Count, ref count);

                // For an Id with no row, count is 0 and the caller gets Guid.Empty, an empty name,
                // false, false and 0.
                if (count > 0)
                {
                    SqlHelper.GetValue(sqlCommand, Variables.Guid, ref guid);
                    SqlHelper.GetValue(sqlCommand, Variables.Name, ref name);
                    SqlHelper.GetValue(sqlCommand, Variables.TrustedAgentEnabled, ref trustedAgentEnabled);
                    SqlHelper.GetValue(sqlCommand, Variables.TrustedCollectorEnabled, ref trustedCollectorEnabled);
                    SqlHelper.GetValue(sqlCommand, Variables.ActiveDatabaseId, ref activeDatabaseId);
                }
            }
        }
    }
}
