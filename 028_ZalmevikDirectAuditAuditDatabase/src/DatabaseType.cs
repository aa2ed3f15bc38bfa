namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Database Type enum
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// Defines the legacy Management database used by DirectControl and DirectAudit.
        /// In DirectAudit 4.x, the legacy database serves as a single database for
        /// the entire Hierarchical Structure and Audit Trail.
        /// </summary>
        Management = 0,

        /// <summary>
        /// Defines the Audit database used by DirectAudit.
        /// A DirectAudit database which is used to store audit information. Each 
        /// Audit database can be associated with one or more groups in the audit 
        /// hierarchy.
        /// </summary>
        Audit = 1,
    }
}
