namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// The states (RAISERROR state, number 50000) the audit and management databases raise
    /// their own errors with (their ErrorState enums), as the client tells them apart.
    /// </summary>
    public enum DatabaseError : byte
    {
        /// <summary>The database caught an SQL error; its number leads the message text.</summary>
        ExceptionCaught = 2,
        PerformOperation = 3,
        /// <summary>Management database: the audit store's major version is older / newer, minor older.</summary>
        AuditStoreMinorOlderThanAuditServer = 0x77,
        AuditStoreMajorOlderThanAuditServer = 0x78,
        AuditStoreMajorNewerThanAuditServer = 0x79,
        /// <summary>Management database: the client is older / newer than it.</summary>
        AuditServerMinorOlderThanClient = 0x74,
        AuditServerMajorOlderThanClient = 0x75,
        AuditServerMajorNewerThanClient = 0x76,
        /// <summary>Audit database: the client is older / newer than it.</summary>
        AuditStoreMinorOlderThanClient = 122,
        AuditStoreMajorOlderThanClient = 123,
        AuditStoreMajorNewerThanClient = 124,
        /// <summary>Audit database / management database: the owner may not be removed.</summary>
        RemoveDatabaseOwner = 126,
        RemoveDatabaseOwner2 = 0x80,
        /// <summary>Access denied (both databases raise it with the same state).</summary>
        UnathorizedAccess = 127,
        UnathorizedAccess2 = UnathorizedAccess,
    }

    /// <summary>
    /// SQL Server error severities (SqlException.Class) the client acts on.
    /// </summary>
    public enum SqlSeverity : byte
    {
        Insufficient_resources = 17,
    }
}
