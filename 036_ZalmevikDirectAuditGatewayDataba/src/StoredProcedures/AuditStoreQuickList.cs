/*
 * Builds a ranked list of frequent text values from one audit store database. The list is meant
 * for quick text entry. The server-side procedure finds the connection string for the given
 * database id, runs a single query over that database and streams each row back through
 * SqlContext.Pipe. It does this with an explicit SendResultsStart, row and end sequence rather
 * than ExecuteAndSend. A failure before streaming starts is turned into a severity 16 RAISERROR; a
 * failure during streaming is rethrown. Execute is the client side: it calls the procedure by name
 * and yields the rows as Output values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class AuditStoreQuickList
    {
        /// <summary>
        /// Used as the TOP limit, so at most 1000 rows are returned.
        /// </summary>
        public const int MaxLength = 1000;

        public struct Input
        {
            [InputMapping(0)]
            public int DatabaseId;
        }

        public struct Output
        {
            [ColumnMapping()]
            public string Text;

            [OutputMapping(1, SqlDbType.Int)]
            public int Priority;
        }

        public enum Variables
        {
            // Variables of SP:
            [Variable(Direction.Input)] DatabaseId = 0,
            [Variable(Direction.Input)] Priority = 1
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "AuditStoreQuickList")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            var accessRight = new AccessRight("context connection=true");

            SqlConnection connection = null;
            bool error = false;
            try
            {
                // The query runs on a separate connection to the audit store database whose string
                // is looked up from databaseId, not on the context connection.
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(databaseId));
                connection.Open();

                // Counts how often each value occurs in seven columns across four tables, then
                // adds up the counts for identical text. For example, "root" found 3 times as a
                // user name and 2 times as a command gives priority 5. Count of a column skips
                // NULL, so a NULL group gets priority 0. The result is ordered by that total,
                // highest first.
                var sqlText = SqlHelper.Build(
                    "WITH [QuickText]  AS (",
                    "SELECT", Tables.Command.Command, "Text, Count(", Tables.Command.Command,
                    ") priority FROM", typeof(Tables.Command), "group by", Tables.Command.Command,
                    "UNION ALL SELECT", Tables.WashEvent.Module, "text, Count(", Tables.WashEvent.Module,
                    ") priority  FROM", typeof(Tables.WashEvent), "group by", Tables.WashEvent.Module,
                    "UNION ALL SELECT", Tables.WashEvent.Text, "text, Count(", Tables.WashEvent.Text,
                    ") priority  FROM", typeof(Tables.WashEvent), "group by", Tables.WashEvent.Text,
                    "UNION ALL SELECT", Tables.X11Event.Module, "text, Count(", Tables.X11Event.Module,
                    ") priority  FROM", typeof(Tables.X11Event), "group by", Tables.X11Event.Module,
                    "UNION ALL SELECT", Tables.X11Event.Text, "text, Count(", Tables.X11Event.Text,
                    ") priority  FROM", typeof(Tables.X11Event), "group by", Tables.X11Event.Text,
                    "UNION ALL SELECT", Tables.Session.UserName, "text, Count(", Tables.Session.UserName,
                    ") priority  FROM", typeof(Tables.Session), "group by", Tables.Session.UserName,
                    "UNION ALL SELECT", Tables.Session.MachineName, "text, Count(", Tables.Session.MachineName,
                    ") priority  FROM", typeof(Tables.Session), "group by", Tables.Session.MachineName,
                    "UNION ALL SELECT", Tables.SessionDetail.Comment, "text, Count(", Tables.SessionDetail.Comment,
                    ") priority  FROM", typeof(Tables.SessionDetail), "group by", Tables.SessionDetail.Comment,
                    ")" +
                    "SELECT top", MaxLength, "Text, sum(priority) priority from [QuickText] group by Text order by priority desc");

                SqlCommand command = null;
                SqlDataReader dataReader = null;
                try
                {
                    command = SqlHelper.CreateCommand(connection, sqlText);
                    dataReader = command.ExecuteReader();

                    // Length -1 declares NVARCHAR(MAX), so long texts are not cut short. The
                    // column names here are what the client reads by ordinal.
                    var record = new SqlDataRecord(
                        new SqlMetaData("Text", SqlDbType.NVarChar, -1),
                        new SqlMetaData("priority", SqlDbType.Int));

                    // From here on IsSendingResults is true, and the outer SqlException handler
                    // checks it to choose how to report the error.
                    SqlContext.Pipe.SendResultsStart(record);
                    while (dataReader.Read())
                    {
                        // A NULL text is passed on as NULL. The client side turns it into an empty
                        // string.
                        record.SetValue(0, dataReader.IsDBNull(0) ? DBNull.Value : dataReader.GetString(0));
                        record.SetValue(1, dataReader.GetInt32(1));
                        SqlContext.Pipe.SendResultsRow(record);
                    }
                }
                catch (Exception)
                {
                    command.Cancel();
                    throw;
                }
                finally
                {
                    // The reader is closed on success and on failure, before the outer finally
                    // disposes the connection.
                    if (dataReader != null)
                    {
                        dataReader.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                error = true;

                // Once results have started, the open result set cannot be followed by a RAISERROR
                // batch, so the exception is rethrown.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    error = true;

                    // Do not use RAISERROR in this case, because the error 50000 is
                    // specified, and we do not want this.

                    // PG-8137: Rethrow errors that occur while sending SQL Server
                    // result set.
                    throw;
                }
                else
                {
                    // PG-8137: Rethrow errors that are caught while populating the
                    // SQL Server result set.

                    // ERROR_SEVERITY 16 is used. SQL Server Books Online says:
                    //
                    //  Use severity levels 1 through 16 for messages that can be raised
                    //  by any user. These severity levels generate errors that can be
                    //  corrected by the user.
                    //
                    const int ERROR_SEVERITY = 16;

                    // ERROR_CODE need to be specified, because currently SQL CLR only
                    // provide the parameter format (2, 3, 4), we like to show the
                    // message to the user.
                    //
                    const int ERROR_CODE = 2;
                    string errorCode = ERROR_CODE.ToString();
                    // Single quotes are doubled and the whole text is quoted. For example, number
                    // 4060 with the message Can't open becomes '4060 - Can''t open'.
                    string errorMessage = string.Format("'{0}'", string.Format("{0} - {1}", ex.Number, ex.Message).Replace("'", "''"));

                    // RAISERROR takes message, severity and state, so ERROR_CODE goes into the
                    // state position.
                    string sqlText = SqlHelper.Build("RAISERROR (", errorMessage, "," + ERROR_SEVERITY + ",", errorCode, ")");

                    using (SqlCommand sqlCommand = SqlHelper.CreateCommand(sqlText))
                    {
                        // Unfortunately, we cannot send the result of the RAISERROR, so,
                        // while populating the result of this stored procedure, we have
                        // to catch the error, and let stored procedure to throw error.
                        SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                    }
                }
            }
            catch (Exception)
            {
                // Any other failure is rethrown unchanged, and error is set so SendResultsEnd is
                // skipped.
                error = true;
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }

                // Reached after every path. SendResultsEnd runs only when no exception was caught,
                // and that is the only path on which SendResultsStart has always run.
                if (!error)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated. The connection
        /// stays open while the rows are read and is disposed when enumeration ends or the
        /// enumerator is disposed.
        /// </summary>
        public static IEnumerable<Output> Execute(string connectionString, Input input)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                SqlTrace.Trace(connection, "AuditStoreQuickList");
                SqlTrace.Trace(connection, "@DatabaseId = {0}", input.DatabaseId);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, "AuditStoreQuickList", true))
                {
                    // Only @DatabaseId is supplied to the procedure.
                    command.Parameters.Add(new SqlParameter("@DatabaseId", input.DatabaseId));

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // A NULL text becomes an empty string. Priority is read as a non-null
                            // value.
                            yield return new Output
                            {
                                Text = dataReader.GetSqlString(0).IsNull ? string.Empty : dataReader.GetSqlString(0).Value,
                                Priority = dataReader.GetSqlInt32(1).Value
                            };
                        }
                    }
                }
            }
        }
    }
}
