/*
 * Looks up one recorded Windows session in the audit store database chosen by auditStoreDatabaseId
 * and returns its metadata through output parameters. The work is a fixed sequence on one
 * connection. First an existence query runs. If the session exists, the replay permission is
 * checked, the store's database GUID is read through the DatabaseGuidGet procedure, and one batch
 * reads the session row, agent liveness and the sequence and timestamp range of the session's
 * WashEvent rows. The Input, Output and Variables types describe the same parameters in the
 * positional and named forms used by the GatewayStoredProcedure base.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Gateway procedure that reports whether a session exists and, if it does, its head flag, end
    /// time, event range and agent connectivity.
    /// </summary>
    public class WindowsSessionGetMetadata2 : GatewayStoredProcedure<WindowsSessionGetMetadata2, WindowsSessionGetMetadata2.Input, WindowsSessionGetMetadata2.Output, WindowsSessionGetMetadata2.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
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
            out SqlInt32 minSequence,
            [SqlFacet(IsNullable = true)]
            out SqlInt32 maxSequence,
            [SqlFacet(IsNullable = true)]
            out SqlInt64 minTimeStamp,
            [SqlFacet(IsNullable = true)]
            out SqlInt64 maxTimeStamp,
            out bool agentConnected)
        {
            CheckVersion(clientVersion);

            // Set all the default output values
            exists = false;
            // These defaults are what the caller receives when the session does not exist: exists
            // false, an empty GUID, both flags false and every nullable output SQL NULL.
            databaseGuid = Guid.Empty;
            isHeadRecord = false;
            endTime = SqlDateTime.Null;
            minSequence = SqlInt32.Null;
            maxSequence = SqlInt32.Null;
            minTimeStamp = SqlInt64.Null;
            maxTimeStamp = SqlInt64.Null;
            agentConnected = false;

            // Do the work
            string cs = null;
            string sql = null;
            try
            {
                // The connection string depends on auditStoreDatabaseId, so every query below runs
                // against that audit store and not against the gateway database itself.
                cs = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);

                using (SqlConnection connection = new SqlConnection(cs))
                {
                    connection.Open();

                    // Check if the given id refers to a valid Session (exists)
                    sql = " IF EXISTS(SELECT  [Session].[SessionId]  " +
                          "FROM  [Session]  WITH (NOLOCK)  " +
                          "WHERE  [Session].[SessionId]  =  @SessionId  )  " +
                              "SET  @Exists  = 1  " +
                          "ELSE " +
                              "SET  @Exists  = 0 ";
                    // The existence test is done in SQL so that only the @Exists bit travels back,
                    // not the session row.
                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        command.Parameters.AddRange(new[] {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@AuditStoreDatabaseId", typeof(Int32), auditStoreDatabaseId),

                            OutputParameter("@Exists", SqlDbType.Bit, 0)
                        });

                        command.ExecuteNonQuery();
                        // exists is overwritten only from the @Exists output value; it selects
                        // which branch runs next.
                        SqlHelper.GetValue<bool>(command, Variables.Exists, ref exists);
                    }

                    // When the session is missing, the permission check and both later commands
                    // are skipped, and the defaults above are returned.
                    if (exists)
                    {
                        // check replay permission
                        if (!CanReplayAuditTrail(sessionId, auditStoreDatabaseId))
                        {
                            // The permission check happens only after existence is confirmed, so
                            // an unknown session id yields exists = false without any permission
                            // check.
                            RaiseUnauthorizedException("You have no permission to replay this Windows session");
                        }

                        // Get the audit store database guid
                        using (SqlCommand command = CreateCommand(connection, "DatabaseGuidGet", true))
                        {
                            command.Parameters.Add(new SqlParameter()
                            {
                                ParameterName = "@Guid",
                                SqlDbType = SqlDbType.UniqueIdentifier,
                                Direction = ParameterDirection.Output,
                            });

                            command.ExecuteNonQuery();
                            // The output value is cast directly to Guid, so this line depends on
                            // DatabaseGuidGet assigning @Guid.
                            databaseGuid = (Guid)command.Parameters["@Guid"].Value;
                        }

                        // Get the Session info
                        // Make sure the min/max sequence/timestamp variables are NULLable because there might be no WashEvent record at all
                        sql = " SET  @IsHeadRecord  = 0  " +
                              "SET  @AgentConnected  = 0  " +
                              "SELECT    " +
                                "@IsHeadRecord  =  [Session].[IsHeadRecord]  ,   " +
                                "@EndTime  =  [Session].[EndTime]  ,   " +
                                "@AgentConnected  =  " +
                                    "CAST((CASE WHEN DATEDIFF(SECOND,  [Agent].[LastUpdateTime]  , GETUTCDATE()) <=  [Agent].[UpdateInterval]  THEN 1 ELSE 0 END) AS BIT)    " +
                              "FROM  [Session]  WITH (NOLOCK)  " +
                              "LEFT JOIN  [Agent]  WITH (NOLOCK)  ON  [Session].[AgentSid]  =  [Agent].[AgentSid]  " +
                              "WHERE  [Session].[SessionId]  =  @SessionId  " +
                              "SELECT  " +
                                "@MinSequence  = MIN(  [WashEvent].[SequenceNumber]  ),  " +
                                "@MaxSequence  = MAX(  [WashEvent].[SequenceNumber]  ),  " +
                                "@MinTimeStamp  = MIN(  [WashEvent].[TimeStamp]  ),  " +
                                "@MaxTimeStamp  = MAX(  [WashEvent].[TimeStamp]  )  " +
                              "FROM  [WashEvent]  WITH (NOLOCK)  " +
                              "WHERE  [WashEvent].[SessionId]  =  @SessionId ";

                        // Both SELECTs run as one batch. @IsHeadRecord and @AgentConnected are
                        // preset to 0 because a variable-assigning SELECT that matches no Session
                        // row leaves them untouched. The LEFT JOIN keeps the session when no Agent
                        // row matches; then DATEDIFF yields NULL, the comparison is not true, and
                        // the CASE gives 0.
                        using (SqlCommand command = CreateCommand(connection, sql))
                        {
                            command.Parameters.AddRange(new[] {
                                InputParameter("@SessionId", typeof(Guid), sessionId),
                                InputParameter("@AuditStoreDatabaseId", typeof(Int32), auditStoreDatabaseId),

                                OutputParameter("@DatabaseGuid", SqlDbType.UniqueIdentifier, 0),
                                OutputParameter("@IsHeadRecord", SqlDbType.Bit, 0),
                                OutputParameter("@EndTime", SqlDbType.DateTime, 0),
                                OutputParameter("@MinSequence", SqlDbType.Int, 0),
                                OutputParameter("@MaxSequence", SqlDbType.Int, 0),
                                OutputParameter("@MinTimeStamp", SqlDbType.BigInt, 0),
                                OutputParameter("@MaxTimeStamp", SqlDbType.BigInt, 0),
                                OutputParameter("@AgentConnected", SqlDbType.Bit, 0),
                            });

                            // One ExecuteNonQuery fills all the output parameters, which are then
                            // copied into the out arguments in the same order the Output struct
                            // lists them.
                            command.ExecuteNonQuery();
                            SqlHelper.GetValue<bool>(command, Variables.IsHeadRecord, ref isHeadRecord);
                            SqlHelper.GetValue<SqlDateTime>(command, Variables.EndTime, ref endTime);
                            SqlHelper.GetValue<SqlInt32>(command, Variables.MinSequence, ref minSequence);
                            SqlHelper.GetValue<SqlInt32>(command, Variables.MaxSequence, ref maxSequence);
                            SqlHelper.GetValue<SqlInt64>(command, Variables.MinTimeStamp, ref minTimeStamp);
                            SqlHelper.GetValue<SqlInt64>(command, Variables.MaxTimeStamp, ref maxTimeStamp);
                            // Example: with LastUpdateTime 30 seconds before GETUTCDATE() and
                            // UpdateInterval 60, 30 <= 60 gives 1, so agentConnected is true. At
                            // 90 seconds it is false.
                            SqlHelper.GetValue<bool>(command, Variables.AgentConnected, ref agentConnected);
                        }
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException is caught here. The out arguments keep whatever values were
                // assigned before the failure.
                RaiseError(exception);
            }
        }
        /// <summary>
        /// Mapping indices count the procedure's parameters after clientVersion: sessionId is 0 and
        /// auditStoreDatabaseId is 1.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)] public Guid SessionId;
            [InputMapping(1)] public int AuditStoreDatabaseId;

            public Input(Guid sessionId, int auditStoreDatabaseId)
            {
                AuditStoreDatabaseId = auditStoreDatabaseId;
                SessionId = sessionId;
            }
        }
        /// <summary>
        /// Indices 2 to 10 continue that count and follow the order of the out parameters in
        /// StoredProcedure.
        /// </summary>
        public struct Output
        {
            [OutputMapping(2, SqlDbType.Bit)]
            public bool Exists;

            [OutputMapping(3, SqlDbType.UniqueIdentifier)]
            public Guid DatabaseGuid;

            [OutputMapping(4, SqlDbType.Bit)]
            public bool IsHeadRecord;

            /// <summary>
            /// The nullable fields match the outputs declared with SqlFacet IsNullable. For a
            /// session with no WashEvent rows, the range fields stay empty.
            /// </summary>
            [OutputMapping(5, SqlDbType.DateTime)]
            public DateTime? EndTime;

            [OutputMapping(6, SqlDbType.Int)]
            public Int32? MinSequence;

            [OutputMapping(7, SqlDbType.Int)]
            public Int32? MaxSequence;

            [OutputMapping(8, SqlDbType.BigInt)]
            public Int64? MinTimeStamp;

            [OutputMapping(9, SqlDbType.BigInt)]
            public Int64? MaxTimeStamp;

            [OutputMapping(10, SqlDbType.Bit)]
            public bool AgentConnected;
        }
        /// <summary>
        /// Member names match the @-prefixed parameter names in the SQL text, and
        /// SqlHelper.GetValue reads outputs by these members.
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
    }
}
