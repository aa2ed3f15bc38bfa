/*
 * Declares a table that mirrors the AuditTrailCategory view member for member, adding a primary
 * constraint on UniqueID and a unique constraint over ProductID with CategoryID.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(AuditTrailCategoryCopy))]
    [PrimaryConstraint(nameof(UniqueID))]
    [UniqueConstraint(nameof(ProductID), nameof(CategoryID))]
    public enum AuditTrailCategoryCopy
    {
        [Column(SqlDbType.Int, false, true)]
        UniqueID,

        /// <summary>
        /// References the copy product table rather than the view, so copied categories point only
        /// at copied products.
        /// </summary>
        [Column(SqlDbType.SmallInt, false, false, typeof(AuditTrailProductCopy), AuditTrailProductCopy.ProductID)]
        ProductID,

        [Column(SqlDbType.SmallInt)]
        CategoryID,

        [Column(SqlDbType.NVarChar, 511)]
        Category
    }
}
