/*
 * Serializable registration request with forest, endpoint and machine identity, a version string,
 * and tenant admin token, user and password. Unlike RegistrationRequestv3, it carries no customer
 * credentials, pod placement or default admin entry.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class RegistrationRequestv4
    {
        public string ForestName
        {
            get;
            set;
        }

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

        public string TenantAdminToken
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

        public string MachineSid
        {
            get;
            set;
        }

        /// <summary>
        /// Plain string that nothing in this class parses or compares.
        /// </summary>
        public string Version
        {
            get;
            set;
        }
    }
}
