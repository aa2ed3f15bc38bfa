using System;
using System.Text.RegularExpressions;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// Base class for NumberPredicates
    /// </summary>
    [PredicateType(typeof(NumberPredicate))]
    public abstract class NumberPredicateFactory : PredicateFactory
    {
    }

    /// <summary>
    /// Generic number predicate management with different criterias
    /// </summary>
    public class NumberPredicate : Predicate
    {
        #region Types

        /// <summary>
        /// Supported number operations
        /// </summary>
        public enum OperationType
        {
            /// <summary>
            /// Queried item less than given value
            /// </summary>
            LessThan,
            /// <summary>
            /// Queried item greater than given value
            /// </summary>
            GreaterThan
        }

        #endregion

        #region Fields

        /// <summary>
        /// Number operation type
        /// </summary>
        protected OperationType m_operation = OperationType.LessThan;

        /// <summary>
        /// Item that will be used by number operation
        /// </summary>
        protected long m_item = 0;

        #endregion

        #region Constructors

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="factory">Factory instance</param>
        public NumberPredicate(NumberPredicateFactory factory) : base(factory) { }

        /// <summary>
        /// Initialize query properties
        /// </summary>
        /// <param name="operation">Query operation</param>
        /// <param name="item">Query item</param>
        public void Init(OperationType operation, long item)
        {
            // Only the operator and value are set; the factory is fixed at construction.
            m_operation = operation;
            m_item = item;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Predicate type
        /// </summary>
        public new NumberPredicateFactory Factory
        {
            get { return (NumberPredicateFactory)base.Factory;  }
        }

        /// <summary>
        /// Create a new number predicate
        /// </summary>
        /// <param name="factory">Factory reference</param>
        /// <param name="type">Operation type</param>
        /// <param name="item">Query item</param>
        /// <returns>New NumberPredicate object</returns>
        public static NumberPredicate Create(NumberPredicateFactory factory, OperationType type, long item)
        {
            NumberPredicate predicate = new NumberPredicate(factory);
            predicate.m_operation = type;
            predicate.m_item = item;
            return predicate;
        }

        #endregion

        #region Operation Methods

        /// <summary>
        /// Can predicate be merged with given one
        /// </summary>
        /// <param name="predicate">Predicate that will be checked</param>
        /// <returns>True if both predicates can be merged into one</returns>
        public override bool CanMerge(Predicate predicate)
        {
            if (predicate is NumberPredicate)
            {
                NumberPredicate p = (NumberPredicate)predicate;
                // Merge compares only the value and operator, not the factory; two predicates on
                // different columns with the same bound count as mergeable.
                return (this.m_item == p.m_item) && (this.m_operation == p.m_operation);
            }
            return false;
        }

        /// <summary>
        /// Populate query string to internal format
        /// </summary>
        /// <param name="aqlPredicate">Query string</param>
        public override void Populate(string aqlPredicate)
        {
            // Greater-than is tried before less-than; whichever matches first decides the
            // operator.
            bool parsed = false;
            long item = 0;
            OperationType type = OperationType.LessThan;

            // match number greater than predicate pattern
            Match predMatch = Regex.Match(aqlPredicate, AqlRules.NUM_GT_PATTERN);

            if (predMatch.Success)
            {
                parsed = true;
                // Convert.ToInt64 throws FormatException or OverflowException for digits beyond
                // the long range; those are not turned into AqlBadFormatException here.
                item = System.Convert.ToInt64(predMatch.Groups["number"].Value);
                type = OperationType.GreaterThan;
            }
            else
            {
                predMatch = Regex.Match(aqlPredicate, AqlRules.NUM_LT_PATTERN);

                if (predMatch.Success)
                {
                    parsed = true;
                    item = System.Convert.ToInt64(predMatch.Groups["number"].Value);
                    type = OperationType.LessThan;
                }
            }

            if (parsed)
            {
                Init(type, item);
            }
            else
            {
                string error = string.Format("invalid predicate '{0}'", aqlPredicate);
                throw new AqlBadFormatException(new AqlBadFormatError(0, error));
            }
        }

        /// <summary>
        /// Returns predicate query string
        /// </summary>
        /// <param name="fullName">Use fully qualified name as part of predicate</param>
        /// <returns>String representation of predicate</returns>
        public override string ToAql(bool fullName)
        {
            return GetAql(fullName);
        }

        /// <summary>
        /// Only used in UI, so can be formatted more friendly, like add space between operators and names.
        /// The returned string can not be passed to parser/query engine
        /// </summary>
        /// <param name="fullName">Use fully qualified name as part of predicate</param>
        /// <returns>String representation of predicate</returns>
        public override string ToAqlDisplayString(bool fullName)
        {
            return GetAql(fullName);
        }

        /// <summary>
        /// Returns formated query string
        /// </summary>
        /// <param name="fullName">Use fully qualified name as part of predicate</param>
        /// <returns>Query string</returns>
        private string GetAql(bool fullName)
        {
            // Only strict "<" and ">" exist, so there is no way to express "<=" or an exact size.
            string predicate = null;
            string category = (fullName ? Factory.TargetKeyword + "." : string.Empty) + Factory.Keyword;

            switch (m_operation)
            {
                case OperationType.LessThan:
                    predicate = string.Format("{0} < {1}", category, m_item);
                    break;

                case OperationType.GreaterThan:
                    predicate = string.Format("{0} > {1}", category, m_item);
                    break;
            }
            
            return predicate;
        }

        /// <summary>
        /// Returns where clause for Windows Session Database Query
        /// </summary>
        /// <returns>Where clause that will be used in query statement</returns>
        public override string GetWhereClause()
        {
            // Do nothing for technologies, which don't support the factory
            if (Factory.DbColumn == null)
            {
                // Always-false condition for technologies with no column, so the query stays valid
                // and returns no rows.
                return "1=2";
            }

            string predicate = null;

            switch (m_operation)
            {
                case OperationType.LessThan:
                    // Example: m_item 1024 and LessThan on Session.Size gives a condition on size
                    // < 1024, which the keyword tip describes in kilobytes.
                    predicate = Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.Build(Factory.DbColumn, "<", m_item);
                    break;

                case OperationType.GreaterThan:
                    predicate = Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.Build(Factory.DbColumn, ">", m_item);
                    break;
            }

            return predicate;
        }

        /// <summary>
        /// Returns big int where clause of session database query
        /// </summary>
        /// <returns>Where clause that will be used in query statement</returns>
        public override string GetWhereClauseBigInt()
        {
            // m_item is already a long, so the big-int form is the same condition.
            return GetWhereClause();
        }

        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            NumberPredicateFactory newFactory = (NumberPredicateFactory)
                this.Factory.Clone();
            NumberPredicate newP = new NumberPredicate(newFactory);
            CloneBaseMembersTo(newP);
            return newP;
        }

        protected virtual void CloneBaseMembersTo(Predicate predicateClone)
        {
            base.CloneBaseMembersTo(predicateClone);
            NumberPredicate target = (NumberPredicate)predicateClone;
            // Both enum members are listed, so a new OperationType added without a case here would
            // leave the clone at its defaults.
            switch (m_operation)
            {
                case OperationType.LessThan:
                case OperationType.GreaterThan:
                    target.Init(this.m_operation, this.m_item);
                    break;
            }
        }

        public OperationType Type
        {
            get { return m_operation; }
        }

        public long Item
        {
            get { return m_item; }
        }
        #endregion

    }

    #region Concrete Predicate Factories

    /// <summary>
    /// UnixSessionSizePredicateFactory
    /// </summary>
    [PredicateKeyword("size", typeof(UnixAudit), "Session Size", "size",
                "Search by Session's size on disk (in Kilobytes).")]
    public class UnixSessionSizePredicateFactory : NumberPredicateFactory
    {
        internal override Enum DbColumn
        {
            get
            {
                // Session size is shared by the Unix, Windows and X11 factories; only the target
                // type differs.
                return Session.Size;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            UnixSessionSizePredicateFactory o = new UnixSessionSizePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion

    }

    /// <summary>
    /// WindowsSessionSizePredicateFactory
    /// </summary>
    [PredicateKeyword("size", typeof(WindowsAudit), "Session Size", "size",
                "Search by Session's size on disk (in Kilobytes).")]
    public class WindowsSessionSizePredicateFactory : NumberPredicateFactory
    {
        internal override Enum DbColumn
        {
            get
            {
                return Session.Size;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            WindowsSessionSizePredicateFactory o = new WindowsSessionSizePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion

    }

    /// <summary>
    /// X11SessionSizePredicateFactory
    /// </summary>
    [PredicateKeyword("size", typeof(X11Audit), "Session Size", "size",
                "Search by Session's size on disk (in Kilobytes).")]
    public class X11SessionSizePredicateFactory : NumberPredicateFactory
    {
        internal override Enum DbColumn
        {
            get
            {
                return Session.Size;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        public override object Clone()
        {
            X11SessionSizePredicateFactory o = new X11SessionSizePredicateFactory();
            CloneBaseMembersTo(o);
            return o;
        }

        #endregion

    }
    #endregion
}
