/*
 * Streams audit trail events of one fixed product and category from an audit store database back
 * to the SQL caller as a result set, newest first. The events are filtered by a caller-supplied
 * list of event IDs and an optional time predicate. The SQL CLR entry point checks the client
 * version and builds the SELECT text from the column list in GetColumns. It then opens the audit
 * store database resolved through AccessRight and pipes each row through one reused SqlDataRecord
 * whose schema CreateDataRecord derives from that same list. The client-side Execute resolves the
 * audit store, calls the procedure by name and maps each row through the ordinal map built from
 * that list, so all three depend on its order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.73.0.0")]
    [ContainsStoredProcedure]
    public class AuthFailReportAuditTrailEventGet
    {
        /// <summary>
        /// Both constants are wrapped in single quotes and placed straight into the WHERE clause,
        /// so neither may contain a single quote.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";

        /// <summary>
        /// Rows are copied into the record by ordinal, so the record schema must match the select
        /// list column for column. eventIds_DZWin is a comma-separated ID list cleaned by ToIdList.
        /// timeSql, when non-empty, is reduced to its first SQL string and ANDed onto the filter.
        /// </summary>
        [SqlProcedure(Name = "AuthFailReportAuditTrailEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
            string eventIds_DZWin,
            string timeSql, 
            int auditStoreId,
            int auditDatabaseId)
        {
            //-----------------------------------------------
            // Check Client Version
            //-----------------------------------------------
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Create gateway DB, user or reader.
            // Create Right for the user, specifying "audit trail type", "audit trail", and "command type".
            AccessRight accessRightOfUserOrReader = new AccessRight("context connection=true");

            //select eventset
            Enum[] enumColumns = GetColumns();

            // The flag keeps a comma off the first column, so three columns join as "a,b,c".
            bool start = true;
            StringBuilder selectList = new StringBuilder();
            foreach (Enum enumColumn in enumColumns)
            {
                // Columns are matched by enum member name only. One named like
                // Session.AuditStoreId becomes the auditStoreId argument as a literal, one named
                // like Session.SessionType becomes the Windows session type converted to tinyint,
                // and every other column is rendered by SqlHelper.Build. The two substituted ones
                // keep their names through the AS alias.
                string strColumnSelect = enumColumn.ToString() == Session.AuditStoreId.ToString() 
                                            ? SqlHelper.Build(auditStoreId, "AS", string.Format("[{0}]", Session.AuditStoreId.ToString()))
                                            : (enumColumn.ToString() == Session.SessionType.ToString()
                                                ? SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows), "AS", string.Format("[{0}]", Session.SessionType.ToString()))
                                                : SqlHelper.Build(enumColumn));



                if (start)
                {
                    selectList.Append(strColumnSelect);
                    start = false;
                }
                else
                    selectList.AppendFormat(",{0}", strColumnSelect);
            }


            // The joins lead from each event through its base event and format string to its
            // category and product. Only rows of the fixed product and category whose event ID is
            // in the cleaned list are kept, the optional time predicate is appended, and rows come
            // back ordered by EventTime descending.
            string strSqlDZWin = SqlHelper.Build("SELECT",
                                selectList.ToString(),
                                "FROM", typeof(AuditTrailEvent),
                                "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                                "INNER JOIN", typeof(AuditEventStrings), "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                                "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                                "INNER JOIN", typeof(AuditTrailProduct), "ON", AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                                "WHERE", AuditTrailProduct.Name, "=", string.Format("'{0}'",ZALMEVIK_SUITE_PRODUCTNAME),
                                "AND", "(", AuditTrailCategory.Category, "=", string.Format("'{0}'",DZWIN_CATEGORY),
                                    "AND", BaseAuditTrailEvent.EventID, "IN", "(", ToIdList(eventIds_DZWin), ")", ")",
                                string.IsNullOrEmpty(timeSql) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSql)),
                                "ORDER BY", AuditTrailEvent.EventTime, "DESC");                

            //	[D99398]
            //	If exception is thrown after SendResultsStart() and before SendResultsEnd(), calling pipe.ExecuteAndSend
            //	would cause deadlock.  SendResultEnd should be called before pipe.ExecuteAndSend is called.
            //	https://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=522128
            //	https://support.microsoft.com/en-us/kb/2808741
            SqlConnection connection = null;
            // Set only when a failure is being rethrown, so that the finally block skips
            // SendResultsEnd.
            bool exceptionRaised = false;

            // One record instance serves every row; SetValues overwrites all its fields before
            // each SendResultsRow.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                // The connection string is looked up from the database ID on each call. A
                // SqlException here comes before SendResultsStart, so it takes the RAISERROR path
                // below instead of being rethrown.
                connection = new SqlConnection(accessRightOfUserOrReader.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));

                connection.Open();

                // Starting results before the query runs means the caller still receives the
                // column schema when no row matches.
                SqlContext.Pipe.SendResultsStart(record);

                using (var cmd = SqlHelper.CreateCommand(connection, strSqlDZWin))
                {
                    var reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }


                    }
                    catch ( Exception )
                    {
                        // The command is cancelled before rethrowing so that closing the reader in
                        // finally does not go on reading the remaining rows.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // After SendResultsStart has succeeded, a SqlException is rethrown as is. Before
                // that point it becomes a RAISERROR text of the form "number - message", for
                // example "208 - Invalid object name ...".
                if (SqlContext.Pipe.IsSendingResults)
                {
                    exceptionRaised = true;
                    throw;
                }
                else
                {
                    //	[D99858]
                    //	SendResultsStart should be called before RaiseError.
                    //	So we should have this scenario to return error message to user.                    
                    RaiseError(ErrorState.EmbeddedError,
                        string.Format("{0} - {1}"
                        , sqlEx.Number
                        , sqlEx.Message
                    ));
                    // Returning skips the rethrow. The finally block still closes the connection,
                    // and SendResultsEnd is not called because no results were started.
                    return;
                }
            }
            catch (Exception)
            {
                exceptionRaised = true;
                throw;
            }
            finally
            {
                if (connection != null)
                    connection.Close();

                // Results are ended only if they were started and no exception is propagating.
                if (SqlContext.Pipe.IsSendingResults && !exceptionRaised)
                    SqlContext.Pipe.SendResultsEnd();
            }
        }

        /// <summary>
        /// Keeps only the comma-separated parts that parse as 64-bit integers and writes them back
        /// in invariant form, so " 5, x,012" becomes "5,12". Null or empty input is returned
        /// unchanged, and input with no valid part yields an empty string.
        /// </summary>
        private static string ToIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
                return ids;

            var parts = new List<string>();
            foreach (string part in ids.Split(','))
            {
                long id;
                if (long.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    parts.Add(id.ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(",", parts);
        }

        //	[D99003]
        private static void RaiseError(ErrorState error, string msg)
        {
            // The ErrorState's byte value goes into the third RAISERROR argument, the state, while
            // the severity is fixed at 16.
            string severity = ((byte)error).ToString();
            // Single quotes are doubled for the T-SQL literal, so it's becomes 'it''s'.
            string message = string.Format("'{0}'", msg.Replace("'", "''"));
            string strSql = SqlHelper.Build(
                "RAISERROR (",
                    message, ",16,",
                    severity,
                ")"
            );
            using (var cmd = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        //	[D99003]
        private static SqlDataRecord CreateDataRecord()
        {
            // One SqlMetaData is built for each GetColumns entry that carries a ColumnAttribute,
            // read by reflection from the enum field of the same name. Entries without the
            // attribute are left out, so every column needs it for the record to line up with the
            // select list by ordinal.
            var metaDatas = new List<SqlMetaData>();
            Enum[] recordColumns = GetColumns();
            foreach (Enum col in recordColumns)
            {
                System.Reflection.FieldInfo fieldInfo = col.GetType().GetField(col.ToString());
                ColumnAttribute colAttr =
                    Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (colAttr != null)
                {
                    // For decimals, MaxLength is cast to byte and used as the precision with scale
                    // 0, so it must be set for them. For example, MaxLength 18 gives
                    // decimal(18,0).
                    if (colAttr.Type == SqlDbType.Decimal)
                    {
                        metaDatas.Add(new SqlMetaData(
                            SqlHelper.Build(col).Trim(),
                            colAttr.Type,
                            (byte)(colAttr.MaxLength)
                            ,
                            0)
                        );

                    }
                    else
                    {
                        // Other types get a length only when MaxLength is set, and fixed-size
                        // types are built from the name and type alone.
                        metaDatas.Add(colAttr.MaxLength == null
                            ? new SqlMetaData(SqlHelper.Build(col).Trim(), colAttr.Type)
                            : new SqlMetaData(SqlHelper.Build(col).Trim(), colAttr.Type, colAttr.MaxLength.Value));
                    }
                }
            }

            SqlDataRecord record = new SqlDataRecord(metaDatas.ToArray());

            return record;
        }

        //	[D99003]
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Copies the first FieldCount reader columns by position, so reader order must match
            // record order; both come from GetColumns. SQL NULLs arrive as DBNull.Value and pass
            // through to SetValues.
            int numRecordField = record.FieldCount;
            object[] values = new object[numRecordField];
            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
                values[iRecord] = reader[iRecord];
            record.SetValues(values);
        }

        private static Enum[] GetColumns()
        {
            // This order fixes the select list, the record schema and the ordinal map at once, so
            // reordering here changes all three together.
            Enum[] columns =
              {
                    	AuditTrailEvent.Username,
		                AuditTrailEvent.Machine,
		                AuditTrailEvent.EventTime,
                        BaseAuditTrailEvent.EventID,
                        AuditTrailEvent.Parameters,
                        AuditEventStrings.FormatString};

            return columns;
        }

        /// <summary>
        /// Maps each position to its column enum, here 0 to Username through 5 to FormatString.
        /// CreateFromQueryRunResult2 uses this map to read reader columns by ordinal.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var ret = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();
            for (int i = 0, iMax = columns.Length; i < iMax; ++i)
            {
                ret[i] = columns[i];
            }
            return ret;
        }

        /// <summary>
        /// Client-side arguments for Execute. No audit store ID is carried; Execute looks it up
        /// from AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public string TimeSql;
            public string EventIds_DZWin;
            public int AuditDatabaseId;

            public Input(string eventIds_DZWin, string timeSql, int auditDatabaseId)
            {
                 TimeSql = timeSql;
                 EventIds_DZWin = eventIds_DZWin;   
                 AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Execute is an iterator, so the lookups, the connection and the procedure call run only
        /// when enumeration begins. A lookup failure surfaces from the first MoveNext rather than
        /// from this call. The connection and reader close when enumeration ends or the enumerator
        /// is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;

            Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap();

            var rAuditStoreDatabaseGetById = StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(connectionString,
                    new AuditStoreDatabaseGetById.Input(auditDatabaseId));
            // A database ID with no row stops the query with an exception that names the ID.
            if (rAuditStoreDatabaseGetById.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }

            var rAuditStoreGetById = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString,
                   new AuditStoreGetByIdV3.Input(rAuditStoreDatabaseGetById.AuditStoreId));
            // The audit store row is only checked for presence; the store ID passed on comes from
            // the database row.
            if (rAuditStoreGetById.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", rAuditStoreDatabaseGetById.AuditStoreId);
                throw new Exception(msg);
            }

            auditStoreId = rAuditStoreDatabaseGetById.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // The procedure is invoked by its registered name. Its result rows go through the
                // same ordinal map as the server-side record.
                using (var command = SqlHelper.CreateCommand(connection, "AuthFailReportAuditTrailEventGet", true))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;

                    command.Parameters.AddWithValue("@eventIds_DZWin", input.EventIds_DZWin);
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    var reader = command.ExecuteReader();


                    try
                    {
                        while (reader.Read())
                        {
                            var result = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);

                            // Rows that CreateFromQueryRunResult2 turns into null are skipped, not
                            // yielded.
                            if (result != null)
                                yield return result;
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
