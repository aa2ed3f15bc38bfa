/*
 * Looks up one Unix session in a chosen audit store database and returns its metadata through out
 * parameters. The procedure resolves the store's connection string from its id, opens one
 * connection and runs three commands on it in order: an existence probe, a DatabaseGuidGet call,
 * and a batch that reads the session row, its agent's liveness and the timestamp and sequence
 * range of its commands. The permission check sits between the probe and the reads, so an unknown
 * session id returns exists = false without any permission check. The nested Variables, Input and
 * Output types describe the same parameters by attribute for the generic GatewayStoredProcedure
 * base.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class UnixSessionGetMetadata2 : GatewayStoredProcedure<UnixSessionGetMetadata2, UnixSessionGetMetadata2.Input, UnixSessionGetMetadata2.Output, UnixSessionGetMetadata2.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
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
            out bool agentConnected
        )
        {
            // Runs before any out parameter is assigned or any connection is opened.
            CheckVersion(clientVersion);

            // Every out parameter gets its default here, before the try, so each one has a value
            // on every path out of the method, including one that passes through the catch; a
            // session that is not found therefore reports false, Guid.Empty and SQL nulls.
            exists = false;
            databaseGuid = Guid.Empty;
            isHeadRecord = false;
            endTime = SqlDateTime.Null;
            minTimeStamp = SqlInt64.Null;
            maxTimeStamp = SqlInt64.Null;
            minSequence = SqlInt32.Null;
            maxSequence = SqlInt32.Null;
            agentConnected = false;

            string auditStoreDatabaseConnectionString = null;

            try
            {
                auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);

                using (SqlConnection connection = new SqlConnection(auditStoreDatabaseConnectionString))
                {
                    connection.Open();

                    // The probe only sets @Exists to 1 or 0; NOLOCK reads the Session table
                    // without taking shared locks, so the answer can reflect rows that are not yet
                    // committed.
                    string commandText =
                        " IF EXISTS(SELECT " +
                        " [Session].[SessionId] " +
                        " FROM " +
                        " [Session] " +
                        " WITH (NOLOCK) " +
                        " WHERE " +
                        " [Session].[SessionId] " +
                        " = " +
                        " @SessionId " +
                        " ) " +
                        " SET " +
                        " @Exists " +
                        " = 1 " +
                        " ELSE SET " +
                        " @Exists " +
                        " = 0 ";

                    using (SqlCommand command = CreateCommand(connection, commandText))
                    {
                        // Parameter names are built as '@' plus the Variables member name, so
                        // Variables.SessionId becomes @SessionId and must match the name used in
                        // the command text.
                        command.Parameters.AddRange(
                            new[] {
                                InputParameter("@" + Variables.SessionId, typeof(Guid), sessionId),
                                InputParameter("@" + Variables.AuditStoreDatabaseId, typeof(int), auditStoreDatabaseId),
                                OutputParameter("@" + Variables.Exists, SqlDbType.Bit, 0)
                            }
                        );

                        command.ExecuteNonQuery();

                        // Copies the @Exists output into the local flag that gates every later
                        // read.
                        SqlHelper.GetValue(command, Variables.Exists, ref exists);
                    }

                    // The permission check and all remaining reads run only for a session the
                    // probe found.
                    if (exists)
                    {
                        // Check permission first to prevent attacker from scanning the audit trail in auditing database
                        if (!CanReplayAuditTrail(sessionId, auditStoreDatabaseId))
                        {
                            RaiseUnauthorizedException("You have no permission to replay this Unix session");
                        }

                        // DatabaseGuidGet is invoked by name with a single output parameter,
                        // @Guid, typed as uniqueidentifier, whose value becomes databaseGuid.
                        using (SqlCommand command = CreateCommand(connection, "DatabaseGuidGet", true))
                        {
                            command.Parameters.Add(
                                new SqlParameter()
                                {
                                    ParameterName = "@Guid",
                                    SqlDbType = SqlDbType.UniqueIdentifier,
                                    Direction = ParameterDirection.Output
                                }
                            );

                            // Read call output value
                            command.ExecuteNonQuery();

                            databaseGuid = (Guid)command.Parameters["@Guid"].Value;
                        }

                        // The batch first sets @IsHeadRecord and @AgentConnected to 0 because a
                        // SELECT that assigns variables and matches no row leaves them unchanged.
                        // The LEFT JOIN keeps the session row when no Agent row matches; DATEDIFF
                        // then yields NULL, the comparison is not true and the CASE gives 0.
                        // Example: LastUpdateTime 50 seconds ago with UpdateInterval 60 gives 50
                        // <= 60, so AgentConnected is 1; at 61 seconds it is 0.
                        commandText =
                            " SET  @IsHeadRecord  = 0  SET  @AgentConnected  = 0 " +
                            " SELECT    @IsHeadRecord  =  [Session].[IsHeadRecord]  ," +
                            "   @EndTime  =  [Session].[EndTime]  ," +
                            "   @AgentConnected  =  CAST((CASE WHEN DATEDIFF(SECOND,  [Agent].[LastUpdateTime]  , GETUTCDATE()) <=  [Agent].[UpdateInterval]  THEN 1 ELSE 0 END) AS BIT)  " +
                            "  FROM  [Session]  WITH (NOLOCK)  LEFT JOIN  [Agent]  WITH (NOLOCK)  ON  [Session].[AgentSid]  =  [Agent].[AgentSid] " +
                            " WHERE  [Session].[SessionId]  =  @SessionId " +
                            " SELECT  @MinTimeStamp  = MIN(  [Command].[TimeStamp]  ),  @MaxTimeStamp  = MAX(  [Command].[TimeStamp]  ),  @MinSequence  = MIN(  [Command].[Sequence]  ),  @MaxSequence  = MAX(  [Command].[Sequence]  ) " +
                            " FROM  [Command]  WITH (NOLOCK) " +
                            " WHERE  [Command].[SessionId]  =  @SessionId " +
                            " AND  [Command].[Sequence]  > 0 ";

                        // The command range covers only Command rows with Sequence above 0; when a
                        // session has none, MIN and MAX return NULL, which is why these four
                        // outputs are nullable SqlInt64 and SqlInt32 values.
                        using (SqlCommand command = CreateCommand(connection, commandText))
                        {
                            command.Parameters.AddRange(
                                new[] {
                                    InputParameter("@" + Variables.SessionId, typeof(Guid), sessionId),
                                    InputParameter("@" + Variables.AuditStoreDatabaseId, typeof(int), auditStoreDatabaseId),
                                    OutputParameter("@" + Variables.DatabaseGuid, SqlDbType.UniqueIdentifier, 0),
                                    OutputParameter("@" + Variables.IsHeadRecord, SqlDbType.Bit, 0),
                                    OutputParameter("@" + Variables.EndTime, SqlDbType.DateTime, 0),
                                    OutputParameter("@" + Variables.MinTimeStamp, SqlDbType.BigInt, 0),
                                    OutputParameter("@" + Variables.MaxTimeStamp, SqlDbType.BigInt, 0),
                                    OutputParameter("@" + Variables.MinSequence, SqlDbType.Int, 0),
                                    OutputParameter("@" + Variables.MaxSequence, SqlDbType.Int, 0),
                                    OutputParameter("@" + Variables.AgentConnected, SqlDbType.Bit, 0)
                                }
                            );

                            command.ExecuteNonQuery();

                            // Reads back each output in turn; databaseGuid keeps the value already
                            // taken from DatabaseGuidGet and is not read from this command.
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
            catch (SqlException se)
            {
                // Only SqlException is routed through RaiseError; exceptions of other types leave
                // the method as thrown.
                RaiseError(se);
            }
        }

        /// <summary>
        /// Each member name, prefixed with '@', is a SQL parameter name in the command texts above,
        /// and the Variable attribute records its direction; renaming a member changes the
        /// parameter name the command sends.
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
            AgentConnected,
        }

        /// <summary>
        /// Holds the two values mapped to the input Variables members; the constructor assigns both
        /// fields.
        /// </summary>
        public struct Input
        {
            [InputMapping(Variables.SessionId)]
            public Guid SessionId;
            [InputMapping(Variables.AuditStoreDatabaseId)]
            public int AuditStoreDatabaseId;

            public Input(Guid sessionId, int auditStoreDatabaseId)
            {
                this.AuditStoreDatabaseId = auditStoreDatabaseId;
                this.SessionId = sessionId;
            }
        }

        /// <summary>
        /// Mirrors the out parameters, with nullable fields where the procedure can return SQL
        /// NULL: EndTime, the two timestamps and the two sequences.
        /// </summary>
        public struct Output
        {
            [OutputMapping(Variables.Exists, SqlDbType.Bit)]
            public bool Exists;
            [OutputMapping(Variables.DatabaseGuid, SqlDbType.UniqueIdentifier)]
            public Guid DatabaseGuid;
            [OutputMapping(Variables.IsHeadRecord, SqlDbType.Bit)]
            public bool IsHeadRecord;
            [OutputMapping(Variables.EndTime, SqlDbType.DateTime)]
            public DateTime? EndTime;
            [OutputMapping(Variables.MinTimeStamp, SqlDbType.BigInt)]
            public long? MinTimeStamp;
            [OutputMapping(Variables.MaxTimeStamp, SqlDbType.BigInt)]
            public long? MaxTimeStamp;
            [OutputMapping(Variables.MinSequence, SqlDbType.Int)]
            public int? MinSequence;
            [OutputMapping(Variables.MaxSequence, SqlDbType.Int)]
            public int? MaxSequence;
            [OutputMapping(Variables.AgentConnected, SqlDbType.Bit)]
            public bool AgentConnected;
        }
    }
}
