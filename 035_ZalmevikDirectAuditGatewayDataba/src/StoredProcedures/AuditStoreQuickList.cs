using System.Collections.Generic;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    /// <summary>
    /// Stored Procedure: return the items using to appear in 'Quick List'.
    /// This working as similar as QuickList did.
    /// But move it to SQL Server plugin so we can get the chance to 
    /// use more SQL Session state to improve the coding style.
    /// 
    /// Improment:
    /// 1. Order by occurred times which may improve usability because 
    /// we can find most targetted item faster.
    /// </summary>
    [ContainsStoredProcedure]
    public class AuditStoreQuickList
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "AuditStoreQuickList")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);


            AccessRight right = new AccessRight("context connection=true");
            SqlConnection connection = null;

            bool hasError = false;

            try
            {
                // The id is resolved to a connection string through the context connection, so the
                // query below runs against the audit store database, not the gateway database.
                connection = new SqlConnection(right.GetAuditStoreDatabaseConnectionStringById(databaseId));
                connection.Open();
               

                // Each branch counts how often one recorded value occurs; the outer query adds
                // counts for equal text across branches. For example, a value seen 3 times as a
                // command and 2 times as a user name gives one row with priority 5.
                string sql = SqlHelper.Build(
                    "WITH [QuickText]  AS (", 
                    "SELECT", Command.Command, "Text, Count(", Command.Command, ") priority FROM", typeof(Command), "group by", Command.Command,
                    "UNION ALL SELECT", WashEvent.Module, "text, Count(", WashEvent.Module, ") priority  FROM", typeof(WashEvent), "group by", WashEvent.Module,
                    "UNION ALL SELECT", WashEvent.Text, "text, Count(", WashEvent.Text, ") priority  FROM", typeof(WashEvent), "group by", WashEvent.Text,
                    "UNION ALL SELECT", Session.UserName, "text, Count(", Session.UserName, ") priority  FROM", typeof(Session), "group by", Session.UserName,
                    "UNION ALL SELECT", Session.MachineName, "text, Count(", Session.MachineName, ") priority  FROM", typeof(Session), "group by", Session.MachineName,
                    "UNION ALL SELECT", SessionDetail.Comment, "text, Count(", SessionDetail.Comment, ") priority  FROM", typeof(SessionDetail), "group by", SessionDetail.Comment,
                    ")SELECT top", MaxLength, "Text, sum(priority) priority from [QuickText] group by Text order by priority desc"
                    );

                SqlCommand command = null;
                SqlDataReader reader = null;

                try
                {
                    try
                    {
                        command = SqlHelper.CreateCommand(connection, sql);
                        reader = command.ExecuteReader();

                        // Text is declared NVarChar(max) because the union mixes columns from
                        // several tables whose lengths may differ.
                        SqlDataRecord record = new SqlDataRecord(new SqlMetaData("Text", SqlDbType.NVarChar, -1), new SqlMetaData("priority", SqlDbType.Int));

                        // Once results start, errors can no longer be turned into a RAISERROR; the
                        // catch below depends on IsSendingResults to tell the two cases apart.
                        SqlContext.Pipe.SendResultsStart(record);

                        while (reader.Read())
                        {
                            // A NULL Text value is passed on as DBNull; the union can yield a NULL
                            // group when any of the grouped columns holds NULL.
                            record.SetValue(0, reader.GetValue(0));
                            record.SetValue(1, reader.GetInt32(1));

                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (System.Exception)
                    {
                        // Cancelling before rethrow stops the server from streaming the rest of
                        // the result into a reader that is about to be closed.
                        command.Cancel();
                        throw;
                    }
                }
                finally
                {
                    // The reader is null when CreateCommand or ExecuteReader failed, so only an
                    // opened reader is closed.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                hasError = true;
                // We are already sending results to client
                // cannot change protocol to error mode, client is expecting resultset or data
                if (SqlContext.Pipe.IsSendingResults)
                {
                    hasError = true;
                    throw;
                }

                int state = 2;
                string stateText = state.ToString();

                // Single quotes are doubled so the message stays one T-SQL string literal, and the
                // SQL error number is kept as a prefix.
                string message = string.Format("'{0}'", string.Format("{0} - {1}", ex.Number, ex.Message).Replace("'", "''"));
                // Severity 16 with state 2 reports the error to the caller without ending the
                // connection.
                string run = SqlHelper.Build("RAISERROR (", message, ",16,", stateText, ")");
                using (SqlCommand command = SqlHelper.CreateCommand(run))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
            catch (System.Exception)
            {
                hasError = true;
                throw;
            }
            finally
            {
                // connection is still null if the connection string lookup threw before the
                // constructor ran.
                if (connection != null)
                {
                    connection.Dispose();
                }

                // SendResultsEnd is only valid when SendResultsStart succeeded; every error path
                // sets hasError to skip it.
                if (!hasError)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Calls the stored procedure and returns its rows.
        /// </summary>
        public static IEnumerable<Output> Execute(string connectionString, Input input)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // Traces the call and its parameter on the caller's connection before executing.
                SqlTrace.Trace(connection, "AuditStoreQuickList");
                SqlTrace.Trace(connection, "@DatabaseId = {0}", new object[] { input.DatabaseId });

                using (SqlCommand command = SqlHelper.CreateCommand(connection, "AuditStoreQuickList", true))
                {
                    // Only DatabaseId is sent; clientVersion is not added here.
                    command.Parameters.Add(new SqlParameter("@DatabaseId", input.DatabaseId));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Output output = new Output();
                            // A NULL text is returned as an empty string so callers never get a
                            // null Text.
                            output.Text = reader.GetSqlString(0).IsNull ? string.Empty : reader.GetSqlString(0).Value;
                            output.Priority = reader.GetSqlInt32(1).Value;

                            // Rows are yielded lazily; the connection stays open until the caller
                            // finishes or disposes the enumeration.
                            yield return output;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Because SQL req is more efficient than client side,
        /// Get MaxLength items only.
        /// Here we return 1000 by default.
        /// </summary>
        public const int MaxLength = 1000;

        /// <summary>
        /// Input Values
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Id of the database we are using
            /// </summary>
            [InputMapping(0)]
            public int DatabaseId;
        }

        /// <summary>
        /// Output Values
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Text value of the record
            /// </summary>
            [ColumnMapping]
            public string Text;

            /// <summary>
            /// Number of occurrences of the record
            /// </summary>
            [OutputMapping(1, SqlDbType.Int)]
            public int Priority;
        }

        /// <summary>
        /// Enumeration values mapping variable names used to reference the parameters in the underlying query
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Maps to DatabaseId parameter
            /// </summary>
            [Variable(Direction.Input)]
            DatabaseId = 0,

            /// <summary>
            /// Priority Output
            /// </summary>
            [Variable(Direction.Input)]
            Priority = 1,
        };
    }
}
