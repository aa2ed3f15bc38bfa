/*
 * Holds a read-only name/value pair, and a comparer that sorts pairs by name and uses the value
 * only to break ties, e.g. (b,1) before (b,2) before (c,0); both orderings use culture-sensitive
 * string.Compare.
 */
using System.Collections.Generic;

using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.Dravonex.Core
{
    internal class QueryParameter
    {
        public QueryParameter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    internal class QueryParameterComparer : IComparer<QueryParameter>
    {
        public int Compare(QueryParameter x, QueryParameter y)
        {
            if (x.Name == y.Name)
            {
                return string.Compare(x.Value, y.Value);
            }
            else
            {
                return string.Compare(x.Name, y.Name);
            }
        }
    }
}
