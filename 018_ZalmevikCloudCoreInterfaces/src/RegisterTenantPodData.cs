/*
 * Serializable reply pairing a result code with a pod host name and signed tenant pod data.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class RegisterTenantPodData
    {
        public enum ResultCode
        {
            /// <summary>
            /// Zero is UnknownError, so a new instance reports failure until Code is set.
            /// </summary>
            UnknownError = 0,
            Success = 1,
            UnAuthorized = 2,
        }

        public ResultCode Code
        {
            get;
            set;
        }

        public string PodFqdn
        {
            get;
            set;
        }
        
        public string SignedTenantPodData { get; set; }
    }
}
