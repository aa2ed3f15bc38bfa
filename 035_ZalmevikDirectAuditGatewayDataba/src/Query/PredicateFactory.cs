/*
 * Abstract base for factories that build AQL predicates, reading its keyword, target keyword,
 * display strings and visibility from attributes on the concrete factory type and caching each in
 * the protected fields on first read. Parse reads a PredicateTypeAttribute from the same type to
 * find the predicate class, constructs it with this factory as its only argument, then lets the
 * new predicate populate itself from the AQL text. Subclasses supply the database column and
 * cloning.
 */
using System;
using System.Reflection;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Represents a factory that creates predicates.
    /// </summary>
    public abstract class PredicateFactory : ICloneable
    {
        // Attribute cached values.
        protected string m_targetKeyword;
        /// <summary>
        /// Filled either by Keyword or as a side effect of the first TargetKeyword read.
        /// </summary>
        protected string m_keyword;
        protected string m_keywordDisplay;
        protected string m_keywordCriteriaDisplay;
        protected string m_keywordDescription;
        /// <summary>
        /// Nullable so that "not read yet" can be told apart from a cached false.
        /// </summary>
        protected bool? m_isVisible;

        internal abstract Enum DbColumn
        {
            get;
        }

        public string TargetKeyword
        {
            get
            {
                if (m_targetKeyword == null)
                {
                    // Two attributes are resolved: the PredicateKeywordAttribute on this factory,
                    // then the TargetKeyAttribute on the Type that attribute names as its target.
                    // If either is absent, the field stays null and the reflection runs again on
                    // the next call.
                    PredicateKeywordAttribute atribute = (PredicateKeywordAttribute)(Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute)));
                    if (atribute != null)
                    {
                        m_keyword = atribute.Keyword;
                        TargetKeyAttribute targetAttribute = (TargetKeyAttribute)(Attribute.GetCustomAttribute(atribute.Target, typeof(TargetKeyAttribute)));
                        if (targetAttribute != null)
                        {
                            m_targetKeyword = targetAttribute.Keyword;
                        }
                    }
                }
                return m_targetKeyword;
            }
        }

        public string Keyword
        {
            get
            {
                if (m_keyword == null)
                {
                    // Same lazy pattern as the other keyword properties: a null result is never
                    // cached, so a factory without the attribute repeats the lookup each time and
                    // keeps returning null.
                    PredicateKeywordAttribute atribute = (PredicateKeywordAttribute)(Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute)));
                    if (atribute != null)
                    {
                        m_keyword = atribute.Keyword;
                    }
                }
                return m_keyword;
            }
        }
        public string KeywordDisplay
        {
            get
            {
                if (m_keywordDisplay == null)
                {
                    PredicateKeywordAttribute atribute = (PredicateKeywordAttribute)(Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute)));
                    if (atribute != null)
                    {
                        m_keywordDisplay = atribute.KeywordDisplay;
                    }
                }
                return m_keywordDisplay;
            }
        }
        public string KeywordCriteriaDisplay
        {
            get
            {
                if (m_keywordCriteriaDisplay == null)
                {
                    PredicateKeywordAttribute atribute = (PredicateKeywordAttribute)(Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute)));
                    if (atribute != null)
                    {
                        m_keywordCriteriaDisplay = atribute.KeywordCriteriaDisplay;
                    }
                }
                return m_keywordCriteriaDisplay;
            }
        }
        public string KeywordDescription
        {
            get
            {
                if (m_keywordDescription == null)
                {
                    PredicateKeywordAttribute atribute = (PredicateKeywordAttribute)(Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute)));
                    if (atribute != null)
                    {
                        m_keywordDescription = atribute.KeywordDescription;
                    }
                }
                return m_keywordDescription;
            }
        }
        public bool IsVisible
        {
            get
            {
                if (m_isVisible == null)
                {
                    PredicateKeywordAttribute atribute = (PredicateKeywordAttribute)(Attribute.GetCustomAttribute(this.GetType(), typeof(PredicateKeywordAttribute)));
                    if (atribute != null)
                    {
                        m_isVisible = atribute.IsVisible;
                    }
                }
                // If the attribute is missing, m_isVisible is still null here and the cast throws
                // InvalidOperationException instead of returning a default.
                return (bool)m_isVisible;
            }
        }

        public Predicate Parse(string aqlPredicate)
        {
            Predicate result = null;
            Type thisType = this.GetType();
            PredicateTypeAttribute factoryAttribute = Attribute.GetCustomAttribute(thisType, typeof(PredicateTypeAttribute)) as PredicateTypeAttribute;
            if (factoryAttribute != null)
            {
                // Non-public constructors are included because Predicate's own constructor is
                // internal; the lookup asks for one parameter typed as this factory's runtime
                // type.
                ConstructorInfo ctor = factoryAttribute.Type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { this.GetType() }, null);
                if (ctor != null)
                {
                    // The as cast yields null for a type that is not a Predicate, so Parse returns
                    // null, as it does when the attribute or a matching constructor is absent.
                    result = ctor.Invoke(new object[] { this }) as Predicate;
                    if (result != null)
                    {
                        // Parsing the AQL text is left to the predicate; anything Populate throws
                        // reaches the caller of Parse.
                        result.Populate(aqlPredicate);
                    }
                }
            }
            return result;
        }

        public abstract object Clone();

        /// <summary>
        /// The default copies nothing; a clone that is not given the cached fields re-reads them
        /// from attributes on first use.
        /// </summary>
        protected virtual void CloneBaseMembersTo(PredicateFactory clone)
        {
        }
    }
}
