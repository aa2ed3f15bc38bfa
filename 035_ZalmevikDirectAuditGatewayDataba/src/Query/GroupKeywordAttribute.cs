namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    #region System Namespaces

    using System;

    #endregion

    /// <summary>
    /// Describes a group keyword of a PredicateFactory.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class GroupKeywordAttribute : Attribute
    {
        #region Member Variables

        private string m_keyword;
        private Type m_targetType;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the GroupKeyword attribute.
        /// </summary>
        /// <param name="keyword">The keyword used to identify the predicate.</param>
        /// <param name="targetType">The target the predicate is for.</param>
        public GroupKeywordAttribute(string keyword, Type targetType)
        {
            this.m_keyword = keyword;
            this.m_targetType = targetType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the keyword associated with this attribute.
        /// </summary>
        public string Keyword
        {
            get { return this.m_keyword; }
        }

        /// <summary>
        /// Gets the target this attribute is applied to.
        /// </summary>
        public Type Target
        {
            get { return this.m_targetType; }
        }

        #endregion
    }
}
