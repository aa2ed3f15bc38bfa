using System;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Access rights to management database. These rights can be combined.
    /// </summary>
    [Flags]
    public enum ManagementDatabaseRight
    {
        /// <summary>
        /// Right to change the access control setting of this management database.
        /// </summary>
        ChangePermission = 0x00000001,

        /// <summary>
        /// Right to change the name of an management database.
        /// </summary>
        ModifyName = 0x00000002,

        /// <summary>
        /// Right to manage a management service.
        /// </summary>
        ManageSite = 0x00000004,

        /// <summary>
        /// Right to remove a management database.
        /// </summary>
        RemoveDatabase = 0x00000008,

        /// <summary>
        /// Right to manage an SQL login for a management database.
        /// </summary>
        ManageSQLLogin = 0x00000010,

        /// <summary>
        /// Right to manage tracing for a management database.
        /// </summary>
        ManageTrace = 0x00000800,
    }
}
