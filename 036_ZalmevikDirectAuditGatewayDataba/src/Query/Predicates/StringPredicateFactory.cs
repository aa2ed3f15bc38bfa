using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// Base predicate factory that handles text/string predicate,
    /// For string predicate, it depends on technology to select one or two database columns
    /// for querying.
    /// </summary>
    [PredicateType(typeof(StringPredicate))]
    public abstract class StringPredicateFactory : PredicateFactory
    {
        #region Member Variables

        private bool m_isExactMatchOnly;

        #endregion

        #region Public Properties

        public abstract bool IsFullTextSearch
        {
            get;
        }

        /// <summary>
        /// False by default; derived factories override this to have the condition built through a
        /// sub-query joined on the two key columns below.
        /// </summary>
        internal virtual bool BuildSubQuery
        {
            get { return false; }
        }

        /// <summary>
        /// Database column of predicate factory to link base table and sub query table
        /// </summary>
        internal virtual Enum SubQueryKeyDbColumn
        {
            get { return null; }
        }

        /// <summary>
        /// Database column of sub query table
        /// </summary>
        internal virtual Enum SubQueryExternalKeyDbColumn
        {
            get { return null; }
        }

        /// <summary>
        /// Gets a value indicating whether this predicate factory keyword support 'Contains' function.
        /// </summary>
        public virtual bool IsKeywordContains
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to do exact match only.
        /// </summary>
        public virtual bool IsExactMatchOnly
        {
            get { return m_isExactMatchOnly; }
            // Only derived factories can set this, so exact matching is fixed per factory and not
            // per query.
            protected set { m_isExactMatchOnly = value; }
        }

        #endregion

        #region Operation Methods

        /// <summary>
        /// This predicate is, for example, an association to a filter that should be ignored.
        /// </summary>
        internal virtual bool IsIgnorablePredicate()
        {
            // False by default, so every predicate contributes a condition unless a derived
            // factory overrides this.
            return false;
        }

        #endregion
    }
}
