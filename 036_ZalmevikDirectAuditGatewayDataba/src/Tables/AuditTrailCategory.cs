/*
 * Maps the AuditTrailCategory view, giving each category a UniqueID and tying it by ProductID to
 * AuditTrailProduct.ProductID, with a CategoryID and a category name.
 */
using System.Data;
using System.Data.SqlTypes;
using System.Security.Principal;

using Microsoft.Data.Schema.Sql;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.Exceptions;
using Zalmevik.DirectAudit.Common.Localization;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Columns in the AuditTrailCategory table.
    /// </summary>
    [View(nameof(AuditTrailCategory))] 
    public enum AuditTrailCategory
    {
        [Column(SqlDbType.Int, false, true)]
        UniqueID,
        /// <summary>
        /// ProductID is SmallInt to match the SmallInt AuditTrailProduct.ProductID it references.
        /// </summary>
        [Column(SqlDbType.SmallInt, false, false, typeof(AuditTrailProduct), (int) AuditTrailProduct.ProductID)]
        ProductID,
        [Column(SqlDbType.SmallInt)]
        CategoryID,
        [Column(SqlDbType.NVarChar, 511)]
        Category,
    }
}
