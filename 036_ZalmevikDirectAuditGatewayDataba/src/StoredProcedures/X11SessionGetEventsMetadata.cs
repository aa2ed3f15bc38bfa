/*
 * Reports metadata for one X11 session in an audit store through output parameters: whether it
 * exists, the store's database GUID, its head-record and end-time fields, the sequence and
 * timestamp range of its events, and whether its agent is currently connected. All queries share
 * one connection and run in order. An existence check comes first. Only for an existing session
 * does it then run the replay permission check, the DatabaseGuidGet call, and one batch that reads
 * the session row and event aggregates. The outputs start at defaults, so a missing session
 * returns exists false and null ranges without any permission check.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using System.Transactions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class X11SessionGetEventsMetadata : GatewayStoredProcedure<X11SessionGetEventsMetadata, X11SessionGetEventsMetadata.Input, X11SessionGetEventsMetadata.Output, X11SessionGetEventsMetadata.Variables>
	{
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
		public static void StoredProcedure(string clientVersion, Guid sessionId, int auditStoreDatabaseId, out bool exists, out Guid databaseGuid, out bool isHeadRecord, [SqlFacet(IsNullable=true)] out SqlDateTime endTime, [SqlFacet(IsNullable=true)] out SqlInt32 minSequence, [SqlFacet(IsNullable=true)] out SqlInt32 maxSequence, [SqlFacet(IsNullable=true)] out SqlInt64 minTimeStamp, [SqlFacet(IsNullable=true)] out SqlInt64 maxTimeStamp, out bool agentConnected)
		{
			CheckVersion(clientVersion);

			// Set default output value
			exists = false;
			// C# requires every out parameter to be assigned before the method returns, and these
			// defaults are what the caller sees whenever a later step is skipped.
			databaseGuid = Guid.Empty;
			isHeadRecord = false;
			endTime = SqlDateTime.Null;
			minSequence = SqlInt32.Null;
			maxSequence = SqlInt32.Null;
			minTimeStamp = SqlInt64.Null;
			maxTimeStamp = SqlInt64.Null;
			agentConnected = false;

			string connectionString = null;
			string sqlText = null;

			try
			{
				connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);

				using (SqlConnection connection = new SqlConnection(connectionString))
				{
					connection.Open();

					// NOLOCK lets the existence check read without waiting on locks held by
					// writers of the Session table, at the cost of possibly seeing uncommitted
					// rows.
					sqlText = @" IF EXISTS(SELECT  [Session].[SessionId]  FROM  [Session]  WITH (NOLOCK)  WHERE  [Session].[SessionId]  =  @SessionId  )  SET  @Exists  = 1  ELSE SET  @Exists  = 0 ";

					using (SqlCommand command = CreateCommand(connection, sqlText))
					{
						// Add input and output parameters.
						command.Parameters.AddRange(new SqlParameter[]
						{
							InputParameter("@SessionId", typeof(Guid), sessionId),
							InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
							OutputParameter("@Exists", System.Data.SqlDbType.Bit, 0),
						});

						command.ExecuteNonQuery();

						// Get output parameter values
						SqlHelper.GetValue(command, Variables.Exists, ref exists);
					}

					// Permission is only checked for a session that exists; for a missing one the
					// method skips to the end with the defaults above.
					if (exists)
					{
						if (false == CanReplayAuditTrail(sessionId, auditStoreDatabaseId))
						{
							RaiseUnauthorizedException("You have no permission to replay this Linux Desktop session");
						}

						using (SqlCommand command = CreateCommand(connection, "DatabaseGuidGet", true))
						{
							command.Parameters.Add(new SqlParameter
							{
								ParameterName = "@Guid",
								SqlDbType = SqlDbType.UniqueIdentifier,
								Direction = ParameterDirection.Output
							});

							command.ExecuteNonQuery();
							// The cast expects a GUID back; a DBNull value would throw
							// InvalidCastException here.
							databaseGuid = (Guid)command.Parameters["@Guid"].Value;
						}

						// The batch sets @IsHeadRecord and @AgentConnected to 0 first so they stay
						// 0 if no row matches. The LEFT JOIN keeps a session without an Agent row,
						// where the NULL DATEDIFF makes the CASE yield 0. With LastUpdateTime 90
						// seconds ago and UpdateInterval 120, 90 <= 120 gives connected 1; at 150
						// seconds it gives 0. MIN and MAX over a session with no events return
						// NULL, so the range outputs stay null.
						sqlText = @" SET  @IsHeadRecord  = 0  SET  @AgentConnected  = 0  SELECT    @IsHeadRecord  =  [Session].[IsHeadRecord]  ,   @EndTime  =  [Session].[EndTime]  ,   @AgentConnected  =  CAST((CASE WHEN DATEDIFF(SECOND,  [Agent].[LastUpdateTime]  , GETUTCDATE()) <=  [Agent].[UpdateInterval]  THEN 1 ELSE 0 END) AS BIT)    FROM  [Session]  WITH (NOLOCK)  LEFT JOIN  [Agent]  WITH (NOLOCK)  ON  [Session].[AgentSid]  =  [Agent].[AgentSid]  WHERE  [Session].[SessionId]  =  @SessionId  SELECT  @MinSequence  = MIN(  [X11Event].[SequenceNumber]  ),  @MaxSequence  = MAX(  [X11Event].[SequenceNumber]  ),  @MinTimeStamp  = MIN(  [X11Event].[TimeStamp]  ),  @MaxTimeStamp  = MAX(  [X11Event].[TimeStamp]  )  FROM  [X11Event]  WITH (NOLOCK)  WHERE  [X11Event].[SessionId]  =  @SessionId ";

						using (SqlCommand command = CreateCommand(connection, sqlText))
						{
							// Add input and output parameters.
							command.Parameters.AddRange(new SqlParameter[]
							{
								InputParameter("@SessionId", typeof(Guid), sessionId),
								InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
								OutputParameter("@DatabaseGuid", System.Data.SqlDbType.UniqueIdentifier, 0),
								OutputParameter("@IsHeadRecord", System.Data.SqlDbType.Bit, 0),
								OutputParameter("@EndTime", System.Data.SqlDbType.DateTime, 0),
                                OutputParameter("@MinSequence", System.Data.SqlDbType.Int, 0), 
								OutputParameter("@MaxSequence", System.Data.SqlDbType.Int, 0),
                                OutputParameter("@MinTimeStamp", System.Data.SqlDbType.BigInt, 0),
								OutputParameter("@MaxTimeStamp", System.Data.SqlDbType.BigInt, 0),
								OutputParameter("@AgentConnected", System.Data.SqlDbType.Bit, 0)
							});

							// ExecuteNonQuery runs the whole batch; its results arrive only
							// through the output parameters read below.
							command.ExecuteNonQuery();

							// Get output parameter values
							SqlHelper.GetValue(command, Variables.IsHeadRecord, ref isHeadRecord);
							SqlHelper.GetValue(command, Variables.EndTime, ref endTime);
							SqlHelper.GetValue(command, Variables.MinSequence, ref minSequence);
							SqlHelper.GetValue(command, Variables.MaxSequence, ref maxSequence);
							SqlHelper.GetValue(command, Variables.MinTimeStamp, ref minTimeStamp);
							SqlHelper.GetValue(command, Variables.MaxTimeStamp, ref maxTimeStamp);
							SqlHelper.GetValue(command, Variables.AgentConnected, ref agentConnected);
						}
					}
				}
			}
			catch (SqlException ex)
			{
				RaiseError(ex);
			}
		}

		/// <summary>
		/// Member positions double as indexes: Exists is 2 and AgentConnected is 10, matching the
		/// OutputMapping numbers in Output.
		/// </summary>
		public enum Variables
		{
			[Variable(Direction.Input)]
			SessionId,
			[Variable(Direction.Input)]
			AuditStoreDatabaseId,
			[Variable(Direction.Output)]
			Exists,
			[Variable(Direction.Output)]
			DatabaseGuid,
			[Variable(Direction.Output)]
			IsHeadRecord,
			[Variable(Direction.Output)]
			EndTime,
			[Variable(Direction.Output)]
			MinSequence,
			[Variable(Direction.Output)]
			MaxSequence,
			[Variable(Direction.Output)]
			MinTimeStamp,
			[Variable(Direction.Output)]
			MaxTimeStamp,
			[Variable(Direction.Output)]
			AgentConnected,
		}

		public struct Input
		{
			public Input(Guid sessionId, int auditStoreDatabaseId)
			{
				AuditStoreDatabaseId = auditStoreDatabaseId;
				SessionId = sessionId;
			}

			[InputMapping(0)]
			public Guid SessionId;
			[InputMapping(1)]
			public int AuditStoreDatabaseId;
		}

		public struct Output
		{
			[OutputMapping(2, SqlDbType.Bit)]
			public bool Exists;
			[OutputMapping(3, SqlDbType.UniqueIdentifier)]
			public Guid DatabaseGuid;
			[OutputMapping(4, SqlDbType.Bit)]
			public bool IsHeadRecord;
			/// <summary>
			/// Nullable fields mirror the outputs the SQL can leave NULL, such as the event ranges
			/// of a session without events.
			/// </summary>
			[OutputMapping(5, SqlDbType.DateTime)]
			public DateTime? EndTime;
			[OutputMapping(6, SqlDbType.Int)]
			public int? MinSequence;
			[OutputMapping(7, SqlDbType.Int)]
			public int? MaxSequence;
			[OutputMapping(8, SqlDbType.BigInt)]
			public long? MinTimeStamp;
			[OutputMapping(9, SqlDbType.BigInt)]
			public long? MaxTimeStamp;
			[OutputMapping(10, SqlDbType.Bit)]
			public bool AgentConnected;
		}
	}
}
