/*
 * Reads metadata for one Windows session from the audit store database chosen by an id, and
 * returns it through out parameters of a SQL CLR stored procedure. The method first checks the
 * client version and sets every output to a default. It then opens a connection to the audit store
 * and checks that the session exists. Only for an existing session does it check replay
 * permission, call DatabaseGuidGet, and run one batch that reads the head-record flag, end time,
 * agent connectivity and the sequence and timestamp ranges. The Input, Output and Variables types
 * are passed to the generic base and describe the position and direction of each parameter after
 * clientVersion.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// Exec WindowsSessionGetMetadata
    /// @SessionId uniqueidentifier
    /// , @AuditStoreDatabaseId int
    /// , @Exists bit output
    /// , @DatabaseGuid uniqueidentifier output
    /// , @IsHeadRecord bit output
    /// , @EndTime datetime output
    /// , @MinSequence int output
    /// , @MaxSequence int output
    /// , @MinTimeStamp bigint output
    /// , @MaxTimeStamp bigint output
    /// , @AgentConnected bit output
    /// </summary>
    public class WindowsSessionGetMetadata
        : GatewayStoredProcedure<WindowsSessionGetMetadata, WindowsSessionGetMetadata.Input, WindowsSessionGetMetadata.Output, WindowsSessionGetMetadata.Variables>
    {
        /// <summary>
        /// The parameters after clientVersion follow the mapping indexes below: sessionId is 0,
        /// auditStoreDatabaseId is 1, and exists through agentConnected are 2 to 10.
        /// </summary>
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure
        (
            string clientVersion,
            Guid sessionId,
            int auditStoreDatabaseId,
            out bool exists,
            out Guid databaseGuid,
            out bool isHeadRecord,
            [global::Microsoft.SqlServer.Server.SqlFacet(IsNullable = true)]
            out global::System.Data.SqlTypes.SqlDateTime endTime,
            [global::Microsoft.SqlServer.Server.SqlFacet(IsNullable = true)]
            out global::System.Data.SqlTypes.SqlInt32 minSequence,
            [global::Microsoft.SqlServer.Server.SqlFacet(IsNullable = true)]
            out global::System.Data.SqlTypes.SqlInt32 maxSequence,
            [global::Microsoft.SqlServer.Server.SqlFacet(IsNullable = true)]
            out global::System.Data.SqlTypes.SqlInt64 minTimeStamp,
            [global::Microsoft.SqlServer.Server.SqlFacet(IsNullable = true)]
            out global::System.Data.SqlTypes.SqlInt64 maxTimeStamp,
            out bool agentConnected
        )
        {
            // The version check comes first, before any out value is set or any connection is
            // opened.
            CheckVersion(clientVersion);

            // The caller receives these defaults when the session is not found: false, Guid.Empty
            // and false.
            exists = false;
            databaseGuid = Guid.Empty;
            isHeadRecord = false;

            // The nullable outputs start as SQL NULL, so a missing session gives NULL rather than
            // zero for end time, sequences and timestamps.
            endTime = global::System.Data.SqlTypes.SqlDateTime.Null;
            minSequence = global::System.Data.SqlTypes.SqlInt32.Null;
            maxSequence = global::System.Data.SqlTypes.SqlInt32.Null;
            minTimeStamp = global::System.Data.SqlTypes.SqlInt64.Null;
            maxTimeStamp = global::System.Data.SqlTypes.SqlInt64.Null;
            agentConnected = false;

            string connectionString = null;
            string commandText = null;

            try
            {
                // Every command below uses this connection to the audit store chosen by
                // auditStoreDatabaseId.
                connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // The batch assigns @Exists instead of returning rows, so ExecuteNonQuery is
                    // enough and the flag comes back as an output parameter. NOLOCK means the
                    // check can see uncommitted rows.
                    commandText = @" IF EXISTS(SELECT  [Session].[SessionId] " +
                                  @" FROM " +
                                  @" [Session]  WITH (NOLOCK) " +
                                  @" WHERE " +
                                  @" [Session].[SessionId] = @SessionId ) " +
                                  @" SET @Exists = 1 " +
                                  @" ELSE " +
                                  @" SET @Exists = 0 ";
                    using (SqlCommand command = CreateCommand(connection, commandText))
                    {
                        command.Parameters.AddRange
                        (
                            new SqlParameter[]
                            {
                                InputParameter("@SessionId", typeof(Guid), sessionId),
                                InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
                                OutputParameter("@Exists", SqlDbType.Bit, 0),
                            }
                        );

                        command.ExecuteNonQuery();

                        SqlHelper.GetValue(command, Variables.Exists, ref exists);
                    }
                    // For an unknown session the method skips the rest of the work, so all other
                    // outputs keep their defaults and no permission check runs.
                    if (exists)
                    {
                        // The permission check runs only after the session is confirmed to exist.
                        // An unknown id therefore gives exists = false rather than an unauthorized
                        // error.
                        if (!CanReplayAuditTrail(sessionId, auditStoreDatabaseId))
                        {
                            RaiseUnauthorizedException("You have no permission to replay this Windows session");
                        }

                        string databaseGuidGetStoredProcedure = "DatabaseGuidGet";

                        // DatabaseGuidGet is called by name with one output parameter, @Guid. Its
                        // value is unboxed directly into databaseGuid, not read through
                        // SqlHelper.GetValue.
                        using (SqlCommand command = CreateCommand(connection, databaseGuidGetStoredProcedure, true))
                        {
                            command.Parameters.Add
                            (
                                new SqlParameter()
                                {
                                    ParameterName = "@Guid",
                                    SqlDbType = SqlDbType.UniqueIdentifier,
                                    Direction = ParameterDirection.Output,
                                }
                            );

                            command.ExecuteNonQuery();

                            databaseGuid = (Guid)command.Parameters["@Guid"].Value;
                        }

                        // The two SETs keep IsHeadRecord and AgentConnected at 0 if the first
                        // SELECT finds no row. With the LEFT JOIN, a session with no Agent row
                        // gives a NULL DATEDIFF, so the CASE yields 0. For example, an agent last
                        // updated 30 seconds ago with UpdateInterval 60 gives 30 <= 60, so the
                        // result is 1. If the session has no WashData rows, MIN and MAX return
                        // NULL, and all four range outputs come back NULL.
                        commandText = @" SET " +
                                      @" @IsHeadRecord = 0 " +
                                      @" SET " +
                                      @" @AgentConnected = 0 " +
                                      @" SELECT " +
                                      @" @IsHeadRecord = [Session].[IsHeadRecord] " +
                                      @" , @EndTime = [Session].[EndTime] " +
                                      @" , @AgentConnected = CAST((CASE WHEN DATEDIFF(SECOND, [Agent].[LastUpdateTime] , GETUTCDATE()) <= [Agent].[UpdateInterval] THEN 1 ELSE 0 END) AS BIT) " +
                                      @" FROM " +
                                      @" [Session]  WITH (NOLOCK) " +
                                      @" LEFT JOIN [Agent]  WITH (NOLOCK)  ON [Session].[AgentSid] = [Agent].[AgentSid] " +
                                      @" WHERE " +
                                      @" [Session].[SessionId] = @SessionId " +
                                      @" " +
                                      @" SELECT " +
                                      @" @MinSequence = MIN([WashData].[SequenceNumber]) " +
                                      @" , @MaxSequence = MAX([WashData].[SequenceNumber]) " +
                                      @" , @MinTimeStamp = MIN([WashData].[TimeStamp]) " +
                                      @" , @MaxTimeStamp = MAX([WashData].[TimeStamp]) " +
                                      @" FROM " +
                                      @" [WashData] WITH (NOLOCK) " +
                                      @" WHERE " +
                                      @" [WashData].[SessionId] = @SessionId ";
                        using (SqlCommand command = CreateCommand(connection, commandText))
                        {
                            // The batch never assigns @DatabaseGuid, and the results below do not
                            // read it. databaseGuid keeps the value returned by DatabaseGuidGet.
                            command.Parameters.AddRange
                            (
                                new SqlParameter[]
                                {
                                    InputParameter("@SessionId", typeof(Guid), sessionId),
                                    InputParameter("@AuditStoreDatabaseId", typeof(int), auditStoreDatabaseId),
                                    OutputParameter("@DatabaseGuid", SqlDbType.UniqueIdentifier, 0),
                                    OutputParameter("@IsHeadRecord", SqlDbType.Bit, 0),
                                    OutputParameter("@EndTime", SqlDbType.DateTime, 0),
                                    OutputParameter("@MinSequence", SqlDbType.Int, 0),
                                    OutputParameter("@MaxSequence", SqlDbType.Int, 0),
                                    OutputParameter("@MinTimeStamp", SqlDbType.BigInt, 0),
                                    OutputParameter("@MaxTimeStamp", SqlDbType.BigInt, 0),
                                    OutputParameter("@AgentConnected", SqlDbType.Bit, 0),
                                }
                            );

                            command.ExecuteNonQuery();

                            // Each call reads the output parameter named by its Variables member
                            // into the matching out argument. The SqlTypes arguments can carry the
                            // NULL that the batch produces for missing data.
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
                // Only SqlException is caught here, from opening the connection or running any of
                // the three commands. Any other exception leaves the method as it is.
                RaiseError(ex);
            }
        }

        /// <summary>
        /// The InputMapping indexes 0 and 1 match the positions of sessionId and
        /// auditStoreDatabaseId in StoredProcedure, counting after clientVersion.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditStoreDatabaseId;

            public Input(Guid sessionId, int auditStoreDatabaseId)
            {
                this.AuditStoreDatabaseId = auditStoreDatabaseId;
                this.SessionId = sessionId;
            }
        }

        /// <summary>
        /// The OutputMapping indexes 2 to 10 continue the Input numbering in the order of
        /// StoredProcedure's out parameters. The nullable fields match the parameters marked
        /// IsNullable, and the plain bool and Guid fields match the outputs that always get a
        /// value.
        /// </summary>
        public struct Output
        {
            [OutputMapping(2, System.Data.SqlDbType.Bit)]
            public bool Exists;
            [OutputMapping(3, System.Data.SqlDbType.UniqueIdentifier)]
            public Guid DatabaseGuid;
            [OutputMapping(4, System.Data.SqlDbType.Bit)]
            public bool IsHeadRecord;
            [OutputMapping(5, System.Data.SqlDbType.DateTime)]
            public DateTime? EndTime;
            [OutputMapping(6, System.Data.SqlDbType.Int)]
            public int? MinSequence;
            [OutputMapping(7, System.Data.SqlDbType.Int)]
            public int? MaxSequence;
            [OutputMapping(8, System.Data.SqlDbType.BigInt)]
            public long? MinTimeStamp;
            [OutputMapping(9, System.Data.SqlDbType.BigInt)]
            public long? MaxTimeStamp;
            [OutputMapping(10, System.Data.SqlDbType.Bit)]
            public bool AgentConnected;
        }

        /// <summary>
        /// The members are listed in the same order as the parameters: the first two are inputs and
        /// the rest are outputs. This method uses them as keys for SqlHelper.GetValue. DatabaseGuid
        /// is the only output member it never reads through that path.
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
