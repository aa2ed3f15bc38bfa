using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Attribute to identify the class to use as output
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class UserActivityReportOutputAttribute : Attribute
    {
        /// <summary>
        /// Override constructor
        /// </summary>
        /// <param name="type"></param>
        public UserActivityReportOutputAttribute(Type type)
        {
            // The type is stored exactly as given. Nothing here checks that it derives from Output
            // or has the constructor Parse looks for.
            m_type = type;
        }

        /// <summary>
        /// Return a type of output object to use
        /// </summary>
        public Type Type
        {
            get { return m_type; }
        }

        Type m_type;
    }
}
