/*
 * Replaces the AdditionalConnectionParameters value of one ManagementDatabase row, chosen by its
 * Id, and reports how many rows changed. After the version and permission checks, an UPDATE
 * statement is composed, its parameters are built from an Input value, and Count is read back from
 * the command once it has run. Unlike the insert procedures in this namespace, it does not call
 * SetInstallationLastUpdate.
 */
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class ManagementDatabaseAdditionalConnectionParametersUpdate :
		GatewayStoredProcedure<ManagementDatabaseAdditionalConnectionParametersUpdate, ManagementDatabaseAdditionalConnectionParametersUpdate.Input, ManagementDatabaseAdditionalConnectionParametersUpdate.Output,
			ManagementDatabaseAdditionalConnectionParametersUpdate.Variables>
	{
		#region Input Parameter
		/// <summary>
		/// Id selects the row in the WHERE clause, and AdditionalConnectionParameters is the new
		/// column value.
		/// </summary>
		public struct Input
		{
			[InputMapping( (int)Variables.Id )]
			public int Id;

			[InputMapping( (int)Variables.AdditionalConnectionParameters )]
			public string AdditionalConnectionParameters;

			public Input( int id, string additionalConnectionParameters )
			{
				Id = id;
				AdditionalConnectionParameters = additionalConnectionParameters;
			}
		}
		#endregion

		#region Output Parameter
		public struct Output
		{
			[OutputMapping( (int)Variables.Count, System.Data.SqlDbType.Int )]
			public int Count;
		}
		#endregion

		public enum Variables
		{
			[Variable( Direction.Input )]
			Id,

			[Variable( Direction.Input )]
			AdditionalConnectionParameters,

			[Variable( Direction.Output )]
			Count,
		}

		[StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user" )]
		public static void StoredProcedure( string clientVersion, int id, string additionalConnectionParameters, out int count )
		{
			// Check validity of client version.
			CheckVersion( clientVersion );

			// Check permission for managing a management database.
			if ( !CanChangeManagementDatabaseProperties() )
				RaiseUnauthorizedException( "You have no permission to execute ManagementDatabaseAdditionalConnectionParametersUpdate stored procedure." );

			// count stays 0 when no row carries the given Id, so callers can tell a missing row
			// from a successful update.
			count = 0;

			// Create a sql command to execute sql statement.
			string commandText = Build(
				"UPDATE", typeof( Tables.ManagementDatabase ),
				"SET", Tables.ManagementDatabase.AdditionalConnectionParameters, "=", Variables.AdditionalConnectionParameters,
				"WHERE", Tables.ManagementDatabase.Id, "=", Variables.Id,
				"SET", Variables.Count, "=@@ROWCOUNT"
			);
			using ( SqlCommand command = CreateCommand( commandText ) )
			{
				// Only AdditionalConnectionParameters is passed to DefineReferenceTableColumn with
				// its table column; Id gets no such definition.
				command.Parameters.AddRange( Parameters( new Input( id, additionalConnectionParameters ) )
					.DefineReferenceTableColumn( Variables.AdditionalConnectionParameters, Tables.ManagementDatabase.AdditionalConnectionParameters ) );

				// Send the result.
				SqlContext.Pipe.ExecuteAndSend( command );
				// Count holds @@ROWCOUNT of the UPDATE. If a row with Id 7 exists and id is 7, it
				// is 1; for an Id that no row has, such as 99, it is 0.
				command.GetValue( Variables.Count, ref count );
			}
		}
	}
}
