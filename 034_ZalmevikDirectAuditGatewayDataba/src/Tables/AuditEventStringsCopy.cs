using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Provides column list for the AuditEventStringsCopy table.
    /// </summary>
    [Table("AuditEventStringsCopy")]
    [PrimaryConstraint(new int[] {
        (int)AuditEventStringsCopy.Id
    })]
    public enum AuditEventStringsCopy
    {
        /// <summary>
        /// AuditTrailEvent Foreign Key field
        /// </summary>
        [Column(SqlDbType.BigInt, references: typeof(BaseAuditTrailEventCopy))]
        Id,

        /// <summary>
        /// Locale ID
        /// </summary>
        [Column(SqlDbType.Int)]
        LocaleID,

        /// <summary>
        /// Format string
        /// </summary>
        [Column(SqlDbType.NVarChar, 2048)]
        FormatString,

        /// <summary>
        /// Short description of audit trail event
        /// </summary>
        [Column(SqlDbType.NVarChar, 511, allowNull: true)]
        ShortDescription,
    }
}
