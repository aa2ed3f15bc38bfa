/*
 * Represents one filter on a date-time column as one of five operation kinds. It parses the filter
 * from an AQL fragment, writes it back as AQL text, and renders it as a SQL WHERE fragment against
 * either datetime values or UTC tick counts. Populate picks the kind by trying regex patterns in
 * turn and passes the parsed values to one of the three Init overloads, which set the protected
 * fields that the AQL writers, both where-clause builders, CanMerge and cloning read. Past periods
 * and named periods become concrete bounds only when a clause or range is built, from the local
 * clock at that moment. The nested DateTimeRange turns predicates into lists of time spans,
 * combines them with And and Or, and turns the result back into Before, After or Between
 * predicates.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    using System;
    using System.Collections.Generic;
    using Zalmevik.DirectAudit.Common;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using System.Text.RegularExpressions;
    using DirectAudit.GatewayDatabase.Tables;

    /// <summary>
    /// Predicate of query on a date time column
    /// </summary>
    /// <remarks>
    /// Supports:
    ///     "session time X time", X can be "is after", "is before", "is between", "is in", "is in_past" or their negative
    /// </remarks>
    public class DateTimePredicate : Predicate
    {
        #region Public_Members
        /// <summary>
        /// The operation type of this predicate
        /// </summary> 
        public enum OperationType
        {
            /// <summary>
            /// Before and After read m_dateTime1, and Between reads both m_dateTime1 and
            /// m_dateTime2. InPastPeriod reads m_numUnit and m_unit, and Predefined reads
            /// m_predefined.
            /// </summary>
            Before,
            After,
            Between,
            InPastPeriod,
            Predefined,
        }

        /// <summary>
        /// Unit of a rolling past period. Day counts whole calendar days back from local midnight,
        /// while Hour and Minute count back from the current instant.
        /// </summary>
        public enum TimeUnit
        {
            Hour,
            Day,
            Minute,
        }

        /// <summary>
        /// Named calendar periods. GetPredefinedDateTime resolves each one to a local span whose
        /// end is the start of the following period.
        /// </summary>
        public enum PredefinedTime
        {
            Today,
            Yesterday,
            ThisWeek,
            LastWeek,
            ThisMonth,
            LastMonth,
            ThisYear,
            LastYear,
        }
        #endregion // Public_Members

        #region Protected_Members
        /// <summary>
        /// The operation of this predicate
        /// </summary>
        protected OperationType m_operation;

        /// <summary>
        /// The value of this predicate is negative or not
        /// </summary>
        protected bool m_isNegated;

        #region Private_Members_For_OperationTypes
        /// <summary>
        /// Both bounds stay at DateTime.MinValue until an Init sets them. m_dateTime2 is written
        /// only by the Between path of Init.
        /// </summary>
        protected DateTime m_dateTime1 = DateTime.MinValue;
        protected DateTime m_dateTime2 = DateTime.MinValue;
        /// <summary>
        /// Read only when m_operation is InPastPeriod, together with m_unit.
        /// </summary>
        protected int m_numUnit = 1; // Default: last hour
        protected TimeUnit m_unit;
        protected PredefinedTime m_predefined;
        #endregion // Private_Members_For_OperationTypes

        #endregion // Protected_Members

        /// <summary>
        /// The factory supplies the keywords and database column used when rendering. Until an Init
        /// overload or Populate runs, the operation is the enum default (Before) and both dates are
        /// MinValue.
        /// </summary>
        public DateTimePredicate(DateTimePredicateFactory factory)
            : base(factory)
        {
        }

        /// <summary>
        /// Sets one of the absolute-time operations. dateTime2 is stored only for Between, so
        /// callers pass DateTime.MinValue for Before and After. Any other operation kind, or a
        /// Between whose start is after its end, is rejected with ArgumentException.
        /// </summary>
        public void Init(OperationType operation, DateTime dateTime1, DateTime dateTime2)
        {
            if (operation != OperationType.Before 
                && operation != OperationType.After 
                && operation != OperationType.Between)
            {
                throw new ArgumentException( "This constructor is for Before, After and Between only");
            }

            if (operation == OperationType.Between && dateTime1 > dateTime2)
            {
                throw new ArgumentException("The 2nd DateTime parameter should be greater than the 1st one");
            }

            // The operation is stored only after both checks pass, so a rejected call leaves the
            // previous state unchanged.
            m_operation = operation;
            if (operation == OperationType.Between)
            {
                if (dateTime1 > dateTime2)
                {
                    m_dateTime1 = dateTime2;
                    m_dateTime2 = dateTime1;
                }
                else
                {
                    m_dateTime1 = dateTime1;
                    m_dateTime2 = dateTime2;
                }
            }
            else
            {
                m_dateTime1 = dateTime1;
            }
        }

        /// <summary>
        /// Switches to a rolling past period. A count of zero or less throws ArgumentException, so
        /// 1 is the smallest count accepted.
        /// </summary>
        public void Init(int numUnit, TimeUnit unit)
        {
            if (numUnit <= 0)
            {
                throw new ArgumentException("numUnit must be > 1");
            }

            m_operation = OperationType.InPastPeriod;
            m_numUnit = numUnit;
            m_unit = unit;
        }

        /// <summary>
        /// Switches to a named calendar period. Only m_operation and m_predefined change; the date
        /// and unit fields keep their values but are not read for this kind.
        /// </summary>
        public void Init(PredefinedTime predefined)
        {
            m_operation = OperationType.Predefined;
            m_predefined = predefined;
        }

        /// <summary>
        /// The factory to create this predicate
        /// </summary>
        public new DateTimePredicateFactory Factory
        {
            // Narrows base.Factory to the DateTimePredicateFactory type handed to the constructor.
            get { return (DateTimePredicateFactory)base.Factory; }
        }

        /// <summary>
        /// The datetime of latest days/hours/minutes
        /// </summary>
        private static DateTime GetLastPeriodDateTime(TimeUnit unit, int numUnit)
        {
            // Returns the inclusive lower bound of a past period. For Day, numUnit 1 gives today's
            // midnight, and numUnit 10 gives midnight nine days ago, so the span is today plus
            // nine earlier days. For Hour, numUnit 3 at 14:20 gives 11:20.
            DateTime fromTime;
            if (unit == TimeUnit.Day)
            {
                DateTime today = DateTime.Today;
                fromTime = today.AddDays(-(numUnit - 1));
            }
            else if (unit == TimeUnit.Hour)
            {
                DateTime now = DateTime.Now;
                fromTime = now.AddHours(-numUnit);
            }
            else // Minute
            {
                // Any unit other than Day and Hour is treated as minutes.
                DateTime now = DateTime.Now;
                fromTime = now.AddMinutes(-numUnit);
            }

            return fromTime;
        }

        private static void GetPredefinedDateTime(PredefinedTime predefined, out DateTime from, out DateTime to)
        {
            // Both outputs start at MinValue so they are definitely assigned even for a value
            // outside the eight cases.
            from = to = DateTime.MinValue;

            DateTime today = DateTime.Today;
            switch (predefined)
            {
                case PredefinedTime.Today:
                    // Runs from midnight today to midnight tomorrow. Callers test with >= from and
                    // < to, so the end instant itself is excluded.
                    from = today;
                    to = today.AddDays(1);
                    break;

                case PredefinedTime.Yesterday:
                    from = today.AddDays(-1);
                    to = today;
                    break;

                // Weeks start on Sunday. The loop steps back zero to six days until it reaches a
                // Sunday: on a Wednesday it steps back three days, and the span runs from that
                // Sunday to the next one.
                case PredefinedTime.ThisWeek:
                    DateTime day = today;
                    while (day.DayOfWeek != DayOfWeek.Sunday)
                    {
                        day = day.AddDays(-1);
                    }
                    from = day;
                    to = day.AddDays(7);
                    break;

                // Finds the same Sunday as ThisWeek; the span is the seven days that end at that
                // Sunday.
                case PredefinedTime.LastWeek:
                    DateTime thisWeek = today;
                    while (thisWeek.DayOfWeek != DayOfWeek.Sunday)
                    {
                        thisWeek = thisWeek.AddDays(-1);
                    }
                    from = thisWeek.AddDays(-7);
                    to = thisWeek;
                    break;

                case PredefinedTime.ThisMonth:
                    // Subtracting Day minus one reaches the first of the month: on the 15th it
                    // subtracts 14. Adding DaysInMonth (for example 30 in April) then lands on the
                    // first of the next month.
                    from = today.AddDays( -(today.Day - 1));
                    to = from.AddDays(DateTime.DaysInMonth(today.Year, today.Month));
                    break;

                case PredefinedTime.LastMonth:
                    // The end is the first of this month and the start is one calendar month
                    // earlier. On 15 March this gives 1 February to 1 March.
                    to = today.AddDays(-(today.Day - 1));
                    from = to.AddMonths(-1);
                    break;

                case PredefinedTime.ThisYear:
                    // Year bounds are built as local midnight on 1 January, so the ToUniversalTime
                    // calls in the callers convert them from local time.
                    from = new DateTime(today.Year, 1, 1, 0, 0, 0, DateTimeKind.Local);
                    to = new DateTime(today.Year + 1, 1, 1, 0, 0, 0, DateTimeKind.Local);
                    break;

                case PredefinedTime.LastYear:
                    from = new DateTime(today.Year - 1, 1, 1, 0, 0, 0, DateTimeKind.Local);
                    to = new DateTime(today.Year, 1, 1, 0, 0, 0, DateTimeKind.Local);
                    break;
            }
        }

        #region Public_Overrides
        /// <summary>
        /// Check whether this predicate can be merged with the other predicate
        /// </summary>
        public override bool CanMerge(Predicate predicate)
        {
            // Returns true only for another DateTimePredicate with the same operation, equal
            // operands for that operation and the same negation. Fields the operation does not
            // use, such as m_dateTime2 for Before, are not compared.
            bool canMerge = false;

            if (predicate is DateTimePredicate)
            {
                DateTimePredicate right = (DateTimePredicate)predicate;
                if (this.m_operation == right.m_operation)
                {
                    switch (this.m_operation)
                    {
                        case OperationType.Before:
                        case OperationType.After:
                            canMerge = this.m_dateTime1 == right.m_dateTime1 && this.m_isNegated == right.m_isNegated;
                            break;
                        case OperationType.Between:
                            canMerge = this.m_dateTime1 == right.m_dateTime1 && this.m_dateTime2 == right.m_dateTime2 && this.m_isNegated == right.m_isNegated;
                            break;
                        case OperationType.InPastPeriod:
                            canMerge = this.m_numUnit == right.m_numUnit && this.m_unit == right.m_unit && this.m_isNegated == right.m_isNegated;
                            break;
                        case OperationType.Predefined:
                            canMerge = this.m_predefined == right.m_predefined && this.m_isNegated == right.m_isNegated;
                            break;
                    }
                }
            }

            return canMerge;
        }

        /// <summary>
        /// Populate predicate info from AQL string
        /// Example:
        /// AQL:     "session time is in_past 10 day"
        /// Will set:   
        ///         m_operation as OperationType.InPastPeriod;
        ///         m_numUnit as 10, and m_unit as TimeUnit.Day
        /// </summary>
        /// <param name="aqlPredicate">The AQL fragment of this predicate</param>
        public override void Populate(string aqlPredicate)
        {
            // The patterns are tried in the order before, after, between, past period, predefined,
            // and the first match wins. validAql becomes true on that match; if none of the five
            // patterns match, an AqlBadFormatException is thrown at the end.
            bool validAql = false;

            System.Text.RegularExpressions.Match match;
            match = Regex.Match(aqlPredicate, AqlRules.DATETIME_BEFORE_PATTERN);
            if (match.Success)
            {
                validAql = true;

                // DateTime.Parse follows the current culture. A FormatException here is not caught
                // and propagates to the caller. MinValue stands in for the second date, which Init
                // ignores for Before and After.
                DateTime time = DateTime.Parse(match.Groups["time"].Value);
                Init(OperationType.Before, time, DateTime.MinValue);
            }
            else
            {
                match = Regex.Match(aqlPredicate, AqlRules.DATETIME_AFTER_PATTERN);
                if (match.Success)
                {
                    validAql = true;

                    DateTime time = DateTime.Parse(match.Groups["time"].Value);
                    Init(OperationType.After, time, DateTime.MinValue);
                }
                else
                {
                    match = Regex.Match(aqlPredicate, AqlRules.DATETIME_BETWEEN_PATTERN);
                    if (match.Success)
                    {
                        validAql = true;

                        // The between pattern captures the "time" group twice. Captures keeps both
                        // in text order: index 0 is the start and index 1 is the end.
                        CaptureCollection timeCapture = match.Groups["time"].Captures;

                        DateTime time1 = DateTime.Parse(timeCapture[0].Value);
                        DateTime time2 = DateTime.MinValue;
                        try
                        {
                            time2 = DateTime.Parse(timeCapture[1].Value);
                        }
                        // test for year 9999 (yyyy-MM-dd HH:mm:ss.ffffff)
                        // it is a known issue of .Net that it can't parse year 9999 as the datetime is out of range by 1 second 
                        catch (FormatException)
                        {
                            // The end date is replaced with DateTime.MaxValue only when parsing
                            // failed and the text begins with 9999-12-31. Any other parse failure
                            // is rethrown with its original stack.
                            string time2String = timeCapture[1].Value;
                            if (!String.IsNullOrEmpty(time2String) && time2String.StartsWith("9999-12-31"))
                            {
                                time2 = DateTime.MaxValue;
                            }
                            else
                            {
                                throw;
                            }
                        }

                        // An end date written without any colon, and so without a time, is widened
                        // to the last second of that day. For example, "2013-03-26" becomes
                        // 2013-03-26 23:59:59, so the whole end day is included. An end written
                        // with a time, even "00:00:00", is kept as typed.
                        if (time2.TimeOfDay == TimeSpan.Zero && timeCapture[1].Value.IndexOf(':') == -1)
                        {
                            time2 = time2.AddDays(1).AddSeconds(-1);
                        }

                        // Init throws ArgumentException if the start is later than the possibly
                        // widened end.
                        Init(OperationType.Between, time1, time2);
                    }
                    else
                    {
                        match = Regex.Match(aqlPredicate, AqlRules.DATETIME_PAST_PATTERN);
                        if (match.Success)
                        {
                            validAql = true;
                            string timePeriodFragment = match.Groups["period"].Value;
                            // This regex is case-sensitive and expects lowercase units. The count
                            // goes through Int32.Parse, so a count too large for Int32 throws
                            // OverflowException, and Init rejects zero.
                            Match detailMatch = Regex.Match(timePeriodFragment, @"(?<number>\d+)\s*(?<unit>day|hour|minute)");

                            int numUnit = Int32.Parse(detailMatch.Groups["number"].Value);
                            string unit = detailMatch.Groups["unit"].Value;
                            TimeUnit timeUnit;
                            if (String.Compare(unit, "day", true) == 0)
                            {
                                timeUnit = TimeUnit.Day;
                            }
                            else if (String.Compare(unit, "hour", true) == 0)
                            {
                                timeUnit = TimeUnit.Hour;
                            }
                            else
                            {
                                // Any unit other than day or hour becomes Minute.
                                timeUnit = TimeUnit.Minute;
                            }

                            Init(numUnit, timeUnit);
                        }
                        else
                        {
                            match = Regex.Match(aqlPredicate, AqlRules.DATETIME_PREDEFINE_PATTERN);
                            if (match.Success)
                            {
                                validAql = true;
                                // The captured name is compared without regard to case. Text that
                                // equals none of the first seven names falls through to LastYear.
                                string unit = match.Groups["predefined"].Value;
                                PredefinedTime predefined;
                                if (String.Compare(unit, "today", true) == 0)
                                {
                                    predefined = PredefinedTime.Today;
                                }
                                else if (String.Compare(unit, "yesterday", true) == 0)
                                {
                                    predefined = PredefinedTime.Yesterday;
                                }
                                else if (String.Compare(unit, "this week", true) == 0)
                                {
                                    predefined = PredefinedTime.ThisWeek;
                                }
                                else if (String.Compare(unit, "last week", true) == 0)
                                {
                                    predefined = PredefinedTime.LastWeek;
                                }
                                else if (String.Compare(unit, "this month", true) == 0)
                                {
                                    predefined = PredefinedTime.ThisMonth;
                                }
                                else if (String.Compare(unit, "last month", true) == 0)
                                {
                                    predefined = PredefinedTime.LastMonth;
                                }
                                else if (String.Compare(unit, "this year", true) == 0)
                                {
                                    predefined = PredefinedTime.ThisYear;
                                }
                                else
                                {
                                    predefined = PredefinedTime.LastYear;
                                }

                                Init(predefined);
                            }
                        }
                    }
                }
            }

            // match holds the last pattern tried, which is the successful one whenever any pattern
            // matched. A successful "is_not" group in that match sets negation.
            if (match.Groups["is_not"].Success)
            {
                m_isNegated = true;
            }

            // When no pattern matched, match is the failed predefined attempt, whose groups do not
            // succeed, so negation is not set before the throw.
            if (!validAql)
            {
                string error = string.Format("invalid predicate '{0}'", aqlPredicate);
                throw new AqlBadFormatException(new AqlBadFormatError[] { new AqlBadFormatError(0, error) });
            }
        }

        /// <summary>
        /// Build the AQL string based on the operation, operands and whether it's negative
        /// Example:
        ///         OperationType m_operation = OperationType.InPastPeriod;
        ///         m_numUnit = 10, m_unit = TimeUnit.Day;
        ///         It will build AQL param as "session time is in_past 10 day"
        /// </summary>
        public override string ToAql(bool fullName)
        {
            // Dates are written in UTC using the "u" format, for example "2013-03-26 06:23:16Z",
            // so the text does not depend on the local time zone. GetAql ignores the second date
            // except for Between.
            return GetAql(fullName, m_dateTime1.ToUniversalTime().ToString("u"), m_dateTime2.ToUniversalTime().ToString("u"));
        }

        public override string ToAqlDisplayString(bool fullName)
        {
            // The display form uses local time with no zone marker.
            return GetAql(fullName, m_dateTime1.ToString("yyyy-MM-dd HH:mm:ss"), m_dateTime2.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        private string GetAql(bool fullName, string dateTime1, string dateTime2)
        {
            string aql = null;
            // With fullName, the column keyword is prefixed with "TargetKeyword.".
            string columnName = (fullName ? this.Factory.TargetKeyword + "." : string.Empty) + this.Factory.Keyword;
            string notString = "not ";

            switch (this.m_operation)
            {
                case OperationType.Before:
                    // A null format argument renders as empty text. This gives "x is before T"
                    // when not negated and "x is not before T" when negated.
                    aql = string.Format("{0} is {2}before {1}", columnName, dateTime1, m_isNegated ? notString : null);
                    break;

                case OperationType.After:
                    aql = string.Format("{0} is {2}after {1}", columnName, dateTime1, m_isNegated ? notString : null);
                    break;

                case OperationType.Between:
                    aql = string.Format("{0} is {3}between {1} and {2}", columnName, dateTime1, dateTime2, m_isNegated ? notString : null);
                    break;
                
                case OperationType.InPastPeriod:
                    string unit = null;
                    switch (this.m_unit)
                    {
                        case TimeUnit.Day:
                            unit = "day";
                            break;
                        
                        case TimeUnit.Hour:
                            unit = "hour";
                            break;
                        
                        case TimeUnit.Minute:
                            unit = "minute";
                            break;
                    }
                    
                    // {1:d} writes the count as a plain decimal integer, as in "x is in_past 10
                    // day".
                    aql = string.Format("{0} is {3}in_past {1:d} {2}", columnName, m_numUnit, unit, m_isNegated ? notString : null );
                    break;

                case OperationType.Predefined:
                    string predefined = null;
                    switch (this.m_predefined)
                    {
                        case PredefinedTime.Today:
                            predefined = "today";
                            break;

                        case PredefinedTime.Yesterday:
                            predefined = "yesterday";
                            break;

                        case PredefinedTime.ThisWeek:
                            predefined = "this week";
                            break;

                        case PredefinedTime.LastWeek:
                            predefined = "last week";
                            break;

                        case PredefinedTime.ThisMonth:
                            predefined = "this month";
                            break;
                        
                        case PredefinedTime.LastMonth:
                            predefined = "last month";
                            break;

                        case PredefinedTime.ThisYear:
                            predefined = "this year";
                            break;

                        case PredefinedTime.LastYear:
                            predefined = "last year";
                            break;
                    }

                    // The names are written with the same lowercase spellings that Populate
                    // accepts, for example "x is not in last week".
                    aql = string.Format("{0} is {2}in {1}", columnName, predefined, m_isNegated ? notString : null);
                    break;
            }

            return aql;
        }

        /// <summary>
        /// Each bound is written as a quoted UTC string in the sortable "s" format, such as
        /// '2013-03-26T06:23:16', and SqlHelper.Build joins it with the factory's column.
        /// </summary>
        public override string GetWhereClause()
        {
            if (this.Factory.DbColumn == null)
            {
                // Without a database column, this returns a condition that is never true, and the
                // NOT wrapping below is skipped.
                return "1=2";
            }

            string whereClause = null;
            switch (this.m_operation)
            {
                case OperationType.Before:
                    whereClause = SqlHelper.Build(this.Factory.DbColumn, "<", "'" + m_dateTime1.ToUniversalTime().ToString("s") + "'");
                    break;

                case OperationType.After:
                    whereClause = SqlHelper.Build(this.Factory.DbColumn, ">", "'" + m_dateTime1.ToUniversalTime().ToString("s") + "'");
                    break;

                case OperationType.Between:
                    // Both sides go through the same UTC conversion and the default string form,
                    // which drops fractional seconds. So an end equal to DateTime.MaxValue to the
                    // second, as set when 9999-12-31 failed to parse, takes this branch.
                    if ((DateTime.MaxValue.ToUniversalTime()).ToString().Equals(m_dateTime2.ToUniversalTime().ToString()))  //Notes: If we are search with 9999-12-31 , we need get where clause as: Session Time<='2013-03-26 06:23:16.999' AND (Session.EndTime >='2013-03-26 06:23:16' OR Session.EndTime is null )
                    {
                        // In this branch, the column value must be no later than the start (up to
                        // .999 of that second). Session.EndTime must be at or after the start, or
                        // null. m_dateTime2 is not used.
                        whereClause = SqlHelper.Build(this.Factory.DbColumn, "<=", "'" + m_dateTime1.ToUniversalTime().ToString("s") + ".999'", "AND", "(", Session.EndTime, ">=", "'" + m_dateTime1.ToUniversalTime().ToString("s") + "'", "OR", Session.EndTime, "is", "null", ")");
                    }
                    else
                    {
                        // Both bounds are exclusive here, unlike the >= and < half-open span of
                        // the Predefined branch.
                        whereClause = SqlHelper.Build(this.Factory.DbColumn, ">", "'" + m_dateTime1.ToUniversalTime().ToString("s") + "'", "AND", this.Factory.DbColumn, "<", "'" + m_dateTime2.ToUniversalTime().ToString("s") + "'");
                    }
                    break;

                case OperationType.InPastPeriod:
                    // The bound is recomputed from the clock on every call, so the same predicate
                    // gives a different clause later.
                    whereClause = SqlHelper.Build(this.Factory.DbColumn, ">=", "'" + GetLastPeriodDateTime(m_unit, m_numUnit).ToUniversalTime().ToString("s") + "'");
                    break;

                case OperationType.Predefined:
                    DateTime from;
                    DateTime to;
                    GetPredefinedDateTime(m_predefined, out from, out to);
                    whereClause = SqlHelper.Build(this.Factory.DbColumn, ">=", "'" + from.ToUniversalTime().ToString("s") + "'", "AND", this.Factory.DbColumn, "<", "'" + to.ToUniversalTime().ToString("s") + "'");
                    break;
            }

            if (m_isNegated && !string.IsNullOrEmpty(whereClause))
            {
                // Wrapping the whole fragment in NOT(...) negates the compound Between and
                // Predefined clauses as a unit.
                whereClause = String.Format("NOT ({0})", whereClause);
            }

            return whereClause;
        }

        // method below GetWhereClauseBigInt must be the mirror version as GetWhereClause, but ticks is used instead of DateTime
        // let's keep it that way for good performance till we phase out datetime column usages
        public override string GetWhereClauseBigInt()
        {
            // Follows the same branches as GetWhereClause, but each bound is the UTC Ticks count
            // (100-nanosecond units since 0001-01-01) as an unquoted number. Ticks keep the
            // sub-second precision that the "s" format drops.
            string whereClause = null;
            switch (this.m_operation)
            {
                case OperationType.Before:
                    whereClause = SqlHelper.Build(this.Factory.DbColumn, "<", m_dateTime1.ToUniversalTime().Ticks);
                    break;

                case OperationType.After:
                    whereClause = SqlHelper.Build(this.Factory.DbColumn, ">", m_dateTime1.ToUniversalTime().Ticks);
                    break;

                case OperationType.Between:
                    if ((DateTime.MaxValue.ToUniversalTime()).ToString().Equals(m_dateTime2.ToUniversalTime().ToString()))  //Notes: If we are search with 9999-12-31 , we need get where clause as: Session Time<=ticks AND (Session.EndTime >=ticks OR Session.EndTime is null )
                    {
                        // The start tick count here is exact, so the ".999" padding used in the
                        // datetime version is not added.
                        whereClause = SqlHelper.Build(this.Factory.DbColumn, "<=", m_dateTime1.ToUniversalTime().Ticks, "AND", "(", Session.EndTime, ">=", m_dateTime1.ToUniversalTime().Ticks, "OR", Session.EndTime, "is", "null", ")");
                    }
                    else
                    {
                        whereClause = SqlHelper.Build(this.Factory.DbColumn, ">", m_dateTime1.ToUniversalTime().Ticks, "AND", this.Factory.DbColumn, "<", m_dateTime2.ToUniversalTime().Ticks);
                    }
                    break;

                case OperationType.InPastPeriod:
                    // As in the datetime version, the past-period bound is taken from the clock at
                    // the time of the call.
                    whereClause = SqlHelper.Build(this.Factory.DbColumn, ">=", GetLastPeriodDateTime(m_unit, m_numUnit).ToUniversalTime().Ticks);
                    break;

                case OperationType.Predefined:
                    DateTime from;
                    DateTime to;
                    GetPredefinedDateTime(m_predefined, out from, out to);
                    whereClause = SqlHelper.Build(this.Factory.DbColumn, ">=", from.ToUniversalTime().Ticks, "AND", this.Factory.DbColumn, "<", to.ToUniversalTime().Ticks);
                    break;
            }

            if (m_isNegated && !string.IsNullOrEmpty(whereClause))
            {
                // The same NOT wrapping as in GetWhereClause, applied only to a non-empty clause.
                whereClause = String.Format("NOT ({0})", whereClause);
            }

            return whereClause;
        }

        /// <summary>
        /// Clone this predicate
        /// </summary>
        public override object Clone()
        {
            // The factory is cloned before the copy is built. The copy then receives its state
            // through CloneBaseMembersTo.
            DateTimePredicateFactory clonedFactory = (DateTimePredicateFactory)this.Factory.Clone();
            DateTimePredicate predicateClone = new DateTimePredicate(clonedFactory);
            CloneBaseMembersTo(predicateClone);
            return predicateClone;
        }

        protected virtual void CloneBaseMembersTo(Predicate predicateClone)
        {
            // The base members are copied first, then the negation. The matching Init is then run
            // again, so the operands go through the same validation as the original. For Before
            // and After, the m_dateTime2 passed in is ignored.
            base.CloneBaseMembersTo(predicateClone);
            DateTimePredicate that = (DateTimePredicate)predicateClone;
            that.m_isNegated = this.m_isNegated;
            switch (this.m_operation)
            {
                case OperationType.Before:
                case OperationType.After:
                case OperationType.Between:
                    that.Init(this.m_operation, this.m_dateTime1, this.m_dateTime2);
                    break;
                case OperationType.InPastPeriod:
                    that.Init(this.m_numUnit, this.m_unit);
                    break;
                case OperationType.Predefined:
                    that.Init(this.m_predefined);
                    break;
            }
        }
        #endregion // Public_Overrides

        #region Public_Properties
        /// <summary>
        /// The filter kind: Starting before, starting after, or between
        /// </summary>
        public OperationType FilterType
        {
            get { return this.m_operation; }
        }

        /// <summary>
        /// The starting time for sessions
        /// </summary>
        public DateTime FirstTime
        {
            get { return this.m_dateTime1; }
        }

        /// <summary>
        /// The end time for sessions, only used when filter kind is Between
        /// </summary>
        public DateTime SecondTime
        {
            // Written only by the Between path of Init.
            get { return this.m_dateTime2; }
        }

        /// <summary>
        /// The number of one unit of this predicate
        /// </summary>
        public int UnitNumber
        {
            // Meaningful only when FilterType is InPastPeriod.
            get { return m_numUnit; }
        }

        /// <summary>
        /// The time unit of this predicate
        /// </summary>
        public TimeUnit Unit
        {
            get { return m_unit; }
        }

        public PredefinedTime Predefined
        {
            // Meaningful only when FilterType is Predefined.
            get { return m_predefined; }
        }

        public bool IsNegated
        {
            get { return m_isNegated; }
            // Changing this flag changes the AQL text, both where clauses, the CanMerge result and
            // the spans FromPredicate builds.
            set { m_isNegated = value; }
        }
        #endregion // Public_Properties

        /// <summary>
        /// A set of time spans held as a linked list of RangeItem. Because the constructor is
        /// private, instances come only from Empty, All, FromPredicate and the results of And and
        /// Or. And and Or build new instances and leave the receiver's list as it was.
        /// </summary>
        public class DateTimeRange
        {
            private class RangeItem
            {
                /// <summary>
                /// Swaps the endpoints when needed so that Start is never after End.
                /// </summary>
                public RangeItem(DateTime start, DateTime end)
                {
                    if (start <= end)
                    {
                        this.Start = start;
                        this.End = end;
                    }
                    else
                    {
                        this.Start = end;
                        this.End = start;
                    }
                }

                public DateTime Start;
                public DateTime End;
            }

            LinkedList<RangeItem> m_list = new LinkedList<RangeItem>();
            
            /// <summary>
            /// Returns a new instance on each access, so changes through Clear or And/Or results
            /// never touch a shared object.
            /// </summary>
            public static DateTimeRange Empty
            {
                get { return new DateTimeRange(); }
            }

            /// <summary>
            /// A single span from MinValue to MaxValue; ToPredicate skips such a span because it
            /// restricts nothing.
            /// </summary>
            public static DateTimeRange All
            {
                get
                {
                    DateTimeRange range = new DateTimeRange();
                    range.m_list.AddLast(new RangeItem(DateTime.MinValue, DateTime.MaxValue));
                    return range;
                }
            }

            private DateTimeRange()
            {
            }

            public void Clear()
            {
                m_list.Clear();
            }

            /// <summary>
            /// Intersects each stored span with the one given. Example: with [1,5] and [8,12]
            /// stored, And(3,10) first finds [1,5] (case 3) and adds [3,5]. It then finds [8,12]
            /// (case 4), adds [8,10] and stops. Stored spans that do not overlap the given one add
            /// nothing.
            /// </summary>
            public DateTimeRange And(DateTime start, DateTime end)
            {
                LinkedList<RangeItem> newList = new LinkedList<RangeItem>();
                RangeItem item0 = new RangeItem(start, end);
                bool finished = false;
                for (LinkedListNode<RangeItem> node = m_list.First; ! finished && node != null; node = node.Next)
                {
                    if (item0.Start <= node.Value.Start && item0.End >= node.Value.End)
                    {
                        // case 2:
                        newList.AddLast(node.Value);
                    }
                    else if (item0.Start >= node.Value.Start && item0.End <= node.Value.End)
                    {
                        // case 1
                        newList.AddLast(item0);
                        // The given span lies inside this item, so the intersection is the span
                        // itself, and no later item is examined.
                        finished = true;
                    }
                    else if (item0.Start <= node.Value.Start && item0.End <= node.Value.End
                        && item0.End >= node.Value.Start)
                    {
                        // case 4
                        newList.AddLast(new RangeItem(node.Value.Start, item0.End));
                        // The given span ends inside this item, so the loop stops after adding the
                        // overlapping part.
                        finished = true;
                    }
                    else if (item0.Start >= node.Value.Start && item0.End >= node.Value.End
                        && item0.Start <= node.Value.End)
                    {
                        // case 3
                        newList.AddLast(new RangeItem(item0.Start, node.Value.End));
                    }
                }

                DateTimeRange range = new DateTimeRange();
                range.m_list = newList;
                return range;
            }

            /// <summary>
            /// Intersects this range with each span of the other range and concatenates the pieces
            /// in the order of the other range's spans.
            /// </summary>
            public DateTimeRange And(DateTimeRange range)
            {
                DateTimeRange r = new DateTimeRange();
                foreach (RangeItem r2 in range.m_list)
                {
                    DateTimeRange t = this.And(r2.Start, r2.End);
                    foreach (RangeItem item in t.m_list)
                    {
                        r.m_list.AddLast(item);
                    }
                }
                return r;
            }

            /// <summary>
            /// Merges one span into the list. Empty.Or(a,b) gives the single span [a,b]. The new
            /// span is placed first: with [Min,d1] stored, Or(d2,Max) for d2 after d1 falls to case
            /// 5 and gives [d2,Max] followed by [Min,d1].
            /// </summary>
            public DateTimeRange Or(DateTime start, DateTime end)
            {
                LinkedList<RangeItem> newList = new LinkedList<RangeItem>();
                RangeItem unionItem = new RangeItem(start, end);
                // The union item is added to the list first, and the later case 4 widens that
                // same item in place, so the widened span is the item already in the list.
                newList.AddLast(unionItem);
                bool finished = false;
                for (LinkedListNode<RangeItem> node = m_list.First; node != null; node = node.Next)
                {
                    // Once a case has set finished, the remaining items are copied unchanged.
                    if (finished)
                    {
                        newList.AddLast(node.Value);
                    }
                    else if (unionItem.Start <= node.Value.Start && unionItem.End >= node.Value.End)
                    {
                        // case 1: include, do nothing
                    }
                    else if (unionItem.Start >= node.Value.Start && unionItem.End <= node.Value.End)
                    {
                        // case 2
                        newList.AddLast(node.Value);
                        // The new span lies inside this item, so the item is appended after the
                        // new span that is already in the list.
                        finished = true;
                    }
                    else if (unionItem.Start <= node.Value.Start && unionItem.End <= node.Value.End
                        && node.Value.Start <= unionItem.End)
                    {
                        // case 3
                        newList.AddLast(new RangeItem(unionItem.Start, node.Value.End));
                        // The new span starts before this item and ends inside it, so a span from
                        // the new start to this item's end is appended.
                        finished = true;
                    }
                    else if (unionItem.Start >= node.Value.Start && unionItem.End >= node.Value.End 
                        && unionItem.Start <= node.Value.End)
                    {
                        // case 4
                        unionItem.Start = node.Value.Start;
                    }
                    else
                    {
                        // case 5
                        newList.AddLast(node.Value);
                    }
                }

                DateTimeRange range = new DateTimeRange();
                range.m_list = newList;
                return range;
            }

            /// <summary>
            /// Folds each span of the other range into this one in turn. With an empty argument, it
            /// returns this same instance.
            /// </summary>
            public DateTimeRange Or(DateTimeRange range)
            {
                DateTimeRange r = this;
                foreach (RangeItem r2 in range.m_list)
                {
                    r = r.Or(r2.Start, r2.End);
                }
                return r;
            }

            public static DateTimeRange FromPredicate(DateTimePredicate predicate, bool negate)
            {
                // XOR lets the caller's negation and the predicate's own negation cancel each
                // other when both are set.
                negate ^= predicate.m_isNegated;
                DateTimeRange r = DateTimeRange.Empty;
                switch (predicate.m_operation)
                {
                    case OperationType.Before:
                        if (negate)
                        {
                            r = r.Or(predicate.m_dateTime1, DateTime.MaxValue);
                        }
                        else
                        {
                            r = r.Or(DateTime.MinValue, predicate.m_dateTime1);
                        }
                        break;
                    case OperationType.After:
                        if (negate)
                        {
                            r = r.Or(DateTime.MinValue, predicate.m_dateTime1);
                        }
                        else
                        {
                            r = r.Or(predicate.m_dateTime1, DateTime.MaxValue);
                        }
                        break;
                    case OperationType.Between:
                        if (negate)
                        {
                            // The complement of Between is two spans: from MinValue to the start,
                            // and from the end to MaxValue.
                            r = r.Or(DateTime.MinValue, predicate.m_dateTime1);
                            r = r.Or(predicate.m_dateTime2, DateTime.MaxValue);
                        }
                        else
                        {
                            r = r.Or(predicate.m_dateTime1, predicate.m_dateTime2);
                        }
                        break;
                    case OperationType.InPastPeriod:
                        if (negate)
                        {
                            // The past-period bound is taken from the clock when this call runs.
                            r = r.Or(DateTime.MinValue, 
                                DateTimePredicate.GetLastPeriodDateTime(predicate.m_unit, predicate.m_numUnit));
                        }
                        else
                        {
                            r = r.Or(DateTimePredicate.GetLastPeriodDateTime(predicate.m_unit, predicate.m_numUnit), 
                                DateTime.MaxValue);
                        }
                        break;
                    case OperationType.Predefined:
                        if (negate)
                        {
                            DateTime from, to;
                            // A negated named period becomes the two spans outside its [from, to)
                            // bounds.
                            GetPredefinedDateTime(predicate.m_predefined, out from, out to);
                            r = r.Or(DateTime.MinValue, from);
                            r = r.Or(to, DateTime.MaxValue);
                        }
                        else
                        {
                            DateTime from, to;
                            GetPredefinedDateTime(predicate.m_predefined, out from, out to);
                            r = r.Or(from, to);
                        }
                        break;
                }
                return r;
            }

            /// <summary>
            /// Maps each span back to a predicate. A span starting at MinValue becomes Before its
            /// end, and a span ending at MaxValue becomes After its start. Any other span becomes
            /// Between, and Between Init accepts it because RangeItem keeps Start no later than
            /// End. An empty list gives an empty array.
            /// </summary>
            public DateTimePredicate[] ToPredicate(DateTimePredicateFactory factory)
            {
                List<DateTimePredicate> list = new List<DateTimePredicate>();
                foreach (RangeItem item in m_list)
                {
                    // A span covering all time restricts nothing, so no predicate is made for it.
                    if (item.Start == DateTime.MinValue && item.End == DateTime.MaxValue)
                    {
                        continue;
                    }

                    if (item.Start == DateTime.MinValue)
                    {
                        DateTimePredicate p = new DateTimePredicate(factory);
                        p.Init(OperationType.Before, item.End, DateTime.MinValue);
                        list.Add(p);
                    }
                    else if (item.End == DateTime.MaxValue)
                    {
                        DateTimePredicate p = new DateTimePredicate(factory);
                        p.Init(OperationType.After, item.Start, DateTime.MinValue);
                        list.Add(p);
                    }
                    else
                    {
                        DateTimePredicate p = new DateTimePredicate(factory);
                        p.Init(OperationType.Between, item.Start, item.End);
                        list.Add(p);
                    }
                }

                return list.ToArray();
            }
        }
    }
}
