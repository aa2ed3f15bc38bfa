using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FreeRDP;
using log4net;
using Zalmevik.Dravonex.Data;
using Zalmevik.Server.Common.RDP;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.RDP
{
    /// <summary>
    /// An RDP session the cloud's web client opened (RdpRpcService.RdpConnect): the connector signs in
    /// to the target through an <see cref="RdpSurfaceMultiplexor"/>, sends what the desktop shows to
    /// the client through the session's <see cref="RdpShuffler"/> (PNG images of the changed parts, a
    /// full frame every minute, filled rectangles, screen copies and pointers, as
    /// <see cref="MessageFormats"/> writes them), lets the other listeners (the audit recording) watch
    /// the same surface, and hands the client's mouse and keys to the target.
    /// </summary>
    internal class RdpConnectionInstance : IRdpSurfaceListener, IRdpSession, IDisposable
    {
        /// <summary>
        /// What the session's context holds.
        /// </summary>
        public enum RdpContextFields
        {
            JumpSessionDescriptor,
            CallerEmail,
            CallerSID,
            CallerDisplayName,
            CallerHostName,
            CallerIP,
            ConnectionId,
            ConnectionGuid,
            SessionIdentity
        }

        private static readonly ILog s_logger = LogManager.GetLogger("RdpConnectionInstance");
        private static readonly TimeSpan KeepAliveTimeout = TimeSpan.FromMinutes(2);

        private readonly DataEntity m_context;
        private readonly RdpShuffler m_shuffler;
        private readonly RdpSurfaceMultiplexor m_surface;
        private readonly Stopwatch m_fullFrame = new Stopwatch();
        private readonly Stopwatch m_sinceKeepAlive = Stopwatch.StartNew();
        private readonly ImageCodecInfo m_imageEncoder = GetImageCodec("image/png");
        private readonly Timer m_ticker;
        private string m_listenerId;
        private long m_lastSequence = -1;
        private int m_closed;

        public RdpConnectionInstance(DataEntity context, RdpShuffler shuffler, IRdpSurfaceListener[] listeners)
        {
            m_context = context;
            m_shuffler = shuffler;
            m_shuffler.Start(context);

            var desc = context.Get<JumpSessionDescription>(RdpContextFields.JumpSessionDescriptor);
            var options = desc.ProtocolOptions ?? new DataEntity();
            m_surface = new RdpSurfaceMultiplexor(context.Get(RdpContextFields.ConnectionId), desc.UserName, desc.Domain, desc.Host,
                options.Get("RemoteAppProgram"), options.Get("RemoteAppArgument"), desc.DesktopAppId,
                options.Get("nlaEnabled", false), desc.Port == 0 ? 3389 : desc.Port, desc.Width, desc.Height);
            m_surface.AddSurfaceListener(this, "client");
            foreach (var listener in listeners ?? new IRdpSurfaceListener[0])
                m_surface.AddSurfaceListener(listener, "audit");

            var result = m_surface.Connect(desc.Password);
            s_logger.DebugFormat("RDP connection {0} to {1}: {2}", context.Get(RdpContextFields.ConnectionId), desc.Host, result);
            if (result != RdpConnectError.NoError)
            {
                m_surface.Disconnect();
                throw new InvalidOperationException("RDP connection to " + desc.Host + " failed: " + result);
            }

            long frame = 1000 / 15;
            m_ticker = new Timer(_ => Tick(frame), null, frame, frame);
        }

        /// <summary>
        /// The connector's version, reported with each session.
        /// </summary>
        public static string GetRdpProxyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static ImageCodecInfo GetImageCodec(string mimeType)
        {
            return ImageCodecInfo.GetImageEncoders().FirstOrDefault(codec => codec.MimeType == mimeType);
        }

        #region IRdpSurfaceListener (the web client)

        public void Initialize(string listenerId, RdpSurfaceMultiplexor muxInstance)
        {
            m_listenerId = listenerId;
        }

        public bool RenderCursor => false;

        public void Start()
        {
        }

        public void Close(RdpError rdpError)
        {
            m_shuffler.SendPacket(MessageFormats.ServerClosedMessage(rdpError));
        }

        /// <summary>
        /// The changed parts of the desktop go to the client as images; a full frame every minute.
        /// A client silent for longer than the keep-alive timeout ends the session.
        /// </summary>
        public void Tick(long deltaMilliseconds)
        {
            if (m_sinceKeepAlive.Elapsed > KeepAliveTimeout)
            {
                s_logger.DebugFormat("RDP connection {0}: no keep-alive from the client", m_context.Get(RdpContextFields.ConnectionId));
                Close(RdpError.IdleTimeout.ToString());
                return;
            }
            if (!m_fullFrame.IsRunning || m_fullFrame.Elapsed > TimeSpan.FromMinutes(1))
            {
                m_fullFrame.Restart();
                m_surface.RegionModify(m_listenerId, region => region.MakeEmpty());
                using (var image = m_surface.GetFullScreenImage())
                    SendImage(image, new Rectangle(Point.Empty, image.Size));
                return;
            }
            var changes = m_surface.GetAndClearChanges(m_listenerId);
            for (int i = 0; i < changes.Item1.Length; i++)
            {
                using (var image = changes.Item1[i])
                    SendImage(image, changes.Item2[i]);
            }
        }

        public void MultiOpaqueRect(Color color, Rectangle[] rectangles)
        {
            m_shuffler.SendPacket(MessageFormats.OpaqueRectanglesMessage(color, rectangles));
        }

        public void OpaqueRect(Color color, Rectangle rectangle)
        {
            m_shuffler.SendPacket(MessageFormats.OpaqueRectanglesMessage(color, new[] { rectangle }));
        }

        public void ScrBlt(Rectangle targetRect, int sourceX, int sourceY, Rectangle? clipRect)
        {
            m_shuffler.SendPacket(MessageFormats.ScreenBltMessage(targetRect, sourceX, sourceY, clipRect));
        }

        public void PointerNew(int id, CursorInfo cursorInfo)
        {
        }

        public void PointerFree(int id)
        {
            m_shuffler.SendPacket(MessageFormats.PointerFreeMessage(id));
        }

        public void PointerSet(int id)
        {
            m_shuffler.SendPacket(MessageFormats.PointerSetMessage(id));
        }

        private void SendImage(Bitmap image, Rectangle area)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, m_imageEncoder, null);
                m_shuffler.SendPacket(MessageFormats.DrawImageMessage(stream.ToArray(), area.X, area.Y, area.Width, area.Height));
            }
        }

        #endregion

        /// <summary>
        /// The client's input, in order: a "multiP" packet carries several; "mouseMove"/"mouse"
        /// (X, Y and the pointer flags F) and "key" (flags F, scan code C) go to the target, a
        /// heartbeat ("HB") only keeps the session alive. Packets older than the last seen are
        /// dropped.
        /// </summary>
        public void IncomingClientPackets(DataEntity[] packets, long sequenceNumber)
        {
            if (sequenceNumber <= Interlocked.Read(ref m_lastSequence))
                return;
            Interlocked.Exchange(ref m_lastSequence, sequenceNumber);
            KeepAlive();
            foreach (var packet in packets)
                Incoming(packet);
        }

        private void Incoming(DataEntity packet)
        {
            switch (packet.Get("Type"))
            {
                case "multiP":
                    foreach (var inner in packet.Get<List<DataEntity>>("Data", new List<DataEntity>()))
                        Incoming(inner);
                    break;
                case "mouseMove":
                case "mouse":
                    m_surface.OnMouseEvent((ushort)packet.Get<long>("F", 0x0800), (ushort)packet.Get<long>("X", 0), (ushort)packet.Get<long>("Y", 0));
                    break;
                case "key":
                    m_surface.ClientInstance.OnRawKeyboardEvent((ushort)packet.Get<long>("F", 0), (ushort)packet.Get<long>("C", 0));
                    break;
                case "HB":
                    break;
                default:
                    s_logger.DebugFormat("Unknown client packet {0}", packet.Get("Type"));
                    break;
            }
        }

        public void KeepAlive()
        {
            m_sinceKeepAlive.Restart();
        }

        /// <summary>
        /// Tells the client why the session ends (an RdpError name), then ends it.
        /// </summary>
        public void Close(string reason)
        {
            RdpError error;
            Enum.TryParse(reason, out error);
            Close(error);
            Disconnect();
        }

        public void Disconnect()
        {
            if (Interlocked.Exchange(ref m_closed, 1) != 0)
                return;
            m_ticker.Dispose();
            m_surface.Disconnect();
            m_shuffler.Close();
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
