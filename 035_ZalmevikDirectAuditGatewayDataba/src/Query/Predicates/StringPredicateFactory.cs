using System;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    /// <summary>
    /// StringPredicateFactory base class
    /// </summary>
    [PredicateType(typeof(StringPredicate))]
    public abstract class StringPredicateFactory : PredicateFactory
    {
        /// <summary>
        /// is full-text search
        /// </summary>
        public abstract bool IsFullTextSearch
        {
            // Each subclass must state whether the predicate is a full-text search.
            get;
        }

        /// <summary>
        /// build inner query
        /// </summary>
        internal virtual bool BuildSubQuery
        {
            // False by default, so the condition is applied to the main query and not to a
            // subquery.
            get { return false; }
        }

        /// <summary>
        /// sub query's sql key column
        /// </summary>
        internal virtual Enum SubQueryKeyDbColumn
        {
            // Null unless BuildSubQuery is overridden to true together with both key columns.
            get { return null; }
        }

        /// <summary>
        /// outer query's sql key column
        /// </summary>
        internal virtual Enum SubQueryExternalKeyDbColumn
        {
            get { return null; }
        }

        /// <summary>
        /// is keyword only contains
        /// </summary>
        public virtual bool IsKeywordContains
        {
            get { return false; }
        }

        /// <summary>
        /// Only subclasses can set this flag; it is false unless one of them sets it.
        /// </summary>
        bool m_isExactMatchOnly;

        /// <summary>
        /// search for exact matching of the string predicate.
        /// </summary>
        public virtual bool IsExactMatchOnly
        {
            get { return m_isExactMatchOnly; }
            protected set { m_isExactMatchOnly = value; }
        }

        /// <summary>
        /// test if the pridicate is empty
        /// </summary>
        /// <returns>true is empty</returns>
        internal virtual bool IsIngorablePredicate()
        {
            // The base never treats a predicate as ignorable; subclasses override this to let
            // empty input be skipped.
            return false;
        }
    }
}
