namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    using System;


    /// <summary>
    /// This filter allows you to negate any other type of filter.
    /// </summary>
    /// <remarks>
    /// The filter that is negated should only be a Predicate derivative. If any other type of filter is used
    /// as the child for any of the methods below, they will fail. This is by design, since the reason these
    /// methods are needed is because the Predicate derivatives cannot do it, and everything else already
    /// has methods for this.
    /// </remarks>
    public class NotFilter : Filter
    {
        #region Member Variables

        private Filter m_filter;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the filter that is being negated.
        /// </summary>
        /// <value>The filter that is being negated.</value>
        public Filter Filter
        {
            get { return this.m_filter; }
            set { this.m_filter = value; }
        }

        #endregion

        /// <summary>
        /// Returns a string containing a where clause representing this filter.
        /// </summary>
        /// <returns>A string containing a where clause representing this filter.</returns>
        public override string GetWhereClause()
        {
            string whereClause = string.Empty;

            if (this.m_filter != null)
            {
                string whereClause2 = this.m_filter.GetWhereClause();
                if (!string.IsNullOrEmpty(whereClause2))
                {
                    whereClause = string.Format("NOT ({0})", whereClause2);
                }
            }

            return whereClause;
        }

        #region Cloning

        /// <summary>
        /// Creates a new filter that is the copy of this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public override object Clone()
        {
            NotFilter filter = new NotFilter();

            this.CloneBaseMembersTo(filter);

            return filter;
        }

        /// <summary>
        /// Adds the member variables to a filter.
        /// </summary>
        /// <param name="clone">The filter to add the member variables to.</param>
        protected override void CloneBaseMembersTo(Filter clone)
        {
            NotFilter filter = (NotFilter)clone;

            // The child is cloned without a null check, so cloning a NotFilter that has no child
            // throws.
            filter.m_filter = (Filter)this.m_filter.Clone();
        }

        #endregion
    }
}
