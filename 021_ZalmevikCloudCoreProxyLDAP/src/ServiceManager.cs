/*
 * Supplies a fixed service name by overriding the Name property from ServiceManagerBase; nothing
 * else is added.
 */
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Cloud.Core.ProxyLDAP
{
    public class ServiceManager : ServiceManagerBase
    {
        #region Static

        #region Interface : ServiceManagerBase

        // add for Ldap Proxy serivice

        public override string Name
        {
            // Returns a literal, so every call gives the same name.
            get { return "Zalmevik.Cloud.Core.ProxyLDAP"; }
        }

        #endregion Interface : ServiceManagerBase

        #endregion Static
    }
}
