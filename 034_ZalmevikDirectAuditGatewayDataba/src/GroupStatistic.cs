using System.Data;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Statistic columns of Group columns
    /// </summary>
    public enum GroupStatistic
    {
        /// <summary>
        /// The total sessions
        /// </summary>
        [Column(SqlDbType.Int, true)]
        TotalSessions,
        /// <summary>
        /// The total users
        /// </summary>
        [Column(SqlDbType.Int, true)]
        TotalUsers,
        /// <summary>
        /// The total machines
        /// </summary>
        [Column(SqlDbType.Int, true)]
        TotalMachines,

        /// <summary>
        /// Total logon time
        /// </summary>
        [Column(SqlDbType.BigInt, true)]
        TotalLogonTime,

        /// <summary>
        /// Count Total Audit Stores
        /// </summary>
        TotalAuditStores
    }
}
