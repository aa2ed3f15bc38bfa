using System;
using System.Collections.Generic;
using System.Threading;

namespace FreeRDP
{
    /// <summary>
    /// The managed RDP client: one FreeRDP instance connected to a server with the desktop size,
    /// port and security set here, its connection served on a thread of its own, the user's mouse
    /// and keyboard input sent to the server, and the clipboard channel handed on to
    /// <see cref="Clipboard"/>. Listeners hear of the end of the connection.
    /// </summary>
    public unsafe class RdpClient
    {
        private freerdp* m_instance;
        private Clipboard m_clipboard;
        private Thread m_thread;
        private volatile bool m_disconnecting;

        public RdpClient()
        {
            RdpListeners = new List<IRdpListener>();
            RawRdpListeners = new List<IRawRdpListener>();
            ServerPort = 3389;
            MaxFps = 15;
        }

        public List<IRdpListener> RdpListeners { get; }

        public List<IRawRdpListener> RawRdpListeners { get; }

        public int DesktopWidth { get; set; }

        public int DesktopHeight { get; set; }

        public int ServerPort { get; set; }

        public bool NlaSecurityEnabled { get; set; }

        /// <summary>
        /// How often a second the connection is served.
        /// </summary>
        public int MaxFps { get; set; }

        /// <summary>
        /// Connects and signs in; with a program, as a RemoteApp session running it.
        /// </summary>
        public RdpConnectError Connect(string hostname, string username, string domain, string password, string program, string arguments)
        {
            m_instance = NativeCore.freerdp_new();
            if (m_instance == null)
                return RdpConnectError.Generic;
            NativeCore.freerdp_context_new(m_instance);

            rdpSettings* settings = m_instance->settings;
            NativeCore.freerdp_set_param_string(settings, NativeCore.ServerHostname, hostname);
            NativeCore.freerdp_set_param_uint32(settings, NativeCore.ServerPort, (uint)ServerPort);
            NativeCore.freerdp_set_param_string(settings, NativeCore.Username, username);
            NativeCore.freerdp_set_param_string(settings, NativeCore.Domain, domain);
            NativeCore.freerdp_set_param_string(settings, NativeCore.Password, password);
            NativeCore.freerdp_set_param_uint32(settings, NativeCore.DesktopWidth, (uint)DesktopWidth);
            NativeCore.freerdp_set_param_uint32(settings, NativeCore.DesktopHeight, (uint)DesktopHeight);
            NativeCore.freerdp_set_param_bool(settings, NativeCore.NlaSecurity, NlaSecurityEnabled ? 1 : 0);
            if (!string.IsNullOrEmpty(program))
            {
                NativeCore.freerdp_set_param_bool(settings, NativeCore.RemoteApplicationMode, 1);
                NativeCore.freerdp_set_param_string(settings, NativeCore.RemoteApplicationProgram, program);
                NativeCore.freerdp_set_param_string(settings, NativeCore.RemoteApplicationCmdLine, arguments);
            }

            m_clipboard = new Clipboard(m_instance);
            foreach (var listener in RdpListeners)
                m_clipboard.SetClipboardInterface(listener);
            m_clipboard.Load();

            if (NativeCore.freerdp_connect(m_instance) == 0)
            {
                Release();
                return RdpConnectError.InitiateConnection;
            }

            m_disconnecting = false;
            m_thread = new Thread(Serve) { IsBackground = true, Name = "RdpClient " + hostname };
            m_thread.Start();
            return RdpConnectError.NoError;
        }

        /// <summary>
        /// Serves the connection until it ends; then the listeners hear why.
        /// </summary>
        private void Serve()
        {
            int wait = 1000 / Math.Max(1, MaxFps);
            while (!m_disconnecting)
            {
                if (NativeCore.freerdp_check_fds(m_instance) == 0 || NativeCore.freerdp_shall_disconnect(m_instance) != 0)
                    break;
                Thread.Sleep(wait);
            }
            RdpError reason = m_disconnecting ? RdpError.ClientDisconnect : RdpError.ServerDisconnect;
            foreach (var listener in RdpListeners.ToArray())
                listener.RdpDisconnect(reason);
        }

        public void Disconnect()
        {
            if (m_instance == null)
                return;
            m_disconnecting = true;
            NativeCore.freerdp_disconnect(m_instance);
            m_thread?.Join();
            Release();
        }

        private void Release()
        {
            NativeCore.freerdp_context_free(m_instance);
            NativeCore.freerdp_free(m_instance);
            m_instance = null;
        }

        public void OnMouseEvent(ushort flags, ushort x, ushort y)
        {
            NativeCore.freerdp_input_send_mouse_event(m_instance->input, flags, x, y);
        }

        public void OnRawKeyboardEvent(ushort flags, ushort scanCode)
        {
            NativeCore.freerdp_input_send_keyboard_event(m_instance->input, flags, scanCode);
        }

        /// <summary>
        /// The client side of a jump asks the server to redraw areas (RDP Refresh Rect PDU).
        /// </summary>
        public void OnUpdateRefreshRect(byte count, IntPtr areas)
        {
            NativeCore.Slot<NativeCore.pRefreshRect>(m_instance->update, NativeCore.Update_RefreshRect)(m_instance->context, count, (void*)areas);
        }

        /// <summary>
        /// The client side of a jump stops or resumes the server's drawing (Suppress Output PDU).
        /// </summary>
        public void OnSuppressOutput(byte allow, IntPtr area)
        {
            NativeCore.Slot<NativeCore.pSuppressOutput>(m_instance->update, NativeCore.Update_SuppressOutput)(m_instance->context, allow, (void*)area);
        }

        public void SendClipboardFormats(ClipboardFormatList clipboardFormats) => m_clipboard.SendClipboardFormats(clipboardFormats);

        public void SendClipboardLockClipData(uint clipDataId) => m_clipboard.SendClipboardLockClipData(clipDataId);

        public void SendClipboardUnlockClipData(uint clipDataId) => m_clipboard.SendClipboardUnlockClipData(clipDataId);

        public byte[] GetClipboardData(ClipboardFormat format) => m_clipboard.GetClipboardData(format);

        public void SendClipboardDataResponse(byte[] data) => m_clipboard.SendClipboardDataResponse(data);

        public byte[] GetClipboardFileContents(uint streamId, uint lindex, uint flags, ulong position, uint requestedSize, uint clipDataId)
            => m_clipboard.GetClipboardFileContents(streamId, lindex, flags, position, requestedSize, clipDataId);

        public void SendClipboardFileContentsResponse(uint streamId, byte[] data) => m_clipboard.SendClipboardFileContentsResponse(streamId, data);
    }

    /// <summary>
    /// Hears the server's updates as FreeRDP hands them over, before any decoding.
    /// </summary>
    public interface IRawRdpListener
    {
        void RawBitmapUpdate(IntPtr rawBitmapUpdate);

        void RawPointerNew(IntPtr rawPointer);
    }
}
