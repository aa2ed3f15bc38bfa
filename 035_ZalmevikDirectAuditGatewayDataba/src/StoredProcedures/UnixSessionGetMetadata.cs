/*
 * Reports whether a Unix session exists in an audit store database and, if it does, returns its
 * replay metadata through output parameters. The procedure first runs an existence query. Only
 * when the session is found does it check replay permission, read the database GUID through
 * DatabaseGuidGet and run the metadata batch, all on the same open connection. Each out value
 * starts at a default, so a missing session comes back as exists false with nulls and defaults
 * elsewhere. SqlHelper.GetValue copies output parameters back by Variables member.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data.SqlTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetMetadata : GatewayStoredProcedure<UnixSessionGetMetadata, UnixSessionGetMetadata.Input, UnixSessionGetMetadata.Output, UnixSessionGetMetadata.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            [InputMapping((int)Variables.AuditStoreDatabaseId)]
            public int AuditStoreDatabaseId;

            public Input(Guid sessionId, int auditStoreDatabaseId)
            {
                AuditStoreDatabaseId = auditStoreDatabaseId;
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// The nullable fields match values the metadata batch can leave NULL: EndTime from the
        /// Session row, and the four aggregates when the session has no RawData rows with a
        /// positive sequence.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.Exists, SqlDbType.Bit)]
            public bool Exists;

            [OutputMapping((int)Variables.DatabaseGuid, SqlDbType.UniqueIdentifier)]
            public Guid DatabaseGuid;

            [OutputMapping((int)Variables.IsHeadRecord, SqlDbType.Bit)]
            public bool IsHeadRecord;

            [OutputMapping((int)Variables.EndTime, SqlDbType.DateTime)]
            public DateTime? EndTime;

            [OutputMapping((int)Variables.MinTimeStamp, SqlDbType.BigInt)]
            public long? MinTimeStamp;

            [OutputMapping((int)Variables.MaxTimeStamp, SqlDbType.BigInt)]
            public long? MaxTimeStamp;

            [OutputMapping((int)Variables.MinSequence, SqlDbType.Int)]
            public int? MinSequence;

            [OutputMapping((int)Variables.MaxSequence, SqlDbType.Int)]
            public int? MaxSequence;

            [OutputMapping((int)Variables.AgentConnected, SqlDbType.Bit)]
            public bool AgentConnected;
        }

        /// <summary>
        /// Members are marked as input or output. Their names match the @-prefixed parameters in
        /// the query texts and are the keys passed to SqlHelper.GetValue.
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
            MinTimeStamp,
            [Variable(Direction.Output)]
            MaxTimeStamp,
            [Variable(Direction.Output)]
            MinSequence,
            [Variable(Direction.Output)]
            MaxSequence,
            [Variable(Direction.Output)]
            AgentConnected
        }

        private const string SESSION_EXISTS_QUERY
            = @" IF EXISTS( 
SELECT 
  [Session].[SessionId] 
FROM 
  [Session] WITH (NOLOCK) 
WHERE 
  [Session].[SessionId] = @SessionId 
) 
SET @Exists = 1 
ELSE SET @Exists = 0";

        private const string QUERY_METADATA
            = @" SET @IsHeadRecord = 0 
SET @AgentConnected = 0
SELECT 
  @IsHeadRecord = [Session].[IsHeadRecord] 
  , @EndTime = [Session].[EndTime] 
  , @AgentConnected = CAST((CASE WHEN DATEDIFF(SECOND, [Agent].[LastUpdateTime], GETUTCDATE()) <= [Agent].[UpdateInterval] THEN 1 ELSE 0 END) AS BIT) 
FROM 
  [Session] WITH (NOLOCK) 
LEFT JOIN [Agent] WITH (NOLOCK) ON [Session].[AgentSid] = [Agent].[AgentSid]
WHERE 
  [Session].[SessionId] = @SessionId 

DECLARE @SnapShotMinSeq int
SET @SnapShotMinSeq = (SELECT MIN([Snapshot].[Sequence]) AS SnapShotMinSeq FROM [Snapshot] WITH (NOLOCK) WHERE [Snapshot].[SessionId] = @SessionId )

SELECT 
  @MinTimeStamp = MIN([RawData].[TimeStamp]), 
  @MaxTimeStamp = MAX([RawData].[TimeStamp]), 
  @MinSequence = (CASE WHEN @SnapShotMinSeq < MIN([RawData].[Sequence]) AND @SnapShotMinSeq > 0 THEN @SnapShotMinSeq ELSE MIN([RawData].[Sequence]) END),
  @MaxSequence = MAX([RawData].[Sequence]) 
FROM 
  [RawData] WITH (NOLOCK) 
WHERE 
  [RawData].[SessionId] = @SessionId 
  AND [RawData].[Sequence] > 0
";

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditStoreDatabaseId,
            out bool exists,
            out Guid databaseGuid,
            out bool isHeadRecord,
            [SqlFacet(IsNullable = true)] out SqlDateTime endTime,
            [SqlFacet(IsNullable = true)] out SqlInt64 minTimeStamp,
            [SqlFacet(IsNullable = true)] out SqlInt64 maxTimeStamp,
            [SqlFacet(IsNullable = true)] out SqlInt32 minSequence,
            [SqlFacet(IsNullable = true)] out SqlInt32 maxSequence,
            out bool agentConnected)
        {
            UnixSessionGetMetadata.CheckVersion(clientVersion);
            // C# requires every out parameter to be assigned before the method returns; these
            // defaults are what the caller gets when the session does not exist.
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
                connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // Existence is tested before permission, so an unknown session id returns
                    // exists false without calling CanReplayAuditTrail.
                    using (SqlCommand command = CreateCommand(connection, SESSION_EXISTS_QUERY))
                    {
                        command.Parameters.AddRange(new[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
                            OutputParameter("@Exists", SqlDbType.Bit, 0)
                        });
                        command.ExecuteNonQuery();
                        SqlHelper.GetValue(command, Variables.Exists, ref exists);
                    }

                    if (exists)
                    {
                        // Access control check
                        if (!CanReplayAuditTrail(sessionId, auditStoreDatabaseId))
                        {
                            RaiseUnauthorizedException("You have no permission to replay this Unix session");
                        }

                        // Step 1. Get database GUID.
                        using (SqlCommand command = CreateCommand(connection, "DatabaseGuidGet", true))
                        {
                            // DatabaseGuidGet's result is read only from the @Guid output
                            // parameter after ExecuteNonQuery.
                            command.Parameters.Add(new SqlParameter
                            {
                                ParameterName = "@Guid",
                                SqlDbType = SqlDbType.UniqueIdentifier,
                                Direction = ParameterDirection.Output
                            });

                            command.ExecuteNonQuery();
                            databaseGuid = (Guid)command.Parameters["@Guid"].Value;
                        }

                        // Step 2. Get metadata.
                        using (SqlCommand command = CreateCommand(connection, QUERY_METADATA))
                        {
                            // Output parameters use the SQL types named in the Output struct's
                            // OutputMapping attributes. databaseGuid is not read back from this
                            // command and keeps the value from Step 1.
                            command.Parameters.AddRange(new[]
                            {
                                InputParameter("@SessionId", typeof(Guid), sessionId),
                                InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
                                OutputParameter("@DatabaseGuid", SqlDbType.UniqueIdentifier, 0),
                                OutputParameter("@IsHeadRecord", SqlDbType.Bit, 0),
                                OutputParameter("@EndTime", SqlDbType.DateTime, 0),
                                OutputParameter("@MinTimeStamp", SqlDbType.BigInt, 0),
                                OutputParameter("@MaxTimeStamp", SqlDbType.BigInt, 0),
                                OutputParameter("@MinSequence", SqlDbType.Int, 0),
                                OutputParameter("@MaxSequence", SqlDbType.Int, 0),
                                OutputParameter("@AgentConnected", SqlDbType.Bit, 0)
                            });

                            command.ExecuteNonQuery();
                            SqlHelper.GetValue(command, Variables.IsHeadRecord, ref isHeadRecord);
                            SqlHelper.GetValue(command, Variables.EndTime, ref endTime);
                            SqlHelper.GetValue(command, Variables.MinTimeStamp, ref minTimeStamp);
                            SqlHelper.GetValue(command, Variables.MaxTimeStamp, ref maxTimeStamp);
                            // MinSequence is the smallest positive RawData sequence, unless the
                            // session's smallest snapshot sequence is both positive and lower. A
                            // snapshot at 3 with a raw minimum of 10 gives 3, and a snapshot at 0
                            // gives 10. With no positive-sequence RawData rows, all four
                            // aggregates are NULL even when snapshots exist.
                            SqlHelper.GetValue(command, Variables.MinSequence, ref minSequence);
                            SqlHelper.GetValue(command, Variables.MaxSequence, ref maxSequence);
                            SqlHelper.GetValue(command, Variables.AgentConnected, ref agentConnected);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException goes to RaiseError; out values already set keep their defaults
                // or the values read so far.
                RaiseError(ex);
            }
        }
    }
}
