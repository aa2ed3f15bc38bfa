using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary> 
    /// Designates this GroupFactory will create/parse a Group derived from C as its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class GroupOutputAttribute : Attribute
    {
        Type m_type;
        public GroupOutputAttribute(Type type)
        {
            m_type = type;
        }

        public Type Type
        {
            get { return m_type; }
        }
    }
}
