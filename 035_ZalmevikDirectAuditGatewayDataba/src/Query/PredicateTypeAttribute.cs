namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    #region System Namespaces

    using System;

    #endregion

    /// <summary>
    /// Describes the data type of a Predicate.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class PredicateTypeAttribute : Attribute
    {
        private Type m_type;

        /// <summary>
        /// Creates a new instance of the PredicateType attribute.
        /// </summary>
        /// <param name="type">The data type of the child factory.</param>
        public PredicateTypeAttribute(Type type)
        {
            this.m_type = type;
        }

        /// <summary>
        /// Gets the data type of the factory.
        /// </summary>
        public Type Type
        {
            get { return this.m_type; }
        }
    }
}
