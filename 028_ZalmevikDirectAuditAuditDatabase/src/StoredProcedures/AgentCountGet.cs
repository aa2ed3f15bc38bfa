/*
 * Counts, for one collector, how many registered agents are currently connected and how many are
 * disconnected, and returns both counts through output parameters. StoredProcedure checks the
 * client version first. It then builds one batch of two SELECT statements over the Agent table,
 * binds the collector SID once for both, and runs the batch through the SQL CLR pipe. Finally it
 * reads the two integer outputs back from the command. An agent counts as connected when the
 * seconds since its LastUpdateTime, measured against the server's current UTC time, are no more
 * than its own UpdateInterval. Otherwise it counts as disconnected.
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
    /// A stored procedure to count number of registered connected agents.
    /// </summary>
    public class AgentCountGet : AuditDatabaseStoredProcedure<AgentCountGet, AgentCountGet.Input, AgentCountGet.Output, AgentCountGet.Variables>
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
        /// output parameters.
        /// </summary>
        public struct Output                    // Output struct
        {
            /// <summary>
            /// ConnectedCount and DisconnectedCount match the two Int output variables that the
            /// batch assigns, and their enum members below carry the Output direction to agree with
            /// them.
            /// </summary>
            [OutputMapping((int)Variables.ConnectedCount, SqlDbType.Int)]
            public Int32 ConnectedCount;            // @ConnectedCount

            [OutputMapping((int)Variables.DisconnectedCount, SqlDbType.Int)]
            public Int32 DisconnectedCount;            // @DisconnectedCount
        }

        /// <summary>
        /// variables used.
        /// </summary>
        public enum Variables                    // Colomn List Enum is optional
        {
            [Variable(Direction.Input)]
            CollectorSid,        // @CollectorSid

            [Variable(Direction.Output)]
            ConnectedCount,        // @ConnectedCount

            [Variable(Direction.Output)]
            DisconnectedCount,        // @DisconnectedCount
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientVersion"></param>
        /// <param name="collectorSid"></param>
        /// <param name="connectedCount"></param>
        /// <param name="disconnectedCount"></param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, byte[] collectorSid, out Int32 connectedCount, out Int32 disconnectedCount)
        {
            // The version check runs before any query text is built or any command is created.
            CheckVersion(clientVersion);

            // command
            string Query =
                " SELECT " +
                SqlClr.StoredProcedure<AgentCountGet, Input, Output, Variables>.Variable(Variables.ConnectedCount) + " = COUNT(" + Agent.AuditMachineName + ") " + " " +
                "FROM " + SqlHelper.Build(typeof(Agent)) + " " +
                "WHERE " + Agent.CollectorSid+ " = @" + Variables.CollectorSid + " " +
                "AND DATEDIFF(second, " + Agent.LastUpdateTime + ", GETUTCDATE()) <= " + Agent.UpdateInterval +
                " SELECT " +
                SqlClr.StoredProcedure<AgentCountGet, Input, Output, Variables>.Variable(Variables.DisconnectedCount) + " = COUNT(" + Agent.AuditMachineName + ") " + " " +
                "FROM " + SqlHelper.Build(typeof(Agent)) + " " +
                "WHERE " + Agent.CollectorSid + " = @" + Variables.CollectorSid + " " +
                "AND DATEDIFF(second, " + Agent.LastUpdateTime + ", GETUTCDATE()) > " + Agent.UpdateInterval;

            // connection
            using (SqlCommand cmd = SqlClr.StoredProcedure<AgentCountGet, Input, Output, Variables>.CreateCommand(Query))
            {
                // The one @CollectorSid input serves both SELECT statements. Each parameter name
                // is "@" plus the enum member name, the same form the query text uses. Worked
                // example: with UpdateInterval 60, an agent last updated 45 s ago gives DATEDIFF
                // 45 <= 60 and is counted as connected. One updated 61 s ago gives 61 > 60 and is
                // counted as disconnected. Exactly 60 still counts as connected.
                cmd.Parameters.AddRange(new SqlParameter[] 
                {
                    SqlClr.StoredProcedure<AgentCountGet, Input, Output, Variables>.InputParameter("@" + Variables.CollectorSid, typeof(byte[]), collectorSid),
		            SqlClr.StoredProcedure<AgentCountGet, Input, Output, Variables>.OutputParameter("@" + Variables.ConnectedCount, SqlDbType.Int, 0),
                    SqlClr.StoredProcedure<AgentCountGet, Input, Output, Variables>.OutputParameter("@" + Variables.DisconnectedCount, SqlDbType.Int, 0)
		        }
                );

                // execute
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // fetching the results
                connectedCount = default(Int32);
                // connectedCount is set to its default just above because C# requires a variable
                // passed by ref to be definitely assigned. Both counts are read only after
                // ExecuteAndSend has run the whole batch.
                SqlHelper.GetValue<Int32>(cmd, Variables.ConnectedCount, ref connectedCount);

                disconnectedCount = default(Int32);
                // The two SELECTs use <= and > on the same difference, so their conditions are
                // complementary for any agent whose difference is not null.
                SqlHelper.GetValue<Int32>(cmd, Variables.DisconnectedCount, ref disconnectedCount);
                
            }
        }
    }
}
