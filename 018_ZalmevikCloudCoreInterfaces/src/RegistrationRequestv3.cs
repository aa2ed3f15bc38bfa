/*
 * Serializable registration request carrying customer and admin credentials, forest name and uuid,
 * endpoint, machine name and sid, tenant and pod placement, a default admin directory entry, auth
 * data, brand and reservation code. It has no constructor logic, so the reference members start
 * null and EndpointUuid starts as Guid.Empty.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class RegistrationRequestv3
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

        /// <summary>
        /// Unlike ForestGuid in RegistrationData, the forest id here is a string rather than a
        /// Guid, so nothing checks its format.
        /// </summary>
        public string ForestUuid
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

        public string TenantId
        {
            get;
            set;
        }

        public string PodRegion
        {
            get;
            set;
        }

        public string PodName
        {
            get;
            set;
        }

        public string AdminUser
        {
            get;
            set;
        }

        public string AdminPass
        {
            get;
            set;
        }

        public SerializedDirectoryEntry DefaultAdmin
        {
            get;
            set;
        }

        public string AuthData
        {
            get;
            set;
        }

        public string Brand
        {
            get;
            set;
        }

        public string ReservationCode
        {
            get;
            set;
        }

        public string MachineSid
        {
            get;
            set;
        }
    }
}
