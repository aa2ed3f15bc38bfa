/*
 * Maps the AuditTrailEventParameterValues view, which holds TextValue entries for an event
 * instance, each placed by a ParameterPosition and a SequenceNumber.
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
    /// Columns in the AuditTrailEventParameterValues table.
    /// </summary>
    [View(nameof(AuditTrailEventParameterValues))]
    public enum AuditTrailEventParameterValues
    {
        /// <summary>
        /// EventInstanceId joins to AuditTrailEvent.UniqueId rather than to its Id column.
        /// </summary>
        [Column(SqlDbType.BigInt, false, false, typeof(AuditTrailEvent), (int) AuditTrailEvent.UniqueId)]
        EventInstanceId,
        /// <summary>
        /// Both position columns are TinyInt, so each is limited to 0 to 255.
        /// </summary>
        [Column(SqlDbType.TinyInt, false)]
        ParameterPosition,
        [Column(SqlDbType.TinyInt, false)]
        SequenceNumber,
        [Column(SqlDbType.NVarChar, 1024, false)]
        TextValue,
    }
}
