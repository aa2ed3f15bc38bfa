/*
 * Reports whether a SQL Server login, as opposed to a Windows login or group, with the given name
 * exists. A single IF EXISTS batch over sys.server_principals sets a bit output variable, which is
 * then read into exist. Input carries the login name and Output the bit.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class SqlLoginExist : GatewayStoredProcedure<SqlLoginExist, SqlLoginExist.Input, SqlLoginExist.Output, SqlLoginExist.Variables>
	{
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, string login, out bool exist)
		{
			CheckVersion(clientVersion);

			// Rows with type 'S' in sys.server_principals are SQL Server logins, so Windows logins
			// and groups with the same name do not count.
			var commandText = string.Concat
				(
				 " IF EXISTS ", "(", "SELECT sys.server_principals.name FROM sys.server_principals WHERE sys.server_principals.type = 'S' AND sys.server_principals.name = ",
				 		Variables.Login, " ", ") ",
				 "SET ", Variables.Exist, " = 1 ",
				 "ELSE ",
				 "SET ", Variables.Exist, " = 0 "
				);

			using (var command = SqlHelper.CreateCommand(commandText))
			{
				// Add parameters...
				command.Parameters.AddRange
					(
					 new[]
					 	{
					 		 InputParameter("@" + Variables.Login, typeof(string), login),
							 OutputParameter("@" + Variables.Exist, SqlDbType.Bit, 0)
						}
					);

				SqlContext.Pipe.ExecuteAndSend(command);
				// Get output parameter value...
				exist = false;
				// exist is set to false first because it must be assigned before being passed by
				// ref; the bit read from the output parameter then replaces it.
				SqlHelper.GetValue(command, Variables.Exist, ref exist);
			}
		}

		// ReSharper disable UnusedMember.Global
		// ReSharper disable ClassNeverInstantiated.Local
		public struct Input
		{
			[InputMapping((int)Variables.Login)]
			public string Login;
			public Input(string login)
			{
				Login = login;
			}
		}

		public struct Output
		{
			[OutputMapping((int)Variables.Exist, SqlDbType.Bit)]
			public bool Exist;
		}
		// ReSharper restore ClassNeverInstantiated.Local
		// ReSharper restore UnusedMember.Global

		public enum Variables
		{
			[Variable(Direction.Input)]
			Login,
			[Variable(Direction.Output)]
			Exist,
		}
	}
}
