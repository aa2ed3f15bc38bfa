using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Adapter for the Audit Role Assignment table.
    /// </summary>
    [Table("AuditRoleAssignment")]
    [PrimaryConstraint(new int[] {
        (int)AuditRoleAssignment.RoleId,
        (int)AuditRoleAssignment.TrusteeSid
    })]
    public enum AuditRoleAssignment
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
        TrusteeType
    }
}
