using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// The stored procedure used to insert a record, with the auditor's comment, in [Status] table.
    /// </summary>
    public class SessionInsertStatusV2 : AuditDatabaseStoredProcedure<SessionInsertStatusV2, SessionInsertStatusV2.Input, SessionInsertStatusV2.Output, SessionInsertStatusV2.Variables>
    {
        /// <summary>
        /// This procedure inserts record into given table.
        /// </summary>
        /// <param name="clientVersion">The client version of this stored procedure.</param>
        /// <param name="sessionId">The Id of the session receiving the status update.</param>
        /// <param name="status">The Status value that the session is being updated to.</param>
        /// <param name="time">The UTC time of the new Status of the session.</param>
        /// <param name="auditorSid">The SID of the Auditor.</param>
        /// <param name="comment">The comment if any the auditor has for this session.</param>
        /// <param name="count">The number of records affected</param>
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, byte status, DateTime time, string auditorSid, string comment, out int count)
        {
            // Rejects the call before any work when the caller's version does not match this
            // procedure, so an out-of-date client never writes a row.
            SessionInsertStatusV2.CheckVersion(clientVersion);

            // The out parameter must be assigned on every path, so it starts at zero and only
            // takes the row count once the command has run.
            count = 0;

            // The INSERT and the row count run in one batch, so @@rowcount still refers to the
            // INSERT when it is read.
            string commandText =
@"
INSERT INTO [Status] (
    [Status].[SessionId],
    [Status].[Auditor],
    [Status].[State],
    [Status].[Time],
    [Status].[Comment]
  )
VALUES (
    @SessionId,
    @AuditorSid,
    @Status,
    @Time,
    @Comment
  );

SET @Count=@@rowcount
";

            // Parameter names come from the Variables enum, so renaming a member means changing
            // the matching @ name in the SQL text too.
            using (SqlCommand cmd = CreateCommand(commandText))
            {
                // init input parameters
                cmd.Parameters.AddRange(
                    new SqlParameter[]
                    {
                        InputParameter(Variables.SessionId, sessionId),
                        InputParameter(Variables.Status, (SessionStatus)status),
                        InputParameter(Variables.Time, time),
                        InputParameter(Variables.AuditorSid, auditorSid),
                        InputParameter(Variables.Comment, comment),
                        OutputParameter(Variables.Count, SqlDbType.Int)
                    });

                // execute command
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // parse output parameters
                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);

            }
        }

        /// <summary>
        /// This struct encapsulates all stored procedure input parameters.
        /// </summary>
        public struct Input
        {

            /// <summary>
            /// Initializes a new instance of the <see cref="T:Input"/> struct.
            /// </summary>
            /// <param name="sessionId">The Id of the session receiving the status update.</param>
            /// <param name="status">The Status value that the session is being updated to.</param>
            /// <param name="time">The UTC time of the new Status of the session.</param>
            /// <param name="auditorSid">The SID of the Auditor.</param>
            /// <param name="comment">The comment if any the auditor has for this session.</param>
            public Input(Guid sessionId, SessionStatus status, DateTime time, string auditorSid, string comment)
            {
                // A struct constructor must assign every field before it returns, so each new
                // field added to this struct needs a line here.
                SessionId = sessionId;
                Status = status;
                Time = time;
                AuditorSid = auditorSid;
                Comment = comment;
            }
            /// <summary>
            /// The Id of the session receiving the status update.
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// The Status value that the session is being updated to.
            /// </summary>
            [InputMapping((int)Variables.Status)]
            public SessionStatus Status;

            /// <summary>
            /// The UTC time of the new Status of the session.
            /// </summary>
            [InputMapping((int)Variables.Time)]
            public DateTime Time;

            /// <summary>
            /// The SID of the Auditor.
            /// </summary>
            [InputMapping((int)Variables.AuditorSid)]
            public string AuditorSid;

            /// <summary>
            /// The comment if any the auditor has for this session.
            /// </summary>
            [InputMapping((int)Variables.Comment)]
            public string Comment;
        }

        /// <summary>
        /// This struct encapsulates all stored procedure output parameters.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The number of records affected
            /// </summary>
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;

        }

        /// <summary>
        /// This enum encapsulates all stored procedure parameters.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// The Id of the session receiving the status update.
            /// </summary>
            [Variable(Direction.Input)]
            SessionId,

            /// <summary>
            /// The Status value that the session is being updated to.
            /// </summary>
            [Variable(Direction.Input)]
            Status,

            /// <summary>
            /// The UTC time of the new Status of the session.
            /// </summary>
            [Variable(Direction.Input)]
            Time,

            /// <summary>
            /// The SID of the Auditor.
            /// </summary>
            [Variable(Direction.Input)]
            AuditorSid,

            /// <summary>
            /// The comment if any the auditor has for this session.
            /// </summary>
            [Variable(Direction.Input)]
            Comment,

            /// <summary>
            /// The number of records affected
            /// </summary>
            [Variable(Direction.Output)]
            Count,

        }
    }
}
