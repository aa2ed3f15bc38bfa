/*
 * Reports whether any audit store database row already has a given name. StoredProcedure checks
 * the client version, runs an IF EXISTS statement that sets an output bit to 1 or 0, and reads
 * that bit back into exists; no permission check runs.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <remarks>
    /// <para>AuditStoreDatabase.NameExists stored procedure.</para>
    /// <para>To execute the stored procedure outside of this assembly:</para>
    /// <example>
    /// <code>
    /// AuditStoreDatabaseNameExists.StoredProcedure();
    /// </code>
    /// </example>
    /// </remarks>
    public class AuditStoreDatabaseNameExists : GatewayStoredProcedure<AuditStoreDatabaseNameExists, AuditStoreDatabaseNameExists.Input, AuditStoreDatabaseNameExists.Output, AuditStoreDatabaseNameExists.Variables>
    {
		#region Data

		public struct Input
		{
            [InputMapping(0)]
            public string Name;

			public Input(string name)
			{
			    this.Name = name;
			}
		}

		public struct Output
		{
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Exists;
		}

		public enum Variables
		{
            [Variable(Direction.Input)]
            Name,

			[Variable(Direction.Output)]
			Exists
		}

		#endregion

		#region StoredProcedure

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
            string clientVersion,
            string name,
			out bool exists)
		{
            CheckVersion(clientVersion);
            // This false is only a starting value; the result comes from the Exists output read
            // after execution.
            exists = false;

			// Both branches assign Exists, so after a successful run the output is 1 or 0, never
			// unset. The name is matched with SQL equality, so the column's collation decides case
			// sensitivity and trailing-space handling.
			var sql = Build(
				"IF EXISTS(SELECT", AuditStoreDatabase.Name,
				"FROM", typeof(AuditStoreDatabase),
				"WHERE", AuditStoreDatabase.Name, "=", Variables.Name, ")",
				"SET", Variables.Exists, "=", "1",
				"ELSE",
				"SET", Variables.Exists, "=", "0");

			using (var command = CreateCommand(sql))
			{
				command.Parameters.AddRange(Parameters(new Input(name)));

				SqlContext.Pipe.ExecuteAndSend(command);

				SqlHelper.GetValue<bool>(command, Variables.Exists, ref exists);
			}
        }

		#endregion
    }
}
