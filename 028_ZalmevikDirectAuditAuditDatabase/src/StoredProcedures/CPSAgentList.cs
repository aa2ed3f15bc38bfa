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
    public class CPSAgentList : AuditDatabaseStoredProcedure<CPSAgentList, CPSAgentList.Input, CPSAgentList.Output, CPSAgentList.Variables>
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

            [ColumnMapping]
            public DateTime CurrentTime;            // GETUTCDATE()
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
            // Output field order must match this SELECT list; unlike AgentList, it has no State or
            // StateDescription columns.
            CheckVersion(clientVersion);

            // command
            string Query =
                " SELECT " +
                Agent.AgentSid + ", " +
                Agent.AuditMachineName + ", " +  // Primary key, Agent Name
                Agent.IPAddress + ", " +        // the agent IP address
                Agent.UpdateInterval + ", " +  // predefined update interval(in seconds)
                Agent.StartupTime + ", " +        // Agent Startup time(UTC)
                Agent.LastUpdateTime + ", " +     // When was the last update (UTC)
                "GETUTCDATE()" + ", " +            // Current Time on Server
                Agent.AgentType + " " +          // Agent Type.
                "FROM " + SqlHelper.Build(typeof(Agent)) + " " +
                "WHERE " + Agent.CollectorSid + " = @" + Variables.CollectorSid + " " +
                "AND " + Agent.IsGatewayBased + " = 1";

            // connection
            using (SqlCommand cmd = SqlClr.StoredProcedure<CPSAgentList, Input, Output, Variables>.CreateCommand(Query))
            {
                cmd.Parameters.AddRange(new SqlParameter[] 
		        {
		            SqlClr.StoredProcedure<CPSAgentList, Input, Output, Variables>.InputParameter("@" + Variables.CollectorSid, typeof(byte[]), collectorSid)
		        }
                );

                #region CLR

                SqlContext.Pipe.ExecuteAndSend(cmd);

                #endregion
            }
        }
    }
}
