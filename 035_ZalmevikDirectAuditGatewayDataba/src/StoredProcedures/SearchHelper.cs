/*
 * Turns search text into SQL WHERE fragments that each begin with " AND ", so a caller can append
 * them to an existing clause. Values that come from the search text travel as SqlParameter objects
 * added to the caller's list, and an empty input yields an empty fragment. Time criteria are
 * parsed from OR-separated, AND-joined comparisons into DateTimeFilter objects, which are then
 * rendered against a column name. AQL criteria are parsed into predicates under one keyword,
 * cloned onto each given factory, and joined with OR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using System.Globalization;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    internal class SearchHelper
    {
        #region DateTime

        /// <summary>
        /// One OR-branch of a time criterion, holding at most two comparisons on the same column.
        /// </summary>
        private class DateTimeFilter
        {
            #region Enum
            public enum OperationType
            {
                /// <summary>
                /// None marks a comparison that was never parsed; GetWhereClause skips it.
                /// </summary>
                None,
                Before,
                BeforeOrEqual,
                After,
                AfterOrEqual
            }
            #endregion

            #region Member Variables
            /// <summary>
            /// Negation applies to both comparisons of the branch together, not to only one of
            /// them.
            /// </summary>
            public bool IsNegated;

            public OperationType Operator1;
            public OperationType Operator2;

            public DateTime? Time1;
            public DateTime? Time2;

            /// <summary>
            /// Set by Parse; when true, times are read from and written back to SQL as integer tick
            /// counts instead of quoted text.
            /// </summary>
            private bool m_isTimeInTicks;
            #endregion

            #region Constants

            /// <summary>
            /// These tokens drive both parsing (in lowercase) and SQL output, so changing one
            /// changes both directions.
            /// </summary>
            private const string OPERATOR_BEFORE = "<";
            private const string OPERATOR_BEFORE_OR_EQUAL = "<=";
            private const string OPERATOR_AFTER = ">";
            private const string OPERATOR_AFTER_OR_EQUAL = ">=";
            private const string OPERATOR_NOT = "NOT ";
            private const string OPERATOR_AND = " AND ";
            private const string OPERATOR_OR = " OR ";

            #endregion

            #region Static


            /// <summary>
            /// Returns one filter per OR-branch, and an empty list for null or empty input. For
            /// example, "&gt;= 100 and &lt; 200 or not &gt; 500" in ticks mode gives two filters:
            /// (AfterOrEqual 100, Before 200) and a negated (After 500). Any malformed comparison
            /// throws from the private Parse and aborts the whole call.
            /// </summary>
            public static List<DateTimeFilter> Parse(string sql, bool isTimeInTicks = false)
            {
                List<DateTimeFilter> ranges = new List<DateTimeFilter>();
                if (!string.IsNullOrEmpty(sql))
                {
                    // Lowercasing the whole string lets " OR " and " AND " match in any case; the
                    // separators need their surrounding spaces.
                    string[] items = sql.ToLower().Trim().Split(new string[] { OPERATOR_OR.ToLower() }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in items)
                    {
                        bool isNegated = false;
                        OperationType opType1 = OperationType.None;
                        OperationType opType2 = OperationType.None;
                        DateTime? time1 = null;
                        DateTime? time2 = null;
                        // Only the first two AND parts are read, so any third part is silently
                        // ignored.
                        var timeList = item.Split(new string[] { OPERATOR_AND.ToLower() }, StringSplitOptions.RemoveEmptyEntries);

                        if (timeList.Length > 0)
                        {
                            // A branch counts as negated only when its first part starts with "not
                            // ".
                            isNegated = timeList[0].StartsWith(OPERATOR_NOT.ToLower());
                            Parse(timeList[0], out time1, out opType1,isTimeInTicks);
                        }

                        if (timeList.Length > 1)
                        {
                            Parse(timeList[1], out time2, out opType2,isTimeInTicks);
                        }

                        DateTimeFilter range = new DateTimeFilter()
                        {
                            IsNegated = isNegated,
                            Operator1 = opType1,
                            Operator2 = opType2,
                            Time1 = time1,
                            Time2 = time2,
                            m_isTimeInTicks = isTimeInTicks
                        };
                        ranges.Add(range);
                    }
                }
                return ranges;
            }

            /// <summary>
            /// Extracts one operator and one time from a comparison, and throws unless both are
            /// recognized.
            /// </summary>
            private static void Parse(string input, out DateTime? time,  out OperationType opType, bool isTimeInTicks)
            {
                time = null;
                opType = OperationType.None;

                // In ticks mode the value is a bare digit run; otherwise it must sit inside single
                // quotes.
                var expression = isTimeInTicks?"(?<operator>[>=<]+)\\s*(?<time>\\d+)": "(?<operator>[>=<]+)\\s*'(?<time>[^']+)'";
                Regex regex = new Regex(expression);
                Match match = regex.Match(input);
                if (match.Success)
                {
                    string t = match.Groups["time"].Value;

                    if (!string.IsNullOrEmpty(t))
                    {
                        long ticks;
                        if (isTimeInTicks)
                        {
                            if (long.TryParse(t, out ticks))
                            {
                                // Tick values are taken as UTC.
                                time = new DateTime(ticks, DateTimeKind.Utc);
                            }

                        }
                        else
                        {
                            DateTime dt;
                            // With AssumeUniversal, text without a zone is read as UTC; the
                            // resulting value is converted back with ToUniversalTime when it is
                            // written out.
                            if (DateTime.TryParse(t, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dt))
                            {
                                time = dt;
                            }
                        }
                        

                    }

                    string o = match.Groups["operator"].Value;

                    if (!string.IsNullOrEmpty(o))
                    {
                        // The operator pattern accepts any run of <, = and >, but only these four
                        // spellings map to a type. Anything else, such as "=", leaves None and
                        // triggers the exception below.
                        switch (o)
                        {
                            case OPERATOR_BEFORE: opType = OperationType.Before; break;
                            case OPERATOR_BEFORE_OR_EQUAL: opType = OperationType.BeforeOrEqual; break;
                            case OPERATOR_AFTER: opType = OperationType.After; break;
                            case OPERATOR_AFTER_OR_EQUAL: opType = OperationType.AfterOrEqual; break;
                        }
                    }

                }

                if (opType == OperationType.None || !time.HasValue)
                {
                    throw new Exception("Invalid input");
                }
            }

            #endregion

            #region Methods
            /// <summary>
            /// Joins the comparisons that were set with AND and wraps the result in NOT when the
            /// branch is negated. It returns an empty string if neither comparison is set.
            /// </summary>
            public string GetWhereClause(string columnName)
            {
                string whereClause = string.Empty;
                List<string> whereClauses = new List<string>();

                if (Operator1 != OperationType.None && Time1.HasValue)
                {
                    whereClauses.Add(this.GetWhereClause(columnName, this.Operator1, Time1.Value));
                }

                if (Operator2 != OperationType.None && Time2.HasValue)
                {
                    whereClauses.Add(this.GetWhereClause(columnName, this.Operator2, Time2.Value));
                }

                if (whereClauses.Count > 0)
                {
                    whereClause = string.Join("  AND  ", whereClauses.ToArray());
                }

                if (IsNegated && !string.IsNullOrEmpty(whereClause))
                {
                    return string.Format(" {0}( {1} ) ", OPERATOR_NOT, whereClause);
                }

                return whereClause;
            }

            /// <summary>
            /// Renders one comparison. Callers pass only set operators, so the empty default
            /// operator string is never emitted.
            /// </summary>
            private string GetWhereClause(string columnName, OperationType opType, DateTime time)
            {
                string operatorString = string.Empty;
                switch (opType)
                {
                    case OperationType.Before:
                        operatorString = OPERATOR_BEFORE;
                        break;
                    case OperationType.BeforeOrEqual:
                        operatorString = OPERATOR_BEFORE_OR_EQUAL;
                        break;
                    case OperationType.After:
                        operatorString = OPERATOR_AFTER;
                        break;
                    case OperationType.AfterOrEqual:
                        operatorString = OPERATOR_AFTER_OR_EQUAL;
                        break;
                }

                string timeValue;

                if (!this.m_isTimeInTicks)
                {
                    // The "s" format writes UTC as yyyy-MM-ddTHH:mm:ss, which drops fractions of a
                    // second.
                    timeValue = string.Format("'{0}'", time.ToUniversalTime().ToString("s"));
                }
                else
                {
                    timeValue = time.ToUniversalTime().Ticks.ToString();
                }
                string result = string.Format(" {0}  {1}  {2} ", columnName, operatorString, timeValue);

                return result;
            }

            #endregion
        }

        #endregion

        #region Static Methods

        public static string BuildInConditionSql(Enum column, string values, string parameterPrefix, ref List<SqlParameter> parameters)
        {
            string whereClause = string.Empty;
            if (!string.IsNullOrEmpty(values))
            {
                string realValues = values.Trim().Trim(new char[] { '(', ')' });
                List<string> parameterNames = new List<string>();

                string columnStr = SqlHelper.Build(column);

                string[] ids = realValues.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < ids.Length; ++i)
                {
                    string id = ids[i].Trim();
                    // Parameter names use the entry's position, so "(3, x, 7)" produces @p_1 and
                    // @p_3. The prefix must be unique per call to avoid clashing with names
                    // already in the list.
                    string parameterName = string.Format("@{0}_{1}", parameterPrefix, i + 1);
                    int idValue;
                    if (int.TryParse(id, out idValue))
                    {
                        SqlParameter parameter = new SqlParameter(parameterName, SqlDbType.Int);
                        parameter.Value = idValue;

                        parameters.Add(parameter);
                        parameterNames.Add(parameterName);
                    }
                }

                // When no entry parses, the list is empty and the clause matches no rows.
                whereClause = parameterNames.Count > 0
                    ? string.Format(" AND {0} IN ({1}) ", columnStr, string.Join(" , ", parameterNames.ToArray()))
                    : " AND 1 = 0 ";

            }
            return whereClause;
        }

        /// <summary>
        /// With exactSearch the column must equal the value; otherwise it must start with it.
        /// Wildcard characters inside the value keep their LIKE meaning. Empty input adds no
        /// parameter.
        /// </summary>
        public static string BuildSearchConditionSql(Enum column, string value, string parameterName, ref List<SqlParameter> parameters, bool exactSearch = true)
        {
            string whereClause = string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                string columnStr = SqlHelper.Build(column);
                string parameterNameStr = string.Format("@{0}", parameterName);
                parameters.Add(new SqlParameter(parameterNameStr, value));

                string condition = exactSearch
                     ? string.Format("{0} = {1}", columnStr, parameterNameStr)
                     : string.Format("{0} LIKE {1} + N'%'", columnStr, parameterNameStr);

                whereClause = string.Format(" AND ( {0} ) ", condition);
            }
            return whereClause;
        }

        public static string BuildMultiSearchConditionalSql(Enum column, string values, string parameterPrefix, ref List<SqlParameter> parameters, bool exactSearch = true)
        {
            string whereClause = string.Empty;

            if (!string.IsNullOrEmpty(values))
            {
                string columnStr = SqlHelper.Build(column);
                string[] valueList = values.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> conditions = new List<string>();
                for (int i = 0; i < valueList.Length; ++i)
                {
                    var parameterName = string.Format("@{0}_{1}", parameterPrefix, i + 1);

                    parameters.Add(new SqlParameter(parameterName, valueList[i]));

                    string condition = exactSearch
                         ? string.Format("{0} = {1}", columnStr, parameterName)
                         : string.Format("{0} LIKE {1} + N'%'", columnStr, parameterName);
                    conditions.Add(condition);

                }

                whereClause = string.Format(" AND ( {0} ) ", string.Join(" OR ", conditions.ToArray()));
            }

            return whereClause;
        }

        /// <summary>
        /// Guid.Empty means no condition, so nothing is added to parameters.
        /// </summary>
        public static string BuildSearchConditionSql(Enum column, Guid value, string parameterName, ref List<SqlParameter> parameters)
        {
            string whereClause = string.Empty;

            if (value != Guid.Empty)
            {
                string columnStr = SqlHelper.Build(column);
                string parameterNameStr = string.Format("@{0}", parameterName);
                parameters.Add(new SqlParameter(parameterNameStr,value));

                whereClause = string.Format(" AND ( {0} = {1} ) ", columnStr, parameterNameStr);
            }

            return whereClause;
        }

        /// <summary>
        /// Each parsed branch is parenthesized, the branches are ORed, and the whole is wrapped in
        /// one AND group. A parse exception from DateTimeFilter.Parse reaches the caller.
        /// </summary>
        public static string BuildTimeSearchConiditionSql(Enum column, string timeSql, bool isTimeInTicks = false)
        {
            string whereClause = string.Empty;
            if (!string.IsNullOrEmpty(timeSql))
            {
                string columnStr = SqlHelper.Build(column);
                List<DateTimeFilter> ranges = DateTimeFilter.Parse(timeSql, isTimeInTicks);


                List<string> whereClauses = new List<string>();
                foreach (var range in ranges)
                {
                    string clause = range.GetWhereClause(columnStr);
                    whereClauses.Add(string.Format("( {0} )", clause));
                }

                if (whereClauses.Count > 0)
                {
                    whereClause = string.Join(" OR ", whereClauses.ToArray());
                }
                if (!string.IsNullOrEmpty(whereClause))
                {
                    whereClause = string.Format(" AND ( {0} ) ", whereClause);
                }
            }
            return whereClause;
        }
        #endregion
        
        #region AQL
        /// <summary>
        /// Converts AQL criteria for one keyword into a WHERE fragment in which each criterion is
        /// applied through each of the given factories. A row matches if any of those versions
        /// matches.
        /// </summary>
        public static string BuildSearchSql(string aqlSearch, string keyword, params PredicateFactory[] factories)
        {
            string whereClause = string.Empty;
            if (!string.IsNullOrEmpty(aqlSearch))
            {
                // A fixed header is prepended so callers pass only the criteria text, and the
                // whole string parses as a complete AqlCommand.
                string aqlWhere = string.Format("1 type = shellui; {0}", aqlSearch);
                AqlCommand aqlCommand = AqlCommand.Parse(aqlWhere);

                OrFilter orFilter = new OrFilter();
                
                foreach (TargetType type in aqlCommand.TargetTypes)
                {
                    // Groups each target type's criteria by keyword; only the entries under the
                    // requested keyword are used.
                    var notFilters = Filter.GetNotFiltersAndPredicates(type.Filter); 
                    if (notFilters.ContainsKey(keyword))
                    {
                        foreach (var filter in notFilters[keyword])
                        {
                            // A not(...) criterion comes as a NotFilter around its predicate;
                            // each clone below is negated the same way.
                            var predicate = (filter is NotFilter) ? (Predicate)((NotFilter)filter).Filter : (Predicate)filter;
                            // The criterion is rendered to AQL once, then reapplied to each clone
                            // after its factory changes, so the clone takes on the new factory's
                            // column.
                            var clause = predicate.ToAql(false);
                            foreach (PredicateFactory factory in factories)
                            {
                                var clone = predicate.Clone() as Predicate;
                                clone.ChangeFactory(factory);
                                clone.Populate(clause); 
                                orFilter.Filters.Add((filter is NotFilter) ? new NotFilter { Filter = clone } : (Filter)clone);
                            }
                        }

                    }
                }
                
                // If no entries matched the keyword, no fragment is returned rather than an empty
                // AND group.
                whereClause = orFilter.Filters.Count > 0 ? string.Format(" AND ( {0} ) ", orFilter.GetWhereClause()) : string.Empty;
            }
            return whereClause;
        }
        
        #endregion
    }
}
