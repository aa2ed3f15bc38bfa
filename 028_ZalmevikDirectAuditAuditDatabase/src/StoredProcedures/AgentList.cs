using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using SqlClr = Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;


namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// A stored procedure to optain a record list from table Agent, Only for CLR Integration.
    /// </summary>
    public class AgentList : AuditDatabaseStoredProcedure<AgentList, AgentList.Input, AgentList.Output, AgentList.Variables>
    {
        /// <summary>
        /// input parameters
        /// </summary>
        public struct Input                        // Input struct
        {
            [InputMapping((int)Variables.CollectorSid)]
            public byte[] CollectorSid;        // @CollectorSid

            /// <summary>
            /// 
            /// </summary>
            /// <param name="collectorSid"></param>
            public Input(byte[] collectorSid)
            {
                this.CollectorSid = collectorSid;
            }
        }

        /// <summary>
        /// output parameters
        /// </summary>
        public struct Output                    // Output struct
        {
            [ColumnMapping(typeof(Agent), (int)Agent.AgentSid)]
            public byte[] AgentSid;        // [Agent].[AgentSid]

            [ColumnMapping(typeof(Agent), (int)Agent.AuditMachineName)]
            public string AuditMachineName;    // [Agent].[AuditMachineName] 

            [ColumnMapping(typeof(Agent), (int)Agent.IPAddress)]
            public string IPAddress;    // [Agent].[IPAddress] 

            [ColumnMapping(typeof(Agent), (int)Agent.UpdateInterval)]
            public Int32 UpdateInterval;        // [Agent].[UpdateInterval] 

            [ColumnMapping(typeof(Agent), (int)Agent.StartupTime)]
            public DateTime StartupTime;        // [Agent].[StartupTime] 

            [ColumnMapping(typeof(Agent), (int)Agent.LastUpdateTime)]
            public DateTime LastUpdateTime;        // [Agent].[LastUpdateTime] 

            /// <summary>
            /// ColumnMapping with no table binds to the computed GETUTCDATE() column, so its place
            /// in the SELECT list must match this field's order.
            /// </summary>
            [ColumnMapping]
            public DateTime CurrentTime;            // GETUTCDATE()
            [ColumnMapping(typeof(Agent), (int)Agent.State)]
            public AgentState State;        // [Agent].[State] 
            [ColumnMapping(typeof(Agent), (int)Agent.StateDescription)]
            public String StateDescription; // [Agent].[StateDescription]
            [ColumnMapping(typeof(Agent), (int)Agent.AgentType)]
            public AgentType AgentType;        // [Agent].[AgentType] 
        }

        /// <summary>
        /// variables for output parameters
        /// </summary>
        public enum Variables                    // Colomn List Enum is optional
        {
            [Variable(Direction.Input)]
            CollectorSid,        // @CollectorSid
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientVersion"></param>
        /// <param name="collectorSid"></param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, byte[] collectorSid)
        {
            // Checks the client version before any query runs.
            CheckVersion(clientVersion);

            // command
            string Query = SqlClr.StoredProcedure<AgentList, Input, Output, Variables>.Build(
                "SELECT", SqlClr.StoredProcedure<AgentList, Input, Output, Variables>.List(
                    Agent.AgentSid,
                    Agent.AuditMachineName,  // Primary key, Agent Name
                    Agent.IPAddress,        // the agent IP address
                    Agent.UpdateInterval,  // predefined update interval(in seconds)
                    Agent.StartupTime,        // Agent Startup time(UTC)
                    Agent.LastUpdateTime,     // When was the last update (UTC)
                    "GETUTCDATE()",            // Current Time on Server
                    Agent.State,            // Agent State
                    Agent.StateDescription,    // Agent case reason, if any
                    Agent.AgentType            // Agent Type.       
                ),
                "FROM", typeof(Agent),
                "WHERE", Agent.CollectorSid, "=", Variables.CollectorSid,
                "AND", Agent.IsGatewayBased, "=", 0
            );

            // connection
            using (SqlCommand cmd = SqlClr.StoredProcedure<AgentList, Input, Output, Variables>.CreateCommand(Query))
            {
                cmd.Parameters.AddRange(SqlClr.StoredProcedure<AgentList, Input, Output, Variables>.Parameters(new Input(collectorSid)));

                #region CLR

                // Rows go straight to the caller through the pipe; nothing is returned to managed
                // code.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                #endregion
            }
        }
    }
}
