namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Represents the different states that the Reporting Engine service can be in.
    /// </summary>
    public enum ReportingEngineState : byte
    {
        /// <summary>
        /// A problem occurred in determining the state.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Service was stopped.
        /// </summary>
        Stopped = 1,
        /// <summary>
        /// Service is initializing.
        /// </summary>
        Initializing = 2,
        /// <summary>
        /// Service is loading information about its installation.
        /// </summary>
        DeterminingInstallation = 3,
        /// <summary>
        /// Installation has not yet been configured.
        /// </summary>
        InstallationNotConfigured = 4,
        /// <summary>
        /// The reporting is not enabled for the audit store group to which the RE belongs.
        /// </summary>
        /// <remarks>Renamed from ReportingNotEnable</remarks>
        ReportingNotEnabled = 5,
        /// <summary>
        /// A previous or another RE in the audit store group was authorized rather than the current RE.
        /// </summary>
        /// <remarks>Renamed from MachineNotAuthorized</remarks>
        EngineNotAuthorized = 6,
        /// <summary>
        /// Service is running.
        /// </summary>
        Running = 7,

        /// <summary>
        /// Unlike the other members, this has no description. Its value, 8, comes after Running, so
        /// the values do not follow startup order, and any code that compares values by order must
        /// take this into account.
        /// </summary>
        ManagementDatabaseNotConnected = 8
    }
}
