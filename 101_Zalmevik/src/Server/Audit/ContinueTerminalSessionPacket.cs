/*
 * Reuses the start-session layout unchanged, so only the ContinueTerminalSession type code in
 * RequestPacket tells the two apart. Its constructor always leaves the cloud user empty.
 */
using System;
namespace Zalmevik.Server.Audit
{
    public class ContinueTerminalSessionPacket : StartTerminalSessionPacket
    {
        public ContinueTerminalSessionPacket()
        {
        }

        public ContinueTerminalSessionPacket(Guid guid, DateTime timestamp, string username, string gecos, string adname, string sid, string ttyname, string remoteip, string remotename, string[] arguments)
            : base(guid, timestamp, username, gecos, adname, sid, ttyname, remoteip, remotename, arguments)
        {
        }
    }
}
