/*
 * Has the same shape as AuditStoreTrustedAgent: AuditStoreId pointing at AuditStore.Id plus an
 * NVarChar(1024) Id, with the primary constraint spanning both columns.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(AuditStoreTrustedCollector))]
    [PrimaryConstraint(nameof(AuditStoreId), nameof(Id))]
    public enum AuditStoreTrustedCollector
    {
        [Column(SqlDbType.Int, false, false, typeof(AuditStore), AuditStore.Id)]
        AuditStoreId,

        [Column(SqlDbType.NVarChar, 1024)]
        Id
    }
}
