/*
 * Returns events from the product's configuration category in an audit store database, newest
 * first, optionally filtered by user, machine and a time condition. The SQL CLR procedure builds
 * its column list from GetColumns and runs the query over a separate connection. It streams each
 * row back through SqlContext.Pipe in one reusable SqlDataRecord, whose metadata CreateDataRecord
 * derives from each column's ColumnAttribute. The client-side Execute first confirms that the
 * audit store database and its audit store exist, then calls the procedure by name. It maps each
 * row to QueryRun.Output through an ordinal map built from the same GetColumns list, so that
 * list's order fixes the result column order on both sides.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using System.Collections.Generic;
using System.Text;

using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Joins;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Orders;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.73.0.0")]
    [ContainsStoredProcedure]
    public class ZoneAdminReportEventGet
    {
        /// <summary>
        /// Product and category names that every returned row must match.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string ZalmevikConfig_CATEGORY = "Zalmevik Configuration";

        /// <summary>
        /// Gets the specified  Zone Administration Report Event information. 
        /// </summary>
        [SqlProcedure(Name = "ZoneAdminReportEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string timeSql, int auditStoreId, int auditDatabaseId)
        {
            // The version check runs before the query is built or any connection is opened.
            StoredProcedureHelper.CheckVersion(clientVersion);
            // by default use the context connection
            AccessRight store = new AccessRight("context connection=true");
            // Joins the column names with commas and no leading comma; isFirst marks the first,
            // giving "EventID,EventTime,…".
            Enum[] columns = GetColumns();
            bool isFirst = true;
            StringBuilder sbColumns = new StringBuilder();
            foreach (Enum column in columns)
            {
                string sColumn = SqlHelper.Build(column);
                if (isFirst)
                {
                    sbColumns.Append(sColumn);
                    isFirst = false;
                }
                else
                {
                    sbColumns.AppendFormat(",{0}", sColumn);
                }
            }

            // The SELECT is wrapped in parentheses and ORDER BY EventTime DESC follows outside
            // them. User and machine are escaped and written as N'' literals. timeSql is passed
            // through StringPredicate.GetFirstSQLString and appended after AND. A null or empty
            // value leaves its filter out.
            string strSql = SqlHelper.Build("(SELECT", sbColumns.ToString(),
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditEventStrings), "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "WHERE", AuditTrailProduct.Name, "=", String.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                "AND", AuditTrailCategory.Category, "=", String.Format("'{0}'", ZalmevikConfig_CATEGORY),
                string.IsNullOrEmpty(user) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", AuditTrailEvent.Username, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
                string.IsNullOrEmpty(machine) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", AuditTrailEvent.Machine, "=", "N'" + StringPredicate.EscapeNormalString(machine) + "'"),
                string.IsNullOrEmpty(timeSql) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSql)),

    ")",
                "ORDER BY", AuditTrailEvent.EventTime, "DESC");

            // Set on paths that rethrow, so the finally block knows not to call SendResultsEnd.
            SqlConnection connectedData = null;
            bool isSendingResults = false;

            // The record is built before the try so its metadata is ready for SendResultsStart.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                // create a connection object, since we need the context
                connectedData = new SqlConnection(store.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                // A separate connection is opened to the audit store database for auditDatabaseId;
                // its connection string is resolved through the context connection.
                connectedData.Open();
                SqlTrace.Trace(connectedData, "strSql = {0}", strSql);
                // pipe the results back to the client, starting with the meta data
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand command = SqlHelper.CreateCommand(connectedData, strSql))
                {
                    // use ADO.NET to execute the query
                    SqlDataReader resultReader = command.ExecuteReader();
                    try
                    {
                        try
                        {
                            // The same record is reused for every row; PublishDataRecord
                            // overwrites all its values before each send.
                            while (resultReader.Read())
                            {
                                // place each row in the reader into the Reusable Sql record
                                PublishDataRecord(resultReader, record);
// pipe each row in the reader to the client
                                // Sends the current row of a SqlPipe.ExecuteAndSend or SqlDataRecord
                                SqlContext.Pipe.SendResultsRow(record);
                            }
                        }
                        catch (Exception)
                        {
                            // The command is cancelled before the rethrow, so closing the reader
                            // does not have to process the remaining rows.
                            command.Cancel();
                            throw;
                        }
                    }
                    finally
                    {
                        // The reader is closed on both the success path and the error path.
                        resultReader.Close();
                    }
                }

            }
            catch (SqlException ex)
            {
                // Once results have started, the error is rethrown and SendResultsEnd is skipped.
                // Before that, the SQL error number and message are reported through RaiseError
                // instead.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    isSendingResults = true;
                    throw;
                }
                else
                {
                    RaiseError(ErrorState.EmbeddedError, String.Format("{0} - {1}", ex.Number, ex.Message));
                }
            }
            catch (Exception)
            {
                // Any other failure is rethrown, and SendResultsEnd is skipped as well.
                isSendingResults = true;
                throw;
            }
            finally
            {
                // The connection is closed on every path; results are ended only if the pipe is
                // still sending and no rethrow occurred.
                if (connectedData != null)
                {
                    connectedData.Close();
                }

                if (SqlContext.Pipe.IsSendingResults && !isSendingResults)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }

        }

        /// <summary>
        /// Doubles single quotes and runs RAISERROR with severity 16 and the ErrorState integer as
        /// its state through the pipe; for example, msg "can't" becomes 'can''t'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string sError = ((Int32)error).ToString();
            string sMsg = String.Format("'{0}'", msg.Replace("'", "''"));
            string strSql = SqlHelper.Build("RAISERROR (", sMsg, ",16,", sError, ")");
            using (SqlCommand command = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Reads the ColumnAttribute from each column's enum field and skips columns without one.
        /// Decimal columns use MaxLength as precision with scale 0; other types use MaxLength as
        /// the length only when it is set.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> streamList = new List<SqlMetaData>();

            Enum[] columns = GetColumns();

            foreach (Enum column in columns)
            {
                FieldInfo type = column.GetType().GetField(column.ToString());

                ColumnAttribute est = Attribute.GetCustomAttribute(type, typeof(ColumnAttribute)) as ColumnAttribute;

                if (est != null)
                {
                    if (est.Type == System.Data.SqlDbType.Decimal)
                    {
                        streamList.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), est.Type, (byte)est.MaxLength.Value, 0));
                    }
                    else
                    {
                        streamList.Add(est.MaxLength.HasValue ? new SqlMetaData(SqlHelper.Build(column).Trim(), est.Type, (long)est.MaxLength.Value) : new SqlMetaData(SqlHelper.Build(column).Trim(), est.Type));
                    }
                }
            }

            SqlDataRecord reusableRecord = new SqlDataRecord(streamList.ToArray());

            return reusableRecord;
        }

        /// <summary>
        /// Copies the first FieldCount reader columns by ordinal, which relies on the SELECT order
        /// matching GetColumns.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int count, i;

            count = record.FieldCount;

            object[] values = new object[count];

            for (i = 0; i < count; i++)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Changing this order changes both the SELECT order and the record metadata order.
        /// </summary>
        private static Enum[] GetColumns()
        {
            // Columns
            Enum[] columns = new Enum[] {
                BaseAuditTrailEvent.EventID,
                AuditTrailEvent.EventTime,
                AuditTrailEvent.Machine,
                AuditTrailEvent.Username,
                AuditTrailEvent.Parameters,
                AuditEventStrings.FormatString
                };
            return columns;
        }

        /// <summary>
        /// Maps each ordinal 0..n-1 to its column; for example, 0 maps to EventID and 5 to
        /// FormatString.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();
            int ordinal = 0, count = columns.Length;
            while (ordinal < count)
            {
                map[ordinal] = columns[ordinal];
                ordinal++;
            }
            return map;
        }

        /// <summary>
        /// The Execute function is a wrapper for the stored procedure.
        /// </summary>
        /// <param name="connectionString">The SQL Server connection string to use</param>
        /// <param name="input">The parameters of the stored procedure</param>
        /// <returns>Return an enumerable list of QueryRun.Output</returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // Execute is an iterator, so the lookups and the query run only once enumeration
            // starts, and they repeat on each new enumeration.
            int storeId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap();
            //get auditStore information
            AuditStoreDatabaseGetById.Output auditStoreDatabaseRecord = StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetById.Input(auditDatabaseId));
            // A missing audit store database record stops the call before the store itself is
            // looked up.
            if (auditStoreDatabaseRecord.Count <= 0)
            {
                string msg = String.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }
            // The audit store is looked up by the id held in the database record.
            AuditStoreGetByIdV3.Output auditStoreRecord = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseRecord.AuditStoreId));
            if (auditStoreRecord.Count <= 0)
            {
                string msg = String.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseRecord.AuditStoreId);
                throw new Exception(msg);
            }
            // The store id comes from the database record and is sent as @AuditStoreId.
            storeId = auditStoreDatabaseRecord.AuditStoreId;
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // The procedure is invoked by name over a new connection using the same connection
                // string as the lookups.
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "ZoneAdminReportEventGet", true))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    command.Parameters.AddWithValue("@AuditStoreId", storeId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows for which CreateFromQueryRunResult2 returns null are skipped.
                            QueryRun.Output output = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);
                            if (output != null)
                                yield return output;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The parameter list for this stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Each field is sent as the same-named procedure parameter, and TimeSql is used as SQL
            /// text in the WHERE clause.
            /// </summary>
            public string User;
            public string Machine;
            public string TimeSql;
            public int AuditDatabaseId;

            public Input(string user, string machine, string timeSql, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSql = timeSql;
                AuditDatabaseId = auditDatabaseId;
            }
        }
    }
}
