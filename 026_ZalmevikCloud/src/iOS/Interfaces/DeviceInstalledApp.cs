/*
 * Describes one app installed on a device; sizes and times are longs and LastCountPerMonth an int,
 * with no unit fixed by this type.
 */
using System;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class DeviceInstalledApp
    {
        public string Identifier { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public long AppCacheSize { get; set; }

        public long AppCodeSize { get; set; }

        public long AppDataSize { get; set; }

        public long AppTotalSize { get; set; }

        public long LastAppUsage { get; set; }

        public long LastLaunchTime { get; set; }

        public int LastCountPerMonth { get; set; }
    }
}
