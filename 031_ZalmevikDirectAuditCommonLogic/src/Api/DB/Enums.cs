namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// State of a database as the console sees it.
    /// </summary>
    public enum DatabaseStatus
    {
        Unknown,
        Connected,
        Disconnected,
        LoginFailure,
        NotConfigured,
        Online,
    }

    /// <summary>
    /// State of a collector of an audit store database.
    /// </summary>
    public enum CollectorStatus
    {
        Connected,
        AddressInUse,
        Disconnected,
        Reconnected,
        Retired,
    }

    /// <summary>
    /// Whether a publication in Active Directory matches the installation.
    /// </summary>
    public enum PublicationStatus
    {
        Synchronized,
        NonSynchronized,
    }

    /// <summary>
    /// What a database chosen in the browse dialog turned out to be.
    /// </summary>
    public enum BrowseDatabaseResult
    {
        Unknown,
        Valid,
        Invalid,
        AccessDenied,
        AlreadyExists,
        InvalidDatabaseType,
        AlreadyUsedByAnotherInstallation,
    }

    /// <summary>
    /// What a report query groups its rows by.
    /// </summary>
    public enum TypeOfGroupBy
    {
        User,
        Machine,
        DzRole,
    }

    /// <summary>
    /// Kind of an alert (the Type column of the management database's alert list).
    /// </summary>
    public enum AlertType
    {
        Query,
    }

    /// <summary>
    /// Unit of the alert processing interval.
    /// </summary>
    public enum AlertProcessingIntervalUnitType
    {
        Minutes,
        Hours,
        Days,
    }

    /// <summary>
    /// Unit of the reporting data sync interval, as the management database stores it
    /// (SystemProperty ReportingSyncIntervalUnit, ReportingSyncFrequencySet/Get).
    /// </summary>
    public enum ReportingSyncIntervalUnitType
    {
        Hours,
        Minutes,
    }

    /// <summary>
    /// Half of the day of the reporting data sync start hour.
    /// </summary>
    public enum ReportingSyncScheduleUnitType
    {
        am,
        pm,
    }

    /// <summary>
    /// The type a database reports itself as (DatabaseTypeGet).
    /// </summary>
    public enum DatabaseType
    {
        ManagementDatabase = 0,
        AuditStoreDatabase = 1,
        ReportingDatabase = 2,
    }
}
