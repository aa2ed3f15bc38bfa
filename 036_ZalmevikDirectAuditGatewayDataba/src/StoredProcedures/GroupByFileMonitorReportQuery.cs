/*
 * Implements a SQL CLR stored procedure that returns the distinct user names, or the distinct
 * machine names, of file-monitor syscall rows, plus a client-side Execute that calls it. The
 * procedure checks the client version and the caller's audit right, builds a WHERE clause from
 * readable audit trails and the search inputs, then runs the query on the audit store database. It
 * streams each row back through SqlContext.Pipe using a record shaped by CreateDataRecord.
 * GetColumns is the single source of the output column for both the server record and the client's
 * ordinal map, so both sides agree on ordinal 0. Execute resolves the audit store of the requested
 * database and then yields rows lazily as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Microsoft.SqlServer.Server;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Groups file-monitor results by one column, chosen by the groupBy string, and exposes both
    /// the server-side procedure body and the client-side call.
    /// </summary>
    [ContainsStoredProcedure]
    public class GroupByFileMonitorReportQuery
    {
        /// <summary>
        /// Client-side arguments for Execute; the fields mirror the stored procedure parameters
        /// except the audit store id, which Execute looks up itself.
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
            public string GroupBy;
            public int AuditDatabaseId;
            public Input(string user, string machine, string runAsUser, string timeSql, string fileAql, string accessTypeAql, int result, string groupBy, int auditDatabaseId)
            {
                this.User = user;
                this.Machine = machine;
                this.RunAsUser = runAsUser;
                this.TimeSql = timeSql;
                this.FileAql = fileAql;
                this.AccessTypeAql = accessTypeAql;
                this.Result = result;
                this.GroupBy = groupBy;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Returns a one-element column list: exactly "User" (case-sensitive) gives the user-name
        /// column; any other value, including null or "Machine", gives the machine-name column.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            if (groupBy == "User")
            {
                return new Enum[] { SyscallFilemon.UserName };
            }
            else
            {
                return new Enum[] { SyscallFilemon.MachineName };
            }
        }

        /// <summary>
        /// Stored procedure body of GroupByFileMonitorReportQuery.
        /// </summary>
        [SqlProcedure(Name = "GroupByFileMonitorReportQuery")]
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, //stored procedure signature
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
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Built on the context connection, so permissions are evaluated for the session that
            // invoked the procedure.
            AccessRight right = new AccessRight("context connection=true");
            if (!right.CanPerformAudit)
            {
                // On denial the procedure raises severity 16 with state 127 and returns without
                // starting any result set.
                const byte accessDeinedErrorCode = 127; /* Access Denied */
                string errorMsg = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", accessDeinedErrorCode);
                using (SqlCommand cmdAccess = SqlHelper.CreateCommand(errorMsg))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmdAccess); //The caller doesn't have the permission. 
                }
                return;
            }

            // Restricts rows to audit trails of this audit database that the caller may read; the
            // search conditions below are appended after it.
            string clause = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);

            // Shared list that each BuildSearchConditionSql call appends to through ref; the
            // collected parameters are attached to the query command later.
            List<SqlParameter> filterParams = new List<SqlParameter>();
            string whereUserName = SearchHelper.BuildSearchConditionSql(SyscallFilemon.UserName, user, "username", ref filterParams, true);
            string whereMachineName = SearchHelper.BuildSearchConditionSql(SyscallFilemon.MachineName, machine, "machine", ref filterParams, true);
            string whereRunAsUser = SearchHelper.BuildSearchConditionSql(SyscallFilemon.EffectiveUserId, runAsUser, "runAsUser", ref filterParams, true);
            // The time condition and the two search expressions below receive no parameter list,
            // so they add nothing to filterParams.
            string whereTime = SearchHelper.BuildTimeSearchConiditionSql(SyscallFilemon.CapturedTime, timeSql, false);
            string whereFileNameAql = SearchHelper.BuildSearchSql(fileAql, "filename", new PredicateFactory[] { new UnixSyscallFileNamePredicateFactory() });
            string whereFileAccessTypeAql = SearchHelper.BuildSearchSql(accessTypeAql, "accesstype", new PredicateFactory[] { new UnixSyscallFileAccessTypePredicateFactory() });

            // The group column here must match the one GetColumns picks, because PublishDataRecord
            // copies reader values into the record by ordinal.
            string strSql = (string)SqlHelper.Build(
                "(SELECT",
                "DISTINCT",
                groupBy == "User" ? SqlHelper.Build(SyscallFilemon.UserName) : SqlHelper.Build(SyscallFilemon.MachineName),
                "FROM", typeof(SyscallFilemon),
                "LEFT OUTER JOIN", typeof(SessionReviewer), "ON", SyscallFilemon.SessionId, "=", SessionReviewer.SessionId,
                "LEFT OUTER JOIN", typeof(Session), "ON", SyscallFilemon.SessionId, "=", Session.SessionId,
                "LEFT OUTER JOIN", typeof(Status), "ON", SyscallFilemon.SessionId, "=", Status.SessionId,
                "LEFT OUTER JOIN", typeof(Command), "ON", SyscallFilemon.SessionId, "=", Command.SessionId,
                "WHERE", clause,
                whereUserName, whereMachineName, whereRunAsUser, whereTime, whereFileNameAql, whereFileAccessTypeAql,
                result == -1 ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", SyscallFilemon.Succeeded, "=", result),
                ")");

            // conn stays null until the audit store connection is created, so the finally block
            // closes only a connection that exists; isError tells the finally block not to end a
            // result set after a failure.
            SqlConnection conn = null;
            bool isError = false;
            SqlDataRecord record = CreateDataRecord(groupBy);
            try
            {
                // Queries run against the audit store database found by id, not against the
                // context connection used for the access check.
                conn = new SqlConnection(right.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // The result set is started before the query executes, so a later failure happens
                // while results are being sent.
                SqlContext.Pipe.SendResultsStart(record);
                
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    cmd.Parameters.AddRange(filterParams.ToArray());
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        try
                        {
                            // The same record object is reused for every row: its values are
                            // overwritten, then the current contents are sent.
                            while (reader.Read())
                            {
                                PublishDataRecord(reader, record, conn);
                                SqlContext.Pipe.SendResultsRow(record);
                            }
                        }
                        catch (Exception)
                        {
                            // Cancelling before the rethrow stops the pending command so the
                            // reader can be closed in the finally block below.
                            cmd.Cancel();
                            throw;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Once a result set has been started the error is rethrown as is; before that it
                // is reported as an embedded error formatted as "number - message", e.g. "208 -
                // Invalid object name".
                if (SqlContext.Pipe.IsSendingResults)
                {
                    isError = true;
                    throw;
                }
                else
                {
                    StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
                }
            }
            catch (Exception)
            {
                isError = true;
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
                // SendResultsEnd runs only for a result set that was started and finished without
                // error; after a rethrown failure it is skipped.
                if (SqlContext.Pipe.IsSendingResults && !isError)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Builds the result-set metadata by reading the ColumnAttribute on each enum field through
        /// reflection; the column name is the trimmed SQL text SqlHelper produces for that enum
        /// value.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metaDataList = new List<SqlMetaData>();
            Enum[] columns = GetColumns(groupBy);
            foreach (Enum e in columns)
            {
                FieldInfo info = e.GetType().GetField(e.ToString());
                // Enum values without a ColumnAttribute add no column to the record.
                if (Attribute.GetCustomAttribute(info, typeof(ColumnAttribute)) is ColumnAttribute columnAttribute)
                {
                    // A Decimal column is added only when MaxLength is set, using MaxLength as
                    // precision and scale 0; a Decimal without MaxLength is skipped.
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        // We cannot create SqlMetaData instance with none-zero scale when type is Decimal.
                        if (columnAttribute.MaxLength.HasValue)
                        {
                            metaDataList.Add(new SqlMetaData(SqlHelper.Build(e).Trim(),
                            columnAttribute.Type,
                            (byte)columnAttribute.MaxLength.Value,
                            (byte)0));
                        }
                    }
                    else
                    {
                        metaDataList.Add(columnAttribute.MaxLength.HasValue ? new SqlMetaData(SqlHelper.Build(e).Trim(),
                            columnAttribute.Type, columnAttribute.MaxLength.Value) :
                            new SqlMetaData(SqlHelper.Build(e).Trim(),
                            columnAttribute.Type));
                    }
                }
            }
            return new SqlDataRecord(metaDataList.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount reader columns into the record by ordinal and traces each
        /// value with its runtime type.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            int cnt = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", cnt);
            object[] values = new object[cnt];
            for (int iRecord = 0; iRecord < cnt; iRecord++)
            {
                values[iRecord] = reader[iRecord];
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", iRecord, values[iRecord], values[iRecord].GetType());
            }
            record.SetValues(values);
        }

        /// <summary>
        /// Maps each output ordinal to its enum column, e.g. "User" gives {0:
        /// SyscallFilemon.UserName}, so Execute can interpret reader columns.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns(groupBy);
            int numCol = columns.Length;
            for (int iCol = 0; iCol < numCol; iCol++)
            {
                map[iCol] = columns[iCol];
            }

            return map;
        }

        /// <summary>
        /// An iterator: no lookup or query runs until the caller starts enumerating, and the
        /// connection stays open until enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, GroupByFileMonitorReportQuery.Input input)
        {
            // Remains -1 only until both lookups below succeed; a failed lookup throws before it
            // is used.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;

            IDictionary<int, Enum> ordinalToColumnMap = GroupByFileMonitorReportQuery.GetOrdinalToColumnMap(input.GroupBy);

            // Get audit database information from database.
            AuditStoreDatabaseGetByIdV1.Output auditStoreDatabaseInfo = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // A count of zero means the audit database id is unknown, so the procedure is never
            // called.
            if (auditStoreDatabaseInfo.Count <= 0)
            {
                string errorMessage = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                    auditDatabaseId);
                throw new Exception(errorMessage);
            }
            // The audit store is found through the database's own AuditStoreId, so the two lookups
            // must run in this order.
            AuditStoreGetByIdV3.Output auditStoreInfo = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseInfo.AuditStoreId));
            if (auditStoreInfo.Count <= 0)
            {
                string errorMessage = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                    auditStoreDatabaseInfo.AuditStoreId);
                throw new Exception(errorMessage);
            }
            auditStoreId = auditStoreDatabaseInfo.AuditStoreId;

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // Calls the CLR procedure defined above; parameter names must match its signature,
                // e.g. @groupby binds groupBy.
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "GroupByFileMonitorReportQuery", true))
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
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is converted through the ordinal map, so the column at
                            // ordinal 0 is read as the user-name or machine-name column chosen by
                            // GroupBy.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }
        }
    }
}
