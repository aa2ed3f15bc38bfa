/*
 * Lists every agent that belongs to a given collector and is not gateway based, returning the full
 * status row for each: times, state, version, site, offline store sizes, disk space and monitoring
 * settings. The collector SID is the only input and is bound as a parameter. The rows are sent to
 * the caller unchanged through the SQL CLR pipe. The Output struct gives the base class one field
 * per selected column, in the same order.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

using static Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AgentListV3.Variables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AgentListV3 : AuditDatabaseStoredProcedure<AgentListV3, AgentListV3.Input, AgentListV3.Output, AgentListV3.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, byte[] collectorSid)
        {
            // The version check runs first, before the command text is used.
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
  [Agent].[State] ,
  [Agent].[StateDescription] ,
  [Agent].[AgentType] ,
  [Agent].[AgentVersion],
  [Agent].[Site],
  [Agent].[SessionOfflineStoreSize],
  [Agent].[AuditTrailOfflineStoreSize],
  [Agent].[FbSessionOfflineStoreSize],
  [Agent].[FreeDiskSpace],
  [Agent].[SessionAuditing],
  [Agent].[DeploymentType],
  [Agent].[AdvancedMonitoring],
  [Agent].[DespoolRate]
  " +
  // 2012-06-07, bug #38335: Don't send back agents from other collectors
@" FROM
  [Agent]
  WHERE
  [Agent].[CollectorSid]  =  @CollectorSid
  AND [Agent].[IsGatewayBased] = 0";

            // Only rows whose CollectorSid equals the given SID and whose IsGatewayBased is 0 are
            // returned. CPSAgentList uses the same collector filter with IsGatewayBased = 1, so
            // the two lists never share a row. The query has no ORDER BY, so callers should not
            // rely on the order of the rows.
            using (var command = CreateCommand(COMMAND_TEXT))
            {
                command.Parameters.AddRange(new[] {
                    InputParameter("@CollectorSid", typeof(byte[]), collectorSid) });

                // The result set goes directly to the caller; this method builds no rows itself.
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

        /// <summary>
        /// There are twenty fields, matching the twenty SELECT columns one for one. CurrentTime
        /// sits in seventh place, in line with the GETUTCDATE() column.
        /// </summary>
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
            /// This is filled from GETUTCDATE(), giving the server's UTC time when the query ran so
            /// it can be compared with LastUpdateTime and StartupTime.
            /// </summary>
            [ColumnMapping]
            public DateTime CurrentTime;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.State)]
            public AgentState State;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.StateDescription)]
            public string StateDescription;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.AgentType)]
            public AgentType AgentType;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.AgentVersion)]
            public string AgentVersion;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.Site)]
            public string Site;
            /// <summary>
            /// The offline store sizes, free disk space, auditing, deployment, monitoring and
            /// despool fields are nullable types. A NULL in these columns is therefore carried as
            /// null rather than turned into zero.
            /// </summary>
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.SessionOfflineStoreSize)]
            public long? SessionOfflineStoreSize;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.AuditTrailOfflineStoreSize)]
            public long? AuditTrailOfflineStoreSize;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.FbSessionOfflineStoreSize)]
            public long? FbSessionOfflineStoreSize;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.FreeDiskSpace)]
            public byte? FreeDiskSpace;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.SessionAuditing)]
            public byte? SessionAuditing;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.DeploymentType)]
            public byte? DeploymentType;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.AdvancedMonitoring)]
            public byte? AdvancedMonitoring;
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.DespoolRate)]
            public int? DespoolRate;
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
