/*
 * Implements a SQL CLR stored procedure that returns the distinct usernames or machine names found
 * in audit trail events, and a client-side method that invokes it. The procedure checks the client
 * version and the caller's rights. It builds one SELECT from access-right clauses, product and
 * category filters, and search conditions with bound parameters. It runs that SELECT on the audit
 * store database and streams each row through the SQL pipe. GetColumns decides the single output
 * column for both the streamed record's metadata and the ordinal map that Execute uses to read
 * rows, so both sides must agree with the SELECT. Execute resolves the audit store database and
 * its audit store before calling the procedure, and yields results lazily.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Transactions;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByLoginReportQuery
    {
        /// <summary>
        /// These three values are embedded as quoted string literals in the WHERE clause, to match
        /// the product name and the two category names exactly.
        /// </summary>
        const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        const string DAWIN_CATEGORY = "DirectAudit - Windows";

        /// <summary>
        /// groupBy equal to "Username" selects the username column, and any other value selects the
        /// machine column, both here and in GetColumns.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupByLoginReportQuery")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            //ClientVersion
            string clientVersion,

            //Where
            string user,
            string machine,
            string eventIds_DZWin,
            bool category_DAWin,
            string eventIds_DAWin,
            string timeSql,

            string groupBy,
            int auditStoreId,
            int auditDatabaseId)
        {
            // The version check runs before the access check and before any SQL is built.
            StoredProcedureHelper.CheckVersion(clientVersion);

            //ReadAccess walkaround for aggregate query
            AccessRight accessRight = new AccessRight(@"context connection=true");
            // The caller needs either right. Without one, an error is raised to the client and the
            // procedure returns without opening a result set.
            if (!accessRight.CanPerformAudit && !accessRight.CanManageAuditRole)
            {
                byte errorCode = 127;
                // RAISERROR takes the message, severity 16 and state 127. The message is a fixed
                // literal, so it needs no quote escaping.
                string msg = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorCode);
                using (SqlCommand cmd = SqlHelper.CreateCommand(msg))
                    SqlContext.Pipe.ExecuteAndSend(cmd);

                return;
            }

            string whereByTargetTypWindows = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string whereByTargetTypeUnix = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // The Windows and Unix trail clauses are joined with OR, so an event passes if it is
            // readable under either trail type's read rights.
            string whereByTargetType = "(" + whereByTargetTypWindows + "OR" + whereByTargetTypeUnix + ")";

            // This list is shared by the search helpers, which append parameters by ref under the
            // distinct prefixes username, machine, dzeventid and daeventid. The list is attached
            // to the command just before execution. The time condition adds no parameters.
            List<SqlParameter> parameters = new List<SqlParameter>();
            string strUserSearchCondition = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "username", ref parameters, true);
            string strMachineSearchCondition = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "machine", ref parameters, true);
            string strTimeSearchCondition = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);
            string strEventIdInCondition_DZWin = SearchHelper.BuildInConditionSql(BaseAuditTrailEvent.EventID, eventIds_DZWin, "dzeventid", ref parameters);
            string strEventIdInCondition_DAWin = SearchHelper.BuildInConditionSql(BaseAuditTrailEvent.EventID, eventIds_DAWin, "daeventid", ref parameters);

            // The query joins each event to its base event, then to its category and product. The
            // selected column must be the one GetColumns returns for the same groupBy, because
            // PublishDataRecord copies by ordinal. The first category branch and its event-ID
            // condition are always present. When category_DAWin is false, an empty build keeps the
            // second branch's position, so the clause is just (DZWin branch).
            string strSql = SqlHelper.Build(
                "(SELECT DISTINCT",
                groupBy == "Username" ? SqlHelper.Build(AuditTrailEvent.Username) : SqlHelper.Build(AuditTrailEvent.Machine),
                "FROM",
                typeof(AuditTrailEvent),
                "INNER JOIN",
                typeof(BaseAuditTrailEvent),
                "ON",
                BaseAuditTrailEvent.Id,
                "=",
                AuditTrailEvent.Id,
                "INNER JOIN",
                typeof(AuditTrailCategory),
                "ON",
                AuditTrailCategory.UniqueID,
                "=",
                BaseAuditTrailEvent.CategoryID,
                "INNER JOIN",
                typeof(AuditTrailProduct),
                "ON",
                AuditTrailProduct.ProductID,
                "=",
                AuditTrailCategory.ProductID,
                "WHERE",
                whereByTargetType,
                "AND",
                AuditTrailProduct.Name, "=",  string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                "AND",
                "(",
                    "(",
                        AuditTrailCategory.Category, "=", string.Format("'{0}'", DZWIN_CATEGORY),
                        strEventIdInCondition_DZWin,
                    ")",
                    category_DAWin
                        ? SqlHelper.Build(
                            "OR", "(", AuditTrailCategory.Category, "=", string.Format("'{0}'", DAWIN_CATEGORY),
                            strEventIdInCondition_DAWin,
                            ")")
                        : SqlHelper.Build(string.Empty),
                ")",
                strUserSearchCondition,
                strMachineSearchCondition,
                strTimeSearchCondition,
                ")"
            );

            SqlConnection conn = null;
            // Set whenever an exception is propagating, so the finally block does not end a result
            // set that failed partway.
            bool needRaiseError = false;
            // The record is built once from groupBy, used to start the result set, and then reused
            // for every row.
            SqlDataRecord record = CreateDataRecord(groupBy);

            try
            {
                // The query runs on a separate connection to the audit store database resolved by
                // id, not on the context connection.
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // The result set starts before the command executes. Any later SqlException
                // therefore sees IsSendingResults as true and is rethrown rather than converted.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    cmd.Parameters.AddRange(parameters.ToArray());

                    SqlDataReader reader = cmd.ExecuteReader();

                    try
                    {
                        // Each row is copied into the shared record and sent at once, with no
                        // buffering.
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before the reader is closed in finally stops the reader from
                        // consuming the rest of the result; the exception is then rethrown
                        // unchanged.
                        cmd.Cancel();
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
                // Once a result set is open the error cannot be reported separately, so it is
                // rethrown and SendResultsEnd is skipped.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    needRaiseError = true;
                    throw;
                }

                // Before any result set started, the SQL error is turned into a RAISERROR carrying
                // its number and message, and the procedure then ends normally.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));             
            }
            catch (Exception)
            {
                needRaiseError = true;
                throw;
            }
            finally
            {
                // conn is still null if building the connection string or the connection threw.
                if (conn != null)
                    conn.Close();

                // Only the success path ends the result set. A failure before SendResultsStart
                // leaves IsSendingResults false.
                if (SqlContext.Pipe.IsSendingResults && !needRaiseError)
                    SqlContext.Pipe.SendResultsEnd();
            }
        }

        /// <summary>
        /// Single quotes are doubled so the message fits in a T-SQL literal: can't becomes
        /// 'can''t'. The enum's byte value goes in RAISERROR's state position, and severity is
        /// fixed at 16.
        /// </summary>
        static void RaiseError(ErrorState error, string msg)
        {
            string strSeverity = ((byte)error).ToString();
            string strMsg = string.Format("'{0}'", msg.Replace("'", "''"));
            string strSql = SqlHelper.Build("RAISERROR (", strMsg, ",16,", strSeverity, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Metadata comes from the ColumnAttribute on each enum field, and the column name is
        /// SqlHelper.Build(column) trimmed. A decimal column is added only when MaxLength is set,
        /// and then as precision with scale 0. Columns without the attribute, or decimals without
        /// MaxLength, are left out of the record.
        /// </summary>
        static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metaDatas = new List<SqlMetaData>();

            Enum[] columns = GetColumns(groupBy);

            foreach (Enum column in columns)
            {
                // Reflection finds the enum's declared field by its name so the attribute on that
                // member can be read.
                var field = column.GetType().GetField(column.ToString());
                var columnAttribute = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttribute != null)
                {
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        if (columnAttribute.MaxLength.HasValue)
                            metaDatas.Add(new SqlMetaData(
                                SqlHelper.Build(column).Trim(),
                                columnAttribute.Type,
                                (byte)columnAttribute.MaxLength.Value,
                                0));
                    }
                    else
                    {
                        // Non-decimal columns use the length overload when MaxLength is set, and
                        // the type-only overload otherwise.
                        metaDatas.Add(
                            columnAttribute.MaxLength.HasValue
                            ? new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type, columnAttribute.MaxLength.Value)
                            : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type)
                            );
                    }
                }
            }

            return new SqlDataRecord(metaDatas.ToArray());
        }

        static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // The copy is driven by the record's width. The reader must therefore have at least
            // that many columns, or indexing throws.
            int fieldCount = record.FieldCount;
            object[] objects = new object[fieldCount];

            //Note : The order of reader's field is same as the record 
            for (int index = 0; index < fieldCount; index++)
            {
                objects[index] = reader[index];
            }

            record.SetValues(objects);
        }

        private static Enum[] GetColumns(string groupBy)
        {
            // The match is exact and case-sensitive, so "username" or null falls to the machine
            // branch.
            if (groupBy == "Username")
            {
                Enum[] columns = new Enum[]
                {
                    //Username
                    AuditTrailEvent.Username
                };
                return columns;
            }
            else
            {
                Enum[] columns = new Enum[]
                {
                    //Machine
                    AuditTrailEvent.Machine,
                };
                return columns;
            }
        }


        /// <summary>
        /// Each column's position becomes its ordinal. With one column the map is {0: Username} or
        /// {0: Machine}, matching the procedure's single output column.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> ordinalToColumnMap = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns(groupBy);
            for (int i = 0, count = columns.Length, ordinal = i; i < count; i++, ordinal = i)
            {
                ordinalToColumnMap[ordinal] = columns[i];
            }
       
            return ordinalToColumnMap;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the caller starts enumerating, including both
        /// lookups and their exceptions. The connection and reader then stay open until enumeration
        /// finishes or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(
            string connectionString,
            Input input
            )
        {

            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            // The map is built from the same GroupBy value sent as @groupby, so the reader's
            // ordinals line up with it.
            Dictionary<int, Enum> ordinalToColumnMap = GroupByLoginReportQuery.GetOrdinalToColumnMap(input.GroupBy);
            AuditStoreDatabaseGetByIdV1.Output outputAuditStoreDatabase = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
                AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input,
                AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                    connectionString,
                    new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId)
                    );

            // A count of zero or less means no audit store database row exists for the id.
            if (outputAuditStoreDatabase.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                    auditDatabaseId);
                throw new Exception(message);
            }

            AuditStoreGetByIdV3.Output outputAuditStore = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
                AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input,
                AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.
                ExecuteNonQuery(
                    connectionString,
                    new AuditStoreGetByIdV3.Input(outputAuditStoreDatabase.AuditStoreId)
                    );

            // The audit store is checked for existence, and only then is its id passed to the
            // procedure.
            if (outputAuditStore.Count <= 0)
            {
                string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", outputAuditStoreDatabase.AuditStoreId);
                throw new Exception(message);
            }

            auditStoreId = outputAuditStoreDatabase.AuditStoreId;

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "GroupByLoginReportQuery", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@user", input.User);
                    cmd.Parameters.AddWithValue("@machine", input.Machine);
                    cmd.Parameters.AddWithValue("@eventIds_DZWin", input.EventIds_DZWin);
                    cmd.Parameters.AddWithValue("@category_DAWin", input.Category_DAWin);
                    cmd.Parameters.AddWithValue("@eventIds_DAWin", input.EventIds_DAWin);
                    cmd.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
                    cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    // Each row is converted with the ordinal map and handed to the caller before
                    // the next row is read.
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Plain value carrier for Execute. The constructor assigns all eight fields, taking its
        /// arguments in the same order as the stored procedure's filter parameters, with
        /// AuditDatabaseId last.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string TimeSql;
            public string EventIds_DZWin;
            public bool Category_DAWin;
            public string EventIds_DAWin;
            public string GroupBy;
            public int AuditDatabaseId;

            public Input(
                string user,
                string machine,
                string eventIds_DZWin,
                bool category_DAWin,
                string eventIds_DAWin,
                string timeSql,
                string groupBy,
                int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSql = timeSql;
                EventIds_DZWin = eventIds_DZWin;
                Category_DAWin = category_DAWin;
                EventIds_DAWin = eventIds_DAWin;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }
    }
}
