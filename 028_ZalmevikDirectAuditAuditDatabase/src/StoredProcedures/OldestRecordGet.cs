using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using JetBrains.Annotations;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	/// <summary>
	/// Gets the oldest record in the audit database.
	/// </summary>
	public class OldestRecordGet : AuditDatabaseStoredProcedure<OldestRecordGet, OldestRecordGet.Input, OldestRecordGet.Output, OldestRecordGet.Variables>
	{
	    public struct Input { }
		// ReSharper disable PartialTypeWithSinglePart
		/// <summary>
		/// Variables for use in the command.
		/// </summary>
		public enum Variables
		{
			/// <summary>
			/// Output count.
			/// </summary>
			[Variable(Direction.Output)]
			Count,

			/// <summary>
			/// Output start-time.
			/// </summary>
			[Variable(Direction.Output)]
			StartTime
		}
		// ReSharper restore PartialTypeWithSinglePart

		/// <summary>
		/// Gets the oldest record in the audit database.
		/// </summary>
		/// <param name="clientVersion">The client's version, which will be checked against the strong-named assembly version.</param>
		/// <param name="count">Receives the number of records in the database (maximum 1).</param>
		/// <param name="startTime">Receives the start time of that record.</param>
		[NotNull, StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
		public static void StoredProcedure(
			String clientVersion,
			out Int32 count,
			[NotNull] out DateTime startTime
			)
		{
			// The version check runs before any output is assigned, so a mismatch fails the call
			// without touching the database.
			CheckVersion(clientVersion);

			// Defaults for an empty Session table: count 0 and the smallest SQL datetime, which
			// unlike DateTime.MinValue fits a DateTime output parameter.
			count = 0;
			startTime = SqlDateTime.MinValue.Value;

			// MIN over an empty table yields NULL rather than no row, so the variable is always
			// assigned and the type test below separates "no sessions" from a real time.
			var storedProcedure = Build
			(
				"SELECT", Variables.StartTime, "=",
				"MIN(",
				Session.StartTime,
				")",
				"FROM", typeof(Session)
			);

			using (var command = CreateCommand(storedProcedure))
			{
				command.Parameters.AddRange(Parameters(new Input()));

				// Executes the batch and sends any result to the client; the output variable is
				// read back afterwards.
				SqlContext.Pipe.ExecuteAndSend(command);

				Object oldestRecordStartTime = null;
				SqlHelper.GetValue(command, Variables.StartTime, ref oldestRecordStartTime);
				// NULL from MIN comes back as DBNull, not DateTime, so count stays 0 and the
				// defaults stand.
				if (oldestRecordStartTime is DateTime)
				{
					count = 1;
					startTime = (DateTime)oldestRecordStartTime;
				}
			}
		}

		// ReSharper disable PartialTypeWithSinglePart
		/// <summary>
		/// Output parameters returned from stored procedure.
		/// </summary>
		public struct Output
		{
			/// <summary>
			/// Gets or sets the output count.
			/// </summary>
			[OutputMapping(0, SqlDbType.Int)]
			public Int32 Count;

			/// <summary>
			/// Gets or sets the output start-time.
			/// </summary>
			[OutputMapping(1, SqlDbType.DateTime)]
			public DateTime StartTime;
		}
		// ReSharper restore PartialTypeWithSinglePart
	}
}
