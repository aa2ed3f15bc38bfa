/*
 * Records a pair of session GUIDs, an agent session and a CPS session, as one new row in
 * DuplicatedSession. The attribute names collector as the caller. Nothing is returned, so Output
 * is empty and Variables lists only the two inputs.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	public class DuplicatedSessionAdd : AuditDatabaseStoredProcedure<DuplicatedSessionAdd, DuplicatedSessionAdd.Input, DuplicatedSessionAdd.Output, DuplicatedSessionAdd.Variables>
	{
		[StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
		public static void StoredProcedure(string clientVersion, Guid agentSessionId, Guid cpsSessionId)
		{
			// The version check runs before the insert.
			CheckVersion(clientVersion);

			// Both GUIDs are bound as parameters rather than written into the statement text.
			const string query = "INSERT INTO [DuplicatedSession] ( [DuplicatedSession].[AgentSessionId], [DuplicatedSession].[CpsSessionId] ) VALUES( @AgentSessionId, @CpsSessionId )";

			using (SqlCommand command = CreateCommand(query))
			{
				command.Parameters.AddRange(new SqlParameter[] {
					InputParameter("@AgentSessionId", typeof(Guid), agentSessionId),
					InputParameter("@CpsSessionId", typeof(Guid), cpsSessionId),
				});
				// The insert is executed through the pipe, and nothing is read back.
				SqlContext.Pipe.ExecuteAndSend(command);
			}
		}

		public struct Input
		{
			[InputMappingAttribute(0)]
			public Guid AgentSessionId;

			[InputMappingAttribute(1)]
			public Guid CpsSessionId;

			public Input(Guid agentSessionId, Guid cpsSessionId)
			{
				this.AgentSessionId = agentSessionId;
				this.CpsSessionId = cpsSessionId;
			}
		}

		public struct Output
		{
		}

		public enum Variables
		{
			[Variable]
			AgentSessionId,

			[Variable]
			CpsSessionId,
		}
	}
}
