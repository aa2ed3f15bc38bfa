/*
 * Declares the AuditStoreSite table's three columns, keyed on the pair of AuditStoreId and Name,
 * with AuditStoreId pointing at AuditStore.Id.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(AuditStoreSite))]
    [PrimaryConstraint(nameof(AuditStoreId), nameof(Name))]
    public enum AuditStoreSite
    {
        [Column(SqlDbType.Int, false, false, typeof(AuditStore), AuditStore.Id)]
        AuditStoreId,

        [Column(SqlDbType.NVarChar, 255)]
        Name,

        [Column(SqlDbType.Int)]
        Type
    }
}
