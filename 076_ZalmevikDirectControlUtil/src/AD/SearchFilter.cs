using System;
using System.Text;

namespace Zalmevik.DirectControl.Util.AD
{
    /// <summary>
    /// An LDAP search filter.
    /// </summary>
    public interface ISearchFilter
    {
        string GetFilter();
    }

    /// <summary>
    /// An LDAP filter string built by SearchFilter.
    /// </summary>
    public class Filter : ISearchFilter
    {
        private readonly string m_filter;

        internal Filter(string filter)
        {
            m_filter = filter;
        }

        public string GetFilter()
        {
            return m_filter;
        }

        public override string ToString()
        {
            return m_filter;
        }
    }

    /// <summary>
    /// Builds LDAP search filters (RFC 4515).
    /// </summary>
    public static class SearchFilter
    {
        /// <summary>
        /// (name=value) with each byte written as an escaped \xx pair.
        /// </summary>
        public static Filter EqualityMatch(string name, byte[] value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in value)
            {
                sb.AppendFormat("\\{0:x2}", b);
            }
            return new Filter(String.Format("({0}={1})", name, sb));
        }

        /// <summary>
        /// (|f1 f2 ...)
        /// </summary>
        public static Filter Or(params ISearchFilter[] filters)
        {
            StringBuilder sb = new StringBuilder("(|");
            foreach (ISearchFilter filter in filters)
            {
                sb.Append(filter.GetFilter());
            }
            sb.Append(')');
            return new Filter(sb.ToString());
        }
    }
}
