/*
 * Maps a view of event parameter text, linked to AuditTrailEvent.UniqueId rather than to its Id.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Uses a string literal instead of nameof, so renaming this enum leaves the view name
    /// unchanged.
    /// </summary>
    [View("AuditTrailEventParameterValues")]
    public enum AuditTrailEventParameterValues
    {
        [Column(SqlDbType.BigInt, false, false, typeof(AuditTrailEvent), AuditTrailEvent.UniqueId)]
        EventInstanceId,

        [Column(SqlDbType.TinyInt, false)]
        ParameterPosition,

        [Column(SqlDbType.TinyInt, false)]
        SequenceNumber,

        [Column(SqlDbType.NVarChar, 1024, false)]
        TextValue
    }
}
