/*
 * Inserts one row into the ManagementDatabase table from a GUID, a server name and a database
 * name. It returns the new row's identity and the number of affected rows. The Input struct and
 * the Variables enum describe the SQL variables: Parameters turns an Input value into command
 * parameters, the composed statement writes Count and Id, and GetValue copies them into the out
 * arguments. After a successful insert, SetInstallationLastUpdate is called.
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
	public class ManagementDatabaseAdd :
		GatewayStoredProcedure<ManagementDatabaseAdd, ManagementDatabaseAdd.Input, ManagementDatabaseAdd.Output,
			ManagementDatabaseAdd.Variables>
	{
		#region Input Parameter
		/// <summary>
		/// Each field is tied by its InputMapping attribute to the Variables member it feeds. For
		/// example, Database maps to (int)Variables.Database, which is 2.
		/// </summary>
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
			if ( !CanManageManagementDatabaseList )
				RaiseUnauthorizedException( "You have no permission to execute ManagementDatabaseAdd stored procedure." );

			// These defaults reach the caller unchanged when nothing is inserted. id stays -1
			// because it is read only when count is positive.
			id = -1;
			count = 0;

			// Create a sql command to execute sql statement.
			string commandText = Build(
				"INSERT INTO", typeof( Tables.ManagementDatabase ), "(", List( Tables.ManagementDatabase.Guid, Tables.ManagementDatabase.Server, Tables.ManagementDatabase.Database ), ")",
				"VALUES", "(", List( Variables.Guid, Variables.Server, Variables.Database ), ")", "SET", Variables.Count, "=@@ROWCOUNT",
				"SET", Variables.Id, "=SCOPE_IDENTITY()"
			);
			using ( SqlCommand command = CreateCommand( commandText ) )
			{
				command.Parameters.AddRange(
					Parameters( new Input( guid, server, database ) ).DefineReferenceTableColumn( Variables.Server, Tables.ManagementDatabase.Server )
						.DefineReferenceTableColumn( Variables.Database, Tables.ManagementDatabase.Database ) );

				// Send the result.
				SqlContext.Pipe.ExecuteAndSend( command );
				// Count is set before Id in the batch because the later SET statement resets
				// @@ROWCOUNT. With one inserted row, count becomes 1 and id receives
				// SCOPE_IDENTITY(), for example 7 if the new row's identity is 7.
				command.GetValue( Variables.Count, ref count );
				if ( count > 0 )
					command.GetValue( Variables.Id, ref id );
			}

			// Update SetInstallationLastUpdate if adding a management database
			if ( count > 0 )
				SetInstallationLastUpdate();
		}
	}
}
