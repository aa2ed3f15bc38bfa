/*
 * Reports whether a session exists in an audit store and, if it does, the metadata needed to
 * replay it. That metadata is the end time, the first and last timestamps and sequence numbers, a
 * head-record flag, whether its agent is connected, and, for the combined store type, the database
 * GUID. Every out parameter starts at a default or SQL null, so a missing session returns exists =
 * false with the rest left at those defaults. Two batches run on one connection: an existence
 * query, then a metadata batch built for the store type. SqlHelper.GetValue reads the results back
 * from output variables.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetMetadata : GatewayStoredProcedure<UnixSessionGetMetadata, UnixSessionGetMetadata.Input, UnixSessionGetMetadata.Output, UnixSessionGetMetadata.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditStoreDatabaseId, out bool exists, out Guid databaseGuid, out bool isHeadRecord, [SqlFacet(IsNullable = true)] out SqlDateTime endTime, [SqlFacet(IsNullable = true)] out SqlInt64 minTimeStamp, [SqlFacet(IsNullable = true)] out SqlInt64 maxTimeStamp, [SqlFacet(IsNullable = true)] out SqlInt32 minSequence, [SqlFacet(IsNullable = true)] out SqlInt32 maxSequence, out bool agentConnected)
        {
            string commandContent = null;
            CheckVersion(clientVersion);
            // Assigning the defaults before the try means every out parameter is assigned even
            // when a SqlException is caught or the session does not exist.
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
                var auditType = GetAuditStoreDatabaseTypeById(auditStoreDatabaseId);
                using (var audit = new SqlConnection(connectionString))
                {
                    audit.Open();

                    // Both branches only set the Exists variable to 1 or 0; they differ in which
                    // session table and id column they check.
                    if (auditType == AuditStoreDatabaseType.WindowsAndUnix)
                    {
                        commandContent = Build(
                            @"IF EXISTS(SELECT", Session.SessionId, @"FROM", typeof(Session), "WITH (NOLOCK)", @"WHERE", Session.SessionId,
                            "=", Variables.SessionId, ")", "SET", Variables.Exists, "= 1", "ELSE SET", Variables.Exists,
                            "= 0");
                    }
                    else if (auditType == AuditStoreDatabaseType.Unix)
                    {
                        commandContent = Build(
                            @"IF EXISTS(SELECT", USession.Id, @"FROM", typeof(USession), "WITH (NOLOCK)", @"WHERE", USession.Id,
                            "=", Variables.SessionId, ")", "SET", Variables.Exists, "= 1", "ELSE SET", Variables.Exists, "= 0");
                    }
                    using (var cmd = CreateCommand(audit, commandContent))
                    {
                        cmd.Parameters.AddRange(Parameters(new Input(sessionId, auditStoreDatabaseId)));
                        cmd.ExecuteNonQuery();
                        SqlHelper.GetValue(cmd, Variables.Exists, ref exists);
                    }

                    // The permission check runs only once the session is known to exist, so an
                    // unknown session id returns exists = false without it.
                    if (exists)
                    {
                        if (!CanReplayAuditTrail(sessionId, auditStoreDatabaseId))
                        {
                            RaiseUnauthorizedException(@"You have no permission to replay this Unix session");
                        }
                        // The combined-type batch first sets IsHeadRecord and AgentConnected to 0,
                        // because an assignment SELECT that matches no row leaves variables
                        // unchanged. AgentConnected becomes 1 only when the joined Agent row was
                        // updated no more than UpdateInterval seconds ago. For example, a last
                        // update 30 seconds ago with an interval of 60 gives 1, and 90 seconds ago
                        // gives 0. With no matching agent the LEFT JOIN yields NULL, the
                        // comparison is not true, and the CASE gives 0.
                        if (auditType == AuditStoreDatabaseType.WindowsAndUnix)
                        {
                            // DatabaseGuidGet is run on the audit store and its @Guid output is
                            // cast to Guid; for the Unix store type databaseGuid stays Guid.Empty.
                            using (var cmd = CreateCommand(audit, @"DatabaseGuidGet", true))
                            {
                                cmd.Parameters.Add(new SqlParameter
                                {
                                    ParameterName = @"@Guid",
                                    SqlDbType = SqlDbType.UniqueIdentifier,
                                    Direction = ParameterDirection.Output
                                });
                                cmd.ExecuteNonQuery();
                                databaseGuid = (Guid)cmd.Parameters[@"@Guid"].Value;
                            }

                            // MinSequence uses the session's smallest Snapshot sequence when that
                            // value is positive and below the smallest raw-data sequence. For
                            // example, a snapshot minimum of 5 against a raw minimum of 12 gives
                            // 5, while a snapshot minimum of 0 or NULL gives 12. Only raw-data
                            // rows with Sequence > 0 count toward the four range values. When no
                            // such row exists, MIN and MAX return NULL, the CASE falls to its
                            // ELSE, and all four come back as SQL null.
                            commandContent = Build(
                      @"SET", Variables.IsHeadRecord, "= 0",
                      @"SET", Variables.AgentConnected, "= 0",
                            "SELECT",
                            List(
                                ToSql(Variables.IsHeadRecord, "=", Session.IsHeadRecord),
                                ToSql(Variables.EndTime, "=", Session.EndTime),
                                ToSql(Variables.AgentConnected, "=",
                                    "CAST((CASE WHEN DATEDIFF(SECOND,", Agent.LastUpdateTime, ", GETUTCDATE()) <=",
                                    Agent.UpdateInterval, "THEN 1 ELSE 0 END) AS BIT)")), "FROM", typeof(Session),
                                "WITH (NOLOCK)", "LEFT JOIN", typeof(Agent), "WITH (NOLOCK)", "ON", Session.AgentSid,
                                "=", Agent.AgentSid, "WHERE", Session.SessionId, "=", Variables.SessionId,
                      "DECLARE @SnapShotMinSeq int",
                      "SET @SnapShotMinSeq = (SELECT MIN(", Snapshot.Sequence, ") AS SnapShotMinSeq FROM", typeof(Snapshot),
                      "WITH (NOLOCK) WHERE", Snapshot.SessionId, "=", Variables.SessionId, ")",
                      "SELECT", Variables.MinTimeStamp, "= MIN(", RawData.TimeStamp, "),", Variables.MaxTimeStamp,
                      "= MAX(", RawData.TimeStamp, "),", Variables.MinSequence, "= (CASE WHEN @SnapShotMinSeq < MIN(",
                      RawData.Sequence, ") AND @SnapShotMinSeq > 0 THEN @SnapShotMinSeq ELSE MIN(",
                      RawData.Sequence, ") END),", Variables.MaxSequence, "= MAX(", RawData.Sequence, ")", "FROM",
                      typeof(RawData), "WITH (NOLOCK)", "WHERE", RawData.SessionId, "=", Variables.SessionId, "AND",
                      RawData.Sequence, "> 0");
                        }
                        else if (auditType == AuditStoreDatabaseType.Unix)
                        {
                            // This branch reads no head-record or agent data and sets both flags
                            // to 1 outright. It takes MIN and MAX of CapturedTime into local
                            // variables and converts each with DateTimeToBigInt to give the
                            // timestamps, again counting only rows with Sequence > 0.
                            commandContent = Build(
                                @"DECLARE @MinTime DATETIME", "DECLARE @MaxTime DATETIME",
                                @"SET", Variables.IsHeadRecord, "= 1",
                                @"SET", Variables.AgentConnected, "= 1",
                                "SELECT", Variables.EndTime, "=", USession.EndTime,
                                "FROM", typeof(USession), "WITH (NOLOCK)", "WHERE", USession.Id, "=",
                                Variables.SessionId, "SELECT", "@MinTime = MIN(", URawData.CapturedTime, "),",
                                "@MaxTime = MAX(", URawData.CapturedTime, "),", Variables.MinSequence,
                                "= MIN(", URawData.Sequence, "),", Variables.MaxSequence, "= MAX(", URawData.Sequence, ")",
                                "FROM", typeof(URawData), "WITH (NOLOCK)", "WHERE", URawData.Session_Id, "=",
                                Variables.SessionId, "AND", URawData.Sequence, "> 0",
                                "SET", Variables.MinTimeStamp, "=", DateTimeToBigInt("@MinTime"), "SET",
                                Variables.MaxTimeStamp, "=", DateTimeToBigInt("@MaxTime"));
                        }

                        // The Input parameters are bound again because this is a new SqlCommand
                        // with its own parameter collection; GetValue copies each output variable
                        // into its out parameter after the batch has run.
                        using (var command = CreateCommand(audit, commandContent))
                        {
                            command.Parameters.AddRange(Parameters(new Input(sessionId, auditStoreDatabaseId)));
                            command.ExecuteNonQuery();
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
                RaiseError(exception);
            }
        }

        /// <summary>
        /// InputMapping numbers 0 and 1 in Input and OutputMapping numbers 2 to 10 in Output match
        /// the positions of these members, so keep them in step when adding or moving a member.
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

        /// <summary>
        /// The nullable fields correspond to the out parameters marked SqlFacet(IsNullable = true),
        /// which stay SQL null when the session is missing or has no qualifying raw data.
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
    }
}
