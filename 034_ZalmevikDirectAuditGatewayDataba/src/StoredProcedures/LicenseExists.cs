using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
	{
	// STORED PROCEDURE Start

	public class LicenseExists: GatewayStoredProcedure< LicenseExists, LicenseExists.Input, LicenseExists.Output, LicenseExists.Variables >
		{
		// Stored procedure call parameters
		public enum Variables
			{
			/// <summary>
			/// Exists is a bit output set to 1 or 0 by the batch.
			/// </summary>
			[Variable ( Direction.Input )] LicenseKey,
			[Variable ( Direction.Output )] Exists
			}

		// Input mapping
		[SuppressMessage( "ReSharper", "InconsistentNaming" )]
		public struct Input
			{
			[InputMapping ( 0 )] public string LicenseKey;

			public Input ( string licenseKey )
				{
				LicenseKey = licenseKey;
				}
			}

		// Output mapping
		[SuppressMessage( "ReSharper", "InconsistentNaming" )]
		public struct Output
			{
			[OutputMapping ( 1, SqlDbType.Bit )] public bool Exists;
			}

		// Stored procedure body, can only contain:
		//	pure SQL
		//		text constants
		//		references to COLUMNS of TABLES in FROM clause
		//		references to VARIABLES passed as parameters to the stored procedure
		//	SET operations to initialize the OUT parameters of the stored procedure
		//	EXEC SP method calls to execute other stored procedures
		// Attribute StoredProcedure is required.
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
			[SqlFacet( MaxSize = MaxClientVersionLength )] string clientVersion,
			[SqlFacet( MaxSize = License.MaxLicenseStringLength )] string licenseKey,
			out bool exists
			)
			{
			// Only the client version is checked; any caller that passes it may test for a key.
			CheckVersion( clientVersion );

			// Both branches assign Exists, so the output is always 0 or 1 and never NULL.
			string sql = Build
				(
					"IF EXISTS(SELECT", License.LicenseKey, "FROM", typeof( License ), "WHERE", License.LicenseKey, "=", Variables.LicenseKey, ")",
					"SET", Variables.Exists, "=", "1",
					"ELSE",
					"SET", Variables.Exists, "=", "0"
				);
			using( var command = CreateCommand( sql ) )
				{
				var args = Parameters( new Input( licenseKey ) );
				command.Parameters.AddRange( args );
				SqlContext.Pipe.ExecuteAndSend( command );
				// Exists defaults to false in case the output value cannot be read.
				exists = false;
				SqlHelper.GetValue( command, Variables.Exists, ref exists );
				}
			}
		}

	// STORED PROCEDURE End
	}
