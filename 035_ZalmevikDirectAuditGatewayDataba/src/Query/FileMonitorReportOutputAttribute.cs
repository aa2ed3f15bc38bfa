using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Attribute to identify the class to use as output
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class FileMonitorReportOutputAttribute : Attribute
    {
        /// <summary>
        /// Override constructor
        /// </summary>
        /// <param name="type"></param>
        public FileMonitorReportOutputAttribute(Type type)
        {
            // Saved without validation.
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
