/*
 * Records one command event for a Unix session as a new row in the Command table, from a SQL CLR
 * stored procedure that runs inside the server. The client version is checked first. An INSERT
 * statement is then built from the Command column names and the matching variable names. It runs
 * over the context connection, with parameters produced from an Input struct whose fields are tied
 * to the Variables members by InputMapping attributes. A SqlException from the insert is passed to
 * HandleSessionOperationException together with the session id and the Unix session type.
 */
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionAddEvent : AuditDatabaseStoredProcedure<UnixSessionAddEvent, UnixSessionAddEvent.Input, UnixSessionAddEvent.Output, UnixSessionAddEvent.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        [SuppressMessage("Microsoft.Security.Database", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Suppress due to CA302 failure. No fix is needed.")]
        public static void StoredProcedure(
            String clientVersion,
            Guid sessionId,
            String commandData,
            Int32 sequence,
            DateTime time,
            Int64 timeStamp)
        {
            // The version check comes before any SQL is built or run, so whatever it does with a
            // bad version happens before the table is touched.
            CheckVersion(clientVersion);

            // The column list and the value list are paired by position, so the nth Command column
            // receives the nth variable; for example, Command.Sequence receives
            // Variables.Sequence. A new column must be added to both lists at the same position.
            String sql = Build(
                "INSERT INTO", typeof(Command), "(",
                List(
                    Command.SessionId,
                    Command.Command,
                    Command.Sequence,
                    Command.Time,
                    Command.TimeStamp),
                ") VALUES (",
                List(
                    Variables.SessionId,
                    Variables.Command,
                    Variables.Sequence,
                    Variables.Time,
                    Variables.TimeStamp),
                ");"
                );

            try
            {
                // A context connection reuses the calling session's connection inside the server
                // instead of opening a new one, so the insert runs in the caller's transaction
                // context.
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        // Parameters turns the Input struct's mapped fields into SQL parameters.
                        // The command text variable and its Command column are then handed, with
                        // those parameters, to DefineReferenceTableColumn before the parameters
                        // are attached.
                        command.Parameters.AddRange(
                            SqlHelper.DefineReferenceTableColumn(
                                Parameters(
                                new Input(
                                    sessionId,
                                    commandData,
                                    sequence,
                                    time,
                                    timeStamp)
                                    ),
                                Variables.Command, Command.Command)
                        );
                        // The affected-row count returned here is discarded, and no result is sent
                        // back to the caller.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException sqlex)
            {
                // Only SqlException is caught here; any other exception propagates out of the
                // procedure unchanged.
                HandleSessionOperationException(sqlex, sessionId, SessionType.Unix);
            }
        }

        /// <summary></summary>
        public struct Input
        {
            /// <summary></summary>
            [InputMapping((Int32)Variables.SessionId)]
            public Guid SessionId;

            /// <summary></summary>
            [InputMapping((Int32)Variables.Command)]
            public String Command;

            /// <summary></summary>
            [InputMapping((Int32)Variables.Sequence)]
            public Int32 Sequence;

            /// <summary></summary>
            [InputMapping((Int32)Variables.Time)]
            public DateTime Time;

            /// <summary></summary>
            [InputMapping((Int32)Variables.TimeStamp)]
            public Int64 TimeStamp;

            /// <summary></summary>
            public Input(
                Guid sessionId,
                String command,
                Int32 sequence,
                DateTime time,
                Int64 timeStamp)
            {
                SessionId = sessionId;
                Command = command;
                Sequence = sequence;
                Time = time;
                TimeStamp = timeStamp;
            }
        }

        /// <summary></summary>
        public enum Variables
        {
            /// <summary></summary>
            [Variable(Direction.Input)]
            SessionId,

            /// <summary></summary>
            [Variable(Direction.Input)]
            Command,

            /// <summary></summary>
            [Variable(Direction.Input)]
            Sequence,

            /// <summary></summary>
            [Variable(Direction.Input)]
            Time,

            /// <summary></summary>
            [Variable(Direction.Input)]
            TimeStamp
        }
    }
}
