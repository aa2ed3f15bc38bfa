namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Indicates the type of a session.
    /// </summary>
    public enum SessionType : byte
    {
        // Note: Values should NOT be changed as they are the serialized values in the DB.

        /// <summary>
        /// Session is a UNIX session.
        /// </summary>
        Unix = 2,
        
        /// <summary>
        /// Session is a Windows session.
        /// </summary>
        Windows = 1,
    }
}
