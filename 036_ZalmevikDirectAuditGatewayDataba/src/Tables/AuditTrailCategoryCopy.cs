/*
 * Table form of AuditTrailCategory with the same columns, but ProductID links to
 * AuditTrailProductCopy and the table declares keys the view does not: UniqueID as primary key and
 * ProductID with CategoryID as unique, so a CategoryID can repeat only across different products.
 */
using System.Data;
using System.Data.SqlTypes;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.Exceptions;
using Zalmevik.DirectAudit.Common.Localization;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Columns in the AuditTrailCategoryCopy table.
    /// </summary>
    [Table(nameof(AuditTrailCategoryCopy))]
    [UniqueConstraint((int) AuditTrailCategoryCopy.ProductID, (int) AuditTrailCategoryCopy.CategoryID)]
    [PrimaryConstraint((int) AuditTrailCategoryCopy.UniqueID)]
    public enum AuditTrailCategoryCopy
    {
        [Column(SqlDbType.Int, false, true)]
        UniqueID,
        [Column(SqlDbType.SmallInt, false, false, typeof(AuditTrailProductCopy), (int) AuditTrailProductCopy.ProductID)]
        ProductID,
        [Column(SqlDbType.SmallInt)]
        CategoryID,
        [Column(SqlDbType.NVarChar, 511)]
        Category,
    }
}
