//+------------------------------------------------------------------------+
//  Description:
//
//  Get Windows session meta data.
//
//-------------------------------------------------------------------------

using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

using SqlClr = Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Reports a Windows session's metadata from the audit store database picked by
    /// auditStoreDatabaseId, answering through out parameters rather than a result set. The
    /// existence query, the permission check, DatabaseGuidGet and the metadata batch all run in
    /// that order on one connection.
    /// </summary>
    public class WindowsSessionGetMetadata2
        : GatewayStoredProcedure<
            WindowsSessionGetMetadata2,
            WindowsSessionGetMetadata2.Input,
            WindowsSessionGetMetadata2.Output,
            WindowsSessionGetMetadata2.Variables>
    {
        /// <summary>
        /// SessionId and AuditStoreDatabaseId are the query inputs and the rest are outputs. Their
        /// positions 0 through 10 match the indices in the InputMapping and OutputMapping
        /// attributes below; for example, Exists is at position 2 and carries OutputMapping(2).
        /// </summary>
        public enum Variables
        {
            [SqlClr.Variable(SqlClr.Direction.Input)]
            SessionId,
            [SqlClr.Variable(SqlClr.Direction.Input)]
            AuditStoreDatabaseId,
            [SqlClr.Variable(SqlClr.Direction.Output)]
            Exists,
            [SqlClr.Variable(SqlClr.Direction.Output)]
            DatabaseGuid,
            [SqlClr.Variable(SqlClr.Direction.Output)]
            IsHeadRecord,
            [SqlClr.Variable(SqlClr.Direction.Output)]
            EndTime,
            [SqlClr.Variable(SqlClr.Direction.Output)]
            MinSequence,
            [SqlClr.Variable(SqlClr.Direction.Output)]
            MaxSequence,
            [SqlClr.Variable(SqlClr.Direction.Output)]
            MinTimeStamp,
            [SqlClr.Variable(SqlClr.Direction.Output)]
            MaxTimeStamp,
            [SqlClr.Variable(SqlClr.Direction.Output)]
            AgentConnected
        }

        /// <summary>
        /// Filled from the procedure's arguments and handed to Parameters to bind the input
        /// variables that both query batches refer to.
        /// </summary>
        public struct Input
        {
            [SqlClr.InputMapping(0)]
            public Guid SessionId;
            [SqlClr.InputMapping(1)]
            public Int32 AuditStoreDatabaseId;

            public Input(Guid sessionId, Int32 auditStoreDatabaseId)
            {
                this.AuditStoreDatabaseId = auditStoreDatabaseId;
                this.SessionId = sessionId;
            }
        }

        /// <summary>
        /// Declares the SQL type of each output variable. The nullable fields are the ones that
        /// come back NULL when the session has no end time or no events.
        /// </summary>
        public struct Output
        {
            [SqlClr.OutputMapping(2, System.Data.SqlDbType.Bit)]
            public Boolean Exists;
            [SqlClr.OutputMapping(3, System.Data.SqlDbType.UniqueIdentifier)]
            public Guid DatabaseGuid;
            [SqlClr.OutputMapping(4, System.Data.SqlDbType.Bit)]
            public Boolean IsHeadRecord;
            [SqlClr.OutputMapping(5, System.Data.SqlDbType.DateTime)]
            public DateTime? EndTime;
            [SqlClr.OutputMapping(6, System.Data.SqlDbType.Int)]
            public Int32? MinSequence;
            [SqlClr.OutputMapping(7, System.Data.SqlDbType.Int)]
            public Int32? MaxSequence;
            [SqlClr.OutputMapping(8, System.Data.SqlDbType.BigInt)]
            public long? MinTimeStamp;
            [SqlClr.OutputMapping(9, System.Data.SqlDbType.BigInt)]
            public long? MaxTimeStamp;
            [SqlClr.OutputMapping(10, System.Data.SqlDbType.Bit)]
            public Boolean AgentConnected;
        }

        /// <summary>
        /// The client version is checked before anything else. Inside the try block only
        /// SqlException is handled; any other exception type leaves the procedure unchanged.
        /// </summary>
        [SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            String clientVersion,
            Guid sessionId,
            Int32 auditStoreDatabaseId,

            out Boolean exists,
            out Guid databaseGuid,
            out Boolean isHeadRecord,
            [SqlFacet(IsNullable = true)] out SqlDateTime endTime,
            [SqlFacet(IsNullable = true)] out SqlInt32 minSequence,
            [SqlFacet(IsNullable = true)] out SqlInt32 maxSequence,
            [SqlFacet(IsNullable = true)] out SqlInt64 minTimeStamp,
            [SqlFacet(IsNullable = true)] out SqlInt64 maxTimeStamp,
            out Boolean agentConnected)
        {
            // Check client version
            CheckVersion(clientVersion);

            // Initialize parameters
            exists = false;
            // Every out parameter gets a default before any query runs. When the session is
            // missing, only Exists = false carries information and the others stay false,
            // Guid.Empty or NULL.
            databaseGuid = Guid.Empty;
            isHeadRecord = false;
            endTime = SqlDateTime.Null;
            minSequence = SqlInt32.Null;
            maxSequence = SqlInt32.Null;
            minTimeStamp = SqlInt64.Null;
            maxTimeStamp = SqlInt64.Null;
            agentConnected = false;

            String auditStoreDatabaseConnectionString = null;
            String query = null;
            try
            {
                // get audit store database connection string
                auditStoreDatabaseConnectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);

                // This one connection serves the existence query, DatabaseGuidGet and the metadata
                // batch. It is disposed when the using block exits, whether normally or through an
                // exception.
                using (var connection = new SqlConnection(auditStoreDatabaseConnectionString))
                {
                    connection.Open();

                    // check if the session exists in windows audit store database
                    query = Build(
                        "IF EXISTS(SELECT", Session.SessionId,
                        "FROM", typeof(Session), "WITH (NOLOCK)",
                        "WHERE", Session.SessionId, "=", Variables.SessionId,
                        ")", "SET", Variables.Exists, "= 1",
                        "ELSE SET", Variables.Exists, "= 0");

                    // The IF EXISTS batch returns no rows. It only writes 1 or 0 into the Exists
                    // variable, which GetValue reads back after ExecuteNonQuery.
                    using (var command = CreateCommand(connection, query))
                    {
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditStoreDatabaseId)));
                        command.ExecuteNonQuery();
                        SqlClr.SqlHelper.GetValue(command, Variables.Exists, ref exists);
                    }

                    // if session exists and user has permission, continue to query meta data
                    if (exists)
                    {
                        // The permission check runs only for a session that exists, so an unknown
                        // session id returns Exists = false without this check being made.
                        if (!CanReplayAuditTrail(sessionId, auditStoreDatabaseId))
                        {
                            RaiseUnauthorizedException("You have no permission to replay this Windows session");
                        }

                        // get database guid of the audit store database
                        using (var command = CreateCommand(connection, "DatabaseGuidGet", true))
                        {
                            // DatabaseGuidGet is called as a stored procedure whose only parameter
                            // is the output @Guid.
                            command.Parameters.Add(new SqlParameter()
                            {
                                ParameterName = "@Guid",
                                SqlDbType = System.Data.SqlDbType.UniqueIdentifier,
                                Direction = System.Data.ParameterDirection.Output
                            });
                            command.ExecuteNonQuery();
                            // The unboxing cast expects @Guid to hold a Guid value. A DBNull here
                            // would raise InvalidCastException, which is outside the SqlException
                            // handler.
                            databaseGuid = (Guid)(command.Parameters["@Guid"].Value);
                        }

                        // get other meta data from the audit store database
                        query = Build(
                            // initialize values
                            "SET", Variables.IsHeadRecord, "= 0",
                            "SET", Variables.AgentConnected, "= 0",
                            // query meta data from the audit store database
                            "SELECT", List(
                                ToSql(Variables.IsHeadRecord, "=", Session.IsHeadRecord),
                                ToSql(Variables.EndTime, "=", Session.EndTime),
                                ToSql(Variables.AgentConnected, "=", "CAST((CASE WHEN DATEDIFF(SECOND,", Agent.LastUpdateTime, ", GETUTCDATE()) <=", Agent.UpdateInterval, "THEN 1 ELSE 0 END) AS BIT)")),
                            "FROM", typeof(Session), "WITH (NOLOCK)",
                            "LEFT JOIN", typeof(Agent), "WITH (NOLOCK)",
                            "ON", Session.AgentSid, "=", Agent.AgentSid,
                            "WHERE", Session.SessionId, "=", Variables.SessionId,
                            "SELECT", Variables.MinSequence, "= MIN(", WashEvent.SequenceNumber, "),",
                            Variables.MaxSequence, "= MAX(", WashEvent.SequenceNumber, "),",
                            Variables.MinTimeStamp, "= MIN(", WashEvent.TimeStamp, "),",
                            Variables.MaxTimeStamp, "= MAX(", WashEvent.TimeStamp, ")",
                            "FROM", typeof(WashEvent), "WITH (NOLOCK)",
                            "WHERE", WashEvent.SessionId, "=", Variables.SessionId);

                        // The batch presets IsHeadRecord and AgentConnected to 0 because a SELECT
                        // that matches no Session row assigns nothing. The LEFT JOIN keeps the
                        // session row when no Agent row matches; the NULL LastUpdateTime then
                        // sends the CASE to 0. Otherwise AgentConnected is 1 when the last update
                        // is at most UpdateInterval seconds old: 45 s ago with an interval of 60
                        // gives 1, and 90 s ago gives 0.
                        using (var command = CreateCommand(connection, query))
                        {
                            command.Parameters.AddRange(Parameters(new Input(sessionId, auditStoreDatabaseId)));
                            command.ExecuteNonQuery();
                            SqlClr.SqlHelper.GetValue(command, Variables.IsHeadRecord, ref isHeadRecord);
                            SqlClr.SqlHelper.GetValue(command, Variables.EndTime, ref endTime);
                            // MIN and MAX over the session's WashEvent rows return NULL when there
                            // are none, leaving all four range outputs NULL. Events with sequence
                            // numbers 4, 7 and 12 give MinSequence 4 and MaxSequence 12, and the
                            // timestamps are treated the same way.
                            SqlClr.SqlHelper.GetValue(command, Variables.MinSequence, ref minSequence);
                            SqlClr.SqlHelper.GetValue(command, Variables.MaxSequence, ref maxSequence);
                            SqlClr.SqlHelper.GetValue(command, Variables.MinTimeStamp, ref minTimeStamp);
                            SqlClr.SqlHelper.GetValue(command, Variables.MaxTimeStamp, ref maxTimeStamp);
                            SqlClr.SqlHelper.GetValue(command, Variables.AgentConnected, ref agentConnected);
                        }
                    }
                }

            }
            catch (SqlException ex)
            {
                // Failures from opening the audit store connection or from running any of its
                // commands reach RaiseError with the original SqlException.
                RaiseError(ex);
            }
        }
    }
}
