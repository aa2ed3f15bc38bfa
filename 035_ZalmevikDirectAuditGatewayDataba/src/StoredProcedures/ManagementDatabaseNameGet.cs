/*
 * Reads the DisplayName system property into an output string and reports whether it was found.
 * BuildGetSystemProperty composes the query that writes Name and Count, the command runs, and Name
 * is read only when Count is positive. Only the client version is checked; no permission test
 * comes before the read.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public partial class ManagementDatabaseNameGet :
		GatewayStoredProcedure<ManagementDatabaseNameGet, ManagementDatabaseNameGet.Input, ManagementDatabaseNameGet.Output,
			ManagementDatabaseNameGet.Variables>
	{
		#region Output Parameter
		public struct Output
		{
			[OutputMapping( (int)Variables.Name, System.Data.SqlDbType.NVarChar, 64 )]
			public string Name;

			[OutputMapping( (int)Variables.Count, System.Data.SqlDbType.Int )]
			public int Count;
		}
		#endregion

		public enum Variables
		{
			[Variable( Direction.Output )]
			Name,

			[Variable( Direction.Output )]
			Count,
		}

		[StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user" )]
		public static void StoredProcedure( string clientVersion, out string displayName, out int count )
		{
			// Check validity of client version.
			CheckVersion( clientVersion );

			count = 0;
			displayName = String.Empty;

			// Create a sql command to execute sql statement.
			string commandText = BuildGetSystemProperty( Tables.SystemPropertyItem.DisplayName, Variables.Name, Variables.Count );
			using ( SqlCommand command = CreateCommand( commandText ) )
			{
				// Input has no fields, so default(Input) supplies no input values.
				command.Parameters.AddRange( Parameters( default(Input) ) );

				// Send the result.
				SqlContext.Pipe.ExecuteAndSend( command );

				command.GetValue( Variables.Count, ref count );
				// When the property is absent, Count is 0 and displayName keeps String.Empty. The
				// Name output is declared as NVarChar with a length of 64.
				if ( count > 0 )
				{
					command.GetValue( Variables.Name, ref displayName );
				}
			}
		}
	    public struct Input { }
	}
}
