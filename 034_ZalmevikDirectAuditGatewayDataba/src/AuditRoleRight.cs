using System;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Access rights to an audit role. These rights can be combined.
    /// </summary>
    [Flags]
    public enum AuditRoleRight
    {
        /// <summary>
        /// Right to change the appliance access control setting of this audit role.
        /// </summary>
        ChangePermission = 0x00000001,

        /// <summary>
        /// Right to change the membership of this audit role.
        /// </summary>
        ChangeMembership = 0x00000002,

        /// <summary>
        /// Right to change the definition of this audit role.
        /// </summary>
        ChangeDefinition = 0x00000004,
    }
}
