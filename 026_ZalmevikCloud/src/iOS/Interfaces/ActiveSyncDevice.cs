/*
 * Serializable device record with its container and its allowed and blocked ActiveSync id lists,
 * which start out null.
 */
using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class ActiveSyncDevice
    {
        public string DeviceId { get; set; }

        public string Container { get; set; }

        public List<string> AllowedActiveSyncIds { get; set; }

        public List<string> BlockedActiveSyncIds { get; set; }
    }
}
