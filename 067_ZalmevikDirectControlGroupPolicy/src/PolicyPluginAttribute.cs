/*
 * Attribute allowed only on classes that tags a class with a PolicyClass value and an optional id
 * string; both are fixed when the attribute is applied and read back through ClassType and Id.
 */
using System;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PolicyPluginAttribute : System.Attribute
    {
        protected PolicyClass m_class;
        protected string m_id;

        /// <summary>
        /// This overload leaves Id null.
        /// </summary>
        public PolicyPluginAttribute(PolicyClass classType)
        {
            m_class = classType;
        }

        public PolicyPluginAttribute(PolicyClass classType, string id)
        {
            m_class = classType;
            m_id = id;
        }

        public PolicyClass ClassType
        {
            get
            {
                return m_class;
            }
        }

        public string Id
        {
            get
            {
                return m_id;
            }
        }
    }
}
