using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FreeRDP
{
    /// <summary>
    /// A client connection the native listener accepted (freerdp_peer). Its drawing and clipboard
    /// calls come in with the RDP jump server's callers (101 RdpJumper).
    /// </summary>
    public unsafe class RdpPeer
    {
        public RdpPeer(freerdp_peer* peer)
        {
            Peer = peer;
        }

        public freerdp_peer* Peer { get; }
    }

    /// <summary>
    /// One accepted client connection of the RDP server, served over its peer on a thread of its
    /// own: the client's sign-in, activation and input go to the registered listener, the drawing
    /// calls go to the client through the peer's update interface, and the clipboard through a
    /// <see cref="ClipboardServer"/> on the connection's virtual channels.
    /// </summary>
    public unsafe class RdpServerConnection
    {
        private IRdpConnectionListener m_listener;
        private ClipboardServer m_clipboard;
        private IntPtr m_vcm;
        private Thread m_thread;
        private volatile bool m_stopping;
        // the callbacks handed to native code, kept alive while the connection lives
        private pPeerPostConnect m_postConnect;
        private pPeerActivate m_activate;
        private NativeCore.pInputKeyboard m_keyboard;
        private NativeCore.pInputMouse m_mouse;

        public RdpServerConnection(RdpPeer peer)
        {
            Peer = peer;
        }

        public RdpPeer Peer { get; }

        private freerdp_peer* Native => Peer.Peer;

        public void RegisterListener(IRdpConnectionListener listener)
        {
            m_listener = listener;
        }

        public int DesktopWidth => (int)NativeCore.freerdp_get_param_uint32(Native->settings, NativeCore.DesktopWidth);

        public int DesktopHeight => (int)NativeCore.freerdp_get_param_uint32(Native->settings, NativeCore.DesktopHeight);

        public string ClientHostName
        {
            get
            {
                byte* name = Native->hostname;
                int length = 0;
                while (length < 50 && name[length] != 0)
                    length++;
                return Encoding.ASCII.GetString(name, length);
            }
        }

        public string ClientIpAddress => ClientHostName;

        public void Start()
        {
            m_postConnect = PostConnect;
            m_activate = Activate;
            Native->PostConnect = Marshal.GetFunctionPointerForDelegate(m_postConnect);
            Native->Activate = Marshal.GetFunctionPointerForDelegate(m_activate);
            m_keyboard = (input, flags, code) => m_listener.KeyboardEvent(flags, code);
            m_mouse = (input, flags, x, y) => m_listener.MouseEvent(flags, x, y);
            NativeCore.SetSlot(Native->input, NativeCore.Input_KeyboardEvent, m_keyboard);
            NativeCore.SetSlot(Native->input, NativeCore.Input_MouseEvent, m_mouse);

            ((pInitialize)Marshal.GetDelegateForFunctionPointer(Native->Initialize, typeof(pInitialize)))(Native);
            m_vcm = NativeCore.WTSCreateVirtualChannelManager(Native);
            m_clipboard = new ClipboardServer(m_vcm, m_listener);

            m_stopping = false;
            m_thread = new Thread(Serve) { IsBackground = true, Name = "RdpServerConnection" };
            m_thread.Start();
        }

        private void Serve()
        {
            var check = (pPeerCheckFileDescriptor)Marshal.GetDelegateForFunctionPointer(Native->CheckFileDescriptor, typeof(pPeerCheckFileDescriptor));
            while (!m_stopping && check(Native) && NativeCore.WTSVirtualChannelManagerCheckFileDescriptor(m_vcm) != 0)
                Thread.Sleep(10);
            ((ILogger)m_listener).Log(LogLevel.Debug, "RDP client {0} disconnected", ClientHostName);
        }

        private bool PostConnect(freerdp_peer* peer)
        {
            var identity = peer->identity;
            return m_listener.PostConnect(Marshal.PtrToStringUni(identity.User), Marshal.PtrToStringUni(identity.Domain),
                Marshal.PtrToStringUni(identity.Password));
        }

        private bool Activate(freerdp_peer* peer)
        {
            m_clipboard.Start();
            m_listener.Activate();
            return true;
        }

        public void Stop()
        {
            m_stopping = true;
            m_thread?.Join();
            m_clipboard?.Stop();
            ((pDisconnect)Marshal.GetDelegateForFunctionPointer(Native->Disconnect, typeof(pDisconnect)))(Native);
            if (m_vcm != IntPtr.Zero)
                NativeCore.WTSDestroyVirtualChannelManager(m_vcm);
            NativeCore.freerdp_peer_context_free(Native);
            NativeCore.freerdp_peer_free(Native);
        }

        private void* Update => Native->update;

        public void BeginPaint() => NativeCore.Slot<NativeCore.pContextCall>(Update, NativeCore.Update_BeginPaint)(Native->context);

        public void EndPaint() => NativeCore.Slot<NativeCore.pContextCall>(Update, NativeCore.Update_EndPaint)(Native->context);

        /// <summary>
        /// The clipping bounds of the drawing that follows; null clears them.
        /// </summary>
        public void SetBounds(Rectangle? bounds)
        {
            int* rect = stackalloc int[4];
            if (bounds.HasValue)
            {
                rect[0] = bounds.Value.Left;
                rect[1] = bounds.Value.Top;
                rect[2] = bounds.Value.Right - 1;
                rect[3] = bounds.Value.Bottom - 1;
            }
            NativeCore.Slot<NativeCore.pContextOrder>(Update, NativeCore.Update_SetBounds)(Native->context, bounds.HasValue ? rect : null);
        }

        /// <summary>
        /// A bitmap update as the client side of a jump received it, passed on unchanged.
        /// </summary>
        public void RawBitmapUpdate(IntPtr rawBitmapUpdate)
        {
            NativeCore.Slot<NativeCore.pContextOrder>(Update, NativeCore.Update_BitmapUpdate)(Native->context, (void*)rawBitmapUpdate);
        }

        public void RawPointerNew(IntPtr rawPointer)
        {
            void* pointer = NativeCore.Table(Update, NativeCore.Update_pointer);
            NativeCore.Slot<NativeCore.pContextOrder>(pointer, NativeCore.Pointer_PointerNew)(Native->context, (void*)rawPointer);
        }

        public void ScrBlt(Rectangle target, int sourceX, int sourceY)
        {
            var order = new ScrBltOrder
            {
                nLeftRect = target.Left, nTopRect = target.Top, nWidth = target.Width, nHeight = target.Height,
                bRop = 0xCC, nXSrc = sourceX, nYSrc = sourceY
            };
            void* primary = NativeCore.Table(Update, NativeCore.Update_primary);
            NativeCore.Slot<NativeCore.pContextOrder>(primary, NativeCore.Primary_ScrBlt)(Native->context, &order);
        }

        public void OpaqueRect(Color color, Rectangle rectangle)
        {
            var order = new OpaqueRectOrder
            {
                nLeftRect = rectangle.Left, nTopRect = rectangle.Top, nWidth = rectangle.Width, nHeight = rectangle.Height,
                color = (uint)(color.R | (color.G << 8) | (color.B << 16))
            };
            void* primary = NativeCore.Table(Update, NativeCore.Update_primary);
            NativeCore.Slot<NativeCore.pContextOrder>(primary, NativeCore.Primary_OpaqueRect)(Native->context, &order);
        }

        public void SendClipboardServerMonitorReady() => m_clipboard.SendClipboardServerMonitorReady();

        public void SendClipboardServerFormats(ClipboardFormatList formats) => m_clipboard.SendClipboardServerFormats(formats);

        public void SendClipboardServerLockClipData(uint clipDataId) => m_clipboard.SendClipboardServerLockClipData(clipDataId);

        public void SendClipboardServerUnlockClipData(uint clipDataId) => m_clipboard.SendClipboardServerUnlockClipData(clipDataId);

        public byte[] GetClipboardServerData(ClipboardFormat format) => m_clipboard.GetClipboardServerData(format);

        public byte[] GetClipboardServerFileContents(uint streamId, uint lindex, uint flags, ulong position, uint requestedSize, uint clipDataId)
            => m_clipboard.GetClipboardServerFileContents(streamId, lindex, flags, position, requestedSize, clipDataId);

        public void SendClipboardServerDataResponse(byte[] data) => m_clipboard.SendClipboardServerDataResponse(data);

        public void SendClipboardServerFileContentsResponse(uint streamId, byte[] data) => m_clipboard.SendClipboardServerFileContentsResponse(streamId, data);
    }

    /// <summary>
    /// Hears one accepted connection: its client's sign-in, activation, input and clipboard.
    /// </summary>
    public interface IRdpConnectionListener : IRdpPeerListener
    {
    }
}
