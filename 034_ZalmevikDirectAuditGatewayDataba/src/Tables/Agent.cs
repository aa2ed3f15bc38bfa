using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Provides column list for Agent view.
    /// </summary>
    [View("Agent")]
    public enum Agent
    {
        /// <summary>
        /// Audit agent GUID.
        /// </summary>
        [Column(SqlDbType.VarBinary, 85)]
        AgentSid,

        /// <summary>
        /// Collector GUID.
        /// </summary>
        [Column(SqlDbType.VarBinary, 85)]
        CollectorSid,

        /// <summary>
        /// Audit machine name.
        /// </summary>
        [Column(SqlDbType.NVarChar, 255)]
        AuditMachineName,

        /// <summary>
        /// IP address for the audited agent.
        /// </summary>
        [Column(SqlDbType.NVarChar, 30)]
        IPAddress,

        /// <summary>
        /// The value is used to update the status view.
        /// </summary>
        [Column(SqlDbType.Int)]
        UpdateInterval,

        /// <summary>
        /// Time when the Agent started.
        /// </summary>
        [Column(SqlDbType.DateTime)]
        StartupTime,

        /// <summary>
        /// UTC time when agent last contacted collector.
        /// </summary>
        [Column(SqlDbType.DateTime)]
        LastUpdateTime,

        /// <summary>
        /// The timestamp column for the row.
        /// </summary>
        [Column(SqlDbType.Timestamp)]
        RowVersion,

        /// <summary>
        /// The only column that accepts null, which allows rows that have no version value.
        /// </summary>
        [Column(SqlDbType.NVarChar, 255, allowNull: true)]
        AgentVersion,
    }
}
