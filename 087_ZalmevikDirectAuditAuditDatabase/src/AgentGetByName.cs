/*
 * Looks up a single agent by a name that can be either its audit machine name or its IP address,
 * and streams the matching row back to the caller through the SQL CLR pipe. The Input, Output and
 * Variables types describe to the shared base class the one parameter and the columns of the
 * returned row. The fields in Output are listed in the same order as the SELECT columns.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

using static Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AgentGetByName.Variables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AgentGetByName : AuditDatabaseStoredProcedure<AgentGetByName, AgentGetByName.Input, AgentGetByName.Output, AgentGetByName.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, string auditMachineName)
        {
            // This runs before the command is built, so the version check comes ahead of any
            // database access.
            CheckVersion(clientVersion);

            // TOP because we don't want to ever return two agents with the same computer name
            const string COMMAND_TEXT =
@" SELECT
  TOP(1) [Agent].[AgentSid] ,
  [Agent].[AuditMachineName] ,
  [Agent].[IPAddress] ,
  [Agent].[UpdateInterval] ,
  [Agent].[StartupTime] ,
  [Agent].[LastUpdateTime] ,
  GETUTCDATE() ,
  [Agent].[State] ,
  [Agent].[StateDescription] ,
  [Agent].[AgentType] ,
  [Agent].[AgentVersion] ,
  [Agent].[IsGatewayBased]
  " +
  // in the case of a collision we take the most recently contacted agent
@" FROM
  [Agent]
  WHERE
  ([Agent].[AuditMachineName]  =  @AuditMachineName OR [Agent].[IPAddress]  =  @AuditMachineName)
  ORDER BY [Agent].[LastUpdateTime] DESC";

            using (SqlCommand command = CreateCommand(COMMAND_TEXT))
            {
                command.Parameters.AddRange(new[] {
                    InputParameter("@AuditMachineName", typeof(string), auditMachineName) });

                // ExecuteAndSend runs the query and sends its result set straight to the caller,
                // so nothing is read back in this method.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping((int)Variables.AuditMachineName)]
            public string AuditMachineName;

            public Input(string auditMachineName)
            {
                this.AuditMachineName = auditMachineName;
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
            /// This field has no table mapping because its value comes from GETUTCDATE(). That lets
            /// the caller compare LastUpdateTime with the server's UTC time at the moment of the
            /// query.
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
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.IsGatewayBased)]
            public bool IsGatewayBased;
        }

        /// <summary>
        /// AuditMachineName is the only input. Input's InputMapping refers to it by its integer
        /// value.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditMachineName,
        }
    }
}
