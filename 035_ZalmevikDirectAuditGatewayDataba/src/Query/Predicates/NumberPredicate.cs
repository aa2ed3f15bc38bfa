/*
 * Filters a query on a numeric column with "<" or ">". Populate reads query-language text into an
 * operation and a 64-bit value and stores them through Init. GetAql renders the predicate back as
 * keyword, operator and number, and GetWhereClause builds the SQL comparison against the factory's
 * column. Create and Init set the same two fields without any parsing. Clone gives the copy a
 * cloned factory and then copies the operation and the value.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Log;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.ExpressionNodes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// NumberPredicate Class
    /// </summary>
    public class NumberPredicate : Predicate
    {
        /// <summary>
        /// operation code to use
        /// </summary>
        /// <remarks>build in enum</remarks>
        public enum OperationType
        {
            /// <summary>
            /// &lt; operation type
            /// </summary>
            LessThan,

            /// <summary>
            /// &gt; operation type
            /// </summary>
            GreaterThan
        }

        /// <summary>
        /// operation of the predicate
        /// </summary>
        protected OperationType m_operation;

        /// <summary>
        /// number compared against
        /// </summary>
        protected long m_item;

        #region Constructor

        /// <summary>
        /// NumberPredicate constructor
        /// </summary>
        /// <param name="factory">NumberPredicate factory</param>
        public NumberPredicate(NumberPredicateFactory factory)
            : base(factory)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// initialization of NumberPredicate
        /// </summary>
        /// <param name="operation">operation of NumberPredicate</param>
        /// <param name="item">item of NumberPredicate</param>
        public void Init(OperationType operation, long item)
        {
            // Init does no validation; Populate calls it only after one of the patterns has
            // matched.
            m_operation = operation;
            m_item = item;
        }

        #endregion

        #region Properties

        /// <summary>
        /// PredicateFactory instance
        /// </summary>
        public new NumberPredicateFactory Factory
        {
            get
            {
                return (NumberPredicateFactory)base.Factory;
            }
        }

        /// <summary>
        /// create number predicate based on factory
        /// </summary>
        /// <param name="factory">input factory</param>
        /// <param name="type">input type</param>
        /// <param name="item">input item</param>
        public static NumberPredicate Create(NumberPredicateFactory factory, OperationType type, long item)
        {
            // Same effect as constructing the predicate and calling Init; the value is not
            // range-checked.
            var predicate = new NumberPredicate(factory);

            predicate.m_operation = type;
            predicate.m_item = item;

            return predicate;
        }

        /// <summary>
        /// predicate merge or not
        /// </summary>
        /// <param name="predicate">input predicate</param>
        public override bool CanMerge(Predicate predicate)
        {
            var numberPredicate = predicate as NumberPredicate;
            if (numberPredicate != null)
            {
                // Merging needs an equal value and an equal operation. The factories are not
                // compared, and any predicate that is not a NumberPredicate gives false.
                return this.m_item == numberPredicate.m_item &&
                    this.m_operation == numberPredicate.m_operation;
            }

            return false;
        }

        /// <summary>
        /// Populate one predicate from string
        /// </summary>
        /// <param name="aqlPredicate">string as option</param>
        public override void Populate(string aqlPredicate)
        {
            var isMatch = false;
            var value = 0L;
            var type = OperationType.LessThan;

            // The greater-than pattern is tried before the less-than pattern, so text that matches
            // both is read as GreaterThan.
            var match = Regex.Match(aqlPredicate, AqlRules.NUM_GT_PATTERN);
            if (match.Success)
            {
                isMatch = true;

                // number
                value = Convert.ToInt64(match.Groups["number"].Value);

                // operator
                type = OperationType.GreaterThan;
            }
            else
            {
                // Convert.ToInt64 throws FormatException or OverflowException when the number
                // group is not a number or lies outside the long range. Neither exception is
                // turned into an AqlBadFormatException here.
                match = Regex.Match(aqlPredicate, AqlRules.NUM_LT_PATTERN);
                if (match.Success)
                {
                    isMatch = true;

                    // number
                    value = Convert.ToInt64(match.Groups["number"].Value);

                    // operator
                    type = OperationType.LessThan;
                }
            }

            // The fields change only after a match. Otherwise the predicate keeps its earlier
            // operation and value, and the text is rejected.
            if (isMatch)
            {
                Init(type, value);
            }
            else
            {
                var message = string.Format("invalid predicate '{0}'", aqlPredicate);
                throw new AqlBadFormatException(new AqlBadFormatError(0, message));
            }
        }

        /// <summary>
        /// convert to aql string
        /// </summary>
        /// <returns>aql string</returns>
        public override string ToAql(bool fullName)
        {
            // ToAql and ToAqlDisplayString both call GetAql, so they always return the same text.
            return GetAql(fullName);
        }

        /// <summary>
        /// Convert to aql display string
        /// </summary>
        /// <param name="fullName">include target keyword</param>
        public override string ToAqlDisplayString(bool fullName)
        {
            return GetAql(fullName);
        }

        private string GetAql(bool fullName)
        {
            string predString = null;

            // Example: keyword size, operation GreaterThan and item 100 give "size > 100". With
            // fullName true and target keyword T, the result is "T.size > 100".
            string prefix = fullName ? Factory.TargetKeyword + "." : string.Empty;

            switch (m_operation)
            {
                case OperationType.LessThan:
                    predString = string.Format("{0} < {1}", prefix + Factory.Keyword, m_item);
                    break;
                case OperationType.GreaterThan:
                    predString = string.Format("{0} > {1}", prefix + Factory.Keyword, m_item);
                    break;
                // An operation outside the two defined members leaves predString null, and null is
                // returned.
                default:
                    break;
            }

            return predString;
        }

        #endregion

        #region ISqlClause Member

        /// <summary>
        /// Override ISqlClause GetWhereClause
        /// </summary>
        /// <returns>where clause</returns>
        public override string GetWhereClause()
        {
            // When no column is mapped, "1=2" is returned so the predicate matches no rows.
            if (Factory.DbColumn != null)
            {
                string predString = null;

                switch (m_operation)
                {
                    case OperationType.LessThan:
                        predString = SqlHelper.Build(Factory.DbColumn, "<", m_item);
                        break;
                    case OperationType.GreaterThan:
                        predString = SqlHelper.Build(Factory.DbColumn, ">", m_item);
                        break;
                    default:
                        break;
                }

                return predString;
            }
            return "1=2";
        }

        /// <summary>
        /// Returns exactly the same clause as GetWhereClause.
        /// </summary>
        public override string GetWhereClauseBigInt()
        {
            return GetWhereClause();
        }

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            // The factory is cloned so the copy does not share this instance.
            var factory = (NumberPredicateFactory)Factory.Clone();
            var cloneObj = new NumberPredicate(factory);

            CloneBaseMembersTo(cloneObj);

            return cloneObj;
        }

        /// <summary>
        /// madatory clone method
        /// </summary>
        /// <param name="predicateClone">predicate instance</param>
        protected new virtual void CloneBaseMembersTo(Predicate predicateClone)
        {
            base.CloneBaseMembersTo(predicateClone);

            var numberPredicateClone = (NumberPredicate)predicateClone;

            // Only the two defined operations are copied through Init; any other value leaves the
            // clone's operation and value at their defaults.
            switch (m_operation)
            {
                // for numericpredicate
                case OperationType.LessThan:
                case OperationType.GreaterThan:
                    numberPredicateClone.Init(m_operation, m_item);
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Member properties

        public OperationType Type
        {
            get
            {
                return m_operation;
            }
        }

        public long Item
        {
            get
            {
                return m_item;
            }
        }

        #endregion Member properties
    }
}
