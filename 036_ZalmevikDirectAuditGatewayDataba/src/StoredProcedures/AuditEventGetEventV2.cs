/*
 * Searches audit trail events in one audit store database for a SQL CLR stored procedure, streams
 * the matching rows back through SqlContext.Pipe, and offers a client-side Execute that calls that
 * procedure by name. The procedure checks the client version and the caller's rights, then
 * composes one SELECT from the username, machine, time, event type, role, level and name=value
 * parameter filters. Each role or parameter condition gets its own copy of the core query, and the
 * copies are combined with INTERSECT. GetColumns is the single column list behind the SELECT, the
 * streamed record's metadata and Execute's ordinal map, so all three follow its order. Execute
 * resolves the audit store id from the database id before invoking the procedure and yields rows
 * lazily.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using Zalmevik.DirectAudit.Common.Configuration;
    using Zalmevik.DirectAudit.Common.Configuration.HelperFunction;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.Common.SqlClr.Schema;
    using Zalmevik.DirectAudit.GatewayDatabase.Enums;
    using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;

    /// <summary>
    /// handle the request about all audit events
    /// </summary>
    [ContainsStoredProcedure]
    public class AuditEventGetEventV2
    {
        /// <summary>
        /// Build the parameter values sql.
        /// </summary>
        /// <param name="paramName">Param name.</param>
        /// <param name="paramValues">Param values.</param>
        /// <param name="parameterPrefix">The prefix for parameter name.</param>
        /// <param name="parameters">The reference for sql parameter list.</param>
        /// <returns>The event parameter sql.</returns>
        private static string BuildAuditTrailEventParameterValueSql(string paramName, string paramValues,
            string parameterPrefix, ref List<SqlParameter> parameters)
        {
            // Callers add the fragment only when it is non-empty, so a missing name or missing
            // values adds no condition at all.
            if (string.IsNullOrEmpty(paramName) || string.IsNullOrEmpty(paramValues))
            {
                return string.Empty;
            }

            StringBuilder sqlBuilder = new StringBuilder();
            // The value condition is built against the parameter's text value, and the last
            // argument is fixed to true. That is the position where the username and machine
            // searches pass the caller's exactSearch flag.
            string paramSearch = SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEventParameterValues.TextValue,
                paramValues, parameterPrefix, ref parameters, true);
            // Every call gets its own prefix ("eventrole", "eventparam1", "eventparam2" and so on)
            // because all fragments add to one shared parameter list, which later goes onto a
            // single command. For example, prefix "eventparam2" names the parameter
            // "@eventparam2".
            string paramNameParameter = string.Format("@{0}", parameterPrefix);
            // The value condition is placed directly after the name comparison with no connective
            // between them. With prefix "eventrole" the result looks like "( [AuditParameter].Name
            // = @eventrole <value condition> )".
            string sqlBody = string.Format("( [AuditParameter].Name = {0} {1} )", paramNameParameter,
                paramSearch);
            parameters.Add(new SqlParameter(paramNameParameter, paramName));
            // The leading AND is needed because the caller appends this fragment straight after
            // the core query's WHERE clause.
            sqlBuilder.Append("AND ");
            sqlBuilder.Append(sqlBody);
            return sqlBuilder.ToString();
        }

        /// <summary>
        /// Build the filter category and event pair sql.
        /// </summary>
        /// <param name="dictCategoryEventIds">The dictionary for category and event id pairs.</param>
        /// <returns>The event category and id paire sql.</returns>
        private static string BuildCategoryEventIdSql(Dictionary<string, List<int>> dictCategoryEventIds)
        {
            // An empty dictionary returns an empty string, so the query gets no category or event
            // id restriction at all. It is not narrowed to nothing.
            string sql = string.Empty;
            if (dictCategoryEventIds.Count > 0)
            {
                int count = 0;
                StringBuilder sqlBuilder = new StringBuilder();
                // Builds one OR'ed group per category, closed by a single final parenthesis. For
                // example, {"A":[1,2], "B":[5]} gives roughly " AND ( ((Category = N'A') AND (
                // EventID IN ( 1,2 ))) OR ((Category = N'B') AND ( EventID IN ( 5 ))) )".
                sqlBuilder.Append(" AND ( ");
                foreach (string str in dictCategoryEventIds.Keys)
                {
                    sqlBuilder.Append("(");
                    // Single quotes in the category name are doubled so that the name stays inside
                    // the N'...' literal.
                    string categorySql = SqlHelper.Build("(", AuditTrailCategory.Category, "=", "N'" + str.Replace("'", "''") + "'", ")");
                    sqlBuilder.Append(categorySql);
                    sqlBuilder.Append(" AND ");
                    string eventIdStart = SqlHelper.Build("( ", BaseAuditTrailEvent.EventID, " IN ( ");
                    StringBuilder eventIdBuilder = new StringBuilder(eventIdStart);
                    // The IN list is never empty here, because the caller creates each key
                    // together with its first event id.
                    for (int i = 0; i < dictCategoryEventIds[str].Count; i++)
                    {
                        eventIdBuilder.Append(dictCategoryEventIds[str][i].ToString());
                        if (i != dictCategoryEventIds[str].Count - 1)
                        {
                            eventIdBuilder.Append(",");
                        }
                    }

                    // The three parentheses close, in order, the IN list, the event id group and
                    // the per-category group opened above.
                    eventIdBuilder.Append(" )))");
                    sqlBuilder.Append(eventIdBuilder);
                    // count tracks the key's position so that the last category closes the outer
                    // group instead of adding another OR.
                    if (count != dictCategoryEventIds.Count - 1)
                    {
                        sqlBuilder.Append(" OR ");
                    }
                    else
                    {
                        sqlBuilder.Append(" )");
                    }

                    count++;
                }

                sql = sqlBuilder.ToString();
            }

            return sql;
        }

        /// <summary>
        /// Gets  the events from database.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="username">Accociated username.</param>
        /// <param name="machine">The endpoint machine name.</param>
        /// <param name="datetime">The audit event's time.</param>
        /// <param name="eventType">The event type.</param>
        /// <param name="eventLevel">The event level.</param>
        /// <param name="eventRoles">The admin role.</param>
        /// <param name="eventParams">The parameter value of the audit.</param>
        /// <param name="auditStoreId">The audit store id.</param>
        /// <param name="auditDatabaseId">The audit database id.</param>
        /// <param name="exactSearch">The exact search.</param>
        [SqlProcedure(Name = "AuditEventGetEventV2")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string username,
                                                               string machine, string datetime,
                                                               string eventType, short eventLevel,
                                                               string eventRoles, string eventParams,
                                                               int auditStoreId,
                                                               int auditDatabaseId,
                                                               bool exactSearch)
        {
            // The version check runs before any rights lookup or query.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Rights are read over the calling session's in-process context connection.
            AccessRight accessRight = new AccessRight("context connection=true");
            // Either the audit right or the manage-audit-role right is enough. Without both,
            // RAISERROR is sent with severity 16 and state 127, no result set starts and no query
            // runs.
            if ((!accessRight.CanPerformAudit) &&
                (!accessRight.CanManageAuditRole))
            {
                const int AccessDeniedId = 127;
                string sql = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", AccessDeniedId);
                using (SqlCommand cmd = SqlHelper.CreateCommand(sql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }
            else
            {
                // Read-right clauses for Windows and Unix audit trails are OR'ed inside one
                // parenthesis, so an event readable under either passes.
                string whereClauseWithReadRightonWindowsDB = accessRight
                    .GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read,
                        typeof(WindowsAudit), true);
                string whereClauseWithReadRightonUnixDB = accessRight
                    .GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit),
                        true);
                string whereCondition = "(" + whereClauseWithReadRightonWindowsDB + "OR" +
                                        whereClauseWithReadRightonUnixDB + ")";
                List<SqlParameter> parameters = new List<SqlParameter>();
                // This is the same list that CreateDataRecord turns into the record metadata, so
                // the SELECT columns and the record fields stay in the same order.
                Enum[] columns = AuditEventGetEventV2.GetColumns();

                // add prefix for Session.AuditStoreId
                bool bFirst = true;
                var columnBuilder = new StringBuilder();
                foreach (Enum column in columns)
                {
                    string col = column.ToString();
                    // The audit store id column is not read from the joined Session table. The
                    // caller's auditStoreId goes in as a literal aliased to that column's name, so
                    // 3 becomes something like "3 AS [AuditStoreId]".
                    if (col == Session.AuditStoreId.ToString())
                    {
                        col = SqlHelper.Build(auditStoreId, "AS", String.Format("[{0}]", Session.AuditStoreId));
                    }
                    else
                    {
                        col = SqlHelper.Build(column);
                    }
                    // bFirst keeps a comma from leading the list; every later column is prefixed
                    // with one.
                    if (bFirst)
                    {
                        columnBuilder.Append(col);
                        bFirst = false;
                    }
                    else
                    {
                        columnBuilder.AppendFormat(",{0}", col);
                    }
                }

                string columnsToBeSelect = columnBuilder.ToString();
                var paramSearchs = new List<String>();
                string paramRoleSearch = string.Empty;

                // Roles are matched as the values of the event parameter named "role", and they
                // become the first INTERSECT branch.
                if (!string.IsNullOrEmpty(eventRoles))
                {
                    paramRoleSearch = BuildAuditTrailEventParameterValueSql("role", eventRoles, "eventrole",
                        ref parameters);
                    if (!string.IsNullOrEmpty(paramRoleSearch))
                    {
                        paramSearchs.Add(paramRoleSearch);
                    }
                }

                if (!string.IsNullOrEmpty(eventParams))
                {
                    // Groups are expected as "(name=value)" pairs. "(path=/tmp)(mode=rw)" splits
                    // into "(path=/tmp", "(mode=rw" and "". The loop stops before the last
                    // element, so text after the final ')' is ignored.
                    var paramNameValueGroup = eventParams.Split(new char[] { ')' });
                    for (int i = 0; i < (paramNameValueGroup.Length - 1); i++)
                    {
                        var paramNameValueStr = paramNameValueGroup[i];
                        // The leading spaces and '(' of each group are dropped; a group without
                        // '=' is skipped.
                        var paramNameValue = paramNameValueStr.TrimStart(' ', '(').Split(new char[] { '=' });
                        if (paramNameValue.Length < 2)
                        {
                            continue;
                        }
                        // The prefix number comes from the group's position, so a skipped group
                        // leaves a gap, but names stay unique. The third group gets "eventparam3".
                        var parameterPrefix = string.Format("eventparam{0}", i + 1);
                        var paramSearch = BuildAuditTrailEventParameterValueSql(paramNameValue[0],
                            paramNameValue[1], parameterPrefix, ref parameters);

                        if (!string.IsNullOrEmpty(paramSearch))
                        {
                            paramSearchs.Add(paramSearch);
                        }
                    }
                }

                // Lookup rows are grouped by category so that each category produces one "category
                // AND EventID IN (...)" pair.
                var dictCategoryEventIds = new Dictionary<string, List<int>>();
                List<int> eventIds = null;
                // The event type, roles, level and database id decide which category and event id
                // pairs are allowed; they are not matched against the event rows directly.
                foreach (AuditEventLookupEventCategoryAndId.Output v in AuditEventLookupEventCategoryAndId.RunSql(
                    new AuditEventLookupEventCategoryAndId.Input(eventType, eventRoles,
                        eventLevel, auditDatabaseId)))
                {
                    // slim the audit events
                    if (!dictCategoryEventIds.ContainsKey(v.Category))
                    {
                        eventIds = new List<int>();
                        eventIds.Add(v.EventId);
                        dictCategoryEventIds.Add(v.Category, eventIds);
                    }
                    else
                    {
                        dictCategoryEventIds[v.Category].Add(v.EventId);
                    }
                }

                string categoryFilter = AuditEventGetEventV2.BuildCategoryEventIdSql(dictCategoryEventIds);

                // Username and machine conditions follow the caller's exactSearch, unlike the role
                // and parameter conditions above.
                string usernameSearch =
                    SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEvent.Username, username,
                        "username",
                        ref parameters, exactSearch);

                string machineSearch =
                    SearchHelper.BuildMultiSearchConditionalSql(AuditTrailEvent.Machine, machine, "machine",
                        ref parameters, exactSearch);
                string datetimeSearch = SearchHelper.BuildTimeSearchConiditionSql(
                    AuditTrailEvent.EventTime, datetime, false);

                // TOP (65536) caps each core query, including each INTERSECT branch. DISTINCT
                // collapses the repeated rows that arise when one event joins to several parameter
                // values, since no parameter value column is selected.
                string sqlCore = SqlHelper.Build(
                    "SELECT DISTINCT TOP (65536)", columnsToBeSelect,
                    "FROM", typeof(AuditTrailEvent),
                    "INNER JOIN", typeof(BaseAuditTrailEvent),
                    "ON", AuditTrailEvent.Id, "=", BaseAuditTrailEvent.Id,
                    "LEFT JOIN", typeof(AuditTrailEventParameterValues),
                    "ON", AuditTrailEventParameterValues.EventInstanceId, "=", AuditTrailEvent.UniqueId,
                    "LEFT JOIN", typeof(AuditParameter),
                    "ON", AuditParameter.AuditEventID, "=", AuditTrailEvent.Id,
                    "LEFT JOIN", typeof(Session),
                    "ON", Session.SessionId, "=", AuditTrailEvent.SessionID,
                    "INNER JOIN", typeof(AuditEventStrings),
                    "ON", AuditEventStrings.Id, "=", BaseAuditTrailEvent.Id,
                    "INNER JOIN", typeof(AuditTrailCategory),
                    "ON", AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                    "INNER JOIN", typeof(BaseAuditEventGroup),
                    "ON (", BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category,
                    "AND", BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID, ")",
                    "WHERE", whereCondition,
                    string.IsNullOrEmpty(eventRoles) && string.IsNullOrEmpty(eventParams) ? string.Empty :
                        SqlHelper.Build(" AND ", "(", AuditTrailEventParameterValues.ParameterPosition,
                        "=", AuditParameter.Parameter, ")"),
                    categoryFilter,
                    usernameSearch,
                    machineSearch,
                    datetimeSearch,
                    eventLevel == -1 ? string.Empty :
                        SqlHelper.Build("AND (", BaseAuditEventGroup.Level, "=",
                        string.Format(@"'{0}'", eventLevel), ")"));

                // ORDER BY is appended once, after the whole expression, so it sorts the combined
                // result newest first.
                string orderBy = SqlHelper.Build("ORDER BY", AuditTrailEvent.EventTime, "DESC");

                // Construct the full SQL Query
                StringBuilder sqlBuilder = new StringBuilder();
                // Each joined row carries one parameter, so ANDing two name conditions in one
                // WHERE could never match. Instead every condition filters its own copy of sqlCore
                // and INTERSECT keeps only events found in all copies. Two conditions give "((core
                // p1) INTERSECT (core p2))ORDER BY ...".
                if (paramSearchs.Count > 0)
                {
                    sqlBuilder.Append("(");
                    for (int i = 0; i < paramSearchs.Count; i++)
                    {
                        sqlBuilder.Append("(");
                        sqlBuilder.Append(sqlCore);
                        sqlBuilder.Append(paramSearchs[i]);
                        sqlBuilder.Append(")");
                        if (i != paramSearchs.Count - 1)
                        {
                            sqlBuilder.Append(" INTERSECT ");
                        }
                    }

                    sqlBuilder.Append(")");
                }
                else
                {
                    sqlBuilder.Append(sqlCore);
                }

                sqlBuilder.Append(orderBy);

                string sql = sqlBuilder.ToString();



                // cnn starts as null so that the finally block can tell whether a connection was
                // created.
                SqlConnection cnn = null;
                // Set when an exception is being rethrown, so the finally block does not end a
                // result set that is failing.
                bool bRuntimeException = false;
                try
                {
                    // The record is built before connecting, and one instance is reused for every
                    // row sent.
                    var record = AuditEventGetEventV2.CreateDataRecord();
                    // Rows come from the audit store database chosen by id, over a separate
                    // connection, not the context connection.
                    cnn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                    cnn.Open();

                    SqlTrace.Trace(cnn, String.Format("sql = {0}", sql));

                    // The result set starts before the query runs, so the caller gets the column
                    // shape even when no rows match.
                    SqlContext.Pipe.SendResultsStart(record);
                    using (SqlCommand cmd = SqlHelper.CreateCommand(cnn, sql))
                    {
                        //Add the parameters
                        cmd.Parameters.AddRange(parameters.ToArray());
                        // Parameters collected by the search builders are attached here, so every
                        // name used in sql must have an entry in parameters.
                        SqlDataReader reader = cmd.ExecuteReader();

                        try
                        {
                            while (reader.Read())
                            {
                                AuditEventGetEventV2.PublishDataRecord(reader, record);
                                SqlContext.Pipe.SendResultsRow(record);
                            }
                        }
                        catch (Exception)
                        {
                            // On a read or send failure the command is cancelled before
                            // rethrowing, and the reader is still closed by the finally block.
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
                    // A SqlException after results have started is rethrown as-is. Before that
                    // point it becomes RAISERROR with the EmbeddedError state, and the procedure
                    // returns normally.
                    if (SqlContext.Pipe.IsSendingResults)
                    {
                        bRuntimeException = true;
                        throw;
                    }

                    AuditEventGetEventV2.RaiseError(ErrorState.EmbeddedError, String.Format("{0} - {1}", sqlEx.Number,
                        sqlEx.Message));
                }
                catch (Exception)
                {
                    bRuntimeException = true;
                    throw;
                }
                finally
                {
                    // The connection is closed whether or not the query succeeded. The result set
                    // is ended only if it was started and no exception is propagating.
                    if (cnn != null)
                    {
                        cnn.Close();
                    }

                    if (SqlContext.Pipe.IsSendingResults && !bRuntimeException)
                    {
                        SqlContext.Pipe.SendResultsEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Raises the error.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="msg">The MSG.</param>
        private static void RaiseError(ErrorState error, string msg)
        {
            // The error state is the enum's byte value, passed as RAISERROR's state argument with
            // a fixed severity of 16.
            string errNumber = ((byte)error).ToString();
            // Single quotes are doubled for the SQL literal, so a message such as 208 - Invalid
            // object name 'X'. becomes '208 - Invalid object name ''X''.'.
            string errMessage = string.Format("'{0}'", msg.Replace("'", "''"));
            string raiseErrorComm = SqlHelper.Build("RAISERROR (", errMessage, ",16,", errNumber, ")");
            using (SqlCommand cmd = SqlHelper.CreateCommand(raiseErrorComm))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Initializes the columns and create the data record.
        /// </summary>
        /// <returns>The SQL data record.</returns>
        private static SqlDataRecord CreateDataRecord()
        {
            // Metadata is built in GetColumns order. PublishDataRecord copies by position, so the
            // record lines up with the SELECT only when every column yields an entry here.
            List<SqlMetaData> metaData = new List<SqlMetaData>();
            Enum[] columns = AuditEventGetEventV2.GetColumns();
            foreach (Enum column in columns)
            {
                // The ColumnAttribute is found by looking up the enum member's own field by name.
                System.Reflection.FieldInfo fi = column.GetType().GetField(column.ToString());
                Common.SqlClr.ColumnAttribute attr = Attribute.GetCustomAttribute(fi, 
                    typeof(Common.SqlClr.ColumnAttribute)) as Common.SqlClr.ColumnAttribute;
                // A column without the attribute gets no metadata entry.
                if (attr != null)
                {
                    // Decimal columns use MaxLength as the precision with scale 0, and are added
                    // only when MaxLength is set.
                    if (attr.Type == SqlDbType.Decimal)
                    {
                        if (attr.MaxLength != null)
                        {
                            metaData.Add(new SqlMetaData(Common.SqlClr.SqlHelper.Build(column).Trim(),
                                attr.Type, (byte)attr.MaxLength.Value, (byte)0));
                        }
                    }
                    else
                    {
                        // Other types pass MaxLength as the maximum length when it is given;
                        // otherwise the type's default is used.
                        metaData.Add(attr.MaxLength != null
                            ? new SqlMetaData(Common.SqlClr.SqlHelper.Build(column).Trim(),
                                attr.Type, (long)attr.MaxLength.Value)
                            : new SqlMetaData(Common.SqlClr.SqlHelper.Build(column).Trim(), attr.Type));
                    }
                }
            }

            return new SqlDataRecord(metaData.ToArray());
        }

        /// <summary>
        /// Publishes the data record.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="record">The record.</param>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            // The first FieldCount reader columns are copied by ordinal into one array and set on
            // the record in a single call.
            int count = record.FieldCount;
            object[] values = new object[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        ///     Maps the columns.
        /// </summary>
        /// <returns>A enum array</returns>
        private static Enum[] GetColumns()
        {
            // The order here is the SELECT column order, the record field order and Execute's
            // ordinal map, because all three are derived from this array.
            Enum[] columns = 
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
                AuditEventStrings.FormatString,
                Session.ClientName
            };

            return columns;
        }

        /// <summary>
        /// Gets the mapping from the column index to column name
        /// </summary>
        /// <returns>Ordinal to column mappings</returns>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            // Maps each position to the column at that position, for example 0 to UniqueId and 5
            // to Session.AuditStoreId.
            Dictionary<int, Enum> dictionary = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();
            int count = columns.Length;

            for (int i = 0; i < count; i++)
            {
                dictionary[i] = columns[i];
            }

            return dictionary;
        }

        /// <summary>
        /// Input parameters for <see cref="Execute"/> method.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The account name such as user@domain.example.
            /// </summary>
            public string UserName;

            /// <summary>
            /// Host machine which audit event happen.
            /// </summary>
            public string MachineName;

            /// <summary>
            /// Event time or time range.
            /// </summary>
            public string Datetime;

            /// <summary>
            /// Event type.
            /// </summary>
            public string EventType;

            /// <summary>
            /// Event level.
            /// </summary>
            public short EventLevel;

            /// <summary>
            /// Event roles.
            /// </summary>
            public string EventRoles;

            /// <summary>
            /// Event Param list.
            /// </summary>
            public string EventParams;

            /// <summary>
            /// Id of audit store database.
            /// </summary>
            public int AuditDatabaseId;

            /// <summary>
            /// Search event with exact condition.
            /// </summary>
            public bool ExactSearch;

            /// <summary>
            /// Initializes a new instance of the Input struct.
            /// </summary>
            /// <param name="username">The accociated username.</param>
            /// <param name="machinename">The machine name.</param>
            /// <param name="datetime">The event generated time.</param>
            /// <param name="eventType">The event type.</param>
            /// <param name="eventLevel">The event level.</param>
            /// <param name="eventRoles">The event admin role.</param>
            /// <param name="eventParams">The event parameters.</param>
            /// <param name="auditDatabaseId">The audit store databse id.</param>
            /// <param name="exactSearch">Search with full value or part of value.</param>
            public Input(string username, string machinename, string datetime, string eventType,
                short eventLevel, string eventRoles, string eventParams,
                int auditDatabaseId, bool exactSearch)
            {
                // Fields are stored as given; Execute is the step that turns nulls into empty
                // strings.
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
        /// Handle event and return result.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        /// <param name="input">Input value.</param>
        /// <returns>Result enumerator.</returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, AuditEventGetEventV2.Input input)
        {
            // Execute is an iterator, so none of the lookups, exceptions or connections below
            // happen until enumeration begins. The -1 is replaced before use.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;

            // Ordinal to Column mappings
            Dictionary<int, Enum> ordinalToColumnMap = GetOrdinalToColumnMap();
            // The audit database must exist on the server; a Count of zero or less throws before
            // any query runs.
            AuditStoreDatabaseGetByIdV1.Output ret = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(connectionString,
                new AuditStoreDatabaseGetByIdV1.Input (auditDatabaseId));
            if (ret.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store Database information from Audit Server. " +
                    "The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }

            // Get the audit store
            AuditStoreGetByIdV3.Output auditStoreRet = AuditStoreGetByIdV3.ExecuteNonQuery(connectionString,
                new AuditStoreGetByIdV3.Input(ret.AuditStoreId));
            // The owning audit store must exist too, and its id is the one passed to the
            // procedure.
            if (auditStoreRet.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store information from Audit Server. " +
                    "The Audit Store id is: {0}", ret.AuditStoreId);
                throw new Exception(msg);
            }
            auditStoreId = ret.AuditStoreId;
                
            // Open new database connection and command
            using (SqlConnection cnn = new SqlConnection(connectionString))
            {
                // The connection string given is used both for the lookups above and for calling
                // the stored procedure.
                cnn.Open();

                using (SqlCommand cmd = SqlHelper.CreateCommand(cnn, "AuditEventGetEventV2", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                                    
                    // Populate the stored procedure parameters
                    cmd.Parameters.AddWithValue("@username", input.UserName ?? string.Empty);
                    // Null filters are sent as empty strings, which the procedure treats as "no
                    // filter" for username, machine, roles and parameters.
                    cmd.Parameters.AddWithValue("@machine", input.MachineName ?? String.Empty);
                    cmd.Parameters.AddWithValue("@datetime", input.Datetime ?? String.Empty);
                    cmd.Parameters.AddWithValue("@eventType", input.EventType);
                    cmd.Parameters.AddWithValue("@eventLevel", input.EventLevel);
                    cmd.Parameters.AddWithValue("@eventRoles", input.EventRoles ?? String.Empty);
                    cmd.Parameters.AddWithValue("@eventParams", input.EventParams ?? String.Empty);
                    cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    cmd.Parameters.AddWithValue("@exactSearch", input.ExactSearch);

                    // The reader and connection stay open while rows are yielded. They close when
                    // enumeration ends or the enumerator is disposed.
                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Each row is mapped through the ordinal map, which matches the
                            // procedure's column order because both come from GetColumns.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }

            yield break;
        }
    }
}
