/*
 * Table counterpart of the AuditEventStrings view with the same columns, but Id links to
 * BaseAuditTrailEventCopy.ID and is itself the primary key, so each event has at most one row
 * here.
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
    [Table(nameof(AuditEventStringsCopy))]
    [PrimaryConstraint((int) AuditEventStringsCopy.Id)]
    public enum AuditEventStringsCopy
    {
        [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEventCopy), (int)BaseAuditTrailEventCopy.ID)]
        Id,
        [Column(SqlDbType.Int)]
        LocaleID,
        [Column(SqlDbType.NVarChar, 2048)]
        FormatString,
        [Column(SqlDbType.NVarChar, 511, true)]
        ShortDescription
    }
}
