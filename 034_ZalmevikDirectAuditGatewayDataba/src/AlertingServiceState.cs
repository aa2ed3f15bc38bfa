namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Represents the AES service states.
    /// </summary>
    public enum AlertingServiceState : byte
    {
        /// <summary>
        /// A problem occurred in determining the state.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// The service was stopped.
        /// </summary>
        Stopped = 1,
        /// <summary>
        /// AES is initializing.
        /// </summary>
        Initializing = 2,
        /// <summary>
        /// AES is loading information about its installation.
        /// </summary>
        DeterminingInstallation = 3,
        /// <summary>
        /// Installation has not yet been configured.
        /// </summary>
        InstallationNotConfigured = 4,
        /// <summary>
        /// The reporting is not enabled for the audit store group to which the AES belongs.
        /// </summary>
        /// <remarks>Renamed from ReportingNotEnable</remarks>
        ReportingNotEnabled = 5,
        /// <summary>
        /// The AES is not reporting engine in the audit store group to which the AES belongs.
        /// </summary>
        MachineNotAuthorized = 6,
        /// <summary>
        /// The AES is running.
        /// </summary>
        Running = 7,
    }
}
