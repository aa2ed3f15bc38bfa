/*
 * Minimal serializable device record: id, state as a plain int, and container.
 */
using System;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class DeviceInfoBasic
    {
        public string DeviceId { get; set; }

        public int State { get; set; }

        public string Container { get; set; }
    }
}
