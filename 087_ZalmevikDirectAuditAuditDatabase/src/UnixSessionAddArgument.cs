/*
 * Stores one command-line argument of a Unix session as a row in the Argument table. The stored
 * procedure checks the client version and clips the argument to the column length. It then inserts
 * the session id, sequence and argument through the in-process context connection, and passes SQL
 * errors to the shared session error handler. Input and Variables hold the same three values in
 * the same order.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Math = System.Math;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class UnixSessionAddArgument : AuditDatabaseStoredProcedure<UnixSessionAddArgument, UnixSessionAddArgument.Input, UnixSessionAddArgument.Output, UnixSessionAddArgument.Variables>
    {        
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")] // Power by Unix Session Collector running as collector users
        public static void StoredProcedure(string clientVersion, Guid sessionId, int sequence, string argument)
        {
            // This check runs before the try block, so anything it throws reaches the caller and
            // nothing is inserted.
            CheckVersion(clientVersion);

            // Keeps at most argumentColumnLength characters: a 200-character argument keeps its
            // first 128, and a 50-character one is kept whole. A null or empty value skips
            // Substring, which would throw on null.
            argument = string.IsNullOrEmpty(argument) ? argument : argument.Substring(0, Math.Min(argument.Length, argumentColumnLength));

            var sql =
@"INSERT INTO
  [" + Argument.Metadata.Name + @"]
  (
    [" + Argument.Metadata.Name + @"].[" + Argument.SessionId.ColumnName + @"],
    [" + Argument.Metadata.Name + @"].[" + Argument.Sequence.ColumnName + @"],
    [" + Argument.Metadata.Name + @"].[" + Argument.Arg.ColumnName + @"]
  )
VALUES
  (
    @SessionId,
    @Sequence,
    @Argument
  );
";
            try
            {
                // The context connection runs inside the calling SQL Server session, so the insert
                // joins the caller's transaction instead of opening a new connection.
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, sql))
                    {
                        command.Parameters.AddRange(new SqlParameter[]
                        {
                        InputParameter("@SessionId", typeof(Guid), sessionId),
                        InputParameter("@Sequence", typeof(int), sequence),
                        InputParameter("@Argument", typeof(string), argument)
                        });

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here; any other exception from the insert propagates
                // unchanged.
                HandleSessionOperationException(ex, sessionId, SessionType.Unix);
            }
        }

        /// <summary>
        /// This is the character limit applied to the argument before the insert.
        /// </summary>
        private static readonly int argumentColumnLength = 128;

        /// <summary>
        /// InputMapping positions 0 to 2 follow the stored procedure's arguments after
        /// clientVersion: session, sequence, argument.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int Sequence;
            [InputMapping(2)]
            public string Argument;

            public Input(Guid sessionId, int sequence, string argument)
            {
                this.SessionId = sessionId;
                this.Sequence = sequence;
                this.Argument = argument;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            Sequence,
            [Variable(Direction.Input)]
            Argument
        }
    }
}
