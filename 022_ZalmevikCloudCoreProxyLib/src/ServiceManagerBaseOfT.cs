using System.Collections.Generic;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Abstract base class for service managers. This typed base manages collections of instances
    /// for each service type and provides common starting, stopping and management of those
    /// instances.
    /// </summary>
    /// <typeparam name="TService">Service type for this instance.</typeparam>
    public abstract class ServiceManagerBase<TService> : ServiceManagerBase
        where TService : ICfw2Service
    {
        /// <summary>
        /// This loads, initializes and starts all the services for this host.
        /// </summary>
        public override void Start()
        {
            base.Start();

            // Foreach service instance
            var args = new string[] { };
            lock (m_serviceInstances)
            {
                // The lock is held while every instance starts, so Add and Remove wait until the
                // loop ends. An exception from one instance leaves the later instances unstarted.
                foreach (var svcInstance in m_serviceInstances)
                {
                    svcInstance.Start(args);
                }
            }
        }

        /// <summary>
        /// This stops all loaded services.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            lock (m_serviceInstances)
            {
                foreach (var svcInstance in m_serviceInstances)
                {
                    svcInstance.Stop();
                }
            }
        }

        /// <summary>
        /// Returns the shared list of the current service instances.
        /// </summary>
        public static List<TService> GetServiceInstances()
        {
            // This is the live static list, not a copy, and it is shared by every manager with the
            // same TService. Callers that lock on it share the lock used by Add, Remove, Start and
            // Stop.
            return m_serviceInstances;
        }

        /// <summary>
        /// Add does not start the instance, and the same instance may be added twice.
        /// </summary>
        public void Add(TService instance)
        {
            lock (m_serviceInstances)
            {
                m_serviceInstances.Add(instance);
            }
        }

        /// <summary>
        /// Remove takes out only the first matching entry and returns false when there is none.
        /// </summary>
        public bool Remove(TService instance)
        {
            lock (m_serviceInstances)
            {
                return m_serviceInstances.Remove(instance);
            }
        }

        /// <summary>
        /// Our service instances by type across the entire class.
        /// </summary>
        private static readonly List<TService> m_serviceInstances = new List<TService>();
    }
}
