/*
 * Supplies the SQL Server module's name to ServiceManagerBase; Instance builds a new manager on
 * every call.
 */
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Server.SqlServer
{
    public class ServiceManager : ServiceManagerBase
    {
        #region Overrides of ServiceManagerBase

        public new static ServiceManager Instance()
        {
            return new ServiceManager();
        }

        public override string Name { get { return "Zalmevik.Server.SqlServer"; } }

        #endregion
    }
}
