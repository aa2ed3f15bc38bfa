/*
 * Adds one audit store row and returns the new row's identity and the number of rows inserted.
 * Input holds the caller's values and Output the two returned integers. Variables orders every SQL
 * variable, and each InputMapping or OutputMapping index equals the ordinal of the matching
 * Variables member: Id is 4 and Count is 7, which is why Input has no index 4. The procedure
 * checks the client version first, then the caller's right to manage the audit store list. It then
 * runs a single INSERT batch and reads the count, and the identity only when a row was added.
 */
using System;
using System.Data;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.190.0.0")]
    public class AuditStoreAddV4 : GatewayStoredProcedure<AuditStoreAddV4, AuditStoreAddV4.Input, AuditStoreAddV4.Output, AuditStoreAddV4.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public Guid Guid;

            [InputMapping(1)]
            public String Name;

            [InputMapping(2)]
            public Boolean TrustedAgentEnabled;

            [InputMapping(3)]
            public Boolean TrustedCollectorEnabled;

            /// <summary>
            /// Index 5 follows 3 because position 4 in Variables is the Id output.
            /// </summary>
            [InputMapping(5)]
            public Boolean IsReportingEnabled;

            [InputMapping(6)]
            public Boolean AgentSiteAffinity;

            public Input
            (
                Guid guid,
                String name,
                Boolean trustedAgentEnabled,
                Boolean trustedCollectorEnabled,
                Boolean isReportingEnabled,
                Boolean agentSiteAffinity
            )

            {
                this.Guid = guid;
                this.Name = name;
                this.TrustedAgentEnabled = trustedAgentEnabled;
                this.TrustedCollectorEnabled = trustedCollectorEnabled;
                this.IsReportingEnabled = isReportingEnabled;
                this.AgentSiteAffinity = agentSiteAffinity;
            }
        }

        public struct Output
        {
            [OutputMapping(4, SqlDbType.Int)]
            public Int32 Id;

            [OutputMapping(7, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            /// <summary>
            /// The member order gives each variable its index, so adding or moving a member shifts
            /// every later index and the mapping attributes must change with it.
            /// </summary>
            [Variable(Direction.Input)]
            Guid = 0,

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

        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Guid guid, String name, Boolean trustedAgentEnabled, Boolean trustedCollectorEnabled, Boolean isReportingEnabled, Boolean agentSiteAffinity, out Int32 id, out Int32 count)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreList)
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreAddV4 stored procedure.");
            }

            // Both out parameters must hold a value before they are passed by ref to
            // SqlHelper.GetValue, and they stay 0 when nothing is read back.
            id = 0;
            count = 0;

            // ActiveDatabaseId gets the literal 0, not a caller value. Count is set from
            // @@ROWCOUNT before Id is set, because a SET of a variable changes @@ROWCOUNT itself;
            // in the other order Count would describe that SET, not the INSERT. SCOPE_IDENTITY()
            // returns the identity made in this batch's scope.
            String command = Build
            (
                "INSERT INTO", typeof(AuditStore), "(",
                List(AuditStore.Guid, AuditStore.Name, AuditStore.TrustedAgentEnabled, AuditStore.TrustedCollectorEnabled, AuditStore.ActiveDatabaseId, AuditStore.IsReportingEnabled, AuditStore.AgentSiteAffinity),
                ")",
                "VALUES", "(",
                List(Variables.Guid, Variables.Name, Variables.TrustedAgentEnabled, Variables.TrustedCollectorEnabled, 0, Variables.IsReportingEnabled, Variables.AgentSiteAffinity),
                ")",
                "SET", Variables.Count, "=@@ROWCOUNT", "SET", Variables.Id, "=SCOPE_IDENTITY()"
            );

            using (var sqlCommand = CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(new Input(guid, name, trustedAgentEnabled, trustedCollectorEnabled, isReportingEnabled, agentSiteAffinity)), Variables.Name, AuditStore.Name));

                // ExecuteAndSend runs the batch on the caller's connection, and the output
                // parameter values can only be read after it returns.
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                SqlHelper.GetValue(sqlCommand, Variables.Count, ref count);

                // Id is read only after a successful insert; with a count of 0 the caller gets id
                // 0.
                if (count > 0)
                {
                    SqlHelper.GetValue(sqlCommand, Variables.Id, ref id);
                }
            }
        }
    }
}
