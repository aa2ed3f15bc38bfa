/*
 * Table counterpart of the AuditTrailProduct view with the same four columns, declaring ProductID
 * as its primary key; AuditTrailCategoryCopy.ProductID references this column, so ProductID must
 * stay first with value 0.
 */
using System;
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
    /// Columns in the AuditTrailProductCopy table.
    /// </summary>
    [Table(nameof(AuditTrailProductCopy))]
    [PrimaryConstraint((int) AuditTrailProductCopy.ProductID)]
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
