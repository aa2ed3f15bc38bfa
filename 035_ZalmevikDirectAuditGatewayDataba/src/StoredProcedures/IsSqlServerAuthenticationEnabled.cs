/*
 * Reports whether the SQL Server instance accepts SQL Server logins as well as Windows logins,
 * returning the answer through an out parameter. It checks the client version, runs a one-line
 * query that writes a bit into an output parameter, then reads that parameter back into result.
 * Input is empty because the procedure takes nothing but the version string.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class IsSqlServerAuthenticationEnabled : GatewayStoredProcedure<IsSqlServerAuthenticationEnabled, IsSqlServerAuthenticationEnabled.Input, IsSqlServerAuthenticationEnabled.Output, IsSqlServerAuthenticationEnabled.Variables>
	{
		// ReSharper disable InconsistentNaming
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, out bool result)
		// ReSharper restore InconsistentNaming
		{
			CheckVersion(clientVersion);

			// SERVERPROPERTY('IsIntegratedSecurityOnly') is 1 when only Windows authentication is
			// allowed; ~ on the BIT flips it, so a Windows-only server yields 0 (false) and a
			// mixed-mode server yields 1 (true).
			var commandText = string.Concat
				(
				 " SELECT ", "@", Variables.Result, " = ~CAST( SERVERPROPERTY('IsIntegratedSecurityOnly') AS BIT) "
				);

			using (var command = CreateCommand(commandText))
			{
				// Add parameters...
				command.Parameters.AddRange
					(
					 new[]
					 	{
					 		OutputParameter("@" + Variables.Result, SqlDbType.Bit, 0)
						}
					);

				SqlContext.Pipe.ExecuteAndSend(command);
				// The out value must be definitely assigned before it can be passed by ref, so
				// false is the value kept if GetValue leaves it unchanged.
				result = false;
				SqlHelper.GetValue(command, Variables.Result, ref result);
			}
		}

		// ReSharper disable UnusedMember.Global
		// ReSharper disable ClassNeverInstantiated.Local
		public struct Output
		{
			/// <summary>
			/// Ties the Result field to the Result variable as a bit, matching the SqlDbType.Bit
			/// output parameter added above.
			/// </summary>
			[OutputMapping((int)Variables.Result, SqlDbType.Bit)]
			public bool Result;
		}
		// ReSharper restore ClassNeverInstantiated.Local
		// ReSharper restore UnusedMember.Global

		public enum Variables
		{
			[Variable(Direction.Output)]
			Result
		}
	    public struct Input { }
	}
}
