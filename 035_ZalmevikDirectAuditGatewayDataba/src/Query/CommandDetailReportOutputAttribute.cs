using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Attribute to identify the class to use as output
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class CommandDetailReportOutputAttribute : Attribute
    {
        /// <summary>
        /// Override constructor
        /// </summary>
        /// <param name="type"></param>
        public CommandDetailReportOutputAttribute(Type type)
        {
            // Stored unchecked.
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
