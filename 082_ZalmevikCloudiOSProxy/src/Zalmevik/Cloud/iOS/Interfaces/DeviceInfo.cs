namespace Zalmevik.Cloud.iOS.Interfaces
{
    /// <summary>
    /// Device states the cloud reports in DeviceInfoBasic.State (the ADUC snap-in reads the same
    /// codes).
    /// </summary>
    public static class DeviceInfo
    {
        public enum DeviceState
        {
            Unknown = 0,
            Profiling = 1,
            Live = 2,
            GPApplied = 3,
            Terminated = 4,
            Inactive = 5
        }
    }
}
