/*
 * Runs as a SQLCLR stored procedure that returns login-report audit events from an audit store
 * database. It first checks the client version and the caller's audit rights. It then builds a
 * dynamic SELECT that joins events with their base event, category and product rows. The query is
 * limited by the caller's Windows-or-Unix read rights, the product name, the category and event-id
 * choices, and the user, machine and time filters. Rows are streamed back through SqlContext.Pipe
 * in a record whose metadata, like the SELECT list and Execute's ordinal map, comes from
 * GetColumns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Linq;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [Obsolete("19.73.0.0")]
    [ContainsStoredProcedure]
    public partial class LoginReportAuditTrailEventGet
    {
        /// <summary>
        /// These names are embedded as quoted SQL literals and must match the stored product and
        /// category names exactly.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = @"Zalmevik Suite";
        private const string DZWIN_CATEGORY = @"DirectAuthorize - Windows";
        private const string DAWIN_CATEGORY = @"DirectAudit - Windows";
        /// <summary>
        /// Gets the specified audit trails out of multiple audit store database
        /// using loose performance physical database schema.
        /// </summary>
        /// <param name="clientVersion">The version of the UI client that is calling the SP</param>
        /// <param name="user">name of audit user</param>
        /// <param name="machine">Machine name</param>
        /// <param name="eventIds_DZWin">DirectAuthorize - Windows events id</param>
        /// <param name="category_DAWin">DirectAudit - Windows category status</param>
        /// <param name="eventIds_DAWin">DirectAudit - Windows </param>
        /// <param name="timeSql"></param>
        /// <param name="auditStoreId">The Audit Store ID</param>
        /// <param name="auditDatabaseId">The Audit Database ID</param>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = @"LoginReportAuditTrailEventGet")]
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string user,
            string machine,
            string eventIds_DZWin,
            bool category_DAWin,
            string eventIds_DAWin,
            string timeSql,
            int auditStoreId,
            int auditDatabaseId
            )
        {
            // The version is checked before any work, so a rejected client never reaches the
            // permission or query steps.
            StoredProcedureHelper.CheckVersion(clientVersion);
            // The access check runs over the context connection, in the calling session.
            var ac = new AccessRight(@"context connection=true");

            // check permission first
            if (!ac.CanPerformAudit && !ac.CanManageAuditRole)
            {
                // access denied
                byte accessDeniedState = 127;
                // Severity 16 with state 127 sends the client an error instead of a result set,
                // and the procedure then returns without querying.
                string msg = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", accessDeniedState);
                using (var cmd = SqlHelper.CreateCommand(msg))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            // generate SQL
            var whereClauseWindows = ac.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            // Each clause limits rows to the audit trails the caller may read for one audit type.
            var whereClauseUnix = ac.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);

            // Wrapping both rights clauses in parentheses keeps the later AND conditions applying
            // to Windows and Unix rows alike.
            var whereClause = "(" + whereClauseWindows + "OR" + whereClauseUnix + ")";

            var columns = GetColumns();
            var first = true;
            var colSb = new StringBuilder();
            foreach (var column in columns)
            {
                // Columns are compared by enum member name; one named AuditStoreId becomes the
                // auditStoreId argument aliased to that name, and one named SessionType becomes
                // the constant Windows TinyInt, while all others are emitted as plain column
                // references.
                var col = (column.ToString() == Session.AuditStoreId.ToString()) ?
                    SqlHelper.Build(auditStoreId, "AS", string.Format("[{0}]", Session.AuditStoreId.ToString())) :
                    (column.ToString() == Session.SessionType.ToString()) ?
                        SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows), "AS", string.Format("[{0}]", Session.SessionType.ToString())) :
                        SqlHelper.Build(column);
                // The flag puts a comma before every column but the first, giving for example
                // "a,b,c".
                if (first)
                {
                    colSb.Append(col);
                    first = false;
                }
                else
                {
                    colSb.AppendFormat(",{0}", col);
                }
            }

            // where conditions
            var param = new List<SqlParameter>();
            // Each builder adds its SqlParameters to param by reference; the distinct prefixes
            // keep parameter names unique across the conditions.
            var searchUser = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, @"username", ref param, true);
            var searchMachine = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, @"machine", ref param, true);
            // The time condition is built straight from timeSql and adds nothing to param.
            var searchTimeRange = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);
            var searchEventIdDZ = SearchHelper.BuildInConditionSql(BaseAuditTrailEvent.EventID, eventIds_DZWin, @"dzeventid", ref param);
            var searchEventIdDA = SearchHelper.BuildInConditionSql(BaseAuditTrailEvent.EventID, eventIds_DAWin, @"daeventid", ref param);
            const string SORT_DESC = "DESC";

            // Rows must belong to the product and be either DirectAuthorize events with the DZ
            // ids, or DirectAudit events with the DA ids when category_DAWin is true. The user,
            // machine and time conditions follow the closing parenthesis, and results are sorted
            // newest first by event time.
            var strSql = SqlHelper.Build(
                @"SELECT",
                colSb.ToString(),
                "FROM",
                typeof(AuditTrailEvent),
                "INNER JOIN",
                typeof(BaseAuditTrailEvent),
                "ON",
                BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                "INNER JOIN",
                typeof(AuditTrailCategory),
                "ON",
                AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN",
                typeof(AuditTrailProduct),
                "ON",
                AuditTrailProduct.ProductID, "=", AuditTrailCategory.ProductID,
                "WHERE",
                whereClause,
                "AND",
                AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                "AND",
                @"(",
                "(",
                AuditTrailCategory.Category, @"=", string.Format("'{0}'", DZWIN_CATEGORY),
                searchEventIdDZ,
                ")",
                // an event with Category - DA - Windows and EventID in provided eventIds
                (category_DAWin) ? SqlHelper.Build("OR", "(", AuditTrailCategory.Category, @"=", string.Format("'{0}'", DAWIN_CATEGORY), searchEventIdDA, ")") : SqlHelper.Build(string.Empty),
                @")",
                searchUser,
                searchMachine,
                searchTimeRange,
                @"ORDER BY",
                AuditTrailEvent.EventTime,
                SORT_DESC
                );

            SqlConnection connection = null;
            // Set whenever an exception is rethrown, so the finally block does not also call
            // SendResultsEnd.
            bool errorOccurs = false;

            // create return data record
            var returnRecord = CreateDataRecord();

            try
            {
                // get connection
                connection = new SqlConnection(ac.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();

                // Querying - Login report
                SqlTrace.Trace(connection, "strSql = {0}", strSql);

                // Once results have started, a later SqlException can no longer be reported with
                // RAISERROR and has to be rethrown.
                SqlContext.Pipe.SendResultsStart(returnRecord);
                using (var command = SqlHelper.CreateCommand(connection, strSql))
                {
                    // Querying - Login report
                    command.Parameters.AddRange(param.ToArray());

                    SqlDataReader reader = command.ExecuteReader();

                    try
                    {
                        while (reader.Read())
                        {
                            // Publish data to the client
                            PublishDataRecord(reader, returnRecord);
                            // The same record object is refilled and sent for each row.
                            SqlContext.Pipe.SendResultsRow(returnRecord);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before the reader closes stops the server from sending the
                        // remaining rows.
                        command.Cancel();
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
                // If sql data is being sent to the client by the stored procedure, 
                // we can no longer handle error here by SendResultsRow(), rethrow is the only solution
                if (SqlContext.Pipe.IsSendingResults)
                {
                    errorOccurs = true;
                    throw;
                }
                // An error before any results were sent becomes a RAISERROR, for example number
                // 50000 with message "x" gives "50000 - x", and the procedure returns normally.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                errorOccurs = true;
                throw;
            }
            finally
            {
                // Close connection
                if (connection != null)
                {
                    connection.Close();
                }
                // The result set is closed only when it was started and no exception is being
                // rethrown.
                if (SqlContext.Pipe.IsSendingResults && !errorOccurs)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        #region Helper functions
        /// <summary>
        /// Builds RAISERROR with severity 16 and the byte value of the error as its state. Single
        /// quotes are doubled so the message stays one literal, for example it's becomes 'it''s'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            // Build the RAISERROR statement that contains the constants.
            string splice = ((byte)error).ToString();
            string enhancedMessage = string.Format("'{0}'", msg.Replace("'", "''"));
            string errorMessage = SqlHelper.Build(
                "RAISERROR (",
                enhancedMessage,
                ",16,",
                splice,
                ")"
                );

            using (var cmd = SqlHelper.CreateCommand(errorMessage))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// the interface returns a datarecord dynamicly created from SqlDataReader with same metadata
        /// </summary>
        /// <returns></returns>
        private static SqlDataRecord CreateDataRecord()
        {
            // Metadata comes from the ColumnAttribute on each column's enum field. Decimal uses
            // MaxLength as precision with scale 0, other types use MaxLength as length or no
            // length at all, and a column without the attribute gets no field.
            List<SqlMetaData> listRecord = new List<SqlMetaData>();
            var columns = GetColumns();
            foreach (var column in columns)
            {
                // Reflection finds the enum field that has the value's own name, where the
                // attribute is declared.
                FieldInfo columnInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute attr = System.Attribute.GetCustomAttribute(columnInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attr != null)
                {
                    if (attr.Type == SqlDbType.Decimal)
                    {
                        if (attr.MaxLength.HasValue)
                            listRecord.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, (byte)attr.MaxLength.Value, (byte)0));
                    }
                    else
                        listRecord.Add(attr.MaxLength == null ? new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type) : new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, (long)attr.MaxLength.Value));
                }
            }
            return new SqlDataRecord(listRecord.ToArray());
        }

        /// <summary>
        /// copy data from sqldatareader to sqldatarecord
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="record"></param>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Values are copied by ordinal for the record's field count, so the reader's columns
            // must come in the record's order.
            int fieldCount = record.FieldCount;
            object[] values = new object[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }

        /// <summary>
        /// Not actually columns, but it is enough for GetColumns
        /// </summary>
        /// <returns></returns>
        private static Enum[] GetColumns()
        {
            // This order sets the SELECT list, the record metadata and the ordinal map Execute
            // reads with, so reordering it changes all three together.
            Enum[] columns = new Enum[] { 
                AuditTrailEvent.Username, 
                AuditTrailEvent.Machine,
                AuditTrailEvent.EventTime,
                BaseAuditTrailEvent.EventID,
            };
            return columns;
        }

        /// <summary>
        /// from index to columnname
        /// </summary>
        /// <returns></returns>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var map = new Dictionary<int, Enum>();
            var columns = GetColumns();
            // With the current columns this yields 0→Username, 1→Machine, 2→EventTime and
            // 3→EventID.
            for (int ix = 0, max = columns.Length; ix < max; ix++)
            {
                map[ix] = columns[ix];
            }
            return map;
        }

        #endregion
    }
}
