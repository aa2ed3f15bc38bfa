/*
 * Maps the Command view of seven columns; none of them references another enum, and as a view it
 * declares no constraints.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [View(nameof(Command))]
    public enum Command
    {
        [Column(SqlDbType.BigInt)]
        Id,

        [Column(SqlDbType.UniqueIdentifier)]
        SessionId,

        [Column(SqlDbType.NVarChar, 2048)]
        Command,

        [Column(SqlDbType.Int)]
        Sequence,

        [Column(SqlDbType.DateTime)]
        Time,

        /// <summary>
        /// TimeStamp is DateTime here, whereas RawData declares its TimeStamp as BigInt.
        /// </summary>
        [Column(SqlDbType.DateTime)]
        TimeStamp,

        [Column(SqlDbType.Bit)]
        IsSkipped
    }
}
