/*
 * Inserts one audit store database row for a given audit store and returns the new identity and
 * the inserted row count. The static StoredProcedure checks the client version and the caller's
 * right to manage that audit store. It then builds an INSERT from the table's column names and the
 * Variables members, binds the values through the Input struct, and reads Count and Id back from
 * the command's output parameters. SetInstallationLastUpdate runs after the command is disposed,
 * and only when a row was inserted.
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
	public class AuditStoreDatabaseAdd : GatewayStoredProcedure<AuditStoreDatabaseAdd, AuditStoreDatabaseAdd.Input, AuditStoreDatabaseAdd.Output, AuditStoreDatabaseAdd.Variables>
	{
		#region Data

		public struct Input
		{
            [InputMapping(0)]
            public Int32 AuditStoreId;

			[InputMapping(1)]
			public Guid Guid;

			[InputMapping(2)]
			public string Name;

			[InputMapping(3)]
			public string Server;

			[InputMapping(4)]
			public string Database;

			[InputMapping(5)]
			public Int32 Type;

			public Input(Int32 auditStoreId,
				Guid guid,
				string name,
				string server,
				string database,
				int type)
			{
			    this.AuditStoreId = auditStoreId;
			    this.Guid = guid;
				this.Name = name;
				this.Server = server;
				this.Database = database;
				this.Type = type;
			}
		}

		public struct Output
		{
			[OutputMapping(6, SqlDbType.Int)]
			public Int32 Id;

			[OutputMapping(7, SqlDbType.Int)]
			public Int32 Count;
		}

		/// <summary>
		/// Each member names a SQL variable in the built statement; the Input members carry the six
		/// inserted values and the Output members are read back after execution.
		/// </summary>
		public enum Variables
		{
            [Variable(Direction.Input)]
            AuditStoreId,

            [Variable(Direction.Input)]
            Guid,

            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Input)]
            Server,

            [Variable(Direction.Input)]
            Database,

            [Variable(Direction.Input)]
            Type,

            [Variable(Direction.Output)]
            Id,

            [Variable(Direction.Output)]
            Count
        }

		#endregion

		#region StoredProcedure

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
			string clientVersion,
            int auditStoreId,
            Guid guid,
			string name,
			string server,
			string database,
			int type,
			out int id,
			out int count)
		{
			CheckVersion(clientVersion);

            // The permission check uses the audit store id, and it runs before any SQL is built or
            // executed.
            if (!CanManageAuditStore(auditStoreId))
            {
                RaiseUnauthorizedException(
                    "You have no permission to execute AuditStoreDatabaseAdd stored procedure.");
            }

		    id = 0;
			count = 0;

			// Count is assigned before Id because a SET statement itself resets @@ROWCOUNT, so
			// capturing it after the Id assignment would always give 1. SCOPE_IDENTITY returns the
			// identity value that the INSERT generated in this scope.
			var sql = Build(
				"INSERT INTO", typeof(AuditStoreDatabase),
				"(",
				List(	
                    AuditStoreDatabase.AuditStoreId,
                    AuditStoreDatabase.Guid,
					AuditStoreDatabase.Name,
					AuditStoreDatabase.Server,
					AuditStoreDatabase.Database,
					AuditStoreDatabase.Type),
				")",
				"VALUES",
				"(",
				List(
                    Variables.AuditStoreId,
                    Variables.Guid,
					Variables.Name,
					Variables.Server,
					Variables.Database,
					Variables.Type),
				")",
				"SET", Variables.Count, "=@@ROWCOUNT",
				"SET", Variables.Id, "=SCOPE_IDENTITY()");

			using (var command = CreateCommand(sql))
			{
				// Each nested call takes the parameter array from the inner call and applies
				// DefineReferenceTableColumn to one more variable and column pair, in the order
				// Name, Server, Database.
				command.Parameters.AddRange(
					SqlHelper.DefineReferenceTableColumn(
						SqlHelper.DefineReferenceTableColumn(
							SqlHelper.DefineReferenceTableColumn(Parameters(new Input(auditStoreId, guid, name, server, database, type)), Variables.Name, AuditStoreDatabase.Name),
							Variables.Server, AuditStoreDatabase.Server),
						Variables.Database, AuditStoreDatabase.Database));

				SqlContext.Pipe.ExecuteAndSend(command);

				SqlHelper.GetValue<int>(command, Variables.Count, ref count);
				// Id is read only when a row was counted; otherwise it keeps the 0 set above.
				if(count > 0)
				{
					SqlHelper.GetValue<int>(command, Variables.Id, ref id);
				}
			}

            if (count > 0)
            {
                SetInstallationLastUpdate();
            }
        }

		#endregion
	}
}
