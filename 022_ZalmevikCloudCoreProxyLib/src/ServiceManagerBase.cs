/*
 * Base class for service managers. The enabled state is persisted in settings under a key built
 * from the subclass's Name, and Start and Stop only flip that stored flag. The set of RPC
 * interface names is computed once, lazily, from the subclass's assembly.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Rpc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public abstract class ServiceManagerBase : IServiceManager
    {
        private Lazy<ICollection<string>> m_rpcInterfaces;

        public abstract string Name { get; }

        /// <summary>
        /// Defaults to true when no setting has been stored for this Name.
        /// </summary>
        public virtual bool IsEnabled
        {
            get
            {
                return GetServiceState();
            }
        }

        public virtual void Start()
        {
            SaveServiceState(true);
        }

        public virtual void Stop()
        {
            SaveServiceState(false);
        }

        public virtual ICollection<string> GetFeatures()
        {
            return null;
        }

        public ServiceManagerBase()
        {
            // GetType() returns the concrete subclass, so its assembly is the one scanned; Lazy
            // runs the scan at most once, on the first read of RpcInterfaces.
            m_rpcInterfaces = new Lazy<ICollection<string>>(() =>
            {
                List<Assembly> assemblies = new List<Assembly>
                {
                    this.GetType().Assembly
                };

                PluginFactory<IRpcController> pluginFactory = new PluginFactory<IRpcController>(assemblies);
                HashSet<string> resultSet = new HashSet<string>();
                foreach (var type in pluginFactory.Types)
                {
                    foreach (var rpcInterface in type.GetInterfaces())
                    {
                        // Keeps the full name of every interface that each controller type
                        // implements, except one named IRpcController; the set removes duplicates,
                        // so two controllers implementing the same interface yield one entry.
                        if (rpcInterface.Name != "IRpcController" && !resultSet.Contains(rpcInterface.FullName))
                        {
                            resultSet.Add(rpcInterface.FullName);
                        }
                    }
                }
                return resultSet;
            });
        }

        /// <summary>
        /// Get the RPC Interfaces of this proxy service
        /// </summary>
        /// <returns>The RPC interfaces.</returns>
        virtual public ICollection<string> RpcInterfaces
        {
            get {  return m_rpcInterfaces.Value; }
        }

        private bool GetServiceState()
        {
            // Changing a subclass's Name changes this key, so the previously stored state is no
            // longer found.
            return Settings.GetBool("ServiceState_" + Name, true);
        }

        private void SaveServiceState(bool isEnabled)
        {
            Settings.SetBool("ServiceState_" + Name, isEnabled);
        }
    }
}
