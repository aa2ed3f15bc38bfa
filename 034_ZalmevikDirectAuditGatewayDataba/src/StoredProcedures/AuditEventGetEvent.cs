/*
 * Runs a SQL CLR stored procedure that searches audit trail events by user, machine, time, event
 * type, level, roles and named parameters, and streams each matching row back through the SQL
 * pipe. It also has a client-side Execute that calls the same procedure by name. StoredProcedure
 * checks the client version and read permission, then builds one SELECT. The WHERE clause is made
 * from permission clauses, category and event ID pairs returned by
 * AuditEventLookupEventCategoryAndId, and the text filters. Each role or parameter filter becomes
 * its own copy of the query, and the copies are combined with INTERSECT. GetColumns is the single
 * column list behind the SELECT list, the result metadata and the ordinal map, so row values move
 * between them by position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Reflection;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using System.Security.Permissions;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Holds the stored procedure entry point, the SQL fragment builders it uses, and a typed
    /// Execute wrapper with its Input struct.
    /// </summary>
    [Obsolete("19.109.0.0")]
    [ContainsStoredProcedure]
    public class AuditEventGetEvent
    {
        /// <summary>
        /// Turns a semicolon-separated value list into an OR of equality tests on the parameter
        /// TextValue column, prefixed with "AND ". It returns an empty string for null or empty
        /// input, and also for input such as ";;" that splits into nothing. Each value is escaped
        /// with EscapeNormalString and written as an N'' Unicode literal.
        /// </summary>
        private static string BuildAuditTrailParamValuesSql(string eventGroups)
        {
            string[] eventGroupNames = null;
            if (!string.IsNullOrEmpty(eventGroups))
            {
                eventGroupNames = eventGroups.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
            if (eventGroupNames != null && eventGroupNames.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(SqlHelper.Build("AND "));
                for (int i = 0; i < eventGroupNames.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(eventGroupNames[i]))
                    {
                        // The opening parenthesis is written only when the first entry is
                        // non-empty, and the closing one only at the last index. Empty entries, as
                        // in ";admin" or "admin;", are dropped by the split. For "a;b" the result is
                        // "AND ((TextValue=N'a')OR(TextValue=N'b'))".
                        if (i == 0)
                        {
                            sb.Append("(");
                        }
                        string eventGroupSql = SqlHelper.Build("(", AuditTrailEventParameterValues.TextValue, "=", "N'" + StringPredicate.EscapeNormalString(eventGroupNames[i]) + "'", ")");
                        sb.Append(eventGroupSql);
                        if (i != eventGroupNames.Length - 1)
                        {
                            sb.Append("OR");
                        }
                        else
                        {
                            sb.Append(")");
                        }
                    }
                }
                return sb.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Yields an empty string when either the name or the value list is missing, so the caller
        /// can skip the filter. For name "role" and values "admin;ops" it gives roughly "AND (
        /// [AuditParameter].Name = N'role' AND ((TextValue=N'admin')OR(TextValue=N'ops')) )". The
        /// name is escaped the same way as the values.
        /// </summary>
        private static string BuildAuditTrailEventParameterValueSql(string paramName, string paramValues)
        {
            if (string.IsNullOrEmpty(paramName) || string.IsNullOrEmpty(paramValues))
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            string eventParamSql = string.Format("( [AuditParameter].Name = N'{0}' {1} )", StringPredicate.EscapeNormalString(paramName), BuildAuditTrailParamValuesSql(paramValues));
            sb.Append("AND ");
            sb.Append(eventParamSql);
            return sb.ToString();
        }

        /// <summary>
        /// Builds the same OR list as BuildAuditTrailParamValuesSql, but compares against
        /// BaseAuditEventGroup.EventGroup instead of the parameter text value. It is internal, so
        /// code elsewhere in the assembly can reach it.
        /// </summary>
        internal static string BuildAuditTrailEventGroupSql(string eventGroups)
        {
            string[] eventGroupNames = null;
            if (!string.IsNullOrEmpty(eventGroups))
            {
                eventGroupNames = eventGroups.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
            if (eventGroupNames != null && eventGroupNames.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(SqlHelper.Build("AND "));
                for (int i = 0; i < eventGroupNames.Length; ++i)
                {
                    if (!string.IsNullOrEmpty(eventGroupNames[i]))
                    {
                        // Same bracketing rule as the parameter values: the group opens only if
                        // entry 0 is non-empty and closes only at the last index; empty entries
                        // are dropped by the split.
                        if (i == 0)
                        {
                            sb.Append("(");
                        }
                        string eventGroupSql = SqlHelper.Build("(", BaseAuditEventGroup.EventGroup, "=", "N'" + StringPredicate.EscapeNormalString(eventGroupNames[i]) + "'", ")");
                        sb.Append(eventGroupSql);
                        if (i != eventGroupNames.Length - 1)
                        {
                            sb.Append("OR");
                        }
                        else
                        {
                            sb.Append(")");
                        }
                    }
                }
                return sb.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Produces " AND ( ... )" with one bracketed category-plus-event-ID-list term per
        /// dictionary key, joined by OR. For {"Logon": [4624, 4625]} the result is roughly " AND (
        /// ((Category=N'Logon') AND ( EventID IN ( 4624,4625 ))) )". An empty dictionary returns an
        /// empty string, which means no category filter at all.
        /// </summary>
        private static string BuildCategoryEventIdSql(Dictionary<string, List<int>> dictCategoryEventIds)
        {
            string categoryEventIdSql = string.Empty;
            if (dictCategoryEventIds.Count > 0)
            {
                int i = 0;
                StringBuilder sb = new StringBuilder();
                sb.Append(" AND ( ");
                foreach (string category in dictCategoryEventIds.Keys)
                {
                    sb.Append("(");
                    string categorySql = SqlHelper.Build("(", AuditTrailCategory.Category, "=", "N'" + StringPredicate.EscapeNormalString(category) + "'", ")");
                    sb.Append(categorySql);
                    sb.Append(" AND ");
                    // The closing " )))" appended after the loop shuts the IN list, this "(
                    // EventID IN" group and the per-category "(" opened above. Each list built by
                    // StoredProcedure starts with one ID, so the IN list is never empty when it
                    // comes from there.
                    string eventIdSql = SqlHelper.Build("( ", BaseAuditTrailEvent.EventID, " IN ( ");
                    StringBuilder eventList = new StringBuilder(eventIdSql);
                    List<int> eventIds = dictCategoryEventIds[category];
                    for (int j = 0; j < eventIds.Count; ++j)
                    {
                        // Event IDs are ints, so they are written as plain numbers with no quoting
                        // or escaping.
                        eventList.Append(eventIds[j].ToString());
                        if (j != eventIds.Count - 1)
                        {
                            eventList.Append(",");
                        }
                    }
                    eventList.Append(" )))");
                    sb.Append(eventList);
                    // A foreach over Keys gives no index, so the counter i is what detects the
                    // last category: it decides between " OR " and the final " )".
                    if (i != dictCategoryEventIds.Count - 1)
                    {
                        sb.Append(" OR ");
                    }
                    else
                    {
                        sb.Append(" )");
                    }
                    ++i;
                }
                categoryEventIdSql = sb.ToString();
            }
            return categoryEventIdSql;
        }

        [SqlProcedure(Name = "AuditEventGetEvent"), StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string username, string machine, string datetime, string eventType, short eventLevel, string eventRoles, string eventParams, Int32 auditStoreId, Int32 auditDatabaseId, bool exactSearch)
        {
            // The version check runs before any permission lookup or query building.
            StoredProcedureHelper.CheckVersion(clientVersion);

            AccessRight accessRight = new AccessRight("context connection=true");
            // If read permission is missing on the audit database, a severity 16 RAISERROR is sent
            // through the pipe, with 127 as its state argument.
            if (!accessRight.HasAuditEventPermission(auditDatabaseId, AuditTrailRight.Read))
            {
                byte errorNumberBase = 127;
                string errorSql = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", errorNumberBase);
                using (SqlCommand cmd = SqlHelper.CreateCommand(errorSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            // These two clauses limit rows to Windows and Unix audit trails the caller may read.
            // They are joined by OR and wrapped in one pair of parentheses, so they act as a
            // single condition ahead of the AND filters that follow.
            string windowsAuditRightClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string unixAuditRightClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            string extraCond = "(" + windowsAuditRightClause + "OR" + unixAuditRightClause + ")";

            Enum[] columns = GetColumns();
            bool firstColumnName = true;
            StringBuilder sbColumnNames = new StringBuilder();
            foreach (Enum c in columns)
            {
                // The AuditStoreId column is not read from a table. It is selected as the literal
                // auditStoreId argument under that column's name, so with auditStoreId 3 the list
                // contains "3 AS [AuditStoreId]". Every other column is rendered by
                // SqlHelper.Build.
                string columnName = (c.ToString() == Session.AuditStoreId.ToString()) ?
                    SqlHelper.Build(auditStoreId, "AS", string.Format("[{0}]", Session.AuditStoreId.ToString()))
                    : SqlHelper.Build(c);
                if (firstColumnName)
                {
                    sbColumnNames.Append(columnName);
                    firstColumnName = false;
                }
                else
                {
                    sbColumnNames.AppendFormat(",{0}", columnName);
                }
            }
            string columnNames = sbColumnNames.ToString();

            // Each role or named-parameter filter becomes a separate clause. The joins give one
            // row per parameter, so a single row carries only one AuditParameter.Name. Conditions
            // on two names could never hold on the same row, so each clause is run as its own
            // query and the results are intersected further down.
            List<string> intersectClauses = new List<string>();
            string eventRoleSql = string.Empty;
            if (!string.IsNullOrEmpty(eventRoles))
            {
                // Roles are matched as values of the event parameter named "role".
                eventRoleSql = BuildAuditTrailEventParameterValueSql("role", eventRoles);
                if (!string.IsNullOrEmpty(eventRoleSql))
                {
                    intersectClauses.Add(eventRoleSql);
                }
            }

            if (!string.IsNullOrEmpty(eventParams))
            {
                // The list is cut at ')' and the piece after the last ')' is skipped, so the
                // expected form is "(name=v1;v2)(name2=v3)". Each piece drops its leading spaces
                // and '(', then splits on '='; a piece with no '=' is skipped.
                string[] eventParamKeyValuePairList = eventParams.Split(')');
                for (int i = 0; i < eventParamKeyValuePairList.Length - 1; ++i)
                {
                    string paramPair = eventParamKeyValuePairList[i];
                    // Splitting on '=' keeps only the first two pieces: "a=b=c" gives name "a" and
                    // values "b", and the rest is dropped.
                    string[] paramInfo = paramPair.TrimStart(' ', '(').Split('=');
                    if (paramInfo.Length < 2)
                    {
                        continue;
                    }
                    string eventParamNameValuePairSql = BuildAuditTrailEventParameterValueSql(paramInfo[0], paramInfo[1]);
                    if (!string.IsNullOrEmpty(eventParamNameValuePairSql))
                    {
                        intersectClauses.Add(eventParamNameValuePairSql);
                    }
                }
            }

            // Groups the lookup rows by category into ID lists, in the shape
            // BuildCategoryEventIdSql needs. A category seen for the first time gets a new list
            // seeded with its first event ID.
            Dictionary<string, List<int>> dictCategoryEventIds = new Dictionary<string, List<int>>();
            List<int> eventIds = null;
            // The lookup is driven by eventType, eventRoles, eventLevel and auditDatabaseId, so
            // event type and role selection also narrow the category and ID filter.
            foreach (AuditEventLookupEventCategoryAndId.Output row in AuditEventLookupEventCategoryAndId.RunSql(new AuditEventLookupEventCategoryAndId.Input(eventType, eventRoles, eventLevel, auditDatabaseId)))
            {
                if (!dictCategoryEventIds.ContainsKey(row.Category))
                {
                    eventIds = new List<int>();
                    eventIds.Add(row.EventId);
                    dictCategoryEventIds.Add(row.Category, eventIds);
                }
                else
                {
                    dictCategoryEventIds[row.Category].Add(row.EventId);
                }
            }

            string categoryEventIdSql = BuildCategoryEventIdSql(dictCategoryEventIds);

            string userSql = string.Empty;
            // With exactSearch, "alice;bob" becomes "AND ( Username = N'alice' OR Username =
            // N'bob' )". Without it, each name is LIKE-escaped and followed by '%', which makes it
            // a prefix match such as N'alice%'.
            if (!string.IsNullOrEmpty(username))
            {
                string[] splitWords = username.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                List<string> items = new List<string>();
                foreach (string word in splitWords)
                {
                    if (exactSearch)
                    {
                        items.Add(SqlHelper.Build(AuditTrailEvent.Username, "=", "N'" + StringPredicate.EscapeNormalString(word) + "'"));
                    }
                    else
                    {
                        items.Add(SqlHelper.Build(AuditTrailEvent.Username, "LIKE", "N'" + StringPredicate.EscapeLikeString(word) + "%'"));
                    }
                }
                userSql = SqlHelper.Build("AND", "(", string.Join("OR", items.ToArray()), ")");
            }

            string machineSql = string.Empty;
            // Machine names follow the same exact or prefix rule as user names, separated by
            // semicolons and joined by OR.
            if (!string.IsNullOrEmpty(machine))
            {
                string[] splitWords = machine.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> items = new List<string>();
                foreach (string word in splitWords)
                {
                    if (exactSearch)
                    {
                        items.Add(SqlHelper.Build(AuditTrailEvent.Machine, "=", "N'" + StringPredicate.EscapeNormalString(word) + "'"));
                    }
                    else
                    {
                        items.Add(SqlHelper.Build(AuditTrailEvent.Machine, "LIKE", "N'" + StringPredicate.EscapeLikeString(word) + "%'"));
                    }
                }
                machineSql = SqlHelper.Build("AND", "(", string.Join("OR", items.ToArray()), ")");
            }

            // This creates the SELECT portion of the query
            string query = SqlHelper.Build("SELECT DISTINCT",
                columnNames,
                "FROM",
                typeof(AuditTrailEvent),
                "INNER JOIN",
                typeof(BaseAuditTrailEvent),
                "ON",
                AuditTrailEvent.Id,
                "=",
                BaseAuditTrailEvent.Id,
                "LEFT JOIN",
                typeof(AuditTrailEventParameterValues),
                "ON",
                AuditTrailEventParameterValues.EventInstanceId,
                "=",
                AuditTrailEvent.UniqueId,
                "LEFT JOIN",
                 typeof(AuditParameter),
                "ON",
                 AuditParameter.AuditEventID,
                "=",
                AuditTrailEvent.Id,
                "INNER JOIN",
                  typeof(AuditEventStrings),
                "ON",
                AuditEventStrings.Id,
                "=",
                BaseAuditTrailEvent.Id,
                "INNER JOIN",
                 typeof(AuditTrailCategory),
                "ON",
                 AuditTrailCategory.UniqueID,
                "=",
                 BaseAuditTrailEvent.CategoryID,
                "INNER JOIN",
                 typeof(BaseAuditEventGroup),
                "ON (",
                 BaseAuditEventGroup.Category,
                "=",
                 AuditTrailCategory.Category,
                "AND",
                 BaseAuditEventGroup.EventID,
                "=",
                 BaseAuditTrailEvent.EventID,
                 ")",
                "WHERE",
                extraCond,
                (string.IsNullOrEmpty(eventRoles) && string.IsNullOrEmpty(eventParams)) ? string.Empty : SqlHelper.Build(" AND ", "(", AuditTrailEventParameterValues.ParameterPosition, "=", AuditParameter.Parameter, ")"),
                categoryEventIdSql,
                machineSql,
                userSql,
                string.IsNullOrEmpty(datetime) ? string.Empty : SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(datetime)),
                eventLevel == -1 ? string.Empty : SqlHelper.Build("AND (", BaseAuditEventGroup.Level, "=", string.Format("'{0}'", eventLevel), ")")
                );

            // ORDER BY is appended once, after the single query or the whole INTERSECT group, so
            // results are sorted newest first across all clauses.
            string orderBySql = SqlHelper.Build("ORDER BY", AuditTrailEvent.EventTime, "DESC");

            StringBuilder sb = new StringBuilder();
            // With clauses c1 and c2 the text becomes "((Q c1) INTERSECT (Q c2))ORDER BY ...",
            // where Q is the full SELECT. An event is returned only if it satisfies every clause.
            // With no clauses, Q is used on its own.
            if (intersectClauses.Count > 0)
            {
                sb.Append("(");
                for (int i = 0; i < intersectClauses.Count; ++i)
                {
                    sb.Append("(");
                    sb.Append(query);
                    sb.Append(intersectClauses[i]);
                    sb.Append(")");
                    if (i != intersectClauses.Count - 1)
                    {
                        sb.Append(" INTERSECT ");
                    }
                }
                sb.Append(")");
            }
            else
            {
                sb.Append(query);
            }
            sb.Append(orderBySql);
            string sql = sb.ToString();

            SqlConnection connection = null;
            bool errorSent = false;
            // One record is built before the try and reused for every row: its metadata starts the
            // result set, and PublishDataRecord overwrites its values row by row.
            SqlDataRecord record = CreateDataRecord();

            try
            {
                // open all needed connections
                connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();

                SqlTrace.Trace(connection, string.Format("sql = {0}", sql));

                // The result set is started before the command runs. SQL errors raised while
                // reading therefore arrive with IsSendingResults already true.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, sql))
                {
                    SqlDataReader reader = command.ExecuteReader();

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
                        // The command is cancelled before rethrowing, so closing the reader in
                        // finally does not have to read through the remaining rows.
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
                // Once results have started, the error is rethrown and marked as sent, so finally
                // will not call SendResultsEnd. If results have not started, the SQL error number
                // and message are raised through RaiseError instead.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    errorSent = true;
                    throw;
                }
                else
                {
                    RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
                }
            }
            catch (Exception)
            {
                errorSent = true;
                throw;
            }
            finally
            {
                if(connection != null)
                {
                    connection.Close();
                }

                // SendResultsEnd is called only for a result set that was started and ended
                // without error, so the pipe is not closed after a failure.
                if (SqlContext.Pipe.IsSendingResults && !errorSent)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }

        }

        /// <summary>
        /// Sends a severity 16 RAISERROR whose state argument is the ErrorState value as a byte.
        /// Single quotes in the message are doubled, so "can't" becomes 'can''t' inside the SQL
        /// literal.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string errorNumber = ((byte)error).ToString();
            string errUserMsg = string.Format("'{0}'", msg.Replace("'", "''"));

            string raiseErrSql = SqlHelper.Build("RAISERROR (", errUserMsg, ",16,", errorNumber, ")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(raiseErrSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }

        }

        /// <summary>
        /// Builds result metadata in GetColumns order, which matches the SELECT list order, so
        /// PublishDataRecord can copy values by position. Names come from SqlHelper.Build with
        /// surrounding spaces trimmed. Type and length come from each column's ColumnAttribute; a
        /// column without the attribute adds no field.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> recordInfo = new List<SqlMetaData>();

            Enum[] columns = GetColumns();
            foreach (Enum column in columns)
            {
                FieldInfo info = column.GetType().GetField(column.ToString());
                Attribute attr = Attribute.GetCustomAttribute(info, typeof(Zalmevik.DirectAudit.Common.SqlClr.ColumnAttribute));
                if (null != attr)
                {
                    Zalmevik.DirectAudit.Common.SqlClr.ColumnAttribute columnAttr = attr as Zalmevik.DirectAudit.Common.SqlClr.ColumnAttribute;
                    // For decimals, MaxLength is used as the precision and the scale is fixed at
                    // 0. Other types take MaxLength as the length when it is set, and otherwise
                    // use the type alone.
                    if (columnAttr.Type == SqlDbType.Decimal)
                    {
                        recordInfo.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type, (byte)columnAttr.MaxLength.Value, 0));
                    }
                    else
                    {
                        recordInfo.Add(columnAttr.MaxLength.HasValue ?
                            new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type, columnAttr.MaxLength.Value) :
                            new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type));

                    }
                }
            }

            return new SqlDataRecord(recordInfo.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount reader values, by ordinal, into the shared record in a
        /// single SetValues call. The reader's columns must therefore line up with the metadata
        /// order.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;
            object[] values = new object[fieldCount];
            for (int i = 0; i < fieldCount; ++i)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// This order defines the SELECT list, the metadata built by CreateDataRecord and the
        /// ordinal map used by Execute. Each caller gets a new array.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] columns = new Enum[] {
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
            return columns;
        }

        /// <summary>
        /// Maps each ordinal to its column, for example 0 to AuditTrailEvent.UniqueId and 12 to
        /// AuditEventStrings.FormatString. Execute uses it to read the procedure's rows by
        /// position.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> ordinal2Column = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();
            int col, numberOfColumns = columns.Length;
            for (col = 0; col < numberOfColumns; col++)
                ordinal2Column[col] = columns[col];

            return ordinal2Column;
        }

        /// <summary>
        /// Carries the search arguments for Execute. The audit store ID is not part of it, because
        /// Execute looks it up from AuditDatabaseId.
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
        /// Is an iterator, so nothing runs until the result is enumerated. The store lookups, the
        /// connection and the reader all live for the length of the enumeration and are released
        /// when it finishes or is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap();

            // Resolves the audit store database record first. If it returns no rows, an exception
            // naming the database ID is thrown.
            var auditStoreDatabaseResult = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetById.Input(auditDatabaseId));
            if (auditStoreDatabaseResult.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }

            // Looks up the audit store that owns the database, and throws if that store is not
            // found.
            var auditStoreResult = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseResult.AuditStoreId));
            if (auditStoreResult.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseResult.AuditStoreId);
                throw new Exception(msg);
            }

            // The store ID passed on comes from the database record; the store lookup above serves
            // only to confirm that the store exists.
            auditStoreId = auditStoreDatabaseResult.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // Calls the AuditEventGetEvent procedure by name. Its arguments are bound from
                // Input, with null strings replaced as described below.
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "AuditEventGetEvent", true))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@username", input.UserName ?? string.Empty);
                    command.Parameters.AddWithValue("@machine", input.MachineName ?? string.Empty);
                    command.Parameters.AddWithValue("@datetime", input.Datetime ?? string.Empty);
                    // EventType and EventRoles are passed as DBNull when null, unlike the
                    // other strings, which fall back to an empty string.
                    command.Parameters.AddWithValue("@eventType", (object)input.EventType ?? DBNull.Value);
                    command.Parameters.AddWithValue("@eventLevel", input.EventLevel);
                    command.Parameters.AddWithValue("@eventRoles", (object)input.EventRoles ?? DBNull.Value);
                    command.Parameters.AddWithValue("@eventParams", input.EventParams ?? string.Empty);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    command.Parameters.AddWithValue("@exactSearch", input.ExactSearch);

                    // The reader is closed in finally, so an enumeration abandoned early still
                    // releases it.
                    var reader = command.ExecuteReader();

                    try
                    {
                        while (reader.Read())
                        {
                            // Rows are converted through the ordinal-to-column map. A null
                            // conversion result is skipped rather than yielded.
                            var result = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);
                            if (result != null)
                            {
                                yield return result;
                            }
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
