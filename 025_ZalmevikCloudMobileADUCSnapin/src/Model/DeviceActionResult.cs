namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.Model
{
    /// <summary>
    /// The outcome of one device command: which computer, whether its account is enabled, and
    /// the service's message when the command failed.
    /// </summary>
    class DeviceActionResult
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
