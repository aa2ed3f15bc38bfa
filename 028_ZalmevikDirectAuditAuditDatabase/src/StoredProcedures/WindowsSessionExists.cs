/*
 * Reports whether a row with the given session id exists in the Session table. The SQL sets the
 * bit output parameter @Exists, the command runs through the SqlContext pipe, and
 * SqlHelper.GetValue copies the result into the out argument, keyed by Variables.Exists. Exists
 * has index 1 in Variables and Output, which is also its position in the parameter array.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	public class WindowsSessionExists : AuditDatabaseStoredProcedure<WindowsSessionExists, WindowsSessionExists.Input, WindowsSessionExists.Output, WindowsSessionExists.Variables>
	{
		[StoredProcedure( ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector" )]
		public static void StoredProcedure( string clientVersion, Guid sessionId, out bool exists )
		{
			CheckVersion( clientVersion );

			// Checks [Session], not [WashSession]. Both branches assign @Exists, so after
			// execution it holds 1 or 0.
			string StoreWashSession =
				@" IF EXISTS(SELECT 1 FROM  [Session]  WHERE  [Session].[SessionId]  =  @SessionId  )  SET  @Exists  =  1  ELSE  SET  @Exists  =  0 ";

			using( SqlCommand command = CreateCommand( StoreWashSession ) )
			{
				command.Parameters.AddRange( new SqlParameter[] {
					InputParameter( "@SessionId", typeof(Guid), sessionId ),
					OutputParameter( "@Exists", System.Data.SqlDbType.Bit, 0 )
				} );

				SqlContext.Pipe.ExecuteAndSend( command );

				// Retrieve output parameters.
				exists = false;
				// exists is preset to false because C# requires a ref argument to be definitely
				// assigned, and it keeps that value if GetValue does not overwrite it.
				SqlHelper.GetValue<bool>( command, Variables.Exists, ref exists );
			}
		}

		public struct Input
		{
			[InputMapping( 0 )]
			public Guid SessionId;

			public Input( Guid sessionId )
			{
				this.SessionId = sessionId;
			}
		}

		public struct Output
		{
			[OutputMapping( 1, SqlDbType.Bit )]
			public bool Exists;
		}

		public enum Variables
		{
			[Variable( Direction.Input )]SessionId = 0,
			[Variable( Direction.Output )]Exists
		}
	}
}
