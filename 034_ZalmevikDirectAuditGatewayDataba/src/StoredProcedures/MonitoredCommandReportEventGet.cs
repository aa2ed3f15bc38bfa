/*
 * Runs inside SQL Server as a CLR stored procedure that reports monitored syscall command rows and
 * streams them back through the SQL pipe. The procedure first checks the client version and audit
 * rights. It then builds a WHERE clause from the audit trails the caller may read plus optional
 * user, machine, run-as user, time, command and result filters, and queries the audit store
 * database picked by id. GetColumns is the one column list shared by the SELECT, the record schema
 * from CreateDataRecord and the ordinal map used by Execute, so values are matched by position.
 * Execute is the client-side counterpart: it looks up the audit store database and audit store,
 * calls this procedure over a normal connection and yields one output per row.
 */
using System.Collections.Generic; 
using Microsoft.SqlServer.Server; 
using System.Reflection; 
using Zalmevik.DirectAudit.Common.SqlClr; 
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates; 
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes; 
using Zalmevik.DirectAudit.GatewayDatabase.Tables; 
using System; 
using System.Data.SqlClient; 
using System.Security.Principal; 
 
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures 
{ 
    /// <summary> 
    /// Returns the monitored commands captured on Unix machines that match the given user, machine, run-as user,
    /// time, command and result filters, limited to the audit trails the caller may read.
    /// </summary> 
    [ContainsStoredProcedure]
    public class MonitoredCommandReportEventGet
    {
        /// <summary>
        /// Exposed to SQL Server under the name Execute calls; a result of -1 turns off the result
        /// filter, and auditDatabaseId picks both the readable audit trails and the database the
        /// query runs against.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "MonitoredCommandReportEventGet")]
        [StoredProcedure(
            ExecuteAs=WellKnownSidType.LocalSystemSid, 
            ExecuteBy="user"
        )]
        public static void StoredProcedure(string clientVersion, string user, string machine, string runAsUser, string timeSql, string commandAql, int result, int auditStoreId, int auditDatabaseId)
        {
            // The client version is checked before any rights lookup or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Rights are read over the context connection, the connection of the session that
            // invoked the procedure.
            var accessRight = new AccessRight("context connection=true"); 
            if (!accessRight.CanPerformAudit)
            {
                const byte resultCode = 127;
                // In RAISERROR the second argument is the severity and the third the state, so
                // callers without audit permission get severity 16 with state 127.
                var cmd = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", resultCode);
                using (var sqlCmd = SqlHelper.CreateCommand(cmd))
                {
                    // ExecuteAndSend runs the RAISERROR through the pipe so the message reaches
                    // the calling session.
                    SqlContext.Pipe.ExecuteAndSend(sqlCmd);
                }
            }

            // Limits rows to the UnixAudit trails in this audit database that the caller may read;
            // the result is spliced into the WHERE as SQL text.
            var whereClause = accessRight.GetAuditTrailsWhereClause( 
                auditDatabaseId,  
                AuditTrailRight.Read,  
                typeof(UnixAudit),
                false);

            var returnColumns = GetColumns();

            // SqlHelper.List turns the column enums into the SELECT list, in the same order
            // CreateDataRecord uses for the result schema.
            var queryColumns = SqlHelper.List(returnColumns); 
			
			// Each BuildSearchConditionSql call takes this list by ref and may add parameters
			// under its own prefix; they are attached to the command just before it runs.
			var sqlParameters = new List<SqlParameter>();
            var userClause = SearchHelper.BuildSearchConditionSql(SyscallCommand.UserName, user, "username", ref sqlParameters, true);
            var machineClause = SearchHelper.BuildSearchConditionSql(SyscallCommand.MachineName, machine, "machine", ref sqlParameters, true);
            // The run-as user filter is matched against EffectiveUserId, not RunAsUserName.
            var runAsUserClause = SearchHelper.BuildSearchConditionSql(SyscallCommand.EffectiveUserId, runAsUser, "runAsUser", ref sqlParameters, true);
            // The time filter is built from timeSql against CapturedTime and adds no parameters.
            var timeClause = SearchHelper.BuildTimeSearchConiditionSql(SyscallCommand.CapturedTime, timeSql, false);
            // The command filter is parsed from commandAql with a Unix syscall predicate factory
            // and does not receive the parameter list.
            var commandClause = SearchHelper.BuildSearchSql(commandAql, "command", new UnixSyscallCommandPredicateFactory());

            // A result of -1 gives an empty fragment; any other value is compared with Succeeded,
            // e.g. result 1 adds AND Succeeded = 1.
            var exitCodeClause = (result == -1) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", SyscallCommand.Succeeded, "=", result);

            // The four outer joins on SessionId can repeat a syscall row, and DISTINCT collapses
            // those copies because only SyscallCommand columns are selected; IsMonitored = 1 keeps
            // monitored commands and rows come back oldest first.
            var strSql = SqlHelper.Build( 
                "SELECT DISTINCT TOP (65536)", queryColumns, // avoid OOM for SSRS and CSV export 
                "FROM", typeof(SyscallCommand), 
                "LEFT OUTER JOIN", typeof(SessionReviewer), "ON", SyscallCommand.SessionId, "=", SessionReviewer.SessionId,
                "LEFT OUTER JOIN", typeof(Session), "ON", SyscallCommand.SessionId, "=", Session.SessionId, 
                "LEFT OUTER JOIN", typeof(Status), "ON", SyscallCommand.SessionId, "=", Status.SessionId, 
                "LEFT OUTER JOIN", typeof(Command), "ON", SyscallCommand.SessionId, "=", Command.SessionId, 
                "WHERE", whereClause, 
                SqlHelper.Build("AND", SyscallCommand.IsMonitored, "=", 1), 
                userClause, machineClause, 
                runAsUserClause,
                timeClause, 
                commandClause,
                exitCodeClause,
                "ORDER BY", SyscallCommand.CapturedTime, "ASC");

            // dataSent is set when an exception is rethrown, so finally skips SendResultsEnd in
            // that case.
            SqlConnection connection = null;
            bool dataSent = false;
            // One record instance is built before the try and reused for the schema and every row.
            var record = CreateDataRecord();
            try
            {
                // The report runs on a separate connection to the audit store database for
                // auditDatabaseId, which is why finally must close it.
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();
                SqlTrace.Trace(connection, "strSql = {0}", strSql); 
                // The result set starts before the query runs, so the client gets the column
                // schema even when no rows match.
                SqlContext.Pipe.SendResultsStart(record);
                using (var command = SqlHelper.CreateCommand(connection, strSql))
                {
                    // Attaches the parameters gathered by the search condition builders.
                    command.Parameters.AddRange(sqlParameters.ToArray());
                    var reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // The shared record is overwritten with each row and sent at once.
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    } 
                    catch(Exception) 
                    { 
                        // Cancelling first stops the server from streaming the remaining rows,
                        // which closing the reader would otherwise read through.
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
                // Once the result set has started, the SQL error is rethrown and dataSent keeps
                // finally from ending it. Failures before that, such as opening the connection,
                // are raised as an embedded error text like "number - message".
                if (SqlContext.Pipe.IsSendingResults)
                {
                    dataSent = true;
                    throw;
                }
                else
                {
                    StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));        
                }
            }
            catch (Exception)
            {
                // Any other exception is rethrown, and dataSent suppresses SendResultsEnd.
                dataSent = true;
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
                // The result set is ended only if it was started and no exception is on its way
                // out.
                if (SqlContext.Pipe.IsSendingResults && !dataSent)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Builds the output schema from the ColumnAttribute on each GetColumns enum member; a
        /// member without the attribute adds no column.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            var metas = new List<SqlMetaData>();
            var columns = GetColumns();
            foreach (var col in columns)
            {
                // Reflects the enum field whose name matches the member, so its Column attribute
                // can be read.
                var info = col.GetType().GetField(col.ToString());
                var attr = Attribute.GetCustomAttribute(info, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attr != null)
                {
                    // Decimal columns use MaxLength as precision with scale 0, e.g. MaxLength 19
                    // gives decimal(19,0); a decimal without MaxLength adds no column.
                    if (attr.Type == System.Data.SqlDbType.Decimal)
                    {
                        if (attr.MaxLength.HasValue) metas.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), attr.Type, (byte)attr.MaxLength.Value, (byte)0));
                    }
                    else
                    {
                        // Other types pass MaxLength as the length when it is set, otherwise only
                        // the type; the column name is the same text SqlHelper.Build produces for
                        // the query.
                        metas.Add(attr.MaxLength.HasValue ? new SqlMetaData(SqlHelper.Build(col).Trim(), attr.Type, attr.MaxLength.Value) : new SqlMetaData(SqlHelper.Build(col).Trim(), attr.Type));
                    }
                }
            }
            return new SqlDataRecord(metas.ToArray());
        }

        /// <summary>
        /// Copies values by ordinal up to the record's field count, which relies on the SELECT and
        /// the record sharing the GetColumns order.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            var count = record.FieldCount;
            var values = new object[count];
            for (var ordinal = 0; ordinal < count; ordinal++)
            {
                values[ordinal] = reader[ordinal];
            }
            record.SetValues(values);
        }

        /// <summary>
        /// Changing this list changes the SELECT list, the result schema and Execute's ordinal map
        /// together.
        /// </summary>
        private static Enum[] GetColumns()
        {
            var returnColumns = new Enum[] {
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
                SyscallCommand.ParentProcessId
            };
            return returnColumns;
        }

        /// <summary>
        /// Maps each result ordinal to its column enum, e.g. 0 to Id and 3 to CapturedTime, for
        /// Execute to read rows by position.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap ()
        {
            var ordinalToColumnMap = new Dictionary<int, Enum>();
            var columns = GetColumns();
            for (int ordinal = 0, cnt = columns.Length; ordinal < cnt; ordinal++)
            {
                ordinalToColumnMap[ordinal] = columns[ordinal];
            }
            return ordinalToColumnMap;
        }

        /// <summary>
        /// Client-side arguments for Execute, matching the procedure's filters; AuditDatabaseId is
        /// also used to find the audit store.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string RunAsUser;
            public string TimeSql;
            public string CommandAql;
            public int Result;
            public int AuditDatabaseId;
            public Input(string user, string machine, string runAsUser, string timeSql, string commandAql, int result, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                RunAsUser = runAsUser;
                TimeSql = timeSql;
                CommandAql = commandAql;
                Result = result;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// As an iterator this runs lazily: nothing, not even the lookups, happens until the first
        /// MoveNext, and the connection stays open until enumeration ends or is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            var ordinalToColumnMap = GetOrdinalToColumnMap();
            // Looks up the audit store database for the id; an empty result throws an exception
            // naming that id.
            var auditStoreDatabaseGetByIdResult = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(input.AuditDatabaseId));
			if (auditStoreDatabaseGetByIdResult.Count <= 0)
			{
				var msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", input.AuditDatabaseId);
                throw new Exception(msg);
			}

			// Checks that the audit store owning that database exists; an empty result throws with
			// the store id.
			var auditStoreGetByIdResult = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseGetByIdResult.AuditStoreId));
			if (auditStoreGetByIdResult.Count <= 0)
			{
				var msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseGetByIdResult.AuditStoreId);
                throw new Exception(msg);
			}
			int auditStoreId = auditStoreDatabaseGetByIdResult.AuditStoreId;
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // Calls the procedure by name, with each filter passed as a named parameter.
                using (var command = SqlHelper.CreateCommand(connection, "MonitoredCommandReportEventGet", true))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@runAsUser", input.RunAsUser);
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    command.Parameters.AddWithValue("@commandAql", input.CommandAql);
                    command.Parameters.AddWithValue("@result", input.Result);
                    command.Parameters.AddWithValue("@auditStoreId", auditStoreId);                                        
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    var reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Each row is turned into an output using the ordinal map while the
                            // reader is still open; finally closes the reader even if the caller
                            // stops early.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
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
