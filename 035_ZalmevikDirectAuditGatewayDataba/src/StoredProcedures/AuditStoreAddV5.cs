/*
 * Adds one audit store row, including a one-byte system type affinity, and returns the new
 * identity and the inserted row count. Input carries the seven caller values and Output the
 * identity and count. Each mapping index is the ordinal of the matching Variables member, so the
 * two outputs sit at 4 and 8 and Input jumps from 3 to 5. The call first checks the client
 * version, then the caller's right to manage the audit store list. It then runs one INSERT batch
 * and reads the count, and the identity only if a row went in.
 */
using System;
using System.Data;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreAddV5 : GatewayStoredProcedure<AuditStoreAddV5, AuditStoreAddV5.Input, AuditStoreAddV5.Output, AuditStoreAddV5.Variables>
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

            [InputMapping(5)]
            public Boolean IsReportingEnabled;

            [InputMapping(6)]
            public Boolean AgentSiteAffinity;

            /// <summary>
            /// SystemTypeAffinity takes index 7, which pushes the Count output to 8.
            /// </summary>
            [InputMapping(7)]
            public Byte SystemTypeAffinity;

            public Input
            (
                Guid guid,
                String name,
                Boolean trustedAgentEnabled,
                Boolean trustedCollectorEnabled,
                Boolean isReportingEnabled,
                Boolean agentSiteAffinity,
                Byte systemTypeAffinity
            )

            {
                this.Guid = guid;
                this.Name = name;
                this.TrustedAgentEnabled = trustedAgentEnabled;
                this.TrustedCollectorEnabled = trustedCollectorEnabled;
                this.IsReportingEnabled = isReportingEnabled;
                this.AgentSiteAffinity = agentSiteAffinity;
                this.SystemTypeAffinity = systemTypeAffinity;
            }
        }

        public struct Output
        {
            [OutputMapping(4, SqlDbType.Int)]
            public Int32 Id;

            [OutputMapping(8, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// The order of these members fixes every variable index used by the InputMapping and
        /// OutputMapping attributes above, so they must be kept in step.
        /// </summary>
        public enum Variables
        {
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

            [Variable(Direction.Input)]
            SystemTypeAffinity,

            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Guid guid, String name, Boolean trustedAgentEnabled, Boolean trustedCollectorEnabled, Boolean isReportingEnabled, Boolean agentSiteAffinity, Byte systemTypeAffinity, out Int32 id, out Int32 count)
        {
            CheckVersion(clientVersion);

            if (!CanManageAuditStoreList)
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreAddV5 stored procedure.");
            }

            // The out values must be assigned before they are passed by ref to SqlHelper.GetValue.
            // They remain 0 if nothing is read.
            id = 0;
            count = 0;

            // The column list and value list are matched by position. ActiveDatabaseId always gets
            // 0 and SystemTypeAffinity comes last in both lists. @@ROWCOUNT is captured into Count
            // before Id is set, since setting a variable overwrites @@ROWCOUNT.
            String command = Build
            (
                "INSERT INTO", typeof(AuditStore), "(",
                List(AuditStore.Guid, AuditStore.Name, AuditStore.TrustedAgentEnabled, AuditStore.TrustedCollectorEnabled, AuditStore.ActiveDatabaseId, AuditStore.IsReportingEnabled, AuditStore.AgentSiteAffinity, AuditStore.SystemTypeAffinity),
                ")",
                "VALUES", "(",
                List(Variables.Guid, Variables.Name, Variables.TrustedAgentEnabled, Variables.TrustedCollectorEnabled, 0, Variables.IsReportingEnabled, Variables.AgentSiteAffinity,Variables.SystemTypeAffinity),
                ")",
                "SET", Variables.Count, "=@@ROWCOUNT", "SET", Variables.Id, "=SCOPE_IDENTITY()"
            );

            using (var sqlCommand = CreateCommand(command))
            {
                // The Input struct is built with the same argument order as its constructor, with
                // systemTypeAffinity last.
                sqlCommand.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(new Input(guid, name, trustedAgentEnabled, trustedCollectorEnabled, isReportingEnabled, agentSiteAffinity,systemTypeAffinity)), Variables.Name, AuditStore.Name));

                // Output parameters hold their values only after this call has run the batch.
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                SqlHelper.GetValue(sqlCommand, Variables.Count, ref count);

                // When count is 0, for example because the insert affected no row, id stays 0.
                if (count > 0)
                {
                    SqlHelper.GetValue(sqlCommand, Variables.Id, ref id);
                }
            }
        }
    }
}
