/*
 * Looks up one audit store row by its integer id and returns its guid, name, two trusted flags and
 * active database id through out parameters, along with a count of matched rows. After
 * CheckVersion, one batch is built, run on the SQL CLR pipe, and read back from the command. In
 * that batch a SELECT assigns the columns to output variables and then stores @@ROWCOUNT. The out
 * values keep their defaults when no row matches.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using System;
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System.Security.Principal;

    public class AuditStoreGetById : GatewayStoredProcedure<AuditStoreGetById, AuditStoreGetById.Input, AuditStoreGetById.Output, AuditStoreGetById.Variables>
    {
        // Input
        public struct Input
        {
            /// <summary>
            /// Ordinal 0 lines up with the id argument. The Output ordinals 1 to 6 follow the out
            /// parameters in order, from guid through count.
            /// </summary>
            [InputMapping(0)]
            public int Id;

            public Input(
                int id)
            {
                this.Id = id;
            }
        }

        // Variables
        public enum Variables
        {
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            Id,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)]
            Guid,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)]
            Name,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)]
            TrustedAgentEnabled,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)]
            TrustedCollectorEnabled,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)]
            ActiveDatabaseId,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)]
            Count,
        }

        // Output
        public struct Output
        {
            [OutputMapping(1, SqlDbType.UniqueIdentifier)]
            public Guid Guid;

            [OutputMapping(2, SqlDbType.NVarChar, 64)]
            public string Name;

            [OutputMapping(3, SqlDbType.Bit)]
            public bool TrustedAgentEnabled;

            [OutputMapping(4, SqlDbType.Bit)]
            public bool TrustedCollectorEnabled;

            [OutputMapping(5, SqlDbType.Int)]
            public Int32 ActiveDatabaseId;

            [OutputMapping(6, SqlDbType.Int)]
            public Int32 Count;
        }

        // StoredProcedure
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static new void StoredProcedure(
            string clientVersion,
            Int32 id,
            out Guid guid,
            out string name,
            out bool trustedAgentEnabled,
            out bool trustedCollectorEnabled,
            out Int32 activeDatabaseId,
            out Int32 count)
        {
            GatewayStoredProcedure<AuditStoreGetById, Input, Output, Variables>.CheckVersion(clientVersion);

            // C# requires every out parameter to be assigned before a normal return. These
            // defaults are also what a caller gets for an unknown id: Guid.Empty, an empty name,
            // false, false and 0.
            count = 0;
            guid = Guid.Empty;
            name = string.Empty;
            trustedAgentEnabled = false;
            trustedCollectorEnabled = false;
            activeDatabaseId = 0;

            // A SQL Server SELECT that assigns variables and finds no row leaves them unchanged,
            // so only the row count shows whether a row was found. The SET must directly follow
            // the SELECT because @@ROWCOUNT reflects just the preceding statement.
            var commandText = AuditStoreGetById.Build(
                // Select
                "SELECT",
                List(
                    ToSql(Variables.Guid, "=", AuditStore.Guid),
                    ToSql(Variables.Name, "=", AuditStore.Name),
                    ToSql(Variables.TrustedAgentEnabled, "=", AuditStore.TrustedAgentEnabled),
                    ToSql(Variables.TrustedCollectorEnabled, "=", AuditStore.TrustedCollectorEnabled),
                    ToSql(Variables.ActiveDatabaseId, "=", AuditStore.ActiveDatabaseId)
                ),
                // From
                "FROM",
                typeof(AuditStore),
                // Where
                "WHERE",
                AuditStore.Id,
                "=",
                Variables.Id,
                // Get Rows Affected
                "SET",
                Variables.Count,
                "=@@ROWCOUNT");

            using (var cmd = CreateCommand(commandText))
            {
                cmd.Parameters.AddRange(Parameters(new Input(id)));

                // The output variables hold values only after the batch has run, so every GetValue
                // call must come after this line.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                SqlHelper.GetValue(cmd, Variables.Count, ref count);

                // With count 0 nothing was assigned, so the defaults set above are returned
                // instead of values read from the command.
                if (count > 0)
                {
                    SqlHelper.GetValue(cmd, Variables.Guid, ref guid);
                    SqlHelper.GetValue(cmd, Variables.Name, ref name);
                    SqlHelper.GetValue(cmd, Variables.TrustedAgentEnabled, ref trustedAgentEnabled);
                    SqlHelper.GetValue(cmd, Variables.TrustedCollectorEnabled, ref trustedCollectorEnabled);
                    SqlHelper.GetValue(cmd, Variables.ActiveDatabaseId, ref activeDatabaseId);
                }
            }
        }
    }
}
