using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <summary>
	/// If the calling user can manage the trace, exports the trace rows logged between fromDateTime and toDateTime,
	/// filtered by the session login names and host names, to the specified output file(traceFile).
	/// </summary>
	public class TraceExport : GatewayStoredProcedure<TraceExport, TraceExport.Input, TraceExport.Output, TraceExport.Variables>
	{
		/// <summary>
		/// If the calling user can manage the trace, exports the trace rows logged between fromDateTime and toDateTime,
		/// filtered by the session login names and host names, to the specified output file(traceFile).
		/// </summary>
		/// <returns>
		///    <para>Retval=0 : Succeeded.</para>
		///    <para>Retval=1 : Caller doesn't have enough permission. This error will happen although the calling user is a member of [role].[user] and is mapped to the member of [aceTrustee] via exe_AsUser.</para>
		///    <para>Retval=-n: Unknown error occurs in SQL Server.  '-n' is the error number.</para>
		/// </returns>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion,
			string traceFile,
			DateTime fromDateTime,
			DateTime toDateTime,
			string sessionLoginNames,
			string hostNames
			)
		{
			// Confirm this SQLClr component is compatible with the installed version of DirectAudit
			CheckVersion(clientVersion);

			// Check privilege
			if (!CanManageTrace())
				RaiseUnauthorizedException(@"You have no permission to execute TraceExport stored procedure.");

			// Runs only after the version check and the trace-management check; a caller who fails
			// either never reaches the export, because RaiseUnauthorizedException is expected to
			// end the call.
			SqlTrace.Export(traceFile, fromDateTime, toDateTime, sessionLoginNames, hostNames);
		}

		/// <summary>Input parameters</summary>
		public struct Input
		{
			/// <summary>
			/// InputMapping indexes count from zero after clientVersion, so TraceFile is the first
			/// procedure argument after the version string.
			/// </summary>
			[InputMapping(0)]
			public string TraceFile;
			[InputMapping(1)]
			public DateTime FromDateTime;
			[InputMapping(2)]
			public DateTime ToDateTime;
			[InputMapping(3)]
			public string SessionLoginNames;
			[InputMapping(4)]
			public string HostNames;

			/// <summary>
			/// Argument order must match the InputMapping indexes above; swapping the two DateTime
			/// values would compile but invert the export range.
			/// </summary>
			public Input(string traceFile, DateTime fromDateTime, DateTime toDateTime, string sessionLoginNames, string hostNames)
			{
				this.TraceFile = traceFile;
				this.FromDateTime = fromDateTime;
				this.ToDateTime = toDateTime;
				this.SessionLoginNames = sessionLoginNames;
				this.HostNames = hostNames;
			}
		}

		/// <summary>Declared variables</summary>
		public enum Variables
		{
			/// <summary>
			/// Each enum member names a declared variable and must keep the same order and spelling
			/// as the Input fields it binds to.
			/// </summary>
			[Variable(Direction.Input)]
			TraceFile,
			[Variable(Direction.Input)]
			FromDateTime,
			[Variable(Direction.Input)]
			ToDateTime,
			[Variable(Direction.Input)]
			SessionLoginNames,
			[Variable(Direction.Input)]
			HostNames
		}
	}
}
