using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Base class of predicates created by a PredicateFactory.
    /// </summary>
    public abstract class Predicate : Filter
    {
        // predicate factory that created this predicate
        private PredicateFactory m_predicateFactory;

        /// <summary>
        /// Populate predicate with Aql predicate
        /// </summary>
        /// <param name="aqlPredicate">Aql predicate</param>
        public abstract void Populate(string aqlPredicate);

        /// <summary>
        /// Format this predicate into legal Aql string
        /// </summary>
        /// <param name="fullName">When false, create aql format without plugin prefix on column names</param>
        /// <returns>Aql string according to available fields</returns>
        public abstract string ToAql(bool fullName);

        /// <summary>
        /// Format this predicate into a human readable string with all parameters substituted.
        /// </summary>
        /// <param name="fullName">When false, create string format without plugin prefix on column names</param>
        /// <returns>Display string according to available fields</returns>
        public abstract string ToAqlDisplayString(bool fullName);

        /// <summary>
        /// Determine if this predicate can merge with supplied predicate
        /// </summary>
        /// <param name="predicate">Predicate to check</param>
        /// <returns>True if supplied predicate can be merged with this predicate, otherwise false.</returns>
        public abstract bool CanMerge(Predicate predicate);

        /// <summary>
        /// Creates a new instance of Predicate class and assigns PredicateFactory for this predicate.
        /// </summary>
        /// <param name="predicateFactory">The PredicateFactory that created this predicate.</param>
        internal Predicate(PredicateFactory predicateFactory)
        {
            // The factory supplies the keyword and column metadata used when this predicate is
            // formatted or merged.
            m_predicateFactory = predicateFactory;
        }

        /// <summary>
        /// Gets the factory of this predicate.
        /// </summary>
        public PredicateFactory Factory
        {
            get { return m_predicateFactory; }
        }

        /// <summary>
        /// Changes the PredicateFactory for this predicate to PrivilegeTimePredicateFactory.
        /// Need this in order to merge predicates properly when mixing criteria with and Privilege Elevation
        /// and User Login Activity in the same query.
        /// </summary>
        public override void ChangeFactoryForPrivilegeEvents()
        {
            // A new factory instance is created on each call, so later checks against the previous
            // factory no longer see this predicate as belonging to it.
            m_predicateFactory = new Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates.PrivilegeTimePredicateFactory();
        }

        /// <summary>
        /// Change PredicateFactory for this predicate. 
        /// </summary>
        /// <param name="factory">The new factory.</param>
        public override void ChangeFactory(object factory)
        {
            // The cast throws InvalidCastException when the argument is not a PredicateFactory.
            this.m_predicateFactory = (PredicateFactory)factory;
        }
    }


}
