/*
 * Sealed serializable record of customer, pod, forest and tenant fields. All are strings,
 * including UtcExpiryTime, so nothing here parses or checks that time.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public sealed class SignedTenantPodData
    {
        public string CustomerUserName;

        public string CustomerPassword;

        public string PodName;

        public string PodFqdn;

        public string ForestName;

        public string TenantId;

        public string TenantAlias;

        public string ReplaceDomain;
        
        public string UtcExpiryTime;
    }
}
