/*
 * Maps the AuditTrailProduct view: ProductID, a SmallInt that AuditTrailCategory.ProductID
 * references, plus a product name, vendor and version.
 */
using System;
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
    /// Columns in the AuditTrailProduct table.
    /// </summary>
    [View(nameof(AuditTrailProduct))]
    public enum AuditTrailProduct
    {
        /// <summary>
        /// SmallInt limits product IDs to the range -32768 to 32767.
        /// </summary>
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
