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

	public class LicenseRemove: GatewayStoredProcedure< LicenseRemove, LicenseRemove.Input, LicenseRemove.Output, LicenseRemove.Variables >
		{
		// Stored procedure call parameters
		public enum Variables
			{
			/// <summary>
			/// LicenseKey selects the rows to delete; Count returns how many were removed.
			/// </summary>
			[Variable ( Direction.Input )] LicenseKey,
			[Variable ( Direction.Output )] Count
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
			[OutputMapping ( 1, SqlDbType.Int )] public int Count;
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
			[SqlFacet ( MaxSize = License.MaxLicenseStringLength )] string licenseKey,
			out int count
			)
			{
			// The version is checked before the CanManageLicense right, as in LicenseAdd.
			CheckVersion( clientVersion );

			// Modify license keys
			if( !CanManageLicense )
				RaiseUnauthorizedException( "You have no permission to execute LicenseRemove stored procedure." );
			// A missing key deletes nothing and yields Count = 0 rather than an error.
			string sql = Build
				(
					"DELETE FROM", typeof (License),
					"WHERE", License.LicenseKey, "=", Variables.LicenseKey,
					"SET", Variables.Count, "=@@ROWCOUNT"
				);
			using( var command = CreateCommand( sql ) )
				{
				var args = Parameters( new Input( licenseKey ) );
				command.Parameters.AddRange( args );
				SqlContext.Pipe.ExecuteAndSend( command );
				// Count starts at 0 so a failed read never triggers the update below.
				count = 0;
				SqlHelper.GetValue( command, Variables.Count, ref count );
				}

			// If something changed, change last update
			if( count > 0 )
				SetInstallationLastUpdate();
			}
		}

	// STORED PROCEDURE End
	}
