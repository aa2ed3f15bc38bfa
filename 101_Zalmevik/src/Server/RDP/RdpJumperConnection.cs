/*
 * Bridges two RDP connections: a native RDP client that connected to this server
 * (m_rdpServerConnection) and an outbound RDP session to a target host (m_rdpClient, owned by an
 * RdpSurfaceMultiplexor). The constructor registers this object on the server connection and
 * starts it. PostConnect stores the user name as a token, and Activate then runs StartJumpSession,
 * which looks the token up in the jump manager, builds the multiplexor and optional audit
 * listener, connects to the target, reports the outcome to the cloud and registers the session
 * with Service. After that, drawing, pointer and clipboard callbacks from the target are relayed
 * to the native client, and keyboard, mouse, clipboard and refresh messages from the native client
 * are relayed to the target. A single m_disconnecting flag guarded by m_mutex lets whichever of
 * Disconnect, RdpDisconnect or Disconnected runs first perform the teardown, and makes the later
 * ones return early.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Audit;
using Zalmevik.Server.Common;
using Zalmevik.Server.Common.DesktopApp;
using Zalmevik.Server.Common.RDP;
using Zalmevik.Server.Interface;
using FreeRDP;

namespace Zalmevik.Server.RDP
{
    /// <summary>
    /// Implements the listener interfaces of both sides, so one object receives callbacks from the
    /// native-client server connection, from the target RDP client (RdpListeners and
    /// RawRdpListeners) and from clipboard channels. It is also the IRdpSession that
    /// StartJumpSession adds to Service under the session guid string.
    /// </summary>
    public class RdpJumperConnection : IRdpConnectionListener,
        IRdpPeerListener,
        IClipboardServerListener,
        ILogger,
        IRdpListener,
        IClipboardListener,
        IRawRdpListener,
        IProtocolJumpDetails,
        IRdpSession
    {
        /// <summary>
        /// Root key passed to LintBall.Build in every message handler, which then appends a
        /// per-message path beginning with "ServerMessages/" or "ClientMessages/".
        /// </summary>
        private const string LINTBALL = "Server.RdpJumper";
        /// <summary>
        /// Per-session logger, tagged with the session guid string so that all log lines of one
        /// jump session can be grouped.
        /// </summary>
        private readonly SessionLogger m_logger;
        private readonly IRdpJumpManager m_rdpJumpManager;
        /// <summary>
        /// Connection to the native RDP client. It is registered and started in the constructor,
        /// receives relayed target output, and DisconnectNativeClient stops it.
        /// </summary>
        private readonly RdpServerConnection m_rdpServerConnection;
        /// <summary>
        /// Owner of this connection. NotifyDisconnect passes this object to its Disconnected method
        /// when the session ends, and logs any exception that method throws instead of letting it
        /// propagate.
        /// </summary>
        private readonly IRdpJumperConnectionListener m_rdpJumperConnectionListener;

        /// <summary>
        /// Guards m_disconnecting. Disconnected also holds it while it builds and sends the cloud
        /// disconnect event, so other threads reading Disconnecting wait until that call returns.
        /// </summary>
        private readonly object m_mutex = new object();
        private readonly SessionDetails m_sessionDetails;
        /// <summary>
        /// Session identity. Its string form is the key used for
        /// Service.TryAddSession/TryRemoveSession and fills every identity field of
        /// m_sessionDetails.
        /// </summary>
        private Guid m_sessionGuid;
        /// <summary>
        /// User name received in PostConnect, used by StartJumpSession as the lookup key in the
        /// jump manager. It is null until PostConnect runs.
        /// </summary>
        private string m_token;

        /// <summary>
        /// Created in StartJumpSession and null before then, which is why MouseEvent tests it. It
        /// owns the target client and fans target surface output out to the watcher and audit
        /// listeners.
        /// </summary>
        private RdpSurfaceMultiplexor m_rdpSurfaceMultiplexor;
        /// <summary>
        /// Taken from the multiplexor's ClientInstance in StartJumpSession. The client-to-target
        /// handlers test it for null so that input arriving before activation is dropped.
        /// </summary>
        private RdpClient m_rdpClient;
        /// <summary>
        /// Assigned at the very start of StartJumpSession from the jump manager lookup. It is
        /// non-null once a session description was found for the token, whether or not the later
        /// connect succeeds. Disconnected reads it to decide whether to send a disconnect event.
        /// </summary>
        private JumpSessionDescription m_jumpSessionDescription;

        /// <summary>
        /// Last value passed to Watch. Only Watch reads it, and setting it to false leaves any
        /// existing watcher attached.
        /// </summary>
        private bool m_watching;
        /// <summary>
        /// Created on the first Watch(true) and attached to the multiplexor. Later Watch(true)
        /// calls reuse it, CloseWatch closes it and Close disposes it.
        /// </summary>
        private RdpWatcher m_rdpWatcher;

        /// <summary>
        /// Set once by the first teardown path to run and never reset, so a connection object
        /// cannot be reused after it disconnects.
        /// </summary>
        private bool m_disconnecting;

        /// <summary>
        /// Locked read used by the target-to-client forwarding handlers, so that output arriving
        /// after teardown has begun is not pushed into a stopping server connection.
        /// </summary>
        private bool Disconnecting
        {
            get { lock (m_mutex) { return m_disconnecting; } }
            set { lock (m_mutex) { m_disconnecting = value; } }
        }

        /// <summary>
        /// Registers itself on the server connection before calling Start, so that events raised as
        /// soon as the connection starts already reach this object. The session details are built
        /// last; StartJumpSession fills in their remaining fields later.
        /// </summary>
        public RdpJumperConnection(Guid sessionGuid,
            IRdpJumpManager rdpJumpManager,
            RdpServerConnection rdpServerConnection,
            IRdpJumperConnectionListener rdpJumperConnectionListener)
        {
            m_sessionGuid = sessionGuid;
            // The logger is created first so that the construction steps below can already log
            // under this session's guid.
            m_logger = SessionLogger.GetSessionLogger("RdpJumperConnection", m_sessionGuid.ToString());
            m_logger.VerboseDebug("Creating session");

            m_rdpJumpManager = rdpJumpManager;
            m_rdpServerConnection = rdpServerConnection;
            m_rdpJumperConnectionListener = rdpJumperConnectionListener;

            m_rdpServerConnection.RegisterListener(this);
            m_rdpServerConnection.Start();

            // One timestamp is read and used for both Started and LastUse, so the two are equal at
            // creation.
            DateTime utcNow = DateTime.UtcNow;
            // ConnectionID, SessionGuid, SessionIdentity and ProxyIdentity all hold the same guid
            // string. Descriptor, LoggedUser, CloudUser, AuditState and AuditId are set by
            // StartJumpSession.
            m_sessionDetails = new SessionDetails
            {
                ProxyVersion = RdpConnectionInstance.GetRdpProxyVersion(),
                Started = utcNow,
                LastUse = utcNow,
                SessionGuid = m_sessionGuid.ToString(),
                SessionIdentity = m_sessionGuid.ToString(),
                ConnectionID = m_sessionGuid.ToString(),
                ProxyIdentity = m_sessionGuid.ToString(),
            };
        }

        /// <summary>
        /// Exposes the guid given at construction; nothing in this class reassigns it.
        /// </summary>
        public Guid SessionGuid => m_sessionGuid;

        /// <summary>
        /// Teardown requested by the owner. It tests and sets m_disconnecting under the lock, then
        /// closes the target before the native client, outside the lock. It does not call
        /// NotifyDisconnect; Activate and Close call that themselves after Disconnect.
        /// </summary>
        public void Disconnect()
        {
            lock (m_mutex)
            {
                // A second call, or a call after RdpDisconnect or Disconnected has started
                // teardown, only logs and returns.
                if (m_disconnecting)
                {
                    m_logger.DebugFormat("Disconnect: already disconnecting");
                    return;
                }

                m_disconnecting = true;
            }

            m_logger.DebugFormat("Disconnect: initiated by jumper");

            // The target side is closed first, and DisconnectNativeClient runs only after
            // DisconnectTarget has returned. Both helpers catch their own exceptions, so a failure
            // in the first does not stop the second.
            DisconnectTarget();
            m_logger.DebugFormat("Disconnect: initiated by jumper after DisconnectTarget");
            DisconnectNativeClient();
        }

        /// <summary>
        /// Returns the same mutable instance each time. Its fields change while StartJumpSession
        /// runs, so callers see whatever state the session has reached.
        /// </summary>
        public SessionDetails GetSessionDetails()
        {
            return m_sessionDetails;
        }

        #region Rdp Watch

        /// <summary>
        /// Precondition: m_rdpSurfaceMultiplexor must already exist, meaning StartJumpSession has
        /// run, before the first Watch(true), because the new watcher is attached to it.
        /// Watch(false) only records the flag and does not detach the watcher.
        /// </summary>
        internal void Watch(bool watch)
        {
            m_logger.DebugFormat("Watch: watch={0}", watch);
            m_watching = watch;

            if (m_watching)
            {
                // The first watch request creates and attaches a watcher. A later request sends a
                // full frame so that a newly joined viewer gets the whole screen instead of
                // waiting for incremental updates.
                if (m_rdpWatcher == null)
                {
                    m_rdpWatcher = new RdpWatcher(m_sessionGuid);
                    m_rdpSurfaceMultiplexor.AddSurfaceListener(m_rdpWatcher, "RdpWatcher");
                }
                else
                {
                    // already have a watcher - send a full frame
                    m_rdpWatcher.SendFullFrame();
                }
            }
        }

        /// <summary>
        /// Passes the disconnect reason to any watcher. If Watch(true) never ran, only the log line
        /// is written.
        /// </summary>
        internal void CloseWatch(RdpError rdpError)
        {
            m_logger.DebugFormat("RdpDisconnect: Sending : {0} to watch sessions", rdpError);

            if (m_rdpWatcher != null)
            {
                m_rdpWatcher.Close(rdpError);
            }
        }

        #endregion Rdp Watch
        #region RdpConnectionListener

        /// <summary>
        /// Required by the listener interface; periodic ticks need no work in this class.
        /// </summary>
        public void Tick(long delta)
        {
        }

        /// <summary>
        /// Teardown started by the target. The target is already gone, so only the native client is
        /// stopped. The session is then removed from Service and the owner is notified. The same
        /// m_disconnecting guard makes it a no-op if another path got there first.
        /// </summary>
        public void RdpDisconnect(RdpError rdpError)
        {
            lock (m_mutex)
            {
                if (m_disconnecting)
                {
                    m_logger.DebugFormat("RdpDisconnect: already disconnecting");
                    return;
                }

                m_disconnecting = true;
            }

            m_logger.DebugFormat("RdpDisconnect: initiated by target system: {0}", rdpError);

            //close the native side
            DisconnectNativeClient();
            // The removal is done here directly because this path skips DisconnectTarget, which
            // otherwise performs it.
            Service.TryRemoveSession(m_sessionGuid.ToString());
            NotifyDisconnect();
        }

        #endregion RdpConnectionListener
        #region RdpPeerListener

        /// <summary>
        /// Starts a paint batch on the native client. Every target-to-client handler wraps its body
        /// in a delegate passed to LintBall under its own message path, and forwarding ones skip
        /// the call once Disconnecting is set.
        /// </summary>
        public void BeginPaint()
        {
            const string server_messages_beginpaint = "ServerMessages/BeginPaint";
            LintBall.Build(LINTBALL).Get(server_messages_beginpaint).Drop(() =>
            {
                if (!Disconnecting)
                {
                    m_rdpServerConnection.BeginPaint();
                }
            });
        }

        /// <summary>
        /// Closes the paint batch opened by BeginPaint on the native client, with the same
        /// Disconnecting test.
        /// </summary>
        public void EndPaint()
        {
            const string server_messages_endpaint = "ServerMessages/EndPaint";
            LintBall.Build(LINTBALL).Get(server_messages_endpaint).Drop(() =>
            {
                if (!Disconnecting)
                {
                    m_rdpServerConnection.EndPaint();
                }
            });
        }

        /// <summary>
        /// The bounds are logged even after teardown has begun, but only forwarded before it. A
        /// null rectangle is logged as the text "null" and passed on as null.
        /// </summary>
        public void SetBounds(Rectangle? bounds)
        {
            const string server_messages_setbounds = "ServerMessages/SetBounds";
            LintBall.Build(LINTBALL).Get(server_messages_setbounds).Drop(() =>
            {
                string boundsInfo = bounds.HasValue ? bounds.Value.ToString() : "null";
                m_logger.DebugFormat("SetBounds({0})", boundsInfo);
                if (!Disconnecting)
                {
                    m_rdpServerConnection.SetBounds(bounds);
                }
            });
        }

        /// <summary>
        /// Only logged; no synchronize message is sent to the native client.
        /// </summary>
        public void Synchronize()
        {
            const string server_messages_synchronize = "ServerMessages/Synchronize";
            LintBall.Build(LINTBALL).Get(server_messages_synchronize).Drop(() =>
            {
                m_logger.DebugFormat("Synchronize");
            });
        }

        /// <summary>
        /// Only logged; the native client's desktop size is set once from its own dimensions in
        /// StartJumpSession and is not changed here.
        /// </summary>
        public void DesktopResize()
        {
            const string server_messages_desktopresize = "ServerMessages/DesktopResize";
            LintBall.Build(LINTBALL).Get(server_messages_desktopresize).Drop(() =>
            {
                m_logger.DebugFormat("DesktopResize");
            });
        }

        /// <summary>
        /// The decoded bitmap arguments are ignored. Bitmap data reaches the native client only
        /// through RawBitmapUpdate.
        /// </summary>
        public void BitmapUpdate(int destLeft, int destTop, int destRight, int destBottom, int width, int height, int bitsPerPixel, int flags, int bitmapLength, int compressed, byte[] bitmapBytes)
        {
            const string server_messages_bitmapupdate = "ServerMessages/BitmapUpdate";
            LintBall.Build(LINTBALL).Get(server_messages_bitmapupdate).Drop(() =>
            {
            });
        }

        /// <summary>
        /// The native update pointer is passed to the server connection unchanged, without being
        /// read or copied here.
        /// </summary>
        public void RawBitmapUpdate(IntPtr rawBitmapUpdate)
        {
            const string server_messages_rawbitmapupdate = "ServerMessages/RawBitmapUpdate";
            LintBall.Build(LINTBALL).Get(server_messages_rawbitmapupdate).Drop(() =>
            {
                if (!Disconnecting)
                {
                    m_rdpServerConnection.RawBitmapUpdate(rawBitmapUpdate);
                }
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void Palette()
        {
            const string server_messages_palette = "ServerMessages/Palette";
            LintBall.Build(LINTBALL).Get(server_messages_palette).Drop(() =>
            {
                m_logger.DebugFormat("Palette");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void PlaySound()
        {
            const string server_messages_playsound = "ServerMessages/PlaySound";
            LintBall.Build(LINTBALL).Get(server_messages_playsound).Drop(() =>
            {
                m_logger.DebugFormat("PlaySound");
            });
        }

        #region Primary Drawing Order

        /// <summary>
        /// Only logged and not forwarded. Of the primary drawing orders, only ScrBlt, OpaqueRect
        /// and MultiOpaqueRect reach the native client.
        /// </summary>
        public void SurfaceBits()
        {
            const string server_messages_surfacebits = "ServerMessages/SurfaceBits";
            LintBall.Build(LINTBALL).Get(server_messages_surfacebits).Drop(() =>
            {
                m_logger.DebugFormat("SurfaceBits");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void DstBlt()
        {
            const string server_messages_dstblt = "ServerMessages/DstBlt";
            LintBall.Build(LINTBALL).Get(server_messages_dstblt).Drop(() =>
            {
                m_logger.DebugFormat("DstBlt");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void PatBlt()
        {
            const string server_messages_patblt = "ServerMessages/PatBlt";
            LintBall.Build(LINTBALL).Get(server_messages_patblt).Drop(() =>
            {
                m_logger.DebugFormat("PatBlt");
            });
        }

        /// <summary>
        /// Screen-to-screen copy: the target rectangle and source point are forwarded as received.
        /// The log uses the verbose level, unlike most handlers here.
        /// </summary>
        public void ScrBlt(Rectangle target, int sourceX, int sourceY)
        {
            const string server_messages_scrblt = "ServerMessages/ScrBlt";
            LintBall.Build(LINTBALL).Get(server_messages_scrblt).Drop(() =>
            {
                m_logger.VerboseDebugFormat("ScrBlt(target={0}, sourceX={1}, sourceY={2})", target, sourceX, sourceY);
                if (!Disconnecting)
                {
                    m_rdpServerConnection.ScrBlt(target, sourceX, sourceY);
                }
            });
        }

        /// <summary>
        /// Solid fill, forwarded with the same colour and rectangle.
        /// </summary>
        public void OpaqueRect(Color color, Rectangle rectangle)
        {
            const string server_messages_opaquerect = "ServerMessages/OpaqueRect";
            LintBall.Build(LINTBALL).Get(server_messages_opaquerect).Drop(() =>
            {
                m_logger.DebugFormat("OpaqueRect(color={0}, rect={1})", color, rectangle);
                if (!Disconnecting)
                {
                    m_rdpServerConnection.OpaqueRect(color, rectangle);
                }
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void DrawNineGrid()
        {
            const string server_messages_drawninegrid = "ServerMessages/DrawNineGrid";
            LintBall.Build(LINTBALL).Get(server_messages_drawninegrid).Drop(() =>
            {
                m_logger.DebugFormat("DrawNineGrid");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void MultiDstBlt()
        {
            const string server_messages_multidstblt = "ServerMessages/MultiDstBlt";
            LintBall.Build(LINTBALL).Get(server_messages_multidstblt).Drop(() =>
            {
                m_logger.DebugFormat("MultiDstBlt");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void MultiPatBlt()
        {
            const string server_messages_multipatblt = "ServerMessages/MultiPatBlt";
            LintBall.Build(LINTBALL).Get(server_messages_multipatblt).Drop(() =>
            {
                m_logger.DebugFormat("MultiPatBlt");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void MultiScrBlt()
        {
            const string server_messages_multiscrblt = "ServerMessages/MultiScrBlt";
            LintBall.Build(LINTBALL).Get(server_messages_multiscrblt).Drop(() =>
            {
                m_logger.DebugFormat("MultiScrBlt");
            });
        }

        /// <summary>
        /// Expands the multi-rectangle order into one OpaqueRect per rectangle with the shared
        /// colour. For example, three rectangles give three OpaqueRect calls, logged with indices
        /// 0, 1 and 2. An empty array logs a count of 0 and sends nothing. The array must not be
        /// null, because its Length is read first.
        /// </summary>
        public void MultiOpaqueRect(Color color, Rectangle[] rectangles)
        {
            const string server_messages_multiopaquerect = "ServerMessages/MultiOpaqueRect";
            LintBall.Build(LINTBALL).Get(server_messages_multiopaquerect).Drop(() =>
            {
                m_logger.DebugFormat("MultiOpaqueRect(color={0}, numRects={1})", color, rectangles.Length);

                int i = 0;
                foreach (Rectangle rectangle in rectangles)
                {
                    m_logger.DebugFormat("MultiOpaqueRect(rect[{0}]={1}", i++, rectangle);
                    // Disconnecting is checked for each rectangle, so if teardown begins partway
                    // through the loop, the remaining rectangles are only logged.
                    if (!Disconnecting)
                    {
                        m_rdpServerConnection.OpaqueRect(color, rectangle);
                    }
                }
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void MultiDrawNineGrid()
        {
            const string server_messages_multidrawninegrid = "ServerMessages/MultiDrawNineGrid";
            LintBall.Build(LINTBALL).Get(server_messages_multidrawninegrid).Drop(() =>
            {
                m_logger.DebugFormat("MultiDrawNineGrid");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void LineTo()
        {
            const string server_messages_lineto = "ServerMessages/LineTo";
            LintBall.Build(LINTBALL).Get(server_messages_lineto).Drop(() =>
            {
                m_logger.DebugFormat("LineTo");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void Polyline()
        {
            const string server_messages_polyline = "ServerMessages/Polyline";
            LintBall.Build(LINTBALL).Get(server_messages_polyline).Drop(() =>
            {
                m_logger.DebugFormat("Polyline");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void MemBlt()
        {
            const string server_messages_memblt = "ServerMessages/MemBlt";
            LintBall.Build(LINTBALL).Get(server_messages_memblt).Drop(() =>
            {
                m_logger.DebugFormat("MemBlt");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void Mem3Blt()
        {
            const string server_messages_mem3blt = "ServerMessages/Mem3Blt";
            LintBall.Build(LINTBALL).Get(server_messages_mem3blt).Drop(() =>
            {
                m_logger.DebugFormat("Mem3Blt");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void SaveBitmap()
        {
            const string server_messages_savebitmap = "ServerMessages/SaveBitmap";
            LintBall.Build(LINTBALL).Get(server_messages_savebitmap).Drop(() =>
            {
                m_logger.DebugFormat("SaveBitmap");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void GlyphIndex()
        {
            const string server_messages_glyphindex = "ServerMessages/GlyphIndex";
            LintBall.Build(LINTBALL).Get(server_messages_glyphindex).Drop(() =>
            {
                m_logger.DebugFormat("GlyphIndex");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void FastIndex()
        {
            const string server_messages_fastindex = "ServerMessages/FastIndex";
            LintBall.Build(LINTBALL).Get(server_messages_fastindex).Drop(() =>
            {
                m_logger.DebugFormat("FastIndex");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void FastGlyph()
        {
            const string server_messages_fastglyph = "ServerMessages/FastGlyph";
            LintBall.Build(LINTBALL).Get(server_messages_fastglyph).Drop(() =>
            {
                m_logger.DebugFormat("FastGlyph");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void PolygonSC()
        {
            const string server_messages_polygonsc = "ServerMessages/PolygonSC";
            LintBall.Build(LINTBALL).Get(server_messages_polygonsc).Drop(() =>
            {
                m_logger.DebugFormat("PolygonSC");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void PolygonCB()
        {
            const string server_messages_polygoncb = "ServerMessages/PolygonCB";
            LintBall.Build(LINTBALL).Get(server_messages_polygoncb).Drop(() =>
            {
                m_logger.DebugFormat("PolygonCB");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void EllipseSC()
        {
            const string server_messages_ellipsesc = "ServerMessages/EllipseSC";
            LintBall.Build(LINTBALL).Get(server_messages_ellipsesc).Drop(() =>
            {
                m_logger.DebugFormat("EllipseSC");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void EllipseCB()
        {
            const string server_messages_ellipsecb = "ServerMessages/EllipseCB";
            LintBall.Build(LINTBALL).Get(server_messages_ellipsecb).Drop(() =>
            {
                m_logger.DebugFormat("EllipseCB");
            });
        }

        #endregion Primary Drawing Order

        #region Pointer

        /// <summary>
        /// Only logged. The position argument is not forwarded to the native client.
        /// </summary>
        public void PointerUpdatePosition(Point position)
        {
            const string server_messages_pointerupdateposition = "ServerMessages/PointerUpdatePosition";
            LintBall.Build(LINTBALL).Get(server_messages_pointerupdateposition).Drop(() =>
            {
                m_logger.DebugFormat("PointerUpdatePosition");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void PointerUpdateSystem()
        {
            const string server_messages_pointerupdatesystem = "ServerMessages/PointerUpdateSystem";
            LintBall.Build(LINTBALL).Get(server_messages_pointerupdatesystem).Drop(() =>
            {
                m_logger.DebugFormat("PointerUpdateSystem");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void PointerUpdateColor()
        {
            const string server_messages_pointerupdatecolor = "ServerMessages/PointerUpdateColor";
            LintBall.Build(LINTBALL).Get(server_messages_pointerupdatecolor).Drop(() =>
            {
                m_logger.DebugFormat("PointerUpdateColor");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void PointerUpdateNew()
        {
            const string server_messages_pointerupdatenew = "ServerMessages/PointerUpdateNew";
            LintBall.Build(LINTBALL).Get(server_messages_pointerupdatenew).Drop(() =>
            {
                m_logger.DebugFormat("PointerUpdateNew");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void PointerUpdateCached()
        {
            const string server_messages_pointerupdatecached = "ServerMessages/PointerUpdateCached";
            LintBall.Build(LINTBALL).Get(server_messages_pointerupdatecached).Drop(() =>
            {
                m_logger.DebugFormat("PointerUpdateCached");
            });
        }

        /// <summary>
        /// Only the id and cursor size are logged. The cursor image reaches the native client
        /// through RawPointerNew.
        /// </summary>
        public void PointerNew(int id, CursorInfo cursorInfo)
        {
            const string server_messages_pointernew = "ServerMessages/PointerNew";
            LintBall.Build(LINTBALL).Get(server_messages_pointernew).Drop(() =>
            {
                m_logger.VerboseDebugFormat("PointerNew({0}, {1})", id, cursorInfo.Size);
            });
        }

        /// <summary>
        /// Passes the native pointer structure to the server connection unchanged, with no
        /// Disconnecting test in its delegate.
        /// </summary>
        public void RawPointerNew(IntPtr rawPointer)
        {
            const string server_messages_rawpointernew = "ServerMessages/RawPointerNew";
            LintBall.Build(LINTBALL).Get(server_messages_rawpointernew).Drop(() =>
            {
                m_logger.VerboseDebug("RawPointerNew");
                m_rdpServerConnection.RawPointerNew(rawPointer);
            });
        }

        /// <summary>
        /// Only logged; no pointer is released on the native client.
        /// </summary>
        public void PointerFree(int id)
        {
            const string server_messages_pointerfree = "ServerMessages/PointerFree";
            LintBall.Build(LINTBALL).Get(server_messages_pointerfree).Drop(() =>
            {
                m_logger.VerboseDebugFormat("PointerFree({0})", id);
            });
        }

        /// <summary>
        /// Only logged; the native client's pointer is not changed here.
        /// </summary>
        public void PointerSet(int id)
        {
            const string server_messages_pointerset = "ServerMessages/PointerSet";
            LintBall.Build(LINTBALL).Get(server_messages_pointerset).Drop(() =>
            {
                m_logger.VerboseDebugFormat("PointerSet({0})", id);
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void PointerSetNull()
        {
            const string server_messages_pointersetnull = "ServerMessages/PointerSetNull";
            LintBall.Build(LINTBALL).Get(server_messages_pointersetnull).Drop(() =>
            {
                m_logger.VerboseDebugFormat("PointerSetNull");
            });
        }

        /// <summary>
        /// Only logged and not forwarded.
        /// </summary>
        public void PointerSetDefault()
        {
            const string server_messages_pointersetdefault = "ServerMessages/PointerSetDefault";
            LintBall.Build(LINTBALL).Get(server_messages_pointersetdefault).Drop(() =>
            {
                m_logger.VerboseDebugFormat("PointerSetDefault");
            });
        }

        #endregion Pointer

        #endregion RdpPeerListener

        #region ClipboardServerListener

        /// <summary>
        /// Clipboard channel readiness on the target is relayed to the native client as the
        /// server-side monitor-ready message.
        /// </summary>
        public void ClipboardMonitorReady()
        {
            const string server_messages_clipboardmonitorready = "ServerMessages/ClipboardMonitorReady";
            LintBall.Build(LINTBALL).Get(server_messages_clipboardmonitorready).Drop(() =>
            {
                m_logger.VerboseDebugFormat("ClipboardMonitorReady from target");
                if (!Disconnecting)
                {
                    m_rdpServerConnection.SendClipboardServerMonitorReady();
                }
            });
        }

        /// <summary>
        /// The target's offered clipboard formats are relayed to the native client unchanged,
        /// including an empty list. The opposite direction, ClipboardServerFormatList, skips empty
        /// lists.
        /// </summary>
        public void ClipboardReceiveFormatList(ClipboardFormatList clipboardFormats)
        {
            const string server_messages_clipboardreceiveformatlist = "ServerMessages/ClipboardReceiveFormatList";
            LintBall.Build(LINTBALL).Get(server_messages_clipboardreceiveformatlist).Drop(() =>
            {
                m_logger.VerboseDebugFormat("FormatList from target: {0}", clipboardFormats);
                if (!Disconnecting)
                {
                    m_rdpServerConnection.SendClipboardServerFormats(clipboardFormats);
                }
            });
        }

        /// <summary>
        /// Relays the target's lock on a clipboard data id to the native client, so both ends refer
        /// to the same id.
        /// </summary>
        public void ClipboardLockClipData(uint clipDataId)
        {
            const string server_messages_clipboardlockclipdata = "ServerMessages/ClipboardLockClipData";
            LintBall.Build(LINTBALL).Get(server_messages_clipboardlockclipdata).Drop(() =>
            {
                m_logger.VerboseDebugFormat("Lock clipboard data from target: {0}", clipDataId);
                if (!Disconnecting)
                {
                    m_rdpServerConnection.SendClipboardServerLockClipData(clipDataId);
                }
            });
        }

        /// <summary>
        /// Releases the lock taken through ClipboardLockClipData for the same id on the native
        /// client.
        /// </summary>
        public void ClipboardUnlockClipData(uint clipDataId)
        {
            const string server_messages_clipboardunlockclipdata = "ServerMessages/ClipboardUnlockClipData";
            LintBall.Build(LINTBALL).Get(server_messages_clipboardunlockclipdata).Drop(() =>
            {
                m_logger.VerboseDebugFormat("Unlock clipboard data from target: {0}", clipDataId);
                if (!Disconnecting)
                {
                    m_rdpServerConnection.SendClipboardServerUnlockClipData(clipDataId);
                }
            });
        }

        /// <summary>
        /// The target asks for clipboard data. It is read from the native client and sent back to
        /// the target on the calling thread. The opposite direction, ClipboardServerDataRequest,
        /// does this on the thread pool instead.
        /// </summary>
        public void ClipboardDataRequest(ClipboardFormat clipboardFormat)
        {
            const string server_messages_clipboarddatarequest = "ServerMessages/ClipboardDataRequest";
            LintBall.Build(LINTBALL).Get(server_messages_clipboarddatarequest).Drop(() =>
            {
                m_logger.VerboseDebugFormat("DataRequest from target for format {0}", clipboardFormat);
                if (!Disconnecting)
                {
                    byte[] data = m_rdpServerConnection.GetClipboardServerData(clipboardFormat);
                    m_rdpClient.SendClipboardDataResponse(data);
                }
            });
        }

        /// <summary>
        /// File-contents request from the target. The stream id is passed back with the response so
        /// the target can match it to its request, and all range arguments go to the native side
        /// unchanged.
        /// </summary>
        public void ClipboardFileContentsRequest(uint streamId, uint lindex, uint flags, ulong position, uint requestedSize, uint clipDataId)
        {
            const string server_messages_clipboardfilecontentsrequest = "ServerMessages/ClipboardFileContentsRequest";
            LintBall.Build(LINTBALL).Get(server_messages_clipboardfilecontentsrequest).Drop(() =>
            {
                m_logger.VerboseDebugFormat("FileContentsRequest from target");
                if (!Disconnecting)
                {
                    byte[] contents = m_rdpServerConnection.GetClipboardServerFileContents(streamId, lindex, flags, position, requestedSize, clipDataId);
                    m_rdpClient.SendClipboardFileContentsResponse(streamId, contents);
                }
            });
        }

        #endregion ClipboardServerListener
        #region IRdpConnectionListener

        /// <summary>
        /// Called when the native client logs on to this server. The user name field carries the
        /// jump token, while domain and password are ignored; only a mask is logged in place of the
        /// password. It always returns true, so the logon is accepted here and the token is checked
        /// later in StartJumpSession.
        /// </summary>
        public bool PostConnect(string userName, string domain, string password)
        {
            m_logger.VerboseDebugFormat("PostConnect(UserName='{0}', Domain='{1}', Password='{2}')", userName, domain,
                "***");
            m_token = userName;
            return true;
        }

        /// <summary>
        /// Must run after PostConnect, because StartJumpSession reads m_token. Any exception from
        /// StartJumpSession, including the one it throws for a failed connect, is handled by the
        /// catch below.
        /// </summary>
        public void Activate()
        {
            m_logger.VerboseDebugFormat("Activate");

            try
            {
                m_logger.VerboseDebugFormat("Activating with token {0}", m_token);
                StartJumpSession();
            }
            catch (Exception e)
            {
                m_logger.WarnFormat("Unable to start RDP client: {0}", e);
                // Any failure in StartJumpSession ends here, including the exception thrown for a
                // failed connect. Disconnect does not notify the listener, so it is done here.
                Disconnect();
                NotifyDisconnect();
            }
        }

        /// <summary>
        /// Raw scan codes go directly to the target client. Before StartJumpSession has created the
        /// client they are dropped, and forwarding errors are logged rather than raised to the
        /// server connection.
        /// </summary>
        public void KeyboardEvent(ushort flags, ushort scanCode)
        {
            const string client_messages_keyboardevent = "ClientMessages/KeyboardEvent";
            LintBall.Build(LINTBALL).Get(client_messages_keyboardevent).Drop(() =>
            {
                if (m_rdpClient != null)
                {
                    try
                    {
                        m_rdpClient.OnRawKeyboardEvent(flags, scanCode);
                    }
                    catch (Exception e)
                    {
                        m_logger.WarnFormat("Unable for forward keyboard event: {0}", e);
                    }
                }
            });
        }

        /// <summary>
        /// Mouse input goes through the multiplexor rather than the client directly, so the null
        /// test is on the multiplexor, which exists only after StartJumpSession.
        /// </summary>
        public void MouseEvent(ushort flags, ushort x, ushort y)
        {
            const string client_messages_mouseevent = "ClientMessages/MouseEvent";
            LintBall.Build(LINTBALL).Get(client_messages_mouseevent).Drop(() =>
            {
                if (m_rdpSurfaceMultiplexor != null)
                {
                    try
                    {
                        m_rdpSurfaceMultiplexor.OnMouseEvent(flags, x, y);
                    }
                    catch (Exception e)
                    {
                        m_logger.WarnFormat("Unable to forward mouse event: {0}", e);
                    }
                }
            });
        }

        /// <summary>
        /// Native-client clipboard formats are forwarded to the target only when the list has at
        /// least one entry and the target client exists.
        /// </summary>
        public void ClipboardServerFormatList(ClipboardFormatList clipboardFormats)
        {
            const string client_messages_clipboardserverformatlist = "ClientMessages/ClipboardServerFormatList";
            LintBall.Build(LINTBALL).Get(client_messages_clipboardserverformatlist).Drop(() =>
            {
                m_logger.VerboseDebugFormat("ClipboardServerFormatList({0})", clipboardFormats);
                if (m_rdpClient != null && clipboardFormats.Count > 0)
                {
                    try
                    {
                        m_rdpClient.SendClipboardFormats(clipboardFormats);
                    }
                    catch (Exception e)
                    {
                        m_logger.WarnFormat("Unable to forward clipboard format list to target: {0}", e);
                    }
                }
            });
        }

        /// <summary>
        /// Relays a lock on a native-client clipboard data id to the target. It is ignored until
        /// the target client exists.
        /// </summary>
        public void ClipboardServerLockClipData(uint clipDataId)
        {
            const string client_messages_clipboardserverlockclipdata = "ClientMessages/ClipboardServerLockClipData";
            LintBall.Build(LINTBALL).Get(client_messages_clipboardserverlockclipdata).Drop(() =>
            {
                m_logger.VerboseDebugFormat("ClipboardServerLockClipData({0})", clipDataId);
                if (m_rdpClient != null)
                {
                    try
                    {
                        m_rdpClient.SendClipboardLockClipData(clipDataId);
                    }
                    catch (Exception e)
                    {
                        m_logger.WarnFormat("Unable to forward clipboard lock data to target: {0}", e);
                    }
                }
            });
        }

        /// <summary>
        /// Counterpart of ClipboardServerLockClipData for the same id. Failures are logged and not
        /// raised.
        /// </summary>
        public void ClipboardServerUnlockClipData(uint clipDataId)
        {
            const string client_messages_clipboardserverunlockclipdata = "ClientMessages/ClipboardServerUnlockClipData";
            LintBall.Build(LINTBALL).Get(client_messages_clipboardserverunlockclipdata).Drop(() =>
            {
                m_logger.VerboseDebugFormat("ClipboardServerUnlockClipData({0})", clipDataId);
                if (m_rdpClient != null)
                {
                    try
                    {
                        m_rdpClient.SendClipboardUnlockClipData(clipDataId);
                    }
                    catch (Exception e)
                    {
                        m_logger.WarnFormat("Unable to forward clipboard unlock data to target: {0}", e);
                    }
                }
            });
        }

        /// <summary>
        /// The native client asks for the target's clipboard data. The fetch and the response are
        /// queued on the thread pool, so this callback returns before the target answers. The
        /// try/catch sits inside the work item because an exception escaping a thread-pool work
        /// item would end the process.
        /// </summary>
        public void ClipboardServerDataRequest(ClipboardFormat clipboardFormat)
        {
            const string client_messages_clipboardserverdatarequest = "ClientMessages/ClipboardServerDataRequest";
            LintBall.Build(LINTBALL).Get(client_messages_clipboardserverdatarequest).Drop(() =>
            {
                m_logger.VerboseDebugFormat("ClipboardServerDataRequest({0})", clipboardFormat);
                if (m_rdpClient != null)
                {
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        try
                        {
                            byte[] data = m_rdpClient.GetClipboardData(clipboardFormat);
                            m_rdpServerConnection.SendClipboardServerDataResponse(data);
                        }
                        catch (Exception e)
                        {
                            m_logger.WarnFormat("Unable to retrieve clipboard data from target: {0}", e);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Same thread-pool pattern as ClipboardServerDataRequest. The stream id is sent back with
        /// the contents so the native client can match the response to its request.
        /// </summary>
        public void ClipboardServerFileContentsRequest(uint streamId, uint lindex, uint flags, ulong position, uint requestedSize, uint clipDataId)
        {
            const string client_messages_clipboardserverfilecontentsrequest = "ClientMessages/ClipboardServerFileContentsRequest";
            LintBall.Build(LINTBALL).Get(client_messages_clipboardserverfilecontentsrequest).Drop(() =>
            {
                m_logger.VerboseDebugFormat("ClipboardServerFileContentsRequest({0})", streamId);
                if (m_rdpClient != null)
                {
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        try
                        {
                            byte[] contents = m_rdpClient.GetClipboardFileContents(streamId, lindex, flags, position, requestedSize, clipDataId);
                            m_rdpServerConnection.SendClipboardServerFileContentsResponse(streamId, contents);
                        }
                        catch (Exception e)
                        {
                            m_logger.WarnFormat("Unable to retrieve clipboard file content from target: {0}", e);
                        }
                    });
                }
            });
        }

        // Native Client initiated disconnect
        public void Disconnected()
        {
            // The cloud disconnect event is built and sent while m_mutex is held, and before the
            // m_disconnecting test. It therefore goes out on every call once a session description
            // exists, even when another path has already started teardown.
            lock (m_mutex)
            {
                // Even when we initially fail to connect to target, and our session is disconnected - a SessionOver message will be sent by the Rdp listener
                // In this case, do not send the PV disconnect message.
                m_logger.DebugFormat("If m_jumpSessionDescription is null, this is a disconnect before connect - no disconnect event at this point");
                if (m_jumpSessionDescription != null)
                {
                    // only send a disconnect event if the session was successfully started
                    DataEntity eventData = new DataEntity();
                    eventData.Set("JumpType", JumpType.RDP.ToString());
                    eventData.Set("SessionGuid", m_sessionGuid);
                    eventData.Set("AccountId", m_jumpSessionDescription.AccountID);
                    eventData.Set("ComputerName", m_jumpSessionDescription.HostName);
                    eventData.Set("ComputerID", m_jumpSessionDescription.HostID);
                    eventData.Set("ComputerFQDN", m_jumpSessionDescription.Host);
                    eventData.Set("AccountName", m_jumpSessionDescription.UserName);
                    eventData.Set("AuditState", m_sessionDetails.AuditState);
                    eventData.Set("AuditId", m_sessionDetails.AuditId);
                    eventData.Set("CloudUser", m_sessionDetails.CloudUser);
                    eventData.Set("State", SessionState.Disconnect);

                    // The event repeats the identity fields of the start event sent in
                    // StartJumpSession, with State set to Disconnect, so the two can be paired.
                    ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(
                        channel => channel.LogDisconnectSessionEvent(eventData));
                }

                // Only the first teardown path continues beyond this point; later calls stop after
                // the event above.
                if (m_disconnecting)
                {
                    m_logger.DebugFormat("Disconnected: already disconnecting");
                    return;
                }

                m_disconnecting = true;
            }

            m_logger.DebugFormat("Disconnected: disconnect initiated by native client");

            // The native client has already gone, so only the target is closed before the owner is
            // notified.
            DisconnectTarget();
            NotifyDisconnect();
        }

        /// <summary>
        /// ILogger adapter that sends log calls from other components through this session's
        /// logger.
        /// </summary>
        public void Log(LogLevel level, string format, params object[] args)
        {
            LogExtensions.Log(m_logger, level, format, args);
        }

        /// <summary>
        /// Teardown requested by termination. Disconnect may return early, but NotifyDisconnect is
        /// still called, so the owner is told even if another path already began teardown.
        /// </summary>
        public void Close(string reason)
        {
            m_logger.DebugFormat("Disconnect: initiated by terminate");
            Disconnect();
            NotifyDisconnect();

            RdpError rdpError;
            // If the reason string is not an RdpError name, TryParse leaves rdpError at its
            // default value, and that value is what the watcher receives.
            Enum.TryParse(reason, out rdpError);
            CloseWatch(rdpError);

            // The watcher is disposed after CloseWatch has delivered the reason to it.
            if (m_rdpWatcher != null)
            {
                m_rdpWatcher.Dispose();
            }
        }

        #endregion IRdpConnectionListener

        #region Connection Methods

        /// <summary>
        /// Runs once from Activate. The steps are: look up the session, derive the credentials,
        /// fill in the session details, build the multiplexor and client, set up audit, connect,
        /// report the result, then either throw or register the session with Service.
        /// </summary>
        private void StartJumpSession()
        {
            m_jumpSessionDescription = m_rdpJumpManager.GetSession(m_token);
            // An unknown token disconnects and returns without throwing. Activate's catch
            // therefore does not run, and the owner is not notified from this path.
            if (m_jumpSessionDescription == null)
            {
                m_logger.WarnFormat("Session with token '{0}' not found", m_token);
                Disconnect();
                return;
            }

            string hostname = m_jumpSessionDescription.Host;
            int port = m_jumpSessionDescription.Port;
            string userName = string.Empty;
            string domain = string.Empty;
            // With no user name, both user and domain stay empty. When the helper reports a UPN,
            // LogonName is sent whole with an empty domain; otherwise UserName and Domain are sent
            // as separate fields.
            if (!string.IsNullOrEmpty(m_jumpSessionDescription.UserName))
            {
                WindowsAccountHelper accountHelper = new WindowsAccountHelper(hostname, m_jumpSessionDescription.UserName);
                userName = accountHelper.IsUPN ? accountHelper.LogonName : accountHelper.UserName;
                domain = accountHelper.IsUPN ? string.Empty : accountHelper.Domain;
            }
            // A null password becomes empty, so Connect always receives a string.
            string password = m_jumpSessionDescription.Password ?? string.Empty;

            AuditSessionInfo auditSessionInfo = null;

            // Creates an empty options entity on the shared description so that the Get calls
            // below and in the audit block never read through null. The description object itself
            // is modified.
            if (m_jumpSessionDescription.ProtocolOptions == null)
            {
                m_jumpSessionDescription.ProtocolOptions = new DataEntity();
            }
            // The "nlaEnabled" option defaults to true when absent and is passed to the
            // multiplexor as its kerberosEnabled argument.
            bool kerberosEnabled = m_jumpSessionDescription.ProtocolOptions.Get("nlaEnabled", true);

            m_sessionDetails.Descriptor = m_jumpSessionDescription;

            // loggedUser should mean the user used to connect to the native client
            m_sessionDetails.LoggedUser = userName;
            // The native user name from the protocol options is stored as CloudUser and is later
            // copied into the start and disconnect events.
            m_sessionDetails.CloudUser = m_jumpSessionDescription.ProtocolOptions.Get("NativeRdpUser");

            // Compute target desktop size based on initiating end point (client size)
            m_jumpSessionDescription.Width = m_rdpServerConnection.DesktopWidth;
            m_jumpSessionDescription.Height = m_rdpServerConnection.DesktopHeight;

            // For DesktopApp, set the desktop app program (converted to fully qualified path)
            // and program argument into AlternateShell and SHELL_WORKING_DIRECTORY TS client settings
            String programName = DesktopAppHelper.GetProgramName(m_jumpSessionDescription);
            // The program argument and desktop app id are passed to the multiplexor with the
            // program name. A non-blank desktopAppId also decides which cloud event is sent after
            // the connect attempt.
            String programNameArg = DesktopAppHelper.GetProgramNameArgument(m_jumpSessionDescription);
            String desktopAppId = m_jumpSessionDescription.DesktopAppId;
            // The target session is sized to the native client's desktop, so frames pass through
            // without scaling, and the width and height written to the description above match it.
            m_rdpSurfaceMultiplexor = new RdpSurfaceMultiplexor(m_sessionGuid.ToString(), userName, domain, hostname, programName, programNameArg, desktopAppId, kerberosEnabled, port,
                m_rdpServerConnection.DesktopWidth, m_rdpServerConnection.DesktopHeight);
            // The client belongs to the multiplexor, and this class keeps a reference only for
            // forwarding input and clipboard traffic.
            m_rdpClient = m_rdpSurfaceMultiplexor.ClientInstance;
            // The frame rate cap comes from the "Cps.NativeRdp.MaxFps" setting, with a default of
            // 15.
            m_rdpClient.MaxFps = Settings.GetInt("Cps.NativeRdp.MaxFps", 15);
            // Both registrations happen before Connect, so callbacks raised while connecting
            // already reach this object.
            m_rdpClient.RdpListeners.Add(this);
            m_rdpClient.RawRdpListeners.Add(this);

            // configure audit
            if (AuditorManager.Auditor != null && AuditorManager.Auditor.IsAuditing && Settings.GetBool("CPS.DesktopApp.AuditInfoEnabled", true))
            {
                // Auditing requires an auditor that exists and is active, and the
                // "CPS.DesktopApp.AuditInfoEnabled" setting (default true). The audit session is
                // then attached to the multiplexor as a surface listener named "audit", and
                // AuditId is set to the session guid.
                auditSessionInfo = new AuditSessionInfo
                {
                    SessionGuid = m_sessionGuid,
                    TargetHostname = hostname,
                    TargetUserName = userName,
                    Width = m_rdpServerConnection.DesktopWidth,
                    Height = m_rdpServerConnection.DesktopHeight,
                    UserName = m_jumpSessionDescription.ProtocolOptions.Get("NativeRdpUser"),
                    DisplayName = m_jumpSessionDescription.ProtocolOptions.Get("NativeRdpDisplayName"),
                    UserSid = m_jumpSessionDescription.ProtocolOptions.Get("NativeRdpUserSid"),
                    ClientHostname = m_rdpServerConnection.ClientHostName,
                    ClientIp = m_rdpServerConnection.ClientIpAddress
                };

                IRdpAuditSession auditSession = AuditorManager.Auditor.CreateRdpSession(auditSessionInfo);
                m_rdpSurfaceMultiplexor.AddSurfaceListener(auditSession, "audit");
                m_sessionDetails.AuditState = AuditState.Enabled;
                m_sessionDetails.AuditId = m_sessionGuid.ToString();
            }
            else
            {
                // Without auditing, AuditId stays unset, and auditSessionInfo stays null, which
                // later skips the audit trail calls.
                m_sessionDetails.AuditState = AuditState.NotAvailable;
            }

            // Connect to target RDP server
            m_logger.VerboseDebugFormat("Connecting to RDP server {0}:{1} as user {2} with domain {3}, and password {4}", hostname, port, userName, domain, "***");
            // Connect blocks until it reports a result. The password is used only here, and its
            // real value is never logged.
            RdpConnectError err = m_rdpSurfaceMultiplexor.Connect(password);

            // For Audit of native RDP - we use RdpConnectionAudit record without packet data
            DataEntity eventData = new DataEntity();
            // The start event carries the same identity fields as the disconnect event sent in
            // Disconnected, plus DesktopAppId.
            eventData.Set("JumpType", JumpType.RDP.ToString());
            eventData.Set("SessionGuid", m_sessionGuid);
            eventData.Set("AccountId", m_jumpSessionDescription.AccountID);
            eventData.Set("ComputerName", m_jumpSessionDescription.HostName);
            eventData.Set("ComputerID", m_jumpSessionDescription.HostID);
            eventData.Set("ComputerFQDN", m_jumpSessionDescription.Host);
            eventData.Set("AccountName", m_jumpSessionDescription.UserName);
            eventData.Set("AuditState", m_sessionDetails.AuditState);
            eventData.Set("AuditId", m_sessionDetails.AuditId);
            eventData.Set("CloudUser", m_sessionDetails.CloudUser);

            eventData.Set("DesktopAppId", m_jumpSessionDescription.DesktopAppId);

            String errMessage = "";
            // Maps the connect result to a start state and message. For example, InvalidCredential
            // gives PasswordFailure with "Invalid credentials". Any result not listed, like
            // InitiateConnection, gives FailedToStart, but with the generic "RDP connection
            // error". NoError leaves the message empty.
            switch (err)
            {
                case RdpConnectError.NoError:
                    eventData.Set("State", SessionStartState.Successful);
                    break;

                case RdpConnectError.ServerInsufficentPrivileges:
                    eventData.Set("State", SessionStartState.PermissionFailure);
                    errMessage = "Insufficient permission";
                    break;

                case RdpConnectError.PasswordChange:
                    eventData.Set("State", SessionStartState.AuthenticationFailure);
                    errMessage = "Authentication Error. This could be due to an expired password. Please update your password if it has expired.";
                    break;

                case RdpConnectError.InvalidCredential:
                    eventData.Set("State", SessionStartState.PasswordFailure);
                    errMessage = "Invalid credentials";
                    break;

                case RdpConnectError.InitiateConnection:
                    eventData.Set("State", SessionStartState.FailedToStart);
                    errMessage = "Failed to initiate RDP connection, or cannot reach server";
                    break;

                default:
                    eventData.Set("State", SessionStartState.FailedToStart);
                    errMessage = "RDP connection error";
                    break;
            }

            // A desktop app launch gets the failure reason and application attributes and is
            // logged as a launch event. A plain session is logged as a session event with no
            // Reason field.
            ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(
                channel =>
                {
                    if (!String.IsNullOrWhiteSpace(desktopAppId))
                    {
                        // If its a Desktop Application launch, send out the error reason and other attributes
                        eventData.Set("Reason", errMessage);
                        eventData.Set("ApplicationRunAccountType", m_jumpSessionDescription.DesktopAppRunAccountType);
                        eventData.Set("ApplicationName", m_jumpSessionDescription.ApplicationName);
                        eventData.Set("ApplicationType", m_jumpSessionDescription.ApplicationType);
                        eventData.Set("ApplicationTemplateName", m_jumpSessionDescription.ApplicationTemplateName);

                        channel.LogDesktopAppLaunchEvent(eventData);
                    }
                    else
                    {
                        channel.LogSessionEvent(eventData);
                    }
                });

            // Audit trail entries are written only when the audit session was set up above. A
            // failed logon is recorded together with the mapped message.
            if (auditSessionInfo != null)
            {
                if (err == RdpConnectError.NoError)
                {
                    AuditorManager.Auditor?.AuditTrailLogonSuccess(auditSessionInfo);
                }
                else
                {
                    AuditorManager.Auditor?.AuditTrailLogonFailure(auditSessionInfo, errMessage);
                }
            }

            // The exception is caught in Activate, which disconnects and notifies the owner.
            // Because of it, a failed session is never added to Service.
            if (err != RdpConnectError.NoError)
            {
                throw new Exception(string.Format("Unable to connect to target system: {0}", err));
            }

            // Registration happens only after a successful connect. DisconnectTarget and
            // RdpDisconnect remove the entry again.
            Service.TryAddSession(m_sessionGuid.ToString(), this);
        }

        /// <summary>
        /// Closes the target through the multiplexor, if one was created, and removes the session
        /// from Service. Exceptions are logged so that the teardown path that called it can
        /// continue.
        /// </summary>
        private void DisconnectTarget()
        {
            m_logger.DebugFormat("DisconnectTarget starting");

            try
            {
                if (m_rdpSurfaceMultiplexor != null)
                {
                    m_rdpSurfaceMultiplexor.Disconnect();
                }
                Service.TryRemoveSession(m_sessionGuid.ToString());
            }
            catch (Exception e)
            {
                m_logger.WarnFormat("Unable to disconnect from target server: {0}", e);
            }
        }

        /// <summary>
        /// Stops the server connection to the native client. A failure is logged rather than
        /// raised, so the teardown path that called it continues.
        /// </summary>
        private void DisconnectNativeClient()
        {
            m_logger.DebugFormat("DisconnectNativeClient starting");

            try
            {
                m_rdpServerConnection.Stop();
            }
            catch (Exception e)
            {
                m_logger.WarnFormat("Unable to disconnect from native client: {0}", e);
            }
        }

        /// <summary>
        /// Reports the end of the session to the owner. Exceptions from the owner are logged and do
        /// not propagate into teardown.
        /// </summary>
        private void NotifyDisconnect()
        {
            m_logger.DebugFormat("NotifyDisconnect - notifying listeners");

            try
            {
                m_rdpJumperConnectionListener.Disconnected(this);
            }
            catch (Exception e)
            {
                m_logger.WarnFormat("Problem notifying listener of disconnect: {0}", e);
            }
        }

        /// <summary>
        /// Logs a monochrome cursor as text, writing one character per mask bit from the most
        /// significant bit down. Both bits set gives 'I', the AND bit only gives 'T', the XOR bit
        /// only gives 'W', and neither gives 'B'.
        /// </summary>
        private void DumpPointer(int id, CursorInfo cursorInfo)
        {
            m_logger.DebugFormat("DumpPointer: id = {0}", id);
            byte[] andMask = cursorInfo.AndMask;
            byte[] xorMask = cursorInfo.XorMask;
            // Nothing is drawn when either mask is missing.
            if (andMask == null || xorMask == null)
                return;
            m_logger.DebugFormat("andMask length = {0}, xorMask length = {1}", andMask.Length, xorMask.Length);
            // Nothing is drawn when the two masks differ in length, because the loop below indexes
            // both masks with the same index.
            if (andMask.Length != xorMask.Length)
                return;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < andMask.Length; i++)
            {
                byte and = andMask[i];
                byte xor = xorMask[i];
                for (int bit = 7; bit >= 0; bit--)
                {
                    bool andSet = (1 << bit & and) != 0;
                    bool xorSet = (1 << bit & xor) != 0;
                    char c = ' ';
                    if (andSet && xorSet)
                        c = 'I';
                    if (andSet && !xorSet)
                        c = 'T';
                    if (!andSet && xorSet)
                        c = 'W';
                    if (!andSet && !xorSet)
                        c = 'B';
                    sb.Append(c);
                }
                // One line is written every four bytes, which is 32 characters. For example,
                // 128-byte masks give 32 lines. If the length is not a multiple of four, the last
                // partial line is never written.
                if ((i + 1) % 4 == 0)
                {
                    m_logger.DebugFormat("  {0}", sb);
                    sb.Length = 0;
                }
            }
        }
        #endregion

        #region IRdpListener
        /// <summary>
        /// The native client's request to redraw areas is passed to the target with the native area
        /// pointer unchanged. The null-conditional call skips it until the target client exists.
        /// </summary>
        public void RefreshRect(byte count, IntPtr areas)
        {
            const string client_messages_refreshrect = "ClientMessages/RefreshRect";
            LintBall.Build(LINTBALL).Get(client_messages_refreshrect).Drop(() =>
            {
                try
                {
                    m_rdpClient?.OnUpdateRefreshRect(count, areas);
                }
                catch (Exception e)
                {
                    m_logger.WarnFormat("Unable for forward RefreshRect event: {0}", e);
                }
            });
        }

        /// <summary>
        /// The native client's request to suppress or resume output is passed to the target
        /// unchanged, and is skipped before the target client exists.
        /// </summary>
        public void SuppressOutput(byte allow, IntPtr area)
        {
            const string client_messages_suppressoutput = "ClientMessages/SuppressOutput";
            LintBall.Build(LINTBALL).Get(client_messages_suppressoutput).Drop(() =>
            {
                try
                {
                    m_rdpClient?.OnSuppressOutput(allow, area);
                }
                catch (Exception e)
                {
                    m_logger.WarnFormat("Unable for forward SuppressOutput event: {0}", e);
                }
            });
        }
        #endregion
    }
}
