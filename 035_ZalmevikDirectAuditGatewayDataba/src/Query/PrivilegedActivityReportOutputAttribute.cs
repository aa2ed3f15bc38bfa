using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Attribute to identify the class to use as output
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class PrivilegedActivityReportOutputAttribute : Attribute
    {
        /// <summary>
        /// Override constructor
        /// </summary>
        /// <param name="type"></param>
        public PrivilegedActivityReportOutputAttribute(Type type)
        {
            // Stored without validation. Parse relies on this type having a (factory,
            // QueryRun.Output) constructor.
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
