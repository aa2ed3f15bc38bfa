namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    #region System Namespaces

    using System.Collections.Generic;
    using System.Text;

    #endregion

    /// <summary>
    /// This filter allows you to chain together normal filters in an OR relation.
    /// </summary>
    public class OrFilter : Filter
    {
        /// <summary>
        /// The list is exposed directly through Filters, so callers add and remove children in
        /// place.
        /// </summary>
        private List<Filter> m_filters = new List<Filter>();

        #region Properties

        /// <summary>
        /// The filters contained in this OrFilter.
        /// </summary>
        public List<Filter> Filters
        {
            get { return this.m_filters; }
        }

        #endregion

        /// <summary>
        /// Returns a string containing a where clause representing this filter.
        /// </summary>
        /// <returns>A string containing a where clause representing this filter.</returns>
        public override string GetWhereClause()
        {
            List<string> whereClauses = new List<string>();
            StringBuilder whereBuilder = new StringBuilder();

            foreach (Filter filter in this.m_filters)
            {
                string whereClause = filter.GetWhereClause();
                if (!string.IsNullOrEmpty(whereClause))
                {
                    whereClauses.Add(whereClause);
                }
            }

            if (whereClauses.Count == 1)
            {
                whereBuilder.Append(whereClauses[0]);
            }
            else if (whereClauses.Count > 1)
            {
                int count = whereClauses.Count;
                for (int i = 0; i < count; ++i)
                {
                    whereBuilder.AppendFormat(i == 0 ? "({0})" : " OR ({0})", whereClauses[i]);
                }
            }

            return whereBuilder.ToString();
        }

        #region Cloning

        /// <summary>
        /// Creates a new filter that is the copy of this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public override object Clone()
        {
            OrFilter filter = new OrFilter();

            this.CloneBaseMembersTo(filter);

            return filter;
        }

        /// <summary>
        /// Adds the member variables to a filter.
        /// </summary>
        /// <param name="clone">The filter to add the member variables to.</param>
        protected override void CloneBaseMembersTo(Filter clone)
        {
            // Does a deep copy: each child is cloned, so changes to the copy do not reach the
            // original's children.
            OrFilter filter = (OrFilter)clone;

            foreach (Filter child in this.m_filters)
            {
                filter.m_filters.Add((Filter)child.Clone());
            }
        }

        #endregion
    }
}
