/*
 * Looks up one audit store database row by its id and returns its fields through out parameters,
 * along with a match count. StoredProcedure checks only the client version; no permission check
 * runs here. It sets every output to an empty default and builds a SELECT that assigns each column
 * to an output variable and captures @@ROWCOUNT. The variables are copied back only when a row
 * matched.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <remarks>
	/// <para>AuditStoreDatabase.GetById stored procedure.</para>
	/// <para>To execute the stored procedure outside of this assembly:</para>
	/// <example>
	/// <code>
	/// AuditStoreDatabaseGetById.StoredProcedure();
	/// </code>
	/// </example>
	/// </remarks>
	public class AuditStoreDatabaseGetById : GatewayStoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>
	{
	    public struct Input
	    {
            [InputMapping(0)]
            public Int32 Id;

			public Input(Int32 id)
			{
				this.Id = id;
			}
		}

		/// <summary>
		/// OutputMapping ordinals 1 to 7 follow the single input at 0, and the three string outputs
		/// carry declared lengths of 255, 255 and 64.
		/// </summary>
		public struct Output
		{
            [OutputMapping(1, SqlDbType.Int)]
            public Int32 AuditStoreId;

			[OutputMapping(2, SqlDbType.UniqueIdentifier)]
			public Guid Guid;

			[OutputMapping(3, SqlDbType.NVarChar, 255)]
			public String Server;

			[OutputMapping(4, SqlDbType.NVarChar, 255)]
			public String Database;

			[OutputMapping(5, SqlDbType.NVarChar, 64)]
			public String Name;

			[OutputMapping(6, SqlDbType.Int)]
			public Int32 Type;

			[OutputMapping(7, SqlDbType.Int)]
			public Int32 Count;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
            Id,

            [Variable(Direction.Output)]
            AuditStoreId,

			[Variable(Direction.Output)]
			Guid,

			[Variable(Direction.Output)]
			Server,

			[Variable(Direction.Output)]
			Database,

			[Variable(Direction.Output)]
			Name,

			[Variable(Direction.Output)]
			Type,

			[Variable(Direction.Output)]
			Count
		}

		#region StoredProcedure

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
			string clientVersion,
			int id,
			out int auditStoreId,
			out Guid guid,
			out string server,
			out string database,
			out string name,
			out int type,
			out int count)
		{
			CheckVersion(clientVersion);

		    // These defaults are what the caller receives when no row matches: 0, Guid.Empty and
		    // empty strings.
		    count = 0;
		    auditStoreId = 0;
            guid = System.Guid.Empty;
			server = string.Empty;
			database = string.Empty;
			name = string.Empty;
			type = 0;

			// A SELECT that assigns to variables leaves them unchanged when no row matches, so
			// Count, taken from @@ROWCOUNT right after it, decides whether they are read back.
			var sql = Build(
				"SELECT",
				List(
					ToSql(Variables.AuditStoreId, "=", AuditStoreDatabase.AuditStoreId),
					ToSql(Variables.Guid, "=", AuditStoreDatabase.Guid),
					ToSql(Variables.Server, "=", AuditStoreDatabase.Server),
					ToSql(Variables.Database, "=", AuditStoreDatabase.Database),
					ToSql(Variables.Name, "=", AuditStoreDatabase.Name),
					ToSql(Variables.Type, "=", AuditStoreDatabase.Type)),
				"FROM", typeof(AuditStoreDatabase),
				"WHERE", AuditStoreDatabase.Id, "=", Variables.Id,
				"SET", Variables.Count, "=@@ROWCOUNT");

			using (var command = CreateCommand(sql))
			{
				command.Parameters.AddRange(Parameters(new Input(id)));

				SqlContext.Pipe.ExecuteAndSend(command);

				SqlHelper.GetValue<int>(command, Variables.Count, ref count);
				// Example: for an id with one matching row, Count is 1 and all six fields are
				// copied into the out parameters; for an unknown id, Count is 0 and the defaults
				// set above are returned.
				if(count > 0)
				{
				    SqlHelper.GetValue<int>(command, Variables.AuditStoreId, ref auditStoreId);
				    SqlHelper.GetValue<Guid>(command, Variables.Guid, ref guid);
					SqlHelper.GetValue<string>(command, Variables.Server, ref server);
					SqlHelper.GetValue<string>(command, Variables.Database, ref database);
					SqlHelper.GetValue<string>(command, Variables.Name, ref name);
					SqlHelper.GetValue<int>(command, Variables.Type, ref type);
				}
			}
		}

		#endregion
	}
}
