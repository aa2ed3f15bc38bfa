using System;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Access rights to a query. These rights can be combined.
    /// </summary>
    [Flags]
    public enum QueryRight
    {
        /// <summary>
        /// Right to change the access control setting of this query.
        /// </summary>
        ChangePermission = 0x00000001,
        
        /// <summary>
        /// Right to read a query.
        /// </summary>
        Read = 0x00000002,

        /// <summary>
        /// Right to delete a query.
        /// </summary>
        Delete = 0x00000004,

        /// <summary>
        /// Right to modify a query.
        /// </summary>
        Modify = 0x00000008,
    }
}
