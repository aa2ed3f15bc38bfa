/*
 * Deletes one audit store database row by id, clears the connection pool for that database and
 * returns how many rows were deleted. After the version and permission checks, the database's
 * connection string is looked up and the DELETE runs with @@ROWCOUNT captured into Count. The pool
 * is then cleared with the saved string, and SetInstallationLastUpdate runs only when a row was
 * removed.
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
	/// <para>AuditStoreDatabase.Remove stored procedure.</para>
    /// <para>To execute the stored procedure outside of this assembly:</para>
    /// <example>
    /// <code>
    /// AuditStoreDatabaseRemove.StoredProcedure();
    /// </code>
	/// </example>
	/// </remarks>
    public class AuditStoreDatabaseRemove : GatewayStoredProcedure<AuditStoreDatabaseRemove, AuditStoreDatabaseRemove.Input, AuditStoreDatabaseRemove.Output, AuditStoreDatabaseRemove.Variables>
	{
		#region Data

		public struct Input
		{
            [InputMapping(0)]
            public Int32 Id;

			public Input(Int32 id)
			{
				this.Id = id;
			}
		}

		public struct Output
		{
			[OutputMapping(1, SqlDbType.Int)]
			public Int32 Count;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
            Id,

			[Variable(Direction.Output)]
			Count
		}

		#endregion

		#region StoredProcedure

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
			string clientVersion,
			int id,
			out int count)
		{
			CheckVersion(clientVersion);

            if (!CanRemoveAuditStoreDatabase(id))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseRemove stored procedure.");
            }

		    // The connection string is read before the DELETE so that it is still at hand after
		    // the row is gone.
		    string databaseConnectionString = GetAuditStoreDatabaseConnectionString(id);

            string sql = Build(
				"DELETE FROM", typeof(AuditStoreDatabase), 
                "WHERE", AuditStoreDatabase.Id, "=", Variables.Id,
				"SET", Variables.Count, "=@@ROWCOUNT");

			using (var command = CreateCommand(sql))
			{
				command.Parameters.AddRange(Parameters(new Input(id)));

				SqlContext.Pipe.ExecuteAndSend(command);

                count = 0;
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
			}

            // The pool is cleared whatever Count is, including 0 when no row had that id.
            ClearConnectionPool(databaseConnectionString);

            // Only an actual deletion marks the installation as updated.
            if (count > 0)
            {
                SetInstallationLastUpdate();
            }
        }

		#endregion
	}
}
