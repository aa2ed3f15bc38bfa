/*
 * Streams the distinct user names or machine names found in monitored Unix syscall command rows
 * that match the caller's filters, running inside SQL Server as a CLR stored procedure. The
 * procedure checks the client version and audit rights on the context connection. It then builds a
 * parameterized SELECT DISTINCT and runs it against the audit store database, sending each row
 * back through SqlContext.Pipe. GetColumns decides which column is grouped on, and both the output
 * record schema and the ordinal map used by Execute are derived from it. Execute is the
 * client-side counterpart: it checks that the audit store database and its audit store exist, then
 * calls the procedure by name and converts each returned row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security.Principal;
using System.Transactions;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using AuditStoreDatabaseGetByIdV1 = Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseGetByIdV1;
using AuditStoreGetByIdV3 = Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreGetByIdV3;
using QueryRun = Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByMonitoredCommandReportQuery
    {
        /// <summary>
        /// Get the column list base on the groupby.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            // Only the exact, case-sensitive string "User" selects the user-name column; any other
            // value, including null, "user" or "Machine", falls back to MachineName.
            if (groupBy == "User")
            {
                return new Enum[] { SyscallCommand.UserName };
            }
            else
            {
                return new Enum[] { SyscallCommand.MachineName };
            }
        }

        [SqlProcedure(Name = "GroupByMonitoredCommandReportQuery")]
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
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

            const string ContextConnection = "context connection=true";
            // A context connection runs the access check on the caller's own session inside SQL
            // Server.
            AccessRight accessRight = new AccessRight(ContextConnection);
            if (!accessRight.CanPerformAudit)
            {
                // The value 127 becomes the RAISERROR state, and severity 16 makes the caller see
                // an error; the early return means no result set is started.
                byte accessDenied = 127;
                string commandText = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", accessDenied);
                using (SqlCommand command = SqlHelper.CreateCommand(commandText))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }

                return;
            }

            // This clause directly follows WHERE, so it must be a complete condition that the
            // following "AND ..." fragments can extend.
            string auditTrailsWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);

            // The search builders append their SqlParameter objects here through ref, and the list
            // is attached to the command before it executes so their placeholders bind.
            List<SqlParameter> parms = new List<SqlParameter>();
            
            // Each filter fragment is concatenated after the IsMonitored condition, so each must
            // be either empty or start with its own connector; each filter passes a different name
            // string.
            string searchUser = SearchHelper.BuildSearchConditionSql(SyscallCommand.UserName, user, "username", ref parms, true);
            string searchMachine = SearchHelper.BuildSearchConditionSql(SyscallCommand.MachineName, machine, "machine", ref parms, true);
            string searchRunAsUser = SearchHelper.BuildSearchConditionSql(SyscallCommand.EffectiveUserId, runAsUser, "runAsUser", ref parms, true);
            // The time condition receives no parameter list, so nothing is added to parms for it.
            string timeCondition = SearchHelper.BuildTimeSearchConiditionSql(SyscallCommand.CapturedTime, timeSql, false);

            // The command AQL text is translated by the Unix syscall command predicate factory
            // only.
            string commandCondition = SearchHelper.BuildSearchSql(commandAql, "command", new PredicateFactory[]
            { new UnixSyscallCommandPredicateFactory() });

            // The left outer joins on SessionId can repeat a SyscallCommand row, and DISTINCT
            // collapses the repeats. The selected column uses the same "User" test as GetColumns,
            // so it matches the record schema. A result of -1 adds no Succeeded filter; any other
            // value is compared directly, for example 1 adds "AND Succeeded = 1".
            string strSql =
SqlHelper.Build(
"(SELECT", "DISTINCT", 
    groupBy == "User" ? 
   SqlHelper.Build(SyscallCommand.UserName) : 
   SqlHelper.Build(SyscallCommand.MachineName),
   "FROM", typeof(SyscallCommand),
   "LEFT OUTER JOIN", typeof(SessionReviewer), "ON", SyscallCommand.SessionId, "=", SessionReviewer.SessionId,
   "LEFT OUTER JOIN", typeof(Session), "ON", SyscallCommand.SessionId, "=", Session.SessionId,
   "LEFT OUTER JOIN", typeof(Status), "ON", SyscallCommand.SessionId, "=", Status.SessionId,
   "LEFT OUTER JOIN", typeof(Command), "ON", SyscallCommand.SessionId, "=", Command.SessionId,
   "WHERE", auditTrailsWhereClause,
   SqlHelper.Build("AND", SyscallCommand.IsMonitored, "=", 1)	/* Only Monitored commands */,
   searchUser, searchMachine, searchRunAsUser, timeCondition, commandCondition,
   result == -1 ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", SyscallCommand.Succeeded, "=", result),
