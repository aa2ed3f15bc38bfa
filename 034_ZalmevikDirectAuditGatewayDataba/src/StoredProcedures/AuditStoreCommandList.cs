/*
 * Returns the most frequent commands recorded in one audit store database, ranked by how often
 * each occurs. The server-side procedure uses the gateway's context connection to look up the
 * audit store's connection string. It runs a grouped count on that database and streams each row
 * back to the caller through the SQL pipe as a (Command, priority) result set. A SqlException
 * raised before any rows are sent becomes a RAISERROR on the caller's connection, and the ready
 * flag decides whether the result set is closed. Execute is the client-side counterpart: it calls
 * the procedure by name and yields typed rows lazily.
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
    public class AuditStoreCommandList
    {
        /// <summary>
        /// Row cap placed in the TOP clause, so at most 1000 commands come back.
        /// </summary>
        public const Int32 MaxLength = 1000;

        [SqlProcedure(Name = "AuditStoreCommandList")]
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Int32 databaseId)
        {
            // The client version is checked before any connection is opened or any result is sent.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // The context connection is used only to find where the audit store database lives;
            // the query itself runs on a separate connection.
            AccessRight accessRight = new AccessRight("context connection=true");
            SqlConnection auditStore = null;
            // Every exception path sets this to true so the finally block does not end a result
            // set; it stays false only when the read loop completes.
            Boolean ready = false;

            try
            {
                auditStore = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(databaseId));
                auditStore.Open();

                // Ranks by count and breaks ties alphabetically by command. For example, counts
                // ls=5, cd=5, pwd=2 come out as cd, ls, pwd. COUNT over the column skips NULLs, so
                // a NULL command group gets priority 0 and sorts last.
                String sqlString = SqlHelper.Build("SELECT top", MaxLength, Command.Command, ",Count(", Command.Command, ") priority", "FROM", typeof(Command), "GROUP  BY", Command.Command, "ORDER  BY priority DESC,", Command.Command);

                SqlCommand lookup = null;
                SqlDataReader reader = null;
                try
                {
                    lookup = SqlHelper.CreateCommand(auditStore, sqlString);
                    reader = lookup.ExecuteReader();

                    // The outgoing schema is fixed as Command nvarchar(2048) and priority int, in
                    // the same order as the query's columns.
                    SqlDataRecord record = new SqlDataRecord(
                        new SqlMetaData("Command", System.Data.SqlDbType.NVarChar, 2048),
                        new SqlMetaData("priority", System.Data.SqlDbType.Int)
                   );
                    // Starts the result set before the first row; from here on
                    // SqlContext.Pipe.IsSendingResults is true until SendResultsEnd.
                    SqlContext.Pipe.SendResultsStart(record);

                    while (reader.Read())
                    {
                        // A NULL command is sent as an empty string, so clients never see NULL in
                        // column 0.
                        record.SetValue(0, reader.IsDBNull(0) ? String.Empty : reader.GetString(0));
                        record.SetValue(1, reader.GetInt32(1));
                        SqlContext.Pipe.SendResultsRow(record);
                    }
                }
                catch (Exception ex)
                {
                    // Cancelling first lets the reader be closed in finally without reading
                    // through the remaining rows.
                    lookup.Cancel();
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
                // Marks the result set as one that finally must not end.
                ready = true;
                // Once rows have started streaming, the error is rethrown as is rather than
                // converted.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    ready = true;
                    throw;
                }

                // Used as the state argument of RAISERROR; 16 is the severity.
                String messageId = 2.ToString();
                // Builds a quoted T-SQL literal with the SQL error number in front and embedded
                // single quotes doubled. For example, error 4060 with text It's gone becomes '4060
                // - It''s gone'.
                String message = "'" + (ex.Number + " - " + ex.Message).Replace("'", "''") + "'";
                String raiseError = SqlHelper.Build("RAISERROR (", message, ",16,", messageId, ")");
                using (var logCommand = SqlHelper.CreateCommand(raiseError))
                {
                    // Sent through the pipe so the caller receives the audit store error as a SQL
                    // error of its own rather than as an exception from the CLR procedure.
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
                auditStore.Dispose();
                // Only the successful path closes the result set started above.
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
                SqlTrace.Trace(connection, "AuditStoreCommandList");
                SqlTrace.Trace(connection, "@DatabaseId = {0}", input.DatabaseId);

                using (var command = SqlHelper.CreateCommand(connection, "AuditStoreCommandList", true))
                {
                    command.Parameters.Add(new SqlParameter("@DatabaseId", input.DatabaseId));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            yield return new Output
                            {
                                Command = reader.GetSqlString(0).IsNull ? string.Empty : reader.GetSqlString(0).Value,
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

        /// <summary>
        /// Shape of one returned row; Priority is read from result column 1 as an int.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Command), 2)]
            public string Command;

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
