/*
 * Returns, as a result set, the SIDs of agents of a given type that are currently connected. An
 * agent counts as connected when the seconds since its LastUpdateTime, measured against the
 * server's UTC time, do not exceed its own UpdateInterval. The filter is agent type alone, with no
 * collector condition, so matching agents under every collector are included.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using SqlClr = Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class ConnectedAgentList : AuditDatabaseStoredProcedure<ConnectedAgentList, ConnectedAgentList.Input, ConnectedAgentList.Output, ConnectedAgentList.Variables>
    {
        /// <summary>
        /// input parameters
        /// </summary>
        public struct Input                        // Input struct
        {
            /// <summary>
            /// AgentType arrives as a plain Int32 and is compared to the Agent.AgentType column
            /// directly.
            /// </summary>
            [InputMapping((int)Variables.AgentType)]
            public Int32 AgentType;        // @AgentType

            public Input(Int32 agentType)
            {
                this.AgentType = agentType;
            }
        }

        /// <summary>
        /// output parameters
        /// </summary>
        public struct Output                    // Output struct
        {
            [ColumnMapping(typeof(Agent), (int)Agent.AgentSid)]
            public byte[] AgentSid;        // [Agent].[AgentSid]
        }

        /// <summary>
        /// variables for output parameters
        /// </summary>
        public enum Variables                    // Colomn List Enum is optional
        {
            [Variable(Direction.Input)]
            AgentType,        // @AgentType
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Int32 agentType)
        {
            // The version check runs before the query is built or the command is created.
            CheckVersion(clientVersion);

            // command
            string Query =
                " SELECT " +
                Agent.AgentSid + " " +
                "FROM " + SqlHelper.Build(typeof(Agent)) + " " +
                "WHERE " + Agent.AgentType + " = @" + Variables.AgentType + " " +
                "AND DATEDIFF(second, " + Agent.LastUpdateTime + ", GETUTCDATE()) <= " + Agent.UpdateInterval;

            // connection
            using (SqlCommand cmd = SqlClr.StoredProcedure<ConnectedAgentList, Input, Output, Variables>.CreateCommand(Query))
            {
                // @AgentType is the only parameter. Worked example: with UpdateInterval 30, an
                // agent last updated 30 s ago passes (30 <= 30), while one updated 31 s ago is
                // left out. Rows go to the caller through ExecuteAndSend, and nothing is read
                // back.
                cmd.Parameters.AddRange(new SqlParameter[] 
                {
                    SqlClr.StoredProcedure<ConnectedAgentList, Input, Output, Variables>.InputParameter("@" + Variables.AgentType, typeof(Int32), agentType),
                }
                );

                // execute
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
    }
}
