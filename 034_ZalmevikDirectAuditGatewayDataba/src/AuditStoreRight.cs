using System;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Access rights to an audit Store. These rights can be combined.
    /// </summary>
    [Flags]
    public enum AuditStoreRight
    {
        /// <summary>
        /// Right to change the access control setting of this audit Store.
        /// </summary>
        ChangePermission = 0x00000001,

        /// <summary>
        /// Right to change the name of an audit Store.
        /// </summary>
        ModifyName = 0x00000002,

        /// <summary>
        /// Right to manage an audit Store.
        /// </summary>
        ManageSite = 0x00000004,

        /// <summary>
        /// Right to manage an SQL login for an audit store database.
        /// </summary>
        ManageSQLLogin = 0x00000008,

        /// <summary>
        /// Right to manage a collector for an audit store database.
        /// </summary>
        ManageCollector = 0x00000010,

        /// <summary>
        /// Right to manage an audited machine for an audit store database.
        /// </summary>
        ManageAuditedMachine = 0x00000020,

        /// <summary>
        /// Right to manage an audit store database.
        /// </summary>
        ManageDatabase = 0x00000040,

        /// <summary>
        /// Right to manage tracing for an audit store.
        /// </summary>
        ManageTrace = 0x00000800,
    }
}
