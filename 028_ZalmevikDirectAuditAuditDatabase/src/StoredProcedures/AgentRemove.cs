/*
 * Deletes the Agent row that matches both a given agent SID and a given collector SID, and reports
 * through an output count how many rows the delete removed. StoredProcedure checks the client
 * version and runs a DELETE followed by SET @Count = @@ROWCOUNT as one batch. It then reads @Count
 * back from the command after the pipe executes the batch. Because both SIDs must match, an agent
 * registered under a different collector is left untouched and the count comes back as 0.
 */
using System;
using System.Data;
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
    /// A stored procedure to remove an Agent
    /// </summary>
    public class AgentRemove : AuditDatabaseStoredProcedure<AgentRemove, AgentRemove.Input, AgentRemove.Output, AgentRemove.Variables>
    {
        /// <summary>
        /// input parameters
        /// </summary>
        public struct Input                        // Input struct
        {
            /// <summary>
            /// Both SIDs are byte arrays, and the DELETE requires both to match, so a correct agent
            /// SID paired with the wrong collector SID removes nothing.
            /// </summary>
            [InputMapping((int)Variables.AgentSid)]
            public byte[] AgentSid;            // @AgentSid			
            [InputMapping((int)Variables.CollectorSid)]
            public byte[] CollectorSid;        // @CollectorSid			

            /// <summary>
            /// 
            /// </summary>
            /// <param name="agentSid"></param>
            /// <param name="collectorSid"></param>
            public Input(byte[] agentSid, byte[] collectorSid)
            {
                this.AgentSid = agentSid;
                this.CollectorSid = collectorSid;
            }
        }

        /// <summary>
        /// output parameters.
        /// </summary>
        public struct Output                    // Output struct
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public Int32 Count;            // Affected rows
        }

        /// <summary>
        /// variables.
        /// </summary>
        public enum Variables                    // Colomn List Enum is optional
        {
            [Variable(Direction.Input)]
            AgentSid,            // @AgentSid			
            [Variable(Direction.Input)]
            CollectorSid,        // @CollectorSid			
            [Variable(Direction.Output)]
            Count,                // @Count
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientVersion"></param>
        /// <param name="agentSid"></param>
        /// <param name="collectorSid"></param>
        /// <param name="count"></param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, byte[] agentSid, byte[] collectorSid, out Int32 count)
        {
            CheckVersion(clientVersion);

            // command
            string Query =
                " DELETE " +
                " FROM  " + SqlHelper.Build(typeof(Agent)) + " " +
                " WHERE " + Agent.AgentSid + " = @" + Variables.AgentSid +
                " AND " + Agent.CollectorSid + " = @" + Variables.CollectorSid +

                // Get number of affected rows
                ";SET  @" + Variables.Count +
                " =@@ROWCOUNT ";

            // connection
            using (SqlCommand cmd = SqlClr.StoredProcedure<AgentRemove, Input, Output, Variables>.CreateCommand(Query))
            {
                // @Count is declared as an Int output so the SET in the batch can write to it. The
                // two SID inputs bind to the placeholders in the DELETE's WHERE clause.
                cmd.Parameters.AddRange(new SqlParameter[] 
		        {
		            SqlClr.StoredProcedure<AgentRemove, Input, Output, Variables>.InputParameter("@" + Variables.AgentSid, typeof(byte[]), agentSid),
		            SqlClr.StoredProcedure<AgentRemove, Input, Output, Variables>.InputParameter("@" + Variables.CollectorSid, typeof(byte[]), collectorSid),
		            SqlClr.StoredProcedure<AgentRemove, Input, Output, Variables>.OutputParameter("@" + Variables.Count, SqlDbType.Int, 0)
		        }
                );

                // execute
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // fetching the results
                count = default(Int32);
                // count is assigned a default just above so it can be passed by ref. The value
                // read here is valid only because the SET follows the DELETE with no statement in
                // between. @@ROWCOUNT reflects only the statement just before it, so inserting
                // another statement there would change the reported number.
                SqlHelper.GetValue<Int32>(cmd, Variables.Count, ref count);
                
            }
        }
    }
}
