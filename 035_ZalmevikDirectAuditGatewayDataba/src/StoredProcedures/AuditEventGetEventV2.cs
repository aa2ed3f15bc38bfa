/*
 * Implements a SQL CLR stored procedure that searches audit trail events the caller may read and
 * streams them back as one result set, plus a client-side Execute wrapper that calls it. The
 * procedure checks the client version and the caller's rights first. It then composes one dynamic
 * SELECT from the fixed column list, the table joins, the per-trail read clause and optional
 * filters on user, machine, time, level, category/event id and event parameters. Each role or
 * event-parameter filter gets its own copy of the base query, and these copies are combined with
 * INTERSECT. GetColumns fixes the column order shared by the SELECT list, the SqlDataRecord
 * metadata and the ordinal map used by Execute.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Transactions;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.GatewayDatabase.Utils;

    /// <summary>
    /// Typed access to stored procedure AuditEventGetEvent
    /// </summary>
    [ContainsStoredProcedure]
    public class AuditEventGetEventV2
    {
        #region BuildAuditTrailEventParameterValueSql

        /// <summary>
        /// Builds SQL filter for event parameter.
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="paramValues"></param>
        /// <param name="parameterPrefix"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        static string BuildAuditTrailEventParameterValueSql(string paramName, string paramValues, string parameterPrefix, ref List<SqlParameter> parameters)
        {
            // An empty name or value produces no filter at all, and both callers add nothing to
            // the INTERSECT list when they get an empty string back.
            if (string.IsNullOrEmpty(paramName) || string.IsNullOrEmpty(paramValues))
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();

            // The value condition on TextValue is built by the shared search helper, which
            // receives the same parameter list and the prefix. The last argument is fixed to true
            // here, whereas the username and machine filters pass the caller's exactSearch in that
            // position.
            string sql = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEventParameterValues.TextValue, paramValues, parameterPrefix, ref parameters, true);
            // The name parameter uses the bare prefix, so prefix "eventparam1" gives
            // "@eventparam1". Each call therefore needs a distinct prefix to keep names unique in
            // the shared list.
            string paramNameParameter = string.Format("@{0}", parameterPrefix);

            // The value condition follows the name comparison with no connector in between, so it
            // has to be empty or carry its own leading connector for the SQL to stay valid.
            string parameterFilterSql = string.Format("( [AuditParameter].Name = {0} {1} )", paramNameParameter, sql);

            parameters.Add(new SqlParameter(paramNameParameter, paramName));

            // The leading AND lets the fragment be appended straight after the complete WHERE
            // clause of a copy of the base query.
            builder.Append("AND ");
            builder.Append(parameterFilterSql);

            return builder.ToString();
        }

        
        #endregion

        #region BuildCategoryEventIdSql

        /// <summary>
        /// Build the audit event category and its event ids filter
        /// </summary>
        /// <param name="dictCategoryEventIds"></param>
        /// <returns></returns>
        static string BuildCategoryEventIdSql(Dictionary<string, List<int>> dictCategoryEventIds)
        {
            // An empty dictionary yields an empty string, so no category or event-id restriction
            // is added when the lookup returns no rows.
            string categoryEventIdSql = string.Empty;

            if (dictCategoryEventIds.Count > 0)
            {
                int categoryCount = 0;
                StringBuilder builder = new StringBuilder();
                // Schematically the result is " AND ( (Category = N'A' AND EventID IN (1,2)) OR
                // (Category = N'B' AND EventID IN (7)) )", with one OR branch per category.
                builder.Append(" AND ( ");
                foreach (string curCategory in dictCategoryEventIds.Keys)
                {
                    builder.Append("(");
                    // Normalize category string
                    string tmpSql = SqlHelper.Build("(", AuditTrailCategory.Category, "=", "N'" + curCategory.Replace("'", "''") + "'", ")");
                    // The category is embedded as a Unicode literal with single quotes doubled,
                    // rather than passed as a parameter.
                    builder.Append(tmpSql);
                    builder.Append(" AND ");

                    // Add event id
                    string eventidSql = SqlHelper.Build("( ", BaseAuditTrailEvent.EventID, " IN ( ");
                    StringBuilder eventIdBuilder = new StringBuilder(eventidSql);

                    List<int> eventids = dictCategoryEventIds[curCategory];
                    // Ids are joined with commas. Each list is created together with its first id,
                    // so the IN list is never empty.
                    for (int j = 0; j < eventids.Count; j++)
                    {
                        eventIdBuilder.Append(eventids[j].ToString());
                        if (j != eventids.Count - 1)
                        {
                            eventIdBuilder.Append(",");
                        }
                    }

                    // The three closing parentheses close, in order, the IN list, the event-id
                    // group and the per-category group opened at the top of the loop.
                    eventIdBuilder.Append(" )))");
                    builder.Append(eventIdBuilder);

                    // The last category closes the outer " AND ( " group instead of appending
                    // another OR.
                    if (categoryCount != dictCategoryEventIds.Count - 1)
                    {
                        builder.Append(" OR ");
                    }
                    else
                    {
                        builder.Append(" )");
                    }

                    categoryCount++;
                }

                categoryEventIdSql = builder.ToString();
            }

            return categoryEventIdSql;
        }
        
        #endregion
        
        /// <summary>
        /// Stored procedure AuditEventGetEvent
        /// </summary>
        [StoredProcedure(ExecuteBy="user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditEventGetEventV2")]
        public static void StoredProcedure(
            string clientVersion,
            string username, 
            string machine,
            string datetime,
            string eventType,
            Int16 eventLevel,
            string eventRoles,
            string eventParams,
            Int32 auditStoreId,
            Int32 auditDatabaseId,
            bool exactSearch
        )
        {

            // The version check runs before any rights lookup or query building.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Rights are resolved through the context connection, so they reflect the session that
            // called the procedure.
            AccessRight accessRight = new AccessRight("context connection=true");

            // Either right is enough to read events; a caller holding neither gets severity-16
            // error 127 sent through the pipe and the search does not run.
            if (
                    !(accessRight.CanPerformAudit || accessRight.CanManageAuditRole)
            )
            {
                // Access denied.
                byte errorNumber = 127;
                string strSelect = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorNumber);
                using (SqlCommand cmd = SqlHelper.CreateCommand(strSelect))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }


            // Fix for 13935: Guest user with audit right can't read security log
            // Filter the audit trail by select permission only
            string windowsAuditTrailWhere = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string unixAuditTrailWhere = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // The Windows and Unix read clauses are OR-ed inside one pair of parentheses. This
            // keeps every later AND filter applying to both kinds of trail.
            string auditTrailWhere = "(" + windowsAuditTrailWhere + "OR" + unixAuditTrailWhere + ")";

            // One parameter list is shared by all filter builders and attached to the single final
            // command, so every parameter name across all filters must be unique.
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Build the columns to display
            System.Enum[] columns = GetColumns();
            bool first = true;
            StringBuilder sbSelect = new StringBuilder();
            foreach (System.Enum column in columns)
            {
                // The Session.AuditStoreId column is replaced by the procedure argument as a
                // constant aliased to that column's name. For example, auditStoreId 3 gives "3 AS
                // [AuditStoreId]", so every row reports the requested store instead of the joined
                // Session value.
                string columnName = column.ToString() == Session.AuditStoreId.ToString() ? SqlHelper.Build(auditStoreId, "AS", string.Format("[{0}]", Session.AuditStoreId.ToString())) : SqlHelper.Build(column);
                // The first flag keeps a comma from being placed before the first column.
                if (first)
                {
                    sbSelect.Append(columnName);
                    first = false;
                }
                else
                {
                    sbSelect.AppendFormat(",{0}", columnName);
                }
            }

            string selectClause = sbSelect.ToString();

            List<string> intersectClause = new List<string>();

            string eventRoleParametersSql = string.Empty;
            // Roles are matched as the event parameter named "role", using the prefix "eventrole",
            // which does not collide with the "eventparamN" prefixes.
            if (!string.IsNullOrEmpty(eventRoles))
            {
                // If the filter has 'eventrole'
                eventRoleParametersSql = BuildAuditTrailEventParameterValueSql("role", eventRoles, "eventrole", ref parameters);

                if (!string.IsNullOrEmpty(eventRoleParametersSql))
                {
                    intersectClause.Add(eventRoleParametersSql);
                }
            }

            if (!string.IsNullOrEmpty(eventParams))
            {
                // If the filter has event parameters
                string[] paramNameValuePairs = eventParams.Split(new[] { ')' });
                // The loop stops before the last piece, so text after the final ')' is never
                // treated as a pair.
                for (int i = 0; i < paramNameValuePairs.Length - 1; i++)
                {
                    string nameValuePair = paramNameValuePairs[i];
                    // The leading spaces and '(' are dropped and the rest is split on '='; a group
                    // without '=' is skipped.
                    string[] nameValue = nameValuePair.TrimStart(' ', '(').Split(new[] { '=' });
                    // Only the first two pieces of the split are used, so any text after a second
                    // '=' is not part of the value.
                    if (nameValue.Length < 2)
                    {
                        continue;
                    }

                    // The prefix comes from the group's index, so a skipped group leaves a gap in
                    // the numbering but names stay unique, such as eventparam1 and eventparam3.
                    string paramValuePrefix = string.Format("eventparam{0}", i + 1);
                    string paramValueSql = BuildAuditTrailEventParameterValueSql(nameValue[0], nameValue[1], paramValuePrefix, ref parameters);

                    if (!string.IsNullOrEmpty(paramValueSql))
                    {
                        intersectClause.Add(paramValueSql);
                    }
                }
            }

            // Build category and event_id filter
            Dictionary<string, List<int>> dictCategoryEventIds = new Dictionary<string, List<int>>();
            List<int> eventIds = null;
            // The lookup uses event type, roles, level and database id. Its rows are grouped into
            // a map from category to the list of event ids in that category.
            foreach (AuditEventLookupEventCategoryAndId.Output lookupOutput in AuditEventLookupEventCategoryAndId.RunSql(new AuditEventLookupEventCategoryAndId.Input(eventType, eventRoles, eventLevel, auditDatabaseId)))
            {
                // The first row for a category creates its list; later rows with the same category
                // append to it.
                if (!dictCategoryEventIds.ContainsKey(lookupOutput.Category))
                {
                    eventIds = new List<int>();
                    eventIds.Add(lookupOutput.EventId);
                    dictCategoryEventIds.Add(lookupOutput.Category, eventIds);
                }
                else
                {
                    dictCategoryEventIds[lookupOutput.Category].Add(lookupOutput.EventId);
                }
            }

            string eventIdSql = BuildCategoryEventIdSql(dictCategoryEventIds);

            // The username and machine filters respect exactSearch. The time filter is built from
            // the datetime string and is not given the parameter list.
            string usernameSql = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEvent.Username, username, "username", ref parameters, exactSearch);
            string machineSql = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEvent.Machine, machine, "machine", ref parameters, exactSearch);
            string datetimeSql = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, datetime, false);

            // DISTINCT collapses the duplicate rows that the parameter-value left joins produce,
            // one per parameter value. The ParameterPosition = Parameter condition pairs each
            // value with its definition and is added only when roles or parameters are filtered.
            // An eventLevel of -1 disables the level filter; any other value is compared as a
            // quoted literal.
            string singleSql = SqlHelper.Build(
                intersectClause.Count > 0 ? "SELECT DISTINCT" : "SELECT DISTINCT TOP (65536)", selectClause, // the TOP of an INTERSECT applies to the intersection
                "FROM", typeof(AuditTrailEvent),
                "INNER JOIN", typeof(BaseAuditTrailEvent),
                    "ON", AuditTrailEvent.Id, "=", BaseAuditTrailEvent.Id,
                "LEFT JOIN", typeof(AuditTrailEventParameterValues), "ON", // for event filters
                AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                "LEFT JOIN", typeof(AuditParameter), "ON",                 // for event filters
                AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                "LEFT JOIN", typeof(Session), "ON",
                Session.SessionId, "=", AuditTrailEvent.SessionID,
                "INNER JOIN", typeof(AuditEventStrings), "ON",
                AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(AuditTrailCategory), "ON",
                AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(BaseAuditEventGroup), "ON (",
                BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category,
                "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")",
                "WHERE", auditTrailWhere,
                (string.IsNullOrEmpty(eventRoles) && string.IsNullOrEmpty(eventParams))
                    ? string.Empty
                    : SqlHelper.Build(" AND ", "(", AuditTrailEventParameterValues.ParameterPosition, "=", AuditParameter.Parameter, ")"), // for event filters
                                eventIdSql,
                                usernameSql,// for username filter
                                machineSql, // for machine filter
                                datetimeSql, // for date filter
                                (eventLevel == -1) ? string.Empty : SqlHelper.Build("AND (", BaseAuditEventGroup.Level, "=", string.Format("'{0}'", eventLevel), ")")
                                );

            // Results are ordered newest first by event time.
            string strOrderby = SqlHelper.Build("ORDER BY", AuditTrailEvent.EventTime, "DESC");

            // DIRECTAUDIT-11651 and DIRECTAUDIT-11652
            //  When events filter selected, a lot more rows examined.
            StringBuilder sqlSb = new StringBuilder();
            // A joined row holds one parameter value, so a single WHERE cannot require two
            // different parameters on the same event. Each fragment therefore runs against its own
            // full copy of the base query, and INTERSECT keeps only events that satisfy all of
            // them. With two fragments the text is "SELECT TOP (65536) * FROM ((base AND f1)
            // INTERSECT (base AND f2)) AS ...".
            if (intersectClause.Count > 0)
            {
                sqlSb.Append("SELECT TOP (65536) * FROM (");
                for (int i = 0; i < intersectClause.Count; i++)
                {
                    sqlSb.Append("(");
                    sqlSb.Append(singleSql);
                    sqlSb.Append(intersectClause[i]);
                    sqlSb.Append(")");
                    if (i != intersectClause.Count - 1)
                    {
                        // we add intersect between parameter name and value
                        sqlSb.Append(" INTERSECT ");
                    }
                }
                // The derived table is aliased with the AuditTrailEvent table name.
                sqlSb.Append(SqlHelper.Build(") AS", typeof(AuditTrailEvent)));
            }
            else
            {
                sqlSb.Append(singleSql);
            }

            // ORDER BY is appended once after the whole INTERSECT expression, so the ordering
            // applies to the combined result, not to each branch. The intersection is named after
            // AuditTrailEvent, so its column name still resolves.
            sqlSb.Append(strOrderby);

            // The connection stays null until it is created, so the finally block can tell whether
            // it needs closing. endResults marks that an exception is propagating and the open
            // result set must not be ended normally.
            System.Data.SqlClient.SqlConnection conn = null;
            bool endResults = false;
            // The record and its metadata are built before the query runs, and the same record
            // instance is reused for every row.
            SqlDataRecord record = CreateDataRecord();
            try
            {
                // The search runs on a separate connection to the audit store database picked by
                // id, not on the context connection used for the rights check.
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();
                SqlTrace.Trace(conn, string.Format("sql = {0}", sqlSb));

                // The result set is opened before the query executes, so any later failure is
                // handled with results already in progress.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand command = SqlHelper.CreateCommand(conn, sqlSb.ToString()))
                {
                    command.Parameters.AddRange(parameters.ToArray());
                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Each row is copied into the shared record and sent immediately, so
                            // nothing is buffered in memory.
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before the reader closes in finally means closing does not
                        // have to read through the remaining rows.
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
                // Once results have started, a SQL error is rethrown and the result set is not
                // ended. If it fails earlier, for example on connecting, the error is reported
                // through RAISERROR and the procedure returns normally.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    endResults = true;
                    throw;
                }
                else
                {
                    RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
                }
            }
            catch (Exception)
            {
                endResults = true;
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }

                // The result set is ended only on the normal path. If a SQL error came before
                // results started, IsSendingResults is false and nothing is sent.
                if (SqlContext.Pipe.IsSendingResults && !endResults)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Sends a severity 16 error whose state is the byte value of the ErrorState member and
        /// whose message is quoted with single quotes doubled.
        /// </summary>
        static void RaiseError(ErrorState error, string msg)
        {
            string errorState = ((byte)error).ToString();
            string esc = string.Format("'{0}'", msg.Replace("'", "''"));
            string sql = SqlHelper.Build("RAISERROR (", esc, ",16,", errorState, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Column metadata comes from the ColumnAttribute on each GetColumns member, and names come
        /// from SqlHelper.Build, trimmed. Decimal uses MaxLength as precision with scale 0. Members
        /// without the attribute, and Decimal members without MaxLength, get no column.
        /// </summary>
        static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> lstColumns = new List<SqlMetaData>();
            System.Enum[] columns = GetColumns();
            foreach (System.Enum column in columns)
            {
                FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attribute != null)
                {
                    if (attribute.Type == SqlDbType.Decimal)
                    {
                        if (attribute.MaxLength != null)
                        {
                            lstColumns.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, (byte)(attribute.MaxLength.Value), (byte)0));
                        }
                    }
                    else
                    {
                        lstColumns.Add(attribute.MaxLength == null ? new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type)
                            : new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, (long)(attribute.MaxLength.Value)));
                    }
                }
            }

            return new SqlDataRecord(lstColumns.ToArray());
        }

        static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // Values are copied by position from the first FieldCount reader columns. The record's
            // columns must therefore line up one to one with the SELECT list built from
            // GetColumns.
            int copied = record.FieldCount; // number of columns to copy over
            object[] values = new object[copied];
            for (int i = 0; i < copied; i++)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        #region Utilities


        /// <summary>
        /// This order drives the SELECT list, the result record metadata and Execute's ordinal map,
        /// so reordering or inserting a member affects all three together.
        /// </summary>
        static System.Enum[] GetColumns()
        {
            System.Enum[] columns = new System.Enum[] {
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
                    AuditEventStrings.FormatString,
                    Session.ClientName
                };
            return columns;
        }

        /// <summary>
        /// The main purpose for doing it is to fetch data by ordinal.
        /// </summary>
        /// <returns></returns>
        static Dictionary<int, System.Enum> GetOrdinalToColumnMap()
        {
            // Maps each position to its enum member, for example 0 to AuditTrailEvent.UniqueId and
            // 5 to Session.AuditStoreId, so Execute can read result columns by ordinal.
            Dictionary<int, System.Enum> ordinalToColumnMap = new Dictionary<int, System.Enum>();

            System.Enum[] columns = GetColumns();
            int numColumn = columns.Length;

            for (int curColumn = 0; curColumn < numColumn; curColumn++)
            {
                ordinalToColumnMap[curColumn] = columns[curColumn];
            }

            return ordinalToColumnMap;
        }
        #endregion



        /// <summary>
        /// Carries the search arguments for Execute. It has no client version or audit store id
        /// field; Execute looks up the store id from the database id.
        /// </summary>
        public struct Input
        {
            public string UserName;
            public string MachineName;
            public string Datetime;
            public string EventType;
            public Int16 EventLevel;
            public string EventRoles;
            public string EventParams;
            public int AuditDatabaseId;
            public bool ExactSearch;


            public Input(string username,
            string machinename,
            string datetime,
            string eventType,
            Int16 eventLevel,
            string eventRoles,
            string eventParams,
            int auditDatabaseId,
            bool exactSearch)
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
        /// Because this is an iterator, the lookups, the connection and the command all run only
        /// when enumeration begins. A missing database or store therefore throws on the first
        /// MoveNext, not at the call.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {

            // The -1 is only a starting value; it is replaced by the looked-up store id before the
            // command is built.
            int auditStoreid = -1;
            Int32 auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, System.Enum> ordinalToColumnMap = GetOrdinalToColumnMap();
            AuditStoreDatabaseGetByIdV1.Output auditStoreDatabaseOutput = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // A Count of zero or less means the audit database id is unknown, and enumeration
            // stops with an exception naming that id.
            if (auditStoreDatabaseOutput.Count <= 0)
            {
                string errorMessage = string.Format(
                    "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(errorMessage);
            }
            // The store lookup is used only as an existence check; just its Count is examined
            // here.
            AuditStoreGetByIdV3.Output auditStoreByIdOutput = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseOutput.AuditStoreId));
            if (auditStoreByIdOutput.Count <= 0)
            {
                string errorMessage = string.Format(
                    "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseOutput.AuditStoreId);
                throw new Exception(errorMessage);
            }
            auditStoreid = auditStoreDatabaseOutput.AuditStoreId;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // The command text is the class name, run as a stored procedure.
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, typeof(AuditEventGetEventV2).Name, true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    {
                        // Null strings are sent as empty strings, which the procedure's
                        // IsNullOrEmpty checks treat as no filter.
                        cmd.Parameters.AddWithValue("@username", (input.UserName ?? string.Empty));
                        cmd.Parameters.AddWithValue("@machine", (input.MachineName ?? string.Empty));
                        cmd.Parameters.AddWithValue("@datetime", (input.Datetime ?? string.Empty));
                        // eventType is passed without a null fallback, unlike the
                        // other strings, so a null here has no empty-string default.
                        cmd.Parameters.AddWithValue("@eventType", input.EventType);
                        cmd.Parameters.AddWithValue("@eventLevel", input.EventLevel);
                        cmd.Parameters.AddWithValue("@eventRoles", (input.EventRoles ?? string.Empty));
                        cmd.Parameters.AddWithValue("@eventParams", (input.EventParams ?? string.Empty));
                        // The store id passed here is the one resolved from the database lookup
                        // above.
                        cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreid);
                        cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                        cmd.Parameters.AddWithValue("@exactSearch", input.ExactSearch);
                    }
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is converted through the ordinal map. The connection and
                            // reader stay open until enumeration finishes or the enumerator is
                            // disposed.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }

                }
            }
        }

    }
}
