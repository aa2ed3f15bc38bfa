/*
 * Builds a ranked list of frequent text values from one audit store database. It draws on
 * commands, event modules, event texts, user names, machine names and comments. As in
 * AuditStoreCommandList, the procedure finds the audit store connection through the context
 * connection and runs one query there. It streams (Text, priority) rows through the pipe and turns
 * an early SqlException into a RAISERROR. Execute is the client-side wrapper that calls the
 * procedure by name and yields rows lazily.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedureAttribute]
    public class AuditStoreQuickList
    {
        /// <summary>
        /// Caps the merged list at 1000 rows through TOP.
        /// </summary>
        public const Int32 MaxLength = 1000;

        [SqlProcedure(Name = "AuditStoreQuickList")]
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Int32 databaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            AccessRight accessRight = new AccessRight("context connection=true");
            SqlConnection auditStore = null;
            // Stays false only when all rows were sent; each catch sets it so the finally block
            // skips SendResultsEnd.
            Boolean ready = false;

            try
            {
                auditStore = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(databaseId));
                auditStore.Open();

                // Each branch counts the occurrences of one column's values, and UNION ALL keeps
                // duplicates so the outer query can sum them per text. For example, a value seen 3
                // times as a user name and 2 times as event text ends up as one row with priority
                // 5. NULLs count as 0, so a NULL text sums to 0. Equal priorities have no
                // tie-break, so their order is not fixed.
                String sqlString = SqlHelper.Build("WITH [QuickText]  AS ("
                                                , "SELECT", Command.Command, "Text, Count(", Command.Command, ") priority FROM", typeof(Command), "group by", Command.Command
                                                , "UNION ALL SELECT", WashEvent.Module, "text, Count(", WashEvent.Module, ") priority  FROM", typeof(WashEvent), "group by", WashEvent.Module
                                                , "UNION ALL SELECT", WashEvent.Text, "text, Count(", WashEvent.Text, ") priority  FROM", typeof(WashEvent), "group by", WashEvent.Text
                                                , "UNION ALL SELECT", Session.UserName, "text, Count(", Session.UserName, ") priority  FROM", typeof(Session), "group by", Session.UserName
                                                , "UNION ALL SELECT", Session.MachineName, "text, Count(", Session.MachineName, ") priority  FROM", typeof(Session), "group by", Session.MachineName
                                                , "UNION ALL SELECT", SessionDetail.Comment, "text, Count(", SessionDetail.Comment, ") priority  FROM", typeof(SessionDetail), "group by", SessionDetail.Comment
                                             , ")SELECT top", MaxLength, "Text, sum(priority) priority from [QuickText] group by Text order by priority desc");

                SqlCommand command = null;
                SqlDataReader reader = null;
                try
                {
                    command = SqlHelper.CreateCommand(auditStore, sqlString);
                    reader = command.ExecuteReader();

                    // Length -1 declares nvarchar(max), so values from any of the merged columns
                    // are sent without a length limit.
                    SqlDataRecord record = new SqlDataRecord(
                        new SqlMetaData("Text", System.Data.SqlDbType.NVarChar, -1),
                        new SqlMetaData("priority", System.Data.SqlDbType.Int)
                   );
                    // From this call on the pipe is sending results, which the SqlException
                    // handler checks.
                    SqlContext.Pipe.SendResultsStart(record);

                    while (reader.Read())
                    {
                        // A NULL merged text is passed on as NULL; the client wrapper maps it
                        // to an empty string.
                        record.SetValue(0, reader.IsDBNull(0) ? (object)DBNull.Value : reader.GetString(0));
                        // The summed count for this text, read as an int.
                        record.SetValue(1, reader.GetInt32(1));
                        SqlContext.Pipe.SendResultsRow(record);
                    }
                }
                catch (Exception ex)
                {
                    // Cancelling before the reader is closed in finally avoids reading through the
                    // remaining rows.
                    command.Cancel();
                    throw;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Stops the finally block from calling SendResultsEnd on this path.
                ready = true;
                // If streaming has already begun, the error is rethrown instead of being raised as
                // a new message.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    ready = true;
                    throw;
                }

                String messageId = 2.ToString();
                // The number and message are wrapped in single quotes with embedded quotes
                // doubled. This forms a valid T-SQL string literal for RAISERROR at severity 16
                // and state 2.
                String message = "'" + (ex.Number + " - " + ex.Message).Replace("'", "''") + "'";
                String raiseError = SqlHelper.Build("RAISERROR (", message, ",16,", messageId, ")");
                using (var logCommand = SqlHelper.CreateCommand(raiseError))
                {
                    // Reports the audit store error on the caller's connection.
                    SqlContext.Pipe.ExecuteAndSend(logCommand);
                }
            }
            catch (Exception)
            {
                ready = true;
                throw;
            }
            finally
            {
                // Still null if the connection string lookup or the SqlConnection constructor
                // threw, hence the check before Dispose.
                if (auditStore != null)
                {
                    auditStore.Dispose();
                }
                // Ends the result set only when no exception occurred.
                if (!ready)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }


        public static IEnumerable<Output> Execute(String connectionString, Input input)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlTrace.Trace(connection, "AuditStoreQuickList");
                SqlTrace.Trace(connection, "@DatabaseId = {0}", input.DatabaseId);

                using (var command = SqlHelper.CreateCommand(connection, "AuditStoreQuickList", true))
                {
                    command.Parameters.Add(new SqlParameter("@DatabaseId", input.DatabaseId));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            yield return new Output
                            {
                                Text = reader.GetSqlString(0).IsNull ? string.Empty : reader.GetSqlString(0).Value,
                                Priority = reader.GetSqlInt32(1).Value
                            };
                        }
                    }
                }
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public int DatabaseId;
        }

        public struct Output
        {
            /// <summary>
            /// Text has no single source table, because it is merged from several columns, and its
            /// mapping names none.
            /// </summary>
            [ColumnMapping]
            public string Text;

            [OutputMapping(1, System.Data.SqlDbType.Int)]
            public int Priority;
        }
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,
            [Variable(Direction.Input)]
            Priority
        }
    }
}
