/*
 * Fetches an audit store by id with its guid, name, trusted agent and collector flags, active
 * database id and reporting flag, and reports how many rows matched. A single SELECT assigns the
 * columns to output variables and then captures @@ROWCOUNT; CheckVersion runs before anything is
 * built. The out parameters are reset first and are overwritten only when the count is positive.
 * AuditStoreNameUpdate calls this procedure through ExecuteNonQuery to read a store's current name
 * before renaming it.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using System;
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System.Security.Principal;

    public class AuditStoreGetByIdV3 : GatewayStoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>
    {
        // Input
        public struct Input
        {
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
            /// <summary>
            /// Id is the only input variable; every other member is assigned inside the batch and
            /// read from the command after execution.
            /// </summary>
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
            IsReportingEnabled,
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

            /// <summary>
            /// The Output ordinals run 1 to 7 in the same order as the out parameters after id, so
            /// IsReportingEnabled at 6 moves Count to 7.
            /// </summary>
            [OutputMapping(6, SqlDbType.Bit)]
            public bool IsReportingEnabled;

            [OutputMapping(7, SqlDbType.Int)]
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
            out bool isReportingEnabled,
            out Int32 count)
        {
            GatewayStoredProcedure<AuditStoreGetByIdV3, Input, Output, Variables>.CheckVersion(clientVersion);

            // These assignments satisfy the C# rule that out parameters are assigned on every
            // normal return, and they are the results for an id with no row.
            count = 0;
            guid = Guid.Empty;
            name = string.Empty;
            trustedAgentEnabled = false;
            trustedCollectorEnabled = false;
            activeDatabaseId = 0;
            isReportingEnabled = false;

            // The SET after the SELECT copies @@ROWCOUNT while it still describes that SELECT.
            // Inserting another statement between them would make Count describe that statement
            // instead.
            var commandText = AuditStoreGetByIdV3.Build(
                // Select
                "SELECT",
                List(
                    ToSql(Variables.Guid, "=", AuditStore.Guid),
                    ToSql(Variables.Name, "=", AuditStore.Name),
                    ToSql(Variables.TrustedAgentEnabled, "=", AuditStore.TrustedAgentEnabled),
                    ToSql(Variables.TrustedCollectorEnabled, "=", AuditStore.TrustedCollectorEnabled),
                    ToSql(Variables.ActiveDatabaseId, "=", AuditStore.ActiveDatabaseId),
                    ToSql(Variables.IsReportingEnabled, "=", AuditStore.IsReportingEnabled)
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

                // Values of the output variables exist only once this call has executed the batch.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                SqlHelper.GetValue(cmd, Variables.Count, ref count);

                // When the SELECT matched nothing, the variables were never assigned. Reading them
                // is skipped, so for example id 99 with no row yields Guid.Empty, an empty name,
                // three false flags and 0.
                if (count > 0)
                {
                    SqlHelper.GetValue(cmd, Variables.Guid, ref guid);
                    SqlHelper.GetValue(cmd, Variables.Name, ref name);
                    SqlHelper.GetValue(cmd, Variables.TrustedAgentEnabled, ref trustedAgentEnabled);
                    SqlHelper.GetValue(cmd, Variables.TrustedCollectorEnabled, ref trustedCollectorEnabled);
                    SqlHelper.GetValue(cmd, Variables.ActiveDatabaseId, ref activeDatabaseId);
                    SqlHelper.GetValue(cmd, Variables.IsReportingEnabled, ref isReportingEnabled);
                }
            }
        }
    }
}
