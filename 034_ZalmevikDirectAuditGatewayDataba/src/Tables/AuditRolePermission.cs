using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Adapter for the AuditRolePermission table.
    /// </summary>
    [Table("AuditRolePermission")]
    [PrimaryConstraint(new int[] {
        (int)AuditRolePermission.RoleId,
        (int)AuditRolePermission.TrusteeSid
    })]
    public enum AuditRolePermission
    {
        /// <summary>
        /// The unique id of the audit role.
        /// </summary>
        [Column(SqlDbType.Int, references: typeof(AuditRole))]
        RoleId,

        /// <summary>
        /// The user or group assigned to the given audit role.
        /// </summary>
        [Column(SqlDbType.VarBinary, 85)]
        TrusteeSid,

        /// <summary>
        /// The trustee type (User or Group).
        /// </summary>
        [Column(SqlDbType.Int)]
        TrusteeType,

        /// <summary>
        /// The access right of the trustee on the audit role.
        /// </summary>
        [Column(SqlDbType.Int)]
        AccessRight,
    }
}
