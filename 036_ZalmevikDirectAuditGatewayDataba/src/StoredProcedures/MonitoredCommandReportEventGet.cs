/*
 * Returns monitored Unix command events from an audit store database, either as a SQL CLR stored
 * procedure that streams rows to its caller or through Execute, which calls that procedure from
 * client code. The procedure checks the client version and audit rights, then builds one SELECT
 * over the syscall command table joined with session data, adding a filter for each supplied
 * criterion. It runs that SELECT on the audit store connection and forwards each row through
 * SqlContext.Pipe. GetColumns fixes the column order shared by the SELECT list, the result record
 * metadata and Execute's ordinal map.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class MonitoredCommandReportEventGet
    {
        /// <summary>
        /// SQL Server exposes this method under the name that Execute passes to CreateCommand, so
        /// renaming it means changing both places.
        /// </summary>
        [SqlProcedure(Name = "MonitoredCommandReportEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion
            , string user
            , string machine
            , string runAsUser
            , string timeSql
            , string commandAql
            , int result
            , int auditStoreId
            , int auditDatabaseId
            )
        {
            StoredProcedureHelper.CheckVersion(clientVersion);
            // The context connection is the calling session itself, so the rights below are
            // evaluated for the user who executes the procedure.
            var accessRight = new AccessRight("context connection=true");
            if (!accessRight.CanPerformAudit)
            {
                var severity = (byte)127;
                // RAISERROR with severity 16 reports 'Access Denied' to the client as an error,
                // and the byte value goes in as its state argument.
                var sqlCommand = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", severity);
                using (var command = SqlHelper.CreateCommand(sqlCommand))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }

            // Limits rows to audit trails the caller may read in this audit database; it opens the
            // WHERE clause and the next condition starts with AND, so it must form a complete
            // predicate on its own.
            var sqlAuditWhere = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);

            var columns = GetColumns();
            var select = SqlHelper.List(columns);
            // Each BuildSearchConditionSql call below appends its SqlParameter objects here
            // through ref, and the list is attached to the command just before execution, so the
            // names in the SQL and in the list must match.
            var parameters = new List<SqlParameter>();
            var userCondition =
                SearchHelper.BuildSearchConditionSql(SyscallCommand.UserName, user, "username", ref parameters, true);
            var machineCondition =
                SearchHelper.BuildSearchConditionSql(SyscallCommand.MachineName, machine, "machine", ref parameters, true);
            var runAsUserCondition = SearchHelper.BuildSearchConditionSql(SyscallCommand.EffectiveUserId, runAsUser, "runAsUser", ref parameters,
                true);
            // The time and command conditions take no parameter list, so they add no entries to
            // parameters.
            var timeCondition = SearchHelper.BuildTimeSearchConiditionSql(SyscallCommand.CapturedTime, timeSql, false);
            // The command expression is parsed with the Unix syscall command predicate factory as
            // the only factory available to it.
            var commandConidition = SearchHelper.BuildSearchSql(commandAql, "command", new PredicateFactory[] { new UnixSyscallCommandPredicateFactory() });
            // DISTINCT collapses the duplicate rows that the SessionId joins can produce, TOP
            // (65536) caps the result, and rows come oldest first by CapturedTime. A result of -1
            // adds no outcome filter; any other value, such as 1, adds AND Succeeded = 1.
            var sql = SqlHelper.Build(
                "SELECT DISTINCT TOP (65536)"
                , select
                , "FROM"
                , typeof(SyscallCommand)
                , "LEFT OUTER JOIN"
                , typeof(SessionReviewer)
                , "ON"
                , SyscallCommand.SessionId
                , "="
                , SessionReviewer.SessionId
                , "LEFT OUTER JOIN"
                , typeof(Session)
                , "ON"
                , SyscallCommand.SessionId
                , "="
                , Session.SessionId

                , "LEFT OUTER JOIN"
                , typeof(Status)
                , "ON"
                , SyscallCommand.SessionId
                , "="
                , Status.SessionId
                , "LEFT OUTER JOIN"
                , typeof(Command)
                , "ON"
                , SyscallCommand.SessionId
                , "="
                , Command.SessionId
                , "WHERE"
                , sqlAuditWhere
                , SqlHelper.Build("AND", SyscallCommand.IsMonitored, "=", 1)
                , userCondition
                , machineCondition
                , runAsUserCondition
                , timeCondition
                , commandConidition
                , result == -1 ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", SyscallCommand.Succeeded, "=", result)
                , "ORDER BY"
                , SyscallCommand.CapturedTime
                , "ASC"
                );

            // Declared outside the try so finally can close it; hasError tells finally whether to
            // end the result set.
            SqlConnection connection = null;
            var hasError = false;
            // Built before the try so its metadata is ready for SendResultsStart; the same record
            // instance is refilled for every row sent.
            var record = CreateDataRecord();

            try
            {
                // A separate connection to the audit store database chosen by auditDatabaseId, not
                // the context connection, so finally closes it explicitly.
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();
                SqlTrace.Trace(connection, "strSql = {0}", sql);

                // Opens the result set on the pipe; after this point a failure is rethrown rather
                // than raised as a new error.
                SqlContext.Pipe.SendResultsStart(record);

                using (var command = SqlHelper.CreateCommand(connection, sql))
                {
                    command.Parameters.AddRange(parameters.ToArray());
                    var reader = command.ExecuteReader();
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
                        // Cancelling before Close lets the reader close without reading the
                        // remaining rows of a failed stream.
                        command.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // Once SendResultsStart has run, the exception is rethrown and SendResultsEnd is
                // skipped; before that, the error is raised as its number and message, e.g. 208
                // becomes '208 - <message>'.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    hasError = true;
                    throw;
                }

                StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", sqlException.Number, sqlException.Message));
            }
            catch (Exception)
            {
                hasError = true;
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }

                // Ends the result set only when no error occurred, matching the rethrow paths
                // above.
                if (SqlContext.Pipe.IsSendingResults && !hasError)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Builds one SqlMetaData per column from the ColumnAttribute on its enum field, named with
        /// the same trimmed SQL text the SELECT uses. Columns without the attribute, and Decimal
        /// columns without MaxLength, get no entry.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            var metaData = new List<SqlMetaData>();
            var columns = GetColumns();

            foreach (var column in columns)
            {
                // For an enum value ToString() gives the member name, so this finds the field that
                // carries the ColumnAttribute.
                var fieldInfo = column.GetType().GetField(column.ToString());
                var columnAttribute = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttribute != null)
                {
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        if (columnAttribute.MaxLength != null)
                        {
                            // For Decimal, MaxLength becomes the precision with scale 0, e.g.
                            // MaxLength 18 gives decimal(18,0).
                            metaData.Add(
                                new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type, (byte)columnAttribute.MaxLength, 0));
                        }
                    }
                    else
                    {
                        metaData.Add(columnAttribute.MaxLength != null
                            ? new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type, (long)columnAttribute.MaxLength)
                            : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type));
                    }
                }
            }

            return new SqlDataRecord(metaData.ToArray());
        }

        /// <summary>
        /// Copies values by position for record.FieldCount fields, so reader ordinal i must hold
        /// the column described by record field i; both follow the GetColumns order.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            var fieldCount = record.FieldCount;
            var values = new object[fieldCount];
            for (var i = 0; i < fieldCount; i++)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        #region Generated Code

        /// <summary>
        /// This order defines the SELECT list, the record metadata and the ordinal map together, so
        /// reordering it changes all three at once.
        /// </summary>
        private static Enum[] GetColumns()
        {
            var columns = new Enum[]
            {
				(SyscallCommand.Id)
				, (SyscallCommand.UserName)
				, (SyscallCommand.MachineName)
				, (SyscallCommand.CapturedTime)
				, (SyscallCommand.Command)
				, (SyscallCommand.Arguments)
				, (SyscallCommand.RunAsUserName)
				, (SyscallCommand.ExitCode)
				, (SyscallCommand.Succeeded)
				, (SyscallCommand.WorkingDirectory)
				, (SyscallCommand.SessionId)
				, (SyscallCommand.GroupId)
				, (SyscallCommand.EffectiveUserId)
				, (SyscallCommand.SyscallName)
				, (SyscallCommand.NumberOfArguments)
				, (SyscallCommand.ProcessId)
				, (SyscallCommand.ParentProcessId)
				, 
            };

            return columns;
        }

        /// <summary>
        /// Maps each reader ordinal to its column in GetColumns order, e.g. 0 to Id and 3 to
        /// CapturedTime.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var ordinalToColumnMap = new Dictionary<int, Enum>();
            var columns = GetColumns();
            for (var i = 0; i < columns.Length; i++)
            {
                ordinalToColumnMap[i] = columns[i];
            }

            return ordinalToColumnMap;
        }

        /// <summary>
        /// An iterator, so no lookup or query runs until enumeration starts, and the connection
        /// stays open until enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            var ordinalToColumnMap = GetOrdinalToColumnMap();

            // Resolves the audit store database to find its owning audit store id; an empty result
            // throws before the report query is sent.
            var auditStoreDatabaseOutput = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(input.AuditDatabaseId));
            if (auditStoreDatabaseOutput.Count <= 0)
            {
                var message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", input.AuditDatabaseId);
                throw new Exception(message);
            }

            // Used only to confirm that the audit store exists; its rows are not read further.
            var auditStoreOutput = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseOutput.AuditStoreId));
            if (auditStoreOutput.Count <= 0)
            {
                var message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseOutput.AuditStoreId);
                throw new Exception(message);
            }

            var auditStoreId = auditStoreDatabaseOutput.AuditStoreId;

            // Prepare database connection
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                
                // Calls the stored procedure above by name on the given server, passing the
                // resolved audit store id along with the caller's filters.
                using (var command = SqlHelper.CreateCommand(connection, "MonitoredCommandReportEventGet", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@runAsUser", input.RunAsUser);
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    command.Parameters.AddWithValue("@commandAql", input.CommandAql);
                    // A value of -1 returns both successful and failed commands.
                    command.Parameters.AddWithValue("@result", input.Result);
                    command.Parameters.AddWithValue("@auditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is converted through the ordinal map, so the procedure's
                            // column order must match GetColumns.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filter values for Execute: user, machine and run-as user go to search conditions,
        /// TimeSql and CommandAql are expressions parsed by the procedure, and Result -1 disables
        /// the outcome filter.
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
            public Input(
                string user
                , string machine
                , string runAsUser
                , string timeSql
                , string commandAql
                , int result
                , int auditDatabaseId
                )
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

        #endregion Generated Code
    }
}

#pragma warning disable 1591
