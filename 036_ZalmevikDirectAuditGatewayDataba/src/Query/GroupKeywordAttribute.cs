/*
 * Attribute that GroupFactory reads from a factory class. It supplies the factory's keyword and a
 * target type, and that target type's TargetKeyAttribute supplies TargetKeyword.
 */
using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary> 
    /// Designates this plugins keyword to be used in Aql generation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class GroupKeywordAttribute : Attribute
    {
        private string m_keyword;
        private Type m_targetType;

        public GroupKeywordAttribute(string keyword, Type targetType)
        {
            m_keyword = keyword;
            // Both values are stored as given. A null targetType makes the reflection lookup in
            // TargetKeyword fail.
            m_targetType = targetType;
        }

        public string Keyword
        {
            get
            {
                return this.m_keyword;
            }
        }

        public System.Type Target
        {
            get
            {
                return this.m_targetType;
            }
        }
    }
}
