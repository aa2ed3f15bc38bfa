namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    #region System Namespaces

    using System;

    #endregion
    /// <summary>
    /// Describes a Keyword of a PredicateFactory.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class PredicateKeywordAttribute : Attribute
    {
        #region Member Variables

        private string m_keyword;
        private Type m_targetType;

        private string m_keywordDisplay;
        private string m_keywordCriteriaDisplay;
        private string m_keywordDescription;

        private bool m_isVisible;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the PredicateKeyword attribute.
        /// </summary>
        /// <param name="keyword">The keyword used to identify the predicate.</param>
        /// <param name="targetType">The target the predicate is for.</param>
        /// <param name="keywordName">The name of the predicate, for display purposes</param>
        /// <param name="keywordCriteriaName">The criteria of the predicate, for display purposes</param>
        /// <param name="keywordDescription">The description of the predicate, for display purposes</param>
        /// <param name="isVisible">Is the keyword visible</param>
        public PredicateKeywordAttribute(string keyword, Type targetType, string keywordName, string keywordCriteriaName, string keywordDescription, bool isVisible = true)
        {
            this.m_keyword = keyword;
            this.m_targetType = targetType;
            this.m_keywordDisplay = keywordName;
            this.m_keywordCriteriaDisplay = keywordCriteriaName;
            this.m_keywordDescription = keywordDescription;
            this.m_isVisible = isVisible;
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

        /// <summary>
        /// Gets the display name of the keyword.
        /// </summary>
        public string KeywordDisplay
        {
            get { return this.m_keywordDisplay; }
        }

        /// <summary>
        /// Gets the display criteria of the keyword.
        /// </summary>
        public string KeywordCriteriaDisplay
        {
            get { return this.m_keywordCriteriaDisplay; }
        }

        /// <summary>
        /// Gets the display description of the keyword.
        /// </summary>
        public string KeywordDescription
        {
            get { return this.m_keywordDescription; }
        }

        /// <summary>
        /// Is keyword visible
        /// </summary>
        public bool IsVisible
        {
            get { return this.m_isVisible; }
        }

        #endregion
    }
}
