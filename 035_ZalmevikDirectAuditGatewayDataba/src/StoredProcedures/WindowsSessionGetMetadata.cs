/*
 * Reports replay metadata for one Windows session held in a given audit store database, as a SQL
 * CLR stored procedure whose results come back through out parameters. The procedure first checks
 * the client version, opens a connection to the audit store and tests whether the session row
 * exists. Only for an existing session does it check replay permission, read the database GUID
 * through the DatabaseGuidGet procedure, and then run one batch for the session's head flag, end
 * time, agent liveness and the WashData sequence and timestamp range. The Variables enum supplies
 * the integer keys that the mapping attributes on Input and Output carry and that
 * SqlHelper.GetValue uses to read results back.
 */
namespace  Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;

    public class WindowsSessionGetMetadata : GatewayStoredProcedure<WindowsSessionGetMetadata, WindowsSessionGetMetadata.Input, WindowsSessionGetMetadata.Output, WindowsSessionGetMetadata.Variables>
    {

        /// <summary>
        /// The integer value of each member is its position, and the mapping attributes store those
        /// integers, so inserting or reordering members changes which key every field maps to.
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

        /// <summary>
        /// Request shape for this procedure, with each field tied to an input variable by its
        /// mapping attribute.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.AuditStoreDatabaseId)]
            public int AuditStoreDatabaseId;

            public Input(Guid sessionId, int auditStoreDatabaseId)
            {
                this.AuditStoreDatabaseId = auditStoreDatabaseId;
                this.SessionId = sessionId;
            }
        }

        /// <summary>
        /// Result shape; fields are nullable exactly where the second query can yield SQL NULL,
        /// such as a session with no end time or no WashData rows.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.Exists, SqlDbType.Bit)]
            public bool Exists;
            [OutputMapping((int)Variables.DatabaseGuid, SqlDbType.UniqueIdentifier)]
            public Guid DatabaseGuid;
            [OutputMapping((int)Variables.IsHeadRecord, SqlDbType.Bit)]
            public bool IsHeadRecord;
            /// <summary>
            /// Null while the session row has no EndTime value.
            /// </summary>
            [OutputMapping((int)Variables.EndTime, SqlDbType.DateTime)]
            public DateTime? EndTime;
            /// <summary>
            /// The four range fields stay null when the session has no WashData rows, because MIN
            /// and MAX over an empty set return NULL.
            /// </summary>
            [OutputMapping((int)Variables.MinSequence, SqlDbType.Int)]
            public int? MinSequence;
            [OutputMapping((int)Variables.MaxSequence, SqlDbType.Int)]
            public int? MaxSequence;
            [OutputMapping((int)Variables.MinTimeStamp, SqlDbType.BigInt)]
            public long? MinTimeStamp;
            [OutputMapping((int)Variables.MaxTimeStamp, SqlDbType.BigInt)]
            public long? MaxTimeStamp;
            [OutputMapping((int)Variables.AgentConnected, SqlDbType.Bit)]
            public bool AgentConnected;
        }

