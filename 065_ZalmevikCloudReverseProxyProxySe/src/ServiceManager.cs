/*
 * Gives the inherited service manager a fixed name; Name is its only override.
 */
namespace Zalmevik.Cloud.ReverseProxy.ProxyService
{
    using Zalmevik.Cloud.Core.ProxyLib;

    public class ServiceManager : ServiceManagerBase
    {
        public override string Name
        {
            get { return "Zalmevik.Cloud.ReverseProxy"; }
        }
    }
}
