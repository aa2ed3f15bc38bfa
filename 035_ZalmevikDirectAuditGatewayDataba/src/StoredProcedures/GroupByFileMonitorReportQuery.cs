/*
 * Produces a grouped file-monitor report from audit data. A SQL CLR stored procedure first checks
 * the client version and the caller's audit permission, then builds a SELECT DISTINCT over
 * SyscallFilemon joined to several session tables, filtered by the caller's search terms and by
 * the audit trails they may read. It runs this against the audit store database and streams each
 * row back through the SQL pipe. The groupBy argument picks user name or machine name as the
 * reported column. GetColumns is the shared source for the result-set metadata and the client-side
 * ordinal map. Execute is the client side: it resolves the audit store for a database id, calls
 * the procedure by name and yields each row as a QueryRun.Output.
 */
using System;
using System.Collections.Generic;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data;
using System.Linq;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByFileMonitorReportQuery
    {
        /// <summary>
        /// Mapping groupBy argument to a list of columns
        /// </summary>
        static Enum[] GetColumns(string groupBy)
        {
            // Only the exact, case-sensitive string "User" selects user name; anything else,
            // including "user" or null, falls back to machine name, and the SELECT in
            // StoredProcedure applies the same test so the metadata and the selected column agree.
            return groupBy == "User"
                       ? new Enum[] { Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.UserName }
                       : new Enum[] { Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.MachineName };
        }

        /// <summary>
        /// Input data structure
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Input data structure
            /// </summary>
            public string User;

            /// <summary>
            /// Input data structure
            /// </summary>
            public string Machine;

            /// <summary>
            /// Input data structure
            /// </summary>
            public string RunAsUser;

            /// <summary>
            /// Input data structure
            /// </summary>
            public string TimeSql;

            /// <summary>
            /// Input data structure
            /// </summary>
            public string FileAql;

            /// <summary>
            /// Input data structure
            /// </summary>
            public string AccessTypeAql;

            /// <summary>
            /// Input data structure
            /// </summary>
            public int Result;

            /// <summary>
            /// Input data structure
            /// </summary>
            public string GroupBy;

            /// <summary>
            /// Constructor
            /// </summary>
            public Input(string user, string machine, string runAsUser, string timeSql, string fileAql, string accessTypeAql, int result, string groupBy, int auditDatabaseId)
            {
                // A struct constructor must assign every field before it returns, so
                // AuditDatabaseId is set here even though it is declared below the constructor.
                User = user;
                Machine = machine;
                RunAsUser = runAsUser;
                TimeSql = timeSql;
                FileAql = fileAql;
                AccessTypeAql = accessTypeAql;
                Result = result;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }

            public int AuditDatabaseId;
        };

        /// <summary>
        /// Query
        /// </summary>
        [SqlProcedure(Name = "GroupByFileMonitorReportQuery")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(
            string clientVersion, 
            string user,
            string machine,
            string runAsUser,
            string timeSql,
            string fileAql,
            string accessTypeAql,
            int result,
            string groupBy,
            int auditStoreId,
            int auditDatabaseId)
        {            
            // Runs before the permission check and before any query work.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // The permission check runs over the in-process context connection, so it sees the
            // calling session.
            var accessRight = new AccessRight("context connection=true");
            if (!accessRight.CanPerformAudit)
            {
                // On denial the error is sent as a RAISERROR batch with severity 16 and state 127,
                // and the procedure returns without opening a result set.
                const byte state = 127;
                var raiseErrorSql = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", state);
                using (var cmd = SqlHelper.CreateCommand(raiseErrorSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            // Restricts rows to audit trails of type UnixAudit in this database that the caller
            // may read; it follows WHERE directly, and the later clauses are concatenated after
            // it.
            var auditTrailWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);

            // The helpers add their SqlParameter objects to this shared list through ref, and the
            // list is attached to the command just before it runs so the placeholders in the user,
            // machine and run-as clauses bind.
            var @params = new List<SqlParameter>();
            var userWhereClause = SearchHelper.BuildSearchConditionSql(Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.UserName, user, "username", ref @params, true);
            var machineWhereClause = SearchHelper.BuildSearchConditionSql(Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.MachineName, machine, "machine", ref @params, true);
            var runAsUserWhereClause = SearchHelper.BuildSearchConditionSql(Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.EffectiveUserId, runAsUser, "runAsUser", ref @params, true);
            // The time, file name and access type clauses are built from the raw timeSql and AQL
            // text and add nothing to @params; file name and access type are parsed through their
            // predicate factories.
            var timeWhereClause = SearchHelper.BuildTimeSearchConiditionSql(Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.CapturedTime, timeSql, false);
            var fileNameWhereClause = SearchHelper.BuildSearchSql(fileAql, "filename", new UnixSyscallFileNamePredicateFactory());
            var accessTypeWhereClause = SearchHelper.BuildSearchSql(accessTypeAql, "accesstype", new UnixSyscallFileAccessTypePredicateFactory());
            

            // Every join is a LEFT OUTER JOIN on SessionId and can repeat a file-monitor row
            // several times, so DISTINCT reduces the output to one row per user or machine value.
            // A result of -1 adds no success filter, while any other value, such as 0 or 1,
            // appends AND Succeeded = result.
            var sql = SqlHelper.Build(
               "(SELECT",
               "DISTINCT",
                groupBy == "User" ? 
                    SqlHelper.Build(Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.UserName) :
                    SqlHelper.Build(Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.MachineName),
               "FROM", typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon),
               "LEFT OUTER JOIN", typeof(SessionReviewer), "ON", Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.SessionId, "=", SessionReviewer.SessionId,
               "LEFT OUTER JOIN", typeof(Session), "ON", Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.SessionId, "=", GatewayDatabase.Tables.Session.SessionId,
               "LEFT OUTER JOIN", typeof(Status), "ON", Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.SessionId, "=", GatewayDatabase.Tables.Status.SessionId,
               "LEFT OUTER JOIN", typeof(GatewayDatabase.Tables.Command), "ON", Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.SessionId, "=", GatewayDatabase.Tables.Command.SessionId,
               "WHERE",
               auditTrailWhereClause,
               userWhereClause,
               machineWhereClause,
               runAsUserWhereClause,
               timeWhereClause,
               fileNameWhereClause,
               accessTypeWhereClause,
               result == -1 ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallFilemon.Succeeded, "=", result),
               ")"
            );


            // Declared outside the try so the finally block can close it.
            SqlConnection connection = null;

            // Set whenever an exception is rethrown, so the finally block does not end a result
            // stream that failed partway through.
            bool abortOutputStream = false;

            // The record's metadata defines the result-set schema for SendResultsStart, and the
            // same instance is refilled for every row.
            var record = CreateDataRecord(groupBy);

            try
            {
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();
                SqlTrace.Trace(connection, "strSql = {0}", sql);

                // The result set is started before the query executes, so a query that matches
                // nothing still returns an empty set with its column header; this is also why the
                // handlers check IsSendingResults.
                SqlContext.Pipe.SendResultsStart(record);

                using (var cmd = SqlHelper.CreateCommand(connection, sql))
                {
                    cmd.Parameters.AddRange(@params.ToArray());
                    var reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record, connection);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch(Exception)
                    {
                        // Cancelling before the reader is closed stops the server from producing
                        // rows that Close would otherwise have to drain.
                        cmd.Cancel();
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
                // Once results are streaming, the error is rethrown and the stream is left
                // unended. Before that point it is reported through RaiseError instead, formatted
                // as "number - message", so error 1205 with its text becomes "1205 - " followed by
                // that text.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    abortOutputStream = true;
                    throw;
                }
                StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
            }
            catch(Exception )
            {
                // Any other failure always aborts the stream and propagates.
                abortOutputStream = true;
                throw;
            }
            finally
            {
                // The connection is null if building it from the looked-up connection string
                // failed.
                if (connection != null)
                {
                    connection.Close();
                }
                // SendResultsEnd is called only for a stream that was started and not aborted.
                if (SqlContext.Pipe.IsSendingResults && !abortOutputStream)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Builds the metadata by reflecting over each column enum's ColumnAttribute and names each
        /// field with the trimmed SqlHelper text of the enum. For decimals, MaxLength is the
        /// precision with scale 0, so 18 gives decimal(18,0), and a decimal without MaxLength is
        /// skipped. For other types, MaxLength is the maximum length when present. A column without
        /// the attribute adds no field.
        /// </summary>
        static SqlDataRecord CreateDataRecord(string groupBy)
        {
            var metadata = new List<SqlMetaData>();

            var columns = GetColumns(groupBy);

            foreach (var col in columns)
            {
                // An enum value's member is found by its name through reflection, which is where
                // ColumnAttribute is declared.
                var fieldInfo = col.GetType().GetField(col.ToString());
                var column = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (column != null)
                {
                    if (column.Type == SqlDbType.Decimal)
                    {
                        if (column.MaxLength != null)
                        {
                            metadata.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), column.Type, (byte)column.MaxLength.Value, 0));
                        }
                    }
                    else
                    {
                        metadata.Add(column.MaxLength != null
                                     ? new SqlMetaData(SqlHelper.Build(col).Trim(), column.Type, column.MaxLength.Value)
                                     : new SqlMetaData(SqlHelper.Build(col).Trim(), column.Type));
                    }
                }
            }

            return new SqlDataRecord(metadata.ToArray());
        }

        /// <summary>
        /// Copies the reader's first FieldCount columns by ordinal, so the SELECT column order must
        /// match the metadata order. A NULL arrives as DBNull.Value, so the GetType call in the
        /// trace has an object to act on.
        /// </summary>
        static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            var numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);
            var fieldValue = new object[numRecordField];
            for (var iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                fieldValue[iRecord] = reader[iRecord];
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", iRecord, fieldValue[iRecord], fieldValue[iRecord].GetType());
            }

            // Overwrites every field of the shared record before it is sent.
            record.SetValues(fieldValue);
        }

        /// <summary>
        /// Maps ordinals 0..n-1 to the column enums in the same order CreateDataRecord declared
        /// them; for example, groupBy "User" gives {0: UserName}.
        /// </summary>
        static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            var result = new Dictionary<int, Enum>();
            var columns = GetColumns(groupBy);

            var count = columns.Length;
            for (var i = 0; i < count; i++)
            {
                result[i] = columns[i];
            }

            return result;
        }

        /// <summary>
        /// Because this is an iterator, no lookup or query runs until enumeration starts, so the
        /// exceptions below surface on the first MoveNext rather than at the call.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // Placeholder that is replaced once the database lookup succeeds.
            var auditStoreId = -1;
            var auditDatabaseId = input.AuditDatabaseId;
            var ordinalToColumnMap = GetOrdinalToColumnMap(input.GroupBy);

            var rAuditStoreDatabase =
                StoredProcedure<AuditStoreDatabaseGetByIdV1,
                                AuditStoreDatabaseGetByIdV1.Input,
                                AuditStoreDatabaseGetByIdV1.Output,
                                AuditStoreDatabaseGetByIdV1.Variables>
                                .ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // A count of zero means no audit store database has this id.
            if (rAuditStoreDatabase.Count <= 0)
            {
                var msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }

            // This lookup only confirms that the owning audit store exists; its result is not
            // otherwise used.
            var rAuditStoreInfo = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(rAuditStoreDatabase.AuditStoreId));
            if (rAuditStoreInfo.Count <= 0)
            {
                var msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", rAuditStoreDatabase.AuditStoreId);
                throw new Exception(msg);
            }

            auditStoreId = rAuditStoreDatabase.AuditStoreId;

            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();

                // The connection, command and reader stay open while the caller enumerates, and
                // they are closed when enumeration finishes or the enumerator is disposed.
                using (var cmd = SqlHelper.CreateCommand(conn, "GroupByFileMonitorReportQuery", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@user", input.User);
                    cmd.Parameters.AddWithValue("@machine", input.Machine);
                    cmd.Parameters.AddWithValue("@runAsUser", input.RunAsUser);
                    cmd.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    cmd.Parameters.AddWithValue("@fileAql", input.FileAql);
                    cmd.Parameters.AddWithValue("@accessTypeAql", input.AccessTypeAql);
                    cmd.Parameters.AddWithValue("@result", input.Result);
                    cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
                    cmd.Parameters.AddWithValue("@auditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    var reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Each returned row is one distinct user or machine value, converted
                            // through the ordinal map.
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
