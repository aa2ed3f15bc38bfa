/*
 * Serializable result holding only the unenroll error code for a profile removal.
 */
using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class RemoveProfileForDeviceResult
    {
        public UnenrollDeviceErrorCode ErrorCode { get; set; }
    }
}
