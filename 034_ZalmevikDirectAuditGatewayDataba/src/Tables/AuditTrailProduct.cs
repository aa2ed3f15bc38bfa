/*
 * Maps the AuditTrailProduct view; its SmallInt ProductID is the target of
 * AuditTrailCategory.ProductID, and both sides use the same type.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [View(nameof(AuditTrailProduct))]
    public enum AuditTrailProduct
    {
        [Column(SqlDbType.SmallInt, false, true)]
        ProductID,

        [Column(SqlDbType.NVarChar, 511)]
        Name,

        [Column(SqlDbType.NVarChar, 511, true)]
        Vendor,

        [Column(SqlDbType.NVarChar, 511, true)]
        Version
    }
}
