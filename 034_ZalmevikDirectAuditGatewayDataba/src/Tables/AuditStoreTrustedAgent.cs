/*
 * Declares a two-column table that pairs AuditStoreId, pointing at AuditStore.Id, with an
 * NVarChar(1024) Id; the primary constraint spans both.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(AuditStoreTrustedAgent))]
    [PrimaryConstraint(nameof(AuditStoreId), nameof(Id))]
    public enum AuditStoreTrustedAgent
    {
        [Column(SqlDbType.Int, false, false, typeof(AuditStore), AuditStore.Id)]
        AuditStoreId,

        [Column(SqlDbType.NVarChar, 1024)]
        Id
    }
}
