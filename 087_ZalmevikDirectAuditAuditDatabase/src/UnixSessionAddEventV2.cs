/*
 * Records one command of a Unix session as a row in the Command table, with its sequence, time,
 * timestamp and skipped flag. The stored procedure checks the client version and builds a
 * parameterized INSERT from the table metadata. It passes the parameter array through
 * SqlHelper.DefineReferenceTableColumn before adding it to the command, then runs the command on
 * the context connection. SQL errors are handed to the shared session error handler with the
 * session id. Input and Variables list the six values in the stored procedure's argument order,
 * with Command second.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class UnixSessionAddEventV2 : AuditDatabaseStoredProcedure<UnixSessionAddEventV2, UnixSessionAddEventV2.Input, UnixSessionAddEventV2.Output, UnixSessionAddEventV2.Variables>
    {        
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")] // Power by Unix Session Collector running as collector users
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            string commandData,
            int sequence,
            DateTime time,
            long timeStamp,
            bool isSkipped)
        {
            // This check is outside the try block, so its failures are not routed to the session
            // error handler.
            CheckVersion(clientVersion);

            // The column list and the VALUES list pair up by position, so reordering one without
            // the other would put values into the wrong columns.
            var sql =
@"INSERT INTO
  [" + Command.Metadata.Name + @"]
  (
    [" + Command.Metadata.Name + @"].[" + Command.SessionId.ColumnName + @"],
    [" + Command.Metadata.Name + @"].[" + Command.Command.ColumnName + @"],
    [" + Command.Metadata.Name + @"].[" + Command.Sequence.ColumnName + @"],
    [" + Command.Metadata.Name + @"].[" + Command.Time.ColumnName + @"],
    [" + Command.Metadata.Name + @"].[" + Command.TimeStamp.ColumnName + @"],
    [" + Command.Metadata.Name + @"].[" + Command.IsSkipped.ColumnName + @"]
  )
VALUES
  (
    @SessionId,
    @Command,
    @Sequence,
    @Time,
    @TimeStamp,
    @IsSkipped
  );
";
            try
            {
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, sql))
                    {
                        // AddRange receives the array that DefineReferenceTableColumn returns, and
                        // that call is given Variables.Command and 2048 along with the parameters.
                        // This method does not clip commandData itself.
                        command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(new SqlParameter[]
                        {
                        InputParameter("@SessionId", typeof(Guid), sessionId),
                        InputParameter("@Command", typeof(string), commandData),
                        InputParameter("@Sequence", typeof(int), sequence),
                        InputParameter("@Time", typeof(DateTime), time),
                        InputParameter("@TimeStamp", typeof(long), timeStamp),
                        InputParameter("@IsSkipped", typeof(bool), isSkipped)
                        }, Variables.Command, 2048));

                        // Inserts one row on the caller's in-process connection; no result is
                        // read.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught; other exceptions reach the caller.
                HandleSessionOperationException(ex, sessionId, SessionType.Unix);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public string Command;
            [InputMapping(2)]
            public int Sequence;
            [InputMapping(3)]
            public DateTime Time;
            [InputMapping(4)]
            public long TimeStamp;
            [InputMapping(5)]
            public bool IsSkipped;

            public Input(
                Guid sessionId,
                string command,
                int sequence,
                DateTime time,
                long timeStamp,
                bool isSkipped)
            {
                this.SessionId = sessionId;
                this.Command = command;
                this.Sequence = sequence;
                this.Time = time;
                this.TimeStamp = timeStamp;
                this.IsSkipped = isSkipped;
            }
        }

        /// <summary>
        /// The Command member is referenced by name in the DefineReferenceTableColumn call above,
        /// so renaming it means changing that call too.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            Command,
            [Variable(Direction.Input)]
            Sequence,
            [Variable(Direction.Input)]
            Time,
            [Variable(Direction.Input)]
            TimeStamp,
            [Variable(Direction.Input)]
            IsSkipped
        }
    }
}
