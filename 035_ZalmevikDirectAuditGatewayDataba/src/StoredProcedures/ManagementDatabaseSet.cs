/*
 * Returns the Id of the ManagementDatabase row for a server and database pair, first inserting the
 * row with the given GUID when no such pair exists. One composed T-SQL batch holds both branches:
 * an IF NOT EXISTS test on server and database, an INSERT that captures @@ROWCOUNT and
 * SCOPE_IDENTITY(), and an ELSE that selects the existing Id. Count and Id are read back into the
 * out arguments, and SetInstallationLastUpdate runs whenever Count is positive.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <summary>
	/// Set the management database to the configuration.
	/// </summary>
	[Obsolete]
	public class ManagementDatabaseSet :
		GatewayStoredProcedure<ManagementDatabaseSet, ManagementDatabaseSet.Input, ManagementDatabaseSet.Output,
			ManagementDatabaseSet.Variables>
	{
		#region Input Parameter
		public struct Input
		{
			[InputMapping( (int)Variables.Guid )]
			public Guid Guid;

			[InputMapping( (int)Variables.Server )]
			public string Server;

			[InputMapping( (int)Variables.Database )]
			public string Database;

			public Input( Guid guid, string server, string database )
			{
				Guid = guid;
				Server = server;
				Database = database;
			}
		}
		#endregion

		#region Output Parameter
		public struct Output
		{
			[OutputMapping( (int)Variables.Id, System.Data.SqlDbType.Int )]
			public int Id;

			[OutputMapping( (int)Variables.Count, System.Data.SqlDbType.Int )]
			public int Count;
		}
		#endregion

		public enum Variables
		{
			[Variable( Direction.Input )]
			Guid,

			[Variable( Direction.Input )]
			Server,

			[Variable( Direction.Input )]
			Database,

			[Variable( Direction.Output )]
			Id,

			[Variable( Direction.Output )]
			Count,
		}

		[StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user" )]
		public static void StoredProcedure( string clientVersion, Guid guid, string server, string database, out int id, out int count )
		{
			// Check validity of client version.
			CheckVersion( clientVersion );

			// Check permission for managing a management database.
			if ( !IsManagementDatabaseAdministrator )
				RaiseUnauthorizedException( "You have no permission to execute ManagementDatabaseSet stored procedure." );

			id = -1;
			// These defaults are returned as they are when Count comes back 0. id is read only
			// when count is positive.
			count = 0;

			// Create a sql command to execute sql statement.
			string commandText = Build(
				"IF NOT EXISTS(SELECT 1 FROM", typeof( Tables.ManagementDatabase ),
				"WHERE", Tables.ManagementDatabase.Server, "=", Variables.Server, "AND", Tables.ManagementDatabase.Database, "=", Variables.Database, ")",
				"BEGIN",
				"INSERT INTO", typeof( Tables.ManagementDatabase ), "(", List( Tables.ManagementDatabase.Guid, Tables.ManagementDatabase.Server, Tables.ManagementDatabase.Database ), ")",
				"VALUES", "(", List( Variables.Guid, Variables.Server, Variables.Database ), ")", "SET", Variables.Count, "=@@ROWCOUNT",
				"SET", Variables.Id, "=SCOPE_IDENTITY()",
				"END ELSE",
				"BEGIN",
				"SELECT", Variables.Id, "=", Tables.ManagementDatabase.Id, "FROM", typeof( Tables.ManagementDatabase ),
				"WHERE", Tables.ManagementDatabase.Server, "=", Variables.Server, "AND", Tables.ManagementDatabase.Database, "=", Variables.Database,
				"SET", Variables.Count, "=@@ROWCOUNT",
				"END"
			);
			// In the ELSE branch, @@ROWCOUNT is the number of rows the SELECT matched. An existing
			// pair therefore also gives Count 1, and Id holds that row's Id instead of a new
			// identity.
			using ( SqlCommand command = CreateCommand( commandText ) )
			{
				// Only the INSERT uses the GUID. When the pair already exists, the passed GUID is
				// neither stored nor compared.
				command.Parameters.AddRange(
					Parameters( new Input( guid, server, database ) ).DefineReferenceTableColumn( Variables.Server, Tables.ManagementDatabase.Server )
						.DefineReferenceTableColumn( Variables.Database, Tables.ManagementDatabase.Database ) );

				// Send the result.
				SqlContext.Pipe.ExecuteAndSend( command );
				command.GetValue( Variables.Count, ref count );
				// Suppose server srv01 and database audit are already stored with Id 3: the call
				// gives count 1 and id 3. A new pair gives count 1 and the inserted row's
				// identity. In both cases the call below runs.
				if ( count > 0 )
					command.GetValue( Variables.Id, ref id );
			}

			// Update SetInstallationLastUpdate if adding a management database
			if ( count > 0 )
				SetInstallationLastUpdate();
		}
	}
}
