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
    public class SessionInsertStatus
    : AuditDatabaseStoredProcedure<
        SessionInsertStatus,
        SessionInsertStatus.Input,
        SessionInsertStatus.Output,
        SessionInsertStatus.Variables>
    {
        /// <summary>
        /// The definition of this stored procedure.
        /// </summary>
        /// <param name="clientVersion">Eventual, the clients MDAD version.</param>
        [StoredProcedure(ExecuteBy = "managementdb", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, Guid sessionId, Byte status, DateTime time, String auditorSid, out Int32 count)
        {
            // Runs before any SQL is built, so a client whose version is rejected never reaches
            // the insert.
            CheckVersion(clientVersion);

            // An out parameter must be assigned on every path, so count starts at zero before the
            // command can run or throw.
            count = 0;

            // @@rowcount is read straight after the INSERT in the same batch; a statement placed
            // between them would overwrite it.
            const string StoredProcedureSqlStatement = " INSERT INTO  [Status]  (   [Status].[SessionId] ,  [Status].[Auditor] ,  [Status].[State] ,  [Status].[Time]   )  VALUES (   @SessionId ,  @AuditorSid ,  @Status ,  @Time   );  SET  @Count  =@@rowcount ";

            // The using block disposes the command even when the insert throws.
            using (var command = CreateCommand(StoredProcedureSqlStatement))
            {
                // Parameter names here must match the placeholders in the SQL text exactly; @Count
                // is output-only and starts at zero.
                command.Parameters.AddRange(new SqlParameter[] {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                InputParameter("@Status", typeof(SessionStatus), (SessionStatus) status),
                InputParameter("@Time", typeof(DateTime), time),
                InputParameter("@AuditorSid", typeof(String), auditorSid),
                OutputParameter("@Count", SqlDbType.Int, 0)
            });

                // ExecuteAndSend runs the batch and sends any messages or results to the caller
                // before the output value is read.
                SqlContext.Pipe.ExecuteAndSend(command);
                // Count is read back from the @Count output parameter once execution is done; a
                // single-row VALUES insert gives 1 on success.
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
            /// Constructor.
            /// </summary>
            /// <param name="sessionId">@param sessionId</param>
            /// <param name="status">@param status</param>
            /// <param name="time">@param time</param>
            /// <param name="auditorSid">@param auditorSid</param>
            public Input(Guid sessionId, SessionStatus status, DateTime time, String auditorSid)
            {
                // Every field of the struct has to be assigned before the constructor returns.
                SessionId = sessionId;
                Status = status;
                Time = time;
                AuditorSid = auditorSid;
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
