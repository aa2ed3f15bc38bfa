using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Represent a filter that is used when executing a Find Targets query.
    /// </summary>
    public abstract class Filter : ICloneable
    {
        /// <summary>
        /// Gets the qualifier of a filter for a specified target type.
        /// </summary>
        /// <returns>The qualifier of a filter for a specified target type.</returns>
        public abstract string GetWhereClause();

        /// <summary>
        /// Gets a clone of itself.
        /// </summary>
        /// <returns>A clone of itself.</returns>
        public abstract object Clone();

        /// <summary>
        /// Walks the filter tree breadth-first, flattening And and Or nodes, and groups leaf
        /// predicates by factory keyword. The And/Or structure is lost.
        /// </summary>
        public static Dictionary<string, List<Filter>> GetNotFiltersAndPredicates(Filter baseFilter)
        {
            Dictionary<string, List<Filter>> filterBuckets = new Dictionary<string, List<Filter>>();
			// A null base filter produces an empty dictionary.
			Queue<Filter> filters = new Queue<Filter>();
            if(baseFilter != null)
            {
                filters.Enqueue(baseFilter);
            }
            while(filters.Count > 0)
            {
                Filter filter = filters.Dequeue();
                if(filter is AndFilter)
                {
                    foreach(Filter subFilter in ((AndFilter)(filter)).Filters)
                    {
                        filters.Enqueue(subFilter);
                    }
                }
                else
                {
                    if(filter is OrFilter)
                    {
                        foreach(Filter subFilter in ((OrFilter)(filter)).Filters)
                        {
                            filters.Enqueue(subFilter);
                        }
                    }
                    else
                    {
                        if(filter is NotFilter)
                        {
                            // The cast assumes every Not wraps a Predicate directly; anything else
                            // throws InvalidCastException.
                            Predicate innerPredicate = (Predicate)((NotFilter)(filter)).Filter;
                            List<Filter> innerFilterBucket;
                            // Negated and plain predicates that share a keyword go into the same
                            // bucket.
                            if(!filterBuckets.TryGetValue(innerPredicate.Factory.Keyword, out innerFilterBucket))
                            {
                                innerFilterBucket = new List<Filter>();
                                filterBuckets.Add(innerPredicate.Factory.Keyword, innerFilterBucket);
                            }
                            bool found = false;
                            foreach(Filter existingFilter in innerFilterBucket)
                            {
                                if(existingFilter is NotFilter)
                                {
                                    Predicate existingInnerPredicate = (Predicate)((NotFilter)(existingFilter)).Filter;
                                    // A filter that can merge with one already in the bucket is
                                    // dropped, so only the first of a mergeable group is kept.
                                    if(innerPredicate.CanMerge(existingInnerPredicate))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            if(!found)
                            {
                                innerFilterBucket.Add(filter);
                            }
                        }
                        else
                        {
                            // Leaf filters that are not Predicate or Not are discarded.
                            if(filter is Predicate)
                            {
                                Predicate predicate = (Predicate)(filter);
                                List<Filter> filterBucket;
                                if(!filterBuckets.TryGetValue(predicate.Factory.Keyword, out filterBucket))
                                {
                                    filterBucket = new List<Filter>();
                                    filterBuckets.Add(predicate.Factory.Keyword, filterBucket);
                                }
                                bool found = false;
                                foreach(Filter existingFilter in filterBucket)
                                {
                                    if(existingFilter is Predicate)
                                    {
                                        if(predicate.CanMerge((Predicate)(existingFilter)))
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                                if(!found)
                                {
                                    filterBucket.Add(filter);
                                }
                            }
                        }
                    }
                }
            }
            return filterBuckets;
        }

        /// <summary>
        /// Rebuilds a filter as an AND of buckets, where each bucket with several entries becomes
        /// an OR. For example, {user:[a,b], machine:[c]} gives AND(OR(a,b), c).
        /// </summary>
        public static Filter GetFilter(Dictionary<string, List<Filter>> filters)
        {
            AndFilter filter = new AndFilter();
            foreach(List<Filter> existingFilters in filters.Values)
            {
                // Empty buckets are skipped.
                if(existingFilters.Count == 1)
                {
                    filter.Filters.Add(existingFilters[0]);
                }
                else
                {
                    if(existingFilters.Count > 1)
                    {
                        OrFilter orFilter = new OrFilter();
                        foreach(Filter predicate in existingFilters)
                        {
                            orFilter.Filters.Add(predicate);
                        }
                        filter.Filters.Add(orFilter);
                    }
                }
            }

            Filter result = null;
            // Returns null when there is nothing to filter, and unwraps a single child so no
            // one-element AND is produced.
            if(filter.Filters.Count == 0)
            {
                result = null;
            }
            else
            {
                if(filter.Filters.Count == 1)
                {
                    result = filter.Filters[0];
                }
                else
                {
                    result = filter;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the qualifier of a filter for a specified target type.
        /// </summary>
        /// <returns>The qualifier of a filter for a specified target type.</returns>
        public virtual string GetWhereClauseBigInt()
        {
            // The empty string is the base default; only subclasses that override this contribute
            // a clause.
            return String.Empty;
        }

        /// <summary>
        /// Change the factory to the one used for privilege events
        /// </summary>
        public virtual void ChangeFactoryForPrivilegeEvents()
        {
        }

        /// <summary>
        /// Change the factory to what's provided
        /// </summary>
        public virtual void ChangeFactory(object factory)
        {
        }

        protected virtual void CloneBaseMembersTo(Filter clone)
        {
        }

        protected Filter()
        {
        }
    }

    public abstract class Predicate : Filter
    {
        private PredicateFactory m_predicateFactory;
        /// <summary>
        /// Initialize a Predicate with a PredicateFactory.
        /// </summary>
        internal Predicate(PredicateFactory predicateFactory)
        {
            this.m_predicateFactory = predicateFactory;
        }

        /// <summary>
        /// Gets the factory that created this Predicate.
        /// </summary>
        public PredicateFactory Factory
        {
            get
            {
                return this.m_predicateFactory;
            }
        }

        /// <summary>
        /// Parses an AQL predicate in order to populate this instance.
        /// </summary>
        /// <param name="aqlPredicate">An AQL predicate to be parsed.</param>
        public abstract void Populate(string aqlPredicate);

        /// <summary>
        /// Accepts a string type in AQL for the specified target type.
        /// </summary>
        /// <returns>The string that represents the predicate.</returns>
        public abstract string ToAql(bool fullName);

        /// <summary>
        /// Accepts a string type in AQL for the specified target type.
        /// </summary>
        /// <returns>The string that represents the predicate.</returns>
        public abstract string ToAqlDisplayString(bool fullName);

        /// <summary>
        /// true if this predicate can merge with the predicate passed else false
        /// Merging happens when two predicates are the same kind and testing for an
        /// NOT IN value meaning the predicates can be merged into NOT IN (value1, value2, value3)
        /// 
        /// </summary>
        /// <param name="predicate">The predicate to test for merge ability with.</param>
        /// <returns>true if this predicate can merge with the predicate passed else false.</returns>
        public abstract bool CanMerge(Predicate predicate);

        public override void ChangeFactoryForPrivilegeEvents()
        {
            // Replaces the factory unconditionally, so later Keyword and CanMerge results follow
            // the privilege time factory.
            m_predicateFactory = new Predicates.PrivilegeTimePredicateFactory();
        }

        public override void ChangeFactory(object factory)
        {
            // The cast throws InvalidCastException if the argument is not a PredicateFactory; a
            // null argument is stored as is.
            m_predicateFactory = (PredicateFactory) factory;
        }
    }
}
