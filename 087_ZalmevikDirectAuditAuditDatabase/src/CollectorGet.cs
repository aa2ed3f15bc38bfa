/*
 * Looks up one Collector row by its binary security identifier and returns its fields to the SQL
 * caller as output parameters of a CLR stored procedure. The Variables enum names each parameter
 * and its direction, while Input and Output tie struct fields to those members through mapping
 * attributes, with SQL types and sizes for the outputs. StoredProcedure checks the client version
 * and builds a SELECT that assigns columns to output variables, then stores @@ROWCOUNT in Count.
 * It runs that through the SQL context pipe and copies the outputs back only when a row matched.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// The Obsolete attribute makes the compiler warn wherever this class is used; CollectorGetV2_1
    /// does the same lookup and also returns CollectorVersion and AuditStoreDBVersion.
    /// </summary>
    [Obsolete("19.39.0.0")]
	public class CollectorGet : AuditDatabaseStoredProcedure <CollectorGet, CollectorGet.Input, CollectorGet.Output, CollectorGet.Variables>
	{
		/// <summary>Inputs and Outputs</summary>
		public struct Input
		{
			/// <summary>CollectorSid</summary>
			[InputMapping((int)Variables.CollectorSid)]
			public byte[] CollectorSid;

			/// <summary>Constructor</summary>
			public Input(byte[] collectorSid)
			{
				CollectorSid = collectorSid;
			}
		}

		/// <summary>Inputs and Outputs</summary>
		public struct Output
		{
			/// <summary>CollectorName</summary>
			[OutputMapping((int)Variables.CollectorName, System.Data.SqlDbType.NVarChar, 255)]
			public string CollectorName;
			/// <summary>IPAddress</summary>
			[OutputMapping((int)Variables.IPAddress, System.Data.SqlDbType.NVarChar, 30)]
			public string IPAddress;
			/// <summary>PortNumber</summary>
			[OutputMapping((int)Variables.PortNumber, System.Data.SqlDbType.Int)]
			public int PortNumber;
			/// <summary>UpdateInterval</summary>
			[OutputMapping((int)Variables.UpdateInterval, System.Data.SqlDbType.Int)]
			public int UpdateInterval;
			/// <summary>StartupTime</summary>
			[OutputMapping((int)Variables.StartupTime, System.Data.SqlDbType.DateTime)]
			public DateTime StartupTime;
			/// <summary>LastUpdateTime</summary>
			[OutputMapping((int)Variables.LastUpdateTime, System.Data.SqlDbType.DateTime)]
			public DateTime LastUpdateTime;
			/// <summary>CurrentTime</summary>
			[OutputMapping((int)Variables.CurrentTime, System.Data.SqlDbType.DateTime)]
			public DateTime CurrentTime;
			/// <summary>State</summary>
			[OutputMapping((int)Variables.State, System.Data.SqlDbType.TinyInt)]
			public CollectorState State;
			/// <summary>StateDescription</summary>
			[OutputMapping((int)Variables.StateDescription, System.Data.SqlDbType.NVarChar, 255)]
			public string StateDescription;
			/// <summary>Count</summary>
			[OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
			public int Count;
		}

		/// <summary>Inputs and Outputs</summary>
		public enum Variables
		{
			/// <summary>CollectorSid</summary>
			[Variable(Direction.Input)]
			CollectorSid,

			/// <summary>CollectorName</summary>
			[Variable(Direction.Output)]
			CollectorName,
			/// <summary>IPAddress</summary>
			[Variable(Direction.Output)]
			IPAddress,
			/// <summary>PortNumber</summary>
			[Variable(Direction.Output)]
			PortNumber,
			/// <summary>UpdateInterval</summary>
			[Variable(Direction.Output)]
			UpdateInterval,
			/// <summary>StartupTime</summary>
			[Variable(Direction.Output)]
			StartupTime,
			/// <summary>LastUpdateTime</summary>
			[Variable(Direction.Output)]
			LastUpdateTime,
			/// <summary>CurrentTime</summary>
			[Variable(Direction.Output)]
			CurrentTime,
			/// <summary>State</summary>
			[Variable(Direction.Output)]
			State,
			/// <summary>StateDescription</summary>
			[Variable(Direction.Output)]
			StateDescription,
			/// <summary>Count</summary>
			[Variable(Direction.Output)]
			Count,
		}

		/// <summary>Build the Stored Procedure</summary>
		[StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy="managementdb")]
		public static void StoredProcedure(
			string clientVersion,
			byte[] collectorSid,
			out string collectorName,
			out string ipAddress,
			out int portNumber,
			out int updateInterval,
			out DateTime StartupTime,
			out DateTime lastUpdateTime,
			out DateTime currentTime,
			out byte state,
			out string stateDescription,
			out int count)
		{
			// The client version is checked before any SQL is built or sent.
			CheckVersion(clientVersion);
			// Each ToSql pairs an output variable with "=" and a column, so the SELECT fills the
			// outputs; CurrentTime instead takes GETUTCDATE(), the server's UTC clock at query
			// time. The SET directly after the SELECT captures @@ROWCOUNT from it, so Count is the
			// number of matching rows, for example 0 when no collector has the sid.
			string sql = Build(
				"SELECT", List
					(
						ToSql(Variables.CollectorName, "=", Collector.CollectorName),
						ToSql(Variables.IPAddress, "=", Collector.IPAddress),
						ToSql(Variables.PortNumber, "=", Collector.PortNumber),
						ToSql(Variables.UpdateInterval, "=", Collector.UpdateInterval),
						ToSql(Variables.StartupTime, "=", Collector.StartupTime),
						ToSql(Variables.LastUpdateTime, "=", Collector.LastUpdateTime),
						ToSql(Variables.CurrentTime, "=", "GETUTCDATE()"),
						ToSql(Variables.State, "=", Collector.State),
						ToSql(Variables.StateDescription, "=", Collector.StateDescription)
					),
				"FROM", typeof(Collector),
				"WHERE", Collector.CollectorSid, "=", Variables.CollectorSid,
				"SET", Variables.Count, "=@@ROWCOUNT"
				);

			using (SqlCommand command = CreateCommand(sql))
			{
				// The Input's only field is mapped to Variables.CollectorSid, giving the WHERE
				// clause the value it compares against.
				command.Parameters.AddRange(Parameters(new Input(collectorSid)));
				// Output values exist only after this call runs the command, so every read below
				// must stay after it.
				Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);

				// Set output parameters to proper defaults
				count = 0;
				// Each out parameter must be assigned before return. These values are what a
				// caller gets when no row matched. SqlDateTime.MinValue is the smallest value SQL
				// datetime holds, whereas DateTime.MinValue lies outside that range.
				collectorName = string.Empty;
				ipAddress = string.Empty;
				portNumber = 0;
				updateInterval = 0;
				StartupTime = SqlDateTime.MinValue.Value;
				lastUpdateTime = SqlDateTime.MinValue.Value;
				currentTime = SqlDateTime.MinValue.Value;
				state = 0;
				stateDescription = string.Empty;

				// Get the values returned by the procedure
				SqlHelper.GetValue(command, Variables.Count, ref count);
				// Only a positive Count shows the collector was found; with Count 0 every output
				// keeps its default from above.
				if (count > 0)
				{
					SqlHelper.GetValue(command, Variables.CollectorName, ref collectorName);
					SqlHelper.GetValue(command, Variables.IPAddress, ref ipAddress);
					SqlHelper.GetValue(command, Variables.PortNumber, ref portNumber);
					SqlHelper.GetValue(command, Variables.UpdateInterval, ref updateInterval);
					SqlHelper.GetValue(command, Variables.StartupTime, ref StartupTime);
					SqlHelper.GetValue(command, Variables.LastUpdateTime, ref lastUpdateTime);
					SqlHelper.GetValue(command, Variables.CurrentTime, ref currentTime);
					// State is read as a byte to match its TinyInt mapping, though the Output
					// struct types it as CollectorState.
					SqlHelper.GetValue(command, Variables.State, ref state);
					SqlHelper.GetValue(command, Variables.StateDescription, ref stateDescription);
					SqlHelper.GetValue(command, Variables.CurrentTime, ref currentTime);
				}
			}
		}

	}
}
