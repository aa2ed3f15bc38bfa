namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    #region System Namespaces

    using System;

    #endregion

    /// <summary>
    /// Describes the GroupType of a GroupFactory.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class GroupOutputAttribute : Attribute
    {
        private Type m_type;

        /// <summary>
        /// Creates a new instance of the GroupOutput attribute.
        /// </summary>
        /// <param name="type">The data type of the child factory.</param>
        public GroupOutputAttribute(Type type)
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
