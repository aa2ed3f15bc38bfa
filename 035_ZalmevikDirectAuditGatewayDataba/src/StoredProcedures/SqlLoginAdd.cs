/*
 * Creates a SQL Server login with a password on behalf of a caller who has permission to manage
 * SQL logins. It first writes a trace entry over the context connection with the password replaced
 * by asterisks, then checks permission, then builds and runs a CREATE LOGIN statement from the
 * quoted login name and password. Output is empty because nothing is returned.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class SqlLoginAdd : GatewayStoredProcedure<SqlLoginAdd, SqlLoginAdd.Input, SqlLoginAdd.Output, SqlLoginAdd.Variables>
	{
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, string login, string password)
		{
			CheckVersion(clientVersion);
			// The trace uses its own context connection, which is disposed before the login is
			// created.
			using (var trace = new SqlConnection("context connection=true"))
			{
				trace.Open();
				// The trace is written before the permission check, so refused attempts are traced
				// as well, and the real password never appears in it.
				SqlTrace.Trace(trace, "exec SqlLoginAdd @login=N'{0}',@password=N'{1}'", login, "****************");
			}

			if (CanManageSQLLogin == false)
				RaiseUnauthorizedException("You have no permission to execute SqlLoginAdd stored procedure.");

			// CREATE LOGIN takes the login name as an identifier and the password as a literal, so
			// both are quoted by the helpers and concatenated into the statement text rather than
			// bound as parameters.
			var quoteName = SqlHelper.GetQuoteName(login);
			var quoteStringPassword = SqlHelper.GetQuoteNameWithSingleQuote(password);

			var commandText = string.Concat("CREATE LOGIN ", quoteName, " WITH PASSWORD = ", quoteStringPassword);
			using (var command = CreateCommand(commandText))
			{
				// Add parameters...
				command.Parameters.AddRange
					(
					 new[]
					 	{
							 InputParameter("@" + Variables.Login, typeof(string), login), 
							 InputParameter("@" + Variables.Password, typeof(string), password)
						}
					);

				SqlContext.Pipe.ExecuteAndSend(command);
			}
		}

		// ReSharper disable UnusedMember.Global
		// ReSharper disable ClassNeverInstantiated.Local
		public struct Input
		{
			[InputMapping((int)Variables.Login)]
			public string Login;
			/// <summary>
			/// MaskTraceValue marks the password so it is masked when this value is traced.
			/// </summary>
			[InputMapping((int)Variables.Password)]
			[MaskTraceValue]
			public string Password;
			public Input(string login, string password)
			{
				Login = login;
				Password = password;
			}
		}
		// ReSharper restore ClassNeverInstantiated.Local
		// ReSharper restore UnusedMember.Global

		public enum Variables
		{
			[Variable(Direction.Input)]
			Login,
			[Variable(Direction.Input)]
			Password
		}
	    public struct Output { }
	}
}
