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
    public class Version1SessionInsertStatus
    : AuditDatabaseStoredProcedure<
        Version1SessionInsertStatus,
        Version1SessionInsertStatus.Input,
        Version1SessionInsertStatus.Output,
        Version1SessionInsertStatus.Variables>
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

            // An out parameter must be assigned on every path, so count starts at zero first.
            count = 0;

            // The statement is built from the UStatus table columns and the Variables names rather
            // than a fixed string; both lists have to keep the same order, so that Session_Id gets
            // SessionId, Auditor gets AuditorSid, State gets Status and Time gets Time.
            string StoredProcedureSqlStatement = Build(
                "INSERT INTO", typeof(UStatus), "("
                , List(UStatus.Session_Id, UStatus.Auditor, UStatus.State, UStatus.Time)
                , ")"
                , "VALUES ("
                , List(Variables.SessionId, Variables.AuditorSid, Variables.Status, Variables.Time)
                , ");"
                , "SET", Variables.Count, "=@@rowcount");

            // The using block disposes the command even when the insert throws.
            using (var command = CreateCommand(StoredProcedureSqlStatement))
            {
                // Parameters are produced from the Input struct's mappings, so its fields and the
                // Variables enum have to stay in step.
                command.Parameters.AddRange(Parameters(new Input(sessionId, (SessionStatus)status, time, auditorSid)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Count is read from the output variable after execution and reads 1 for the
                // single row inserted.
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
