using System;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Access rights to an audit trail. These rights can be combined.
    /// </summary>
    [Flags]
    public enum AuditTrailRight
    {
        /// <summary>
        /// Right to read an audit trail.
        /// </summary>
        Read = 0x00000001,

        /// <summary>
        /// Right to update the status of an audit trail.
        /// </summary>
        UpdateStatus = 0x00000002,

        /// <summary>
        /// Right to replay an audit trail.
        /// </summary>
        Replay = 0x00000004,

        /// <summary>
        /// Right to delete an audit trail.
        /// </summary>
        Delete = 0x00000008,
    }
}
