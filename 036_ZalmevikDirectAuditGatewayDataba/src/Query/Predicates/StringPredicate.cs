/*
 * Turns one string-valued AQL condition into an object and back again. Populate parses the
 * condition text with a regular expression. It picks a FilterType from the factory's flags and any
 * trailing wildcards, and a SearchType from the operator. ToAql then rebuilds the AQL text, and
 * GetWhereClause emits the SQL condition, optionally wrapped in an EXISTS sub-query per value.
 * Each predicate is bound to a StringPredicateFactory subclass, which supplies the column, the
 * full-text flag and the sub-query join columns. Clone copies the factory before the predicate
 * state, so each copy works against its own factory object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Globalization;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// A string condition for one AQL keyword. The factory fixes the column and matching style,
    /// while this class keeps the match style, the combining mode and the list of target values.
    /// </summary>
    public class StringPredicate : Predicate
    {
        /// <summary>
        /// Selects the SQL each value becomes. ExactMatch uses =. StartsWith uses LIKE with a
        /// trailing % for values ending in *. KeywordContains uses LIKE '%value%'. FullTextContains
        /// uses CONTAINS, or LIKE or = for a quoted phrase.
        /// </summary>
        public enum FilterType
        {
            ExactMatch,
            StartsWith,
            KeywordContains,
            FullTextContains
        }

        /// <summary>
        /// Held in m_isNegated. ContainsAnyOf joins the per-value conditions with OR, ContainsAllOf
        /// joins them with AND, and DoesNotContains joins them with OR and wraps the result in NOT.
        /// </summary>
        public enum SearchType
        {
            ContainsAnyOf,
            DoesNotContains,
            ContainsAllOf
        }

        /// <summary>
        /// Set by Create or Populate; GetWhereClause branches on it for every target value.
        /// </summary>
        private FilterType m_filterType;
        /// <summary>
        /// A new instance starts at ContainsAnyOf, the enum's zero value. For non-full-text
        /// keywords without the not-equal operator, Populate leaves it unchanged.
        /// </summary>
        private SearchType m_isNegated;
        /// <summary>
        /// Target values in input order, duplicates kept; Populate swaps in a whole new list
        /// instead of adding to this one.
        /// </summary>
        private List<string> m_target;

        /// <summary>
        /// Only this assembly can construct it. The list starts empty, so an unpopulated predicate
        /// gives an empty WHERE string unless the factory is ignorable or has no column.
        /// </summary>
        internal StringPredicate(StringPredicateFactory factory)
            : base(factory)
        {
            m_target = new List<string>();
        }
        
        //Create StringPredicate from given targetString
        public static StringPredicate Create(StringPredicateFactory factory, FilterType type, string targetString)
        {
            // Wraps the single value in a one-item list so both overloads share one construction
            // path; the combining mode stays at its default ContainsAnyOf.
            List<string> strings = new List<string>();
            strings.Add(targetString);
            return StringPredicate.Create(factory, type, strings);
        }

        /// <summary>
        /// Builds a predicate without parsing. AddRange copies the values into the predicate's own
        /// list, so later changes to the caller's sequence do not reach it.
        /// </summary>
        public static StringPredicate Create(StringPredicateFactory factory, FilterType type, IEnumerable<string> targetStrings)
        {
            StringPredicate predicate = new StringPredicate(factory);
            predicate.m_filterType = type;
            predicate.m_target.AddRange(targetStrings);
            return predicate;
        }

        #region Helper Routines

        /// <summary>
        /// Return the substring which represents the first SQL from the potentially multi SQL string.
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns>first SQL string.</returns>
        internal static string GetFirstSQLString(string input)
        {
            // Keeps only the text before the first semicolon: "a;b;c" gives "a", and text with no
            // semicolon comes back unchanged.
            if (input.IndexOf(';') == -1)
            {
                return input;
            }
            return input.Substring(0, input.IndexOf(';'));
        }

        /// <summary>
        /// Fixup input string to ensure it is suitable for LIKE predicates
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns>Square bracket escaped string.</returns>
        internal static string EscapeLikeString(string input)
        {
            // Need to double single quote and escape square brackets, underscore and percent within input string.
            return input.Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
        }

        /// <summary>
        /// Fixup input string to ensure it is suitable for CONTAINS predicates
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns>double quote escaped string.</returns>
        internal static string EscapeContainsString(string input)
        {
            // Need to double single quote and double quote, and join words with AND within input string.
            input = input.Replace("'", "''").Replace("\"", "\"\"");
            // Only text containing a space is split; a single word is returned after the quote
            // doubling alone.
            if (input.Contains(" "))
            {
                // RemoveEmptyEntries drops runs of spaces, so "foo  bar" yields two words rather
                // than an empty middle term.
                string[] strList = input.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Joins the words with a quote, AND and a quote, and leaves the outer quotes to
                // the caller. foo bar becomes foo" AND "bar, which GetWhereClause wraps in quotes
                // to form the full-text condition "foo" AND "bar". These quotes are added after
                // the doubling step, so they stay single.
                input = String.Join("\" AND \"", strList);
            }

            return input;
        }

        /// <summary>
        /// Fixup input string to ensure it is suitable for EXACT MATCH predicates
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns>Single quote escaped string.</returns>
        internal static string EscapeNormalString(string input)
        {
            // Need to double single quote within input string.
            return input.Replace("'", "''");
        }

        #endregion //Helper Routines

        #region implements of Predicate

        /// <summary>
        /// Gives the base factory back under its concrete type; the only constructor takes a
        /// StringPredicateFactory, so the cast holds for instances built here.
        /// </summary>
        public new StringPredicateFactory Factory
        {
            get
            {
                return (StringPredicateFactory)base.Factory;

            }
        }

        /// <summary>
        /// Read-only from outside; set by Create or Populate.
        /// </summary>
        public FilterType Type
        {
            get
            {
                return m_filterType;
            }
        }

        /// <summary>
        /// Public setter, so callers can change the combining mode after parsing. ToAql, CanMerge
        /// and GetWhereClause all read it.
        /// </summary>
        public SearchType IsNegated
        {
            get
            {
                return m_isNegated;
            }
            set
            {
                m_isNegated = value;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy. Edits through it change this predicate and any clone
        /// that still shares the list.
        /// </summary>
        public IList<string> TargetStrings
        {
            get
            {
                return m_target;
            }
        }

        /// <summary>
        /// Fills the target list, filter type and combining mode from one AQL condition. Throws
        /// AqlBadFormatException when the pattern does not match.
        /// </summary>
        public override void Populate(string aqlPredicate)
        {
            // Records whether the regex matched. The error is raised only at the end, after the
            // group checks below may already have changed m_isNegated.
            bool positiveMatch = false;
            Match match = Regex.Match(aqlPredicate, AqlRules.AD_STRING_EQUAL_PATTERN);
            if (match.Success)
            {
                positiveMatch = true;
                List<string> di = new List<string>();

                // The "string" group may capture several times, one capture per listed value, and
                // each capture becomes a target in order.
                CaptureCollection cc = match.Groups["string"].Captures;
                foreach (Capture capture in cc)
                {
                    // A value containing a space is kept as a phrase when the raw predicate holds
                    // it between doubled quotes. For ""foo bar"" the capture foo bar is stored as
                    // "foo bar", quotes included, and GetWhereClause then handles it with LIKE or
                    // = rather than CONTAINS. A value without a space is never wrapped.
                    bool bNeeddoubleQuotes = capture.Value.Contains(" ") && aqlPredicate.Contains(String.Format("\"\"{0}\"\"", capture.Value));
                    String sCapturedString = capture.Value;
                    if (bNeeddoubleQuotes)
                    {
                        sCapturedString = String.Format("\"{0}\"", sCapturedString);
                    }
                    di.Add(sCapturedString);
                }

                // Replaces the list object, so a clone that shared the old list keeps the old
                // values.
                m_target = di;

                // Factory flags win over the values. Full-text is checked first, then
                // keyword-contains, and only otherwise do wildcards decide.
                if (Factory.IsFullTextSearch)
                {
                    m_filterType = FilterType.FullTextContains;
                }
                else if (Factory.IsKeywordContains)
                {
                    m_filterType = FilterType.KeywordContains;
                }
                else
                {
                    // Any value ending in * switches the whole predicate to StartsWith.
                    // ["adm*","bob"] gives StartsWith, and GetWhereClause still uses = for bob.
                    bool hasWildcard = false;
                    foreach (string str in m_target)
                    {
                        if (str.EndsWith("*"))
                        {
                            hasWildcard = true;
                            break;
                        }
                    }
                    if (hasWildcard)
                    {
                        m_filterType = FilterType.StartsWith;
                    }
                    else
                    {
                        m_filterType = FilterType.ExactMatch;
                    }
                }
            }

            // On a failed match this group reports no success. Not-equal outranks both other
            // cases, and the contain-all group counts only for full-text keywords.
            if (match.Groups["string_not_equal"].Success)
            {
                m_isNegated = SearchType.DoesNotContains;
            }
            else if (Factory.IsFullTextSearch && match.Groups["string_contain_all_equal"].Success)
            {
                m_isNegated = Predicates.StringPredicate.SearchType.ContainsAllOf;
            }
            else if (Factory.IsFullTextSearch)
            {
                // Fallback for full-text keywords: a whole space-separated token AND anywhere in
                // the predicate selects ContainsAllOf. Lower-case "and", or AND touching a quote,
                // is not such a token; a value that contains the word AND on its own is.
                bool bContainsAny = true;
                List<String> SplitStrings = new List<string>(aqlPredicate.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                if (SplitStrings.Contains("AND"))
                {
                    bContainsAny = false;
                }

                if (bContainsAny == false)
                {
                    m_isNegated = Predicates.StringPredicate.SearchType.ContainsAllOf;
                }
                else
                {
                    m_isNegated = Predicates.StringPredicate.SearchType.ContainsAnyOf;
                }
            }

            if (!positiveMatch)
            {
                // CurrentCulture formats the message for display; the whole predicate text is
                // quoted inside it.
                string error = string.Format(CultureInfo.CurrentCulture, "invalid predicate '{0}'", aqlPredicate);
                throw new Zalmevik.DirectAudit.GatewayDatabase.Query.AqlBadFormatException(new AqlBadFormatError[] { new AqlBadFormatError(0, error) });
            }
        }

        /// <summary>
        /// Convert predicate back to its AQL string representation
        /// </summary>
        /// <param name="fullName">Return full target type name including filter and column, otherwise only return column</param>
        /// <returns></returns>
        public override string ToAql(bool fullName)
        {
            // Stays null only for a filter type outside the four enum values.
            string sAql=null;

            // With fullName, the factory's TargetKeyword and a dot come before Keyword; otherwise
            // Keyword is used alone.
            string keyWord = (fullName ? Factory.TargetKeyword + "." : string.Empty) + Factory.Keyword;

            //create search string
            int targetCount = m_target.Count;
            string[] quotedTarget = new string[targetCount];
            for (int i = 0; i < targetCount; i++)
            {
                // Each value is put in double quotes as it stands, without escaping. A phrase
                // stored by Populate as "foo bar" comes out as ""foo bar"", the doubled form
                // Populate looks for when it parses the text again.
                quotedTarget[i] = string.Format("\"{0}\"", m_target[i]);
            }

            switch (m_filterType)
            {
                case FilterType.ExactMatch:
                case FilterType.StartsWith:
                case FilterType.KeywordContains:
                case FilterType.FullTextContains:
                    {
                        // DoesNotContains writes !=, ContainsAllOf writes *= and ContainsAnyOf
                        // writes =. The filter type itself is not written out; Populate recovers
                        // it from the factory flags and wildcards.
                        string equalString = (m_isNegated == SearchType.DoesNotContains) ? "!=" : (m_isNegated == SearchType.ContainsAllOf) ? "*=" : "=";
                        // Keyword user, targets bob and ann, ContainsAnyOf and fullName false
                        // give: user = "bob" , "ann". InvariantCulture keeps the text the same on
                        // every locale.
                        sAql = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", keyWord, equalString, string.Join(" , ", quotedTarget));
                        break;
                    }
                default:
                    {
                        sAql = null;
                        break;
                    }
            }

            return sAql;
        }
 
        /// <summary>
        /// Return predicate string for UI display
        /// </summary>
        /// <param name="fullName">Return full target type name including filter and column, otherwise only return column</param>
        /// <returns></returns>
        public override string ToAqlDisplayString(bool fullName)
        { 
            // The display text is exactly the AQL text.
            return ToAql(fullName);
        }

        /// <summary>
        /// Determines whether the specified predicate can be merged with one.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <returns>True if the predicate can be merged.</returns>
        public override bool CanMerge(Predicate predicate)
        {
            // True only for the same filter type, the same combining mode and the same number of
            // values, with every value of the other predicate found in this one. [a,b] merges with
            // [b,a], but "Bob" and "bob" differ because List.Contains compares strings ordinally.
            // Only the other predicate's values are looked up, so this [a,b] passes against other
            // [a,a].
            bool canMerge = false;

            // A predicate of another type, or null, never merges; the two factories are not
            // compared.
            if (predicate is StringPredicate)
            {
                StringPredicate stringPredicate = (StringPredicate)predicate;

                //check basic condition
                if (this.m_filterType == stringPredicate.m_filterType &&
                    this.m_isNegated == stringPredicate.m_isNegated)
                {
                    // Comparing counts first rejects a predicate with fewer or more values before
                    // any lookup.
                    canMerge = (m_target.Count == stringPredicate.m_target.Count);
                    if (canMerge)
                    {
                        //check each target
                        foreach (string pred in stringPredicate.m_target)
                        {
                            //If exists, then continue
                            if (m_target.Contains(pred) == false)
                            {
                                canMerge = false;
                                break;
                            }
                        }
                    }
                }
            }

            return canMerge;

        }

        /// <summary>
        /// Builds one SQL fragment per target, optionally wraps each in EXISTS, joins them with OR
        /// or AND, and then negates the whole for DoesNotContains. Returns an empty string when
        /// there are no targets, the factory has a column and it is not ignorable.
        /// </summary>
        public override string GetWhereClause()
        {
            string whereClause = null;

            List<string> stringList = new List<string>();

            
            // Ignorable keywords, such as the group factories below, become 1=1 whatever the
            // targets, so they never narrow the result.
            if (Factory.IsIgnorablePredicate())
            {
                stringList.Add("1=1");
            }
            else if (Factory.DbColumn != null)
            {
                // Each value passes through one escape helper and goes into an N'...' Unicode
                // literal; SqlHelper.Build then joins column, operator and literal.
                switch (this.m_filterType)
                {
                    case FilterType.ExactMatch:
                        {
                            foreach (string entry in m_target)
                            {
                                // O'Neil becomes an equality against N'O''Neil'.
                                whereClause = SqlHelper.Build(Factory.DbColumn, "=", "N'" + EscapeNormalString(entry) + "'");
                                stringList.Add(whereClause);
                            }
                            break;
                        }
                    case FilterType.StartsWith:
                        {
                            foreach (string entry in m_target)
                            {
                                // Only a trailing * acts as a wildcard; an asterisk anywhere else
                                // has no meaning in LIKE and matches itself.
                                if (entry.EndsWith("*"))
                                {
                                    // The * is dropped, the rest is escaped for LIKE and % is
                                    // appended. 50%_off* becomes LIKE N'50[%][_]off%', so the
                                    // user's % and _ match themselves, and any [ becomes [[].
                                    whereClause = SqlHelper.Build(Factory.DbColumn, "LIKE", "N'" + EscapeLikeString(entry.Substring(0, entry.Length - 1)) + "%'");

                                }
                                else
                                {
                                    // A value without the wildcard inside a StartsWith predicate
                                    // falls back to plain equality.
                                    whereClause = SqlHelper.Build(Factory.DbColumn, "=", "N'" + EscapeNormalString(entry) + "'");
                                }

                                stringList.Add(whereClause);
                            }
                            break;
                        }
                    case FilterType.KeywordContains:
                        {
                            foreach (string entry in m_target)
                            {
                                // Substring search: each value is escaped for LIKE and wrapped in
                                // % on both sides, so bob matches any column value containing bob.
                                whereClause = SqlHelper.Build(Factory.DbColumn, "LIKE", "N'%" + EscapeLikeString(entry) + "%'");
                                stringList.Add(whereClause);
                            }
                            break;
                        }
                    case FilterType.FullTextContains:
                        {
                            foreach (string entry in m_target)
                            {
                                whereClause = null;
                                // Values with spaces are either phrases that Populate wrapped in
                                // quotes or loose word lists.
                                if (entry.Contains(" "))
                                {
                                    // A value in its own pair of double quotes is compared against
                                    // the whole column value instead of going through CONTAINS.
                                    if (entry.StartsWith("\"") && entry.EndsWith("\""))
                                    {
                                        // Strips only the outer quote pair; inner text, spaces
                                        // included, is kept.
                                        string entryWihoutquote=entry.Substring(1,entry.Length-2);
                                        if (entryWihoutquote.EndsWith("*"))
                                        {
                                            // "foo bar*" becomes LIKE N'foo bar%', a prefix match
                                            // on the whole column value.
                                            whereClause = SqlHelper.Build(Factory.DbColumn, "LIKE", "N'" + EscapeLikeString(entryWihoutquote.Substring(0, entryWihoutquote.Length - 1)) + "%'");
                                            stringList.Add(whereClause);
                                        }
                                        else
                                        {
                                            whereClause = SqlHelper.Build(Factory.DbColumn, "=", "N'" + EscapeNormalString(entryWihoutquote) + "'");
                                            stringList.Add(whereClause);
                                        }
                                    }
                                    else
                                    {
                                        // For ContainsAllOf the trailing * is dropped, so the last
                                        // word must match as a whole word. In other modes it stays
                                        // inside the quoted term, which SQL Server full-text reads
                                        // as a prefix term.
                                        if (this.IsNegated == SearchType.ContainsAllOf && entry.EndsWith("*"))
                                        {
                                            // foo bar* under ContainsAllOf gives the search
                                            // condition "foo" AND "bar".
                                            whereClause = SqlHelper.Build("CONTAINS(", Factory.DbColumn, ", N'\"" + EscapeContainsString(entry.Substring(0, entry.Length - 1)) + "\"')");
                                        }
                                        else
                                        {
                                            // foo bar* under ContainsAnyOf gives "foo" AND "bar*",
                                            // so the last word matches as a prefix.
                                            whereClause = SqlHelper.Build("CONTAINS(", Factory.DbColumn, ", N'\"" + EscapeContainsString(entry) + "\"')");
                                        }
                                        stringList.Add(whereClause);
                                    }

                                }
                                else
                                {
                                    // Single words follow the same rule: adm* under ContainsAllOf
                                    // searches the word adm; otherwise the condition is "adm*".
                                    if (this.IsNegated == SearchType.ContainsAllOf && entry.EndsWith("*"))
                                    {
                                        whereClause = SqlHelper.Build("CONTAINS(", Factory.DbColumn, ", N'\"" + EscapeContainsString(entry.Substring(0, entry.Length - 1)) + "\"')");
                                    }
                                    else
                                    {
                                        whereClause = SqlHelper.Build("CONTAINS(", Factory.DbColumn, ", N'\"" + EscapeContainsString(entry) + "\"')");
                                    }
                                    stringList.Add(whereClause);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // The keyword has no column, so 1=2 matches no rows; with DoesNotContains the
                // result is NOT (1=2), which matches every row.
                stringList.Add("1=2");
            }

            //add sub query
            if (this.Factory.BuildSubQuery)
            {
                // Each fragment is wrapped on its own, so several values give several EXISTS tests
                // that are joined afterwards.
                for (int i = 0; i < stringList.Count; i++)
                {

                    // Checks for a row whose sub-query key equals the outer key and which meets
                    // the fragment; the column's enum type is passed as the table operand. In the
                    // text factories below the outer key is Session.SessionId, so a session
                    // matches when at least one of its event rows matches.
                    stringList[i] = SqlHelper.Build("EXISTS(SELECT 1 FROM",
                        Factory.DbColumn.GetType(), "WITH (NOLOCK) WHERE",
                       Factory.SubQueryKeyDbColumn, "=",
                       Factory.SubQueryExternalKeyDbColumn,
                       "AND",
                       stringList[i],
                        ")");
                }
            }




            //build predicate list
            StringBuilder builder = new StringBuilder();
            // A single fragment is used bare, without parentheses.
            if (stringList.Count == 1)
            {
               builder.Append(stringList[0]);
            }
            else if (stringList.Count > 1)
            {
                // Several fragments are each put in parentheses: (a) OR (b) for ContainsAnyOf and
                // DoesNotContains, (a) AND (b) for ContainsAllOf.
                int targetCount = stringList.Count;
                for (int i = 0; i < targetCount; i++)
                {
                    //Check for complete set
                    if (this.IsNegated == SearchType.ContainsAllOf)
                    {
                        builder.AppendFormat((i == 0) ? "({0})" : " AND ({0})", stringList[i]);
                    }
                    else
                    {
                        builder.AppendFormat((i == 0) ? "({0})" : " OR ({0})", stringList[i]);
                    }
                }
            }

            //append the NOT in the end.
            string whereString = builder.ToString();
            // NOT is applied once to the whole joined list. != with bob and ann gives NOT ((a) OR
            // (b)), so none of the values may match. An empty string is never wrapped.
            if (m_isNegated == SearchType.DoesNotContains && string.IsNullOrEmpty(whereString)==false)
            {
                whereString = string.Format(CultureInfo.InvariantCulture, "NOT ({0})", whereString);
            }

            return whereString;
        }

        /// <summary>
        /// Clone predicate
        /// </summary>
        /// <returns>Predicate cloned from current predicate</returns>
        public override object Clone()
        {
            //Clone the factory since it will be changed later
            StringPredicateFactory factoryClone = (StringPredicateFactory)this.Factory.Clone();

            // The new predicate starts with an empty list tied to the cloned factory;
            // CloneBaseMembersTo then overwrites its state.
            StringPredicate predicateClone = new StringPredicate(factoryClone);

            CloneBaseMembersTo(predicateClone);

            return predicateClone;
        }

        #endregion

        /// <summary>
        /// Copies the base members first, then the three fields of this class. Filter type and mode
        /// are value copies, but m_target is assigned by reference, so original and clone share one
        /// list until either is repopulated.
        /// </summary>
        protected virtual void CloneBaseMembersTo(Predicate predicateClone)
        {
            //clone base first
            base.CloneBaseMembersTo(predicateClone);

            //Clone members
            StringPredicate stringPredicateClone=(StringPredicate)predicateClone;
            stringPredicateClone.m_filterType = this.m_filterType;
            stringPredicateClone.m_isNegated = this.m_isNegated;
            stringPredicateClone.m_target = this.m_target;

        }
    }

    #region Windows

    /// <summary>
    /// This class provide predicate for parsing windows user
    /// For example:
    /// user="Administrator"
    /// </summary>
    [PredicateKeyword("user", typeof(WindowsAudit), "User", "user", "", true)]
    public class WindowsUserPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Compares against Session.UserName without full-text, so Populate picks KeywordContains
        /// when the base flag asks for it and ExactMatch or StartsWith otherwise.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.UserName;}
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Returns a new instance of the same concrete type after the base copies shared settings;
        /// StringPredicate.Clone casts the result to StringPredicateFactory.
        /// </summary>
        public override object Clone()
        {
            WindowsUserPredicateFactory factoryClone=new WindowsUserPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }
    #endregion


    #region X11

    /// <summary>
    /// This class provide predicate for parsing X11 user
    /// For example:
    /// user="Administrator"
    /// </summary>
    [PredicateKeyword("user", typeof(X11Audit), "User", "user", "", true)]
    public class X11UserPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Uses the same Session.UserName column as the Windows user factory, so both give the same
        /// SQL for the same values.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.UserName; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            X11UserPredicateFactory factoryClone = new X11UserPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }
    #endregion


    #region Unix
    /// <summary>
    /// This class provide predicate for parsing Unix security group
    /// For example:
    /// group="Administrator"
    /// </summary>
    [PredicateKeyword("group", typeof(UnixAudit), "Group", "group", "", true)]
    public class UnixSecurityGroupPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Names Groups.GroupName, but IsIgnorablePredicate below returns true, so GetWhereClause
        /// emits 1=1 before it reads this column.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Groups.GroupName; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            UnixSecurityGroupPredicateFactory factoryClone = new UnixSecurityGroupPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }

        public override bool IsExactMatchOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always true, so any group condition becomes 1=1 in SQL, and with != that fragment is
        /// wrapped in NOT.
        /// </summary>
        internal override bool IsIgnorablePredicate()
        {
            return true;
        } 
    }

    /// <summary>
    /// This class provide predicate for parsing windows security group
    /// For example:
    /// group="Administrator"
    /// </summary>
    [PredicateKeyword("group", typeof(WindowsAudit), "Group", "group", "", true)]
    public class WindowsSecurityGroupPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Same column and ignorable behaviour as the Unix group factory, here for Windows
        /// sessions.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Groups.GroupName; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            WindowsSecurityGroupPredicateFactory factoryClone = new WindowsSecurityGroupPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }

        public override bool IsExactMatchOnly
        {
            get    { return true;  }
        }

        /// <summary>
        /// Always true, so the group value never reaches the SQL.
        /// </summary>
        internal override bool IsIgnorablePredicate()
        { return true; } 
    }

    /// <summary>
    /// This class provide predicate for parsing X11 security group
    /// For example:
    /// group="Administrator"
    /// </summary>
    [PredicateKeyword("group", typeof(X11Audit), "Group", "group", "", true)]
    public class X11SecurityGroupPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Same column and ignorable behaviour as the other group factories, for X11 sessions.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Groups.GroupName; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            X11SecurityGroupPredicateFactory factoryClone = new X11SecurityGroupPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }

        public override bool IsExactMatchOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Always true, so GetWhereClause gives 1=1 for any X11 group values.
        /// </summary>
        internal override bool IsIgnorablePredicate()
        {
            return true;
        }
    }

    /// <summary>
    /// This class provide predicate for parsing unix user
    /// For example:
    /// user="Administrator"
    /// </summary>
    [PredicateKeyword("user", typeof(UnixAudit), "User", "user", "", true)]
    class UnixUserPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Unix users are matched against Session.UserName, like the Windows and X11 user
        /// factories.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.UserName; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            UnixUserPredicateFactory factoryClone = new UnixUserPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }

    #endregion Unix



    #region Machine

    /// <summary>
    /// This class provide predicate for parsing windows machine
    /// For example:
    /// machine="10.10.10.10"
    /// </summary>
    [PredicateKeyword("machine", typeof(WindowsAudit), "Machine", "machine", "", true)]
    public class WindowsMachinePredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Matches against Session.MachineName without full-text; a value such as 10.10.* becomes a
        /// LIKE prefix match.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.MachineName; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            WindowsMachinePredicateFactory factoryClone = new WindowsMachinePredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }

    /// <summary>
    /// This class provide predicate for parsing X11 machine
    /// For example:
    /// machine="Administrator"
    /// </summary>
    [PredicateKeyword("machine", typeof(X11Audit), "Machine", "machine", "", true)]
    public class X11MachinePredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Same Session.MachineName column as the Windows machine factory.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.MachineName; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            X11MachinePredicateFactory factoryClone = new X11MachinePredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }

    /// <summary>
    /// This class provide predicate for parsing unix machine
    /// For example:
    /// machine="Administrator"
    /// </summary>
    [PredicateKeyword("machine", typeof(UnixAudit), "Machine", "machine", "", true)]
    class UnixMachinePredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Same Session.MachineName column as the other machine factories.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.MachineName; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            UnixMachinePredicateFactory factoryClone = new UnixMachinePredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }
    #endregion Machine

    #region audit store
    /// <summary>
    /// This class provide predicate for parsing windows audit store ID
    /// For example:
    /// auditstore="audit store A"
    /// </summary>
    [PredicateKeyword("auditstore", typeof(WindowsAudit), "Auditstore", "auditstore", "", true)]
    class WindowsAuditStorePredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Compares the values as strings against Session.AuditStoreId without full-text.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.AuditStoreId; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            WindowsAuditStorePredicateFactory factoryClone = new WindowsAuditStorePredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }

    /// <summary>
    /// This class provide predicate for parsing X11 audit store ID
    /// For example:
    /// auditstore="audit store A"
    /// </summary>
    [PredicateKeyword("auditstore", typeof(X11Audit), "Auditstore", "auditstore", "", true)]
    class X11AuditStorePredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Same Session.AuditStoreId column as the Windows audit store factory.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.AuditStoreId; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            X11AuditStorePredicateFactory factoryClone = new X11AuditStorePredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }

    /// <summary>
    /// This class provide predicate for parsing unix audit store ID
    /// For example:
    /// auditstore="audit store A"
    /// </summary>
    [PredicateKeyword("auditstore", typeof(UnixAudit), "Auditstore", "auditstore", "", true)]
    class UnixAuditStorePredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Same Session.AuditStoreId column as the other audit store factories.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.AuditStoreId; }
        }

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            UnixAuditStorePredicateFactory factoryClone = new UnixAuditStorePredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }
    #endregion region audit store

    #region Text
    /// <summary>
    /// This class provide predicate for parsing windows text
    /// For example:
    /// text="file1.docx"
    /// </summary>
    [PredicateKeyword("text", typeof(WindowsAudit), "Parameters of Commands and Applications", "parameter",
        "For Example:\r\nType \"file1.docx\" to search for sessions where Microsoft Word was used to edit a document named \"file1.docx\";\r\nor type \"--verbose\" to search for sessions where the UNIX command included the \"--verbose\" parameter.", true)]
    class WindowsTextPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Searches WashEvent.Text, an event-level column, so the sub-query settings below lift
        /// each match to its session.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.WashEvent.Text; }
        }

        /// <summary>
        /// True, so every value's fragment is wrapped in EXISTS and joined on the two key columns
        /// below.
        /// </summary>
        internal override bool BuildSubQuery
        {
            get
            {
                return true;
            }
        }

       

        /// <summary>
        /// Inner join column: WashEvent.SessionId is compared with the outer Session.SessionId.
        /// </summary>
        System.Enum m_subQueryKeyDbColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.WashEvent.SessionId;
        internal override System.Enum SubQueryKeyDbColumn
        {
            get { return m_subQueryKeyDbColumn; }
        }

         System.Enum m_subQueryExternalKeyDbColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.SessionId;
        internal override System.Enum SubQueryExternalKeyDbColumn
        {
            get { return m_subQueryExternalKeyDbColumn; }
        }

       /// <summary>
       /// True, so Populate always picks FullTextContains, and CONTAINS needs a full-text index on
       /// WashEvent.Text.
       /// </summary>
       public override bool IsFullTextSearch
       {
            get { return true; }
        }

        public override object Clone()
        {
            WindowsTextPredicateFactory factoryClone = new WindowsTextPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }


    [PredicateKeyword("text", typeof(X11Audit), "Parameters of Commands and Applications", "parameter",
        "For Example:\r\nType \"file1.docx\" to search for sessions where Microsoft Word was used to edit a document named \"file1.docx\";\r\nor type \"--verbose\" to search for sessions where the UNIX command included the \"--verbose\" parameter.", true)]
    class X11TextPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Same sub-query and full-text layout as the Windows text factory, over X11Event.Text.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.X11Event.Text; }
        }

        internal override bool BuildSubQuery
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Inner join column X11Event.SessionId, compared with the outer Session.SessionId.
        /// </summary>
        System.Enum m_subQueryKeyDbColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.X11Event.SessionId;
        internal override System.Enum SubQueryKeyDbColumn
        {
            get { return m_subQueryKeyDbColumn; }
        }

        System.Enum m_subQueryExternalKeyDbColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.SessionId;
        internal override System.Enum SubQueryExternalKeyDbColumn
        {
            get { return m_subQueryExternalKeyDbColumn; }
        }

        public override bool IsFullTextSearch
        {
            get { return true; }
        }

        public override object Clone()
        {
            X11TextPredicateFactory factoryClone = new X11TextPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }


    [PredicateKeyword("text", typeof(UnixAudit), "Parameters of Commands and Applications", "parameter",
        "For Example:\r\nType \"file1.docx\" to search for sessions where Microsoft Word was used to edit a document named \"file1.docx\";\r\nor type \"--verbose\" to search for sessions where the UNIX command included the \"--verbose\" parameter.", true)]
    class UnixTextPredicateFactory : StringPredicateFactory
    {
        internal override System.Enum DbColumn
        {
            // Searches URawData.Tag, while the inner join key below is RawData.SessionId.
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.URawData.Tag; }
        }

        internal override bool BuildSubQuery
        {
            get
            {
                return true;
            }
        }

        

        /// <summary>
        /// Default join columns; SetSubQueryDbColumns can replace both on this instance.
        /// </summary>
        System.Enum m_subQueryKeyDbColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.RawData.SessionId;
        internal override System.Enum SubQueryKeyDbColumn
        {
            get { return m_subQueryKeyDbColumn; }
        }

        System.Enum m_subQueryExternalKeyDbColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.SessionId;
        internal override System.Enum SubQueryExternalKeyDbColumn
        {
            get { return m_subQueryExternalKeyDbColumn; }
        }

        public override bool IsFullTextSearch
        {
            get { return true; }
        }

        public override object Clone()
        {
            UnixTextPredicateFactory factoryClone = new UnixTextPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }

        /// <summary>
        /// Replaces both join columns on this instance only, and later GetWhereClause calls use the
        /// new pair. It must be called before the WHERE clause is built to take effect.
        /// </summary>
        public void SetSubQueryDbColumns(System.Enum subQueryKeyDbColumn, System.Enum subQueryExternalKeyDbColumn)
        {
            m_subQueryKeyDbColumn = subQueryKeyDbColumn;
            m_subQueryExternalKeyDbColumn = subQueryExternalKeyDbColumn;
        }
    }
    #endregion Text

    #region Command

    /// <summary>
    /// This class provide predicate for parsing unix command output
    /// For example:
    /// command="dacontrol --enable"
    /// </summary>
    [PredicateKeyword("command", typeof(UnixAudit), "Unix Outputs and Commands", "command",
        "For Example:\r\nType a search phrase (dacontrol --enable) to search for sessions where the string \"dacontrol --enable\" was returned as output.\nTo search multiple phrases, enter each one on separate line.\n\r\n", true)]
    class UnixCommandPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Same column, join keys and full-text flag as the Unix text factory, so text and command
        /// give the same SQL for the same values.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.URawData.Tag; }
        }

        internal override bool BuildSubQuery
        {
            get
            {
                return true;
            }
        }

        

        System.Enum m_subQueryKeyDbColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.RawData.SessionId;
        internal override System.Enum SubQueryKeyDbColumn
        {
            get { return m_subQueryKeyDbColumn; }
        }

        System.Enum m_subQueryExternalKeyDbColumn = Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.SessionId;
        internal override System.Enum SubQueryExternalKeyDbColumn
        {
            get { return m_subQueryExternalKeyDbColumn; }
        }

        public override bool IsFullTextSearch
        {
            get { return true; }
        }

        public override object Clone()
        {
            UnixCommandPredicateFactory factoryClone = new UnixCommandPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }


        /// <summary>
        /// Replaces both join columns on this instance, like the Unix text factory's method of the
        /// same name.
        /// </summary>
        public void SetSubQueryDbColumns(System.Enum subQueryKeyDbColumn, System.Enum subQueryExternalKeyDbColumn)
        {
            m_subQueryKeyDbColumn = subQueryKeyDbColumn;
            m_subQueryExternalKeyDbColumn = subQueryExternalKeyDbColumn;
        }

    }
   
    /// <summary>
    /// This class provide predicate for parsing unix inputcommand
    /// For example:
    /// inputcommand="dacontrol"
    /// </summary>
    [PredicateKeyword("inputcommand", typeof(UnixAudit), "Unix Command Name", "inputcommand",
        "For Example:\r\nType a search phrase (dacontrol) to search for sessions where the UNIX command \"dacontrol\" was used.\n\r\n", true)]
    class UnixCommandNamePredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Plain match on UCommand.Command with no sub-query override, so the fragment is used
        /// directly in the outer WHERE.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return Zalmevik.DirectAudit.GatewayDatabase.Tables.UCommand.Command; }
        }
    

        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            UnixCommandNamePredicateFactory factoryClone = new UnixCommandNamePredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }


    [PredicateKeyword("inputcommand", typeof(WindowsAudit), "Unix Command Name", "inputcommand",
        "For Example:\r\nType a search phrase (dacontrol) to search for sessions where the UNIX command \"dacontrol\" was used.\n\r\n", true)]
    class WindowsCommandNamePredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// No column, so unless the base reports this predicate ignorable, GetWhereClause emits 1=2
        /// and no Windows session matches.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return null; }
        }


        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            WindowsCommandNamePredicateFactory factoryClone = new WindowsCommandNamePredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }

    [PredicateKeyword("inputcommand", typeof(X11Audit), "Unix Command Name", "inputcommand",
        "For Example:\r\nType a search phrase (dacontrol) to search for sessions where the UNIX command \"dacontrol\" was used.\n\r\n", true)]
    class X11CommandNamePredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// No column, so X11 sessions get the same 1=2 result as the Windows inputcommand factory.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return null; }
        }


        public override bool IsFullTextSearch
        {
            get { return false; }
        }

        public override object Clone()
        {
            X11CommandNamePredicateFactory factoryClone = new X11CommandNamePredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }

    [PredicateKeyword("command", typeof(WindowsAudit), "Unix Outputs and Commands", "command",
        "For Example:\r\nType a search phrase (dacontrol --enable) to search for sessions where the string \"dacontrol --enable\" was returned as output.\nTo search multiple phrases, enter each one on separate line.\n\r\n", true)]
    class WindowsCommandPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// No column but the full-text flag is set. Populate still yields FullTextContains and
        /// ToAql round-trips, yet the SQL is 1=2 unless the base reports the predicate ignorable.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return null;  }
        }

        public override bool IsFullTextSearch
        {
            get { return true; }
        }

        public override object Clone()
        {
            WindowsCommandPredicateFactory factoryClone = new WindowsCommandPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }
    }
    [PredicateKeyword("command", typeof(X11Audit), "Unix Outputs and Commands", "command",
        "For Example:\r\nType a search phrase (dacontrol --enable) to search for sessions where the string \"dacontrol --enable\" was returned as output.\nTo search multiple phrases, enter each one on separate line.\n\r\n", true)]
    class X11CommandPredicateFactory : StringPredicateFactory
    {
        /// <summary>
        /// Same null-column, full-text behaviour as the Windows command factory, for X11 sessions.
        /// </summary>
        internal override System.Enum DbColumn
        {
            get { return null; }
        }

        public override bool IsFullTextSearch
        {
            get { return true; }
        }

        public override object Clone()
        {
            X11CommandPredicateFactory factoryClone = new X11CommandPredicateFactory();
            CloneBaseMembersTo(factoryClone);

            return factoryClone;
        }

    }

    #endregion Command
}
