/*
 * Implements a SQL CLR stored procedure that checks the client version and audit rights, then
 * builds a dynamic query over SyscallCommand rows and streams the matching rows back through
 * SqlContext.Pipe. The query ties each syscall row to the Command row whose time window contains
 * it and tags it with a process-tree depth. The Execute method is the caller's side: it resolves
 * the audit store, invokes the procedure and maps each returned row. GetColumns sets the SELECT
 * list, the result-record metadata and the ordinal-to-column map, so all three depend on the same
 * column order. The result set has to be started before any rows are sent, and is ended only when
 * no exception is being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using ColumnAttribute = Zalmevik.DirectAudit.Common.SqlClr.ColumnAttribute;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Groups the CLR procedure, its result-shaping helpers and the client-side Execute wrapper
    /// around one shared column list.
    /// </summary>
    [ContainsStoredProcedure]
    public class CommandDetailReportEventGet
    {
        #region Stored Procedure

        /// <summary>
        /// The string filters go to the search builders, and a result of -1 disables the Succeeded
        /// filter. auditDatabaseId selects both the audit-trail filter and the database that is
        /// queried.
        /// </summary>
        [SqlProcedure(Name = "CommandDetailReportEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string sessionId,
            string user,
            string machine,
            string runAsUser,
            string timeSql,
            string commandAql,
            int result,
            int auditStoreId,
            int auditDatabaseId)
        {
            // The version check runs before any parsing, access check or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);

            //Check access rights
            AccessRight accessRight = new AccessRight("context connection=true");

            // If sessionId is null or empty, this stays Guid.Empty and is still passed to the
            // session-id condition builder below.
            Guid sessionIdGuid = Guid.Empty;
            if (!string.IsNullOrEmpty(sessionId))
            {
                // Any parse failure is replaced by a fixed message and the underlying exception is
                // dropped. Because this runs before the rights check, a malformed id fails even
                // for callers without audit rights.
                try
                {
                    sessionIdGuid = new Guid(sessionId);
                }
                catch (Exception)
                {
                    throw new Exception("Incorrect value for input parameter sessionId");
                }
            }

            // Callers without audit rights get an error sent through the pipe rather than a thrown
            // exception, and the method returns without starting a result set.
            if (!accessRight.CanPerformAudit)
            {
                byte messageState = 127;
                // With the values shown, this yields RAISERROR('Access Denied',16,127).
                string raiseError = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", messageState);

                using (SqlCommand command = SqlHelper.CreateCommand(raiseError))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }

                return;
            }

            //Generate AuditDate filter
            string auditDateFilter = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);

            // The order of these columns fixes the ordinals that CreateDataRecord and
            // PublishDataRecord rely on.
            object[] columnsTemp = GetColumns();
            string columns = SqlHelper.List(columnsTemp);

            // The condition builders that take parameterList by ref append their SqlParameters to
            // it, and these are attached to the command later. The time and command builders
            // receive no list and return SQL text only.
            List<SqlParameter> parameterList = new List<SqlParameter>();
            string userSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.UserName, user, "username", ref parameterList, true);
            string machineSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.MachineName, machine, "machine", ref parameterList, true);
            string runAsUserSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.EffectiveUserId, runAsUser, "runAsUser", ref parameterList, true);
            string timeSearchSql = SearchHelper.BuildTimeSearchConiditionSql(SyscallCommand.CapturedTime, timeSql, false);
            string commandSql = SearchHelper.BuildSearchSql(commandAql, "command", new UnixSyscallCommandPredicateFactory(), new UnixCommandNamePredicateFactory());
            string sessionIdSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.SessionId, sessionIdGuid, "sessionid", ref parameterList);
            // For example, result = 1 adds an AND condition comparing Succeeded to 1, while -1
            // adds nothing.
            string isSucceededSql = result == -1 ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", SyscallCommand.Succeeded, "=", result);

            // The recursive CTE seeds level 0 with unmonitored syscall rows whose parent process
            // has no unmonitored row in the same session. It then walks down to children, stopping
            // after level 3. Rows it never reaches, such as a great-great-grandchild, are added
            // with level 4 through the anti-join. The Command join together with the next-sequence
            // nc join keep a syscall only when Command.Time <= CapturedTime < the next command's
            // Time, or when no next command exists. The result is capped at 65536 distinct rows.
            string strSql = SqlHelper.Build(
                @"
                ;WITH limitedCte(Id, ExecutionLevel, ProcessId, SessionId)
                AS
                ( SELECT e.Id, 0 ExecutionLevel, e.ProcessId, e.SessionId
                  FROM SyscallCommand e
                    LEFT OUTER JOIN SyscallCommand pe ON pe.ProcessId = e.ParentProcessId AND pe.SessionId = e.SessionId AND pe.IsMonitored = 0
                    WHERE pe.Id IS NULL AND e.IsMonitored = 0
  
                  UNION ALL
  
                  SELECT e.Id, limitedCte.ExecutionLevel + 1, e.ProcessId, e.SessionId
                  FROM SyscallCommand e
                    INNER JOIN limitedCte ON limitedCte.ProcessId = e.ParentProcessId AND limitedCte.SessionId = e.SessionId
                    WHERE e.IsMonitored = 0 and limitedCte.ExecutionLevel < 3
                )
                SELECT DISTINCT TOP(65536)", columns, @"FROM
                (
                    SELECT Id, ExecutionLevel, ProcessId, SessionId FROM limitedCte
    
                    UNION ALL
    
                    SELECT e.Id, 4, e.ProcessId, e.SessionId
                    FROM SyscallCommand e
                        LEFT OUTER JOIN limitedCte ON limitedCte.Id = e.Id
                        WHERE limitedCte.Id IS NULL AND e.IsMonitored = 0
                ) cte
                INNER JOIN [SyscallCommand] ON cte.[Id] = [SyscallCommand].[Id]
                INNER JOIN [Command] ON [Command].[SessionId] = cte.[SessionId] AND ([SyscallCommand].[CapturedTime] >= [Command].[Time]) 
                LEFT OUTER JOIN [Command] nc ON nc.[SessionId] = [Command].[SessionId] AND nc.[Sequence] = [Command].[Sequence] + 1",
                  "LEFT OUTER JOIN", typeof(SessionReviewer), "ON", SyscallCommand.SessionId, "=", SessionReviewer.SessionId,
                  "LEFT OUTER JOIN", typeof(Session), "ON", SyscallCommand.SessionId, "=", Session.SessionId,
                  "LEFT OUTER JOIN", typeof(Status), "ON", SyscallCommand.SessionId, "=", Status.SessionId,
                  "WHERE", auditDateFilter,
                  "AND ([SyscallCommand].[CapturedTime] < nc.[Time] OR nc.[Time] IS NULL)", userSql, machineSql, runAsUserSql, timeSearchSql, commandSql, sessionIdSql, isSucceededSql,
                   @"ORDER BY [Command].[Time], [Command].[Id], [SyscallCommand].[CapturedTime], [SyscallCommand].[Id] ASC");

            // The connection is declared outside the try so the finally block can close it. The
            // flag records that an exception is being rethrown, so the result set is not ended in
            // that case.
            SqlConnection conn = null;
            bool contextSnapshot = false;

            try
            {
                // The query runs against the audit store database resolved from auditDatabaseId,
                // not on the context connection.
                using (conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId)))
                {
                    conn.Open();

                    SqlTrace.Trace(conn, "strSql = {0}", strSql);
                    // A single record is created and reused for every row. SendResultsStart fixes
                    // its metadata as the result schema, so the metadata must line up column for
                    // column with the SELECT list.
                    SqlDataRecord record = CreateDataRecord();
                    SqlContext.Pipe.SendResultsStart(record);

                    using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                    {
                        cmd.Parameters.AddRange(parameterList.ToArray());
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            try
                            {
                                while (reader.Read())
                                {
                                    // Values are copied by position into the shared record and
                                    // sent one row at a time.
                                    PublishDataRecord(reader, record);
                                    SqlContext.Pipe.SendResultsRow(record);
                                }
                            }
                            catch (Exception)
                            {
                                // The command is cancelled so the server stops producing rows, and
                                // the exception then goes on to the outer handlers.
                                cmd.Cancel();
                                throw;
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Once rows have started streaming, the error is rethrown as is and SendResultsEnd
                // is skipped. Before that point it becomes a raised error formatted as "<number> -
                // <message>".
                if (SqlContext.Pipe.IsSendingResults)
                {
                    contextSnapshot = true;
                    throw;
                }
                StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                // Non-SQL exceptions are always rethrown, with the flag set.
                contextSnapshot = true;
                throw;
            }
            finally
            {
                // conn is still null only when building the connection string or the connection
                // threw.
                if (conn != null)
                {
                    conn.Close();
                }

                // The result set is ended only when it was started and no exception is
                // propagating.
                if (SqlContext.Pipe.IsSendingResults && !contextSnapshot)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        #endregion Stored Procedure

        #region Utility

        /// <summary>
        /// Builds the result metadata by reading the ColumnAttribute on each enum field through
        /// reflection. The column name comes from SqlHelper.Build(column) with whitespace trimmed,
        /// and enum values without the attribute add no column.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> columnMetadata = new List<SqlMetaData>();
            Enum[] columns = GetColumns();

            foreach (Enum column in columns)
            {
                System.Reflection.FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute attr = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attr != null)
                {
                    // For Decimal, MaxLength is used as the precision with a scale of 0, so
                    // MaxLength 18 gives decimal(18,0).
                    if (attr.Type == System.Data.SqlDbType.Decimal)
                    {
                        if (attr.MaxLength != null)
                        {
                            columnMetadata.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, (byte)attr.MaxLength, 0));
                        }
                    } 
                    else
                    { 
                        if (attr.MaxLength != null)
                        {
                            // For other types, MaxLength becomes the length, as used for sized
                            // character or binary types.
                            columnMetadata.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, attr.MaxLength.Value));
                        }
                        else
                        {
                            columnMetadata.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type));
                        }
                    }
                }
            }

            return new SqlDataRecord(columnMetadata.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount reader columns by ordinal into one array, then sets all of
        /// them with a single SetValues call. This relies on the reader's column order matching the
        /// metadata.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;
            object[] values = new object[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }

        /// <summary>
        /// Lists 21 columns, and the order is significant. ExecutionLevel comes last and is read
        /// from the derived table aliased cte, not from a base table.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] columns = { 
                SyscallCommand.Id,
                SyscallCommand.UserName,
                SyscallCommand.MachineName,
                SyscallCommand.CapturedTime,
                SyscallCommand.Command,
                SyscallCommand.Arguments,
                SyscallCommand.RunAsUserName,
                SyscallCommand.ExitCode,
                SyscallCommand.Succeeded,
                SyscallCommand.WorkingDirectory,
                SyscallCommand.SessionId,
                SyscallCommand.GroupId,
                SyscallCommand.EffectiveUserId,
                SyscallCommand.SyscallName,
                SyscallCommand.NumberOfArguments,
                SyscallCommand.ProcessId,
                SyscallCommand.ParentProcessId,
                Command.Command,
                Command.Id,
                Command.Time,
                CommandDetailReportEventGet.Cte.ExecutionLevel};

            return columns;
        }

        /// <summary>
        /// Maps each ordinal to its column, for example 0 to SyscallCommand.Id and 20 to
        /// Cte.ExecutionLevel, so the row mapper can interpret reader columns by position.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> ordinalToColumnMap = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();
            int count = columns.Length;
            for (int i = 0; i < count; i++)
            {
                ordinalToColumnMap[i] = columns[i];
            }
            return ordinalToColumnMap;
        }

        /// <summary>
        /// Lets the computed ExecutionLevel be named and typed like a table column, bound to the
        /// cte alias used in the query.
        /// </summary>
        [View("cte")]
        public enum Cte
        {
            [Column(System.Data.SqlDbType.Int)] ExecutionLevel
        }

        #endregion Utility

        #region Execute

        /// <summary>
        /// Runs lazily as an iterator: neither the lookups nor the query execute until the result
        /// is enumerated. The connection stays open until enumeration finishes or the enumerator is
        /// disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            //Get the audit store
            AuditStoreDatabaseGetByIdV1.Output resultsTemp1 = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                connectionString, new AuditStoreDatabaseGetByIdV1.Input(input.AuditDatabaseId));
            // A lookup that returns no rows aborts the call before any query runs. The same
            // applies to the audit store lookup below.
            if (resultsTemp1.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", input.AuditDatabaseId);
                throw new Exception(message);
            }

            AuditStoreGetByIdV3.Output auditStore = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                connectionString, new AuditStoreGetByIdV3.Input(resultsTemp1.AuditStoreId));
            if (auditStore.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", resultsTemp1.AuditStoreId);
                throw new Exception(message);
            }

            // The store id comes from the database lookup, not from the caller's input.
            int auditStoreId = resultsTemp1.AuditStoreId;

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "CommandDetailReportEventGet", true))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Null strings are sent as SQL NULL, which the procedure treats the same way
                    // as an empty filter for sessionId.
                    cmd.Parameters.AddWithValue("@sessionId", (object)input.SessionId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@user", (object)input.User ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@machine", (object)input.Machine ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@runAsUser", (object)input.RunAsUser ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@timeSql", (object)input.TimeSql ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@commandAql", (object)input.CommandAql ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@result", input.Result);
                    cmd.Parameters.AddWithValue("@auditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    // The map is built once and shared by every row of the reader.
                    Dictionary<int, Enum> ordinalToColumnMap = GetOrdinalToColumnMap();

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carries the filter arguments of the procedure. Result -1 disables the success filter,
        /// and AuditDatabaseId drives both the lookups and the target database.
        /// </summary>
        public struct Input
        {
            public string SessionId;
            public string User;
            public string Machine;
            public string RunAsUser;
            public string TimeSql;
            public string CommandAql;
            public int Result;
            public int AuditDatabaseId;

            /// <summary>
            /// Assigns each argument to its field without any validation.
            /// </summary>
            public Input(string sessionId, string user, string machine, string runAsUser, string timeSql, string commandAql, int result, int auditDatabaseId)
            {
                SessionId = sessionId;
                User = user;
                Machine = machine;
                RunAsUser = runAsUser;
                TimeSql = timeSql;
                CommandAql = commandAql;
                Result = result;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        #endregion Execute
    }
}
