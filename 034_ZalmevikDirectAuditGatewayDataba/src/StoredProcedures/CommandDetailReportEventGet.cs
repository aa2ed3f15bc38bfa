/*
 * Serves a Unix command-detail report as a SQL CLR stored procedure, and also provides a
 * client-side method that calls it. The procedure checks the caller's rights and turns the filter
 * arguments into SQL fragments and parameters. It then runs one query against an audit store
 * database that pairs each non-monitored syscall command with the session command whose time
 * window holds it, plus a process-tree depth. Rows are streamed back through SqlContext.Pipe in a
 * record whose schema comes from the same column list that builds the select list. Execute
 * resolves the store for a database id, invokes the procedure and converts each row through an
 * ordinal map built from that list.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.GatewayDatabase.Query;
    using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
    
    /// <summary>
    /// The procedure runs from the static StoredProcedure entry point, and the client side runs
    /// from the static Execute method; no instance state is kept between calls.
    /// </summary>
    [ContainsStoredProcedure]
    public class CommandDetailReportEventGet
    {
        /// <summary>
        /// Runs in this order: version check, session id parse, rights check, SQL build, then a
        /// streamed read from the audit store database. Every text filter may be null.
        /// </summary>
        [SqlProcedure(Name = "CommandDetailReportEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            [Column(SqlDbType.VarChar, 50, IsNullable = true)] string clientVersion,
            [Column(SqlDbType.VarChar, 36, IsNullable = true)] string sessionId,
            [Column(SqlDbType.NVarChar, 520, IsNullable = true)] string user,
            [Column(SqlDbType.NVarChar, 260, IsNullable = true)] string machine,
            [Column(SqlDbType.NVarChar, 260, IsNullable = true)] string runAsUser,
            [Column(SqlDbType.NVarChar, 1024, IsNullable = true)] string timeSql,
            [Column(SqlDbType.NVarChar, 4000, IsNullable = true)] string commandAql,
            [Column(SqlDbType.Int)] int result,
            [Column(SqlDbType.Int)] int auditStoreId,
            [Column(SqlDbType.Int)] int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Rights are evaluated on the context connection, which is the calling session inside
            // the server. The same object later supplies the audit trail predicate and the
            // connection string for the target database.
            var access = new AccessRight("context connection=true");
            // A null or empty sessionId leaves Guid.Empty, which is still passed to the session
            // condition builder further down.
            Guid guidSessionId = Guid.Empty;
            if (!String.IsNullOrEmpty(sessionId))
            {
                try
                {
                    guidSessionId = new Guid(sessionId);
                }
                catch (Exception)
                {
                    // Any parse failure, such as a malformed or wrong-length string, is reported
                    // with this single message, and the original exception is dropped.
                    throw new Exception("Incorrect value for input parameter sessionId");
                }
            }

            // ----------- VERIFY RIGHT
            if (!access.CanPerformAudit)
            {
                // not enough rights to work with Audit Store or Cmd Line entitlements
                // need at least AuditTrailRight.Read for selected Audit Stores
                const byte errorType = 127;
                // Severity 16 marks a user-correctable error, and 127 is sent as the state value,
                // so callers can tell this denial apart by its state.
                var sql = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", errorType);
                using (var command = SqlHelper.CreateCommand(sql))
                    SqlContext.Pipe.ExecuteAndSend(command);
            }
            // The returned predicate text opens the WHERE clause, and the fixed "AND (...)" text
            // after it depends on it being there. It is limited to trails of the Unix audit type
            // that the caller may read in this database.
            string auditTrailPredicate = access.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(TargetTypes.UnixAudit), false);

            // ----------- EXECUTE
            {
                // The same column order drives the select list here, the result record schema and
                // the client-side ordinal map.
                object[] columns = GetColumns();
                var selectColumns = SqlHelper.List(columns);
                // Each condition builder that takes this list by ref appends the SqlParameter
                // objects its fragment refers to. The whole list is attached to the command just
                // before execution.
                var parameters = new List<SqlParameter>();
                var userConditionSql = SearchHelper.BuildSearchConditionSql(Tables.SyscallCommand.UserName, user, "username", ref parameters, true);
                var machineConditionSql = SearchHelper.BuildSearchConditionSql(Tables.SyscallCommand.MachineName, machine, "machine", ref parameters, true);
                var runAsAsConditionSql = SearchHelper.BuildSearchConditionSql(Tables.SyscallCommand.EffectiveUserId, runAsUser, "runAsUser", ref parameters, true);
                // The time condition takes no parameter list, so whatever it produces is part of
                // the SQL text itself.
                var dateTimeConditionSql = SearchHelper.BuildTimeSearchConiditionSql(Tables.SyscallCommand.CapturedTime, timeSql, false);
                var aqlCondition = SearchHelper.BuildSearchSql(commandAql, "command", new UnixSyscallCommandPredicateFactory(), new UnixCommandNamePredicateFactory());
                var sessionSql = SearchHelper.BuildSearchConditionSql(Tables.SyscallCommand.SessionId, guidSessionId, "sessionid", ref parameters);
                // A result of -1 adds no filter. Any other value adds "AND Succeeded = value", for
                // example 1 keeps only rows whose Succeeded column equals 1.
                var resultSql = result == -1
                                    ? SqlHelper.Build(string.Empty)
                                    : SqlHelper.Build("AND", Tables.SyscallCommand.Succeeded, "=", result);
                // The recursive CTE gives level 0 to each non-monitored command that has no
                // non-monitored parent in its session, then walks down children while the level is
                // below 3. For a chain A→B→C→D→E this gives A=0, B=1, C=2 and D=3. E is never
                // reached, so the second union adds it with level 4. Each syscall joins the
                // Command row at or before its CapturedTime, and the nc join to Sequence+1 drops
                // it unless it comes before the next command's Time.
                var strSql =
                    SqlHelper.Build(@"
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
                                SELECT DISTINCT TOP(65536)", 
                                selectColumns,
                                @"FROM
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
                                "LEFT OUTER JOIN", typeof(Tables.SessionReviewer), "ON", Tables.SyscallCommand.SessionId, 
                                        "=", Tables.SessionReviewer.SessionId,
                                "LEFT OUTER JOIN", typeof(Tables.Session), "ON", Tables.SyscallCommand.SessionId, 
                                        "=", Tables.Session.SessionId, 
                                "LEFT OUTER JOIN", typeof(Tables.Status), "ON", Tables.SyscallCommand.SessionId, 
                                        "=", Tables.Status.SessionId,
                                "WHERE", 
                                auditTrailPredicate,
                                @"AND ([SyscallCommand].[CapturedTime] < nc.[Time] OR nc.[Time] IS NULL)", 
                                userConditionSql,
                                machineConditionSql,
                                runAsAsConditionSql,
                                dateTimeConditionSql,
                                aqlCondition,
                                sessionSql,
                                resultSql,
                                @"ORDER BY [Command].[Time], [Command].[Id], [SyscallCommand].[CapturedTime], [SyscallCommand].[Id] ASC");

                // Declared outside the try so the finally block can close whatever was opened. The
                // failed flag tells that block whether the result set may be ended normally.
                SqlConnection connection = null;
                bool failed = false;
                // Built before the try because the same record is both the schema passed to
                // SendResultsStart and the buffer reused for every row.
                SqlDataRecord record = CreateDataRecord();
                try
                {
                    // This connects to the audit store database chosen by id, not to the context
                    // connection, so the query runs in that database.
                    connection = new SqlConnection(access.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                    connection.Open();
                    SqlTrace.Trace(connection, "strSql = {0}", strSql);

                    // Read output and publish it!
                    SqlContext.Pipe.SendResultsStart(record);
                    // Result metadata has already been sent at this point, so any later failure
                    // happens mid-stream and is handled by the IsSendingResults branches below.
                    using (var command = SqlHelper.CreateCommand(connection, strSql))
                    {
                        command.Parameters.AddRange(parameters.ToArray());
                        // The reader is closed in the inner finally rather than by a using block,
                        // so the read loop can first cancel the command when it fails.
                        SqlDataReader reader = command.ExecuteReader();
                        try
                        {
                            try
                            {
                                while (reader.Read())
                                {
                                    PublishDataRecord(reader, record);
                                    SqlContext.Pipe.SendResultsRow(record);
                                }
                            }
                            catch (Exception)
                            {
                                // Cancelling before the reader is closed stops the server from
                                // producing the remaining rows before the exception is rethrown.
                                command.Cancel();
                                throw;
                            }
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }

                // ----------- HANDLE ERROR

                catch (SqlException ex)
                {
                    // Once result sending has started, the error cannot be turned into a separate
                    // message, so it is rethrown and ending the result set is suppressed.
                    if (SqlContext.Pipe.IsSendingResults)
                    {
                        failed = true;
                        throw;
                    }
                    // Reached for SQL errors that happen before streaming starts, such as a failed
                    // Open. The error number and message are raised as an embedded error instead
                    // of the original exception propagating.
                    StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
                }
                catch (Exception)
                {
                    // Non-SQL errors always propagate, and setting the flag stops the finally
                    // block from ending a result set that was interrupted.
                    failed = true;
                    throw;
                }
                finally
                {
                    // Closing the connection does not end the pipe's result set; that is handled
                    // separately by the next check.
                    if (connection != null)
                        connection.Close();
                    // The result set is ended only after a complete read. When rows were sent but
                    // the read failed, the set is left open and the exception carries the failure.
                    if (SqlContext.Pipe.IsSendingResults && !failed)
                        SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        // ------------------------------------------
        // Service specific methods
        // ------------------------------------------

        #region Service specific methods
        
        /// <summary>
        /// Creates a data record to match the output of GetColumns.
        /// </summary>
        /// <returns>A data record.</returns>
        private static SqlDataRecord CreateDataRecord()
        {
            // Builds one SqlMetaData per column, in GetColumns order, so field ordinals match the
            // select list built from the same array.
            var metaDatas = new List<SqlMetaData>();
            Enum[] columns = GetColumns();
            foreach (var column in columns)
            {
                // Reflection finds the enum member's field so its ColumnAttribute can supply the
                // SQL type and length. Members without the attribute add no field.
                var field = column.GetType().GetField(column.ToString());
                var attributes = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attributes != null)
                {
                    if (attributes.Type == SqlDbType.Decimal)
                    {
                        // Decimal parameters must contain Precision and Scale.
                        // Precision must be defined before Scale.
                        if (attributes.MaxLength != null)
                            metaDatas.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attributes.Type, (byte)attributes.MaxLength.Value, (byte)0));
                    }
                    else
                    {
                        // A null MaxLength uses the type-only overload, for example for Int
                        // columns. Otherwise the length is passed as the maximum length.
                        metaDatas.Add(attributes.MaxLength == null
                                      ? new SqlMetaData(SqlHelper.Build(column).Trim(), attributes.Type)
                                      : new SqlMetaData(SqlHelper.Build(column).Trim(), attributes.Type, attributes.MaxLength.Value));
                    }
                }
            }
            // The returned record's FieldCount fixes how many reader columns PublishDataRecord
            // copies for each row.
            return new SqlDataRecord(metaDatas.ToArray());
        }

        /// <summary>
        /// Publishes the data into a record.
        /// </summary>
        /// <param name="reader">The data reader.</param>
        /// <param name="record">The data record.</param>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Copies by ordinal, not by name, so reader column i must be record field i. This
            // holds only while the select list and the record come from the same GetColumns order.
            int columnCount = record.FieldCount;
            var values = new object[columnCount];
            for (int column = 0; column < columnCount; column++)
            {
                values[column] = reader[column];
            }
            // Setting all values in one call overwrites the previous row's contents in the shared
            // record before it is sent.
            record.SetValues(values);
        }
        #endregion

        /// <summary>
        /// Gets the columns.
        /// Note: should be unique
        /// </summary>
        /// <returns>The enums of the table columns.</returns>
        private static Enum[] GetColumns()
        {
            // A new array is returned on each call. Its order defines the output column order, and
            // two members of different tables share the names Command and Id, which are kept apart
            // by their enum types.
            var columns = new Enum[]
                              {
                                  Tables.SyscallCommand.Id,
                                  Tables.SyscallCommand.UserName, 
                                  Tables.SyscallCommand.MachineName,
                                  Tables.SyscallCommand.CapturedTime, 
                                  Tables.SyscallCommand.Command, 
                                  Tables.SyscallCommand.Arguments, 
                                  Tables.SyscallCommand.RunAsUserName, 
                                  Tables.SyscallCommand.ExitCode, 
                                  Tables.SyscallCommand.Succeeded,
                                  Tables.SyscallCommand.WorkingDirectory, 
                                  Tables.SyscallCommand.SessionId, 
                                  Tables.SyscallCommand.GroupId, 
                                  Tables.SyscallCommand.EffectiveUserId, 
                                  Tables.SyscallCommand.SyscallName, 
                                  Tables.SyscallCommand.NumberOfArguments, 
                                  Tables.SyscallCommand.ProcessId,
                                  Tables.SyscallCommand.ParentProcessId, 
                                  Tables.Command.Command,
                                  Tables.Command.Id,
                                  Tables.Command.Time,
                                  Cte.ExecutionLevel
                              };
            return columns;
        }

        /// <summary>
        /// Gets the ordinal to column map.
        /// </summary>
        /// <returns></returns>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            // Maps each zero-based result ordinal to its column enum, for example 0 to
            // SyscallCommand.Id and 20 to Cte.ExecutionLevel, so client code can identify columns
            // by position.
            var ordinalToColumnMap = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();
            int ordinal = 0;
            int columnCount = columns.Length;
            while (ordinal < columnCount)
            {
                ordinalToColumnMap[ordinal] = columns[ordinal];
                ordinal++;
            }
            return ordinalToColumnMap;
        }

        /// <summary>
        /// Holds the client-side arguments for Execute. The audit store id is not included because
        /// Execute looks it up from AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public string SessionId;
            public string User;
            public string Machine;
            public string RunAsUser;
            public string TimeSql;
            public string CommandAql;
            /// <summary>
            /// Passed straight through, so -1 keeps the procedure's no-filter meaning.
            /// </summary>
            public int Result;
            public int AuditDatabaseId;

            public Input(
                string sessionId, 
                string user, 
                string machine, 
                string runAsUser, 
                string timeSql, 
                string commandAql, 
                int result, 
                int auditDatabaseId)
            {
                this.SessionId = sessionId;
                this.User = user;
                this.Machine = machine;
                this.RunAsUser = runAsUser;
                this.TimeSql = timeSql;
                this.CommandAql = commandAql;
                this.Result = result;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        // ------------------------------------------
        // SQL source methods
        // ------------------------------------------

        #region SQL source methods

        /// <summary>
        /// Runs the procedure.
        /// </summary>
        /// <param name="connectionString">A connection string.</param>
        /// <param name="input">The input parameters for the procedure.</param>
        /// <returns>An enumerable of output results.</returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {

            // This is an iterator method, so none of this body, including the lookups, runs until
            // the caller begins enumerating. Lookup errors therefore surface on the first
            // MoveNext.
            Dictionary<int, Enum> ordinalToColumnMap = CommandDetailReportEventGet.GetOrdinalToColumnMap();

            // Get Store Database
            AuditStoreDatabaseGetByIdV1.Output resultsAuditDatabase = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                connectionString,
                new AuditStoreDatabaseGetByIdV1.Input(input.AuditDatabaseId));

            // A zero count means no database row matched the id, and the procedure is never called
            // in that case.
            if (resultsAuditDatabase.Count <= 0)
            {
                var errorMessage = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", input.AuditDatabaseId);
                throw new Exception(errorMessage);
            }

            // Get Store
            AuditStoreGetByIdV3.Output resultsAuditStore = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                connectionString,
                new AuditStoreGetByIdV3.Input(resultsAuditDatabase.AuditStoreId));

            // The store lookup only confirms that the store exists; its result is not used beyond
            // this count check.
            if (resultsAuditStore.Count <= 0)
            {
                var errorMessage = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", resultsAuditDatabase.AuditStoreId);
                throw new Exception(errorMessage);
            }

            // Taken from the database lookup so the procedure receives the store that owns the
            // requested database.
            int auditStoreId = resultsAuditDatabase.AuditStoreId;
            
            // Read output and publish it!
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var command = SqlHelper.CreateCommand(connection, "CommandDetailReportEventGet", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // A null string becomes DBNull.Value, because AddWithValue with a null value
                    // would not send a SQL NULL argument.
                    command.Parameters.AddWithValue("@sessionId", (object)input.SessionId ?? DBNull.Value);
                    command.Parameters.AddWithValue("@user", (object)input.User ?? DBNull.Value);
                    command.Parameters.AddWithValue("@machine", (object)input.Machine ?? DBNull.Value);
                    command.Parameters.AddWithValue("@runAsUser", (object)input.RunAsUser ?? DBNull.Value);
                    command.Parameters.AddWithValue("@timeSql", (object)input.TimeSql ?? DBNull.Value);
                    command.Parameters.AddWithValue("@commandAql", (object)input.CommandAql ?? DBNull.Value);
                    command.Parameters.AddWithValue("@result", input.Result);
                    command.Parameters.AddWithValue("@auditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    // The connection and reader stay open while the caller is between yields. They
                    // are released when enumeration completes or the enumerator is disposed.
                    using (var queryResultReader = command.ExecuteReader())
                    {
                        while (queryResultReader.Read())
                        {
                            // Each row is converted with the ordinal map, so a column's meaning
                            // depends on its position in the procedure's output.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(
                                ordinalToColumnMap,
                                queryResultReader);
                        }
                    }
                }
            }
        }
        #endregion
        
        /// <summary>
        /// The view element.
        /// </summary>
        [View("cte")]
        public enum Cte
        {
            #region Columns

            /// <summary>
            /// ExecutionLevel description.
            /// </summary>
            [Column(SqlDbType.Int)]
            ExecutionLevel
            #endregion
        }
    }
}
