using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
	/// Adapter for the AuditStoreAdministrator table.
	/// </summary>
	[Table("AuditStoreAdministrator")]
    [PrimaryConstraint(new int[] {
        (int)AuditStoreAdministrator.AuditStoreId
    })]
    public enum AuditStoreAdministrator
    {
        /// <summary>
        /// 1:n Foreign key relationship to Audit Store.
        /// The related Audit Store.
        /// </summary>
        [Column(SqlDbType.Int, references: typeof(AuditStore))]
        AuditStoreId,

        /// <summary>
        /// The user or group having administration rights for the audit store
        /// </summary>
        [Column(SqlDbType.VarBinary, 85)]
        TrusteeSid
    }
}
