namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Defaults of Unix session values that the database does not hold.
    /// </summary>
    public static class UnixSessionProperty
    {
        /// <summary>
        /// Terminal data of a session without a snapshot: no bytes.
        /// </summary>
        public static readonly byte[] DEFAULT_DATA_TERMINALDATA = new byte[0];
    }
}
