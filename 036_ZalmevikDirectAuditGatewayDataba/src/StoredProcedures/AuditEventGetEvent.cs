/*
 * Runs a filtered search over audit trail events inside SQL Server and streams the matching rows
 * back to the caller; it also gives client code a wrapper that calls that search. The CLR
 * procedure checks the client version and the caller's rights, then builds one SELECT DISTINCT
 * from the filters: user, machine, time, event category and id, level, roles and named parameters.
 * It runs that query against the audit store database and sends each row through SqlContext.Pipe
 * in a SqlDataRecord whose schema comes from column attributes. GetColumns is the one column list
 * behind the SELECT list, the record schema and the ordinal map, so all three share its order.
 * Execute looks up the audit store for a database id and then calls the procedure by name,
 * yielding one output per row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Exposes the search as the stored procedure AuditEventGetEvent, together with its
    /// SQL-building helpers and a client-side Execute wrapper.
    /// </summary>
    [ContainsStoredProcedure]
    public class AuditEventGetEvent
    {
        private static string BuildAuditTrailEventParameterValueSql(string paramName, string paramValues, 
            string parameterPrefix, ref List<SqlParameter> parameters)
		{
            if (string.IsNullOrEmpty(paramName) || string.IsNullOrEmpty(paramValues))
            {
                return string.Empty;
            }

            StringBuilder bld = new StringBuilder();
            // Exact matching is always requested here, whatever exactSearch the procedure
            // received.
            string conSql = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEventParameterValues.TextValue, paramValues, parameterPrefix, ref parameters, true);
            string parameterName = string.Format("@{0}", parameterPrefix);
            string conditionSql = string.Format("( [AuditParameter].Name = {0} {1} )", parameterName, conSql);

            // The parameter name is bound as a SQL parameter rather than written into the text,
            // e.g. prefix "eventrole" with name "role" adds @eventrole = 'role'.
            parameters.Add(new SqlParameter(parameterName, paramName));

            bld.Append("AND ");
            bld.Append(conditionSql);

            return bld.ToString();
		}

        /// <summary>
        /// Turns the category-to-event-id map into an OR of per-category groups wrapped in " AND (
        /// ... )". For example, {"Role": [1,2]} gives roughly " AND ( (( Category = N'Role' ) AND (
        /// EventID IN ( 1,2 ))) )". An empty map returns an empty string, so no category condition
        /// is added. The lists built by StoredProcedure always hold at least one id.
        /// </summary>
        private static string BuildCategoryEventIdSql(Dictionary<string, List<int>> dictCategoryEventIds)
        {
            string retSql = string.Empty;

            if (dictCategoryEventIds.Count > 0)
            {
                int counter = 0;
                StringBuilder bld = new StringBuilder();
                bld.Append(" AND ( ");

                foreach (string key in dictCategoryEventIds.Keys)
                {
                    //(AuditTrailCategory.Category = 'Role' AND AuditTrailEvent.EventID IN ( 1,2 ))
                    bld.Append("(");
                    // Single quotes in the category are doubled so the name stays inside the
                    // N'...' literal.
                    string cs = SqlHelper.Build("(", AuditTrailCategory.Category, "=", "N'" + key.Replace("'", "''") + "'", ")");
                    bld.Append(cs);
                    bld.Append(" AND ");

                    string prefix = SqlHelper.Build("( ", BaseAuditTrailEvent.EventID, " IN ( ");
                    StringBuilder eventIds = new StringBuilder(prefix);

                    var idList = dictCategoryEventIds[key];
                    for (int i = 0; i < idList.Count; i++)
                    {
                        eventIds.Append(idList[i].ToString());
                        if (i != idList.Count -1)
                        {
                            eventIds.Append(",");
                        }
                    }
                    // The three closing parentheses close the IN list, the EventID group and the
                    // per-category group opened just above.
                    eventIds.Append(" )))");

                    bld.Append(eventIds);
                    // counter tracks the key position: every group but the last is followed by OR,
                    // and the last closes the outer parenthesis opened by " AND ( ".
                    if (counter != dictCategoryEventIds.Count -1)
                    {
                        bld.Append(" OR ");
                    }
                    else
                    {
                        bld.Append(" )");
                    }
                    counter++;
                }

                retSql = bld.ToString();
            }

            return retSql;
        }

		/// <summary>
		/// Entry point of the CLR procedure. Filter strings that are empty add no condition, and an
		/// eventLevel of -1 adds no level condition. Rows are streamed to the client rather than
		/// returned.
		/// </summary>
		[Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditEventGetEvent")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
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
            // The client version is checked before any rights or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Rights are read through the context connection, so they belong to the calling
            // session.
            AccessRight ar = new AccessRight("context connection=true");

            // When the caller can neither audit nor manage audit roles, a severity 16 error with
            // state 127 and the text "Access denied." is sent through the pipe.
            if (!ar.CanPerformAudit && !ar.CanManageAuditRole)
            {
                byte st = 127;
                string rStr = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", (int)st);
                using (SqlCommand cmdBad = SqlHelper.CreateCommand(rStr))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmdBad);
                }
            }

            List<SqlParameter> parameters = new List<SqlParameter>();

            // Each clause limits rows to audit trails the caller may read, one for Windows trails
            // and one for Unix trails. The two are OR-ed inside one parenthesis.
            string winClause = ar.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string unixClause = ar.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);

            string whereClause = "(" + winClause + "OR" + unixClause + ")";

            var columns = GetColumns();

            var bHaveThisColumn = true;

            StringBuilder selectClause = new StringBuilder();
            foreach (Enum column in columns)
            {
                string columnName = column.ToString();
                // The audit store id is not read from a table. The argument is written as a
                // literal with the column's enum name as alias, e.g. auditStoreId 5 gives "5 AS
                // [AuditStoreId]".
                string sqlColumn = (columnName == Session.AuditStoreId.ToString()) ?
                    SqlHelper.Build(auditStoreId, "AS", string.Format("[{0}]", Session.AuditStoreId.ToString()))
                    : SqlHelper.Build(column);

                // bHaveThisColumn marks the first column, so commas go only between items.
                if (bHaveThisColumn)
                {
                    selectClause.Append(sqlColumn);
                    bHaveThisColumn = false;
                }
                else
                {
                    selectClause.AppendFormat(",{0}", sqlColumn);
                }
            }

            string strSelectedColumns = selectClause.ToString();

            // prepare for TBL_AuditTrailEventParameterValues join
            List<string> listOrConditions = new List<string>();

            string strOr = string.Empty;
            if (!string.IsNullOrEmpty(eventRoles))
            {
                // Roles are matched as values of the parameter named "role", with SQL parameters
                // rooted at "eventrole".
                strOr = BuildAuditTrailEventParameterValueSql("role", eventRoles, "eventrole", ref parameters);
                if (!string.IsNullOrEmpty(strOr))
                {
                    listOrConditions.Add(strOr);
                }
            }

            if (!string.IsNullOrEmpty(eventParams))
            {
                // split by ")" first
                string[] allParams = eventParams.Split(new char[] { ')' });
                // eventParams has the form "(name=value)(name=value)". Splitting on ')' gives
                // "(a=1)", "(b=2)" and a trailing "", so the loop skips the last element.
                // The leading spaces and '(' are dropped; a piece without '=' is skipped.
                for (int i = 0; i < allParams.Length -1; i++) // last string is empty
                {
                    string param = allParams[i];
                    // remove leading "("
                    string[] nameAndValue = param.TrimStart(' ', '(').Split(new char[] { '=' });
                    // A piece with no '=' is skipped. With more than one '=', only the text
                    // between the first two is used, e.g. "(a=b=c)" gives name "a" and value "b".
                    if (nameAndValue.Length < 2)
                    {
                        continue;
                    }

                    // The prefix follows the piece position, e.g. "eventparam1", "eventparam2", so
                    // each filter binds distinct parameter names. Skipped pieces leave gaps in the
                    // numbering.
                    string paramPrefix = string.Format("eventparam{0}", i+1);
                    string strPar = BuildAuditTrailEventParameterValueSql(nameAndValue[0], nameAndValue[1], paramPrefix, ref parameters);
                    if (!string.IsNullOrEmpty(strPar))
                    {
                        listOrConditions.Add(strPar);
                    }
                }
            }

            // structure:
            // key: event category
            // value: list of event id
            Dictionary<string, List<int>> dictCategoryEventIds = new Dictionary<string, List<int>>();
            List<int> ids = null;
            // Collects the category and event id pairs that match the type, roles, level and
            // database, grouped by category. If the lookup returns nothing, no category or event
            // id condition is added.
            foreach (var idCategory in AuditEventLookupEventCategoryAndId.RunSql(new AuditEventLookupEventCategoryAndId.Input(eventType, eventRoles, eventLevel, auditDatabaseId)))
            {
                // do category
                if (!dictCategoryEventIds.ContainsKey(idCategory.Category))
                {
                    ids = new List<int>();
                    ids.Add(idCategory.EventId);
                    dictCategoryEventIds.Add(idCategory.Category, ids);
                }
                else
                {
                    dictCategoryEventIds[idCategory.Category].Add(idCategory.EventId);
                }
            }

            string eventIdCategoryId = BuildCategoryEventIdSql(dictCategoryEventIds);

            // Username and machine follow the caller's exactSearch choice. The time condition is
            // built with false as its last argument.
            string userNameSqlString = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEvent.Username, username, "username", ref parameters, exactSearch);
            string machineSqlString = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEvent.Machine, machine, "machine", ref parameters , exactSearch);
            string dateTimeSqlString = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, datetime, false);

            // The parameter-value tables are LEFT JOINed, so events without parameter rows still
            // match when no role or parameter filter is given. When filters are present, the
            // ParameterPosition = Parameter condition pairs each value row with its own parameter
            // definition. The level is written as a quoted literal.
            string sql = SqlHelper.Build(
                "SELECT DISTINCT", strSelectedColumns,
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent), "ON", AuditTrailEvent.Id, "=", BaseAuditTrailEvent.Id,
                // have to use left join here
                "LEFT JOIN", typeof(AuditTrailEventParameterValues), "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                "LEFT JOIN", typeof(AuditParameter), "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditEventStrings), "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory), "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(BaseAuditEventGroup), "ON (", BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category, "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")",
                "WHERE", whereClause,
                // need this condition to match which role exists in the whole parameter string
                string.IsNullOrEmpty(eventRoles) && string.IsNullOrEmpty(eventParams) ? string.Empty : SqlHelper.Build(" AND ", "(", AuditTrailEventParameterValues.ParameterPosition, "=", AuditParameter.Parameter, ")"),
                eventIdCategoryId,
                userNameSqlString,
                machineSqlString,
                dateTimeSqlString,
                eventLevel == -1 ? string.Empty : SqlHelper.Build("AND (", BaseAuditEventGroup.Level,"=", string.Format("'{0}'",eventLevel), ")")
                );

            // ORDER BY is appended once, after any INTERSECT, so it sorts the combined result.
            string postFix = SqlHelper.Build("ORDER BY", AuditTrailEvent.EventTime, "DESC");

            StringBuilder sb = new StringBuilder();
            // Each role or parameter condition gets its own full copy of the query, and the copies
            // are INTERSECTed. An event is returned only if every condition matches one of its
            // parameter rows, which one WHERE over a single joined row could not express. For
            // example, a role plus one parameter gives "((sql AND role)) INTERSECT ((sql AND
            // param))" and then ORDER BY.
            if (listOrConditions.Count > 0)
            {
                sb.Append("(");
                for (int i = 0; i < listOrConditions.Count; i++ )
                {
                    sb.Append("(");
                    sb.Append(sql);
                    sb.Append(listOrConditions[i]);
                    sb.Append(")");
                    if (i != listOrConditions.Count -1)
                    {
                        sb.Append(" INTERSECT ");
                    }
                }
                sb.Append(")");
            }
            else
            {
                sb.Append(sql);
            }
            sb.Append(postFix);
            
            string sqlCommand = sb.ToString();

            SqlConnection conn = null;
            // Set whenever an exception is rethrown, so the finally block leaves the open result
            // set alone instead of ending it.
            bool bWantToSendResult = false;

            // this must be the first statement to enter List<SqlMetaData> mode.
            SqlDataRecord dataRecord = CreateDataRecord();

			try
			{
                // Create connection
                conn = new SqlConnection(ar.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, string.Format("sql = {0}", sqlCommand));

                // Starting the result set sends the column schema first. Each row then reuses the
                // same record before SendResultsRow.
                SqlContext.Pipe.SendResultsStart(dataRecord);

                using (SqlCommand command = SqlHelper.CreateCommand(conn, sqlCommand))
                {
                    // The list holds every parameter bound by the helper builders, in the order
                    // they were added.
                    command.Parameters.AddRange(parameters.ToArray());

                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, dataRecord);
                            SqlContext.Pipe.SendResultsRow(dataRecord);
                        }
                    }
                    catch (Exception)
                    {
                        // The command is cancelled before the reader is closed in finally, so the
                        // remaining rows are not read.
                        command.Cancel();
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
                // After sending has begun, the SqlException is rethrown unchanged. Before that, it
                // is reported as a RAISERROR carrying the number and message, e.g. "208 - Invalid
                // object name ...".
                if (SqlContext.Pipe.IsSendingResults)
                {
                    bWantToSendResult = true;
                    throw;
                }
                else
                {
                    RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
                }
            }
            catch (Exception)
            {
                // Any other exception is always rethrown.
                bWantToSendResult = true;
                throw;
            }
            finally
            {
                // conn could be null in the case exception occurs when executing "new SqlConnection"
                if (conn != null)
                {
                    conn.Close();
                }

                // The result set is ended only when it was started and no exception is on its way
                // out.
                if (SqlContext.Pipe.IsSendingResults && !bWantToSendResult)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }


        /// <summary>
        /// Sends a severity 16 RAISERROR whose state is the byte value of the ErrorState member.
        /// Quotes in the message are doubled, e.g. can't becomes 'can''t'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            int iState = (byte)error;
            string strState = iState.ToString();

            string embeddedError1 = string.Format("'{0}'", msg.Replace("'", "''"));
            string sqlRaiseError = SqlHelper.Build("RAISERROR (", embeddedError1, ",16,", strState, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(sqlRaiseError))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Builds the streamed row schema from each column's ColumnAttribute, with the name taken
        /// from SqlHelper.Build(column), trimmed. Columns without the attribute, and Decimal
        /// columns without MaxLength, add no field.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> parameters = new List<SqlMetaData>();
            var columns = GetColumns();

            foreach (Enum column in columns)
            {
                FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute columnAttribute = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;

                if (columnAttribute != null)
                {
                    // for Decimal, the precision is defined by Length. the Scale is hard
                    // coded as 0 for the moment
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        if (columnAttribute.MaxLength.HasValue)
                        {
                            // For Decimal, MaxLength is used as the precision (cast to byte) and
                            // the scale is 0.
                            parameters.Add(new SqlMetaData(SqlHelper.Build(column).Trim(),
                                        columnAttribute.Type,
                                        (byte)columnAttribute.MaxLength.Value,
                                        0));
                        }
                    }
                    else
                    {
                        parameters.Add(columnAttribute.MaxLength.HasValue
                            ? new SqlMetaData(SqlHelper.Build(column).Trim(),
                                        columnAttribute.Type,
                                        columnAttribute.MaxLength.Value)
                            : new SqlMetaData(SqlHelper.Build(column).Trim(),
                                        columnAttribute.Type));
                    }
                }
            }

            return new SqlDataRecord(parameters.ToArray());
        }

        /// <summary>
        /// Copies reader values by ordinal into the record, for as many fields as the record has.
        /// This relies on the SELECT list and the record schema both following GetColumns order.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;
            object[] fieldValues = new object[fieldCount];

            for (int i = 0; i < fieldCount; i++)
            {
                fieldValues[i] = reader[i];
            }

            record.SetValues(fieldValues);
        }

        /// <summary>
        /// Holds the fixed, ordered list of the 13 result columns. Changing the order changes the
        /// SELECT list, the record schema and the ordinal map together.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] columns = new Enum[]
            {  
                /*Tables*/ AuditTrailEvent.UniqueId,
                /*Tables*/ BaseAuditTrailEvent.EventName,
                /*Tables*/ BaseAuditTrailEvent.CategoryID,
                /*Tables*/ BaseAuditTrailEvent.EventID,
                /*Tables*/ AuditTrailEvent.SessionID,
                /*Tables*/ Session.AuditStoreId,
                /*Tables*/ AuditTrailEvent.EventTime,
                /*Tables*/ AuditTrailEvent.Machine,
                /*Tables*/ AuditTrailEvent.Username,
                /*Tables*/ AuditTrailEvent.Parameters,
                /*Tables*/ BaseAuditEventGroup.Level,
                /*Tables*/ BaseAuditEventGroup.AuditEventType,
                /*Tables*/ AuditEventStrings.FormatString
            };

            return columns;
        }

        /// <summary>
        /// Maps each position to its column, e.g. 0 to AuditTrailEvent.UniqueId and 5 to
        /// Session.AuditStoreId, so client rows can be read by ordinal.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var ordinalToColumnMap = new Dictionary<int, Enum>();
            var columns = GetColumns();

            int ordinal = 0;
            foreach (Enum column in columns)
            {
                ordinalToColumnMap[ordinal] = column;
                ordinal++;
            }

            return ordinalToColumnMap;
        }

        /// <summary>
        /// Holds the procedure's search arguments except clientVersion and auditStoreId, which
        /// Execute supplies itself.
        /// </summary>
        public struct Input
        {
            public string UserName;
            public string MachineName;
            public string Datetime;
            public string EventType;
            public short EventLevel;
            public string EventRoles;
            public string EventParams;
            public int AuditDatabaseId;
            public bool ExactSearch;

            public Input(string username, string machinename, string datetime, string eventType, short eventLevel, string eventRoles, string eventParams, int auditDatabaseId, bool exactSearch)
            {
                this.UserName = username;
                this.MachineName = machinename;
                this.Datetime = datetime;
                this.EventType = eventType;
                this.EventLevel = eventLevel;
                this.EventRoles = eventRoles;
                this.EventParams = eventParams;
                this.AuditDatabaseId = auditDatabaseId;
                this.ExactSearch = exactSearch;
            }
        }

        /// <summary>
        /// Runs as an iterator, so no lookup or query starts until the result is enumerated. The
        /// first lookup resolves the database id to its audit store, and the second checks that the
        /// store exists. Either lookup throws when it returns no rows.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, AuditEventGetEvent.Input input)
        {
            Dictionary<int, Enum> ordinalToColumnMap = GetOrdinalToColumnMap();

            // Despite its name, this holds the database id given in the input.
            int auditStoreId = input.AuditDatabaseId;
            AuditStoreDatabaseGetByIdV1.Output result1 = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditStoreId));
            if(result1.Count <= 0)
            {
                var message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditStoreId);
                throw new Exception(message);
            }

            AuditStoreGetByIdV3.Output result = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(result1.AuditStoreId));
            if (result.Count <= 0)
            {
                var message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", result1.AuditStoreId);
                throw new Exception(message);
            }

            // Despite its name, this holds the audit store id found by the first lookup, and it is
            // sent as @AuditStoreId.
            int auditDatabaseId = result1.AuditStoreId;

            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = SqlHelper.CreateCommand(connection, "AuditEventGetEvent", true))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // Null username, machine, datetime, roles and params are sent as empty
                        // strings, which the procedure treats as "no filter". eventType is passed
                        // unchanged.
                        command.Parameters.AddWithValue("@username", input.UserName == null ? (object)string.Empty : input.UserName);
                        command.Parameters.AddWithValue("@machine", input.MachineName == null ? (object)string.Empty : input.MachineName);
                        command.Parameters.AddWithValue("@datetime", input.Datetime == null ? (object)string.Empty : input.Datetime);
                        command.Parameters.AddWithValue("@eventType", input.EventType);
                        command.Parameters.AddWithValue("@eventLevel", input.EventLevel);
                        command.Parameters.AddWithValue("@eventRoles", input.EventRoles == null ? (object)string.Empty : input.EventRoles);
                        command.Parameters.AddWithValue("@eventParams", input.EventParams == null ? (object)string.Empty : input.EventParams);
                        // @AuditStoreId receives the resolved store id and @auditDatabaseId the
                        // original database id.
                        command.Parameters.AddWithValue("@AuditStoreId", auditDatabaseId);
                        command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                        command.Parameters.AddWithValue("@exactSearch", input.ExactSearch);
                        // The finally block closes the reader even when the caller stops
                        // enumerating early, because disposing the iterator runs it.
                        SqlDataReader resultReader = command.ExecuteReader();
                        try
                        {
                            while (resultReader.Read())
                            {
                                // Each row is turned into an output through the position-to-column
                                // map.
                                yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, resultReader);
                            }
                        }
                        finally
                        {
                            resultReader.Close();
                        }
                    }
                }
            }
        }
    }
}
