/*
 * Implements a SQL CLR stored procedure that reports identifying metadata for one Windows audit
 * session held in a chosen audit store database. After a client version check, it connects to that
 * store and runs a generated batch that sets an existence flag for the session ID. Only when that
 * flag is set does it check replay permission, read the database GUID through the DatabaseGuidGet
 * procedure, and run a second batch over the Session, Agent and WashData tables. Each batch is
 * assembled by Build from text, table members and Variables members, bound with parameters made
 * from an Input value, and read back into the out parameters by variable name.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{


    /// <summary>
    /// Gets *all* of the session identifying metadata for the specified ID.
    /// </summary>
    public class WindowsSessionGetMetadata : GatewayStoredProcedure<WindowsSessionGetMetadata, WindowsSessionGetMetadata.Input, WindowsSessionGetMetadata.Output, WindowsSessionGetMetadata.Variables>
    {

        #region " Stored Procedure "

        /// <summary>
        /// Gets Wash Data Session Metadata.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int auditStoreDatabaseId,

            out bool exists,

            out Guid databaseGuid,

            out bool isHeadRecord,
            [SqlFacet(IsNullable = true)] out SqlDateTime endTime,

            [SqlFacet(IsNullable = true)] out SqlInt32 minSequence,
            [SqlFacet(IsNullable = true)] out SqlInt32 maxSequence,

            [SqlFacet(IsNullable = true)] out SqlInt64 minTimeStamp,
            [SqlFacet(IsNullable = true)] out SqlInt64 maxTimeStamp,

            out bool agentConnected
        )
        {
            // Check the Client/Server versions
            CheckVersion(clientVersion);

            // Default Values
            exists = false;
            // Every out parameter gets a default before any query, so an unknown session ID
            // returns exists = false, an empty GUID, false flags and null ranges, and C# definite
            // assignment is satisfied on every return path.
            databaseGuid = Guid.Empty;

            isHeadRecord = false;
            endTime = SqlDateTime.Null;

            minSequence = SqlInt32.Null;
            maxSequence = SqlInt32.Null;

            minTimeStamp = SqlInt64.Null;
            maxTimeStamp = SqlInt64.Null;

            agentConnected = false;

            // SQL Connection stuff
            string auditStoreDatabaseConnectionString = null;
            string localSqlString = null;

            // Only SqlException is caught and passed to RaiseError; any other exception leaves the
            // method unhandled.
            try
            {
                // Make DB connection.
                auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);

                // The connection string is looked up from the store ID, and the using block
                // disposes the connection on every exit, including when an exception is raised.
                using (SqlConnection sqlConnection = new SqlConnection(auditStoreDatabaseConnectionString))
                {

                    // Open connection
                    sqlConnection.Open();

                    // Build Exists
                    localSqlString = Build
                    (
                        // Exists:  If the specified SessionId exists in the database.
                        "IF EXISTS(SELECT", Session.SessionId, "FROM", typeof(Session), "WITH (NOLOCK)",
                        "WHERE", Session.SessionId, "=", Variables.SessionId, ")",
                        "SET", Variables.Exists, "= 1",
                        "ELSE SET", Variables.Exists, "= 0"
                    );
                    // Parameters builds the command's parameter set from the Input value; after
                    // execution Exists is read back from the command by its variable name.
                    using (SqlCommand command = CreateCommand(sqlConnection, localSqlString))
                    {
                        // Add the parameters and execute
                        command.Parameters.AddRange(Parameters(new Input { SessionId = sessionId, AuditStoreDatabaseId = auditStoreDatabaseId }));
                        command.ExecuteNonQuery();

                        // Get the results
                        SqlHelper.GetValue(command, Variables.Exists, ref exists);
                    }
                    // Permission is checked only for sessions that exist, so a missing ID returns
                    // the defaults without a permission check.
                    if (exists)
                    {
                        // Check permission if user have permission to replay this session
                        if (!CanReplayAuditTrail(sessionId, auditStoreDatabaseId))
                        {
                            // Raised before any metadata is read, so an unauthorized caller gets
                            // neither the database GUID nor the session values.
                            RaiseUnauthorizedException("You have no permission to replay this Windows session");
                        }

                        // Get DatabaseGuid
                        using (SqlCommand command = CreateCommand(sqlConnection, "DatabaseGuidGet", true))
                        {
                            // The output parameter receives the store's GUID, which is then
                            // unboxed directly to Guid.
                            command.Parameters.Add(new SqlParameter() { ParameterName = "@Guid", SqlDbType = SqlDbType.UniqueIdentifier, Direction = ParameterDirection.Output });
                            command.ExecuteNonQuery();
                            databaseGuid = (Guid)(command.Parameters["@Guid"].Value);
                        }

                        // Build IsHeadRecord, EndTime, AgentConnected
                        localSqlString = Build
                        (
                            // Default
                            "SET", Variables.IsHeadRecord, "= 0",
                            "SET", Variables.AgentConnected, "= 0",

                            // IsHeadRecord, EndTime, AgentConnected
                            "SELECT", List
                            (
                                ToSql(Variables.IsHeadRecord, "=", Session.IsHeadRecord),
                                ToSql(Variables.EndTime, "=", Session.EndTime),
                                // A session is considered connected at the head end node if its agent's last updated time
                                // is within the agent's update interval.
                                ToSql(Variables.AgentConnected, "=", "CAST((CASE WHEN DATEDIFF(SECOND,", Agent.LastUpdateTime, ", GETUTCDATE()) <=", Agent.UpdateInterval, "THEN 1 ELSE 0 END) AS BIT)")
                            ),
                            "FROM", typeof(Session), "WITH (NOLOCK)",
                            "LEFT JOIN", typeof(Agent), "WITH (NOLOCK)",
                            "ON", Session.AgentSid, "=", Agent.AgentSid,
                            "WHERE", Session.SessionId, "=", Variables.SessionId,

                            // Min/Max Sequence/TimeStamp
                            "SELECT", Variables.MinSequence, "= MIN(", WashData.SequenceNumber, "),",
                            Variables.MaxSequence, "= MAX(", WashData.SequenceNumber, "),",
                            Variables.MinTimeStamp, "= MIN(", WashData.TimeStamp, "),",
                            Variables.MaxTimeStamp, "= MAX(", WashData.TimeStamp, ")",
                            "FROM", typeof(WashData), "WITH (NOLOCK)",
                            "WHERE", WashData.SessionId, "=", Variables.SessionId
                        );

                        // IsHeadRecord and AgentConnected are preset to 0 so they stay 0 if no
                        // Session row matches; EndTime has no preset. The LEFT JOIN keeps the
                        // session row even without an Agent row, and then DATEDIFF yields NULL and
                        // the CASE falls to 0. Example: last update 30 seconds ago with an
                        // interval of 60 gives 30 <= 60, so 1; 90 seconds ago gives 0. MIN and MAX
                        // over no WashData rows leave all four range variables NULL.
                        using (SqlCommand command = CreateCommand(sqlConnection, localSqlString))
                        {
                            // Add the parameters and execute
                            command.Parameters.AddRange(Parameters(new Input { SessionId = sessionId, AuditStoreDatabaseId = auditStoreDatabaseId }));
                            command.ExecuteNonQuery();

                            // Get the results
                            SqlHelper.GetValue(command, Variables.IsHeadRecord, ref isHeadRecord);
                            // These out parameters are SqlTypes declared nullable, so a NULL end
                            // time or an empty range can be carried back to the caller.
                            SqlHelper.GetValue(command, Variables.EndTime, ref endTime);
                            SqlHelper.GetValue(command, Variables.MinSequence, ref minSequence);
                            SqlHelper.GetValue(command, Variables.MaxSequence, ref maxSequence);
                            SqlHelper.GetValue(command, Variables.MinTimeStamp, ref minTimeStamp);
                            SqlHelper.GetValue(command, Variables.MaxTimeStamp, ref maxTimeStamp);
                            SqlHelper.GetValue(command, Variables.AgentConnected, ref agentConnected);

                        } // using

                    } // Exists

                } // using (sqlConnection)

            } // try

            catch (SqlException sqlException)
            {
                // The using block has already closed the connection before this runs.
                RaiseError(sqlException);
            }
        } // StoredProcedure


        #endregion


        /// <summary>
        /// All of the stored procedure inputs in the correct order.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// InputMapping indices give the position of each input, and they follow the SessionId,
            /// AuditStoreDatabaseId order of the procedure signature.
            /// </summary>
            [InputMapping(0)] public Guid SessionId;
            [InputMapping(1)] public int AuditStoreDatabaseId;
            /// <summary>
            /// Assigns both fields; the procedure itself builds Input with an object initializer
            /// instead.
            /// </summary>
            public Input(Guid sessionId, int auditStoreDatabaseId)
            {
                AuditStoreDatabaseId = auditStoreDatabaseId;
                SessionId = sessionId;
            } // Input
        } // Input


        /// <summary>
        /// All of the stored procedure outputs in the correct order.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// OutputMapping indices 2 through 10 continue after the two input indices and match
            /// the order of the procedure's out parameters, each with its SQL type.
            /// </summary>
            [OutputMapping(2, SqlDbType.Bit)] public bool Exists;

            [OutputMapping(3, SqlDbType.UniqueIdentifier)] public Guid DatabaseGuid;

            [OutputMapping(4, SqlDbType.Bit)] public bool IsHeadRecord;
            /// <summary>
            /// Nullable because the session's end time can be NULL.
            /// </summary>
            [OutputMapping(5, SqlDbType.DateTime)] public DateTime? EndTime;

            /// <summary>
            /// Both are null when the session has no WashData rows, since MIN and MAX then return
            /// NULL.
            /// </summary>
            [OutputMapping(6, SqlDbType.Int)] public int? MinSequence;
            [OutputMapping(7, SqlDbType.Int)] public int? MaxSequence;

            /// <summary>
            /// Timestamps are BigInt, unlike the Int sequence numbers above.
            /// </summary>
            [OutputMapping(8, SqlDbType.BigInt)] public long? MinTimeStamp;
            [OutputMapping(9, SqlDbType.BigInt)] public long? MaxTimeStamp;

            /// <summary>
            /// Computed from the agent's last update time and interval rather than stored on the
            /// session.
            /// </summary>
            [OutputMapping(10, SqlDbType.Bit)] public bool AgentConnected;
        } // Output


        /// <summary>
        /// Each member names a SQL variable referenced in the generated batches; inputs come first,
        /// then outputs in the same order as the Output struct.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Input)] AuditStoreDatabaseId,

            /// <summary>
            /// Set by the first batch; it alone decides whether the permission check and the second
            /// batch run.
            /// </summary>
            [Variable(Direction.Output)] Exists,

            /// <summary>
            /// Filled from the DatabaseGuidGet output parameter, not from a Variables-based batch.
            /// </summary>
            [Variable(Direction.Output)] DatabaseGuid,

            /// <summary>
            /// Both are assigned from the matching Session row in the second batch.
            /// </summary>
            [Variable(Direction.Output)] IsHeadRecord,
            [Variable(Direction.Output)] EndTime,

            /// <summary>
            /// Both come from MIN and MAX of WashData sequence numbers for the session.
            /// </summary>
            [Variable(Direction.Output)] MinSequence,
            [Variable(Direction.Output)] MaxSequence,

            /// <summary>
            /// Both come from MIN and MAX of WashData timestamps for the session.
            /// </summary>
            [Variable(Direction.Output)] MinTimeStamp,
            [Variable(Direction.Output)] MaxTimeStamp,

            /// <summary>
            /// Derived through the LEFT JOIN to Agent; 0 when no agent row matches or its update is
            /// older than its interval.
            /// </summary>
            [Variable(Direction.Output)] AgentConnected
        }
    } // WindowsSessionGetMetadata

} // namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
