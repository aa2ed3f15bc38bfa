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

	public class LicenseList: GatewayStoredProcedure< LicenseList, LicenseList.Input, LicenseList.Output, LicenseList.Variables >
		{
		// Stored procedure call parameters
		public enum Variables
			{
			}

		// Input mapping
		[SuppressMessage( "ReSharper", "InconsistentNaming" )]
		public struct Input
			{
			}

		// Output mapping
		[SuppressMessage( "ReSharper", "InconsistentNaming" )]
		public struct Output
			{
			/// <summary>
			/// Each result row carries only the key, taken from the first column of the License
			/// table.
			/// </summary>
			[ColumnMapping ( typeof( License ), 0 )] public string LicenseKey;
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
			[SqlFacet( MaxSize = MaxClientVersionLength )] string clientVersion
			)
			{
			// Listing keys checks only the client version; no license management right is
			// required.
			CheckVersion( clientVersion );

			// All columns are returned unfiltered, so an empty table gives an empty result set,
			// not an error.
			string sql = Build
				(
					"SELECT", AllColumns,
					"FROM", typeof( License )
				);
			using( var command = CreateCommand( sql ) )
				{
				// Rows go straight to the caller through the pipe rather than being buffered here.
				SqlContext.Pipe.ExecuteAndSend( command );
				}
			}
		}

	// STORED PROCEDURE End
	}
