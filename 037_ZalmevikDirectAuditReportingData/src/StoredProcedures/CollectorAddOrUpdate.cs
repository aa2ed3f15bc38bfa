/*
 * Inserts or updates one Collector row keyed by its CollectorSid and reports the affected row
 * count. A single T-SQL batch checks whether a row with that sid exists. It inserts all ten
 * columns when none does, and otherwise updates the other nine columns of the matching row, then
 * stores @@ROWCOUNT in the Count variable. The ten procedure arguments are packed into Input and
 * bound as parameters, each variable tied to its Collector column. The batch is executed through
 * the SQL CLR pipe, and Count is read back into the out parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.ReportingDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
	public class CollectorAddOrUpdate : ReportingStoredProcedure<CollectorAddOrUpdate, CollectorAddOrUpdate.Input, CollectorAddOrUpdate.Output, CollectorAddOrUpdate.Variables>
	{
		/// <summary>
		/// Field order and mapping indices 0 to 9 follow the procedure's parameters after
		/// clientVersion, and the constructor takes them in the same order.
		/// </summary>
		public struct Input
		{
			[InputMapping(0)]
			public byte[] CollectorSid;
			[InputMapping(1)]
			public string CollectorName;
			[InputMapping(2)]
			public string IPAddress;
			[InputMapping(3)]
			public int PortNumber;
			[InputMapping(4)]
			public int UpdateInterval;
			[InputMapping(5)]
			public DateTime StartupTime;
			[InputMapping(6)]
			public DateTime LastUpdateTime;
			[InputMapping(7)]
			public byte State;
			[InputMapping(8)]
			public string StateDescription;
			[InputMapping(9)]
			public int AuditStoreDatabaseId;

			public Input(byte[] collectorSid, string collectorName, string ipAddress, int portNumber, int updateInterval, DateTime startupTime, DateTime lastUpdateTime, byte state, string stateDescription, int auditStoreDatabaseId)
			{
				CollectorSid = collectorSid;
				CollectorName = collectorName;
				IPAddress = ipAddress;
				PortNumber = portNumber;
				UpdateInterval = updateInterval;
				StartupTime = startupTime;
				LastUpdateTime = lastUpdateTime;
				State = state;
				StateDescription = stateDescription;
				AuditStoreDatabaseId = auditStoreDatabaseId;
			}
		}

		/// <summary>
		/// Index 10 places Count right after the ten inputs, matching its position as the eleventh
		/// member of Variables.
		/// </summary>
		public struct Output
		{
			[OutputMapping(10, SqlDbType.Int)]
			public int Count;
		}

		/// <summary>
		/// The ten Direction.Input members line up with the Input fields by position; Count is the
		/// only value flowing back out.
		/// </summary>
		public enum Variables
		{
			[Variable(Direction.Input)]
			CollectorSid,
			[Variable(Direction.Input)]
			CollectorName,
			[Variable(Direction.Input)]
			IPAddress,
			[Variable(Direction.Input)]
			PortNumber,
			[Variable(Direction.Input)]
			UpdateInterval,
			[Variable(Direction.Input)]
			StartupTime,
			[Variable(Direction.Input)]
			LastUpdateTime,
			[Variable(Direction.Input)]
			State,
			[Variable(Direction.Input)]
			StateDescription,
			[Variable(Direction.Input)]
			AuditStoreDatabaseId,

			[Variable(Direction.Output)]
			Count,
			
		}

		/// <summary>
		/// clientVersion is checked first, before any SQL is built or run.
		/// </summary>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
		public static void StoredProcedure(string clientVersion, byte[] collectorSid, string collectorName, string ipAddress, int portNumber, int updateInterval, DateTime startupTime, DateTime lastUpdateTime, byte state, string stateDescription, int auditStoreDatabaseId, out int count)
		{
			CheckVersion(clientVersion);

			// The existence test and the write run in one batch, so the branch is chosen on the
			// server. CollectorSid is the lookup key in both branches and is not among the updated
			// columns, so an existing row keeps its sid. Count is set after the END, taking
			// @@ROWCOUNT from whichever branch ran.
			string command = Build("IF NOT EXISTS(SELECT", 
					Collector.CollectorSid, 
						"FROM", typeof(Collector), 
							"WHERE", Collector.CollectorSid, "=", Variables.CollectorSid, ")",
						"BEGIN",
						"INSERT INTO", typeof(Collector), "(",
						List(Collector.CollectorSid, Collector.CollectorName, 
								Collector.IPAddress, Collector.PortNumber,
								Collector.UpdateInterval, Collector.StartupTime,
								Collector.LastUpdateTime, Collector.State,
								Collector.StateDescription, Collector.AuditStoreDatabaseId), 
							") VALUES(", 
						List(Variables.CollectorSid, Variables.CollectorName, 
								Variables.IPAddress, Variables.PortNumber,
								Variables.UpdateInterval, Variables.StartupTime, 
								Variables.LastUpdateTime, Variables.State, 
								Variables.StateDescription, Variables.AuditStoreDatabaseId), 
							")",
						"END ELSE",
						"BEGIN",
						"UPDATE", typeof(Collector), 
							"SET", 
							List(ToSql(Collector.CollectorName, "=", Variables.CollectorName), 
							     ToSql(Collector.IPAddress, "=", Variables.IPAddress), 
							     ToSql(Collector.PortNumber, "=", Variables.PortNumber), 
								 ToSql(Collector.UpdateInterval, "=", Variables.UpdateInterval),
								 ToSql(Collector.StartupTime, "=", Variables.StartupTime), 
								 ToSql(Collector.LastUpdateTime, "=", Variables.LastUpdateTime),
								 ToSql(Collector.State, "=", Variables.State),
								 ToSql(Collector.StateDescription, "=", Variables.StateDescription),
								 ToSql(Collector.AuditStoreDatabaseId, "=", Variables.AuditStoreDatabaseId)),
							"WHERE", Collector.CollectorSid, "=", Variables.CollectorSid,
						"END",
						"SET", Variables.Count, "=@@ROWCOUNT");

			using (SqlCommand comm = CreateCommand(command))
			{
				// Parameters builds the parameter set from the Input struct. Each nested
				// DefineReferenceTableColumn call receives the set returned by the call inside it
				// and ties one variable to its Collector column, ten calls for the ten inputs. The
				// outermost result is what AddRange adds, and the Count variable is not passed
				// through these calls.
				comm.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(
											SqlHelper.DefineReferenceTableColumn(
												SqlHelper.DefineReferenceTableColumn(
													SqlHelper.DefineReferenceTableColumn(
														SqlHelper.DefineReferenceTableColumn(
															SqlHelper.DefineReferenceTableColumn(
																SqlHelper.DefineReferenceTableColumn(
																	SqlHelper.DefineReferenceTableColumn(
																		SqlHelper.DefineReferenceTableColumn(
																			SqlHelper.DefineReferenceTableColumn(
																				Parameters(new Input(collectorSid, collectorName, ipAddress, portNumber, updateInterval, 
																									startupTime, lastUpdateTime, state, stateDescription, auditStoreDatabaseId)),
																									Variables.CollectorSid, Collector.CollectorSid),
																									Variables.CollectorName, Collector.CollectorName),
																									Variables.IPAddress, Collector.IPAddress),
																									Variables.PortNumber, Collector.PortNumber),
																									Variables.UpdateInterval, Collector.UpdateInterval),
																									Variables.StartupTime, Collector.StartupTime),
																									Variables.LastUpdateTime, Collector.LastUpdateTime),
																									Variables.State, Collector.State),
																									Variables.StateDescription, Collector.StateDescription),
																									Variables.AuditStoreDatabaseId, Collector.AuditStoreDatabaseId));

				// ExecuteAndSend runs the batch on the context connection and forwards any results
				// to the calling client.
				SqlContext.Pipe.ExecuteAndSend(comm);

				// Starting at 0 keeps the out parameter assigned even if GetValue leaves it
				// unchanged; otherwise it takes the @@ROWCOUNT value saved by the batch.
				count = 0;

				SqlHelper.GetValue(comm, Variables.Count, ref count);
			}
		}
	}
}
