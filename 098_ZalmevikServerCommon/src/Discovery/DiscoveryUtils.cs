using System.Collections.Generic;
using System.Linq;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Server.Common.Discovery
{
    /// <summary>
    /// Helpers that read and build FilterDef trees for discovery scopes.
    /// </summary>
    public static class DiscoveryUtils
    {
        /// <summary>
        /// Parse the filter, checking for a desired filter constructed by the System Manager Portal.
        /// </summary>
        /// <param name="filter">The filter</param>
        /// <param name="lowIp">The low IP</param>
        /// <param name="highIp">The high IP</param>
        /// <param name="remainingFilter">The remaining filter (or null)</param>
        /// <remarks>
        /// The IP filter is built as a tree constructed with the right branch being the
        /// leaf value. This means that to find the IPv4 fields, the right-most leaf of
        /// the tree should be the IPv4 values.
        /// </remarks>
        /// <returns>
        /// null if the filter is as desired, else an error message describing why the filter
        /// was rejected.
        /// </returns>
        public static string TryParseFilterIpRange(FilterDef filter,
                                                   out long lowIp, out long highIp,
                                                   out FilterDef remainingFilter)
        {
            Contract.IsNotNull(filter, nameof(filter));
            lowIp = 0;
            highIp = 0;
            remainingFilter = filter;
            // The upper bound is looked for first because it is the rightmost leaf; the lower
            // bound must then lie in what is left.
            string error = TryParseFilterProperty(filter, ComputerFields.IPv4, FilterDef.FilterOp.OpLessThanEqual, out highIp, out remainingFilter);
            if (null != error)
            {
                return string.Format("Filter missing (ip <= b): {0}", error);
            }
            // A filter made of the single clause (ip <= b) leaves nothing behind, so the lower
            // bound is missing.
            if (null == remainingFilter)
            {
                return "Filter missing (ip >= a)";
            }
            error = TryParseFilterProperty(remainingFilter, ComputerFields.IPv4, FilterDef.FilterOp.OpGreaterThanEqual, out lowIp, out remainingFilter);
            if (null != error)
            {
                return string.Format("Filter missing (ip >= a): {0}", error);
            }
            // Equal bounds are allowed and give a single-address range, for example 10 to 10.
            if (highIp < lowIp)
            {
                return "highIp is less than lowIp";
            }
            return null;
        }

        /// <summary>
        /// Parse the filter, looking for a filter for the given property with the given filter operation
        /// </summary>
        /// <param name="filter">The original filter</param>
        /// <param name="property">The property</param>
        /// <param name="filterOp">The filter operation</param>
        /// <param name="propertyValue">The property value</param>
        /// <param name="remainingFilter">The remaining filter (or null)</param>
        /// <returns>
        /// null if the filter contained the desired clause, else an error message indicating why the
        /// filter doesn't include the desired clause.
        /// </returns>
        public static string TryParseFilterProperty<T>(FilterDef filter,
                                                       System.Enum property,
                                                       FilterDef.FilterOp filterOp,
                                                       out T propertyValue,
                                                       out FilterDef remainingFilter)
        {
            return TryParseFilterProperty(filter, property.ToString(), filterOp, out propertyValue, out remainingFilter);
        }

        /// <summary>
        /// Parse the filter, looking for a filter for the given property with the given filter operation
        /// </summary>
        /// <param name="filter">The original filter</param>
        /// <param name="propertyName">The property (name)</param>
        /// <param name="filterOp">The filter operation</param>
        /// <param name="propertyValue">The property value</param>
        /// <param name="remainingFilter">The remaining filter (or null)</param>
        /// <returns>
        /// null if the filter contained the desired clause, else an error message indicating why the
        /// filter doesn't include the desired clause.
        /// </returns>
        public static string TryParseFilterProperty<T>(FilterDef filter,
                                                       string propertyName,
                                                       FilterDef.FilterOp filterOp,
                                                       out T propertyValue,
                                                       out FilterDef remainingFilter)
        {
            Contract.IsNotNull(filter, nameof(filter));
            Contract.IsNotNull(propertyName, nameof(propertyName));
            // Until a clause matches, the whole filter is reported back as the remainder.
            remainingFilter = filter;
            string error = TryParseFilterClause(filter, propertyName, filterOp, out propertyValue);
            if (null == error)
            {
                // A filter that is exactly the clause leaves no remainder, which is shown as null.
                remainingFilter = null;
                return null;
            }
            // Only one level is checked, the shape (and LHS clause): the clause must be the RHS
            // operand of an And and the LHS must hold a subfilter.
            if (FilterDef.FilterOp.OpAnd != filter.Operation || !(filter.RHS is FilterDef) || (null == filter.LHS.Item2))
            {
                return string.Format("Filter {0} must be in form ({1} {2} <value>) or (and (other filter) ({1} {2} <value>))", filter,
                                     propertyName, filterOp);
            }
            error = TryParseFilterClause((FilterDef)filter.RHS, propertyName, filterOp, out propertyValue);
            if (null != error)
            {
                return string.Format("RHS not as desired: {0}", error);
            }
            remainingFilter = filter.LHS.Item2;

            return null;
        }

        /// <summary>
        /// Parse the filter, looking for a filter for the given property with the given filter operation
        /// </summary>
        /// <param name="filter">The original filter</param>
        /// <param name="propertyName">The property name</param>
        /// <param name="filterOp">The filter operation</param>
        /// <param name="propertyValue">The property value</param>
        /// <returns>
        /// null if the filter contained the desired clause, else an error message indicating why the
        /// filter doesn't include the desired clause.
        /// </returns>
        public static string TryParseFilterClause<T>(FilterDef filter,
                                                     string propertyName,
                                                     FilterDef.FilterOp filterOp,
                                                     out T propertyValue)
        {
            // The out value stays default(T) on every error path.
            propertyValue = default(T);
            if (!filter.IsClause())
            {
                return "Not a simple property clause";
            }
            if (filter.Operation != filterOp)
            {
                return string.Format("FilterOp {0} doesn't match desired FilterOp {1}", filter.Operation, filterOp);
            }
            if (filter.LHS.Item1 != propertyName)
            {
                return string.Format("Property {0} doesn't match desired property {1}", filter.LHS.Item1, propertyName);
            }
            // The type must match exactly, with no conversion, so an int value does not satisfy a
            // request for long.
            if (!(filter.RHS is T))
            {
                return string.Format("Property {0} value of type {1} doesn't have desired type {2}", propertyName,
                                     filter.RHS.GetType(), typeof(T));
            }
            propertyValue = (T)filter.RHS;
            return null;
        }

        public static FilterDef CreateOrFilter(System.Enum lhs, FilterDef.FilterOp operation, IEnumerable<object> values)
        {
            return CreateOrFilter(lhs.ToString(), operation, values);
        }
        
        /// <summary>
        /// Values are OR-ed left to right, for example [a,b,c] becomes ((lhs op a) or (lhs op b))
        /// or (lhs op c); an empty sequence is rejected.
        /// </summary>
        public static FilterDef CreateOrFilter(string lhs, FilterDef.FilterOp operation, IEnumerable<object> values)
        {
            Contract.IsNotNull(lhs, nameof(lhs));
            Contract.IsNotNull(values, nameof(values));
            var valuesList = values.ToList();
            Contract.IsTrue(valuesList.Count > 0, nameof(values), "Values must have at least one member");
            var orFilter = FilterDef.Create(lhs, operation, valuesList[0]);
            for (int i = 1; i < valuesList.Count; i++)
            {
                orFilter = orFilter.Or(lhs, operation, valuesList[i]);
            }
            return orFilter;
        }
    }
}
