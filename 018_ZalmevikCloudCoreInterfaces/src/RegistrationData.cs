/*
 * Three serializable registration data shapes with no behavior of their own and no link between
 * them. RegistrationData carries customer credentials, forest name and guid, proxy id, endpoint,
 * machine name and a default admin entry. RegistrationDataV2 has no credentials or proxy id but
 * carries signed tenant pod data. RegistrationDataV4 carries tenant admin user and password
 * alongside that signed data.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class RegistrationData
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

        /// <summary>
        /// Guid is a value type, so if it is never set it reads as Guid.Empty rather than null.
        /// </summary>
        public Guid ForestGuid
        {
            get;
            set;
        }

        public string ForestName
        {
            get;
            set;
        }

        public string ProxyId
        {
            get;
            set;
        }

        public Guid EndpointUuid
        {
            get;
            set;
        }

        public string MachineName
        {
            get;
            set;
        }

        public SerializedDirectoryEntry DefaultAdmin
        {
            get;
            set;
        }

        public RegistrationData()
        {
            // A string property already starts as null, so this assignment leaves the initial
            // state unchanged.
            ProxyId = null;
        }
    }

    [Serializable]
    public class RegistrationDataV2
    {
        public Guid ForestGuid
        {
            get;
            set;
        }

        public Guid EndpointUuid
        {
            get;
            set;
        }

        public string MachineName
        {
            get;
            set;
        }

        public SerializedDirectoryEntry DefaultAdmin
        {
            get;
            set;
        }

        public string SignedTenantPodData
        {
            get;
            set;
        }
    }
    
    [Serializable]
    public class RegistrationDataV4
    {
        public Guid ForestGuid
        {
            get;
            set;
        }

        public Guid EndpointUuid
        {
            get;
            set;
        }

        public string MachineName
        {
            get;
            set;
        }

        public string TenantAdminUser
        {
            get;
            set;
        }

        public string TenantAdminPass
        {
            get;
            set;
        }

        public string SignedTenantPodData
        {
            get;
            set;
        }
    }
}
