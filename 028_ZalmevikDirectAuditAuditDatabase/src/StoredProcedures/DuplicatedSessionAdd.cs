/*
 * Records one pair of session ids, an agent session and a CPS session, as a new row in
 * [DuplicatedSession], where MarkDuplicatedSessions later joins them against [Session]. The
 * collector calls StoredProcedure, which checks the client version first, then binds both Guids as
 * named parameters and runs the insert through the SQL context pipe. Input and Variables list the
 * same two values at positions 0 and 1.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class DuplicatedSessionAdd : AuditDatabaseStoredProcedure<DuplicatedSessionAdd, DuplicatedSessionAdd.Input, DuplicatedSessionAdd.Output, DuplicatedSessionAdd.Variables>
    {
        public struct Output { }
        [Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid agentSessionId, Guid cpsSessionId)
        {
            CheckVersion(clientVersion);
            string query = @"INSERT INTO [DuplicatedSession] ( [DuplicatedSession].[AgentSessionId], [DuplicatedSession].[CpsSessionId] ) VALUES( @AgentSessionId, @CpsSessionId )";

            // The ids go in as parameters rather than being spliced into the query text. Nothing
            // here checks for an existing row, so calling twice with the same pair tries a second
            // insert.
            using (SqlCommand sqlCommand = CreateCommand(query))
            {
                sqlCommand.Parameters.AddRange(new SqlParameter[] { 
                                                InputParameter("@AgentSessionId", typeof(System.Guid), agentSessionId),
                                                InputParameter("@CpsSessionId", typeof(System.Guid), cpsSessionId)
                                              });
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
            }
        }

        /// <summary>
        /// Input struct.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The InputMapping positions must stay in step with the Variables values
            /// (AgentSessionId 0, CpsSessionId 1).
            /// </summary>
            [InputMapping(0)]
            public Guid AgentSessionId;

            [InputMapping(1)]
            public Guid CpsSessionId;

            /// <summary>
            /// Constructor.
            /// </summary>
            public Input(Guid agentSessionId, Guid cpsSessionId)
            {
                AgentSessionId = agentSessionId;
                CpsSessionId = cpsSessionId;
            }
        }       

        /// <summary>
        /// Variables enum.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AgentSessionId = 0,
            [Variable(Direction.Input)]
            CpsSessionId = 1
        }
    }
}
