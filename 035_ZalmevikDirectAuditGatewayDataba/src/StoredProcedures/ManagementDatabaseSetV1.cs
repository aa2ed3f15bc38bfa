/*
 * Returns the Id of the ManagementDatabase row for a server and database pair. When the pair is
 * new, it first inserts the row with the GUID and the additional connection parameters. One
 * composed T-SQL batch tests IF NOT EXISTS on server and database; the INSERT branch captures
 * @@ROWCOUNT and SCOPE_IDENTITY(), and the ELSE branch selects the stored Id and records its row
 * count. Count and Id are read back into the out arguments, and SetInstallationLastUpdate follows
 * when Count is positive. The permission check admits only management database administrators.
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
	public class ManagementDatabaseSetV1 :
		GatewayStoredProcedure<ManagementDatabaseSetV1, ManagementDatabaseSetV1.Input, ManagementDatabaseSetV1.Output,
			ManagementDatabaseSetV1.Variables>
	{
		#region Input Parameter
		/// <summary>
		/// Compared with ManagementDatabaseSet, this input adds AdditionalConnectionParameters,
		/// mapped to its own Variables member with the value 3.
		/// </summary>
		public struct Input
		{
			[InputMapping( (int)Variables.Guid )]
			public Guid Guid;

			[InputMapping( (int)Variables.Server )]
			public string Server;

			[InputMapping( (int)Variables.Database )]
			public string Database;

			[InputMapping( (int)Variables.AdditionalConnectionParameters )]
			public string AdditionalConnectionParameters;

			public Input( Guid guid, string server, string database, string additionalConnectionParameters )
			{
				Guid = guid;
				Server = server;
				Database = database;
				AdditionalConnectionParameters = additionalConnectionParameters;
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

			[Variable( Direction.Input )]
			AdditionalConnectionParameters,

			[Variable( Direction.Output )]
			Id,

			[Variable( Direction.Output )]
			Count,
		}

		[StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user" )]
		public static void StoredProcedure( string clientVersion, Guid guid, string server, string database, string additionalConnectionParameters, out int id, out int count )
		{
			// Check validity of client version.
			CheckVersion( clientVersion );

			// Check permission for managing a management database.
			if ( !IsManagementDatabaseAdministrator )
				RaiseUnauthorizedException( $"You have no permission to execute {nameof(ManagementDatabaseSetV1)} stored procedure." );

			id = -1;
			// These defaults apply when Count is 0. id keeps -1 because it is read only for a
			// positive count.
			count = 0;

			// Create a sql command to execute sql statement.
			string commandText = Build(
				"IF NOT EXISTS(SELECT 1 FROM", typeof( Tables.ManagementDatabase ),
				"WHERE", Tables.ManagementDatabase.Server, "=", Variables.Server, "AND", Tables.ManagementDatabase.Database, "=", Variables.Database, ")",
				"BEGIN",
				"INSERT INTO", typeof( Tables.ManagementDatabase ), "(", List( Tables.ManagementDatabase.Guid, Tables.ManagementDatabase.Server, Tables.ManagementDatabase.Database, Tables.ManagementDatabase.AdditionalConnectionParameters ), ")",
				"VALUES", "(", List( Variables.Guid, Variables.Server, Variables.Database, Variables.AdditionalConnectionParameters ), ")", "SET", Variables.Count, "=@@ROWCOUNT",
				"SET", Variables.Id, "=SCOPE_IDENTITY()",
				"END ELSE",
				"BEGIN",
				"SELECT", Variables.Id, "=", Tables.ManagementDatabase.Id, "FROM", typeof( Tables.ManagementDatabase ),
				"WHERE", Tables.ManagementDatabase.Server, "=", Variables.Server, "AND", Tables.ManagementDatabase.Database, "=", Variables.Database,
				"SET", Variables.Count, "=@@ROWCOUNT",
				"END"
			);
			// For an existing pair the batch takes the ELSE branch. The passed GUID and
			// additionalConnectionParameters are then neither stored nor compared, so the stored
			// values are kept.
			using ( SqlCommand command = CreateCommand( commandText ) )
			{
				// Server, Database and AdditionalConnectionParameters are each passed to
				// DefineReferenceTableColumn with the table column they are compared with or
				// written to.
				command.Parameters.AddRange(
					Parameters( new Input( guid, server, database, additionalConnectionParameters ) )
						.DefineReferenceTableColumn( Variables.Server, Tables.ManagementDatabase.Server )
						.DefineReferenceTableColumn( Variables.Database, Tables.ManagementDatabase.Database )
						.DefineReferenceTableColumn( Variables.AdditionalConnectionParameters, Tables.ManagementDatabase.AdditionalConnectionParameters ) );

				// Send the result.
				SqlContext.Pipe.ExecuteAndSend( command );
				command.GetValue( Variables.Count, ref count );
				// For a new pair, the INSERT gives count 1 and an id equal to the new identity,
				// say 12. For a pair already stored as Id 4, the SELECT matches one row, giving
				// count 1 and id 4. SetInstallationLastUpdate therefore runs on both paths.
				if ( count > 0 )
					command.GetValue( Variables.Id, ref id );
			}

			// Update SetInstallationLastUpdate if adding a management database
			if ( count > 0 )
				SetInstallationLastUpdate();
		}
	}
}
