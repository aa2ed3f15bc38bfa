using System;
using System.Text;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Reflection;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using System.Data;
using System.Collections.Generic;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	#region Header
    /// <summary>
    /// This procedure queries audit records by using various specified criteria.
    /// Assumes that the connection string is MARS enabled and SA connection
    /// 1. Execute the audit trail search statement to get the result.  
    /// 2. Get audit server id from audit server database
    /// 3. Retrive audit event from with specified audit server id from the result in previous step 
    /// </summary>
    /// <param name="clientVersion">Database update version</param>
    /// <param name="username">A space separated list of user name patterns to search for</param>
    /// <param name="machine">A space separated list of target machine name patterns to search for</param>
    /// <param name="datetime">Search constraint for time range. Expected format is:
    ///     space-separated string of time_begin time_end,
    ///     where time_begin and time_end are time boundaries to match the event time against.
    ///     "-" is accepted for an open interval
    ///     Milliseconds is an optional parameter for the two time fields time_begin and time_end.
    ///     If it's not applied, it matches to the events with timestamp before(time_end) or 
    ///     after(time_begin) its corresponding time_end or time_begin down to second level accuracy, 
    ///     but it doesn't take milliseconds level accuracy into account in such case.
    ///     If time_end is specified and its matching value contains milliseconds, then all events 
    ///     that happend in that millisecond will be returned. 
    /// </param>
    /// <param name="eventType">Which category group to search against.</param>
    /// <param name="eventLevel">The severity of the audit events you want to search against.</param>
    /// <param name="eventRoles">A space separated list of event role patterns to search for</param>
    /// <param name="eventParams">Event parameter name-value pairs surrounded by ')'. Example: ')params1=value1) )params2=value2))'.
    ///     These name-value pairs cannot be null. 
    /// </param>
    /// <param name="auditDatabaseId">Audit store database id to execute search query</param>
    /// <param name="exactSearch">Exact search or not.</param>
	#endregion
    [Obsolete("19.109.0.0")]
    [ContainsStoredProcedure]
    public class AuditEventGetEvent
    {
        #region Helper methods
        /// <summary>
        /// Builds the sql condition statement for audit trial event parameters.
        /// </summary>
        /// <param name="paramName">Audit trail event parameter name. For example: tablename, action...</param>
        /// <param name="paramValues">Audit trail event parameter values.</param>
        /// <param name="parameterPrefix">Parameter name as search key.</param>
        /// <param name="parameters">>Result parameters.</param>
        /// <returns>The sql condition string.</returns>
        private static string BuildAuditTrailEventParameterValueSql(string paramName, string paramValues, string parameterPrefix, ref List<SqlParameter> parameters)
        {
            // Returning an empty string tells the caller to add no condition.
            if (string.IsNullOrEmpty(paramName) || string.IsNullOrEmpty(paramValues))
            {
                return string.Empty;
            }
            StringBuilder condition = new StringBuilder();
            // The final true makes role and parameter values use the same search mode every time,
            // while username and machine follow exactSearch.
            string valueString = SearchHelper.BuildMultiSearchConditionalSql(
                AuditTrailEventParameterValues.TextValue, paramValues, parameterPrefix, ref parameters, true);
            // The parameter name is bound as a value under "@" plus the prefix, e.g. "@eventrole"
            // for roles.
            string parameterName = string.Format("@{0}", parameterPrefix);
            string conditionString = string.Format("( [AuditParameter].Name = {0} {1} )", parameterName, valueString);
            parameters.Add(new SqlParameter(parameterName, paramName));
            
            // The leading "AND " lets the fragment be appended directly after the base WHERE
            // clause.
            condition.Append("AND ");
            condition.Append(conditionString);

            return condition.ToString();
        }

        /// <summary>
        /// Build category and event ids sql for audit trial search query.
        /// </summary>
        /// <param name="dictCategoryEventIds">Category and event ids.</param>
        /// <returns>Sql string.</returns>
        private static string BuildCategoryEventIdSql(Dictionary<string, List<int>> dictCategoryEventIds)
        {           
            string sql = string.Empty;
            // An empty dictionary yields an empty string, so no category or event id filter is
            // applied. This happens whenever the category lookup returns no rows.
            if (dictCategoryEventIds.Count > 0)
            {
                int count = 0;
                StringBuilder sql1 = new StringBuilder();
                sql1.Append(" AND ( ");
                // For categories A {1,2} and B {5} the result is " AND ( ((Category=N'A')) AND (
                // EventID IN ( 1,2 ))) OR ((Category=N'B')) AND ( EventID IN ( 5 ))) )". Only the
                // last category closes the outer parenthesis.
                foreach (string category in dictCategoryEventIds.Keys)
                {
                    sql1.Append("(");
                    string categoryString = SqlHelper.Build(
                        "(", AuditTrailCategory.Category, "=", "N'" + category + "'", ")");
                    sql1.Append(categoryString);
                    sql1.Append(" AND ");
                    string eventIDSql = SqlHelper.Build(
                        "( ", BaseAuditTrailEvent.EventID, " IN ( ");
                    StringBuilder condition = new StringBuilder(eventIDSql);
                    List<int> eventIds = dictCategoryEventIds[category];
                    // Every list has at least one id, because a list is created only together with
                    // its first id.
                    for (int i = 0; i < eventIds.Count; i++)
                    {
                        condition.Append(eventIds[i].ToString());
                        if (i != eventIds.Count - 1)
                        {
                            condition.Append(",");
                        }
                    }
                    condition.Append(" )))");
                    sql1.Append(condition);
                    if (count != dictCategoryEventIds.Count - 1)
                    {
                        sql1.Append(" OR ");
                    }
                    else
                    {
                        sql1.Append(" )");
                    }
                    count++;
                }
                sql = sql1.ToString();
            }
            
            return sql;
        }

        #endregion
        
        #region Documented T-SQL Procedure
        /// <summary>
        /// This procedure queries audit records by using various specified criteria.
        /// </summary>
        /// <param name="clientVersion">Database update version</param>
        /// <param name="username">A space separated list of user name patterns to search for</param>
        /// <param name="machine">A space separated list of target machine name patterns to search for</param>
        /// <param name="datetime">Search constraint for time range. Expected format is:
        ///     space-separated string of time_begin time_end,
        ///     where time_begin and time_end are time boundaries to match the event time against.
        ///     "-" is accepted for an open interval
        ///     Milliseconds is an optional parameter for the two time fields time_begin and time_end.
        ///     If it's not applied, it matches to the events with timestamp before(time_end) or 
        ///     after(time_begin) its corresponding time_end or time_begin down to second level accuracy, 
        ///     but it doesn't take milliseconds level accuracy into account in such case.
        ///     If time_end is specified and its matching value contains milliseconds, then all events 
        ///     that happend in that millisecond will be returned. 
        ///     Some examples: "datetime1 datetime2" is valid input or "- datetime".
        /// </param>
        /// <param name="eventType">Which category group to search against.</param>
        /// <param name="eventLevel">The severity of the audit events you want to search against.</param>
        /// <param name="eventRoles">A space separated list of event role patterns to search for</param>
        /// <param name="eventParams">Event parameter name-value pairs surrounded by ')'. Example: ')params1=value1) )params2=value2))'.
        ///     These name-value pairs cannot be null. 
        /// </param>
        /// <param name="auditDatabaseId">Audit store database id that searching query will be against</param>
        /// <param name="exactSearch">Exact search or not.</param>
        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        [SqlProcedure(Name = "AuditEventGetEvent")]
        public static void StoredProcedure(
            string clientVersion,
            string username,
            string machine,
            string datetime,
            string eventType,
            short eventLevel,
            string eventRoles,
            string eventParams,
            int auditStoreId,
            int auditDatabaseId,
            bool exactSearch)
        {
            // The version is checked before any rights lookup or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);
            AccessRight authentication = new AccessRight("context connection=true");
            // Either right is enough to search.
            if (!authentication.CanPerformAudit && !authentication.CanManageAuditRole)
            {
                // We are not rasing exception because the audit server process will parse the error messages.
                byte severity = 127;
                // In RAISERROR, 16 is the severity and the value named severity goes into the
                // state argument. The error is sent as a message rather than thrown, as the
                // comment above explains.
                string command = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", severity);
                using (SqlCommand cmd = SqlHelper.CreateCommand(command))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }
            else
            {
                    List<SqlParameter> listSqlParameters = new List<SqlParameter>();
                    
                    // What is being searched for
                    string wClause1 = authentication.GetAuditTrailsWhereClause(
                        auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
                    string wClause2 = authentication.GetAuditTrailsWhereClause(
                        auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
                    // Both platform clauses are read rights on the same audit database, and a
                    // trail matching either one qualifies.
                    string whereCause = "(" + wClause1 + "OR" + wClause2 + ")";

                    // Select the following info
                    System.Enum[] queryColumns = GetColumns();
                    // The first column gets no leading comma; every later one is prefixed with
                    // ",".
                    bool bfirst = true;
                    StringBuilder sb = new StringBuilder();
                    foreach (System.Enum queryColumn in queryColumns)
                    {
                        // The AuditStoreId column is not read from a table. The procedure argument
                        // is selected as a literal under that column's name, which keeps the
                        // SELECT order identical to GetColumns.
                        string str = queryColumn.ToString() == Session.AuditStoreId.ToString() ?
                                     SqlHelper.Build(auditStoreId, "AS", string.Format("[{0}]", Session.AuditStoreId.ToString())) :
                                     SqlHelper.Build(queryColumn);

                        if (bfirst)
                        {
                            sb.Append(str);
                            bfirst = false;
                        }
                        else
                        {
                            sb.AppendFormat(",{0}", str);
                        }
                    }
                    string selectColumns = sb.ToString();

                    //Get event parameter value sql
                    List<string> listEventParamValueSql = new List<string>();
                    // Roles act as a parameter named "role" and are intersected like any other
                    // pair.
                    if (!string.IsNullOrEmpty(eventRoles))
                    {
                        //Add role sql condition
                        string eventRolesSql = BuildAuditTrailEventParameterValueSql("role", eventRoles, "eventrole", ref listSqlParameters);
                        if (!string.IsNullOrEmpty(eventRolesSql))
                        {
                            listEventParamValueSql.Add(eventRolesSql);
                        }                        
                    }
                    if (!string.IsNullOrEmpty(eventParams))
                    {
                        string[] eventParamsString = eventParams.Split(new char[]{')'});
                        // Splitting on ')' always leaves the text after the last ')' as the final
                        // element, so that element is skipped. For ")params1=value1)
                        // )params2=value2))" the pieces are "", "params1=value1", " ",
                        // "params2=value2", "", "". Indexes 1 and 3 become pairs with prefixes
                        // eventparam2 and eventparam4; the others are skipped for having no '='.
                        for (int i = 0; i < eventParamsString.Length - 1; i++)
                        {
                            string keyValuePair = eventParamsString[i];
                            // Only the first two '=' parts are used, so "a=b=c" searches name "a"
                            // for value "b". Leading spaces and '(' are trimmed before the split.
                            string[] keyValueStringArr = keyValuePair.TrimStart(' ', '(').Split(new char[] { '=' });
                            if (keyValueStringArr.Length < 2)
                            {
                                continue;
                            }
                            // The prefix comes from the piece index, so each pair's SqlParameter
                            // names differ from the other pairs' names and from "eventrole".
                            string parameterPrefix = string.Format("eventparam{0}", i + 1);
                            string eventParamSql = BuildAuditTrailEventParameterValueSql(keyValueStringArr[0], keyValueStringArr[1], parameterPrefix, ref listSqlParameters);
                            if (!string.IsNullOrEmpty(eventParamSql))
                            {
                                listEventParamValueSql.Add(eventParamSql);
                            }
                        }
                    }

                     // Get category and event ids
                    Dictionary<string, List<int>> dictCategoryEventIds = new Dictionary<string, List<int>>();
                    // A new list is created only for a category seen for the first time; later ids
                    // are appended to that category's existing list.
                    List<int> eventIds = null;
                    foreach (AuditEventLookupEventCategoryAndId.Output output in AuditEventLookupEventCategoryAndId.RunSql(new AuditEventLookupEventCategoryAndId.Input(eventType, eventRoles, eventLevel, auditDatabaseId)))
                    {
                        // Ids are grouped by category, so each category becomes one IN list.
                        if (!dictCategoryEventIds.ContainsKey(output.Category))
                        {
                            eventIds = new List<int>();
                            eventIds.Add(output.EventId);
                            dictCategoryEventIds.Add(output.Category, eventIds);
                        }
                        else
                        {
                            dictCategoryEventIds[output.Category].Add(output.EventId);
                        }                        
                    }
                    string categoryIdSql = BuildCategoryEventIdSql(dictCategoryEventIds);

                    //Get user name sql
                    string userNameSql = SearchHelper.BuildMultiSearchConditionalSql(
                        AuditTrailEvent.Username, username, "username", ref listSqlParameters, exactSearch);

                    //Get machine sql
                    string servers = SearchHelper.BuildMultiSearchConditionalSql(
                        AuditTrailEvent.Machine, machine, "machine", ref listSqlParameters, exactSearch);
                    
                    //Build time sql
                    string timeSql = SearchHelper.BuildTimeSearchConiditionSql(
                        AuditTrailEvent.EventTime, datetime, false);

                    //Build audit trial search query
                    string sqlBase = SqlHelper.Build(
                        "SELECT DISTINCT", selectColumns, "FROM", typeof(AuditTrailEvent),
                        "INNER JOIN", typeof(BaseAuditTrailEvent),
                        "ON", AuditTrailEvent.Id, "=", BaseAuditTrailEvent.Id,
                        "LEFT JOIN", typeof(AuditTrailEventParameterValues),
                        "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                        "LEFT JOIN", typeof(AuditParameter),
                        "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                        "INNER JOIN", typeof(AuditEventStrings),
                        "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                        "INNER JOIN", typeof(AuditTrailCategory),
                        "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                        "INNER JOIN", typeof(BaseAuditEventGroup),
                        "ON (", BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category, "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")",
                        "WHERE",
                        whereCause,
                        string.IsNullOrEmpty(eventRoles) && string.IsNullOrEmpty(eventParams) ? 
                        string.Empty : SqlHelper.Build(" AND ", "(", AuditTrailEventParameterValues.ParameterPosition, "=", AuditParameter.Parameter, ")"),
                        categoryIdSql,
                        userNameSql,
                        servers,
                        timeSql,
                        eventLevel == ((short)-1) ?
                        string.Empty : SqlHelper.Build("AND (", BaseAuditEventGroup.Level, "=", string.Format("'{0}'", eventLevel), ")"));
                    // The ORDER BY goes after the closing parenthesis, so it sorts the whole
                    // INTERSECT result. Because of SELECT DISTINCT, EventTime must stay among the
                    // GetColumns entries.
                    string sqlOrder = SqlHelper.Build(
                        "ORDER BY", AuditTrailEvent.EventTime, "DESC");
                    StringBuilder sSql = new StringBuilder();
                    // Each parameter condition gets its own full copy of the base query, and the
                    // copies are joined with INTERSECT. An event must then match every role and
                    // name/value pair, even though each joined row carries only one parameter
                    // value. For two pairs the text is "((base AND p1) INTERSECT (base AND p2))".
                    if (listEventParamValueSql.Count > 0)
                    {
                        sSql.Append("(");
                        for (int i = 0; i < listEventParamValueSql.Count; i++)
                        {                          
                            sSql.Append("(");
                            sSql.Append(sqlBase);
                            sSql.Append(listEventParamValueSql[i]);
                            sSql.Append(")");
                            if (i != listEventParamValueSql.Count - 1)
                            {
                                sSql.Append(" INTERSECT ");
                            }
                        }
                        sSql.Append(")");
                    }
                    else
                    {
                        sSql.Append(sqlBase);
                    }
                    sSql.Append(sqlOrder);
                    string sql = sSql.ToString();

                    SqlConnection conn = null;
                    bool bSqlExceptionHappened = false;
                    SqlDataRecord record = null;
                    try
                    {
                        record = CreateDataRecord();

                        // The search runs on its own connection to the audit store database, not
                        // on the context connection.
                        conn = new SqlConnection(authentication.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                        conn.Open();
                        SqlTrace.Trace(conn, string.Format("sql = {0}", sql));
                        // The metadata from CreateDataRecord is sent before any row, and each row
                        // reuses the same record.
                        SqlContext.Pipe.SendResultsStart(record);
                        using (SqlCommand dbcmd = SqlHelper.CreateCommand(conn, sql))
                        {
                            // One parameter list serves every INTERSECT copy. Names such as
                            // @username are declared once and referenced in each copy.
                            dbcmd.Parameters.AddRange(listSqlParameters.ToArray());
                            using (SqlDataReader reader = dbcmd.ExecuteReader())
                            {
                                try                                
                                {
                                    while (reader.Read())
                                    {
                                        PublishDataRecord(reader, record);
                                        SqlContext.Pipe.SendResultsRow(record);
                                    }
                                }
                                catch (Exception)
                                {
                                    // Cancelling before the rethrow means disposing the reader
                                    // does not have to read the rest of the rows.
                                    dbcmd.Cancel();
                                    throw;
                                }
                            }
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        // Once SendResultsStart has run, an error can no longer be turned into a
                        // RAISERROR message. It is rethrown, and the flag stops the finally block
                        // from calling SendResultsEnd. Earlier failures, such as opening the
                        // connection, are reported through RaiseError instead.
                        if (SqlContext.Pipe.IsSendingResults)
                        {
                            bSqlExceptionHappened = true;
                            throw;
                        }
                        else
                        {
                            RaiseError(ErrorState.EmbeddedError,
                                string.Format("{0} - {1}", sqlEx.Number, sqlEx.Message));
                        }                        
                    }
                    catch (Exception)
                    {
                        // Any other exception is always rethrown, and results are not ended
                        // normally.
                        bSqlExceptionHappened = true;
                        throw;
                    }
                    finally
                    {
                        if (conn != null)
                        {
                            conn.Close();
                        }

                        // SendResultsEnd runs only after a normal finish, and only if results were
                        // actually started.
                        if (SqlContext.Pipe.IsSendingResults && !bSqlExceptionHappened)
                        {
                            SqlContext.Pipe.SendResultsEnd();
                        }
                    }    
            }
        }

        /// <summary>
        /// Raise an error. This function is not allowed to generate an exception.
        /// </summary>
        /// <param name="error">The severity of the error.</param>
        /// <param name="msg">The message describing the error.</param>
        private static void RaiseError(ErrorState error, string msg)
        {
            // The ErrorState value is used as the RAISERROR state, which takes 0 to 255, so it is
            // cast to a byte.
            byte b = (byte)error;
            string severity = b.ToString();
            // Single quotes in the message are doubled so that it stays one T-SQL string literal.
            string quoted_msg = string.Format("'{0}'", msg.Replace("'", "''"));
            string command = SqlHelper.Build("RAISERROR (", quoted_msg, ",16,", severity, ")");
            using (SqlCommand cmd = SqlHelper.CreateCommand(command))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
        /// <summary>
        /// Create ADO.NET SqlDataRecord structure.
        /// </summary>
        /// <returns></returns>
        private static SqlDataRecord CreateDataRecord()
        {
            // Create the structure Record in the pipe
            List<SqlMetaData> list = new List<SqlMetaData>();
            System.Enum[] queryColumns = GetColumns();
            foreach (System.Enum queryColumn in queryColumns)
            {
                FieldInfo fieldInfo = queryColumn.GetType().GetField(queryColumn.ToString());
                Attribute info = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute));

                // Columns without a ColumnAttribute get no metadata entry.
                if (info is ColumnAttribute)
                {
                    ColumnAttribute columnAttribute = (ColumnAttribute)info;
                    // For decimals, MaxLength is used as the precision, with scale 0. A decimal
                    // column without MaxLength gets no metadata entry.
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        if (columnAttribute.MaxLength != null)
                        {
                            list.Add(new SqlMetaData(
                                SqlHelper.Build(queryColumn).Trim(),
                                columnAttribute.Type,
                                (byte)columnAttribute.MaxLength,
                                (byte)0)
                                );
                        }
                    }
                    else
                    {
                        list.Add(columnAttribute.MaxLength == null ?
                            new SqlMetaData(SqlHelper.Build(queryColumn).Trim(), columnAttribute.Type) :
                            new SqlMetaData(SqlHelper.Build(queryColumn).Trim(), columnAttribute.Type, columnAttribute.MaxLength.Value)
                            );
                    }
                }
            }
            return new SqlDataRecord(list.ToArray());
        }

        /// <summary>
        /// Publishes ADO.NET metadata from a SqlDataReader to SqlDataRecord.
        /// </summary>
        /// <param name="reader">>The output from of SQL statement.</param>
        /// <param name="record">The input to table value type.</param>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;
            object[] fieldData = new object[fieldCount];
            for (int fieldOrdinal = 0; fieldOrdinal < fieldCount; fieldOrdinal++)
            {
                // Values are copied by ordinal. This depends on the SELECT list and the record
                // metadata both following GetColumns order; any column CreateDataRecord leaves out
                // shifts every later ordinal.
                fieldData[fieldOrdinal] = reader[fieldOrdinal];
            }
            record.SetValues(fieldData);
        }

        /// <summary>
        /// Gets all record columns.
        /// </summary>
        /// <returns>Column array.</returns>
        private static System.Enum[] GetColumns()
        {
            System.Enum[] queryColumns = new System.Enum[] 
            { 
                AuditTrailEvent.UniqueId,
                BaseAuditTrailEvent.EventName, 
                BaseAuditTrailEvent.CategoryID, 
                BaseAuditTrailEvent.EventID,
                AuditTrailEvent.SessionID,
                Session.AuditStoreId,
                AuditTrailEvent.EventTime, 
                AuditTrailEvent.Machine, 
                AuditTrailEvent.Username,
                AuditTrailEvent.Parameters,
                BaseAuditEventGroup.Level, 
                BaseAuditEventGroup.AuditEventType,
                AuditEventStrings.FormatString
            };
            return queryColumns;
        }

        /// <summary>
        /// Gets every column ordinal to its column name dictionary.
        /// </summary>
        /// <returns></returns>
        private static Dictionary<int, System.Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, System.Enum> ordMap = new Dictionary<int, System.Enum>();

            System.Enum[] queryColumns = GetColumns();
            for (int i = queryColumns.Length, j = 0; j < i; j++)
            {
                ordMap[j] = queryColumns[j];
            }
            return ordMap;
        }

        #endregion

        /// <summary>
        /// Input structure for the stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// A space separated list of user name patterns to search for
            /// </summary>
            public string UserName;

            /// <summary>
            /// A space separated list of target machine name patterns to search for
            /// </summary>
            public string MachineName;

            /// <summary>
            /// Search constraint for time range. Expected format is:
            ///  space-separated string of time_begin time_end,
            /// where time_begin and time_end are time boundaries to match the event time against.
            /// "-" is accepted for an open interval
            /// Milliseconds is an optional parameter for the two time fields time_begin and time_end.
            /// If it's not applied, it matches to the events with timestamp before(time_end) or 
            /// after(time_begin) its corresponding time_end or time_begin down to second level accuracy, 
            /// but it doesn't take milliseconds level accuracy into account in such case.
            /// If time_end is specified and its matching value contains milliseconds, then all events 
            /// that happend in that millisecond will be returned. 
            /// Some examples: "datetime1 datetime2" is valid input or "- datetime".
            /// </summary>
            public string Datetime;

            /// <summary>
            /// Which category group to search against.
            /// </summary>
            public string EventType;

            /// <summary>
            /// The severity of the audit events you want to search against. -1 matches all levels.
            /// </summary>
            public short EventLevel;

            /// <summary>
            /// A space separated list of event role patterns to search for
            /// </summary>
            public string EventRoles;

            /// <summary>
            /// Event parameter name-value pairs. 
            /// </summary>
            public string EventParams;

            /// <summary>
            /// Audit Store Database ID
            /// </summary>
            public int AuditDatabaseId;

            /// <summary>
            /// Exact search or not.
            /// </summary>
            public bool ExactSearch;

            /// <summary>
            /// Create input to the stored procedure.
            /// </summary>
            /// <param name="username"></param>
            /// <param name="machinename"></param>
            /// <param name="datetime"></param>
            /// <param name="eventType"></param>
            /// <param name="eventLevel"></param>
            /// <param name="eventRoles"></param>
            /// <param name="eventParams"></param>
            /// <param name="auditDatabaseId"></param>
            /// <param name="exactSearch"></param>
            public Input(string username, string machinename, string datetime, string eventType, short eventLevel,
                string eventRoles, string eventParams, int auditDatabaseId, bool exactSearch)
            {
                UserName = username;
                MachineName = machinename;
                Datetime = datetime;
                EventType = eventType;
                EventLevel = eventLevel;
                EventRoles = eventRoles;
                EventParams = eventParams;
                AuditDatabaseId = auditDatabaseId;
                ExactSearch = exactSearch;
            }
        }

        /// <summary>
        /// Execute operation for the stored procedure to be used from C#.
        /// </summary>
        /// <param name="connectionString">Relative to the audit store database</param>
        /// <param name="input"></param>
        /// <returns></returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, AuditEventGetEvent.Input input)
        {
            // The value -1 is replaced only after both lookups succeed; otherwise an exception is
            // thrown first.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            // This maps each ordinal to its column in the same order the procedure selects, for
            // building the output rows.
            Dictionary<int, System.Enum> ordMap = AuditEventGetEvent.GetOrdinalToColumnMap();
            AuditStoreDatabaseGetByIdV1.Output outputStore = 
                StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.
                ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // This is an iterator, so these lookups and the exceptions they throw happen on the
            // first enumeration, not when Execute is called.
            if (outputStore.Count <= 0)
            {
                string message = string.Format(
                    "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                    auditDatabaseId);
                throw new Exception(message);
            }
            // This second lookup only confirms that the audit store exists; its output is used for
            // nothing but the count check.
            AuditStoreGetByIdV3.Output output = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.
                ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(outputStore.AuditStoreId));
            if (output.Count <= 0)
            {
                string message = string.Format(
                    "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                    outputStore.AuditStoreId);
                throw new Exception(message);
            }
            auditStoreId = outputStore.AuditStoreId;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "AuditEventGetEvent", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;                        
                    // Null strings are sent as empty strings, which the procedure's IsNullOrEmpty
                    // checks treat as "no filter". EventType is passed through unchanged.
                    cmd.Parameters.AddWithValue(
                        "@username", input.UserName == null ? string.Empty : input.UserName);
                    cmd.Parameters.AddWithValue(
                        "@machine", input.MachineName == null ? string.Empty : input.MachineName);
                    cmd.Parameters.AddWithValue(
                        "@datetime", input.Datetime == null ? string.Empty : input.Datetime);
                    cmd.Parameters.AddWithValue(
                        "@eventType", input.EventType);
                    cmd.Parameters.AddWithValue(
                        "@eventLevel", input.EventLevel);
                    cmd.Parameters.AddWithValue(
                        "@eventRoles", input.EventRoles == null ? string.Empty : input.EventRoles);
                    cmd.Parameters.AddWithValue(
                        "@eventParams", input.EventParams == null ? string.Empty : input.EventParams);
                    cmd.Parameters.AddWithValue(
                        "@AuditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue(
                        "@auditDatabaseId", input.AuditDatabaseId);
                    cmd.Parameters.AddWithValue(
                        "@exactSearch", input.ExactSearch);
                    // The connection and reader stay open while the caller enumerates, and they
                    // close when enumeration ends or is disposed.
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordMap, reader);
                        }
                    }
                }
            }
        }
    }
}
