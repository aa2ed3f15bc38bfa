using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
	{
	// STORED PROCEDURE Start

	public class ManagementDatabaseList: GatewayStoredProcedure< ManagementDatabaseList, ManagementDatabaseList.Input, ManagementDatabaseList.Output, ManagementDatabaseList.Variables >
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
			/// Column order 0 to 3 must match the ManagementDatabase table, because AllColumns
			/// returns its columns in that order.
			/// </summary>
			[ColumnMapping ( typeof( ManagementDatabase ), 0 )] public int Id;
			[ColumnMapping ( typeof( ManagementDatabase ), 1 )] public Guid Guid;
			[ColumnMapping ( typeof( ManagementDatabase ), 2 )] public string Server;
			[ColumnMapping ( typeof( ManagementDatabase ), 3 )] public string Database;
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
			// Listing linked databases checks only the client version; no further right is tested.
			CheckVersion( clientVersion );

			// Every linked management database is returned; with none linked the result set is
			// empty.
			string sql = Build
				(
					"SELECT", AllColumns,
					"FROM", typeof( ManagementDatabase )
				);
			using( var command = CreateCommand( sql ) )
				{
				SqlContext.Pipe.ExecuteAndSend( command );
				}
			}
		}

	// STORED PROCEDURE End
	}
