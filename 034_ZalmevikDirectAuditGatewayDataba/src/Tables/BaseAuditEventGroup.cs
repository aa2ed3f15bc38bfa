/*
 * Maps the BaseAuditEventGroup view with ten columns; it references no other enum and, as a view,
 * declares no constraints.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [View(nameof(BaseAuditEventGroup))]
    public enum BaseAuditEventGroup
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,

        [Column(SqlDbType.NVarChar, 256, false)]
        EventGroup,

        [Column(SqlDbType.NVarChar, -1, false)]
        EventGroupDescription,

        /// <summary>
        /// Passes a fourth argument to Column where the neighbouring NVarChar columns pass three.
        /// </summary>
        [Column(SqlDbType.NVarChar, 511, false, false)]
        Category,

        [Column(SqlDbType.Int, false)]
        EventID,

        [Column(SqlDbType.SmallInt, true)]
        Level,

        [Column(SqlDbType.Bit, false)]
        HasRole,

        [Column(SqlDbType.Int)]
        LocaleID,

        [Column(SqlDbType.Bit, false)]
        Visible,

        [Column(SqlDbType.SmallInt, false)]
        AuditEventType
    }
}
