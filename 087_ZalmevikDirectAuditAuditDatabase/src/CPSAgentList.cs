/*
 * Lists the gateway-based agents that belong to a given collector. For each one it returns
 * identity, address, update interval, timing and agent type, together with the server's current
 * UTC time. The collector SID is bound as the only parameter. The rows go straight to the caller
 * through the SQL CLR pipe. The Output struct mirrors the eight selected columns in order.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

using static Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.CPSAgentList.Variables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CPSAgentList : AuditDatabaseStoredProcedure<CPSAgentList, CPSAgentList.Input, CPSAgentList.Output, CPSAgentList.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, byte[] collectorSid)
        {
            CheckVersion(clientVersion);

            const string COMMAND_TEXT =
@" SELECT
  [Agent].[AgentSid] ,
  [Agent].[AuditMachineName] ,
  [Agent].[IPAddress] ,
  [Agent].[UpdateInterval] ,
  [Agent].[StartupTime] ,
  [Agent].[LastUpdateTime] ,
  GETUTCDATE() ,
  [Agent].[AgentType]
  " +
// 2012-06-07, bug #38335: Don't send back agents from other collectors
@" FROM
  [Agent]
  WHERE
  [Agent].[CollectorSid]  =  @CollectorSid
  AND [Agent].[IsGatewayBased] = 1";

            // Rows must match the collector SID and have IsGatewayBased = 1. AgentListV3 returns
            // the IsGatewayBased = 0 agents for the same collector, so the two lists never
            // overlap. There is no ORDER BY, so the row order is not fixed.
            using (var command = CreateCommand(COMMAND_TEXT))
            {
                command.Parameters.AddRange(new[] {
                    InputParameter("@CollectorSid", typeof(byte[]), collectorSid) });

                // The result set is sent to the caller unchanged.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping((int)Variables.CollectorSid)]
            public byte[] CollectorSid;

            public Input(byte[] collectorSid)
            {
                this.CollectorSid = collectorSid;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.AgentSid)]
            public byte[] AgentSid;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.AuditMachineName)]
            public string AuditMachineName;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.IPAddress)]
            public string IPAddress;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.UpdateInterval)]
            public int UpdateInterval;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.StartupTime)]
            public DateTime StartupTime;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.LastUpdateTime)]
            public DateTime LastUpdateTime;
            /// <summary>
            /// This value comes from the GETUTCDATE() column rather than the Agent table, so it
            /// carries no table mapping. It gives the server's UTC time for comparison with
            /// LastUpdateTime.
            /// </summary>
            [ColumnMapping]
            public DateTime CurrentTime;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.AgentType)]
            public AgentType AgentType;
        }

        /// <summary>
        /// CollectorSid is the only input. Input's InputMapping refers to it by its integer value.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            CollectorSid,
        }
    }
}
