using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zalmevik.Cloud.Core.ADProxy
{
    public class ServiceManagerHelper
    {
        static private PluginFactory<IServiceManager> m_proxyServices = new PluginFactory<IServiceManager>();
        private static readonly ILog m_logger = LogManager.GetLogger("ServiceManagerHelper");

        /// <summary>
        /// Get the set of enabled interfaces in all enabled services and plugins
        /// </summary>
        public static ICollection<string> GetRpcInterfaces()
        {
            // The final HashSet of interfaces to served, consult plugins first
            HashSet<string> interfaces = new HashSet<string>();
            // Interfaces are grouped by assembly so a service can remove its own from its
            // assembly's set below.
            Dictionary<Assembly, HashSet<string>> plugin_interfaces = new Dictionary<Assembly, HashSet<string>>();

            // Load the interfaces from plugins, and add them into the final HashSet
            var plugins = new PluginFactory<IRpcController>();
            foreach (var plugin in plugins.Types)
            {
                if (!plugin_interfaces.ContainsKey(plugin.Assembly))
                {
                    plugin_interfaces[plugin.Assembly] = new HashSet<string>();
                }

                HashSet<string> curr_interfaces = plugin_interfaces[plugin.Assembly];

                // Add the interfaces that derive from IRpcController
                foreach (var iface in plugin.GetInterfaces())
                {
                    // The IRpcController marker itself is excluded; every other interface a plugin
                    // type implements is treated as exposed.
                    if (iface.Name != "IRpcController" && !curr_interfaces.Contains(iface.FullName))
                    {
                        curr_interfaces.Add(iface.FullName);
                        m_logger.DebugFormat("Adding exposed plugin interface: {0} from {1}", 
                            iface.FullName, plugin.Assembly.FullName);
                    }
                }
            }

            // Determine the interfaces that have been exposed by services
            foreach (var svc in m_proxyServices.CachedInstances)
            {
                Assembly assembly = svc.GetType().Assembly;
                // A service whose assembly defines no plugin types contributes nothing, even when
                // it is enabled.
                if (!plugin_interfaces.ContainsKey(assembly))
                {
                    m_logger.DebugFormat("Skipping service {0} as there are no interfaces " +
                        "defined in assembly {1}", svc.Name, assembly.FullName);
                    continue;
                }

                // A service with null RpcInterfaces leaves every interface in its assembly exposed
                // no matter whether it is enabled.
                if (svc.RpcInterfaces != null)
                {
                        // Get the unique RPC interfaces added up (the service may not cover the whole assembly)
                    plugin_interfaces[assembly].ExceptWith(svc.RpcInterfaces);

                    if (svc.IsEnabled)
                    {
                        m_logger.DebugFormat("Assembly {0}, service {1} is enabled with rpcInterfaces {2}", 
                            assembly, svc.Name, string.Join(",", svc.RpcInterfaces));
                        interfaces.UnionWith(svc.RpcInterfaces);
                    }
                    else
                    {
                        m_logger.DebugFormat("Assembly {0}, service {1} is disabled with rpcInterfaces {2}", 
                            assembly, svc.Name, string.Join(",", svc.RpcInterfaces));
                    }
                }
            }

            // The remainder consists of the unique interfaces in plugins
            foreach (var plugin_interface in plugin_interfaces)
            {
                m_logger.DebugFormat("Assembly {0} with rpcInterfaces {1}", 
                    plugin_interface.Key, plugin_interface.Value.Any()? string.Join(",", plugin_interface.Value):"<none>");
                // Interfaces no service claims are always served, for example plugin interfaces
                // {A, B} with an enabled service claiming A yield A from the service and B from
                // the remainder.
                interfaces.UnionWith(plugin_interface.Value);
            }

            // Return the final list
            return interfaces;
        }

        /// <summary>
        /// Get the set of eanbled features in all enabled services
        /// </summary>
        public static ICollection<string> GetFeatures()
        {
            HashSet<string> features = new HashSet<string>();
            foreach (var svc in m_proxyServices.CachedInstances)
            {
                if (svc.IsEnabled) {
                    IEnumerable<string> svcFeatures = svc.GetFeatures();
                    // A service returning null features is treated as having none.
                    foreach (var f in svcFeatures ?? Enumerable.Empty<string>())
                    {
                        features.Add(f);
                    }
                }
            }
            return features;
        }

        /// <summary>
        /// Start the service - Called by the settings RPC handler to manage service state
        /// </summary>
        public static void StartService(string serviceName) {
            IServiceManager svc = FindService(serviceName);
            if (svc != null) {
                svc.Start();
            } else {
                // Unknown names throw rather than no-op so the settings RPC caller learns the name
                // was wrong.
                throw new System.ArgumentException("Service " + serviceName + " not found", "serviceName");
            }
        }

        /// <summary>
        /// Stop the service - Called by the setings RPC handler
        /// </summary>
        public static void StopService(string serviceName) {
            IServiceManager svc = FindService(serviceName);
            if (svc != null) {
                svc.Stop();
            } else {
                throw new System.ArgumentException("Service " + serviceName + " not found", "serviceName");
            }
        }

        private static IServiceManager FindService(string serviceName) {
            // Names are matched exactly, and the first match wins if two services share a name.
            return m_proxyServices.CachedInstances.Where(s => s.Name == serviceName).FirstOrDefault();
        }
    }
}
