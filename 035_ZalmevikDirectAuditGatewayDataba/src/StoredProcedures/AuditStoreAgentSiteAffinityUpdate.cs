/*
 * Turns the agent site affinity flag on or off for the audit store whose Id matches. This runs
 * after a version check and a permission check scoped to that store. The UPDATE and a SET that
 * copies @@ROWCOUNT into the Count output variable run as one batch, and Count is read back
 * afterwards. A caller therefore sees 0 when no audit store has that Id.
 */
using System;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class AuditStoreAgentSiteAffinityUpdate : GatewayStoredProcedure<AuditStoreAgentSiteAffinityUpdate, AuditStoreAgentSiteAffinityUpdate.Input, AuditStoreAgentSiteAffinityUpdate.Output, AuditStoreAgentSiteAffinityUpdate.Variables>
	{
		public struct Input
		{
			[InputMapping((int)Variables.Id)]
			public Int32 Id;

			[InputMapping((int)Variables.AgentSiteAffinity)]
			public Boolean AgentSiteAffinity;

			public Input(Int32 id, Boolean agentSiteAffinity)
			{
				this.Id = id;
				this.AgentSiteAffinity = agentSiteAffinity;
			}
		}

		public struct Output
		{
			[OutputMapping((int)Variables.Count, SqlDbType.Int)]
			public Int32 Count;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			Id,
			[Variable(Direction.Input)]
			AgentSiteAffinity,
			[Variable(Direction.Output)]
			Count
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, Int32 id, Boolean agentSiteAffinity, out Int32 count)
		{
			CheckVersion(clientVersion);

			// Permission is checked per audit store id, unlike AuditStoreReportingUpdate, which
			// uses a check that takes no id.
			if (CanManageAuditStoreSite(id) == false)
			{
				RaiseUnauthorizedException("You have no permission to execute AuditStoreAgentSiteAffinityUpdate stored procedure.");
			}

			// count is set before any work so the out parameter is assigned on every path.
			count = 0;

			// Build stored procedure.
			string sql = Build(
				"UPDATE", typeof(AuditStore),
				"SET", AuditStore.AgentSiteAffinity, "=", Variables.AgentSiteAffinity,
				"WHERE", AuditStore.Id, "=", Variables.Id,
				"SET", Variables.Count, "=@@ROWCOUNT"
				);

			// Execute T-SQL.
			using (System.Data.SqlClient.SqlCommand command = CreateCommand(sql))
			{
				command.Parameters.AddRange(Parameters(new Input(id, agentSiteAffinity)));
				Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
				// @@ROWCOUNT is captured by the SET placed directly after the UPDATE, before any
				// other statement can change it.
				SqlHelper.GetValue(command, Variables.Count, ref count);
			}
		}
	}
}
