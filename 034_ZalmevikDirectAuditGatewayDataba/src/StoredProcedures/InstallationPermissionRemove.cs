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

	public class InstallationPermissionRemove: GatewayStoredProcedure< InstallationPermissionRemove, InstallationPermissionRemove.Input, InstallationPermissionRemove.Output, InstallationPermissionRemove.Variables >
		{
		// Stored procedure call parameters
		public enum Variables
			{
			/// <summary>
			/// The enum order and Direction attributes define the SQL variables that Build
			/// references by name; TrusteeSid is bound from Input and Count is read back after
			/// execution.
			/// </summary>
			[Variable ( Direction.Input )] TrusteeSid,
			[Variable ( Direction.Output )] Count
			}

		// Input mapping
		[SuppressMessage( "ReSharper", "InconsistentNaming" )]
		public struct Input
			{
			[InputMapping ( 0 )] public byte[] TrusteeSid;

			public Input ( byte[] trusteeSid )
				{
				TrusteeSid = trusteeSid;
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
		public static void StoredProcedure (
			[SqlFacet( MaxSize = MaxClientVersionLength )] string clientVersion,
			[SqlFacet ( MaxSize = SidHelper.MaxSidLength )] byte[] trusteeSid,
			out int count
			)
			{
			// The client version is checked before the permission test, so an outdated client is
			// rejected even if it holds the right.
			CheckVersion( clientVersion );

			// Only callers allowed to change installation permissions may delete rows; everyone
			// else is stopped before any SQL runs.
			if( !CanChangeInstallationPermission )
				RaiseUnauthorizedException( "You have no permission to execute InstallationPermissionRemove stored procedure." );

			// Count stays 0 if the output variable cannot be read back.
			count = 0;
			// Deletes every permission row for the given SID; Count is 0 when the SID has no rows,
			// so an unknown SID is not an error.
			string sql = Build
				(
					"DELETE FROM", typeof (InstallationPermission),
					"WHERE", InstallationPermission.TrusteeSid, "=", Variables.TrusteeSid,
					"SET", Variables.Count, "=@@ROWCOUNT"
				);
			using( var command = CreateCommand( sql ) )
				{
				var args = Parameters( new Input( trusteeSid ) );
				command.Parameters.AddRange( args );
				SqlContext.Pipe.ExecuteAndSend( command );
				SqlHelper.GetValue( command, Variables.Count, ref count );
				}
			}
		}

	// STORED PROCEDURE End
	}
