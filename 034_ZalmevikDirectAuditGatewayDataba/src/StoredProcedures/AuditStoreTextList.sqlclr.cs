/*
 * Lists the distinct WashEvent.Text values of one audit store database, each with how often it
 * occurs, for use as available search text. It also provides a client-side Execute wrapper that
 * calls the procedure. The stored procedure checks the client version and resolves the audit store
 * connection string through AccessRight on the context connection. It then runs a grouped count
 * query on its own connection and streams each row through SqlContext.Pipe. SQL errors raised
 * before any row is sent become a RAISERROR; later errors are rethrown. Execute passes @DatabaseId
 * to the procedure and lazily yields one Output per row.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Zalmevik.DirectAudit.GatewayDatabase.Types.SqlClr;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using Microsoft.SqlServer.Server;
    using System.Security.Principal;
    using System;

    /// <summary>
    /// Stored procedure to list available search text
    /// </summary>
    [ContainsStoredProcedure]
    public class AuditStoreTextList
    {
        /// <summary>
        /// Stored procedure variables. NOTE: These enum literal names MUST match the corresponding
        /// parameter names (not including prefix) in the corresponding stored procedure.
        /// </summary>
        public enum Variables
        {
            /// <summary>Database id</summary>
            [Variable(Direction.Input)]
            DatabaseId,
            
            /// <summary>Number of times the text has been seen</summary>
            [Variable(Direction.Input)]
            Priority
        };

        /// <summary>
        /// Input mappings
        /// </summary>
        public struct Input
        {
            /// <summary>Database id</summary>
            [InputMapping(0)]
            public Int32 DatabaseId;
        }

        /// <summary>
        /// Output mappings
        /// </summary>
        public struct Output
        {
            /// <summary>Event Mesage</summary>
            [ColumnMapping(typeof(WashEvent), WashEvent.Text)]
            public string Text;

            /// <summary>Number of times the text has been seen</summary>
            [OutputMapping(1, SqlDbType.Int)]
            public Int32 Priority;
        }

        /// <summary>Max number of records</summary>
        public const Int32 MaxLength = 1000;

        /// <summary>
        /// Stored procedure entry
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="databaseId">The AuditStoreDatabase Database ID</param>
        [SqlProcedure(Name = "AuditStoreTextList")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId)
        {
            // Check version compatibility
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Check for whether the Gateway can access this database on call side
            AccessRight rights = new AccessRight("context connection=true");
            // The connection is declared outside the try so the finally block can dispose it.
            // hasError decides whether SendResultsEnd closes the result set.
            SqlConnection connection = null;
            bool hasError = false;
            try
            {
                // The audit store connection string returned for databaseId opens a connection
                // separate from the caller's context connection.
                connection = new SqlConnection(rights.GetAuditStoreDatabaseConnectionStringById(databaseId));

                connection.Open();

                // The query groups by text, counts each group as priority and keeps at most
                // MaxLength (1000) rows, ordered by descending count and then by text. COUNT over
                // a column skips NULLs, so the group of rows with NULL text gets priority 0 and
                // sorts after every non-null text.
                string commandStr = SqlHelper.Build("SELECT top", MaxLength, WashEvent.Text,
                                                    ",Count(", WashEvent.Text, ") priority",
                                                    "FROM", typeof(WashEvent),
                                                    "GROUP  BY", WashEvent.Text,
                                                    "ORDER  BY priority DESC,", WashEvent.Text);

                SqlCommand command = null;
                SqlDataReader reader = null;

                try
                {
                    command = SqlHelper.CreateCommand(connection, commandStr);

                    reader = command.ExecuteReader();

                    // A length of -1 declares nvarchar(max), so texts of any length fit the first
                    // column.
                    SqlDataRecord record = new SqlDataRecord(
                        new SqlMetaData("Text", SqlDbType.NVarChar, -1),
                        new SqlMetaData("priority", SqlDbType.Int));

                    // After SendResultsStart, Pipe.IsSendingResults is true, which sends a later
                    // SqlException down the rethrow path instead of RAISERROR.
                    SqlContext.Pipe.SendResultsStart(record);

                    while (reader.Read())
                    {
                        // NULL texts are sent as empty strings, so the NULL group from the query
                        // appears as an empty text with priority 0.
                        record.SetValue(0, reader.IsDBNull(0) ? "" : reader.GetString(0));
                        record.SetValue(1, reader.GetInt32(1));

                        SqlContext.Pipe.SendResultsRow(record);
                    }
                }
                catch (Exception ex)
                {
                    command.Cancel();
                    throw;
                }
                finally
                {
                    // The reader is closed on both success and failure, and the exception still
                    // reaches the outer handlers.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException sqlex)
            {
                hasError = true;

                // If rows are already streaming, the error is rethrown unchanged; RAISERROR is
                // used only while no result set is open.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    hasError = true;
                    throw;
                }

                string status = "2";
                // The message becomes a quoted T-SQL literal "number - message" with single quotes
                // doubled. For example, 208 with Invalid 'x' gives '208 - Invalid ''x'''.
                string arg = string.Format("'{0}'", string.Format("{0} - {1}", sqlex.Number, sqlex.Message).Replace("'", "''"));
                // RAISERROR is issued at severity 16 with state 2 and sent through the pipe, so
                // the caller receives an ordinary SQL error.
                string commandStr = SqlHelper.Build("RAISERROR (", arg, ",16,", status, ")");
                using (SqlCommand command = SqlHelper.CreateCommand(commandStr))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
            catch (Exception ex)
            {
                hasError = true;
                throw;
            }
            finally
            {
                // The null check covers failures before the connection was created, such as in the
                // connection string lookup.
                if (connection != null) connection.Dispose();

                // The result set is ended only on success. Error paths either never started one or
                // leave the failure to the caller.
                if (hasError == false)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>Get the texts seen in the specified audit store database</summary>
        /// <param name="connectionString">The SQL connection string</param>
        /// <param name="input">The SP input parameters</param>
        /// <returns>The list of texts</returns>
        public static IEnumerable<Output> Execute(string connectionString, Input input)
        {
            // As an iterator, this body runs only as the caller enumerates. The connection,
            // command and reader remain open until enumeration completes or the enumerator is
            // disposed.
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                SqlTrace.Trace(connection, "AuditStoreTextList");
                SqlTrace.Trace(connection, "@DatabaseId = {0}", input.DatabaseId);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, "AuditStoreTextList", true))
                {
                    // Only @DatabaseId is added to the call of the AuditStoreTextList procedure.
                    command.Parameters.Add(new SqlParameter("@DatabaseId", input.DatabaseId));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // NULL text maps to String.Empty, matching the empty string the
                            // procedure sends for NULL texts.
                            yield return
                                new Output
                                {
                                    Text = (reader.GetSqlString(0).IsNull ? String.Empty : reader.GetSqlString(0).Value),
                                    Priority = reader.GetSqlInt32(1).Value
                                };
                        }
                    }
                }
            }
        }
    }
}
