using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Base class of predicate factories. It is not thread SAFE.
    /// </summary>
    public abstract class PredicateFactory : ICloneable
    {
        /// <summary>
        /// Target keyword to search from Plugins.
        /// </summary>
        protected string m_targetKeyword;
        /// <summary>
        /// Predicate Keyword
        /// </summary>
        protected string m_keyword;
        /// <summary>
        /// Predicate Keyword Display
        /// </summary>
        protected string m_keywordDisplay;
        /// <summary>
        /// Predicate Keyword Criteria Display
        /// </summary>
        protected string m_keywordCriteriaDisplay;
        /// <summary>
        /// Predicate Keyword Description
        /// </summary>
        protected string m_keywordDescription;
        /// <summary>
        /// Predicate Keyword Visibility
        /// </summary>
        protected bool? m_isVisible;

        /// <summary>
        /// The database column that this prediate applies to
        /// </summary>
        internal abstract System.Enum DbColumn { get; }

        /// <summary>
        /// Clone this predicate factory
        /// </summary>
        /// <returns></returns>
        public abstract object Clone();

        /// <summary>
        /// Target object that predicate filters.  
        /// </summary>
        public string TargetKeyword
        {
            get
            {
                // The first read fills both the keyword and target caches; if the attribute or its
                // target lacks a keyword, the lookup runs again on every read.
                if (m_targetKeyword == null)
                {
                    // Inherited = true on the attribute lets a derived factory pick up the keyword
                    // of its base.
                    PredicateKeywordAttribute keyword = (PredicateKeywordAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute));
                    if (keyword != null)
                    {
                        m_keyword = keyword.Keyword;
                        // The target keyword comes from the TargetKeyAttribute on the attribute's
                        // Target type, not from this factory.
                        TargetKeyAttribute target = (TargetKeyAttribute)Attribute.GetCustomAttribute(keyword.Target, typeof(TargetKeyAttribute));
                        if (target != null)
                        {
                            m_targetKeyword = target.Keyword;
                        }
                    }
                }
                return m_targetKeyword;
            }
        }

        /// <summary>
        /// Keyword by which this criteria will be identified.  This is case sensitive.
        /// </summary>
        public string Keyword
        {
            get
            {
                // A null result is not cached, so a factory without the attribute repeats the
                // reflection lookup each time.
                if (m_keyword == null)
                {
                    PredicateKeywordAttribute keyword = (PredicateKeywordAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute));
                    if (keyword != null)
                    {
                        m_keyword = keyword.Keyword;
                    }
                }
                return m_keyword;
            }
        }

        /// <summary>
        /// User display predicate keyword
        /// </summary>
        public string KeywordDisplay
        {
            get
            {
                if (m_keywordDisplay == null)
                {
                    PredicateKeywordAttribute keyword = (PredicateKeywordAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute));
                    if (keyword != null)
                    {
                        m_keywordDisplay = keyword.KeywordDisplay;
                    }
                }
                return m_keywordDisplay;
            }
        }

        /// <summary>
        /// User display predicate keyword for filter criteria
        /// </summary>
        public string KeywordCriteriaDisplay
        {
            get
            {
                if (m_keywordCriteriaDisplay == null)
                {
                    PredicateKeywordAttribute keyword = (PredicateKeywordAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute));
                    if (keyword != null)
                    {
                        m_keywordCriteriaDisplay = keyword.KeywordCriteriaDisplay;
                    }
                }
                return m_keywordCriteriaDisplay;
            }
        }

        /// <summary>
        /// Predicate Keyword Description
        /// </summary>
        public string KeywordDescription
        {
            get
            {
                if (m_keywordDescription == null)
                {
                    PredicateKeywordAttribute keyword = (PredicateKeywordAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute));
                    if (keyword != null)
                    {
                        m_keywordDescription = keyword.KeywordDescription;
                    }
                }
                return m_keywordDescription;
            }
        }

        /// <summary>
        /// Predicate Keyword Visibility
        /// </summary>
        public bool IsVisible
        {
            get
            {
                // Without a PredicateKeywordAttribute, m_isVisible stays null and the cast below
                // throws InvalidOperationException.
                if (m_isVisible == null)
                {
                    PredicateKeywordAttribute keyword = (PredicateKeywordAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute));
                    if (keyword != null)
                    {
                        m_isVisible = keyword.IsVisible;
                    }
                }
                return (bool) m_isVisible;
            }
        }
                

        /// <summary>
        /// Parse a predicate from supplied Aql input string.
        /// </summary>
        /// <param name="aqlPredicate">Aql formatted predicate</param>
        /// <returns>New Predicate object of supplied Aql predicate.  If error parsing input string,
        /// returns null.</returns>
        public Predicate Parse(string aqlPredicate)
        {
            // Returns null when the PredicateTypeAttribute is missing or the predicate type has no
            // constructor taking exactly this factory's runtime type.
            Predicate predicate = null;
            
            Type typeofthis = this.GetType();
            PredicateTypeAttribute predicateObjectType = Attribute.GetCustomAttribute(typeofthis, typeof(PredicateTypeAttribute)) as PredicateTypeAttribute;
            if (predicateObjectType != null)
            {
                // The lookup matches the exact runtime type of this factory, so a constructor
                // declared for a base factory type is not found; NonPublic allows the internal
                // Predicate constructors.
                ConstructorInfo ctor = predicateObjectType.Type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { this.GetType() }, null);
                if (ctor != null)
                {
                    predicate = ctor.Invoke(new object[] { this }) as Predicate;
                    // if we are unable to create default predicate, an error must have occurred, 
                    // continue to produce error.
                    if (predicate != null)
                    {
                        // Exceptions thrown while parsing the Aql text propagate to the caller;
                        // only a construction failure yields null.
                        predicate.Populate(aqlPredicate);
                    }
                }
            }
            return predicate;
        }
    
        /// <summary>
        /// Override this method only if derived class has additional members for clone.
        /// All Additional members of derived class should be set to clone.
        /// </summary>
        protected virtual void CloneBaseMembersTo(PredicateFactory clone)
        {
        }



    }
}
