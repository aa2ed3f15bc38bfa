/*
 * Maps the AuditTrailCategory view, which is marked View rather than Table and so carries no
 * constraint attributes.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [View(nameof(AuditTrailCategory))]
    public enum AuditTrailCategory
    {
        [Column(SqlDbType.Int, false, true)]
        UniqueID,

        /// <summary>
        /// Points at AuditTrailProduct.ProductID and uses SmallInt to match that column's type.
        /// </summary>
        [Column(SqlDbType.SmallInt, false, false, typeof(AuditTrailProduct), AuditTrailProduct.ProductID)]
        ProductID,

        [Column(SqlDbType.SmallInt)]
        CategoryID,

        [Column(SqlDbType.NVarChar, 511)]
        Category
    }
}
