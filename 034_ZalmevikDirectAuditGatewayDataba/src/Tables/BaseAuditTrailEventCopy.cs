/*
 * Declares a table that mirrors the BaseAuditTrailEvent view, with a primary constraint on Id and
 * a unique constraint over CategoryID and EventID.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(BaseAuditTrailEventCopy))]
    [PrimaryConstraint(nameof(Id))]
    [UniqueConstraint(nameof(CategoryID), nameof(EventID))]
    public enum BaseAuditTrailEventCopy
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,

        /// <summary>
        /// Points at AuditTrailCategoryCopy.UniqueID, which completes a copy chain from event to
        /// category to product that parallels the views.
        /// </summary>
        [Column(SqlDbType.Int, false, false, typeof(AuditTrailCategoryCopy), AuditTrailCategoryCopy.UniqueID)]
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
