/*
 * Renames one audit store database row identified by its id and returns how many rows the UPDATE
 * changed. StoredProcedure checks the client version and the caller's right to change that
 * database's name. It then runs UPDATE ... SET Name WHERE Id and captures @@ROWCOUNT into Count.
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
    /// <para>AuditStoreDatabase.NameUpdate stored procedure.</para>
    /// <para>To execute the stored procedure outside of this assembly:</para>
    /// <example>
    /// <code>
    /// AuditStoreDatabaseNameUpdate.StoredProcedure();
    /// </code>
    /// </example>
    /// </remarks>
    public class AuditStoreDatabaseNameUpdate : GatewayStoredProcedure<AuditStoreDatabaseNameUpdate, AuditStoreDatabaseNameUpdate.Input, AuditStoreDatabaseNameUpdate.Output, AuditStoreDatabaseNameUpdate.Variables>
    {
		#region Data

		public struct Input
		{
            [InputMapping(0)]
            public Int32 Id;

            [InputMapping(1)]
            public string Name;

			public Input(Int32 id,
                string name)
			{
			    this.Id = id;
			    this.Name = name;
			}
		}

		public struct Output
		{
			[OutputMapping(2, SqlDbType.Int)]
			public Int32 Count;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			Id,

            [Variable(Direction.Input)]
            Name,

			[Variable(Direction.Output)]
			Count
		}

		#endregion

		#region StoredProcedure

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
			string clientVersion,
			int id,
            string name,
			out int count)
		{
			CheckVersion(clientVersion);

            // The permission check is made on the audit store database id itself, before count is
            // set or any SQL runs.
            if (!CanModifyAuditStoreDatabaseName(id))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseNameUpdate stored procedure.");
            }

            count = 0;

			// Count is captured in the same batch right after the UPDATE. For example, an id with
			// no row gives 0, so a caller can tell a missing row from a successful rename.
			var sql = Build(
				"UPDATE", typeof(AuditStoreDatabase), "SET", AuditStoreDatabase.Name, "=", Variables.Name, "WHERE", AuditStoreDatabase.Id, "=", Variables.Id,
				"SET", Variables.Count, "=@@ROWCOUNT");

			using (var command = CreateCommand(sql))
			{
				// Only the Name parameter goes through DefineReferenceTableColumn, paired with the
				// Name column, the same pairing that AuditStoreDatabaseAdd uses for Name.
				command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(new Input(id, name)), Variables.Name, AuditStoreDatabase.Name));

				SqlContext.Pipe.ExecuteAndSend(command);

				SqlHelper.GetValue<int>(command, Variables.Count, ref count);
			}
        }

		#endregion
    }
}
