using System;
using System.Collections.Concurrent;
using System.Text;
using log4net;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Vegas.Client;
using Zalmevik.Garratia.Vegas.Common;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// One SSH jump session recorded to DirectAudit as a terminal session: a channel to the
    /// installation's collector (the "dad" module, spooled by the broker while no collector is
    /// reachable) carries the session start, the terminal's input and output, its window size
    /// changes and the end, as the collector's terminal packets.
    /// </summary>
    public class DASshAuditSession : ISshAuditSession
    {
        private static readonly ILog s_logger = LogManager.GetLogger("DASshAuditSession");
        private static readonly ConcurrentDictionary<Guid, DASshAuditSession> s_sessions = new ConcurrentDictionary<Guid, DASshAuditSession>();

        private readonly Broker m_broker;
        private readonly string m_installationName;
        private AsyncChannel m_channel;

        public DASshAuditSession(Broker broker, string installationName, AuditSessionInfo auditSessionInfo)
        {
            m_broker = broker;
            m_installationName = installationName;
            AuditSessionInfo = auditSessionInfo;
        }

        public AuditSessionInfo AuditSessionInfo { get; }

        public string SessionId => AuditSessionInfo.SessionGuid.ToString();

        /// <summary>
        /// Opens the session's channel and sends its start (the target account, the user who jumped
        /// and from where, the banner as its argument) and its window size.
        /// </summary>
        public void Start(string daBanner)
        {
            var info = AuditSessionInfo;
            var metadata = new MemoryWriter(true);
            metadata.Put((byte)1);
            metadata.Put(info.SessionGuid);
            metadata.Put(m_installationName ?? string.Empty);
            m_channel = m_broker.OpenAsyncChannel(DAAuditor.DadModuleGuid, info.SessionGuid, metadata.ToArray());
            s_sessions[info.SessionGuid] = this;
            s_logger.DebugFormat("Recording ssh session {0}", info);

            Send(new StartTerminalSessionPacket(info.SessionGuid, DateTime.UtcNow, info.TargetUserName, info.DisplayName, info.UserName, info.UserSid,
                "ssh", info.ClientIp, info.ClientHostname, new[] { info.TargetHostname, daBanner ?? string.Empty }, info.DisplayName));
            Resize(info.Width, info.Height);
        }

        public void RecordInput(string input)
        {
            Send(new TerminalDataPacket(AuditSessionInfo.SessionGuid, DateTime.UtcNow, (byte)TerminalDataPacket.StreamType.StandardIn, Encoding.UTF8.GetBytes(input)));
        }

        public void RecordOutput(string output)
        {
            Send(new TerminalDataPacket(AuditSessionInfo.SessionGuid, DateTime.UtcNow, (byte)TerminalDataPacket.StreamType.StandardOut, Encoding.UTF8.GetBytes(output)));
        }

        public void Resize(int width, int height)
        {
            Send(new WindowSizePacket(AuditSessionInfo.SessionGuid, DateTime.UtcNow, width, height, 0, 0));
        }

        public void CloseSession()
        {
            DASshAuditSession removed;
            if (!s_sessions.TryRemove(AuditSessionInfo.SessionGuid, out removed))
                return;
            Send(new EndTerminalSessionPacket(AuditSessionInfo.SessionGuid, DateTime.UtcNow));
            m_channel.Close();
            s_logger.DebugFormat("Ssh session {0} recorded", AuditSessionInfo.SessionGuid);
        }

        private void Send(Packet packet)
        {
            if (m_channel == null)
                return;
            var writer = m_channel.StartPacket(false);
            writer.PutRaw(packet.Serialize());
            m_channel.Write(writer);
        }

        /// <summary>
        /// Ends every session still recording (the plug-in is stopping).
        /// </summary>
        public static void Stop()
        {
            foreach (var session in s_sessions.Values)
                session.CloseSession();
        }
    }
}
