/*
 * Produces a report of the distinct user names or machine names found in file-monitoring syscall
 * records, either as a SQL CLR stored procedure or through a client-side wrapper that calls it.
 * The stored procedure checks the client version and audit rights, builds a WHERE clause from the
 * search strings, runs a SELECT DISTINCT against the audit store database, and streams each row
 * back through the SqlContext pipe in a one-column record. Execute first resolves the audit
 * database and its store through two lookup procedures, then calls the procedure by name and maps
 * reader ordinals to columns. GetColumns is the shared source for the column choice in both paths,
 * so the streamed schema and the client's ordinal map agree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Selectors;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Fields;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByFileMonitorReportQuery
    {
        #region Helper function

        /// <summary>
        /// Only the exact, case-sensitive string "User" selects the user name column; anything
        /// else, including "user", "Machine" or null, selects the machine name column. The array
        /// always has one element.
        /// </summary>
        static Enum[] GetColumns(string groupBy)
        {
            Enum[] columns;

            if (groupBy == "User")
            {
                columns = new Enum[]
                {
                    SyscallFilemon.UserName
                };
            }
            else
            {
                columns = new Enum[]
                {
                    SyscallFilemon.MachineName
                };
            }

            return columns;
        }

        #endregion

        #region Stored procedure
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupByFileMonitorReportQuery")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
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
            // The version check runs before any rights lookup or query building.
            StoredProcedureHelper.CheckVersion(clientVersion);

            AccessRight accessRight = new AccessRight("context connection=true");
            // A caller without audit rights gets a severity-16 RAISERROR sent through the pipe,
            // with the AccessDeniedException value passed as the error state.
            if (!accessRight.CanPerformAudit)
            {
                byte severity = (byte)SysMessageSeverity.AccessDeniedException;
                string raiseErrorSql = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", severity);
                using (SqlCommand cmd = SqlHelper.CreateCommand(raiseErrorSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            // Filter out the audit trails user doesn't have read right on
            string auditTrailFilterPredicates = accessRight.GetAuditTrailsWhereClause(
               auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);

            // Build parameters and where clause
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Each call appends its own named parameters to the shared list through ref, and that
            // list is later attached to the command. Every placeholder in these conditions
            // therefore has to come from this same list.
            string userCondition = SearchHelper.BuildSearchConditionSql(
                SyscallFilemon.UserName, user, "username", ref parameters, true);
            string machineCondition = SearchHelper.BuildSearchConditionSql(
                SyscallFilemon.MachineName, machine, "machine", ref parameters, true);
            string runAsCondition = SearchHelper.BuildSearchConditionSql(
                SyscallFilemon.EffectiveUserId, runAsUser, "runAsUser", ref parameters, true);

            // The time condition takes no parameters, so it is built directly from timeSql.
            string timeCondition = SearchHelper.BuildTimeSearchConiditionSql(SyscallFilemon.CapturedTime, timeSql, false);

            // The file-name and access-type searches are translated from AQL by their predicate
            // factories, and neither adds entries to the parameter list.
            string fileSearch = SearchHelper.BuildSearchSql(
                fileAql,
                "filename",
                new PredicateFactory[] { new UnixSyscallFileNamePredicateFactory() });

            string accessTypeSearch = SearchHelper.BuildSearchSql(
                accessTypeAql,
                "accesstype",
                new PredicateFactory[] { new UnixSyscallFileAccessTypePredicateFactory() });

            // Only the grouping column is selected with DISTINCT, so each user or machine appears
            // once. The left outer joins on SessionId keep every syscall row even when a joined
            // table has no match. A session with several rows in a joined table multiplies rows,
            // and DISTINCT collapses those. When result equals Both, an empty fragment is added;
            // otherwise the value is written inline, so result 1 appends "AND Succeeded = 1".
            string strSql =
                SqlHelper.Build("(SELECT", "DISTINCT",
                    groupBy == "User" ? SqlHelper.Build(SyscallFilemon.UserName) : SqlHelper.Build(SyscallFilemon.MachineName),
                    "FROM", typeof(SyscallFilemon),
                        "LEFT OUTER JOIN", typeof(SessionReviewer),
                            "ON", SyscallFilemon.SessionId, "=", SessionReviewer.SessionId,
                        "LEFT OUTER JOIN", typeof(Session),
                            "ON", SyscallFilemon.SessionId, "=", Session.SessionId,
                        "LEFT OUTER JOIN", typeof(Status),
                            "ON", SyscallFilemon.SessionId, "=", Status.SessionId,
                        "LEFT OUTER JOIN", typeof(Command),
                            "ON", SyscallFilemon.SessionId, "=", Command.SessionId,
                    "WHERE", auditTrailFilterPredicates, userCondition, machineCondition, runAsCondition, timeCondition, fileSearch, accessTypeSearch,
                    result == (int)SearchSqlHelper.ResultFilterType.Both
                        ? SqlHelper.Build(String.Empty)
                        : SqlHelper.Build("AND", SyscallFilemon.Succeeded, "=", result),
                    ")"
               );

            // Both variables live outside the try so that finally can close the connection and
            // decide whether to end the result set.
            SqlConnection conn = null;
            bool isPipeBroken = false;

            // The record is built once and reused for every row. Its metadata is also the schema
            // passed to SendResultsStart.
            var record = CreateDataRecord(groupBy);

            try
            {
                // The query runs on the audit store database found by auditDatabaseId, not on the
                // context connection used for the rights check.
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // The result set is started before the command runs, so a query that returns no
                // rows still yields an empty result set with its column.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    cmd.Parameters.AddRange(parameters.ToArray());

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        try
                        {
                            // Each row overwrites the same record, which is sent before the next
                            // Read.
                            while (reader.Read())
                            {
                                PublishDataRecord(reader, record, conn);
                                SqlContext.Pipe.SendResultsRow(record);
                            }
                        }
                        catch(Exception)
                        {
                             // Cancelling before the reader is disposed stops the server from
                             // sending the remaining rows. The exception is then rethrown to the
                             // outer handlers.
                             cmd.Cancel();
                             throw;
                        }
                    }
                }
            }
            catch (SqlException exception)
            {
                // Once a result set is open, the SqlException is rethrown and flagged so that
                // finally skips SendResultsEnd. Before that point, for example when Open fails, it
                // is turned into an embedded error formatted as "number - message".
                if (SqlContext.Pipe.IsSendingResults)
                {
                    isPipeBroken = true;
                    throw;
                }

                StoredProcedureHelper.RaiseError(
                    ErrorState.EmbeddedError,
                    string.Format("{0} - {1}", exception.Number, exception.Message));
            }
            catch (Exception)
            {
                // Any other exception also marks the pipe as broken, so finally does not try to
                // end the result set.
                isPipeBroken = true;
                throw;
            }
            finally
            {
                // conn stays null if the connection string lookup or the constructor threw.
                if (conn != null)
                {
                    conn.Close();
                }

                // The result set is ended only when it was started and no error abandoned it.
                if (SqlContext.Pipe.IsSendingResults && !(isPipeBroken))
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        #endregion

        #region Create data record

        /// <summary>
        /// Builds the metadata by reading the ColumnAttribute on each column's enum field through
        /// reflection, using SqlHelper.Build's trimmed text as the column name. Columns without the
        /// attribute, and Decimal columns without MaxLength, are left out of the record.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> md = new List<SqlMetaData>();
            Enum[] columns = GetColumns(groupBy);

            foreach (Enum column in columns)
            {
                // The enum value's declaring field is looked up by the value's name, which is
                // where the attribute sits.
                FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute columnAttr =
                    Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;

                if (columnAttr != null)
                {
                    // For Decimal, MaxLength is used as the precision with a scale of 0, so
                    // MaxLength 18 gives decimal(18,0).
                    if (columnAttr.Type == SqlDbType.Decimal)
                    {
                        if (columnAttr.MaxLength != null)
                        {
                            md.Add(new SqlMetaData(
                            SqlHelper.Build(column).Trim(),
                            columnAttr.Type,
                            (byte)columnAttr.MaxLength.Value,
                            (byte)0));
                        }
                    }
                    else
                    {
                        // For other types, MaxLength becomes the maximum length when set; without
                        // it, the type-only constructor is used.
                        md.Add(columnAttr.MaxLength != null
                            ? new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type, (Int64)columnAttr.MaxLength.Value)
                            : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type));
                    }
                }
            }

            return new SqlDataRecord(md.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount reader columns by ordinal, so the SELECT list has to follow
        /// the same column order as GetColumns.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);
            object[] recordValues = new object[numRecordField];

            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                recordValues[iRecord] = reader[iRecord];
                // A SQL NULL arrives as DBNull.Value, which is an object, so GetType still works
                // here.
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", iRecord, recordValues[iRecord], recordValues[iRecord].GetType());
            }

            record.SetValues(recordValues);
        }

        #endregion

        #region OO Interface

        /// <summary>
        /// Holds the caller's search arguments. The audit store id is not part of it, because
        /// Execute derives that id from AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string RunAsUser;
            public string TimeSql;
            public string FileAql;
            public string AccessTypeAql;
            /// <summary>
            /// Compared with ResultFilterType.Both; any other value filters on Succeeded.
            /// </summary>
            public int Result;
            /// <summary>
            /// "User" groups by user name, and any other value groups by machine name.
            /// </summary>
            public string GroupBy;
            public int AuditDatabaseId;

            /// <summary>
            /// Initializes a new instance of the Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.GroupByFileMonitorReportQuery struct.
            /// </summary>
            /// <param name="user">This user property is actually a search string for use with SearchSql.</param>
            public Input(
                string user,
                string machine,
                string runAsUser,
                string timeSql,
                string fileAql,
                string accessTypeAql,
                int result,
                string groupBy,
                int auditDatabaseId)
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
        /// Execute is an iterator, so the lookups and the query run only when enumeration begins,
        /// and a failed lookup throws on the first MoveNext. The connection stays open while the
        /// caller enumerates and is disposed when enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, GroupByFileMonitorReportQuery.Input input)
        {
            int auditDatabaseId = input.AuditDatabaseId;

            var ordinalToColumnMap = GetOrdinalToColumnMap(input.GroupBy);

            AuditStoreDatabaseGetByIdV1.Output auditDatabaseOutput =
            StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.
            ExecuteNonQuery(
                connectionString,
                new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

            // A count of zero or less means no audit database row exists for that id.
            if (auditDatabaseOutput.Count <= 0)
            {
                string message = String.Format(
                    "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                    auditDatabaseId);
                throw new Exception(message);
            }

            AuditStoreGetByIdV3.Output auditStoreOutput =
            StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.
            ExecuteNonQuery(
                connectionString,
                new AuditStoreGetByIdV3.Input(auditDatabaseOutput.AuditStoreId));

            // The store lookup acts as an existence check; its output is used only for this count.
            if (auditStoreOutput.Count <= 0)
            {
                String message = String.Format(
                    "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                    auditDatabaseOutput.AuditStoreId);
                throw new Exception(message);
            }

            // The store id passed on comes from the audit database lookup, the same id that was
            // just validated.
            int auditStoreId = auditDatabaseOutput.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand cmd = SqlHelper.CreateCommand(connection, "GroupByFileMonitorReportQuery", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // These parameter names must match the stored procedure's parameter names.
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
                            // Each row is converted with the ordinal map, so reader column 0
                            // becomes the grouping column.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each position to the column at that position, so groupBy "User" gives {0:
        /// UserName}.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            var result = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns(groupBy);

            int columnsLength = columns.Length;
            for (int i = 0; i < columnsLength; ++i)
            {
                result[i] = columns[i];
            }

            return result;
        }
        #endregion
    }
}
