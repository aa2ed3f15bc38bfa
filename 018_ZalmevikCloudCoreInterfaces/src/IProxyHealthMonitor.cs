using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// An interface for recording metrics regarding the performance of a connector.
    /// </summary>
    public interface IProxyHealthMonitor : IDisposable, IEquatable<IProxyHealthMonitor>
    {
        /// <summary>
        /// This sets the proxy uuid.
        /// 
        /// Until this value is set the metric will not be stored.
        /// </summary>
        string ProxyUuid
        {
            // This is write-only; no metric is stored until it has been set.
            set;
        }

        /// <summary>
        /// The health metric
        /// </summary>
        int HealthMetric
        {
            // This is read-only; the Add and Increment calls change it.
            get;
        }

        /// <summary>
        /// Returns the zero based instance number of this monitor for a
        /// given proxyUuid across all app domains.  The first instance has 
        /// zero as the instance number.
        /// </summary>
        int InstanceNumber
        {
            // Numbering starts at 0 and is shared across app domains for the same proxyUuid.
            get;
        }

        /// <summary>
        /// Adds an integer value to the defined metric.
        /// </summary>
        /// <param name="x">Integer to add.</param>
        void Add(int x);

        /// <summary>
        /// Adds a TimeSpan to the duration/total metric.
        /// </summary>
        /// <param name="x"></param>
        void Add(TimeSpan x);

        /// <summary>
        /// Adds an increment to the defined metric.
        /// </summary>
        void Increment();
    }
}
