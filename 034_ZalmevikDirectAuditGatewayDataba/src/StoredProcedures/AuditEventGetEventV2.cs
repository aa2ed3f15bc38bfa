/*
 * Builds one dynamic SQL statement from the caller's filter strings (user names, machines, a date
 * expression, event type and level, roles and event parameters), runs it against the audit store
 * database the caller may read, and streams the rows back through the SQL CLR pipe. Each Build
 * helper returns either an empty string or a fragment that starts with AND, so the fragments can
 * be appended to the WHERE clause in any combination. Each role or parameter filter becomes its
 * own copy of the base SELECT, and the copies are joined with INTERSECT. GetColumns fixes one
 * column order that the select list, the streamed record's metadata and the client-side ordinal
 * map all rely on. Execute is the client side: it resolves the audit store id through two other
 * procedures, then calls this procedure by name and maps each returned row.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Transactions;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Holds both the server-side procedure body and the client-side Execute wrapper; the two agree
    /// on columns only through the shared order returned by GetColumns.
    /// </summary>
    [ContainsStoredProcedure]
    public class AuditEventGetEventV2
    {
        // build SQL to check whether the value of parameter matches input pattern
        private static string BuildAuditTrailParamValuesSql(string eventGroups)
        {
            // Splitting on ';' with RemoveEmptyEntries turns "a;;b;" into ["a","b"], so empty
            // entries never reach the loop.
            string[] groups = null;
            if (!String.IsNullOrEmpty(eventGroups))
            {
                 groups = eventGroups.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }

            if (groups != null && groups.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                // The fragment always begins with AND because it is appended after the
                // parameter-name test that BuildAuditTrailEventParameterValueSql writes.
                sb.Append(SqlHelper.Build("AND "));
                for (int i = 0; i < groups.Length; i++)
                {
                    if(!String.IsNullOrEmpty(groups[i]))
                    {
                        // Empty entries are dropped on split, so the opening parenthesis is
                        // written before the first entry and the closing one after the last entry.
                        if (i == 0)
                        {
                            sb.Append("(");
                        }

                        // For "x;y" this yields AND, then ((TextValue = N'x')OR(TextValue =
                        // N'y')), so the condition matches a parameter value equal to any listed
                        // entry.
                        string substr = SqlHelper.Build("(", AuditTrailEventParameterValues.TextValue, "=", "N'" + StringPredicate.EscapeNormalString(groups[i]) + "'", ")");
                        sb.Append(substr);

                        if (i != groups.Length - 1)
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
            // A null or empty string, or one made only of ';', adds no condition, and the caller's
            // parameter test then checks the name alone.
            return String.Empty;
        }

        /// <summary>
        /// Combines an exact match on AuditParameter.Name with the value alternatives. For name
        /// "role" and values "a;b" it gives AND ( [AuditParameter].Name = N'role' AND (...TextValue
        /// = N'a' OR ...TextValue = N'b') ). It returns an empty string when either argument is
        /// null or empty, so the caller adds nothing to the filter list.
        /// </summary>
        private static string BuildAuditTrailEventParameterValueSql(string paramName, string paramValues)
        {
            if (String.IsNullOrEmpty(paramName) || String.IsNullOrEmpty(paramValues))
            {
                return String.Empty;
            }

            StringBuilder paramSql = new StringBuilder();
            // The name goes through StringPredicate.EscapeNormalString before it is placed between
            // N'...' quotes, as each value does in BuildAuditTrailParamValuesSql.
            string subSql = string.Format("( [AuditParameter].Name = N'{0}' {1} )", StringPredicate.EscapeNormalString(paramName), BuildAuditTrailParamValuesSql(paramValues));

            paramSql.Append("AND ");
            paramSql.Append(subSql);

            return paramSql.ToString();
        }

        /// <summary>
        /// Has the same shape as BuildAuditTrailParamValuesSql, but tests
        /// BaseAuditEventGroup.EventGroup. For "g1;g2" it returns AND ((EventGroup =
        /// N'g1')OR(EventGroup = N'g2')), and it returns an empty string when there are no entries.
        /// </summary>
        internal static string BuildAuditTrailEventGroupSql(string eventGroups)
        {
            string[] groups = null;
            if (!String.IsNullOrEmpty(eventGroups))
            {
                 groups = eventGroups.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }

            if (groups != null && groups.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(SqlHelper.Build("AND "));
                for (int i = 0; i < groups.Length; i++)
                {
                    if(!String.IsNullOrEmpty(groups[i]))
                    {
                        if (i == 0)
                        {
                            sb.Append("(");
                        }

                        string substr = SqlHelper.Build("(", BaseAuditEventGroup.EventGroup, "=", "N'" + StringPredicate.EscapeNormalString(groups[i]) + "'", ")");
                        sb.Append(substr);

                        if (i != groups.Length - 1)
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

            return String.Empty;
        }

        // eventType specify the combination of <category> and <event> value in AuditTrailEventGroup and AuditTrailEvent table. e.g. "Query.QueryRun". This function build the corresponding SQL section.
        private static string BuildCategoryEventIdSql(Dictionary<string, List<int>> dictCategoryEventIds)
        {
            // Each category becomes (Category = N'key' AND (EventID IN (ids))), and the categories
            // are joined with OR. For {"Query": [3, 5]} the result is AND ( ((Category = N'Query')
            // AND ( EventID IN ( 3,5 ))) ). An empty dictionary returns an empty string, so no
            // category or event condition is applied.
            string cateEventIdsSql = string.Empty;
            if (dictCategoryEventIds.Count > 0)
            {
                // count tracks the position in the key enumeration, so the last category closes
                // the outer parenthesis instead of adding OR. The order of the keys does not
                // change the meaning of the OR chain.
                int count = 0;
                StringBuilder innerSql = new StringBuilder();
                innerSql.Append(" AND ( ");
                foreach (string key in dictCategoryEventIds.Keys)
                {
                    innerSql.Append("(");
                    string catesql = SqlHelper.Build("(", AuditTrailCategory.Category, "=", "N'" + StringPredicate.EscapeNormalString(key) + "'", ")");
                    innerSql.Append(catesql);
                    innerSql.Append(" AND ");
                                        string startSql = SqlHelper.Build("( ", BaseAuditTrailEvent.EventID, " IN ( ");
                    StringBuilder eventsSql = new StringBuilder(startSql);
                    List<int> eventIds = dictCategoryEventIds[key];
                    for (int i = 0; i < eventIds.Count; i++)
                    {
                        // The ids are ints, so they are written as bare numbers with no quoting or
                        // escaping.
                        eventsSql.Append(eventIds[i].ToString());
                        if (i != eventIds.Count - 1)
                        {
                            eventsSql.Append(",");
                        }
                    }

                    eventsSql.Append(" )))");
                    innerSql.Append(eventsSql);
                    if (count != dictCategoryEventIds.Count - 1)
                    {
                        innerSql.Append(" OR ");
                    }
                    else
                    {
                        innerSql.Append(" )");
                    }

                    count++;
                }

                cateEventIdsSql = innerSql.ToString();
            }

            return cateEventIdsSql;
        }

        /// <summary>
        /// The server-side entry point, run under the identity set by the StoredProcedure
        /// attribute. It checks the version and access, builds the statement, opens a connection to
        /// the chosen audit store database, and streams every row to the caller's pipe.
        /// </summary>
        [SqlProcedure(Name = "AuditEventGetEventV2")]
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
            // The version check runs before any access check or SQL building.
            StoredProcedureHelper.CheckVersion(clientVersion);
            // Permissions are evaluated over the context connection, which is the calling session.
            AccessRight accessRights = new AccessRight("context connection=true");

            // We have audit trail access and local audit log access to retrieve results
            if (!accessRights.HasAuditEventPermission(auditDatabaseId, AuditTrailRight.Read))
            {
                // Doing it this way is safe because we won't get past this statement if we
                // don't have permission to access this database, the result should be the
                // same regardless of which permission we check here.

                byte noAccessMask = 127;
                // The noAccessMask value is passed as the RAISERROR state argument, and the
                // message is sent with severity 16 through the caller's pipe.
                string ErrorSql = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", noAccessMask);
                using (SqlCommand command = SqlHelper.CreateCommand(ErrorSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }

            // read audit trail event 
            string autWindowsWhereClause = accessRights.GetAuditTrailsWhereClause(
                auditDatabaseId,
                AuditTrailRight.Read,
                typeof(WindowsAudit),
                true
            );

            // The same query is made for Unix audit trails, and the result is combined with the
            // Windows clause below.
            string autUnixWhereClause = accessRights.GetAuditTrailsWhereClause(
                auditDatabaseId,
                AuditTrailRight.Read,
                typeof(UnixAudit),
                true
            );

            // Parenthesising the OR of the Windows and Unix clauses keeps the trail restriction as
            // one unit ahead of the AND conditions that follow in the WHERE clause.
            string autWhereClause = "(" + autWindowsWhereClause + "OR" + autUnixWhereClause + ")";

            // ============================================================================
            //      AuditTrailEvent * AuditTrailEventGroup query
            // ============================================================================
            Enum[] columns = GetColumns();
            // first keeps the comma off the first column, so the select list reads "c1,c2,..." in
            // GetColumns order.
            bool first = true;
            StringBuilder selectBuilder = new StringBuilder();
            foreach (Enum column in columns)
            {
                // The Session table is not joined, so the AuditStoreId column is emitted as the
                // literal argument with an alias. For auditStoreId 7 this gives 7 AS
                // [AuditStoreId], and every row carries the same value.
                var selectColumn = column.ToString() == Session.AuditStoreId.ToString()
                    ? SqlHelper.Build(
                        auditStoreId,
                        "AS",
                        String.Format(
                            "[{0}]",
                            Tables.Session.AuditStoreId.ToString()
                        ))
                    : SqlHelper.Build(
                        column
                    );

                if (first)
                {
                    selectBuilder.Append(selectColumn);
                    first = false;
                }
                else
                {
                    selectBuilder.AppendFormat(",{0}", selectColumn);
                }
            }

            string select = selectBuilder.ToString();

            // One fragment per role or parameter filter goes here, and the count decides below
            // whether INTERSECT copies are built. These fragments test AuditParameter and
            // AuditTrailEventParameterValues, which the WHERE clause links by ParameterPosition =
            // Parameter whenever roles or parameters are given.
            List<string> eventParamsSql = new List<string>();

            // build sql for event roles. e.g. EventRoles = "generalOperators;gatewayOperators"
            string eventRolesSql = string.Empty;
            if (!string.IsNullOrEmpty(eventRoles))
            {
                // All roles share one fragment on the parameter named "role", so an event matches
                // if its role value equals any listed role.
                eventRolesSql = BuildAuditTrailEventParameterValueSql("role", eventRoles);
                if (!string.IsNullOrEmpty(eventRolesSql))
                {
                    eventParamsSql.Add(eventRolesSql);
                }
            }

            // build sql for event parameters
            // e.g. EventParams="(Filename=*.exe*)(ProcessId=3232)"
            if (!String.IsNullOrEmpty(eventParams))
            {
                // For "(Filename=*.exe*)(ProcessId=3232)" the split on ')' gives
                // ["(Filename=*.exe*", "(ProcessId=3232", ""]. The loop stops before the last
                // piece, which holds only what follows the final ')'.
                string[] tokens = eventParams.Split(')');
                for (int j = 0; j < tokens.Length - 1; j++)
                {
                    string t = tokens[j];
                    // The leading spaces and '(' are dropped, and the text before and after the
                    // first '=' becomes the name and the value. A token without '=' is skipped.
                    string[] values = t.TrimStart(' ', '(').Split('=');
                    if (values.Length < 2)
                    {
                        continue;
                    }
                    // Only the first two parts of the split are used, so "a=b=c" becomes name "a"
                    // and value "b". The value is split on ';' again by the helper, so
                    // "(Name=x;y)" matches either value.
                    string subSql = BuildAuditTrailEventParameterValueSql(values[0], values[1]);
                    if (!String.IsNullOrEmpty(subSql))
                    {
                        eventParamsSql.Add(subSql);
                    }
                }
            }

            // build sql statement to select event id according to specified category, event string list and event level
            // e.g. eventType = 'Query.QueryRun', eventLevel = 3
            Dictionary<string, List<int>> categories = new Dictionary<string, List<int>>();
            List<int> eventIds = null;
            // The lookup is given the event type, roles, level and database id, and it yields
            // category and event id pairs. These are grouped by category so each category becomes
            // one IN list.
            foreach (var override1 in AuditEventLookupEventCategoryAndId.RunSql(
                new AuditEventLookupEventCategoryAndId.Input(
                    eventType,
                    eventRoles,
                    eventLevel,
                    auditDatabaseId)))
            {
                // The first time a category appears it gets a new list; later pairs for the same
                // category are appended to that list.
                if (!categories.ContainsKey(override1.Category))
                {
                    eventIds = new List<int>();
                    eventIds.Add(override1.EventId);
                    categories.Add(override1.Category, eventIds);
                }
                else
                {
                    categories[override1.Category].Add(override1.EventId);
                }
            }


            // When the lookup yields no pairs, this is empty and the statement has no category or
            // event id condition.
            string categoryEventIdSql = BuildCategoryEventIdSql(categories);

            // build sql for user name, multiple usernames will be seperated by ';' in the string parameter
            // e.g. username = "root;tester"
            string usernameSql = string.Empty;
            if (!string.IsNullOrEmpty(username))
            {
                // With exactSearch each name must match exactly. Otherwise each name is a prefix
                // match: "root;tester" gives Username LIKE N'root%' OR Username LIKE N'tester%',
                // and EscapeLikeString is applied before the trailing '%' is added.
                string[] usernames = username.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> users = new List<string>();
                foreach (string user in usernames)
                {
                    if (exactSearch)
                    {
                        // for exactly search
                        users.Add(SqlHelper.Build(AuditTrailEvent.Username,
                              "=",
                              "N'" + StringPredicate.EscapeNormalString(user) + "'"));
                    }
                    else
                    {
                        // for fuzzy search
                        users.Add(SqlHelper.Build(AuditTrailEvent.Username,
                              "LIKE",
                              "N'" + StringPredicate.EscapeLikeString(user) + "%'"));
                    }
                }

                // The alternatives are joined with OR inside one parenthesised group, so any
                // listed user satisfies this AND condition.
                usernameSql = SqlHelper.Build(
                                    "AND",
                                    "(",
                                    string.Join("OR", users.ToArray()),
                                    ")");
            }

            // build sql for machine name, multiple machines will be seperated by ';' in the string parameter        
            string machineSql = string.Empty;
            if (!string.IsNullOrEmpty(machine))
            {
                // Machines follow the same rules as user names: ';' separates entries, and
                // exactSearch chooses between = and a LIKE prefix match.
                string[] machines = machine.Split(new char[] { ';' },StringSplitOptions.RemoveEmptyEntries);
                List<string> mcs = new List<string>();
                foreach (string mc in machines)
                {
                    if (exactSearch)
                    {
                        // for exactly search
                        mcs.Add(SqlHelper.Build(AuditTrailEvent.Machine,
                              "=",
                              "N'" + StringPredicate.EscapeNormalString(mc) + "'"));
                    }
                    else
                    {
                        // for fuzzy search
                        mcs.Add(SqlHelper.Build(AuditTrailEvent.Machine,
                              "LIKE",
                              "N'" + StringPredicate.EscapeLikeString(mc) + "%'"));
                    }
                }

                machineSql = SqlHelper.Build(
                                    "AND",
                                    "(",
                                    string.Join("OR", mcs.ToArray()),
                                    ")");
            }

            // construct right part of select sql statement without sort condition; the copies
            // that are INTERSECTed below are not cut, the TOP applies to their intersection
            string SubSql = SqlHelper.Build(
                                eventParamsSql.Count > 0 ? "SELECT DISTINCT" : "SELECT DISTINCT TOP (65536)",
                                select,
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
                                autWhereClause,
                                string.IsNullOrEmpty(eventRoles) && string.IsNullOrEmpty(eventParams) ? string.Empty : SqlHelper.Build(" AND ", "(",
                                AuditTrailEventParameterValues.ParameterPosition,
                                "=",
                                AuditParameter.Parameter,
                                ")"
                                ),
                                categoryEventIdSql,
                                usernameSql,
                                machineSql,
                                string.IsNullOrEmpty(datetime) ? string.Empty : SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(datetime)),
                                // filter eventlevel
                                eventLevel == -1 ? string.Empty : SqlHelper.Build("AND (",
                                                                                                 BaseAuditEventGroup.Level,
                                                                                                 "=",
                                                                                                 String.Format("'{0}'", eventLevel),
                                                                                                 ")"));

            // ORDER BY is appended after everything else, so it sorts either the single SELECT or
            // the intersected derived table. Newest events therefore come first, and TOP (65536)
            // keeps the newest.
            string sortBy = SqlHelper.Build("ORDER BY", AuditTrailEvent.EventTime, "DESC");
            StringBuilder auditTrailEventSql = new StringBuilder();
            // Each role or parameter filter gets its own copy of the base SELECT, and the copies
            // are INTERSECTed. An event must therefore match every filter, even though each one is
            // checked against a single parameter row. Two filters produce two full copies. The
            // intersection is named after AuditTrailEvent, so the ORDER BY below still applies.
            if (eventParamsSql.Count > 0)
            {
                // With two filters the text reads SELECT TOP (65536) * FROM ((base AND roleFilter)
                // INTERSECT (base AND paramFilter)) AS AuditTrailEvent ORDER BY ... A single
                // filter is wrapped the same way with no INTERSECT.
                auditTrailEventSql.Append("SELECT TOP (65536) * FROM (");
                for (int i = 0; i < eventParamsSql.Count; i++)
                {
                    auditTrailEventSql.Append("(");
                    auditTrailEventSql.Append(SubSql);
                    auditTrailEventSql.Append(eventParamsSql[i]);
                    auditTrailEventSql.Append(")");
                    if (i != eventParamsSql.Count - 1)
                    {
                        auditTrailEventSql.Append(" INTERSECT ");
                    }
                }

                auditTrailEventSql.Append(SqlHelper.Build(") AS", typeof(AuditTrailEvent)));
            }
            else
            {
                // With no role or parameter filters, SubSql already carries TOP (65536) and is
                // used as it is.
                auditTrailEventSql.Append(SubSql);
            }

            auditTrailEventSql.Append(sortBy);

            string securitySql = auditTrailEventSql.ToString();
            // The connection is created inside the try so the finally block can close it.
            // exceptionEncountered tells that block whether to end the result set.
            SqlConnection connection = null;
            bool exceptionEncountered = false;

            // The record is built first because its metadata is what SendResultsStart announces to
            // the client.
            SqlDataRecord recordSend = CreateDataRecord();

            try
            {
                // Rows are read over a separate connection to the audit store database picked by
                // auditDatabaseId, not over the context connection.
                connection = new SqlConnection(accessRights.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                connection.Open();

                // The full generated statement is traced, which lets the composed filters be
                // inspected.
                SqlTrace.Trace(connection, $"sql = {securitySql}");

                // The result set is started before the query runs. If no rows come back, the
                // client still receives an empty result set with the column metadata once
                // SendResultsEnd runs.
                SqlContext.Pipe.SendResultsStart(recordSend);

                using (SqlCommand command = SqlHelper.CreateCommand(connection, securitySql))
                {
                    // Reader columns are taken by position, so they line up with the record only
                    // because the select list follows GetColumns order.
                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // The same record object is overwritten and sent for every row.
                            PublishDataRecord(reader, recordSend);
                            SqlContext.Pipe.SendResultsRow(recordSend);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before rethrowing stops the server from streaming the
                        // remaining rows while the reader is closed in the finally block.
                        command.Cancel();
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
                // The SqlPipe will throw an exception if you still have
                // unconsumed rows in the pipe when you call RaiseError.
                // When this happens we're going to go ahead and rethrow
                // the exception to get everything unwound, but we will
                // have the client pick up the unterminated result set.

                if (SqlContext.Pipe.IsSendingResults)
                {
                    exceptionEncountered = true;
                    throw;
                }

                // When no result set is open, the SQL error number and message are re-raised to
                // the client as a RAISERROR with the EmbeddedError state.
                RaiseError(ErrorState.EmbeddedError,
                    string.Format("{0} - {1}", sqlEx.Number, sqlEx.Message));
            }
            catch (Exception)
            {
                // Any other exception also leaves the result set open, so the finally block does
                // not call SendResultsEnd.
                exceptionEncountered = true;
                throw;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }

                // On normal completion, including zero rows, the result set started earlier is
                // closed here.
                if (SqlContext.Pipe.IsSendingResults && (!exceptionEncountered))
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        private static void RaiseError(ErrorState error, string msg)
        {
            // The enum value is cast to byte and becomes the RAISERROR state, and the severity is
            // fixed at 16.
            string errorStr = ((byte)error).ToString();
            // Single quotes are doubled so the message stays a valid T-SQL literal: can't becomes
            // 'can''t'.
            string messageStr = String.Format("'{0}'", msg.Replace("'", "''"));

            string errorSql = SqlHelper.Build(
                "RAISERROR (",
                messageStr,
                ",16,",
                errorStr,
                ")"
                );

            using (SqlCommand command = SqlHelper.CreateCommand(errorSql))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Builds the outgoing row shape from the ColumnAttribute on each enum member returned by
        /// GetColumns. A member without that attribute is left out of the record.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> columns = new List<SqlMetaData>();
            Enum[] fullSet = GetColumns();

            foreach (Enum column in fullSet)
            {
                FieldInfo type = column.GetType().GetField(column.ToString());
                var attribute = Attribute.GetCustomAttribute(type, typeof(ColumnAttribute));
                var schema = attribute as ColumnAttribute;
                if (schema != null)
                {
                    // For Decimal columns MaxLength is used as the precision and the scale is 0,
                    // so MaxLength 18 gives decimal(18,0). MaxLength must be set and must fit in a
                    // byte.
                    if (schema.Type == SqlDbType.Decimal)
                    {
                        columns.Add(new SqlMetaData(
                            SqlHelper.Build(column).Trim(),
                            schema.Type,
                            (byte)schema.MaxLength.Value,
                            0
                        ));
                    }
                    else
                    {
                        // Other types use MaxLength as the maximum length when it is set, and the
                        // type alone when it is not.
                        columns.Add(
                        schema.MaxLength.HasValue ? new SqlMetaData(
                            SqlHelper.Build(column).Trim(),
                            schema.Type,
                            schema.MaxLength.Value
                        ) : new SqlMetaData(
                            SqlHelper.Build(column).Trim(),
                            schema.Type
                        ));
                    }
                }
            }

            return new SqlDataRecord(columns.ToArray());
        }

        /// <summary>
        /// Copies the first record.FieldCount reader columns by position into one array and sets
        /// them on the record in a single call.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int fieldCount = record.FieldCount;
            object[] fields = new object[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                fields[i] = reader[i];
            }

            record.SetValues(fields);
        }

        /// <summary>
        /// This order is the contract shared by the SELECT list, the record metadata and the
        /// ordinal map used by Execute. Reordering it changes all three at once.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] columns = new Enum[]
            {
                Tables.AuditTrailEvent.UniqueId,
                Tables.BaseAuditTrailEvent.EventName,
                Tables.BaseAuditTrailEvent.CategoryID,
                Tables.BaseAuditTrailEvent.EventID,
                Tables.AuditTrailEvent.SessionID,
                Tables.Session.AuditStoreId,
                Tables.AuditTrailEvent.EventTime,
                Tables.AuditTrailEvent.Machine,
                Tables.AuditTrailEvent.Username,
                Tables.AuditTrailEvent.Parameters,
                Tables.BaseAuditEventGroup.Level,
                Tables.BaseAuditEventGroup.AuditEventType,
                Tables.AuditEventStrings.FormatString
            };

            return columns;
        }

        /// <summary>
        /// Maps each position to its column, for example 0 to AuditTrailEvent.UniqueId, 5 to
        /// Session.AuditStoreId and 12 to AuditEventStrings.FormatString.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns();

            for (int i = 0, len = columns.Length; i < len; i++)
            {
                map[i] = columns[i];
            }

            return map;
        }

        /// <summary>
        /// This is an iterator, so the lookups, the connection and the procedure call all run only
        /// when enumeration starts. The lookups throw if the database id or its audit store cannot
        /// be found. Rows for which CreateFromQueryRunResult2 returns null are skipped.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap();

            // This resolves the audit database id to its audit store id, and a Count of zero or
            // less means the database id is unknown.
            AuditStoreDatabaseGetById.Output asdOut = Common.SqlClr.StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetById.Input(auditDatabaseId));
            if(asdOut.Count <= 0)
            {
                string message = $"Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {auditDatabaseId}";
                throw new Exception(message);
            }

            // Only the Count of this result is checked here; the store id passed to the procedure
            // comes from asdOut.
            AuditStoreGetByIdV3.Output output = Common.SqlClr.StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(asdOut.AuditStoreId));
            if (output.Count <= 0)
            {
                string message = $"Failed to get Audit Store information from Audit Server. The Audit Store id is: {asdOut.AuditStoreId}";
                throw new Exception(message);
            }

            auditStoreId = asdOut.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // The procedure is called by the name of this class, and its parameters are added
                // below by name.
                using (SqlCommand command = SqlHelper.CreateCommand(connection, nameof(AuditEventGetEventV2), true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@username", input.UserName ?? string.Empty);
                    command.Parameters.AddWithValue("@machine", input.MachineName ?? string.Empty);
                    command.Parameters.AddWithValue("@datetime", input.Datetime ?? string.Empty);
                    // Unlike the other string arguments, EventType and EventRoles are passed as
                    // DBNull, not an empty string, when null.
                    command.Parameters.AddWithValue("@eventType", (object)input.EventType ?? DBNull.Value);
                    command.Parameters.AddWithValue("@eventLevel", input.EventLevel);
                    command.Parameters.AddWithValue("@eventRoles", (object)input.EventRoles ?? DBNull.Value);
                    command.Parameters.AddWithValue("@eventParams", input.EventParams ?? string.Empty);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    command.Parameters.AddWithValue("@exactSearch", input.ExactSearch);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The ordinal map lets the output type read each reader column by
                            // position as a known column.
                            QueryRun.Output output2 = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);
                            if (output2 != null)
                            {
                                yield return output2;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the procedure's filter arguments except clientVersion and the audit store id.
        /// Execute looks up the audit store id from AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public string UserName;
            public string MachineName;
            public string Datetime;
            public string EventType;
            /// <summary>
            /// A value of -1 adds no level condition to the statement.
            /// </summary>
            public short EventLevel;
            /// <summary>
            /// Roles are separated by ';' and are all matched against the parameter named "role".
            /// </summary>
            public string EventRoles;
            /// <summary>
            /// Takes the "(Name=value)(Name=value)" form, and each pair becomes its own INTERSECT
            /// copy.
            /// </summary>
            public string EventParams;

            public int AuditDatabaseId;
            /// <summary>
            /// true requires exact user and machine names; false matches them as prefixes with
            /// LIKE.
            /// </summary>
            public bool ExactSearch;

            public Input(
                string username,
                string machinename,
                string datetime,
                string eventType,
                short eventLevel,
                string eventRoles,
                string eventParams,
                int auditDatabaseId,
                bool exactSearch)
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
    }
}
