/*
 * Filters a query on an enum-valued column with "=" or "!=". Populate parses query-language text
 * into an integer target and a filter type, ToAql renders it back using the member name, and
 * GetWhereClause builds the SQL comparison against the column the factory names. The factory
 * supplies the enum type, the column, the keywords and an optional replacement for NULL column
 * values; the enum type is copied from it at construction. Create builds a predicate without
 * parsing, and Clone copies the factory together with all three fields.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.Log;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.ExpressionNodes;


namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// EnumPredicate Class
    /// </summary>
    public class EnumPredicate : Predicate
    {
        /// <summary>
        /// Enum filter type
        /// </summary>
        public enum FilterType
        {
            /// <summary>
            /// column == value
            /// </summary>
            Equals,

            /// <summary>
            /// column != value
            /// </summary>
            NotEquals
        }

        /// <summary>
        /// Enum type the stored integer belongs to. It is used to parse and name members, and
        /// CanMerge compares it.
        /// </summary>
        private System.Type m_targetEnum;

        /// <summary>
        /// EnumPredicate constructor
        /// </summary>
        /// <param name="factory"></param>
        internal EnumPredicate(EnumPredicateFactory factory)
            : base(factory)
        {
            m_targetEnum = factory.TargetEnum;
        }

        /// <summary>
        /// Create enum predicate
        /// </summary>
        public static EnumPredicate Create(EnumPredicateFactory factory, FilterType filterType, int enumValue)
        {
            // Create sets the fields directly and skips Populate's checks, so any integer is
            // accepted here, including one with no defined member.
            var predicate = new EnumPredicate(factory);

            predicate.m_filterType = filterType;
            predicate.m_target = enumValue;

            return predicate;
        }

        #region Properties

        /// <summary>
        /// PredicateFactory instance
        /// </summary>
        public new EnumPredicateFactory Factory
        {
            get
            {
                return (EnumPredicateFactory)base.Factory;
            }
        }

        private FilterType m_filterType;

        /// <summary>
        /// Equal filter type 
        /// </summary>
        public FilterType Type
        {
            get
            {
                return m_filterType;
            }
        }

        private int m_target;

        /// <summary>
        /// enum value
        /// </summary>
        public int Value
        {
            get
            {
                return m_target;
            }
        }

        #endregion

        #region API

        /// <summary>
        /// Populate one predicate from string
        /// </summary>
        /// <param name="aqlPredicate">string as option</param>
        public override void Populate(string aqlPredicate)
        {
            var isMatch = false;
            // The equals pattern is tried first. An equals match leaves m_filterType untouched,
            // which on a new predicate is Equals, the enum's first member.
            var match = Regex.Match(aqlPredicate, AqlRules.ENUM_EQUAL_PATTERN);
            if (match.Success)
            {
                isMatch = true;

                var enumString = match.Groups["enum"].Value;
                m_target = EnumExtension.Parse(m_targetEnum, enumString);

                // Only the equals form rejects SessionStatus.None; a not-equals test against None
                // is still accepted.
                if (m_targetEnum == typeof(SessionStatus) && m_target == (int)SessionStatus.None)
                {
                    var message = string.Format("Invalid enum '{0}'", enumString);
                    throw new AqlBadFormatException(new AqlBadFormatError(0, message));
                }
            }
            else
            {
                match = Regex.Match(aqlPredicate, AqlRules.ENUM_NOTEQUAL_PATTERN);
                if (match.Success)
                {
                    isMatch = true;

                    var enumString = match.Groups["enum"].Value;
                    m_target = EnumExtension.Parse(m_targetEnum, enumString);

                    m_filterType = FilterType.NotEquals;
                }
            }

            // Text that matches neither pattern is rejected, and the whole text is quoted in the
            // message.
            if (!isMatch)
            {
                var message = string.Format("invalid predicate '{0}'", aqlPredicate);
                throw new AqlBadFormatException(new AqlBadFormatError(0, message));
            }
        }

        /// <summary>
        /// convert to aql string
        /// </summary>
        /// <param name="fullName">include target keyword</param>
        /// <returns>aql string</returns>
        public override string ToAql(bool fullName)
        {
            string prefix = fullName ? Factory.TargetKeyword + "." : string.Empty;

            string keyword = prefix + Factory.Keyword;
            string filterString = m_filterType == FilterType.Equals ? "=" : "!=";
            // The stored integer is turned back into its member name. For example, with keyword
            // state and a member named X, this builds "state != X", or "T.state != X" when
            // fullName is true and T is the target keyword.
            var constant = EnumExtension.GetName(m_targetEnum, m_target);

            string result;
            result = string.Format("{0} {1} {2}", keyword, filterString, constant);

            return result;
        }

        /// <summary>
        /// Convert to aql display string
        /// </summary>
        /// <param name="fullName">include target keyword</param>
        public override string ToAqlDisplayString(bool fullName)
        {
            // for enum predicate, same as toaql now
            return ToAql(fullName);
        }

        /// <summary>
        /// predicate merge or not
        /// </summary>
        /// <param name="predicate">input predicate</param>
        public override bool CanMerge(Predicate predicate)
        {
            var enumPredicate = predicate as EnumPredicate;
            if (enumPredicate != null)
            {
                // Two predicates merge only when filter type, value and enum type all match. The
                // factories are not compared, and any predicate that is not an EnumPredicate gives
                // false.
                return this.m_filterType == enumPredicate.m_filterType &&
                    this.m_target == enumPredicate.m_target &&
                    this.m_targetEnum == enumPredicate.m_targetEnum;
            }

            return false;
        }

        #endregion

        #region ISqlClause Member

        /// <summary>
        /// Override ISqlClause GetWhereClause
        /// </summary>
        /// <returns>where clause</returns>
        public override string GetWhereClause()
        {
            if (Factory.DbColumn != null)
            {
                string cloumnWrapped;

                // When IfNullValue is set, the column is wrapped in ISNULL so that NULL rows
                // compare as that value. Without it, SQL treats comparisons with NULL as unknown,
                // so such rows would match neither "=" nor "<>".
                if (Factory.IfNullValue == null)
                    cloumnWrapped = SqlHelper.Build(Factory.DbColumn);
                else
                    cloumnWrapped = SqlHelper.Build("ISNULL(", Factory.DbColumn, ",", Factory.IfNullValue, ")");

                // The target is compared as its integer value, not its name, so the column holds
                // the enum's numeric code.
                switch (m_filterType)
                {
                    case FilterType.Equals:
                        return SqlHelper.Build(cloumnWrapped, "=", m_target);
                    case FilterType.NotEquals:
                        return SqlHelper.Build(cloumnWrapped, "<>", m_target);
                }
            }

            // When no column is mapped, the always-false condition "1=2" makes the predicate match
            // no rows.
            return "1=2";
        }

        /// <summary>
        /// Clone method
        /// </summary>
        public override object Clone()
        {
            // The factory is cloned first so the copy gets its own instance. The constructor then
            // reads the enum type from that clone.
            var factory = (EnumPredicateFactory)Factory.Clone();
            var cloneObj = new EnumPredicate(factory);

            CloneBaseMembersTo(cloneObj);

            return cloneObj;
        }

        /// <summary>
        /// clone
        /// </summary>
        /// <param name="predicateClone">predicate to clone</param>
        protected new virtual void CloneBaseMembersTo(Predicate predicateClone)
        {
            // The base members are copied first, and then the filter type, enum type and target
            // value.
            base.CloneBaseMembersTo(predicateClone);

            var enumClone = (EnumPredicate)predicateClone;

            enumClone.m_filterType = m_filterType;
            enumClone.m_targetEnum = m_targetEnum;
            enumClone.m_target = m_target;
        }

        #endregion
    }
}
