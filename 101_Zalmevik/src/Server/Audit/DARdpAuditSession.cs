using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using FreeRDP;
using log4net;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Vegas.Client;
using Zalmevik.Garratia.Vegas.Common;
using Zalmevik.Server.Common.RDP;

namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// One RDP jump session recorded to DirectAudit as desktop video: a channel to the collector
    /// (spooled by the broker) carries RFB messages - the session id and desktop size first, then
    /// the changed parts of the session's surface as raw 32-bit rectangles (a full frame every
    /// minute), screen-to-screen copies as CopyRect, and a logoff signal at the end.
    /// </summary>
    public class DARdpAuditSession : IRdpAuditSession
    {
        private static readonly ILog s_logger = LogManager.GetLogger("DARdpAuditSession");
        private static readonly ConcurrentDictionary<Guid, DARdpAuditSession> s_sessions = new ConcurrentDictionary<Guid, DARdpAuditSession>();

        private readonly Broker m_broker;
        private readonly AuditSessionInfo m_info;
        private readonly System.Diagnostics.Stopwatch m_fullFrame = new System.Diagnostics.Stopwatch();
        private string m_listenerId;
        private RdpSurfaceMultiplexor m_surface;
        private AsyncChannel m_channel;

        public DARdpAuditSession(Broker broker, AuditSessionInfo auditSessionInfo)
        {
            m_broker = broker;
            m_info = auditSessionInfo;
        }

        public void Initialize(string listenerId, RdpSurfaceMultiplexor muxInstance)
        {
            m_listenerId = listenerId;
            m_surface = muxInstance;
        }

        public bool RenderCursor => true;

        public void Start()
        {
            var metadata = new MemoryWriter(true);
            metadata.Put((byte)1);
            metadata.Put(m_info.SessionGuid);
            m_channel = m_broker.OpenAsyncChannel(DAAuditor.DadModuleGuid, m_info.SessionGuid, metadata.ToArray());
            s_sessions[m_info.SessionGuid] = this;
            s_logger.DebugFormat("Recording rdp session {0}", m_info);

            var writer = m_channel.StartPacket(false);
            writer.Put((byte)RfbConstants.ServerMessage.SessionID);
            writer.Put(m_info.SessionGuid);
            m_channel.Write(writer);
            Rectangle(writer = m_channel.StartPacket(false), 1, 0, 0, m_info.Width, m_info.Height, RfbConstants.RectangleTypes.DesktopSize);
            m_channel.Write(writer);
        }

        public void Tick(long deltaMilliseconds)
        {
            if (m_channel == null)
                return;
            if (!m_fullFrame.IsRunning || m_fullFrame.Elapsed > TimeSpan.FromMinutes(1))
            {
                m_fullFrame.Restart();
                m_surface.RegionModify(m_listenerId, region => region.MakeEmpty());
                using (var image = m_surface.GetFullScreenImage())
                    SendRaw(image, new Rectangle(Point.Empty, image.Size));
                return;
            }
            var changes = m_surface.GetAndClearChanges(m_listenerId);
            for (int i = 0; i < changes.Item1.Length; i++)
            {
                using (var image = changes.Item1[i])
                    SendRaw(image, changes.Item2[i]);
            }
        }

        public void ScrBlt(Rectangle targetRect, int sourceX, int sourceY, Rectangle? clipRect)
        {
            if (m_channel == null)
                return;
            var writer = m_channel.StartPacket(false);
            Rectangle(writer, 1, targetRect.X, targetRect.Y, targetRect.Width, targetRect.Height, RfbConstants.RectangleTypes.CopyRect);
            writer.Put((short)sourceX);
            writer.Put((short)sourceY);
            m_channel.Write(writer);
        }

        // Filled rectangles and pointers reach the recording through the surface's changes.
        public void MultiOpaqueRect(Color color, Rectangle[] rectangles)
        {
        }

        public void OpaqueRect(Color color, Rectangle rectangle)
        {
        }

        public void PointerNew(int id, CursorInfo cursorInfo)
        {
        }

        public void PointerFree(int id)
        {
        }

        public void PointerSet(int id)
        {
        }

        public void Close(RdpError rdpError)
        {
            DARdpAuditSession removed;
            if (!s_sessions.TryRemove(m_info.SessionGuid, out removed) || m_channel == null)
                return;
            var writer = m_channel.StartPacket(false);
            writer.Put((byte)RfbConstants.ServerMessage.LogoffSignal);
            writer.Put((int)rdpError);
            m_channel.Write(writer);
            m_channel.Close();
            s_logger.DebugFormat("Rdp session {0} recorded ({1})", m_info.SessionGuid, rdpError);
        }

        /// <summary>
        /// Ends every session still recording (the plug-in is stopping).
        /// </summary>
        public static void Stop()
        {
            foreach (var session in s_sessions.Values)
                session.Close(RdpError.ServerDisconnect);
        }

        /// <summary>
        /// An RFB FramebufferUpdate header for <paramref name="count"/> rectangles, and the first
        /// rectangle's header.
        /// </summary>
        private static void Rectangle(MemoryWriter writer, short count, int x, int y, int width, int height, RfbConstants.RectangleTypes type)
        {
            writer.Put((byte)RfbConstants.ServerMessage.FrameBufferUpdate);
            writer.Put((byte)0);
            writer.Put(count);
            writer.Put((short)x);
            writer.Put((short)y);
            writer.Put((short)width);
            writer.Put((short)height);
            writer.Put((int)type);
        }

        private void SendRaw(Bitmap image, Rectangle area)
        {
            var writer = m_channel.StartPacket(false);
            Rectangle(writer, 1, area.X, area.Y, area.Width, area.Height, RfbConstants.RectangleTypes.Raw);
            var data = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            try
            {
                var row = new byte[image.Width * 4];
                for (int y = 0; y < image.Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    writer.PutRaw(row);
                }
            }
            finally
            {
                image.UnlockBits(data);
            }
            m_channel.Write(writer);
        }
    }
}
