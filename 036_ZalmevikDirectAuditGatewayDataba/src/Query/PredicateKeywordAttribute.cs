using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary> 
    /// Designates this types keyword to be used in Aql generation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class PredicateKeywordAttribute : Attribute
    {
        /// <summary>
        /// All values are fixed at construction, so one attribute instance describes its class for
        /// the lifetime of the type.
        /// </summary>
        private string m_keyword;
        private Type m_targetType;
        private string m_keywordDisplay;
        private string m_keywordCriteriaDisplay;
        private string m_keywordDescription;
        private bool m_isVisible;

        /// <summary>
        /// Creates a new Predicate Keyword Attribute.
        /// </summary>
        /// <param name="keyword">Keyword for this predicate</param>
        /// <param name="targetType">Target keyword</param>
        /// <param name="keywordName">Keyword display</param>
        /// <param name="keywordCriteriaName">Keyword criteria display</param>
        /// <param name="keywordDescription">Keyword description</param>
        /// <param name="isVisible">Visible keyword</param>
        public PredicateKeywordAttribute(string keyword, Type targetType, string keywordName, string keywordCriteriaName, string keywordDescription, bool isVisible = true)
        {
            m_keyword = keyword;
            // The target type must carry a TargetKeyAttribute, or the factory's TargetKeyword
            // stays null.
            m_targetType = targetType;
            m_keywordDisplay = keywordName;
            m_keywordCriteriaDisplay = keywordCriteriaName;
            m_keywordDescription = keywordDescription;
            // Defaults to true, so a keyword is visible unless the attribute passes false.
            m_isVisible = isVisible;
        }

        /// <summary>
        /// Keyword that identifies this predicate.
        /// </summary>
        public string Keyword
        {
            get
            {
                return this.m_keyword;
            }
        }

        /// <summary>
        /// Type of target that this predicate filters
        /// </summary>
        public System.Type Target
        {
            get
            {
                return this.m_targetType;
            }
        }

        /// <summary>
        /// User display predicate keyword
        /// </summary>
        public string KeywordDisplay
        {
            get
            {
                return this.m_keywordDisplay;
            }
        }

        /// <summary>
        /// User display predicate keyword for filter criteria
        /// </summary>
        public string KeywordCriteriaDisplay
        {
            get
            {
                return this.m_keywordCriteriaDisplay;
            }
        }

        /// <summary>
        /// Predicate Keyword Description
        /// </summary>
        public string KeywordDescription
        {
            get
            {
                return this.m_keywordDescription;
            }
        }

        /// <summary>
        /// Predicate is visible keyword
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.m_isVisible;
            }
        }
    }
}
