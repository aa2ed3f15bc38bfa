using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Provides column list for Argument view.
    /// </summary>
    [View("Argument")]
    public enum Argument
    {
        /// <summary>
        /// Id for this audit trail argument.
        /// </summary>
        [Column(SqlDbType.BigInt, isIdentity: true)]
        Id,

        /// <summary>
        /// Session to which this belongs.
        /// </summary>
        [Column(SqlDbType.UniqueIdentifier, references: typeof(Session), referencedColumn: 5)]
        SessionId,

        /// <summary>
        /// Argument for this trail item.
        /// </summary>
        [Column(SqlDbType.NVarChar, 128)]
        Arg,

        /// <summary>
        /// Order in which the argument should be displayed.
        /// </summary>
        [Column(SqlDbType.Int)]
        Sequence
    }
}
