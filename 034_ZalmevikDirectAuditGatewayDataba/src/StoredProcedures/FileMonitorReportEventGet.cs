/*
 * Returns file-monitor syscall events from an audit store database as a SQL CLR stored procedure,
 * and also calls that procedure from the client side. The procedure first checks the client
 * version and the caller's audit right. It then builds a filtered SELECT over the SyscallFilemon
 * table, left-joined with several session tables, and streams each row back through
 * SqlContext.Pipe. GetColumns is the one ordered column list that feeds the SELECT, the outgoing
 * record's metadata and the ordinal map used by Execute, so column positions agree across all
 * three. Execute looks up the audit store for the requested database, then runs the procedure and
 * yields one output per row as the caller enumerates.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Collections;
    using System.Transactions;
    using System.Security;
    using System.Security.Principal;
    using System.Reflection;

    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using AccessRight = Zalmevik.DirectAudit.GatewayDatabase.AccessRight;

    /// <summary>
    /// Holds the stored procedure, its record-building helpers, and a client-side Execute that
    /// invokes the procedure and converts its rows.
    /// </summary>
    [ContainsStoredProcedure]
    public class FileMonitorReportEventGet
    {
        /// <summary>
        /// Streams at most 65536 distinct events ordered by CapturedTime. A result of -1 leaves
        /// Succeeded unfiltered, and any other value adds an equality test on Succeeded. A caller
        /// without audit right gets RAISERROR('Access Denied',16,127), where 127 is the state
        /// argument, and receives no result set.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "FileMonitorReportEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
                string clientVersion,
                string user,
                string machine,
                string runAsUser,
                string timeSql,
                string fileAql,
                string accessTypeAql,
                int result,
                int auditStoreId,
                int auditDatabaseId)
        {
            // Runs before the access check, so a client with a mismatched version is stopped
            // before any query is built.
            StoredProcedureHelper.CheckVersion(clientVersion);
            // The context connection reuses the calling session inside the server; it is used only
            // for the access-right checks.
            string noLockConnectionString = "context connection=true";
            AccessRight accessRight = new AccessRight(noLockConnectionString);
            if (!accessRight.CanPerformAudit)
            {
                byte errorNumber = 127;
                string queryString = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", errorNumber);
                using (SqlCommand command = SqlHelper.CreateCommand(queryString))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
                return;
            }

            // Restricts the query to the Unix audit trails in this audit database that the caller
            // may read; it is the first condition after WHERE.
            string auditTrailsWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes.UnixAudit), false);

            object[] columns = FileMonitorReportEventGet.GetColumns();

            // Builds the SELECT SQL statement to get the events.
            string columnsList = SqlHelper.List(columns);

            // Collects the SqlParameters that the user, machine and run-as-user conditions refer
            // to. They are attached to the command after it is created, so the placeholder names
            // written into the SQL must match these entries. The time, file and access-type
            // conditions are built without this list and add no parameters.
            List<SqlParameter> queryParameters = new List<SqlParameter>();
            string userConditionSql = SearchHelper.BuildSearchConditionSql(Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.UserName, user, "username", ref queryParameters, true);
            string machineConditionSql = SearchHelper.BuildSearchConditionSql(Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.MachineName, machine, "machine", ref queryParameters, true);
            string runAsUserConditionSql = SearchHelper.BuildSearchConditionSql(Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.EffectiveUserId, runAsUser, "runAsUser", ref queryParameters, true);
            string timeConditionSql = SearchHelper.BuildTimeSearchConiditionSql(Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.CapturedTime, timeSql, false);
            string fileConditionSql = SearchHelper.BuildSearchSql(fileAql, "filename", new Zalmevik.DirectAudit.GatewayDatabase.Query.PredicateFactory[] { new Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates.UnixSyscallFileNamePredicateFactory() });
            string accessTypeConditionSql = SearchHelper.BuildSearchSql(accessTypeAql, "accesstype", new Zalmevik.DirectAudit.GatewayDatabase.Query.PredicateFactory[] { new Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates.UnixSyscallFileAccessTypePredicateFactory() });
            // The condition strings are placed one after another right after WHERE. For example,
            // result = 1 appends "AND Succeeded = 1", while result = -1 appends an empty build.
            // The TOP (65536) cap applies after DISTINCT, so no more than 65536 rows are ever
            // returned.
            string strSql = SqlHelper.Build
                (
                /*  0*/    "SELECT DISTINCT TOP (65536)", columnsList,
                /*  2*/    "FROM", typeof(Tables.SyscallFilemon),
                /*  4*/    "LEFT OUTER JOIN", typeof(Tables.SessionReviewer), "ON", Tables.SyscallFilemon.SessionId, "=", Tables.SessionReviewer.SessionId,
                /* 10*/    "LEFT OUTER JOIN", typeof(Tables.Session), "ON", Tables.SyscallFilemon.SessionId, "=", Tables.Session.SessionId,
                /* 16*/    "LEFT OUTER JOIN", typeof(Tables.Status), "ON", Tables.SyscallFilemon.SessionId, "=", Tables.Status.SessionId,
                /* 22*/    "LEFT OUTER JOIN", typeof(Tables.Command), "ON", Tables.SyscallFilemon.SessionId, "=", Tables.Command.SessionId,
                /* 28*/    "WHERE", auditTrailsWhereClause, userConditionSql, machineConditionSql, runAsUserConditionSql,
                timeConditionSql, fileConditionSql, accessTypeConditionSql,
                (result == -1) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Tables.SyscallFilemon.Succeeded, "=", result),
                /* 37*/    "ORDER BY", Tables.SyscallFilemon.CapturedTime, "ASC"
                );

            // resultsSent is set when an exception is rethrown; the finally block then skips
            // SendResultsEnd on a result set that is being abandoned.
            SqlConnection sqlConnection = null;
            bool resultsSent = false;

            // Built once from the same column list as the SELECT and reused for every row; only
            // its values change between rows.
            SqlDataRecord record = FileMonitorReportEventGet.CreateDataRecord();

            try
            {
                // Rows are read from the audit store database chosen by auditDatabaseId, not from
                // the context connection.
                sqlConnection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                sqlConnection.Open();

                SqlTrace.Trace(sqlConnection, "strSql = {0}", strSql);

                // Starting the result set before the query runs means the column metadata is sent
                // even when no rows match; finally then closes an empty set.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand command = SqlHelper.CreateCommand(sqlConnection, strSql))
                {
                    command.Parameters.AddRange(queryParameters.ToArray());

                    System.Data.SqlClient.SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Values are copied by position, which relies on the SELECT column
                            // order matching the record built from GetColumns.
                            FileMonitorReportEventGet.PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (System.Exception)
                    {
                        // Cancels the running command before rethrowing so the server stops
                        // producing rows; the reader is still closed in finally.
                        command.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException e)
            {
                // Once rows have begun streaming, a clean error message can no longer replace the
                // result set. The exception is rethrown and SendResultsEnd is suppressed. Before
                // streaming starts, the error is turned into a raised error of the form "number -
                // message", and the procedure returns normally.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    resultsSent = true;
                    throw;
                }
                else
                {
                    StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, String.Format("{0} - {1}",e.Number,e.Message));
                    return;
                }
            }
            catch (System.Exception)
            {
                // Any non-SQL failure is rethrown unchanged, and the partly sent result set is not
                // ended.
                resultsSent = true;
                throw;
            }
            finally
            {
                if (sqlConnection != null) sqlConnection.Close();
                // Ends the result set only on the success path or the early SQL-error path, never
                // after a rethrow.
                if (SqlContext.Pipe.IsSendingResults && !resultsSent)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Builds column metadata from the ColumnAttribute on each column's enum field, naming each
        /// column with SqlHelper.Build(column).Trim(). Columns without the attribute are skipped.
        /// For Decimal, MaxLength becomes the precision with scale 0, so MaxLength 18 gives
        /// decimal(18,0); a Decimal without MaxLength is skipped. Other types use MaxLength when
        /// present and otherwise the type alone.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> list = new List<SqlMetaData>();

            System.Enum[] allColumns = FileMonitorReportEventGet.GetColumns();
            foreach (System.Enum column in allColumns)
            {
                // Reflection finds the enum member's field by its name so the attribute declared
                // on it can be read.
                FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute attr = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attr != null)
                {
                    if (attr.Type == SqlDbType.Decimal)
                    {
                        if (attr.MaxLength.HasValue)
                            list.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, (byte)attr.MaxLength.Value, 0));
                    }
                    else
                        list.Add(attr.MaxLength.HasValue ?
                            new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, attr.MaxLength.Value) :
                            new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type));
                }
            }

            return new SqlDataRecord(list.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount columns of the current reader row into the record by ordinal
        /// and sets them in a single SetValues call.
        /// </summary>
        private static void PublishDataRecord(System.Data.SqlClient.SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;
            object[] theValues = new object[fieldCount];
            for (int i = 0; i < fieldCount; i++) theValues[i] = reader[i];
            record.SetValues(theValues);
        }


        /// <summary>
        /// The array order is the contract for column ordinals: Id is 0, CapturedTime is 3, and
        /// ParentProcessId is 16.
        /// </summary>
        private static System.Enum[] GetColumns()
        {
            System.Enum[] columns = new System.Enum[]
                {
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.Id,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.UserName,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.MachineName,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.CapturedTime,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.FileName,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.Command,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.RunAsUserName,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.AccessType,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.ExitCode,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.Succeeded,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.WorkingDirectory,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.SessionId,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.GroupId,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.EffectiveUserId,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.SyscallName,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.ProcessId,
                    Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.ParentProcessId
                };
            return columns;
        }

        /// <summary>
        /// Maps each position in GetColumns to its column, for example 0 to Id and 4 to FileName,
        /// so Execute can interpret the procedure's rows by ordinal.
        /// </summary>
        static Dictionary<int, System.Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, System.Enum> result = new Dictionary<int, System.Enum>();
            System.Enum[] columns = FileMonitorReportEventGet.GetColumns();
            for (int i = 0, count = columns.Length; i < count; i++)
            {
                result[i] = columns[i];
            }
            return result;
        }

        /// <summary>
        /// Because this is an iterator, both lookups, their exceptions and the connection all wait
        /// until enumeration begins. input.AuditDatabaseId first resolves the audit store database.
        /// The returned AuditStoreId is then checked with a second lookup. A lookup returning Count
        /// of zero or less throws before the procedure is called.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(String connectionString, Input input)
        {
            int auditStoreId = input.AuditDatabaseId;
            Dictionary<int, System.Enum> ordinalToColumMap = FileMonitorReportEventGet.GetOrdinalToColumnMap();

            AuditStoreDatabaseGetByIdV1.Output result = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                             connectionString,
                             new AuditStoreDatabaseGetByIdV1.Input(auditStoreId));
            if (result.Count <= 0)
            {
                String message = String.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditStoreId);
                throw new Exception(message);
            }

            AuditStoreGetByIdV3.Output result2 = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
            connectionString,
            new AuditStoreGetByIdV3.Input(result.AuditStoreId));
            if (result2.Count <= 0)
            {
                String message = String.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", result.AuditStoreId);
                throw new Exception(message);
            }



            // Replaces the database id held in auditStoreId with the audit store id found by the
            // lookup, so @auditStoreId carries the store id.
            auditStoreId = result.AuditStoreId;

            using (SqlConnection _sqlConnection = new SqlConnection(connectionString))
            {
                _sqlConnection.Open();

                // Calls the stored procedure by name over the supplied connection string rather
                // than sending the SELECT text.
                using (SqlCommand command = SqlHelper.CreateCommand(_sqlConnection, "FileMonitorReportEventGet", true))
                {
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        // Null filter strings are passed as DBNull, because AddWithValue with a
                        // null value would not send the parameter at all.
                        command.Parameters.AddWithValue("@user", (object)input.User ?? DBNull.Value);
                        command.Parameters.AddWithValue("@machine", (object)input.Machine ?? DBNull.Value);
                        command.Parameters.AddWithValue("@runAsUser", (object)input.RunAsUser ?? DBNull.Value);
                        command.Parameters.AddWithValue("@timeSql", (object)input.TimeSql ?? DBNull.Value);
                        command.Parameters.AddWithValue("@fileAql", (object)input.FileAql ?? DBNull.Value);
                        command.Parameters.AddWithValue("@accessTypeAql", (object)input.AccessTypeAql ?? DBNull.Value);
                        command.Parameters.AddWithValue("@result", input.Result);
                        command.Parameters.AddWithValue("@auditStoreId", auditStoreId);
                        command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                        // The finally block closes the reader on normal completion and also when
                        // the caller stops enumerating early and the iterator is disposed.
                        SqlDataReader reader = command.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumMap, reader);
                            }
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Carries the filter arguments for Execute. Result uses -1 for no success filter, and
        /// AuditDatabaseId both drives the audit store lookup and is passed to the procedure
        /// unchanged.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string RunAsUser;
            public string TimeSql;
            public string FileAql;
            public string AccessTypeAql;
            public int Result;
            public int AuditDatabaseId;

            public Input(string user, string machine, string runAsUser, string timeSql, string fileAql, string accessTypeAql, int result, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                RunAsUser = runAsUser;
                TimeSql = timeSql;
                FileAql = fileAql;
                AccessTypeAql = accessTypeAql;
                Result = result;
                AuditDatabaseId = auditDatabaseId;
            }
        }
    }

}
