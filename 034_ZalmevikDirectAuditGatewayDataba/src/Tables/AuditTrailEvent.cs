/*
 * Maps the AuditTrailEvent view, which links through Id to BaseAuditTrailEvent.Id and is itself
 * the target of AuditTrailEventParameterValues through UniqueId.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [View(nameof(AuditTrailEvent))]
    public enum AuditTrailEvent
    {
        [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent), BaseAuditTrailEvent.Id)]
        Id,

        [Column(SqlDbType.DateTime)]
        EventTime,

        [Column(SqlDbType.NVarChar, 255)]
        Machine,

        [Column(SqlDbType.NVarChar, 255, true)]
        Username,

        [Column(SqlDbType.VarBinary, 85, true)]
        UserSid,

        [Column(SqlDbType.UniqueIdentifier, true)]
        SessionID,

        /// <summary>
        /// A length of -1 is the value SqlClient uses for MAX-sized types.
        /// </summary>
        [Column(SqlDbType.NVarChar, -1, true)]
        Parameters,

        [Column(SqlDbType.Decimal, 20, true)]
        ProcessSessionId,

        /// <summary>
        /// UniqueId is enum value 8, the last one declared; reordering the members changes these
        /// implicit values.
        /// </summary>
        [Column(SqlDbType.BigInt, false, true)]
        UniqueId
    }
}
