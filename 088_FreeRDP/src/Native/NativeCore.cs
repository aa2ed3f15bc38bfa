using System;
using System.Runtime.InteropServices;

namespace FreeRDP
{
    /// <summary>
    /// The exported FreeRDP 1.x core calls the managed client and server make (libfreerdp), and the
    /// setting ids (settings.h) they set. Callbacks held in native structures (the update
    /// interface's drawing calls, the listener's and the peer's entry points) are reached through
    /// their pointer-sized slots.
    /// </summary>
    internal static unsafe class NativeCore
    {
        private const string Lib = "libfreerdp";

        internal const int ServerPort = 19;
        internal const int ServerHostname = 20;
        internal const int Username = 21;
        internal const int Password = 22;
        internal const int Domain = 23;
        internal const int DesktopWidth = 1025;
        internal const int DesktopHeight = 1026;
        internal const int NlaSecurity = 1089;
        internal const int RemoteApplicationMode = 2112;
        internal const int RemoteApplicationProgram = 2115;
        internal const int RemoteApplicationCmdLine = 2118;
        internal const int CertificateFile = 1410;
        internal const int PrivateKeyFile = 1411;

        // slots of rdpInput
        internal const int Input_KeyboardEvent = 17;
        internal const int Input_MouseEvent = 19;

        // slots of rdpUpdate and of the update tables it points to
        internal const int Update_BeginPaint = 16;
        internal const int Update_EndPaint = 17;
        internal const int Update_SetBounds = 18;
        internal const int Update_BitmapUpdate = 21;
        internal const int Update_RefreshRect = 24;
        internal const int Update_SuppressOutput = 25;
        internal const int Update_pointer = 32;
        internal const int Update_primary = 33;
        internal const int Pointer_PointerNew = 19;
        internal const int Primary_ScrBlt = 18;
        internal const int Primary_OpaqueRect = 19;

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern freerdp* freerdp_new();

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void freerdp_free(freerdp* instance);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int freerdp_context_new(freerdp* instance);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void freerdp_context_free(freerdp* instance);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int freerdp_connect(freerdp* instance);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int freerdp_disconnect(freerdp* instance);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int freerdp_check_fds(freerdp* instance);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int freerdp_shall_disconnect(freerdp* instance);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int freerdp_set_param_bool(rdpSettings* settings, int id, int param);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int freerdp_set_param_uint32(rdpSettings* settings, int id, uint param);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int freerdp_set_param_string(rdpSettings* settings, int id, [MarshalAs(UnmanagedType.LPStr)] string param);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint freerdp_get_param_uint32(rdpSettings* settings, int id);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void freerdp_input_send_keyboard_event(IntPtr input, ushort flags, ushort code);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void freerdp_input_send_mouse_event(IntPtr input, ushort flags, ushort x, ushort y);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern freerdp_listener* freerdp_listener_new();

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void freerdp_listener_free(freerdp_listener* listener);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void freerdp_peer_context_new(freerdp_peer* peer);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void freerdp_peer_context_free(freerdp_peer* peer);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void freerdp_peer_free(freerdp_peer* peer);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr WTSCreateVirtualChannelManager(freerdp_peer* client);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int WTSVirtualChannelManagerCheckFileDescriptor(IntPtr vcm);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void WTSDestroyVirtualChannelManager(IntPtr vcm);

        /// <summary>
        /// The function held in slot <paramref name="slot"/> of a native structure.
        /// </summary>
        internal static T Slot<T>(void* table, int slot) where T : class
        {
            IntPtr function = ((IntPtr*)table)[slot];
            if (function == IntPtr.Zero)
                throw new InvalidOperationException("FreeRDP has no entry point in slot " + slot);
            return Marshal.GetDelegateForFunctionPointer(function, typeof(T)) as T;
        }

        internal static void* Table(void* table, int slot) => (void*)((IntPtr*)table)[slot];

        /// <summary>
        /// Puts a managed callback into slot <paramref name="slot"/> of a native structure.
        /// </summary>
        internal static void SetSlot(void* table, int slot, Delegate callback)
        {
            ((IntPtr*)table)[slot] = Marshal.GetFunctionPointerForDelegate(callback);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void pContextCall(rdpContext* context);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void pContextOrder(rdpContext* context, void* order);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void pPeerAccepted(freerdp_listener* listener, freerdp_peer* client);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void pRefreshRect(rdpContext* context, byte count, void* areas);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void pSuppressOutput(rdpContext* context, byte allow, void* area);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void pInputKeyboard(rdpInput* input, ushort flags, ushort code);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void pInputMouse(rdpInput* input, ushort flags, ushort x, ushort y);
    }
}
