/*
 * Produces the distinct list of user names or machine names that have audit activity, depending on
 * the group-by value. On the server side, the CLR stored procedure checks the client version and
 * audit rights. It then builds a UNION query over Windows wash events and Unix commands, runs it
 * on the audit store database's own connection, and streams each row back through the SQL pipe. On
 * the client side, Execute looks up the audit store database and its owning store, calls that
 * procedure by name, and yields each row as a QueryRun.Output. GetColumns fixes the single result
 * column, and both the server record layout and the client ordinal map are built from it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByUserActivityReportQuery
    {
        /// <summary>
        /// Only the exact, case-sensitive string "User" selects the user-name column; any other
        /// value, including null, falls back to the machine-name column.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            if (groupBy == "User")
            {
                return new Enum[] { Session.UserName };
            }
            else
            {
                return new Enum[] { Session.MachineName };
            }
        }

        [SqlProcedure(Name = "GroupByUserActivityReportQuery")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string timeSqlWashEvent, string timeSqlCommand, string groupBy, int auditStoreId, int auditDatabaseId)
        {
            // The client version is checked before any access or query work is done.
            StoredProcedureHelper.CheckVersion(clientVersion);

            AccessRight accessRight = new AccessRight("context connection=true");
            if (!accessRight.CanPerformAudit)
            {
                // The denial is reported through the pipe as a severity 16 RAISERROR carrying 127
                // as its state.
                string errMsg = "Access Denied";
                int errCode = 127;
                string cmdText = String.Format("RAISERROR('{0}',16,{1})", errMsg, errCode);
                using (SqlCommand cmd = SqlHelper.CreateCommand(cmdText))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            //如果有windows审计权限的话，过滤出有windows审计权限的项
            string winQueryClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), false);

            //如果有unix审计权限的话，过滤出有unix审计权限的项
            string unixQueryClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);

            // BuildSearchConditionSql appends its parameters to this list through ref, and the
            // same list is attached to the command before execution, so the placeholders in the
            // condition strings resolve.
            List<SqlParameter> @params = new List<SqlParameter>();
            string condStringUser = SearchHelper.BuildSearchConditionSql(Session.UserName, user, "username", ref @params, true);
            string condStringMachine = SearchHelper.BuildSearchConditionSql(Session.MachineName, machine, "machine", ref @params, true);

            //组装Event中的搜索条件
            string condStringCommandTime = SearchHelper.BuildTimeSearchConiditionSql(Command.Time, timeSqlCommand, false);
            // The two time conditions use different source columns and flags because each half of
            // the UNION filters a different table.
            string condStringWashEventTime = SearchHelper.BuildTimeSearchConiditionSql(WashEvent.SystemTime, timeSqlWashEvent, true);

            // UNION removes duplicates across the two halves, so a name seen in both Windows
            // events and Unix commands is returned once. The selected column must match
            // GetColumns, because the result record and the reader are read by the same ordinal,
            // 0.
            string query = SqlHelper.Build(
                "(SELECT", "DISTINCT", (groupBy == "User" ? SqlHelper.Build(Session.UserName) : SqlHelper.Build(Session.MachineName)),
                "FROM", typeof(WashEvent), "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", WashEvent.SessionId,
                "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId", "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                "WHERE", winQueryClause, "AND", WashEvent.Event, "IN (1, 3, 4, 12)",
                " AND Session.IsDuplicated = 0 ", condStringUser, condStringMachine, condStringWashEventTime,
                ")",
                "UNION",
                "(SELECT", "DISTINCT", (groupBy == "User" ? SqlHelper.Build(Session.UserName) : SqlHelper.Build(Session.MachineName)),
                "FROM", typeof(Command), "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", Command.SessionId,
                "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId", "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                "WHERE", unixQueryClause,
                " AND Session.IsDuplicated = 0 ", condStringUser, condStringMachine, condStringCommandTime, ")");

            SqlConnection conn = null;
            bool isError = false;
            // The record's metadata is fixed here, and the same instance is refilled for every row
            // sent.
            SqlDataRecord record = CreateDataRecord(groupBy);

            try
            {
                // The query runs on a separate connection to the audit store database, not on the
                // context connection.
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();
                SqlTrace.Trace(conn, "strSql = {0}", query);

                // Results are started after the connection opens, so a SqlException raised before
                // this point is reported through RaiseError instead of being rethrown.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, query))
                {
                    cmd.Parameters.AddRange(@params.ToArray());

                    SqlDataReader reader = cmd.ExecuteReader();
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
                        // Cancelling before the reader closes in the finally block stops the
                        // server from sending the remaining rows, which Close would otherwise
                        // consume.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException sqlErr)
            {
                // Once results have started, the error is rethrown and isError is set, so the
                // finally block does not send SendResultsEnd for a broken result set.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    isError = true;
                    throw;
                }
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", sqlErr.Number, sqlErr.Message));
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

                // SendResultsEnd is sent only when a result set was started and no exception ended
                // it.
                if (SqlContext.Pipe.IsSendingResults && !isError)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Builds and executes a RAISERROR with severity 16, using the ErrorState value cast to a
        /// byte as the state.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string errCode = ((byte)error).ToString();
            // Doubling single quotes keeps the message a valid T-SQL literal; for example, can't
            // becomes 'can''t'.
            string msgInQuotes = string.Format("'{0}'", msg.Replace("'", "''"));

            string sql = SqlHelper.Build("RAISERROR (", msgInQuotes, ",16,", errCode, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Reads each column's ColumnAttribute by reflection on its enum field to build the
        /// metadata. Columns without the attribute are skipped, and a Decimal column without
        /// MaxLength is skipped too.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> listMetaData = new List<SqlMetaData>();

            Enum[] columns = GetColumns(groupBy);

            foreach (Enum col in columns)
            {
                FieldInfo fieldInfo = col.GetType().GetField(col.ToString());
                ColumnAttribute attr = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attr != null)
                {
                    if (attr.Type == SqlDbType.Decimal)
                    {
                        if (attr.MaxLength != null)
                        {
                            // For Decimal, MaxLength is used as the precision, with a scale of 0.
                            listMetaData.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), attr.Type, (byte)attr.MaxLength, 0));
                        }
                    }
                    else
                    {
                        if (attr.MaxLength != null)
                        {
                            // For other types, MaxLength becomes the max length; for example, 255
                            // gives a 255-length column of attr.Type.
                            listMetaData.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), attr.Type, (long)attr.MaxLength.Value));
                        }
                        else
                        {
                            listMetaData.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), attr.Type));
                        }
                    }
                }
            }

            SqlDataRecord record = new SqlDataRecord(listMetaData.ToArray());

            return record;
        }

        /// <summary>
        /// Copies the first FieldCount reader values by ordinal into the reused record and traces
        /// each value and its runtime type. This relies on the query's column order matching the
        /// record's metadata.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);
            object[] values = new object[numRecordField];
            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                values[iRecord] = reader[iRecord];
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", iRecord, values[iRecord], values[iRecord].GetType());
            }
            record.SetValues(values);
        }

        /// <summary>
        /// Maps each result ordinal to its column enum in GetColumns order; for example, "User"
        /// gives {0: Session.UserName}.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns(groupBy);
            for (int ordinal = 0, count = columns.Length; ordinal < count; ordinal++)
            {
                map[ordinal] = columns[ordinal];
            }
            return map;
        }

        /// <summary>
        /// Carries the client-side arguments for Execute. The connection string is passed
        /// separately, and the client version is not part of the struct.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSqlWashEvent;
            public string TimeSqlCommand;
            public string GroupBy;
            public int AuditDatabaseId;

            public Input(string user, string machine, string timeSqlWashEvent, string timeSqlCommand, string groupBy, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSqlWashEvent = timeSqlWashEvent;
                TimeSqlCommand = timeSqlCommand;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Works as a lazy iterator. Neither the lookups nor the connection run until enumeration
        /// begins, and the connection is disposed when enumeration finishes or the enumerator is
        /// disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, GroupByUserActivityReportQuery.Input input)
        {
            int auditStoreId = input.AuditDatabaseId;

            //get auditstore database information
            AuditStoreDatabaseGetByIdV1.Output metaDatabase = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditStoreId));
            // A count of zero or less means the id was not found, and enumeration fails with an
            // exception before any procedure call.
            if (metaDatabase.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditStoreId);
                throw new Exception(msg);
            }

            //get auditstore information
            AuditStoreGetByIdV3.Output metaStore = AuditStoreGetByIdV3.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(metaDatabase.AuditStoreId));
            if (metaStore.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", metaDatabase.AuditStoreId);
                throw new Exception(msg);
            }

            auditStoreId = metaDatabase.AuditStoreId;

            Dictionary<int, Enum> map = GetOrdinalToColumnMap(input.GroupBy);
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(conn, "GroupByUserActivityReportQuery", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                    command.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    // Each row is converted through the ordinal map built from the same group-by
                    // value the procedure receives, so map keys line up with the returned column.
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            yield return QueryRun.Output.CreateFromQueryRunResult2(map, dr);
                        }
                        dr.Close();
                    }
                }
            }
        }
    }
}
