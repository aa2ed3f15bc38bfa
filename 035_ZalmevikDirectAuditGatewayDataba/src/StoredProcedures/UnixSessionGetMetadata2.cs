/*
 * Reads replay metadata for one audited Unix session from a chosen audit store database and hands
 * it back through SQL output parameters. The CLR procedure checks the client version and resets
 * every output to false, an empty GUID or SQL null. It then opens a connection to the store and
 * runs an existence query for the session. Only when the session is found does it check replay
 * permission, read the database GUID through DatabaseGuidGet and run one batch that fills the
 * header and command-range outputs. Input, Output and Variables describe the same parameters to
 * the generic base class, and any SqlException is passed to RaiseError.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq.Expressions;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.ResultClasses;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	/// <summary>
	/// The base class is given this type plus its three descriptor types, so the mapping attributes
	/// below must agree with the parameters the method actually builds.
	/// </summary>
	public class UnixSessionGetMetadata2 : GatewayStoredProcedure<
		UnixSessionGetMetadata2,
		UnixSessionGetMetadata2.Input, UnixSessionGetMetadata2.Output,
		UnixSessionGetMetadata2.Variables>
	{
		/// <summary>
		/// Input takes mapping slots 0 and 1, and Output carries on from 2 to 10, so each procedure
		/// parameter has its own index.
		/// </summary>
		public struct Input
		{
			[InputMapping(0)]
			public Guid SessionId;

			[InputMapping(1)]
			public int AuditStoreDatabaseId;
					  
			public Input(Guid sessionId, int auditStoreDatabaseId)
			{
				AuditStoreDatabaseId = auditStoreDatabaseId; 
				SessionId = sessionId;
			}
		}

		/// <summary>
		/// The nullable fields match the outputs marked IsNullable, which stay SQL null when the
		/// session has no commands with Sequence above zero.
		/// </summary>
		public struct Output
		{
			[OutputMapping(2, SqlDbType.Bit)]
			public bool Exists;
			
			[OutputMapping(3, SqlDbType.UniqueIdentifier)]
			public Guid DatabaseGuid;
			
			[OutputMapping(4, SqlDbType.Bit)]
			public bool IsHeadRecord;
			
			[OutputMapping(5, SqlDbType.DateTime)]
			public DateTime? EndTime;
			
			[OutputMapping(6, SqlDbType.BigInt)]
			public long? MinTimeStamp;
			
			[OutputMapping(7, SqlDbType.BigInt)]
			public long? MaxTimeStamp;

			[OutputMapping(8, SqlDbType.Int)]
			public int? MinSequence;
			
			[OutputMapping(9, SqlDbType.Int)]
			public int? MaxSequence;

			[OutputMapping(10, SqlDbType.Bit)]
			public bool AgentConnected;
		}

		// must match stored procedure parameter names
		public enum Variables
		{
			/// <summary>
			/// Entries are read by name through SqlHelper.GetValue, so renaming one here breaks the
			/// lookup of the matching @ parameter.
			/// </summary>
			[Variable(Direction.Input)] 
			SessionId,

			[Variable(Direction.Input)] 
			AuditStoreDatabaseId,

			//
			// output parameters must appear after in the order of output
			// mapping attribution
			//
			[Variable(Direction.Output)] 
			Exists,

			[Variable(Direction.Output)] 
			DatabaseGuid,

			[Variable(Direction.Output)] 
			IsHeadRecord,

			[Variable(Direction.Output)] 
			EndTime,

			[Variable(Direction.Output)] 
			MinTimeStamp,

			[Variable(Direction.Output)] 
			MaxTimeStamp,
			
			[Variable(Direction.Output)] 
			MinSequence,

			[Variable(Direction.Output)] 
			MaxSequence,

			[Variable(Direction.Output)]
			AgentConnected
		};
	
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
			string clientVersion,
			Guid sessionId, 
			int auditStoreDatabaseId,
			
			out bool exists,
			out Guid databaseGuid, 
			out bool isHeadRecord, 
			[SqlFacet(IsNullable = true)]
			out SqlDateTime endTime,
			[SqlFacet(IsNullable = true)]
			out SqlInt64 minTimeStamp,
			[SqlFacet(IsNullable = true)]
			out SqlInt64 maxTimeStamp,
			[SqlFacet(IsNullable = true)]
			out SqlInt32 minSequence,
			[SqlFacet(IsNullable = true)]
			out SqlInt32 maxSequence,
			out bool agentConnected)
		{
			// The version check comes before any connection is opened.
			CheckVersion(clientVersion);

			// C# requires every out parameter to be assigned, and these defaults are what the
			// caller gets when the session id is not found in the store.
			exists = false;
			databaseGuid = Guid.Empty;
			isHeadRecord = false;
			endTime = SqlDateTime.Null;
			minTimeStamp = SqlInt64.Null;
			maxTimeStamp = SqlInt64.Null;
			minSequence = SqlInt32.Null;
			maxSequence = SqlInt32.Null;
			agentConnected = false;
			
			string connectionString = null;

			try
			{
				// The lookup sits inside the try, so a SqlException raised here also reaches
				// RaiseError.
				connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
				using (var connection = new SqlConnection(connectionString))
				{
					connection.Open();

					//
					// check the existence of specified session to ensure the
					// input session id is valid
					//
					string sql =
						" IF EXISTS(SELECT  [Session].[SessionId] " +
						" FROM  [Session] " +
						" WITH (NOLOCK) " +
						" WHERE  [Session].[SessionId]  =  @SessionId  ) " +
						" SET  @Exists  = 1 " +
						" ELSE SET  @Exists  = 0 ";
					using (var command = CreateCommand(connection, sql))
					{
						command.Parameters.AddRange(new[]
						{
							InputParameter("@SessionId", typeof(Guid), sessionId),
							InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
							OutputParameter("@Exists", SqlDbType.Bit)
						});
						// The batch sets @Exists to 1 or 0, and that value is then copied into
						// exists.
						command.ExecuteNonQuery();
						SqlHelper.GetValue(command, Variables.Exists, ref exists);
					}
					
					// For an unknown session the procedure returns Exists = false without running
					// the permission check or the metadata queries.
					if (exists)
					{
						if (!CanReplayAuditTrail(sessionId, auditStoreDatabaseId))
						{
							RaiseUnauthorizedException("You have no permission to replay this Unix session");
						}

						using (var command = CreateCommand(connection, "DatabaseGuidGet", true))
						{
							command.Parameters.Add(
								new SqlParameter
								{
									ParameterName = "@Guid",
									SqlDbType = SqlDbType.UniqueIdentifier,
									Direction = ParameterDirection.Output
								});

							command.ExecuteNonQuery();
							// The cast assumes DatabaseGuidGet returned a value; a DBNull would
							// raise InvalidCastException, which the SqlException handler does not
							// catch.
							databaseGuid = (Guid)command.Parameters["@Guid"].Value;
						}
						
						// get metadata
						sql =
							" SET  @IsHeadRecord  = 0 " +
							" SET  @AgentConnected  = 0 " +
							" SELECT  " +
							"  @IsHeadRecord  =  [Session].[IsHeadRecord] " +
							" ,   @EndTime  =  [Session].[EndTime] " +
							" ,   @AgentConnected  =  CAST((CASE WHEN DATEDIFF(SECOND,  [Agent].[LastUpdateTime]  , GETUTCDATE()) <=  [Agent].[UpdateInterval]  THEN 1 ELSE 0 END) AS BIT)   " +
							" FROM  [Session] " +
							" WITH (NOLOCK) " +
							" LEFT JOIN  [Agent] " +
							" WITH (NOLOCK) " +
							" ON  [Session].[AgentSid]  =  [Agent].[AgentSid] " +
							" WHERE  [Session].[SessionId]  =  @SessionId " +
							" SELECT" +
							"  @MinTimeStamp  = MIN(  [Command].[TimeStamp]  )," +
							"  @MaxTimeStamp  = MAX(  [Command].[TimeStamp]  )," +
							"  @MinSequence  = MIN(  [Command].[Sequence]  )," +
							"  @MaxSequence  = MAX(  [Command].[Sequence]  ) " +
							" FROM  [Command] " +
							" WITH (NOLOCK) " +
							" WHERE  [Command].[SessionId]  =  @SessionId " +
							" AND  [Command].[Sequence]  > 0 ";

						// @IsHeadRecord and @AgentConnected are preset to 0 because a SELECT
						// assignment that matches no rows leaves its variables unchanged.
						// AgentConnected is 1 when the agent's last update is no older than its
						// UpdateInterval in seconds. For example, an update 50 s ago with an
						// interval of 60 gives 1, and one 90 s ago gives 0. A session with no
						// matching Agent row gets a NULL comparison, so it falls to ELSE 0.
						using (var command = CreateCommand(connection, sql))
						{
							// The second SELECT aggregates only commands with Sequence > 0, so a
							// session without such rows leaves all four timestamp and sequence
							// outputs NULL.
							command.Parameters.AddRange(new[]
							{
								InputParameter("@SessionId", typeof(Guid), sessionId),
								InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
								OutputParameter("@DatabaseGuid", SqlDbType.UniqueIdentifier),
								OutputParameter("@IsHeadRecord", SqlDbType.Bit),
								OutputParameter("@EndTime", SqlDbType.DateTime),
								OutputParameter("@MinTimeStamp", SqlDbType.BigInt),
								OutputParameter("@MaxTimeStamp", SqlDbType.BigInt),
								OutputParameter("@MinSequence", SqlDbType.Int),
								OutputParameter("@MaxSequence", SqlDbType.Int),
								OutputParameter("@AgentConnected", SqlDbType.Bit)
							});
							command.ExecuteNonQuery();
							// Each value is read back by its Variables name, and NULL results keep
							// the SQL null types set earlier.
							SqlHelper.GetValue(command, Variables.IsHeadRecord, ref isHeadRecord);
							SqlHelper.GetValue(command, Variables.EndTime, ref endTime);
							SqlHelper.GetValue(command, Variables.MinTimeStamp, ref minTimeStamp);
							SqlHelper.GetValue(command, Variables.MaxTimeStamp, ref maxTimeStamp);
							SqlHelper.GetValue(command, Variables.MinSequence, ref minSequence);
							SqlHelper.GetValue(command, Variables.MaxSequence, ref maxSequence);
							SqlHelper.GetValue(command, Variables.AgentConnected, ref agentConnected);
						}
					}
				}
			}
			catch (SqlException exception)
			{
				// Only SqlException is handled here, and that includes failures from the lookup,
				// from Open and from any of the three commands.
				RaiseError(exception);
			}
		}
	}
}
