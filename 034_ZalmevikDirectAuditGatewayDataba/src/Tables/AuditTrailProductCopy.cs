/*
 * Declares a table that copies the AuditTrailProduct view's four columns in the same order and
 * adds a primary constraint on ProductID; AuditTrailCategoryCopy points here.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(AuditTrailProductCopy))]
    [PrimaryConstraint(nameof(ProductID))]
    public enum AuditTrailProductCopy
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
