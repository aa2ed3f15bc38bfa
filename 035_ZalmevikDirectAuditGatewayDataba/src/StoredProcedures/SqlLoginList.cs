/*
 * Streams the names of all SQL Server logins, the sys.server_principals rows of type 'S', to the
 * caller as a one-column result set after the client version check. It takes no parameters, so
 * Input and Variables are empty.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class SqlLoginList : GatewayStoredProcedure<SqlLoginList, SqlLoginList.Input, SqlLoginList.Output, SqlLoginList.Variables>
	{
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion)
		{
			CheckVersion(clientVersion);

			// The query is fixed text with no variables, so no parameters are added to the
			// command.
			var commandText = SqlHelper.Build("SELECT sys.server_principals.name FROM sys.server_principals WHERE sys.server_principals.type = 'S'");
			using (var command = SqlHelper.CreateCommand(commandText))
			{
				SqlContext.Pipe.ExecuteAndSend(command);
			}
		}

		// ReSharper disable UnusedMember.Global
		// ReSharper disable ClassNeverInstantiated.Local
		public struct Output
		{
			/// <summary>
			/// Describes the single name column of each row returned by the query.
			/// </summary>
			[ColumnMapping]
			public string Login;
		}
		// ReSharper restore ClassNeverInstantiated.Local
		// ReSharper restore UnusedMember.Global
	    public struct Input { }
	    public enum Variables { }
	}
}
