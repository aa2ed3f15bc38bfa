/*
 * Defines a health check status and a result struct that pairs the status with a reason and
 * exception text.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Core;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Health check status enumeration.
    /// </summary>
    public enum HealthCheckStatus
    {
        Healthy        = 0,
        Unhealthy      = 1,
        NotApplicable  = 2
    }

    /// <summary>
    /// Health check result.
    /// </summary>
    public struct HealthCheckResult
    {
        public HealthCheckStatus    Status;
        public string               Reason;
        /// <summary>
        /// Holds the exception as text rather than as an Exception object.
        /// </summary>
        public string               Exception;
    }
}
