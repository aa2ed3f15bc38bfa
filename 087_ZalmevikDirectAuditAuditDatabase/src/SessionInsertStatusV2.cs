using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure exposed to clients, as the ManagementService, to access the AuditDatabase's tables and views.
    /// </summary>
    public class SessionInsertStatusV2
    : AuditDatabaseStoredProcedure<
        SessionInsertStatusV2,
        SessionInsertStatusV2.Input,
        SessionInsertStatusV2.Output,
        SessionInsertStatusV2.Variables>
    {
        /// <summary>
        /// The definition of this stored procedure.
        /// </summary>
        /// <param name="clientVersion">Eventual, the clients MDAD version.</param>
        [StoredProcedure(ExecuteBy = "managementdb", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, Guid sessionId, Byte status, DateTime time, String auditorSid, String comment, out Int32 count)
        {
            // Runs before any SQL is built, so a client whose version is rejected never reaches
            // the insert.
            CheckVersion(clientVersion);

            // An out parameter must be assigned on every path, so count starts at zero before the
            // command can run or throw.
            count = 0;

            // Like SessionInsertStatus, but also writes the Comment column; @@rowcount must come
            // right after the INSERT or it reflects some other statement.
            const string StoredProcedureSqlStatement = " INSERT INTO  [Status]  (   [Status].[SessionId] ,  [Status].[Auditor] ,  [Status].[State] ,  [Status].[Time] ,  [Status].[Comment]   )  VALUES (   @SessionId ,  @AuditorSid ,  @Status ,  @Time ,  @Comment   );  SET  @Count  =@@rowcount ";

            using (var command = CreateCommand(StoredProcedureSqlStatement))
            {
                // Each placeholder in the SQL, including @Comment, needs a parameter of the same
                // name here; a missing one makes the batch fail at execution.
                command.Parameters.AddRange(new SqlParameter[] {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                InputParameter("@Status", typeof(SessionStatus), (SessionStatus) status),
                InputParameter("@Time", typeof(DateTime), time),
                InputParameter("@AuditorSid", typeof(String), auditorSid),
                InputParameter("@Comment", typeof(String), comment),
                OutputParameter("@Count", SqlDbType.Int, 0)
            });

                // Runs the batch through the context pipe so any server messages reach the caller.
                SqlContext.Pipe.ExecuteAndSend(command);
                // Count comes back from @Count; it reads 1 when the single row was inserted.
                command.GetValue<Int32>(Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Contains the variables used within the stored procedure's sql.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// sessionId
            /// </summary>
            [Variable]
            SessionId,

            /// <summary>
            /// status
            /// </summary>
            [Variable]
            Status,

            /// <summary>
            /// time
            /// </summary>
            [Variable]
            Time,


            /// <summary>
            /// auditorSid
            /// </summary>
            [Variable]
            AuditorSid,

            /// <summary>
            /// comment
            /// </summary>
            [Variable]
            Comment,

            /// <summary>
            /// count
            /// </summary>
            [Variable(Direction.Output)]
            Count,
        }

        /// <summary>
        /// Contains the parameters mapping into the stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// @param sessionId
            /// </summary>
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            /// <summary>
            /// @param status
            /// </summary>
            [InputMapping((int)Variables.Status)]
            public SessionStatus Status;

            /// <summary>
            /// @param time
            /// </summary>
            [InputMapping((int)Variables.Time)]
            public DateTime Time;


            /// <summary>
            /// @param auditorSid
            /// </summary>
            [InputMapping((int)Variables.AuditorSid)]
            public String AuditorSid;

            /// <summary>
            /// @param comment
            /// </summary>
            [InputMapping((int)Variables.Comment)]
            public String Comment;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="sessionId">@param sessionId</param>
            /// <param name="status">@param status</param>
            /// <param name="time">@param time</param>
            /// <param name="auditorSid">@param auditorSid</param>
            /// <param name="comment">@param comment</param>
            public Input(Guid sessionId, SessionStatus status, DateTime time, String auditorSid, String comment)
            {
                // Every field of the struct has to be assigned before the constructor returns,
                // Comment included.
                SessionId = sessionId;
                Status = status;
                Time = time;
                AuditorSid = auditorSid;
                Comment = comment;
            }
        }

        /// <summary>
        /// Contains the columns mapping from the stored procedure.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// @param count
            /// </summary>
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public Int32 Count;
        }
    }
}
