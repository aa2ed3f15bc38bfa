/*
 * Describes the AgentConnectedStatus table to the SqlClr attributes: AgentSid as VarBinary and
 * AgentConnected as Bit.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;

    [Table("AgentConnectedStatus", true)]
    enum AgentConnectedStatus
    {
        [Column(System.Data.SqlDbType.VarBinary)]
        AgentSid,
        [Column(System.Data.SqlDbType.Bit)]
        AgentConnected
    }
}
