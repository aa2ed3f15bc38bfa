/*
 * Looks up the Collector row whose binary security identifier matches the input and returns eleven
 * values as output parameters of a CLR stored procedure, including the collector and audit store
 * database versions. Count tells the caller whether a row was found. The Variables enum lists each
 * parameter with its direction, and the Input and Output structs bind fields to those members,
 * giving SQL types and sizes for outputs. StoredProcedure checks the client version and builds a
 * SELECT into the output variables followed by a SET of Count from @@ROWCOUNT. It runs that
 * through the SQL context pipe, then reads the outputs back only when Count is positive.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	/// <summary>
	/// Same lookup as CollectorGet, with CollectorVersion and AuditStoreDBVersion placed between
	/// StateDescription and Count in both the out parameter list and the Variables enum.
	/// </summary>
	public class CollectorGetV2_1 : AuditDatabaseStoredProcedure <CollectorGetV2_1, CollectorGetV2_1.Input, CollectorGetV2_1.Output, CollectorGetV2_1.Variables>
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
			/// <summary>CollectorVersion</summary>
			[OutputMapping((int)Variables.CollectorVersion, System.Data.SqlDbType.NVarChar, 255)]
			public string CollectorVersion;
			/// <summary>AuditStoreDBVersion</summary>
			[OutputMapping((int)Variables.AuditStoreDBVersion, System.Data.SqlDbType.NVarChar, 255)]
			public string AuditStoreDBVersion;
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
			/// <summary>CollectorVersion</summary>
			[Variable(Direction.Output)]
			CollectorVersion,
			/// <summary>AuditStoreDBVersion</summary>
			[Variable(Direction.Output)]
			AuditStoreDBVersion,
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
			out string collectorVersion,
			out string auditStoreDBVersion,
			out int count)
		{
			// The client version check runs before any SQL is built or executed.
			CheckVersion(clientVersion);
			// Each ToSql assigns a Collector column to the output variable of the same name,
			// except CurrentTime, which takes GETUTCDATE(), the server's UTC time at query time.
			// The trailing SET reads @@ROWCOUNT straight after the SELECT, so Count holds how many
			// rows matched the sid: 0 when the collector is absent, 1 when one row has it.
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
						ToSql(Variables.StateDescription, "=", Collector.StateDescription),
						ToSql(Variables.CollectorVersion, "=", Collector.CollectorVersion),
						ToSql(Variables.AuditStoreDBVersion, "=", Collector.AuditStoreDBVersion)
					),
				"FROM", typeof(Collector),
				"WHERE", Collector.CollectorSid, "=", Variables.CollectorSid,
				"SET", Variables.Count, "=@@ROWCOUNT"
				);

				// The command is disposed at the end of this block, after all output values have
				// been read from it.
				using (SqlCommand command = CreateCommand(sql))
				{
					// The Input wraps the sid under its CollectorSid mapping so the generated
					// parameter feeds the WHERE comparison.
					command.Parameters.AddRange(Parameters(new Input(collectorSid)));
					// Output parameters are populated only once this call has run the command, so
					// the reads below depend on coming after it.
					Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);

					// Set output parameters to proper defaults
					count = 0;
					// The out parameters need values on every path. When nothing matched, these
					// defaults are returned: empty strings, zeros, and SqlDateTime.MinValue, the
					// lowest date SQL datetime can store, used because DateTime.MinValue is
					// outside that range.
					collectorName = string.Empty;
					ipAddress = string.Empty;
					portNumber = 0;
					updateInterval = 0;
					StartupTime = SqlDateTime.MinValue.Value;
					lastUpdateTime = SqlDateTime.MinValue.Value;
					currentTime = SqlDateTime.MinValue.Value;
					state = 0;
					stateDescription = string.Empty;
					// The two version outputs default to empty strings, like the other text
					// fields.
					collectorVersion = string.Empty;
					auditStoreDBVersion = string.Empty;

					// Get the values returned by the procedure
					SqlHelper.GetValue(command, Variables.Count, ref count);
					// A positive Count is the only sign the SELECT found the collector; with Count
					// 0 each output stays at the default set above.
					if (count > 0)
					{
						SqlHelper.GetValue(command, Variables.CollectorName, ref collectorName);
						SqlHelper.GetValue(command, Variables.IPAddress, ref ipAddress);
						SqlHelper.GetValue(command, Variables.PortNumber, ref portNumber);
						SqlHelper.GetValue(command, Variables.UpdateInterval, ref updateInterval);
						SqlHelper.GetValue(command, Variables.StartupTime, ref StartupTime);
						SqlHelper.GetValue(command, Variables.LastUpdateTime, ref lastUpdateTime);
						SqlHelper.GetValue(command, Variables.CurrentTime, ref currentTime);
						// State comes back as a byte to match its TinyInt mapping, while the
						// Output struct types it as CollectorState.
						SqlHelper.GetValue(command, Variables.State, ref state);
						SqlHelper.GetValue(command, Variables.StateDescription, ref stateDescription);
						// The version columns are declared as NVarChar of 255 in the Output
						// struct, the same size as the name and state description.
						SqlHelper.GetValue(command, Variables.CollectorVersion, ref collectorVersion);
						SqlHelper.GetValue(command, Variables.AuditStoreDBVersion, ref auditStoreDBVersion);
						SqlHelper.GetValue(command, Variables.CurrentTime, ref currentTime);

					}
				}
		}

	}
}
