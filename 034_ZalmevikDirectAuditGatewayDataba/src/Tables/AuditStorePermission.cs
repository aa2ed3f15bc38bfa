/*
 * Declares the AuditStorePermission table's columns as enum members. The primary constraint lists
 * AuditStoreId and TrusteeSid together, and AuditStoreId points at AuditStore.Id.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(AuditStorePermission))]
    [PrimaryConstraint(nameof(AuditStoreId), nameof(TrusteeSid))]
    public enum AuditStorePermission
    {
        [Column(SqlDbType.Int, false, false, typeof(AuditStore), AuditStore.Id)]
        AuditStoreId,

        [Column(SqlDbType.VarBinary, 85)]
        TrusteeSid,

        [Column(SqlDbType.Int)]
        TrusteeType,

        [Column(SqlDbType.Int)]
        AccessRight
    }
}
