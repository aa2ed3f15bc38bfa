/*
 * A SQL CLR stored procedure and its client-side caller that list the distinct usernames or
 * machines found in audit trail events. The server side checks the client version and the caller's
 * audit rights, then builds one DISTINCT query. That query joins events to their categories and
 * event groups and keeps only trails the caller may read, plus optional user, machine, time, event
 * group and level filters. It then streams the single chosen column back through the SqlContext
 * pipe, and GetColumns and CreateDataRecord share the groupBy choice so the record schema matches
 * the selected column. Execute resolves the audit store database and its audit store on the Audit
 * Server, then calls the procedure by name and yields one QueryRun.Output per row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByLoginReportQueryV2
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [SqlProcedure(Name = "GroupByLoginReportQueryV2")]
        public static void StoredProcedure(
            string clientVersion, string user, string machine, string eventGroup, short eventLevel, string timeSql, string groupBy, int auditStoreId, int auditDatabaseId)
        {
            // The version check runs first, before any rights lookup or data access.
            StoredProcedureHelper.CheckVersion(clientVersion);

             // The context connection is the calling session's own connection, so rights are read
             // in that session.
             AccessRight accessRight = new AccessRight("context connection=true");
            // To read audit data, 
            // you must have the "Audit Manager" or "Audit Administrator" permission on 
            // the respective systems from which you want to view the data.
            // "Audit Administrator" gets permission from "Can run Auditing Tools and access all auditing data".
            if (!accessRight.CanPerformAudit
                 && !accessRight.CanManageAuditRole)
            {
                // Access denied.
                byte error = 127;

                // The error byte becomes the RAISERROR state, giving RAISERROR('Access
                // denied.',16,127); severity 16 reaches the client as an error.
                string strSql = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", error);

                using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                // No result set is started on this path, so the client gets only the error.
                return;
            }

            // Using AuditServer data

            // Build the target type part
            string winWhereSql = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string unixWhereSql = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // The parentheses keep the Windows and Unix trail conditions together, so the filters
            // added after them apply to rows from either kind of trail.
            string targetSql = "(" + winWhereSql + "OR" + unixWhereSql + ")";

            // Build the SQL search conditions
            List<SqlParameter> parameterList = new List<SqlParameter>();
            // Each helper appends its own SqlParameter to parameterList through ref, so user,
            // machine and event group values reach the query as parameters; the time condition
            // passes no list and adds none.
            string userSql = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "username", ref parameterList, true);
            string machineSql = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "machine", ref parameterList, true);
            string timestampSql = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);
            string eventGroupSql = SearchHelper.BuildMultiSearchConditionalSql(BaseAuditEventGroup.EventGroup, eventGroup, "eventgroup", ref parameterList, true);

            // The selected column follows the same rule as GetColumns: exactly "Username" selects
            // the username, and any other value, null included, selects the machine. This keeps
            // reader ordinal 0 aligned with the record's only field. An eventLevel of -1 adds no
            // level filter; an eventLevel of 3 appends "AND ( level = '3' )" with the event
            // group's level column.
            string querySql = SqlHelper.Build("SELECT DISTINCT",
                (groupBy == "Username") ? SqlHelper.Build(AuditTrailEvent.Username) : SqlHelper.Build(AuditTrailEvent.Machine), "FROM",
                typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(BaseAuditEventGroup), "ON (", BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category,
             "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")",
                "WHERE",
                targetSql,
                 userSql,
                    machineSql,
                timestampSql,
                eventGroupSql,
                (eventLevel == -1) ? string.Empty : SqlHelper.Build("AND (", BaseAuditEventGroup.Level, "=", string.Format("'{0}'", eventLevel), ")")
            );

            SqlConnection cn = null;
            // failed tells the finally block not to end a result set that an exception has broken.
            bool failed = false;
            // The record is created once and reused for every row sent.
            var record = CreateDataRecord(groupBy);
            try
            {
                // The query runs on a separate connection to the audit store database chosen by
                // auditDatabaseId, not on the context connection.
                cn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                cn.Open();

                SqlTrace.Trace(cn, "strSql = {0}", querySql);

                // SendResultsStart sends the record's schema; every later SendResultsRow must use
                // a record with that same schema.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(cn, querySql))
                {
                    cmd.Parameters.AddRange(parameterList.ToArray());

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                // To return identical data structure for SqlDataReader, it is better to use SqlDataRecord!
                                // http://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlpipe.sendresultsrow.aspx
                                PublishDataRecord(reader, record);
                                
                                SqlContext.Pipe.SendResultsRow(record);
                            }
                        }
                        catch (Exception)
                        {
                            // Cancelling before rethrowing means that disposing the reader does
                            // not have to read the rows that remain.
                            cmd.Cancel();
                            throw;
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                // Once a result set has started, a separate RAISERROR cannot be sent through the
                // pipe, so the error is rethrown as is. Before that point it becomes an error
                // message of the form "Number - Message".
                if (SqlContext.Pipe.IsSendingResults)
                {
                    failed = true;
                    throw;
                }
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}",
                    e.Number, e.Message));
            }
            catch (Exception)
            {
                // Any other exception also marks the run as failed, so the finally block leaves
                // the partial result set unended.
                failed = true;
                throw;
            }
            finally
            {
                if (cn != null) cn.Close();
                // The result set is ended only when it was started and no exception broke it.
                if (SqlContext.Pipe.IsSendingResults && !failed)
                     SqlContext.Pipe.SendResultsEnd();
            }

        }

        /// <summary>
        /// Sends msg to the client as a severity-16 error whose state is the integer value of
        /// error.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            // Return message to client using SqlContext
            // http://msdn.microsoft.com/en-us/library/85xze63k.aspx
            // http://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlcontext.pipe.aspx
            string state = ((int)error).ToString();
            // Single quotes are doubled so the message stays one T-SQL string literal; for
            // example, can't becomes 'can''t'.
            string message = string.Format("'{0}'", msg.Replace("'", "''"));

            string strSql = SqlHelper.Build("RAISERROR (", message, ",16,", state, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Builds the record schema by reading, through reflection, the ColumnAttribute on each
        /// column's enum field. The column name comes from SqlHelper.Build, trimmed. Decimal
        /// columns use MaxLength as the precision with scale 0 and are skipped when MaxLength is
        /// null. Other types use MaxLength as the length when it is set. Columns without the
        /// attribute are skipped.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> columnList = new List<SqlMetaData>();

            foreach (var column in GetColumns(groupBy))
            {
                var type = column.GetType();
                var field = type.GetField(column.ToString());
                ColumnAttribute columnAttr = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;

                if (columnAttr != null)
                {
                    if (columnAttr.Type == SqlDbType.Decimal)
                    {
                        if (columnAttr.MaxLength != null)
                            columnList.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type, (byte)columnAttr.MaxLength.Value, (byte)0));
                    }
                    else
                    {
                        columnList.Add(columnAttr.MaxLength == null ? new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type) : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type, columnAttr.MaxLength.Value));
                    }
                }
            }

            return new SqlDataRecord(columnList.ToArray());            
        }

        // Copys values from one disconnected record to another
        // So that related SqlDataReader can be closed before calling SqlDataReader.SendResultsRow()!
        // http://msdn.microsoft.com/en-us/library/gg509266.aspx    
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Only the record's field count is copied, taking reader columns from ordinal 0
            // onward.
            int fieldCount = record.FieldCount;
            var data = new object[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                data[i] = reader[i];
            }
            // SetValues replaces all fields at once, overwriting the previous row's values in the
            // reused record.
            record.SetValues(data);
        }

        private static Enum[] GetColumns(string groupBy)
        {
            // Returns a one-element array, so the result always has exactly one column.
            return groupBy == "Username" ? new Enum[] { AuditTrailEvent.Username } : new Enum[] { AuditTrailEvent.Machine };
        }

        /// <summary>
        /// Maps each result ordinal to its column enum; here that is only 0 to the username or the
        /// machine. Execute passes this map to turn reader rows into QueryRun.Output.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> ordinalToColumn = new Dictionary<int, Enum>();
            var columns = GetColumns(groupBy);
            for (int i = 0, length = columns.Length; i < length; i++)
            {
                ordinalToColumn[i] = columns[i];
            }
            return ordinalToColumn;
        }

        /// <summary>
        /// Holds the procedure arguments a caller supplies; Execute finds the audit store id itself
        /// and does not take it from here.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSql;
            public string EventGroup;
            public short EventLevel;
            public string GroupBy;
            public int AuditDatabaseId;
            public Input(string user, string machine, string eventGroup, short eventLevel, string timeSql, string groupBy, int auditDatabaseId)
            {
                this.User = user;
                this.Machine = machine;
                this.TimeSql = timeSql;
                this.EventGroup = eventGroup;
                this.EventLevel = eventLevel;
                this.GroupBy = groupBy;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }
        /// <summary>
        /// This is an iterator, so nothing runs until enumeration starts. The lookups, their
        /// exceptions and the connection all begin at the first MoveNext, and the connection stays
        /// open until enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString,
            GroupByLoginReportQueryV2.Input input)
        {
            // -1 is only an initial value, replaced once both lookups succeed.
            int auditStoreIdToUse = -1;
            int auditStoreDatabaseId = input.AuditDatabaseId;

            var ordinalToColumnMap = GetOrdinalToColumnMap(input.GroupBy);

            AuditStoreDatabaseGetByIdV1.Output auditStoreDatabaseOutput = StoredProcedure<
                AuditStoreDatabaseGetByIdV1,
                AuditStoreDatabaseGetByIdV1.Input, 
                AuditStoreDatabaseGetByIdV1.Output,
                AuditStoreDatabaseGetByIdV1.Variables
                >.ExecuteNonQuery(connectionString, 
                    new AuditStoreDatabaseGetByIdV1.Input(auditStoreDatabaseId));
            // A Count of zero or less means the audit store database id was not found, and the
            // exception names that id.
            if(auditStoreDatabaseOutput.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", 
                    auditStoreDatabaseId);
                throw new Exception(message);
            }
            // The audit store is looked up from the id returned by the first lookup, so this step
            // depends on the one before it.
            AuditStoreGetByIdV3.Output auditStoreOutput = StoredProcedure<AuditStoreGetByIdV3,
                AuditStoreGetByIdV3.Input,
                AuditStoreGetByIdV3.Output,
                AuditStoreGetByIdV3.Variables>.
                ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(
                    auditStoreDatabaseOutput.AuditStoreId));
            // A Count of zero or less means no audit store exists for that id.
            if(auditStoreOutput.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", 
                    auditStoreDatabaseOutput.AuditStoreId);
                throw new Exception(message);
            }

            auditStoreIdToUse = auditStoreDatabaseOutput.AuditStoreId;

            using (SqlConnection sqlConn = new SqlConnection(connectionString))
            {
                sqlConn.Open();
                
            // The procedure is called by name, and each argument is bound by parameter name.
            using (SqlCommand cmd = SqlHelper.CreateCommand(sqlConn, 
                "GroupByLoginReportQueryV2", true))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@user", input.User);
                cmd.Parameters.AddWithValue("@machine", input.Machine);
                cmd.Parameters.AddWithValue("@eventGroup", input.EventGroup);
                cmd.Parameters.AddWithValue("@eventLevel", input.EventLevel);
                cmd.Parameters.AddWithValue("@timeSql", input.TimeSql);
                cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
                cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreIdToUse);
                cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                using (SqlDataReader sqlReader = cmd.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        // Each row is turned into an output through the ordinal map and yielded
                        // while the reader is still open.
                        yield return QueryRun.Output.CreateFromQueryRunResult2(
                            ordinalToColumnMap,
                            sqlReader);
                    }
                }
            }

            }
        }
    }
}
