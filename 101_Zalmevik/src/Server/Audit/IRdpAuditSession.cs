using Zalmevik.Server.Common.RDP;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// An RDP jump session being recorded: it watches the session's surface like any other
    /// surface listener.
    /// </summary>
    public interface IRdpAuditSession : IRdpSurfaceListener
    {
    }
}
