/*
 * Looks up the administrator trustee SID stored for one audit store and returns it through output
 * parameters, together with the number of matching rows. The SELECT assigns the column into the
 * TrusteeSid variable instead of returning rows. The following SET captures @@ROWCOUNT into Count.
 * Both output values are read back from the command after ExecuteAndSend.
 */
using System;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class AuditStoreAdministratorGet : GatewayStoredProcedure<AuditStoreAdministratorGet, AuditStoreAdministratorGet.Input, AuditStoreAdministratorGet.Output, AuditStoreAdministratorGet.Variables>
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
			[OutputMapping((int)Variables.Count, SqlDbType.Int)]
			public Int32 Count;

			/// <summary>
			/// Declared as varbinary of length 85 so the output parameter is sized to carry the SID
			/// bytes back.
			/// </summary>
			[OutputMapping((int)Variables.TrusteeSid, SqlDbType.VarBinary, 85)]
			public byte[] TrusteeSid;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			AuditStoreId,
			[Variable(Direction.Output)]
			Count,
			[Variable(Direction.Output)]
			TrusteeSid
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, Int32 auditStoreId, out Int32 count, out byte[] trusteeSid)
		{
			CheckVersion(clientVersion);

			// Both out values are set first so they are defined on every path, including when no
			// row matches.
			count = 0;
			trusteeSid = null;

			// Build SQL Query
			string sql = Build(
				"SELECT", Variables.TrusteeSid, "=", AuditStoreAdministrator.TrusteeSid,
				"FROM", typeof(AuditStoreAdministrator),
				"WHERE", AuditStoreAdministrator.AuditStoreId, "=", Variables.AuditStoreId,
				"SET", Variables.Count, "=@@ROWCOUNT"
			);

			// Execute T-SQL.
			using (System.Data.SqlClient.SqlCommand command = CreateCommand(sql))
			{
				// Add parameters.
				command.Parameters.AddRange(Parameters(new Input(auditStoreId)));
				// Execute.
				Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
				SqlHelper.GetValue(command, Variables.Count, ref count);
				// With no matching row the variable is never assigned, so the SID is read only
				// when Count is above zero and otherwise stays null. With several rows the
				// variable keeps the value from one of them.
				if (count > 0)
				{
					SqlHelper.GetValue(command, Variables.TrusteeSid, ref trusteeSid);
				}
			}
		}
	}
}
