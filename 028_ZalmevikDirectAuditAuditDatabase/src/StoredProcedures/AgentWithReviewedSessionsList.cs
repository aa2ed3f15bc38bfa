/*
 * Sends to the caller, as a result set, the SID of each agent that has at least one Session row
 * with at least one matching SessionDetail row. It takes no inputs beyond the client version. The
 * query's rows go straight through the SQL CLR pipe without being read back.
 */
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
    /// A stored procedure to list the agents that have sessions with session details.
    /// </summary>
    public class AgentWithReviewedSessionsList : AuditDatabaseStoredProcedure<AgentWithReviewedSessionsList, AgentWithReviewedSessionsList.Input, AgentWithReviewedSessionsList.Output, AgentWithReviewedSessionsList.Variables>
    {
        /// <summary>
        /// input parameters
        /// </summary>
        public struct Input                        // No Input Parameter	
        {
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
        /// variables used
        /// </summary>
        public enum Variables                    // No Variable
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientVersion"></param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            // The EXISTS subquery ties Session to the outer Agent by AgentSid and inner-joins
            // SessionDetail on SessionId. An agent whose sessions have no SessionDetail rows is
            // therefore left out. Each qualifying Agent row yields one output row, however many
            // sessions it has.
            string Query = "SELECT [AgentSid] FROM [Agent] WHERE EXISTS (SELECT [AgentSid] FROM [Session] INNER JOIN [SessionDetail] ON [Session].[SessionId] = [SessionDetail].[SessionId] WHERE [Session].[AgentSid] = [Agent].[AgentSid])";

            #region CLR

            using (SqlCommand cmd = SqlClr.StoredProcedure<AgentWithReviewedSessionsList, Input, Output, Variables>.CreateCommand(Query))
            {
                // ExecuteAndSend streams the rows to the caller, and no output value is read back
                // here.
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }

            #endregion
        }
    }
}
