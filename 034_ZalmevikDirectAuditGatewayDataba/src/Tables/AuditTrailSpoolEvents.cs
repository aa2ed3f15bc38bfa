/*
 * Declares a table whose rows carry product and category as NVarChar(511) text rather than numeric
 * references. These are followed by the EventTime through ProcessSessionId columns, with the same
 * types as in the AuditTrailEvent view.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(AuditTrailSpoolEvents))]
    [PrimaryConstraint(nameof(Id))]
    public enum AuditTrailSpoolEvents
    {
        /// <summary>
        /// Id is enum value 0 and ProcessSessionId is value 10, following declaration order.
        /// </summary>
        [Column(SqlDbType.Int, false, true)]
        Id,

        [Column(SqlDbType.NVarChar, 511)]
        Product,

        [Column(SqlDbType.NVarChar, 511)]
        Category,

        [Column(SqlDbType.Int)]
        EventID,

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

        [Column(SqlDbType.NVarChar, -1, true)]
        Parameters,

        [Column(SqlDbType.Decimal, 20, true)]
        ProcessSessionId
    }
}
