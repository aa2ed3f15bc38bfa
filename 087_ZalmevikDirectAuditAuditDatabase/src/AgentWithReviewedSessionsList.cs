/*
 * Returns the SID of each agent that has at least one session with detail rows, by joining Session
 * to SessionDetail inside an EXISTS test. Because EXISTS is used, an agent with many reviewed
 * sessions still appears only once. The version string is the only argument, so no parameters are
 * bound.
 */
using System.Security.Principal;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

using static Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AgentWithReviewedSessionsList.Variables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class AgentWithReviewedSessionsList : AuditDatabaseStoredProcedure<AgentWithReviewedSessionsList, AgentWithReviewedSessionsList.Input, AgentWithReviewedSessionsList.Output, AgentWithReviewedSessionsList.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            const string COMMAND_TEXT =
@"SELECT [AgentSid] FROM [Agent] WHERE EXISTS (SELECT [AgentSid] FROM [Session] INNER JOIN [SessionDetail] ON [Session].[SessionId] = [SessionDetail].[SessionId] WHERE [Session].[AgentSid] = [Agent].[AgentSid])";

            using (var command = CreateCommand(COMMAND_TEXT))
            {
                // The single-column result is sent straight to the caller through the pipe.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Its one field matches the single AgentSid column in the SELECT.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Agent), (int)Agent.Columns.AgentSid)]
            public byte[] AgentSid;
        }
    }
}
