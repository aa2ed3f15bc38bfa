using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
	{
	// STORED PROCEDURE Start

	public class InstallationPermissionSet: GatewayStoredProcedure< InstallationPermissionSet, InstallationPermissionSet.Input, InstallationPermissionSet.Output, InstallationPermissionSet.Variables >
		{
		// Stored procedure call parameters
		public enum Variables
			{
			/// <summary>
			/// AceBuffer is the serialized, compressed list of new entries; Count reports how many
			/// rows were inserted.
			/// </summary>
			[Variable ( Direction.Input )] AceBuffer,
			[Variable ( Direction.Output )] Count
			}

		// Input mapping
		[SuppressMessage( "ReSharper", "InconsistentNaming" )]
		public struct Input
			{
			[InputMapping ( 0 )] public byte[] AceBuffer;

			public Input ( byte[] aceBuffer )
				{
				AceBuffer = aceBuffer;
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
			[CompressedStringFacet][SqlFacet ( MaxSize = SqlClrAceEntry.MaxSerializedBufferLength + BufferCompressedExcessLength )] byte[] aceBuffer,
			out int count
			)
			{
			CheckVersion( clientVersion );

			if( !CanChangeInstallationPermission )
				RaiseUnauthorizedException( "You have no permission to execute InstallationPermissionSet stored procedure." );

			count = 0;
			// The whole permission set is replaced by these entries, so an empty array leaves the
			// table empty.
			var ace = (AceEntry[])DeserializeBuffer( aceBuffer );
			// Fetch last installation permissions from the database
			var existingTrusteeSids = new List< byte[] >();
			// The current permissions are read through the context connection before anything
			// changes, so the removed trustees can be worked out against the old state.
			var executeResult = StoredProcedure< InstallationPermissionList, InstallationPermissionList.Input, InstallationPermissionList.Output, InstallationPermissionList.Variables >.Execute
				(
				"context connection=true",
				default ( InstallationPermissionList.Input )
				);
			// Only the SIDs are kept; they are compared with the new entries to find accounts that
			// no longer hold any permission.
			Permission.GetExistingTrusteeSids ( executeResult, o => existingTrusteeSids.Add( o.TrusteeSid ) );

			// Compare with the new permissions and calculate user accounts which will need to be deleted
			var removedUserAccounts = Permission.GetRemovedTrusteeSids ( ace, existingTrusteeSids );

			// Process user accounts
			UserAccountsAdd.Process ( ace );

			// Compose the transaction
			var sql = new StringBuilder();
			// Count is reset inside the batch so it matches the inserted rows even when the list
			// is empty.
			sql.AppendLine( ToSql( "SET", Variables.Count, "= 0" ) );
			// The transaction bits use regular T-SQL and not SqlClrStoredProcedure, because otherwize it messes with transacitons
			sql.AppendLine ( "BEGIN TRANSACTION" );
			sql.AppendLine ( "BEGIN TRY" );
			// Delete and inserts share one transaction, so a failed insert rolls back to the
			// previous permissions instead of leaving a partial set.
			sql.AppendLine( ToSql( "DELETE FROM", typeof( InstallationPermission ) ) );
			// One INSERT per entry, each adding its @@ROWCOUNT; three entries give Count = 3.
			foreach( var item in ace )
				{
				sql.AppendLine
					(
						ToSql (
						"INSERT INTO", typeof( InstallationPermission ),
						"(", List( InstallationPermission.TrusteeSid, InstallationPermission.TrusteeType, InstallationPermission.AccessRight ), ") VALUES (",
						List( item.TrusteeSid, item.TrusteeType.ToString(), item.AccessRight.ToString() ),
						")",
						"SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"
						)
					);
				}
			sql.AppendLine ( "COMMIT TRANSACTION" );
			sql.AppendLine ( "END TRY" );
			sql.AppendLine ( "BEGIN CATCH" );
			sql.AppendLine ( "ROLLBACK TRANSACTION" );
			// After a rollback no rows remain inserted, so Count is reset to 0 before the error is
			// rethrown.
			sql.AppendLine( ToSql( "SET", Variables.Count, "= 0" ) );
			sql.AppendLine ( "EXEC RethrowError");
			sql.AppendLine ( "END CATCH" );

			using( var command = CreateCommand( sql.ToString() ) )
				{
				var args = Parameters( new Input( aceBuffer ) );
				command.Parameters.AddRange( args );
				SqlContext.Pipe.ExecuteAndSend( command );
				// Count is read after the batch has run.
				SqlHelper.GetValue( command, Variables.Count, ref count );
				}

			// Remove unused trustee accounts
			Permission.RemoveUserAccounts( removedUserAccounts );
			}
		}

	// STORED PROCEDURE End
	}
