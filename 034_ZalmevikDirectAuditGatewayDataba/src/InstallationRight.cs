using System;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Access rights to an installation, no on a per audit store basis. These rights can be combined.
    /// </summary>
    [Flags]
    public enum InstallationRight
    {
        /// <summary>
        /// Right to change the access control setting.
        /// </summary>
        ChangePermission = 0x00000001,

        /// <summary>
        /// Right to change the display name of an installation.
        /// </summary>
        ModifyName = 0x00000002,

        /// <summary>
        /// Right to change management database discovery list.
        /// </summary>
        ManageMangementDatabaseList = 0x00000004,

        /// <summary>
        /// Right to manage an audit database list.
        /// </summary>
        ManageAuditDatabaseList = 0x00000008,

        /// <summary>
        /// Right to change collector settings.
        /// </summary>
        ManageCollector = 0x00000010,

        /// <summary>
        /// Right to manage an audited machine.
        /// </summary>
        ManageAuditedMachine = 0x00000020,

        /// <summary>
        /// Right to manage audit role.
        /// </summary>
        ManageAuditRole = 0x00000040,

        /// <summary>
        /// Right to manage a query.
        /// </summary>
        ManageQuery = 0x00000080,

        /// <summary>
        /// Right to manage publication.
        /// </summary>
        ManagePublication = 0x00000100,

        /// <summary>
        /// Right to manage license settings and information.
        /// </summary>
        ManageLicense = 0x00000200,

        /// <summary>
        /// Right to manage report.
        /// </summary>
        ManageReporting = 0x00000400,

        /// <summary>
        /// Right to manage alerts.
        /// </summary>
        ManageAlerts = 0x00000800,

        /// <summary>
        /// Right to manage pop up session.
        /// </summary>
        ManagePopup = 0x00001000,

        /// <summary>
        /// Right to manage audit option.
        /// </summary>
        ManageAuditOption = 0x00002000,
    }
}
