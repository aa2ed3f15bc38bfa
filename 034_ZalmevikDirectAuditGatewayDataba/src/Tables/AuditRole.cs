using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
	/// Adapter for the Audit Role table.
	/// </summary>
	[Table("AuditRole")]
    [PrimaryConstraint(new int[] {
        (int)AuditRole.Id
    })]
    public enum AuditRole
    {
        /// <summary>
        /// Unique identifier for an audit role.
        /// </summary>
        [Column(SqlDbType.Int, isIdentity: true)]
        Id,

        /// <summary>
        /// Set by user to identify audit role.
        /// </summary>
        [Column(SqlDbType.NVarChar, 128)]
        Name,

        /// <summary>
        /// Optional detailed description of the audit role's use.
        /// </summary>
        [Column(type: SqlDbType.NVarChar, size: 255, allowNull: true)]
        Description,

        /// <summary>
        /// XML definition of the search scope of an audit role.
        /// The definition is for specific audit store.
        /// </summary>
        [Column(SqlDbType.NVarChar, -1)]
        Definition,

        /// <summary>
        /// Access rights of the audit role.
        /// The access right is for specific audit store.
        /// </summary>
        [Column(SqlDbType.Int)]
        AccessRight,

        /// <summary>
        /// Indication of a predefined audit role.
        /// </summary>
        [Column(SqlDbType.Bit)]
        IsPredefined,

        /// <summary>
        /// The audit role is a view of its parent
        /// </summary>
        [Column(SqlDbType.Int)]
        ParentAuditRoleId,
    }
}
