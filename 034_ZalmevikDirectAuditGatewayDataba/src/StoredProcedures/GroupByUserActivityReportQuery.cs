/*
 * Returns the distinct user names, or else machine names, found in one audit store database,
 * limited to the audit trails the caller may read. The SQL CLR entry point checks the client
 * version and the caller's audit permission. It builds a UNION of two DISTINCT queries, one over
 * WashEvent rows under the Windows rights clause and one over Command rows under the Unix rights
 * clause, and streams the single-column result through one reused SqlDataRecord. The query column,
 * the record schema from CreateDataRecord and the ordinal map used by the client-side Execute all
 * come from the same groupBy test, which keeps them in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByUserActivityReportQuery
    {
        /// <summary>
        /// Only the exact, case-sensitive string "User" selects Session.UserName. Any other value,
        /// including null or "user", selects Session.MachineName.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            if (groupBy == "User")
            {
                Enum[] columns = { Session.UserName };
                return columns;
            }
            else
            {
                Enum[] columns = { Session.MachineName };
                return columns;
            }
        }

        /// <summary>
        /// user and machine are exact-match filters, and each time predicate applies to its own
        /// branch of the UNION only. groupBy picks the single output column. Null or empty filters
        /// are left out of the query.
        /// </summary>
        [SqlProcedure(Name = "GroupByUserActivityReportQuery")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
            string user,
            string machine,
            string timeSqlWashEvent,
            string timeSqlCommand,
            string groupBy,
            int auditStoreId,
            int auditDatabaseId)
        {
            //-----------------------------------------------
            // Check Client Version
            //-----------------------------------------------
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Create gateway DB, user or reader.
            // Create Right for the user, specifying "audit trail type", "audit trail", and "command type".
            AccessRight accessRightOfUserOrReader = new AccessRight("context connection=true");

            // Callers without audit permission get an "Access Denied" error with state 127 and no
            // result set. Returning before any connection is opened leaves nothing to clean up.
            if (!accessRightOfUserOrReader.CanPerformAudit)
            {
                const byte errorMessageState = 127;

                string strErrMsg = String.Format("RAISERROR('{0}',16,{1})",
                    "Access Denied",
                    errorMessageState);
                using (var cmd = SqlHelper.CreateCommand(strErrMsg))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }

                return;
            }

            // Create WHERE clause based on right for the user, specifying "audit trail type", "audit trail", and "command type".
            // e.g. select * from CommandHistory where (1=2 or 1=2 or ((AuditStoreId = 1 and SessionType = 4) and (RunAs like N'%\RunAs%' collate Chinese_PRC_CS_AS)))        
            string whereByRightForUserWin = accessRightOfUserOrReader.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit));
            // Each branch of the query below gets the rights clause of its own audit type, both
            // for Read access on the given database. The first branch takes names from WashEvent
            // rows with the listed event codes, the second from Command rows. UNION drops names
            // found by both, so each user or machine appears once. User and machine values are
            // escaped and compared as N'' literals.
            string whereByRightForUserUnix = accessRightOfUserOrReader.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit));

            // The column for query
            string strSql =
                SqlHelper.Build(
                    "(SELECT",
                        "DISTINCT", 
                        (
                            groupBy == "User" ?
                            SqlHelper.Build(Session.UserName) :
                            SqlHelper.Build(Session.MachineName)
                            ),
                        "FROM", typeof(WashEvent),
                        "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", WashEvent.SessionId,
                        "LEFT JOIN", typeof(Status), "ON", Status.SessionId, "=", Session.SessionId,
                        "LEFT JOIN", typeof(SessionDetail), "ON", SessionDetail.SessionId, "=", Session.SessionId,
                        "WHERE",
                        whereByRightForUserWin,
                        "AND", WashEvent.Event, "IN (1, 3, 4, 12)",
                        string.IsNullOrEmpty(user) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Session.UserName, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
                        string.IsNullOrEmpty(machine) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Session.MachineName, "=", "N'" +StringPredicate.EscapeNormalString(machine) + "'"),
                        string.IsNullOrEmpty(timeSqlWashEvent) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSqlWashEvent)),
                    ")",
                "UNION",
                    "(SELECT",
                        "DISTINCT", 
                        (
                            groupBy == "User" ?
                            SqlHelper.Build(Session.UserName) :
                            SqlHelper.Build(Session.MachineName)
                            ), 
                        "FROM", typeof(Command),
                        "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", Command.SessionId,
                        "LEFT JOIN", typeof(Status), "ON", Status.SessionId, "=", Session.SessionId,
                        "LEFT JOIN", typeof(SessionDetail), "ON", SessionDetail.SessionId, "=", Session.SessionId,
                        "LEFT JOIN", typeof(RawData), "ON", RawData.SessionId, "=", Session.SessionId,
                        "WHERE", whereByRightForUserUnix,
                        string.IsNullOrEmpty(user) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Session.UserName, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
                        string.IsNullOrEmpty(machine) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Session.MachineName, "=", "N'" + StringPredicate.EscapeNormalString(machine) + "'"),
                        string.IsNullOrEmpty(timeSqlCommand) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSqlCommand)),
                    ")");


            //	[D99398]
            //	If exception is thrown after SendResultsStart() and before SendResultsEnd(), calling pipe.ExecuteAndSend
            //	would cause deadlock.  SendResultEnd should be called before pipe.ExecuteAndSend is called.
            //	https://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=522128
            //	https://support.microsoft.com/en-us/kb/2808741
            SqlConnection connection = null;
            // Marks a failure that is being rethrown while results may be open, so the finally
            // block leaves SendResultsEnd alone.
            bool exceptionRaised = false;

            // The record schema follows the same groupBy test as the selected column, so its
            // single field lines up with reader column 0.
            var record = CreateDataRecord(groupBy);
            try
            {
                // The connection string is resolved from the database ID on each call. A
                // SqlException before SendResultsStart is reported through RAISERROR below rather
                // than rethrown.
                connection = new SqlConnection(accessRightOfUserOrReader.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));

                connection.Open();
                // The full SQL text is written to the trace over the audit store connection before
                // any result is sent.
                SqlTrace.Trace(connection, "strSql = {0}",
                        strSql);
                // Results start before the query runs, so an empty answer still returns the
                // one-column schema.
                SqlContext.Pipe.SendResultsStart(record);


                using (var cmd = SqlHelper.CreateCommand(connection, strSql))
                {
                    var reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // The connection is passed only so that each copied value can be
                            // traced.
                            PublishDataRecord(reader, record, connection);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // The command is cancelled before the rethrow so that closing the reader
                        // does not go on reading the remaining rows.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // With results open, a SqlException is rethrown unchanged. Otherwise it is
                // reported as "number - message" through RAISERROR.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    exceptionRaised = true;
                    throw;
                }
                else
                {
                    //	[D99858]
                    //	SendResultsStart should be called before RaiseError.
                    //	So we should have this scenario to return error message to user.                    
                    RaiseError(ErrorState.EmbeddedError,
                        string.Format("{0} - {1}"
                        , sqlEx.Number
                        , sqlEx.Message
                    ));
                    // Returning skips the rethrow; the connection still closes in finally, and no
                    // results need ending.
                    return;
                }
            }
            catch (Exception)
            {
                exceptionRaised = true;
                throw;
            }
            finally
            {
                if (connection != null)
                    connection.Close();

                // Results end only when they were started and no exception is on its way out.
                if (SqlContext.Pipe.IsSendingResults && !exceptionRaised)
                    SqlContext.Pipe.SendResultsEnd();
            }
        }

        //	[D99003]
        private static void RaiseError(ErrorState error, string msg)
        {
            // The byte value of the ErrorState is passed as the RAISERROR state, with severity
            // fixed at 16. Quotes in the message are doubled so it stays one T-SQL literal.
            string severity = ((byte)error).ToString();
            string message = string.Format("'{0}'", msg.Replace("'", "''"));
            string strSql = SqlHelper.Build(
                "RAISERROR (",
                    message, ",16,",
                    severity,
                ")"
            );
            using (var cmd = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        //	[D99003]
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            // Builds at most one SqlMetaData here, since GetColumns yields a single column. If
            // that column's enum field lacks a ColumnAttribute, the record has no fields and
            // PublishDataRecord copies nothing.
            var metaDatas = new List<SqlMetaData>();
            Enum[] recordColumns = GetColumns(groupBy);
            foreach (Enum col in recordColumns)
            {
                System.Reflection.FieldInfo fieldInfo = col.GetType().GetField(col.ToString());
                ColumnAttribute colAttr =
                    Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (colAttr != null)
                {
                    // Decimal columns take MaxLength, cast to byte, as their precision with scale
                    // 0, so MaxLength must be set for them.
                    if (colAttr.Type == SqlDbType.Decimal)
                    {
                        metaDatas.Add(new SqlMetaData(
                            SqlHelper.Build(col).Trim(),
                            colAttr.Type,
                            (byte)(colAttr.MaxLength)
                            ,
                            0)
                        );

                    }
                    else
                    {
                        // Non-decimal columns get a length only when MaxLength is set.
                        metaDatas.Add(colAttr.MaxLength == null
                            ? new SqlMetaData(SqlHelper.Build(col).Trim(), colAttr.Type)
                            : new SqlMetaData(SqlHelper.Build(col).Trim(), colAttr.Type, colAttr.MaxLength.Value));
                    }
                }
            }

            SqlDataRecord record = new SqlDataRecord(metaDatas.ToArray());

            return record;
        }

        //	[D99003]
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            // Copies reader columns by position up to the record's field count and traces each
            // one.
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);
            object[] values = new object[numRecordField];
            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                values[iRecord] = reader[iRecord];
                // GetType is safe to call on every value here because a SQL NULL is read as
                // DBNull.Value, not as null.
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", iRecord, values[iRecord], values[iRecord].GetType());
            }
            record.SetValues(values);
        }

        /// <summary>
        /// Yields a one-entry map, 0 to UserName or 0 to MachineName, chosen by the same groupBy
        /// test as the server-side query.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            var ret = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns(groupBy);
            for (int i = 0, iMax = columns.Length; i < iMax; ++i)
            {
                ret[i] = columns[i];
            }
            return ret;
        }

        /// <summary>
        /// Client-side arguments for Execute. GroupBy must be exactly "User" to group by user both
        /// here and on the server.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSqlWashEvent;
            public string TimeSqlCommand;
            public string GroupBy;
            public int AuditDatabaseId;

            public Input(string user, string machine, string timeSqlWashEvent, string timeSqlCommand, string groupBy, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSqlWashEvent = timeSqlWashEvent;
                TimeSqlCommand = timeSqlCommand;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// As an iterator, this method does no lookup and opens no connection until enumeration
        /// starts. Lookup exceptions surface on the first MoveNext, and the connection closes when
        /// enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditStoreId = -1;

            int auditDatabaseId = input.AuditDatabaseId;

            Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap(input.GroupBy);

            var rAuditStoreDatabaseGetById = StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(connectionString,
                    new AuditStoreDatabaseGetById.Input(auditDatabaseId));
            // A database ID with no row stops the query with an exception naming that ID.
            if (rAuditStoreDatabaseGetById.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }

            var rAuditStoreGetById = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString,
                   new AuditStoreGetByIdV3.Input(rAuditStoreDatabaseGetById.AuditStoreId));
            // The audit store row is only checked for existence; the store ID passed on is taken
            // from the database row.
            if (rAuditStoreGetById.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", rAuditStoreDatabaseGetById.AuditStoreId);
                throw new Exception(msg);
            }

            auditStoreId = rAuditStoreDatabaseGetById.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // The same GroupBy string is sent to the server as the one used for the local
                // ordinal map, so the returned column is read under the right enum.
                using (var command = SqlHelper.CreateCommand(connection, "GroupByUserActivityReportQuery", true))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                    command.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    var reader = command.ExecuteReader();
                    

                    try
                    {
                        while (reader.Read())
                        {
                            var result = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);

                            // Rows that CreateFromQueryRunResult2 turns into null are dropped.
                            if (result != null)
                                yield return result;
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
        }

    }
}
