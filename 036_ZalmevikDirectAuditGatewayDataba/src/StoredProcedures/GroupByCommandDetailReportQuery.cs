using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// GroupByCommandDetailReportQuery is used to execute specified query to run Unix Command Group By report.
    /// </summary>
    [ContainsStoredProcedure()]
    public class GroupByCommandDetailReportQuery
    {
        /// <summary>
        /// Input SQL parameters
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// User name
            /// </summary>
            public string User;

            /// <summary>
            /// Machine name
            /// </summary>
            public string Machine;

            /// <summary>
            /// Run As User name
            /// </summary>
            public string RunAsUser;

            /// <summary>
            /// Capture time
            /// </summary>
            public string TimeSql;

            /// <summary>
            /// Unix command name
            /// </summary>
            public string CommandAql;

            /// <summary>
            /// Result
            /// </summary>
            public int Result;

            /// <summary>
            /// Group by condition
            /// </summary>
            public string GroupBy;

            /// <summary>
            /// Audit database id
            /// </summary>
            public int AuditDatabaseId;

            /// <summary>
            /// Constructor of Input.
            /// </summary>
            /// <param name="user">User</param>
            /// <param name="machine"> Machine</param>
            /// <param name="runAsUser">Run As User</param>
            /// <param name="timeSql">Time SQL</param>
            /// <param name="commandAql">Command AQL</param>
            /// <param name="result">Result</param>
            /// <param name="groupBy">Group by</param>
            /// <param name="auditDatabaseId">Audit database id</param>
            public Input(string user, string machine, string runAsUser, string timeSql, string commandAql, int result, string groupBy, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                RunAsUser = runAsUser;
                TimeSql = timeSql;
                CommandAql = commandAql;
                Result = result;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Get the columns according to the specified query parameters.
        /// </summary>
        /// <param name="groupBy">group by condition</param>
        /// <returns>The columns used in the query</returns>
        private static Enum[] GetColumns(string groupBy)
        {
            if (groupBy == "User")
            {
                Enum[] columns = {
                    SyscallCommand.UserName,
                };
                return columns;
            }
            else
            {
                Enum[] columns = {
                    SyscallCommand.MachineName,
                };
                return columns;
            }
        }

        /// <summary>
        /// The stored procedure to get the unix command group by report.
        /// </summary>
        /// <param name="clientVersion">Client Version</param>
        /// <param name="user">User</param>
        /// <param name="machine">Machine</param>
        /// <param name="runAsUser">Run As User</param>
        /// <param name="timeSql">Capture Time</param>
        /// <param name="commandAql">Command</param>
        /// <param name="result">Result</param>
        /// <param name="groupBy">Group By</param>
        /// <param name="auditStoreId">Audit Store id</param>
        /// <param name="auditDatabaseId">Audit Store Database id</param>
        [SqlProcedure(Name = "GroupByCommandDetailReportQuery")]
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion,
            string user,
            string machine,
            string runAsUser,
            string timeSql,
            string commandAql,
            int result,
            string groupBy,
            int auditStoreId,
            int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);
            // Rights are checked on the context connection, the caller's own session, before any
            // query is built or the audit store is reached.
            AccessRight accessRight = new AccessRight("context connection=true");
            if (!accessRight.CanPerformAudit)
            {
                // The severity argument is used as the RAISERROR state value; 16 is the severity
                // the client sees as an error.
                const byte severity = 127;
                string error = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", severity);
                using (SqlCommand cmd = SqlHelper.CreateCommand(error))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                // Returning here means no result set is ever started for a denied caller.
                return;
            }

            // This clause opens the WHERE list, so every following condition must begin with AND,
            // as the IsMonitored condition does.
            string accessRightWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId,
                AuditTrailRight.Read,
                typeof(Query.TargetTypes.UnixAudit),
                false);

            // The search helpers append their bound parameters to this list; it is attached to the
            // query command once all conditions are built.
            List<SqlParameter> parameters = new List<SqlParameter>();

            // For user
            string where_user = SearchHelper.BuildSearchConditionSql(
                        SyscallCommand.UserName,
                        user,
                        "username",
                        ref parameters,
                        true);

            // For machine
            string where_machine = SearchHelper.BuildSearchConditionSql(
                SyscallCommand.MachineName,
                machine,
                "machine",
                ref parameters,
                true);

            // For run as
            string where_runas = SearchHelper.BuildSearchConditionSql(
                SyscallCommand.EffectiveUserId,
                runAsUser,
                "runAsUser",
                ref parameters,
                true);

            // Build captured time SQL
            string where_time = SearchHelper.BuildTimeSearchConiditionSql(
                 SyscallCommand.CapturedTime,
                timeSql,
                false);

            // The command filter tries both the syscall command and command name predicate
            // factories.
            string where_command = SearchHelper.BuildSearchSql(commandAql,
                "command",
                new Query.PredicateFactory[] { new Query.Predicates.UnixSyscallCommandPredicateFactory(), new Query.Predicates.UnixCommandNamePredicateFactory() });

            // The statement is wrapped in parentheses and selects only the one grouping column, so
            // each distinct user or machine appears once. Any groupBy other than "User" groups by
            // machine, matching GetColumns and CreateDataRecord.
            string strSql = SqlHelper.Build("(SELECT",                                            
                "DISTINCT",  
                (groupBy == "User")?SqlHelper.Build(SyscallCommand.UserName): SqlHelper.Build(SyscallCommand.MachineName),
                "FROM",
                typeof(SyscallCommand),
                "INNER JOIN",
                typeof(Command),
                "ON",
                Command.SessionId,
                "=",
                SyscallCommand.SessionId,
                "LEFT OUTER JOIN",
                typeof(SessionReviewer),
                "ON",
                SyscallCommand.SessionId,
                "=",
                SessionReviewer.SessionId,
                "LEFT OUTER JOIN",
                typeof(Session),
                "ON",
                SyscallCommand.SessionId,
                "=",
                Session.SessionId,
                "LEFT OUTER JOIN",
                typeof(Status),
                "ON",
                SyscallCommand.SessionId,
                "=",
                Status.SessionId, 
                "WHERE",
                accessRightWhereClause,
                SqlHelper.Build("AND", SyscallCommand.IsMonitored, "=", 0),
                where_user,
                where_machine,
                where_runas,
                where_time,
                where_command,
                (result == -1)? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", SyscallCommand.Succeeded, "=", result),
                ")");

            bool dataPublished = false;
            SqlDataRecord record = CreateDataRecord(groupBy);

            // Declared outside the try so the finally block can close it even when Open fails.
            SqlConnection conn = null;

            try
            {
                // The report reads from the audit store database chosen by auditDatabaseId, not
                // from the context connection.
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // Call SendResultsStart method for client connection initialization.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand command = SqlHelper.CreateCommand(conn, strSql))
                {
                    command.Parameters.AddRange(parameters.ToArray());

                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record, conn);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before the reader is closed in finally stops the server from
                        // draining the remaining rows of a failed read.
                        command.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                // If SendResultsStart has already run, RaiseError cannot be used mid-stream, so
                // the exception is rethrown and dataPublished blocks SendResultsEnd in the finally
                // block.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    dataPublished = true;
                    throw;
                }

                // Errors raised before any results were started are reported as an embedded error
                // carrying the SQL error number and message.
                StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                // Non-SQL failures are always rethrown; dataPublished stops SendResultsEnd from
                // running on a pipe in a failed state.
                dataPublished = true;
                throw;
            }
            finally
            {
                if (conn != null)
                    conn.Close();

                // Call the SendResultsEnd method to indicate that the output is complete.
                if (SqlContext.Pipe.IsSendingResults && !dataPublished)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// According by group by condition to create the data record.
        /// </summary>
        /// <param name="groupBy">The type of Group By</param>
        /// <returns>The data record</returns>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> records = new List<SqlMetaData>();
            Enum[] columns = GetColumns(groupBy);
            foreach (Enum column in columns)
            {
                FieldInfo fi = column.GetType().GetField(column.ToString());
                ColumnAttribute info = Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute)) as ColumnAttribute;
                // Columns without a ColumnAttribute are skipped, so the record can have fewer
                // fields than GetColumns returns.
                if (info != null)
                {
                    // Get the length for float data type.
                    if (info.Type == SqlDbType.Decimal)
                    {
                        // A Decimal column without MaxLength is dropped; when present, MaxLength
                        // is used as precision with scale 0 and is cast to byte.
                        if (info.MaxLength.HasValue)
                            records.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), info.Type, (byte)info.MaxLength.Value, 0));
                    }
                    else
                    {
                        records.Add((info.MaxLength == null)
                            ? new SqlMetaData(SqlHelper.Build(column).Trim(), info.Type)
                            : new SqlMetaData(SqlHelper.Build(column).Trim(), info.Type, info.MaxLength.Value));
                    }
                }
            }

            return new SqlDataRecord(records.ToArray());
        }

        /// <summary>
        /// Publish multiple data records to the data pipe 
        /// </summary>
        /// <param name="reader">SQL data reader</param>
        /// <param name="record">SQL data record</param>
        /// <param name="conn">SQL connection, for logging</param>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            // Only as many reader fields as the record defines are copied, and the query selects
            // exactly that one column.
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);

            // Define an array of type Object named values. 
            // Populate each element in the array with field values by using
            // the Item property of the SqlDataReader, and then
            // set them on the record.
            object[] values = new object[numRecordField];
            for (int i = 0; i < numRecordField; ++i)
            {
                values[i] = reader[i];
                // values[i].GetType() requires a non-null value; a database null arrives here as
                // DBNull, which has a type.
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", i, values[i], values[i].GetType());
            }

            record.SetValues(values);
        }

        /// <summary>
        /// The column ordinal map to the Enum of Column
        /// </summary>
        /// <param name="groupBy">The type of Group By.</param>
        /// <returns>The column ordinal map list</returns>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            // Ordinals follow the order of GetColumns, the same order used for the record's
            // metadata.
            Enum[] columns = GetColumns(groupBy);
            Dictionary<int, Enum> result = new Dictionary<int, Enum>();
            int n = columns.Length;
            for (int i = 0; i < n; i++)
            {
                result[i] = columns[i];
            }
            return result;
        }

        /// <summary>
        /// Execute stored procedure
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <param name="input">Input parameters</param>
        /// <returns>QueryRun output</returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditDsId = input.AuditDatabaseId;
            // Built up front so each row can be mapped to its column enum when results are read.
            Dictionary<int, System.Enum> ordinalToColumnMap = GetOrdinalToColumnMap(input.GroupBy);
            AuditStoreDatabaseGetByIdV1.Output dbinfo = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDsId));
            // The database lookup must return at least one row; the store id it returns is then
            // used for the store lookup.
            if (dbinfo.Count <= 0)
            {
                string errmsg = String.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDsId);
                throw new Exception(errmsg);
            }
            AuditStoreGetByIdV3.Output storeInfo = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(dbinfo.AuditStoreId));
            if (storeInfo.Count <= 0)
            {
                string errmsg = String.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", dbinfo.AuditStoreId);
                throw new Exception(errmsg);
            }
            // The store id comes from the database record, so the caller never supplies it
            // directly.
            int auditStoreId = dbinfo.AuditStoreId;

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // Set up the command to execute the stored procedure for data retrieval.

                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "GroupByCommandDetailReportQuery", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@user", input.User);
                    cmd.Parameters.AddWithValue("@machine", input.Machine);
                    cmd.Parameters.AddWithValue("@runAsUser", input.RunAsUser);
                    cmd.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    cmd.Parameters.AddWithValue("@commandAql", input.CommandAql);
                    cmd.Parameters.AddWithValue("@result", input.Result);
                    cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
                    cmd.Parameters.AddWithValue("@auditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows are yielded lazily, so the connection stays open until the
                            // caller finishes or disposes the enumeration.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }
        }
    }
}
