/*
 * Serializable request naming customer credentials, forest, tenant and pod. Its fields match parts
 * of SignedTenantPodData by name, but nothing here links or converts between the two.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class TenantPodDataRequest
    {
        public string CustomerUsername
        {
            get;
            set;
        }

        public string CustomerPassword
        {
            get;
            set;
        }

        public string ForestName
        {
            get;
            set;
        }

        public string TenantId
        {
            get;
            set;
        }

        public string PodName
        {
            get;
            set;
        }
    }
}
