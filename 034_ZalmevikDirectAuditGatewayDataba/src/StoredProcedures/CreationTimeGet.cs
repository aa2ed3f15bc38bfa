using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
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

	public class CreationTimeGet: GatewayStoredProcedure< CreationTimeGet, CreationTimeGet.Input, CreationTimeGet.Output, CreationTimeGet.Variables >
		{
		// Stored procedure call parameters
		public enum Variables
			{
			/// <summary>
			/// The only variable is the output; the procedure takes no input besides the client
			/// version.
			/// </summary>
			[Variable ( Direction.Output )] CreationTime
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
			[OutputMapping ( 0, SqlDbType.DateTime )] public DateTime CreationTime;
			}

		/// <summary>
		/// Returns the time of assembly's creation in the database.
		/// <para>Unlike <see cref="AssemblyUpdatedTimeGet"/>, this stored procedure doesn't enforce assembly check
		/// to avoid circular dependency.</para>
		/// </summary>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
			[SqlFacet( MaxSize = MaxClientVersionLength )] string clientVersion,
			out DateTime creationTime
			)
			{
			CheckVersion( clientVersion );

			// Looks up this assembly's own row in sys.assemblies by its name, so the result
			// follows whatever name it was deployed under.
			string sql = Build
				(
					"SELECT", Variables.CreationTime, "=", string.Format( "sys.assemblies.create_date FROM sys.assemblies WHERE sys.assemblies.name = '{0}'", Assembly.GetExecutingAssembly().GetName().Name )
				);
			using( var command = CreateCommand( sql ) )
				{
				var args = Parameters( default ( Input ) );
				command.Parameters.AddRange( args );
				SqlContext.Pipe.ExecuteAndSend( command );

				// Starts at the SQL Server minimum date, which is left in place if no row matches
				// and the output stays unset.
				creationTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
				SqlHelper.GetValue( command, Variables.CreationTime, ref creationTime );
				// We need to convert to UTC time, because we must return time in proper date/time format for the application
				// which is supposed to run on the client side. By default CLR stored procedures run in the host machine
				// time zone, so we explicitly convert it to UTC.
				creationTime = creationTime.ToUniversalTime();
				}
			}
		}

	// STORED PROCEDURE End
	}
