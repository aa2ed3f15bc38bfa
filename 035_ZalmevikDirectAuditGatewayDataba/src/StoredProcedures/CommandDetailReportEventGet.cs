/*
 * Implements a SQL CLR stored procedure that reports Unix command events, and a client-side method
 * that calls it. The procedure checks the client version and the caller's audit rights, then
 * builds one T-SQL query over SyscallCommand joined to Command and related session tables, adding
 * the filters from its parameters. It streams the matching rows to the caller through
 * SqlContext.Pipe. GetColumns is the single column list behind the SELECT, the result record
 * schema and the ordinal-to-column map, so all three share one order. Execute looks up the audit
 * store for a database id through two other procedures, calls this procedure over an ordinary
 * connection and turns each row into a QueryRun.Output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class CommandDetailReportEventGet
    {
        /// <summary>
        /// Entry point of the procedure. Every non-empty filter is added as an extra AND condition,
        /// and a result of -1 leaves success unfiltered.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "CommandDetailReportEventGet")]
        public static void StoredProcedure(string clientVersion, string sessionId, string user, string machine, string runAsUser, string timeSql, string commandAql, int result, int auditStoreId, int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            // AccessRight reads rights through the context connection, the caller's own session
            // inside SQL Server; the audit store connection string used later also comes from it.
            var accessRight = new AccessRight("context connection=true");

            // Guid.Empty stands for no session id when sessionId is null or empty.
            Guid session = Guid.Empty;

            if (!String.IsNullOrEmpty(sessionId))
            {
                try
                {
                    // A malformed value makes the Guid constructor throw, and that error is
                    // replaced by a generic one that names the parameter.
                    session = new Guid(sessionId);
                }
                catch (Exception)
                {
                    throw new Exception("Incorrect value for input parameter sessionId");
                }
            }

            if (!accessRight.CanPerformAudit)
            {
                // Builds a RAISERROR statement with severity 16 and state 127 and runs it through
                // the pipe, so the caller receives the error.
                String query = String.Format("RAISERROR('{0}',16,{1})", "Access Denied", (Byte) 127);
                using (var cmd = SqlHelper.CreateCommand(query))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            // Restricts rows to the audit trails of this database that the caller may read, for
            // the UnixAudit type.
            string auditTrailsWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);

            // The rendered column list uses the same order as CreateDataRecord, so reader ordinal
            // i feeds record field i.
            var columns = SqlHelper.List(GetColumns());

            // Each search helper appends its SqlParameters here through ref, and all of them are
            // attached to the command before execution. For that reason the parameter names passed
            // below (username, machine, runAsUser, sessionid) must stay distinct.
            List<SqlParameter> subqueryParams = new List<SqlParameter>();

            string userNameSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.UserName, user, "username", ref subqueryParams, true);
            string machineNameSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.MachineName, machine, "machine", ref subqueryParams, true);
            string runAsUserSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.EffectiveUserId, runAsUser, "runAsUser", ref subqueryParams, true);

            string timeSqlClause = SearchHelper.BuildTimeSearchConiditionSql(SyscallCommand.CapturedTime, timeSql, false);

            // Parses commandAql with the two Unix command predicate factories into a SQL condition
            // on the command.
            string commandSql = SearchHelper.BuildSearchSql(commandAql, "command", new PredicateFactory[]
                                                                          {
                                                                              new UnixSyscallCommandPredicateFactory(),
                                                                              new UnixCommandNamePredicateFactory()
                                                                          });

            string sessionIdSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.SessionId, session, "sessionid", ref subqueryParams);

            // For any value other than -1, adds an AND condition comparing Succeeded with result.
            string resultSql = result == -1 ? SqlHelper.Build(String.Empty) : SqlHelper.Build("AND", SyscallCommand.Succeeded, "=", result);

            // The recursive CTE gives each unmonitored event a depth in its session's process
            // tree. Level 0 is an event whose parent process has no unmonitored event in the same
            // session, and each child is one level deeper, stopping at 3. Every other unmonitored
            // event gets level 4. For example, a chain root, child, grandchild, great-grandchild,
            // great-great-grandchild yields levels 0, 1, 2, 3 and 4. Each event attaches to the
            // Command whose time is at or before CapturedTime and before the next command in
            // Sequence (nc). TOP(65536) caps the output.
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
                "WHERE", auditTrailsWhereClause,
                @"AND ([SyscallCommand].[CapturedTime] < nc.[Time] OR nc.[Time] IS NULL)",
                userNameSql, machineNameSql, runAsUserSql, timeSqlClause, commandSql, sessionIdSql, resultSql,
                "ORDER BY [Command].[Time], [Command].[Id], [SyscallCommand].[CapturedTime], [SyscallCommand].[Id] ASC");

            SqlConnection conn = null;
            // Set just before an exception is rethrown; the finally block ends the result set only
            // while this is false.
            bool success = false;

            // One record is built up front and reused for every row sent.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                try
                {
                    // Queries the audit store database through a separate connection rather than
                    // the context connection.
                    conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                    conn.Open();

                    SqlTrace.Trace(conn, "strSql = {0}", strSql);

                    // The result set is started before the query runs, which is why the catch
                    // blocks check IsSendingResults.
                    SqlContext.Pipe.SendResultsStart(record);
                    using (var cmd = SqlHelper.CreateCommand(conn, strSql))
                    {
                        cmd.Parameters.AddRange(subqueryParams.ToArray());
                        using (var reader = cmd.ExecuteReader())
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
                                // Cancels the running command before rethrowing, so disposing the
                                // reader does not read through the remaining rows.
                                cmd.Cancel();
                                throw;
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    // Once results have started, the SqlException is rethrown unchanged.
                    if (SqlContext.Pipe.IsSendingResults)
                    {
                        success = true;
                        throw;
                    }
                    // Otherwise reports it as an embedded error in the form "number - message",
                    // for example "208 - Invalid object name ...".
                    StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
                }
                catch (Exception)
                {
                    success = true;
                    throw;
                }
            }
            finally
            {
                if (conn != null) conn.Close();
                // Ends the result set only if it was started and no rethrow flagged it.
                if (SqlContext.Pipe.IsSendingResults && !success)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Builds the result schema from the ColumnAttribute on each enum member in GetColumns.
        /// PublishDataRecord copies by ordinal, so this schema stays aligned with the SELECT only
        /// while every listed column has the attribute and every Decimal column has a MaxLength.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> recordMetaData = new List<SqlMetaData>();

            var columns = GetColumns();
            foreach (var column in columns)
            {
                // ToString on an enum value gives the member name, and GetField on the enum type
                // returns the static field that carries the attribute.
                var fieldInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute columnAttr = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttr == null)
                    continue;
                if (columnAttr.Type == SqlDbType.Decimal)
                {
                    if (columnAttr.MaxLength != null)
                    {
                        // For Decimal, MaxLength is used as the precision, with scale 0.
                        recordMetaData.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type, (byte)columnAttr.MaxLength.Value, 0));
                    }
                }
                else
                {
                    // Non-decimal columns get a max length only when the attribute gives one.
                    recordMetaData.Add(columnAttr.MaxLength == null
                                           ? new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type)
                                           : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type, columnAttr.MaxLength.Value));
                }
            }

            return new SqlDataRecord(recordMetaData.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount reader values by ordinal into the shared record, so any
        /// extra reader columns are ignored.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int count = record.FieldCount;
            Object[] values = new Object[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }
        /// <summary>
        /// Returns a new array on each call. Its 21 entries in this order define the SELECT list,
        /// the record schema and the ordinal map.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] columns = new Enum[]
                               {
                                   SyscallCommand.Id, SyscallCommand.UserName, SyscallCommand.MachineName, SyscallCommand.CapturedTime, SyscallCommand.Command, SyscallCommand.Arguments,
                                   SyscallCommand.RunAsUserName, SyscallCommand.ExitCode, SyscallCommand.Succeeded, SyscallCommand.WorkingDirectory, SyscallCommand.SessionId,
                                   SyscallCommand.GroupId, SyscallCommand.EffectiveUserId, SyscallCommand.SyscallName, SyscallCommand.NumberOfArguments,SyscallCommand.ProcessId, SyscallCommand.ParentProcessId,
                                   Command.Command, Command.Id, Command.Time,
                                   Cte.ExecutionLevel
                               };
            return columns;
        }
        /// <summary>
        /// Describes the query's derived table alias cte, so ExecutionLevel can be listed, rendered
        /// and typed like a real table column.
        /// </summary>
        [View("cte")]
        public enum Cte
        {
            [Column(SqlDbType.Int)]
            ExecutionLevel
        }

        /// <summary>
        /// Maps each position in GetColumns to its column, for example 0 to SyscallCommand.Id and
        /// 20 to Cte.ExecutionLevel.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();
            int i = 0;
            foreach(var c in GetColumns())
            {
                map[i++] = c;
            }
            return map;
        }

        /// <summary>
        /// Parameter bundle for Execute, mirroring the procedure's arguments except clientVersion
        /// and auditStoreId.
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

            public Input(string sessionId,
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
        };

        /// <summary>
        /// As an iterator, this does nothing, not even the lookups, until enumeration begins. The
        /// connection stays open while the caller iterates and is closed when enumeration ends or
        /// the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(
            string connectionString,
            Input input)
        {

            // Replaced by the audit store id found for the database once both lookups succeed.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;

            var columnMap = GetOrdinalToColumnMap();
            AuditStoreDatabaseGetByIdV1.Output r1 = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                connectionString,
                new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // A count of zero or less means no audit store database row exists for the id.
            if (r1.Count <= 0)
            {
                string error = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(error);
            }
            AuditStoreGetByIdV3.Output r2 = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                connectionString,
                new AuditStoreGetByIdV3.Input(r1.AuditStoreId));
            // The second lookup confirms that the audit store referenced by the database exists
            // before its id is passed on.
            if (r2.Count <= 0)
            {
                string error = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", r1.AuditStoreId);
                throw new Exception(error);
            }
            auditStoreId = r1.AuditStoreId;

            using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                conn.Open();
                using (var cmd = SqlHelper.CreateCommand(conn, "CommandDetailReportEventGet", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Null strings are sent as DBNull so the procedure receives SQL NULL.
                    cmd.Parameters.AddWithValue("@sessionId", (object)input.SessionId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@user", (object)input.User ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@machine", (object)input.Machine ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@runAsUser", (object)input.RunAsUser ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@timeSql", (object)input.TimeSql ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@commandAql", (object)input.CommandAql ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@result", input.Result);
                    cmd.Parameters.AddWithValue("@auditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is converted with the ordinal map, so reader position i is
                            // read as the column at index i of GetColumns.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(
                                columnMap,
                                reader);
                        }
                    }
                }
            }
        }
    }
}
