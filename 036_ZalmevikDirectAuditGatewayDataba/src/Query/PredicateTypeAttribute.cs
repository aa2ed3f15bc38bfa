using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary> 
    /// Designates this PredicateFactory will create/parse a Predicate derived from C as its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class PredicateTypeAttribute : Attribute
    {
        /// <summary>
        /// Names the Predicate subclass that Parse instantiates through reflection.
        /// </summary>
        Type m_type;
        public PredicateTypeAttribute(Type type)
        {
            m_type = type;
        }

        public Type Type
        {
            get { return m_type; }
        }
    }
}
