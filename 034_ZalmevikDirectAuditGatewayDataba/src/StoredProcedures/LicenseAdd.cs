using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Xml.Serialization;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
	{
	// STORED PROCEDURE Start

	public class LicenseAdd: GatewayStoredProcedure< LicenseAdd, LicenseAdd.Input, LicenseAdd.Output, LicenseAdd.Variables >
		{
		// Stored procedure call parameters
		public enum Variables
			{
			/// <summary>
			/// LicenseKey is the key to insert; Count reports how many rows the insert added.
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
			[SqlFacet( MaxSize = License.MaxLicenseStringLength )] string licenseKey,
			out int count
			)
			{
			// The version is checked first, then CanManageLicense, so nothing is written unless
			// both pass.
			CheckVersion( clientVersion );

			// Modify license keys
			if( !CanManageLicense )
				RaiseUnauthorizedException( "You have no permission to execute LicenseAdd stored procedure." );

			// A plain insert with no existence check, so a duplicate key depends on the table's
			// constraints to be refused.
			string sql = Build
				(
					"INSERT INTO", typeof (License),
					"(", License.LicenseKey, ")",
					"VALUES",
					"(", Variables.LicenseKey, ")",
					"SET", Variables.Count, "=@@ROWCOUNT"
				);
			using( var command = CreateCommand( sql ) )
				{
				var args = Parameters( new Input( licenseKey ) );
				// The parameter takes the type of the License.LicenseKey column so the bound value
				// matches the stored column.
				command.Parameters.AddRange( SqlHelper.DefineReferenceTableColumn( args, Variables.LicenseKey, License.LicenseKey ) );
				SqlContext.Pipe.ExecuteAndSend( command );
				// Count is set before the read so it stays 0 if the output is not returned.
				count = 0;
				SqlHelper.GetValue( command, Variables.Count, ref count );
				}

			// If something changed, change last update time
			if( count > 0 )
				SetInstallationLastUpdate();
			}
		}

	// STORED PROCEDURE End
	}
