/*
 * Builds WHERE-clause fragments for search procedures. Each fragment starts with AND, adds its
 * values to a shared SqlParameter list, and is an empty string when its input is empty. Comma
 * lists of integers become IN lists, semicolon lists become OR'd equality or prefix LIKE tests,
 * and a Guid becomes an equality test. Time expressions are parsed by the nested DateTimeFilter
 * into OR'd groups of comparisons. BuildSearchSql turns the not-criteria found under one keyword
 * of an AQL search into OR'd predicates, one per factory. Callers append these fragments after a
 * base condition and run the SQL with the collected parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Globalization;
using Zalmevik.DirectAudit.GatewayDatabase.Query;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    internal class SearchHelper
    {
        public static string BuildInConditionSql(Enum column, string values, string parameterPrefix, ref List<SqlParameter> parameters)
        {
            string sql = string.Empty;
            if (!string.IsNullOrEmpty(values))
            {
                // Outer whitespace is removed first, then only parentheses at either end are
                // stripped. Empty items from doubled commas are dropped by the split below.
                string cleanUpString = values.Trim().Trim(new char[] { '(', ')' });
                List<string> queryParameters = new List<string>();

                string fullColumName = SqlHelper.Build(column);
                string[] items = cleanUpString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int index = 0; index < items.Length; ++index)
                {
                    string value = items[index].Trim();
                    // The suffix is the item's position, not a count of parsed items, so a skipped
                    // item leaves a gap in the numbering. Calls that share one parameter list need
                    // different prefixes to keep the names unique.
                    string name = string.Format("@{0}_{1}", parameterPrefix, index + 1);
                    int intValue;
                    if (Int32.TryParse(value, out intValue))
                    {
                        SqlParameter param = new SqlParameter(name, System.Data.SqlDbType.Int);
                        param.Value = intValue;
                        parameters.Add(param);

                        queryParameters.Add(name);
                    }
                }

                // A non-empty input with no integers matches nothing, rather than giving an empty
                // IN list.
                sql = queryParameters.Count > 0
                    ? string.Format(" AND {0} IN ({1}) ", fullColumName, string.Join(" , ", queryParameters.ToArray()))
                    : " AND 1 = 0 ";
            }

            return sql;
        }

        /// <summary>
        /// With exactSearch the test is equality. Otherwise LIKE with N'%' appended matches values
        /// that begin with the given text. The value always goes in as a parameter and is not
        /// spliced into the SQL.
        /// </summary>
        public static string BuildSearchConditionSql(Enum column, string value, string parameterName, ref List<SqlParameter> parameters, bool exactSearch = true)
        {
            string sql = string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                string fullColumName = SqlHelper.Build(column);
                string paramName = string.Format("@{0}", parameterName);
                parameters.Add(new SqlParameter(paramName, value));

                sql = exactSearch ?
                    string.Format("{0} = {1}", fullColumName, paramName) :
                    string.Format("{0} LIKE {1} + N'%'", fullColumName, paramName);
                sql = string.Format(" AND ( {0} ) ", sql);
            }

            return sql;
        }
        public static string BuildMultiSearchConditionalSql(Enum column, string values, string parameterPrefix, ref List<SqlParameter> parameters, bool exactSearch = true)
        {
            string sql = string.Empty;
            if (!string.IsNullOrEmpty(values))
            {
                string fullColumName = SqlHelper.Build(column);
                string[] queryValues = values.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
                List<string> matches = new List<string>();
                for (int index = 0; index < queryValues.Length; ++index)
                {
                    string paramName = string.Format("@{0}_{1}", parameterPrefix, index + 1);
                    parameters.Add(new SqlParameter(paramName, queryValues[index]));
                    string m = exactSearch ?
                         string.Format("{0} = {1}", fullColumName, paramName) :
                         string.Format("{0} LIKE {1} + N'%'", fullColumName, paramName);
                    matches.Add(m);
                }

                sql = string.Format(" AND ( {0} ) ", string.Join(" OR ", matches.ToArray()));
            }

            return sql;
        }

        /// <summary>
        /// Guid.Empty counts as no filter, just as an empty string does in the other overloads.
        /// </summary>
        public static string BuildSearchConditionSql(Enum column, Guid value, string parameterName, ref List<SqlParameter> parameters)
        {
            string sql = string.Empty;
            if (value != Guid.Empty)
            {
                string fullColumName = SqlHelper.Build(column);
                string paramName = string.Format("@{0}", parameterName);
                parameters.Add(new SqlParameter(paramName, value));

                sql = string.Format(" AND ( {0} = {1} ) ", fullColumName, paramName);
            }

            return sql;
        }

        /// <summary>
        /// Each OR part of timeSql becomes one parenthesised group; the groups are OR'd and the
        /// whole is wrapped in AND. Parse throws on a part it cannot read, so a bad expression
        /// fails the call rather than being ignored. Times are written into the SQL as literals
        /// built from parsed values, not as parameters. Example with ticks: "&gt;= 100 and &lt;
        /// 200" gives " AND ( ( col &gt;= 100 AND col &lt; 200 ) ) ", apart from spacing.
        /// </summary>
        public static string BuildTimeSearchConiditionSql(Enum column, string timeSql, bool isTimeInTicks = false)
        {
            string sql = string.Empty;
            if (!string.IsNullOrEmpty(timeSql))
            {
                string fullColumName = SqlHelper.Build(column);

                List<DateTimeFilter> filters = DateTimeFilter.Parse(timeSql, isTimeInTicks);
                List<string> items = new List<string>();
                foreach (DateTimeFilter filter in filters)
                {
                    items.Add(string.Format("( {0} )", filter.GetWhereClause(fullColumName)));
                }

                if (items.Count > 0)
                {
                    sql = string.Join(" OR ", items.ToArray());
                }

                if (!string.IsNullOrEmpty(sql))
                {
                    sql = string.Format(" AND ( {0} ) ", sql);
                }
            }

            return sql;
        }

        /// <summary>
        /// Holds one OR part: up to two comparisons joined by AND, optionally negated together.
        /// </summary>
        private class DateTimeFilter
        {
            private const string OPERATOR_BEFORE            = "<";
            private const string OPERATOR_BEFORE_OR_EQUAL   = "<=";
            private const string OPERATOR_AFTER             = ">";
            private const string OPERATOR_AFTER_OR_EQUAL    = ">=";
            private const string OPERATOR_NOT               = "NOT ";
            private const string OPERATOR_AND               = " AND ";
            private const string OPERATOR_OR                = " OR ";

            public bool IsNegated = false;
            public OperationType Operator1 = OperationType.None;
            public OperationType Operator2 = OperationType.None;
            public DateTime? Time1 = null;
            public DateTime? Time2 = null;

            /// <summary>
            /// Set when the filter is parsed; it decides whether times are written back as tick
            /// numbers or as quoted timestamps.
            /// </summary>
            private bool m_isTimeInTicks;

            public enum OperationType
            {
                None,
                Before,
                BeforeOrEqual,
                After,
                AfterOrEqual
            }

            public static List<DateTimeFilter> Parse(string sql, bool isTimeInTicks = false)
            {                
                List<DateTimeFilter> results = new List<DateTimeFilter>();
                if (!string.IsNullOrEmpty(sql))
                {
                    // The whole input is lowercased first, so OR, AND and NOT match in any case.
                    // The separators need a space on each side, so "x or y" splits but "xory" does
                    // not.
                    string[] queries = sql.ToLower().Trim().Split(new string[] { OPERATOR_OR.ToLower() }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string query in queries)
                    {
                        bool isNegated = false;
                        OperationType operator1 = OperationType.None;
                        OperationType operator2 = OperationType.None;
                        DateTime? time1 = null;
                        DateTime? time2 = null;

                        // Splite the query with AND if it has such keyword
                        string[] timeValues = query.Split(new string[] { OPERATOR_AND.ToLower() }, StringSplitOptions.RemoveEmptyEntries);
                        // Only the first two AND parts are read. NOT is recognised only at the
                        // start of the first part, and it negates the pair together.
                        if (timeValues.Length > 0)
                        {
                            isNegated = timeValues[0].StartsWith(OPERATOR_NOT.ToLower());
                            Parse(timeValues[0], out time1, out operator1, isTimeInTicks);
                        }

                        if (timeValues.Length > 1)
                        {
                            Parse(timeValues[1], out time2, out operator2, isTimeInTicks);
                        }

                        DateTimeFilter filter = new DateTimeFilter()
                        {
                            IsNegated = isNegated,
                            Operator1 = operator1,
                            Operator2 = operator2,
                            Time1 = time1,
                            Time2 = time2,
                            m_isTimeInTicks = isTimeInTicks,
                        };

                        results.Add(filter);
                    }
                }

                return results;
            }

            /// <summary>
            /// Reads one comparison such as "&gt;= 100" (ticks) or "&lt; 'text'" (quoted time).
            /// Regex.Match finds the first match anywhere, so a leading word such as "not " is
            /// skipped.
            /// </summary>
            private static void Parse(string input, out DateTime? time, out OperationType opType, bool isTimeInTicks)
            {
                time = null;
                opType = OperationType.None;

                // The operator group accepts any run of <, = and >, but only <, <=, > and >= map
                // to a type. Anything else, such as = or =>, leaves None and leads to the
                // exception below.
                string pattern = isTimeInTicks ? @"(?<operator>[>=<]+)\s*(?<time>\d+)" : @"(?<operator>[>=<]+)\s*'(?<time>[^']+)'";

                Regex regex = new Regex(pattern);
                Match parts = regex.Match(input);
                if (parts.Success)
                {
                    string timeStr = parts.Groups["time"].Value;
                    long timeTicks;
                    DateTime outputDateTime;
                    if (!string.IsNullOrEmpty(timeStr))
                    {
                    	if(isTimeInTicks) {
                            if(long.TryParse(timeStr, out timeTicks)) {
                                // Ticks are taken as UTC. A tick count outside the DateTime range
                                // makes the constructor throw ArgumentOutOfRangeException.
                                time = new DateTime(timeTicks, DateTimeKind.Utc);
                            }
                        }
                        else if (DateTime.TryParse(timeStr, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out outputDateTime))
                        {
                            // AssumeUniversal without AdjustToUniversal yields a local-kind value.
                            // GetWhereClause converts it back with ToUniversalTime, so a time
                            // given without an offset is written out as the same UTC value.
                            time = outputDateTime;
                        }
                    }

                    string operat = parts.Groups["operator"].Value;
                    if (!string.IsNullOrEmpty(operat))
                    {
                        switch (operat)
                        {
                            case OPERATOR_BEFORE:
                                opType = OperationType.Before;
                                break;
                            case OPERATOR_BEFORE_OR_EQUAL:
                                opType = OperationType.BeforeOrEqual;
                                break;
                            case OPERATOR_AFTER:
                                opType = OperationType.After;
                                break;
                            case OPERATOR_AFTER_OR_EQUAL:
                                opType = OperationType.AfterOrEqual;
                                break;
                        }
                    }
                }

                // Both an operator and a readable time are required. An unparsable time or an
                // unknown operator throws, which aborts the whole search.
                if ((opType == OperationType.None) || (time == null))
                {
                    throw new Exception("Invalid input");
                }
            }

            /// <summary>
            /// Example: Operator1 After at T1 and Operator2 Before at T2, negated, give " NOT ( col
            /// &gt; T1  AND  col &lt; T2 ) " apart from spacing. An empty result skips negation, so
            /// no bare NOT is produced.
            /// </summary>
            public string GetWhereClause(string columnName)
            {
                string results = string.Empty;
                List<string> items = new List<string>();

                if ((Operator1 != OperationType.None) && (Time1 != null))
                {
                    items.Add(GetWhereClause(columnName, Operator1, Time1.Value));
                }

                if ((Operator2 != OperationType.None) && (Time2 != null))
                {
                    items.Add(GetWhereClause(columnName, Operator2, Time2.Value));
                }

                if (items.Count > 0)
                {
                    results = string.Join("  AND  ", items.ToArray());
                }

                if (IsNegated && !string.IsNullOrEmpty(results))
                {
                    results = string.Format(" {0}( {1} ) ", OPERATOR_NOT, results);
                }

                return results;
            }

            /// <summary>
            /// Maps the type back to its SQL symbol. The public GetWhereClause calls this only when
            /// the type is not None.
            /// </summary>
            private string GetWhereClause(string columnName, OperationType opType, DateTime time)
            {
                string opString = string.Empty;
                switch (opType)
                {
                    case OperationType.Before:
                        opString = OPERATOR_BEFORE;
                        break;
                    case OperationType.BeforeOrEqual:
                        opString = OPERATOR_BEFORE_OR_EQUAL;
                        break;
                    case OperationType.After:
                        opString = OPERATOR_AFTER;
                        break;
                    case OperationType.AfterOrEqual:
                        opString = OPERATOR_AFTER_OR_EQUAL;
                        break;
                }
                // Tick values are written unquoted. Otherwise the "s" format writes a quoted
                // sortable timestamp to whole seconds, dropping any fraction.
                string timeString = (m_isTimeInTicks) ? time.ToUniversalTime().Ticks.ToString() : string.Format("'{0}'", time.ToUniversalTime().ToString("s"));
                return string.Format(" {0}  {1}  {2} ", columnName, opString, timeString);
            }
        }

        /// <summary>
        /// Example: if the keyword holds two criteria and three factories are passed, six
        /// predicates are OR'd together. Empty AQL, no criteria under the keyword, or no factories
        /// all give an empty string.
        /// </summary>
        public static string BuildSearchSql(string aqlSearch, string keyword, params PredicateFactory[] factories)
        {
            string sql = string.Empty;

            if(!string.IsNullOrEmpty(aqlSearch)) {
                //Build full AQL with shellui type.
                string fullAql = string.Format("1 type = shellui; {0}", aqlSearch);
                // The fixed "1 type = shellui;" head makes the user's criteria part of a complete
                // command. Only the criteria under keyword are used from the parse.
                AqlCommand cmd = AqlCommand.Parse(fullAql);

                OrFilter orFilter = new OrFilter();
                foreach(TargetType targetType in cmd.TargetTypes) {
                    var notFilters = Filter.GetNotFiltersAndPredicates(targetType.Filter);
                    // Criteria under other keywords are ignored. Each target type is searched in
                    // turn, and all of their terms go into one OrFilter.
                    if(notFilters.ContainsKey(keyword)) {
                        List<Filter> filters = notFilters[keyword];
                        foreach(Filter filter in filters) {
                            // A not(...) criterion comes as a NotFilter around its predicate;
                            // each copy made below is negated the same way.
                            Predicate predicate = (filter is NotFilter) ? (Predicate)((NotFilter)filter).Filter : (Predicate)filter;
                            // ToAql(false) is taken from the original predicate before cloning, so
                            // every copy is populated from the same text.
                            string columnName = predicate.ToAql(false);

                            //Duplicate one predicate for each factory, then generate related SQL statement for 
                            //each predicate.
                            foreach(PredicateFactory factory in factories) {
                                // Cloning leaves the original predicate unchanged, so each factory
                                // starts from the same state.
                                Predicate newPredicate = predicate.Clone() as Predicate;
                                newPredicate.ChangeFactory(factory);
                                newPredicate.Populate(columnName);

                                orFilter.Filters.Add((filter is NotFilter) ? new NotFilter { Filter = newPredicate } : (Filter)newPredicate);
                            }

                        }
                    }
                }

                // The OR'd terms come from orFilter.GetWhereClause and are wrapped in AND ( ... )
                // like the other helpers' fragments.
                sql = orFilter.Filters.Count > 0 ? string.Format(" AND ( {0} ) ", orFilter.GetWhereClause()) : string.Empty;
            }

            return sql;
        }
    }
}
