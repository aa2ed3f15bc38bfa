/*
 * Returns, as a result set sent straight to the caller, the Guid and ActiveTime of the
 * active-database history rows for one audit store, oldest ActiveTime first.
 * Variables.AuditStoreId in the built SQL stands for a parameter that Parameters fills from an
 * Input struct, matched through the InputMapping index.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class AuditStoreActiveDatabaseHistoryList : GatewayStoredProcedure<AuditStoreActiveDatabaseHistoryList, AuditStoreActiveDatabaseHistoryList.Input, AuditStoreActiveDatabaseHistoryList.Output, AuditStoreActiveDatabaseHistoryList.Variables>
	{
		public struct Input
		{
			[InputMapping((int)Variables.AuditStoreId)]
			public Int32 AuditStoreId;

			public Input(Int32 auditStoreId)
			{
				this.AuditStoreId = auditStoreId;
			}
		}

		public struct Output
		{
			/// <summary>
			/// Field order here matches the SELECT list in StoredProcedure.
			/// </summary>
			[ColumnMapping(typeof(AuditStoreActiveDatabaseHistory), (int)AuditStoreActiveDatabaseHistory.Guid)]
			public Guid Guid;
			[ColumnMapping(typeof(AuditStoreActiveDatabaseHistory), (int)AuditStoreActiveDatabaseHistory.ActiveTime)]
			public DateTime ActiveTime;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			AuditStoreId
		}

		[Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, Int32 auditStoreId)
		{
			CheckVersion(clientVersion);

			// Build SQL Query
			string sql = Build(
				"SELECT", List(
					AuditStoreActiveDatabaseHistory.Guid,
					AuditStoreActiveDatabaseHistory.ActiveTime),
				"FROM", typeof(AuditStoreActiveDatabaseHistory),
				"WHERE", AuditStoreActiveDatabaseHistory.AuditStoreId, "=", Variables.AuditStoreId,
				"ORDER BY", AuditStoreActiveDatabaseHistory.ActiveTime
				);

			// Only the client version is checked before running, and ExecuteAndSend streams the
			// rows to the caller, so the method itself returns nothing.
			using (SqlCommand command = CreateCommand(sql))
			{
				// Add parameters.
				command.Parameters.AddRange(Parameters(new Input(auditStoreId)));
				// Execute.
				Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
			}
		}
	}
}