#pragma warning disable IDE1006

        /// <summary>
        /// Runs the version check, the existence test, the permission check and the metadata reads
        /// in that order; only SqlException is caught, so other exceptions pass through to the
        /// caller.
        /// </summary>
        [StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditStoreDatabaseId,
            out Boolean exists,
            out Guid databaseGuid,
            out Boolean isHeadRecord,
            [SqlFacet(IsNullable = true)]
            out SqlDateTime endTime,
            [SqlFacet(IsNullable = true)]
            out SqlInt32 minSequence,
            [SqlFacet(IsNullable = true)]
            out SqlInt32 maxSequence,
            [SqlFacet(IsNullable = true)]
            out SqlInt64 minTimeStamp,
            [SqlFacet(IsNullable = true)]
            out SqlInt64 maxTimeStamp,
            out Boolean agentConnected
            )
        {
            CheckVersion(clientVersion);

            // Initialize output parameters
            exists = false;
            // Every out parameter gets a default before any query, which C# requires for out
            // parameters; for a session that does not exist these defaults are what the caller
            // receives: false flags, an empty GUID and SQL NULLs.
            databaseGuid = Guid.Empty;
            isHeadRecord = false;
            endTime = SqlDateTime.Null;
            minSequence = SqlInt32.Null;
            maxSequence = SqlInt32.Null;
            minTimeStamp = SqlInt64.Null;
            maxTimeStamp = SqlInt64.Null;
            agentConnected = false;

            string auditStoreDatabaseConnectionString = null;
            string query = null;
            try
            {
                // The connection string depends on auditStoreDatabaseId, so every query below runs
                // against the chosen audit store and not against the gateway database.
                auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
                using (SqlConnection cnn = new SqlConnection(auditStoreDatabaseConnectionString))
                {
                    cnn.Open();

                    // check existence of session in AuditStore database for Session viewer
                    query = " IF EXISTS(SELECT  [Session].[SessionId]" +
                                          " FROM  [Session]" +
                                    " WITH (NOLOCK)" +
                                         " WHERE  [Session].[SessionId] = @SessionId" +
                            " ) SET @Exists = 1" +
                              " ELSE SET @Exists = 0";
                    // The IF EXISTS form always sets @Exists to 1 or 0, so the bit read back is
                    // never NULL.
                    using (SqlCommand cmd = CreateCommand(cnn, query))
                    {
                        cmd.Parameters.AddRange(new[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
                            OutputParameter("@Exists", SqlDbType.Bit),
                        });
                        cmd.ExecuteNonQuery();
                        SqlHelper.GetValue(cmd, Variables.Exists, ref exists);
                    }

                    // session exist, retrieve the raw database GUID, metadata will be returned by setting output parameters
                    if (exists)
                    {
                        // Permission is checked only after the session is known to exist, so a
                        // missing session returns Exists false and no permission error.
                        if (!CanReplayAuditTrail(sessionId, auditStoreDatabaseId))
                        {
                            RaiseUnauthorizedException("You have no permission to replay this Windows session");
                        }
                        using (SqlCommand cmd = CreateCommand(cnn, "DatabaseGuidGet", true))
                        {
                            cmd.Parameters.Add(new SqlParameter()
                            {
                                ParameterName = "@Guid",
                                SqlDbType = SqlDbType.UniqueIdentifier,
                                Direction = ParameterDirection.Output,
                            });
                            cmd.ExecuteNonQuery();
                            // The cast expects the procedure to fill @Guid with a value.
                            databaseGuid = (Guid)cmd.Parameters["@Guid"].Value;
                        }

                        // The SET statements come first because a SELECT that assigns variables
                        // leaves them unchanged when no row matches; without them @IsHeadRecord
                        // and @AgentConnected could come back NULL. AgentConnected example:
                        // LastUpdateTime 30 seconds ago and UpdateInterval 60 gives DATEDIFF 30 <=
                        // 60, so 1; with no matching Agent row the LEFT JOIN yields NULLs, the
                        // comparison is not true and the CASE gives 0.
                        query = " SET @IsHeadRecord = 0" +
                                    " SET @AgentConnected = 0" +
                                    " SELECT   @IsHeadRecord = [Session].[IsHeadRecord]" +
                                         ",   @EndTime = [Session].[EndTime]" +
                                         ",   @AgentConnected = CAST((CASE WHEN DATEDIFF(SECOND, [Agent].[LastUpdateTime], GETUTCDATE()) <= [Agent].[UpdateInterval] THEN 1 ELSE 0 END) AS BIT)" +
                                   " FROM  [Session]" +
                                   " WITH (NOLOCK)" +
                              " LEFT JOIN  [Agent]" +
                                   " WITH (NOLOCK)" +
                                     " ON  [Session].[AgentSid] = [Agent].[AgentSid]" +
                                  " WHERE  [Session].[SessionId] = @SessionId" +
                                  " SELECT  @MinSequence = MIN([WashData].[SequenceNumber])" +
                                      ",  @MaxSequence = MAX([WashData].[SequenceNumber])" +
                                      ",  @MinTimeStamp = MIN([WashData].[TimeStamp])" +
                                      ",  @MaxTimeStamp = MAX([WashData].[TimeStamp])" +
                                    " FROM  [WashData]" +
                              " WITH (NOLOCK)" +
                                   " WHERE  [WashData].[SessionId] = @SessionId";
                        using (SqlCommand cmd = CreateCommand(cnn, query))
                        {
                            cmd.Parameters.AddRange(new[]
                            {
                                InputParameter("@SessionId", typeof(Guid), sessionId),
                                InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
                                OutputParameter("@DatabaseGuid", SqlDbType.UniqueIdentifier),
                                OutputParameter("@IsHeadRecord", SqlDbType.Bit),
                                OutputParameter("@EndTime", SqlDbType.DateTime),
                                OutputParameter("@MinSequence", SqlDbType.Int),
                                OutputParameter("@MaxSequence", SqlDbType.Int),
                                OutputParameter("@MinTimeStamp", SqlDbType.BigInt),
                                OutputParameter("@MaxTimeStamp", SqlDbType.BigInt),
                                OutputParameter("@AgentConnected", SqlDbType.Bit),
                            });
                            // One round trip runs both SELECTs, so the session fields and the
                            // WashData range come from the same execution.
                            cmd.ExecuteNonQuery();
                            // Each value is read by its Variables key into the matching out
                            // parameter, so an output left NULL by the batch keeps its SQL NULL
                            // form for the nullable parameters.
                            SqlHelper.GetValue(cmd, Variables.IsHeadRecord, ref isHeadRecord);
                            SqlHelper.GetValue(cmd, Variables.EndTime, ref endTime);
                            SqlHelper.GetValue(cmd, Variables.MinSequence, ref minSequence);
                            SqlHelper.GetValue(cmd, Variables.MaxSequence, ref maxSequence);
                            SqlHelper.GetValue(cmd, Variables.MinTimeStamp, ref minTimeStamp);
                            SqlHelper.GetValue(cmd, Variables.MaxTimeStamp, ref maxTimeStamp);
                            SqlHelper.GetValue(cmd, Variables.AgentConnected, ref agentConnected);
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                // SQL errors from any step, including the existence query and the metadata batch,
                // are handed to RaiseError together with the exception.
                RaiseError(e);
            }
        }

#pragma warning restore IDE1006
    }
}
