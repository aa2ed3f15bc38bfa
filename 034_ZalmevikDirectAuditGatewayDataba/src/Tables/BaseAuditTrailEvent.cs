/*
 * Maps the BaseAuditTrailEvent view, which sits between events and categories: AuditTrailEvent.Id
 * points at its Id, and its CategoryID points at AuditTrailCategory.UniqueID.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [View(nameof(BaseAuditTrailEvent))]
    public enum BaseAuditTrailEvent
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,

        /// <summary>
        /// Is Int here, matching the Int UniqueID it references rather than the SmallInt CategoryID
        /// column of AuditTrailCategory.
        /// </summary>
        [Column(SqlDbType.Int, false, false, typeof(AuditTrailCategory), AuditTrailCategory.UniqueID)]
        CategoryID,

        [Column(SqlDbType.Int)]
        EventID,

        [Column(SqlDbType.SmallInt)]
        Level,

        [Column(SqlDbType.SmallInt)]
        ParameterCount,

        [Column(SqlDbType.NVarChar, 1024, false)]
        EventName
    }
}
