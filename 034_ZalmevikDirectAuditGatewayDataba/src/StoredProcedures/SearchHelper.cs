/*
 * Builds the SQL condition fragments that search stored procedures append to a WHERE clause. Each
 * public method turns one caller value into a fragment that starts with " AND " and adds any
 * SqlParameters to the caller's list, or returns an empty string when the value is empty, so the
 * caller can chain the results. Column names come from SqlHelper.Build on an enum. Time conditions
 * go through the nested DateTimeFilter, which parses a small text grammar and writes the bounds
 * straight into the SQL text. BuildSearchSql instead parses an AQL search and spreads each keyword
 * criterion over several predicate factories.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    internal class SearchHelper
    {
        /// <summary>
        /// One OR branch of a time condition: up to two bounds on the same column, negated together
        /// when IsNegated is set. Instances are only created by the static Parse below, which is
        /// the only place m_isTimeInTicks is set.
        /// </summary>
        private class DateTimeFilter
        {
            /// <summary>
            /// The same operator text is matched during parsing and written back when building SQL.
            /// AND and OR carry surrounding spaces so a split only breaks on separate words, and
            /// NOT has a trailing space because it is matched as a prefix.
            /// </summary>
            private const string OPERATOR_BEFORE = "<";
            private const string OPERATOR_BEFORE_OR_EQUAL = "<=";
            private const string OPERATOR_AFTER = ">";
            private const string OPERATOR_AFTER_OR_EQUAL = ">=";
            private const string OPERATOR_NOT = "NOT ";
            private const string OPERATOR_AND = " AND ";
            private const string OPERATOR_OR = " OR ";

            public bool IsNegated;

            public enum OperationType { None, Before, BeforeOrEqual, After, AfterOrEqual };
            public OperationType Operator1;
            public OperationType Operator2;
            public DateTime? Time1;
            public DateTime? Time2;

            /// <summary>
            /// Set at parse time and used again at output: true means bounds are raw tick counts,
            /// false means quoted date-time text.
            /// </summary>
            private bool m_isTimeInTicks;

            /// <summary>
            /// Example with ticks: "t &gt; 100 and t &lt; 200 or not t &gt;= 500" gives two
            /// filters, {After 100, Before 200} and {negated, AfterOrEqual 500}. Null or empty
            /// input gives an empty list, and any branch the private Parse rejects throws and
            /// aborts the whole call.
            /// </summary>
            public static List<DateTimeFilter> Parse(string sql, bool isTimeInTicks = false)
            {
                List<DateTimeFilter> filters = new List<DateTimeFilter>();
                if (false == String.IsNullOrEmpty(sql))
                {
                    // Lowercasing the whole input first lets AND, OR and NOT match in any letter
                    // case.
                    string[] orParts = sql.ToLower().Trim().Split(new string[] { OPERATOR_OR.ToLower() }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var orPart in orParts)
                    {
                        bool isNegated = false;
                        OperationType op1 = OperationType.None;
                        OperationType op2 = OperationType.None;
                        DateTime? time1 = null;
                        DateTime? time2 = null;

                        // Only the first two AND parts are read; a third comparison in the same
                        // branch is ignored.
                        string[] andParts = orPart.Split(new string[] { OPERATOR_AND.ToLower() }, StringSplitOptions.RemoveEmptyEntries);
                        if (andParts.Length > 0)
                        {
                            // Negation is only detected as a "not " prefix on the first
                            // comparison, and it applies to the whole branch, so both bounds are
                            // negated together.
                            isNegated = andParts[0].StartsWith(OPERATOR_NOT.ToLower());
                            Parse(andParts[0], out time1, out op1, isTimeInTicks);
                        }
                        if (andParts.Length > 1)
                        {
                            Parse(andParts[1], out time2, out op2, isTimeInTicks);
                        }

                        DateTimeFilter filter = new DateTimeFilter()
                        {
                            IsNegated = isNegated,
                            Operator1 = op1,
                            Operator2 = op2,
                            Time1 = time1,
                            Time2 = time2,
                            m_isTimeInTicks = isTimeInTicks
                        };
                        filters.Add(filter);
                    }
                }
                return filters;
            }

            /// <summary>
            /// Reads the first run of &lt;, &gt; and = characters and the value after it. It either
            /// sets both outputs or throws, so a returned filter always has its bound filled.
            /// </summary>
            private static void Parse(string input, out DateTime? time, out OperationType opType, bool isTimeInTicks)
            {
                time = null;
                opType = OperationType.None;

                // Tick mode expects bare digits, e.g. "> 100"; text mode expects a single-quoted
                // value, e.g. ">= '...'", and the quotes are not part of the captured time.
                string regexPattern = isTimeInTicks ? "(?<operator>[>=<]+)\\s*(?<time>\\d+)" : @"(?<operator>[>=<]+)\s*'(?<time>[^']+)'";
                Regex regex = new Regex(regexPattern);
                Match match = regex.Match(input);

                if (match.Success)
                {
                    string timeText = match.Groups["time"].Value;
                    if (false == String.IsNullOrEmpty(timeText))
                    {
                        if (isTimeInTicks)
                        {
                            long unixTime;
                            if (long.TryParse(timeText, out unixTime))
                            {
                                // The number is used directly as DateTime ticks with UTC kind, not
                                // as seconds. A value too large for long fails TryParse and ends
                                // in the "Invalid input" exception below.
                                time = new DateTime(unixTime, DateTimeKind.Utc);
                            }
                        }
                        else
                        {
                            DateTime tempTime;
                            // With AssumeUniversal, text without a zone is read as UTC, and the
                            // result comes back converted to local time. The ToUniversalTime call
                            // when building SQL turns it back into UTC.
                            if (DateTime.TryParse(timeText, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out tempTime))
                            {
                                time = tempTime;
                            }
                        }
                    }

                    string operatorText = match.Groups["operator"].Value;
                    if (false == String.IsNullOrEmpty(operatorText))
                    {
                        // Runs such as "=", "=>" or "<>" match the regex but no case here, so
                        // opType stays None and the input is rejected.
                        switch (operatorText)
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

                // A comparison with a bad operator or an unparseable time throws instead of being
                // skipped, so a search never silently drops a bound.
                if (OperationType.None == opType || false == time.HasValue)
                {
                    throw new Exception("Invalid input");
                }
            }

            /// <summary>
            /// Joins the set bounds with AND. The result is empty only when neither bound is set,
            /// and then no NOT is added either.
            /// </summary>
            public string GetWhereClause(string columnName)
            {
                string clause = String.Empty;

                // Generate this clause: (StartTime > 10000 AND StartTime < 20000)
                List<string> parts = new List<string>();
                if (OperationType.None != Operator1 && Time1.HasValue)
                {
                    parts.Add(GetWhereClause(columnName, Operator1, Time1.Value));
                }

                if (OperationType.None != Operator2 && Time2.HasValue)
                {
                    parts.Add(GetWhereClause(columnName, Operator2, Time2.Value));
                }

                if (parts.Count > 0)
                {
                    clause = String.Join("  AND  ", parts.ToArray());
                }

                // Add the NOT operator
                if (IsNegated && string.IsNullOrEmpty(clause) == false)
                {
                    // A negated branch becomes " NOT ( a  AND  b ) ", so the negation covers the
                    // whole range and not each bound alone.
                    clause = string.Format(@" {0}( {1} ) ", OPERATOR_NOT, clause);
                }

                return clause;
            }

            private string GetWhereClause(string columnName, OperationType opType, DateTime time)
            {
                string sqlOperator = String.Empty;
                switch (opType)
                {
                    case OperationType.Before:
                        sqlOperator = OPERATOR_BEFORE;
                        break;
                    case OperationType.BeforeOrEqual:
                        sqlOperator = OPERATOR_BEFORE_OR_EQUAL;
                        break;
                    case OperationType.After:
                        sqlOperator = OPERATOR_AFTER;
                        break;
                    case OperationType.AfterOrEqual:
                        sqlOperator = OPERATOR_AFTER_OR_EQUAL;
                        break;
                }

                // For a tick value read as UTC, ToUniversalTime leaves it unchanged, so input 100
                // is written as 100. Text times are written in the sortable "s" form, which drops
                // fractional seconds and the zone.
                string timeInUTC = m_isTimeInTicks ? time.ToUniversalTime().Ticks.ToString() : string.Format("'{0}'", time.ToUniversalTime().ToString("s"));
                return string.Format(@" {0}  {1}  {2} ", columnName, sqlOperator, timeInUTC);
            }
        }

        /// <summary>
        /// Build IN condition.
        /// </summary>
        /// <param name="column">Column name.</param>
        /// <param name="values">Values.</param>
        /// <param name="parameterPrefix">Parameter prefix.</param>
        /// <param name="parameters">IN condition parameters.</param>
        /// <returns>WHERE condition.</returns>
        public static string BuildInConditionSql(
            Enum column,
            string values,
            string parameterPrefix,
            ref List<SqlParameter> parameters)
        {
            // Example with prefix "p" and values "(3, x, 7)": the outer parentheses are trimmed
            // and the entries are split on commas. 3 and 7 become int parameters @p_1 and @p_3,
            // and the result is " AND col IN (@p_1 , @p_3) ".
            var searchConditionSql = string.Empty;
            if (string.IsNullOrEmpty(values) == false)
            {
                var normalizedValues = values.Trim().Trim('(', ')');
                var valueParameters = new List<string>();
                var columnName = SqlHelper.Build(column);
                var splitValues = normalizedValues.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < splitValues.Length; i++)
                {
                    var s = splitValues[i].Trim();
                    // The index follows the entry's position, not the count of accepted values, so
                    // skipped non-integer entries leave gaps in the numbering. Callers need a
                    // distinct prefix per call because all names share one list.
                    var parameterName = string.Format("@{0}_{1}", parameterPrefix, i + 1);

                    int number;
                    if (int.TryParse(s, out number))
                    {
                        var parameter = new SqlParameter(parameterName, SqlDbType.Int) { Value = number };

                        parameters.Add(parameter);
                        valueParameters.Add(parameterName);
                    }
                }
                // When the input was non-empty but no entry parsed as an int, " AND 1 = 0 " is
                // returned, so the query matches nothing instead of losing the filter.
                searchConditionSql = valueParameters.Count > 0
                    ? string.Format(" AND {0} IN ({1}) ", columnName, string.Join(" , ", valueParameters.ToArray()))
                    : " AND 1 = 0 ";
            }
            return searchConditionSql;
        }
        /// <summary>
        /// Build general conditional Sql.
        /// </summary>
        /// <param name="column">Column.</param>
        /// <param name="value">Value.</param>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="parameters">SQL parameters.</param>
        /// <param name="exactSearch">Whether should use exact search (using '=' operator).</param>
        /// <returns>Conditional Sql.</returns>
        public static string BuildSearchConditionSql(
            Enum column,
            string value,
            string parameterName,
            ref List<SqlParameter> parameters,
            bool exactSearch = true)
        {
            // Adds exactly one parameter named "@" plus parameterName. Exact mode compares with =,
            // and otherwise LIKE with a trailing N'%' gives a prefix match, e.g. "ab" matches
            // "abc".
            string conditionalSql = string.Empty;
            if (false == String.IsNullOrEmpty(value))
            {
                string columnName = SqlHelper.Build(column);
                string variableName = string.Format(@"@{0}", parameterName);

                parameters.Add(new SqlParameter(variableName, value));

                conditionalSql = exactSearch ? string.Format(@"{0} = {1}", columnName, variableName) : string.Format(@"{0} LIKE {1} + N'%'", columnName, variableName);
                conditionalSql = string.Format(" AND ( {0} ) ", conditionalSql);
            }

            return conditionalSql;
        }

        public static string BuildMultiSearchConditionalSql(
            Enum column,
            string values,
            string parameterPrefix,
            ref List<SqlParameter> parameters,
            bool exactSearch = true)
        {
            // Splits values on ';' with empty entries dropped, makes one parameter per entry, and
            // ORs the comparisons inside a single AND group. Entries are not trimmed, so spaces
            // around a ';' stay in the searched value.
            string conditionalSql = string.Empty;
            if (String.IsNullOrEmpty(values) == false)
            {
                string columnName = SqlHelper.Build(column);
                String[] valueArray = values.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> sqlFragments = new List<string>();
                for (int i = 0; i < valueArray.Length; i++)
                {
                    var variableName = string.Format("@{0}_{1}", parameterPrefix, i + 1);
                    parameters.Add(new SqlParameter(variableName, valueArray[i]));

                    string sqlFragment = exactSearch ? string.Format(@"{0} = {1}", columnName, variableName) : string.Format(@"{0} LIKE {1} + N'%'", columnName, variableName);
                    sqlFragments.Add(sqlFragment);
                }
                // Example with prefix "p" and values "a;b" in exact mode: " AND ( col = @p_1 OR
                // col = @p_2 ) ".
                conditionalSql = string.Format(" AND ( {0} ) ", string.Join(" OR ", sqlFragments.ToArray()));
            }
            return conditionalSql;
        }

        /// <summary>
        /// Build general conditional Sql.
        /// </summary>
        /// <param name="column">Column.</param>
        /// <param name="value">Value.</param>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="parameters">SQL parameters.</param>
        /// <returns>Conditional Sql.</returns>
        public static string BuildSearchConditionSql(Enum column, Guid value, string parameterName, ref List<SqlParameter> parameters)
        {
            // Guid.Empty plays the role the empty string plays in the string overload: no
            // parameter is added and no filter is applied.
            string conditionalSql = string.Empty;
            if (value != Guid.Empty)
            {
                string columnName = SqlHelper.Build(column);
                string variableName = string.Format(@"@{0}", parameterName);

                parameters.Add(new SqlParameter(variableName, value));

                conditionalSql = string.Format(" AND ( {0} = {1} ) ", columnName, variableName);
            }

            return conditionalSql;
        }

        // The string timeSql contains queries with two 2 operators: < and >
        // Can handle when timeSql has empty leftValue or rightValue (respectively leftOperator or rightOperator)
        public static string BuildTimeSearchConiditionSql(Enum column, string timeSql, bool isTimeInTicks = false)
        {
            // Each parsed branch is wrapped in parentheses and the branches are ORed, so "t > 1
            // and t < 5 or t > 9" becomes " AND ( ( t > 1 AND t < 5 ) OR ( t > 9 ) ) " in spirit.
            // Parse exceptions pass through to the caller.
            string timeSearchConditionSql = String.Empty;

            if (false == String.IsNullOrEmpty(timeSql))
            {
                string columnName = SqlHelper.Build(column);
                List<DateTimeFilter> filters = DateTimeFilter.Parse(timeSql, isTimeInTicks);
                List<string> andParts = new List<string>();

                foreach (DateTimeFilter filter in filters)
                {
                    andParts.Add(string.Format("( {0} )", filter.GetWhereClause(columnName)));
                }

                if (andParts.Count > 0)
                {
                    timeSearchConditionSql = String.Join(" OR ", andParts.ToArray());
                }

                if (false == String.IsNullOrEmpty(timeSearchConditionSql))
                {
                    timeSearchConditionSql = String.Format(" AND ( {0} ) ", timeSearchConditionSql);
                }
            }

            return timeSearchConditionSql;
        }

        /// <summary>
        /// Adds no SqlParameters; the returned text comes entirely from the filters'
        /// GetWhereClause. An empty search or a keyword with no criteria yields an empty string.
        /// </summary>
        public static string BuildSearchSql(string aqlSearch, string keyword, params PredicateFactory[] factories)
        {
            string filterSql = String.Empty;
            if (false == String.IsNullOrEmpty(aqlSearch))
            {
                // A fixed command header is put in front of the caller's text so AqlCommand.Parse
                // can read it as a full command.
                string aqlCommand = string.Format("1 type = shellui; {0}", aqlSearch);
                AqlCommand command = AqlCommand.Parse(aqlCommand);
                OrFilter orFilters = new OrFilter();
                foreach (TargetType targetType in command.TargetTypes)
                {
                    // Only the criteria grouped under the given keyword are used; criteria under
                    // other keys are ignored here.
                    Dictionary<string, List<Filter>> notFiltersAndPredicates = Filter.GetNotFiltersAndPredicates(targetType.Filter);
                    if (notFiltersAndPredicates.ContainsKey(keyword))
                    {
                        foreach (Filter filter in notFiltersAndPredicates[keyword])
                        {
                            // A not(...) criterion comes as a NotFilter around its predicate;
                            // each copy below is negated the same way.
                            var predicate = (filter is NotFilter) ? (Predicate)((NotFilter)filter).Filter : (Predicate)filter;
                            string value = predicate.ToAql(false);
                            foreach (PredicateFactory factory in factories)
                            {
                                // Each factory gets its own clone of the predicate, changed to
                                // that factory and filled with the original criterion's AQL value,
                                // so one criterion fans out into one predicate per factory.
                                Predicate newFilter = predicate.Clone() as Predicate;
                                newFilter.ChangeFactory(factory);
                                newFilter.Populate(value);

                                // Every copy is ORed with all the others, across all target types,
                                // so a row matches if any factory's version of any criterion
                                // matches.
                                orFilters.Filters.Add((filter is NotFilter) ? new NotFilter { Filter = newFilter } : (Filter)newFilter);
                            }
                        }
                    }
                }

                filterSql = orFilters.Filters.Count > 0 ? string.Format(" AND ( {0} ) ", orFilters.GetWhereClause()) : string.Empty;
            }

            return filterSql;
        }
    }
}
