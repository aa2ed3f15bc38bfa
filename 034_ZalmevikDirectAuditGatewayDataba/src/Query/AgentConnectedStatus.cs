using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Provides column list for the AgentConnectedStatus table.
    /// </summary>
    [Table("AgentConnectedStatus", true)]
    internal enum AgentConnectedStatus
    {
        /// <summary>
        /// Audit agent SID.
        /// </summary>
        [Column(SqlDbType.VarBinary)]
        AgentSid,

        /// <summary>
        /// Whether the agent is connected.
        /// </summary>
        [Column(SqlDbType.Bit)]
        AgentConnected,
    }
}
