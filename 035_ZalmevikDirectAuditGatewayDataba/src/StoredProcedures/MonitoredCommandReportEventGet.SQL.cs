namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Reflection;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.GatewayDatabase.Query;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
    using AccessRight = Zalmevik.DirectAudit.GatewayDatabase.AccessRight;

    /// <summary>
    /// Searches for Monitored Unix Commands that match specific criteria and returns for review.
    /// </summary>
    [ContainsStoredProcedure]
    public partial class MonitoredCommandReportEventGet
    {
        /// <summary>
        /// Searches for Monitored Unix Commands that match specific criteria and returns for review.
        /// </summary>
        /// <param name="clientVersion">GatewayDatabase Api Version</param>
        /// <param name="user">Username to search for</param>
        /// <param name="machine">Machine name to search for</param>
        /// <param name="runAsUser">Use this to search by username of the account that process run as</param>
        /// <param name="timeSql">Limits the sessions acccordingly with the timeSql given</param>
        /// <param name="commandAql">Limits the sessions acccordingly with the command filter</param>
        /// <param name="result">0 means failure, 1 means success, -1 means both of them</param>
        [SqlProcedure(Name = "MonitoredCommandReportEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            // Calling Procedure Information
            string clientVersion,
            // Search Input
            string user,
            string machine,
            string runAsUser,
            string timeSql,
            string commandAql,
            int result,
            // Audit Store ID
            int auditStoreId,
            // Audit Store DB ID
            int auditDatabaseId)
        {
            // GatewayDatabase Api Version
            StoredProcedureHelper.CheckVersion(clientVersion);

            // The permission checks run over the context connection, so they are evaluated for the
            // calling session inside the server.
            AccessRight accessRight = new AccessRight("context connection=true");

            // Check whether the user can perform an audit
            // If the user can perform an audit, the user can search.
            if (!accessRight.CanPerformAudit)
            {
                byte severity = 127;
                string sql = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", severity);
                using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
                {
                    // The error is sent to the client over the pipe, with severity 16 and the
                    // severity variable used as the RAISERROR state.
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            // AuditTrail permissions
            var auditTrailWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(GatewayDatabase.Query.TargetTypes.UnixAudit), false);

            // The select list, the record metadata in CreateDataRecord and the ordinal map all
            // come from GetColumns. Their positions must match, because rows are copied by
            // ordinal.
            string columns = SqlHelper.List(GetColumns());

            // Build a list of parameters used with the query to be executed.
            // This is used by the query builder.
            var sqlParameters = new List<SqlParameter>();
            // Each condition builder appends the parameters its SQL fragment references to
            // sqlParameters. The list is attached to the command later, so every fragment built
            // here needs its parameters in that list.
            string userSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.UserName, user, "username", ref sqlParameters, true);
            string machineSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.MachineName, machine, "machine", ref sqlParameters, true);
            string runAsUserSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.EffectiveUserId, runAsUser, "runAsUser", ref sqlParameters, true);
            // The time and command conditions take no parameter list. Whatever they produce goes
            // into the query text directly.
            string timeConditionSql = SearchHelper.BuildTimeSearchConiditionSql(SyscallCommand.CapturedTime, timeSql, false);
            string commandSql = SearchHelper.BuildSearchSql(commandAql, "command",
                new UnixSyscallCommandPredicateFactory());

            // The joins on SessionId can repeat a syscall row once for each matching reviewer,
            // status or command row. DISTINCT collapses those repeats, since only SyscallCommand
            // columns are selected. TOP caps the output at 65,536 rows, ordered oldest first.
            string sql3 = SqlHelper.Build(
                "SELECT DISTINCT TOP (65536)",
                columns,
                "FROM",
                typeof(SyscallCommand),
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
                "LEFT OUTER JOIN",
                typeof(Command),
                "ON",
                SyscallCommand.SessionId,
                "=",
                Command.SessionId,
                "WHERE",
                auditTrailWhereClause,
                SqlHelper.Build("AND", SyscallCommand.IsMonitored, "=", 1),
                userSql,
                machineSql,
                runAsUserSql,
                timeConditionSql,
                commandSql,
                // If result is -1, both succeeded and failed commands are returned
                (result == -1) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", SyscallCommand.Succeeded, "=", result),
                "ORDER BY",
                SyscallCommand.CapturedTime,
                "ASC");

            // When isValid is true, the finally block must not call SendResultsEnd; the name does
            // not mean the results are valid.
            SqlConnection sqlConnection = null;
            bool isValid = false;

            // One record is built up front and reused for every row sent.
            SqlDataRecord dataRecord = CreateDataRecord();

            try
            {
                // This is an ordinary connection to the audit store database chosen by
                // auditDatabaseId, separate from the context connection.
                sqlConnection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                sqlConnection.Open();

                SqlTrace.Trace(sqlConnection, "strSql = {0}", sql3);

                // Starting the result set before reading makes IsSendingResults true in the
                // handlers below. That flag decides whether an error is rethrown or raised.
                SqlContext.Pipe.SendResultsStart(dataRecord);

                using (SqlCommand cmd = SqlHelper.CreateCommand(sqlConnection, sql3))
                {
                    // The generated SQL refers to these parameters by name, so they must be added
                    // before executing.
                    cmd.Parameters.AddRange(sqlParameters.ToArray());
                    SqlDataReader reader = cmd.ExecuteReader();

                    try
                    {
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, dataRecord);

                            SqlContext.Pipe.SendResultsRow(dataRecord);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling first stops reader.Close from draining the remaining rows
                        // before the exception propagates.
                        cmd.Cancel();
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
                if (SqlContext.Pipe.IsSendingResults)
                {
                    // The server may have lost the client connection, in which case
                    // the SqlContext.Pipe.SendResultsEnd() call would throw as well,
                    // so the finally block is told to skip it.
                    isValid = true;
                    throw;
                }

                // No result set has started yet, so the SQL error number and message are raised as
                // an embedded error instead of being rethrown.
                StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", sqlException.Number, sqlException.Message));
            }
            catch (Exception)
            {
                // By setting isValid to true we're telling the finally block
                // that there was a problem and prevent it from trying to close the results
                // stream which will trigger another exception.
                isValid = true;
                throw;
            }
            finally
            {
                // The connection is closed on every path, including failures before Open
                // completed.
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }

                // The result set is ended only if it was started and no handler marked it as
                // unusable.
                if (SqlContext.Pipe.IsSendingResults && !isValid)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }

        }

        /// <summary>
        /// Builds the row metadata from each column's ColumnAttribute. Columns without the
        /// attribute, and Decimal columns without MaxLength, are left out. The record can then be
        /// shorter than the select list, which shifts later fields against reader ordinals. For
        /// Decimal, MaxLength 19 gives precision 19 with scale 0, and the byte cast wraps values
        /// above 255.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> columns = new List<SqlMetaData>();
            Enum[] enums = GetColumns();

            foreach (Enum enumValue in enums)
            {
                // The enum member's field is looked up by name so its attribute can be read.
                FieldInfo fillInfo = enumValue.GetType().GetField(enumValue.ToString());
                ColumnAttribute columnAttribute = Attribute.GetCustomAttribute(fillInfo, typeof(ColumnAttribute)) as ColumnAttribute;

                if (columnAttribute != null)
                {
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        // Decimal columns need a precision; the scale is always 0.
                        if (columnAttribute.MaxLength != null)
                        {
                            // Trimmed so the metadata name carries no surrounding spaces from
                            // Build.
                            string columnName = SqlHelper.Build(enumValue).Trim();

                            columns.Add(
                               new SqlMetaData(columnName,
                                    columnAttribute.Type,
                                    (byte)columnAttribute.MaxLength.Value,
                                    0));
                        }
                    }
                    else
                    {
                        string columnName = SqlHelper.Build(enumValue).Trim();

                        columns.Add(
                           columnAttribute.MaxLength == null ?
                           new SqlMetaData(columnName, columnAttribute.Type) :
                           new SqlMetaData(columnName, columnAttribute.Type, columnAttribute.MaxLength.Value));
                    }
                }
            }

            return new SqlDataRecord(columns.ToArray());
        }

        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Only the record's field count is copied, taken from the reader's leading columns.
            // Any further reader columns are ignored.
            int columnCount = record.FieldCount;

            object[] values = new object[columnCount];
            for (int count = 0; count < columnCount; count++)
            {
                values[count] = reader[count];
            }

            // Values, including DBNull, are set in one call in reader order.
            record.SetValues(values);
        }

        /// <summary>
        /// This order defines the select list, the record fields and the ordinal map together.
        /// Reordering changes the position every reader column is read from.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] columns = new Enum[] {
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
            return columns;
        }

        /// <summary>
        /// Maps each result position to its column, so rows can be read by ordinal.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var ordinalToColumnMap = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns();
            for (int i = 0, count = columns.Length; i < count; i++)
            {
                ordinalToColumnMap[i] = columns[i];
            }

            return ordinalToColumnMap;
        }

    }
}
