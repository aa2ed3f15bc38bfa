/*
 * Enables or disables reporting for the audit store whose Id matches and returns the number of
 * updated rows in count. The caller must pass CanManageReporting, a check that takes no audit
 * store id, so the same right covers every store. The UPDATE and the following SET of @@ROWCOUNT
 * into Count run in one batch. The value is read back from the command after ExecuteAndSend.
 */
using System;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class AuditStoreReportingUpdate : GatewayStoredProcedure<AuditStoreReportingUpdate, AuditStoreReportingUpdate.Input, AuditStoreReportingUpdate.Output, AuditStoreReportingUpdate.Variables>
	{
		public struct Input
		{
			[InputMapping((int)Variables.Id)]
			public Int32 Id;

			[InputMapping((int)Variables.IsReportingEnabled)]
			public Boolean IsReportingEnabled;

			public Input(Int32 id, Boolean isReportingEnabled)
			{
				this.Id = id;
				this.IsReportingEnabled = isReportingEnabled;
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
			IsReportingEnabled,
			[Variable(Direction.Output)]
			Count
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, Int32 id, Boolean isReportingEnabled, out Int32 count)
		{
			CheckVersion(clientVersion);

			if (CanManageReporting == false)
			{
				RaiseUnauthorizedException("You have no permission to execute AuditStoreReportingUpdate stored procedure.");
			}

			// count starts at 0 so the out parameter is assigned before the update runs.
			count = 0;

			// Build stored procedure.
			string sql = Build(
				"UPDATE", typeof(AuditStore),
				"SET", AuditStore.IsReportingEnabled, "=", Variables.IsReportingEnabled,
				"WHERE", AuditStore.Id, "=", Variables.Id,
				"SET", Variables.Count, "=@@ROWCOUNT"
				);

			// Execute T-SQL.
			using (System.Data.SqlClient.SqlCommand command = CreateCommand(sql))
			{
				command.Parameters.AddRange(Parameters(new Input(id, isReportingEnabled)));
				Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
				// Count is 0 when no audit store has this Id; the new flag value is not echoed
				// back to the caller.
				SqlHelper.GetValue(command, Variables.Count, ref count);
			}
		}
	}
}