")");

            SqlConnection conn = null;
            // This flag stops the finally block from ending a result set after a failure, because
            // the exception is rethrown instead.
            bool isErrorOccurred = false;
            // One record is created for the chosen column and reused for every row; SendResultsRow
            // sends whatever values it currently holds.
            SqlDataRecord record = CreateDataRecord(groupBy);

            try
            {
                // The report query runs on a separate connection to the audit store database
                // chosen by auditDatabaseId, not on the context connection.
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();
                SqlTrace.Trace(conn, "strSql = {0}", strSql);
                // The result set is started before the query executes, so its metadata is sent
                // even when no rows match.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    cmd.Parameters.AddRange(parms.ToArray());
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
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
                            // The command is cancelled before the exception propagates and the
                            // reader is disposed.
                            cmd.Cancel();
                            throw;
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // A SqlException after streaming has begun is rethrown. Before streaming begins,
                // for example when opening the connection fails, it is reported as "Number -
                // Message" through RaiseError and is not rethrown.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    isErrorOccurred = true;
                    throw;
                }
                else
                {
                    StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
                }
            }
            catch (Exception)
            {
                isErrorOccurred = true;
                throw;
            }
            finally
            {
                // conn is still null if building the connection string or the connection threw.
                if (conn != null)
                {
                    conn.Close();
                }

                // The result set is ended only on a run that started sending and saw no rethrown
                // error.
                if (SqlContext.Pipe.IsSendingResults && !isErrorOccurred)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Creates a SqlDataRecord (which represents a row to return) for a given group by.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            // Builds the output schema from the ColumnAttribute on each grouped enum column, using
            // the trimmed SQL name from SqlHelper.Build as the column name.
            List<SqlMetaData> outputColumns = new List<SqlMetaData>();

            Enum[] columns = GroupByMonitoredCommandReportQuery.GetColumns(groupBy);
            foreach (Enum col in columns)
            {
                // The attribute sits on the enum member's field, so the field is found by the
                // member's name.
                FieldInfo fi = col.GetType().GetField(col.ToString());
                ColumnAttribute columnAttribute = Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttribute != null)
                {
                    // For Decimal, MaxLength is cast to a byte and used as precision with scale 0.
                    // A Decimal column with no MaxLength adds no output column.
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        if (columnAttribute.MaxLength != null)
                        {
                            outputColumns.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), columnAttribute.Type, (byte)columnAttribute.MaxLength, 0));
                        }
                    }
                    else
                    {
                        // For other types, a length is given only when MaxLength has a value.
                        outputColumns.Add(columnAttribute.MaxLength == null ? new SqlMetaData(SqlHelper.Build(col).Trim(), columnAttribute.Type) :
                                                       new SqlMetaData(SqlHelper.Build(col).Trim(), columnAttribute.Type, columnAttribute.MaxLength.Value));
                    }
                }
            }

            return new SqlDataRecord(outputColumns.ToArray());
        }

        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            // The first FieldCount reader columns are copied by ordinal, so the query's select
            // order must match the record's columns.
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);
            object[] values = new object[numRecordField];
            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                values[iRecord] = reader[iRecord];
                // The value's GetType() is traced for every field, so each value read must be
                // non-null; SqlDataReader returns DBNull for SQL NULL.
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", iRecord, values[iRecord], values[iRecord].GetType());
            }

            // All fields are set in one call from the same-length array.
            record.SetValues(values);
        }

        /// <summary>
        /// Get ordinal value to Column (enum) mapping.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            // Maps each ordinal to its grouped enum column; for either groupBy value this holds a
            // single entry at ordinal 0.
            Dictionary<int, Enum> dic = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns(groupBy);
            {
                int nCount = columns.Length;
                for (int ordinal = 0; ordinal < nCount; ordinal++)
                {
                    dic[ordinal] = columns[ordinal];
                }
            }

            return dic;
        }


        /// <summary>
        /// Bundles the report arguments for Execute; there is no audit store id because Execute
        /// looks it up from AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string RunAsUser;
            public string TimeSql;
            public string CommandAql;
            public int Result;
            public string GroupBy;
            public int AuditDatabaseId;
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
        /// External interface to SQL for use when running outside of SQLServer
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // As an iterator, none of this body runs until the caller begins enumerating. The
            // connection stays open until enumeration finishes or the enumerator is disposed.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> map1 = GroupByMonitoredCommandReportQuery.GetOrdinalToColumnMap(input.GroupBy);


            // A Count of zero or less is treated as "database not found", and the exception
            // message carries the id.
            AuditStoreDatabaseGetByIdV1.Output auditStoreDatabaseInfo = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            if (auditStoreDatabaseInfo.Count <= 0)
            {
                string errorMessage = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(errorMessage);
            }

            // The store id comes from the database lookup; this second lookup only confirms that
            // the store exists before the query runs.
            AuditStoreGetByIdV3.Output auditStoreInfo = AuditStoreGetByIdV3.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseInfo.AuditStoreId));
            if (auditStoreInfo.Count <= 0)
            {
                string errorMessage = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseInfo.AuditStoreId);
                throw new Exception(errorMessage);
            }

            auditStoreId = auditStoreDatabaseInfo.AuditStoreId;

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // The procedure is called by its SQL name rather than by invoking StoredProcedure
                // directly, so it runs inside SQL Server.
                using (SqlCommand command = SqlHelper.CreateCommand(conn, "GroupByMonitoredCommandReportQuery", true))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@runAsUser", input.RunAsUser);
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    command.Parameters.AddWithValue("@commandAql", input.CommandAql);
                    command.Parameters.AddWithValue("@result", input.Result);
                    // The parameter names here must match the procedure's parameters as SQL Server
                    // registers them.
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@auditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is converted with the ordinal map, so ordinal 0 is read as
                            // the grouped user or machine column.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(map1, reader);
                        }
                    }
                }
            }
        }
    }
}
