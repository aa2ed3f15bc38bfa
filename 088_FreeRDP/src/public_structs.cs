/*
 * Interop declarations that bind managed code to the native RDP library. They cover Cdecl callback
 * delegates for client, peer, listener, input, channel, window and drawing hooks, plus structs
 * that mirror native memory. The native structs hold callbacks as IntPtr fields. A delegate of the
 * matching type, marshalled to a function pointer, can fill such a slot, and that delegate must
 * stay referenced while native code may call it, or its thunk is collected. freerdp fixes every
 * field at an explicit byte offset, while the others rely on sequential order. A mismatch with the
 * native layout therefore misreads memory rather than failing.
 */
using System;
using System.Runtime.InteropServices;
using FreeRDP.Native;

namespace FreeRDP
{
	/// <summary>
	/// Credentials arrive as raw IntPtr values rather than strings, so the handler works on native
	/// memory directly. The bool result is marshalled as a 4-byte BOOL by default.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate bool pAuthenticate(freerdp* instance, IntPtr username, IntPtr password, IntPtr domain);
    /// <summary>
    /// Context lifetime hooks receive both the instance and its context pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pContextNew(freerdp* instance, rdpContext* context);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pContextFree(freerdp* instance, rdpContext* context);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pBeginPaint(rdpContext* context);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pEndPaint(rdpContext* context);
    /// <summary>
    /// update points to a decoded BitmapUpdate owned by the caller.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pBitmapUpdate(rdpContext* context, BitmapUpdate* update);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pBitmap_New(rdpContext* context, rdpBitmap* bitmap);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pBitmap_Free(rdpContext* context, rdpBitmap* bitmap);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pBitmap_Paint(rdpContext* context, rdpBitmap* bitmap);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pBitmap_Decompress(rdpContext* context, rdpBitmap* bitmap);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pBitmap_SetSurface(rdpContext* context, rdpBitmap* bitmap);
	/// <summary>
	/// The glyph callbacks pass the target position as x and y; the draw-begin and draw-end forms
	/// also pass background and foreground colors as raw uint values.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pGlyph_New(rdpContext* context, rdpGlyph* glyph);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pGlyph_Free(rdpContext* context, rdpGlyph* glyph);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pGlyph_Draw(rdpContext* context, rdpGlyph* glyph, int x, int y);
	public unsafe delegate void pGlyph_BeginDraw(rdpContext* context, rdpGlyph* glyph, int x, int y, uint bgcolor, uint fgcolor);
    public unsafe delegate void pGlyph_EndDraw(rdpContext* context, rdpGlyph* glyph, int x, int y, uint bgcolor, uint fgcolor);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pGraphicsRegisterPointer(rdpGraphics* graphics, rdpPointer* pointer);
	public unsafe delegate void pPointerUpdateNew(rdpContext* context, PointerNewUpdate* pointer);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pGraphicsRegisterBitmap(rdpGraphics* graphics, rdpBitmap* bitmap);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pGraphicsRegisterGlyph(rdpGraphics* graphics, rdpGlyph* glyph);
    
    /// <summary>
    /// Sequential layout of three string pointers, each followed by an int length, then Flags. On
    /// 64-bit each int after a pointer is padded to 8 bytes, so Domain sits at 16, Password at 32,
    /// Flags at 44, and the struct is 48 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SEC_WINNT_AUTH_IDENTITY
    {
        public IntPtr User;
        public int UserLength;
        public IntPtr Domain;
        public int DomainLength;
        public IntPtr Password;
        public int PasswordLength;
        /// <summary>
        /// Takes a SEC_WINNT_AUTH_IDENTITY_FLAGS value, which tells how the three string pointers
        /// are encoded.
        /// </summary>
        public int Flags;
    }

    /// <summary>
    /// Explicit values keep the ANSI and Unicode markers fixed at 1 and 2 whatever the member
    /// order.
    /// </summary>
    public enum SEC_WINNT_AUTH_IDENTITY_FLAGS : int
    {
        ANSI = 1,
        UNICODE = 2
    }

    /// <summary>
    /// Offsets are bytes from the struct start and must equal the native layout. Adjacent pointers
    /// sit 8 bytes apart, as with context at 0 and pClientEntryPoints at 8, which fits only 64-bit
    /// pointers. Gaps such as bytes 16 to 127 have no managed field. The managed size ends at
    /// RecvChannelData, 520 plus 8 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct freerdp
    {
        private const int Offset_context = 0;
        private const int Offset_pClientEntryPoints = 8;
        private const int Offset_input = 128;
        private const int Offset_update = 136;
        private const int Offset_settings = 144;
        private const int Offset_ContextSize = 256;
        private const int Offset_ContextNew = 264;
        private const int Offset_ContextFree = 272;
        private const int Offset_PreConnect = 384;
        private const int Offset_PostConnect = 392;
        private const int Offset_Authenticate = 400;
        private const int Offset_VerifyCertificate = 408;
        private const int Offset_VerfifyChangedCertificate = 416;
        private const int Offset_VerfifyX509Certificate = 424;
        private const int Offset_LoginErrorInfo = 432;
        private const int Offset_PostDisconnect = 440;
        private const int Offset_GatewayAuthenticate = 448;
        private const int Offset_SendChannelData = 512;
        private const int Offset_RecvChannelData = 520;

        [FieldOffset(Offset_context)]
        public rdpContext* context;
        [FieldOffset(Offset_pClientEntryPoints)]
        public IntPtr pClientEntryPoints;
        [FieldOffset(Offset_input)]
        public IntPtr input;
        [FieldOffset(Offset_update)]
        public rdpUpdate* update;
        [FieldOffset(Offset_settings)]
        public rdpSettings* settings;
        /// <summary>
        /// Pointer-sized and unsigned, so on 64-bit it fills exactly the 8 bytes from 256 up to
        /// ContextNew at 264.
        /// </summary>
        [FieldOffset(Offset_ContextSize)]
        public UIntPtr ContextSize;
        [FieldOffset(Offset_ContextNew)]
        public IntPtr ContextNew;
        [FieldOffset(Offset_ContextFree)]
        public IntPtr ContextFree;
        [FieldOffset(Offset_PreConnect)]
        public IntPtr PreConnect;
        [FieldOffset(Offset_PostConnect)]
        public IntPtr PostConnect;
        [FieldOffset(Offset_Authenticate)]
        public IntPtr Authenticate;
        [FieldOffset(Offset_VerifyCertificate)]
        public IntPtr VerifyCertificate;
        [FieldOffset(Offset_VerfifyChangedCertificate)]
        public IntPtr VerfifyChangedCertificate;
        [FieldOffset(Offset_VerfifyX509Certificate)]
        public IntPtr VerfifyX509Certificate;
        [FieldOffset(Offset_LoginErrorInfo)]
        public IntPtr LoginErrorInfo;
        [FieldOffset(Offset_PostDisconnect)]
        public IntPtr PostDisconnect;
        [FieldOffset(Offset_GatewayAuthenticate)]
        public IntPtr GatewayAuthenticate;
        [FieldOffset(Offset_SendChannelData)]
        public IntPtr SendChannelData;
        [FieldOffset(Offset_RecvChannelData)]
        public IntPtr RecvChannelData; 
    }

    /// <summary>
    /// With no StructLayout attribute, C# uses sequential layout with natural alignment. hostname
    /// is an inline 50-byte buffer, so on 64-bit the context pointer (8 bytes), sockfd (4) and
    /// hostname end at offset 62, and input is padded up to 64. Field order and sizes must track
    /// the native peer struct.
    /// </summary>
    public unsafe struct freerdp_peer
    {
        public rdpContext* context;
        public int sockfd;
        public fixed byte hostname[50];
        public rdpInput* input;
        public rdpUpdate* update;
        public rdpSettings* settings;
        public IntPtr ContextExtra;
        /// <summary>
        /// Declared long, so it is 8 bytes on every platform, unlike the pointer fields around it.
        /// </summary>
        public long ContextSize;
        public IntPtr ContextNew;
        public IntPtr ContextFree;
        public IntPtr Initialize;
        public IntPtr GetFileDescriptor;
        public IntPtr GetEventHandle;
        public IntPtr GetReceiveEventHandle;
        public IntPtr CheckFileDescriptor;
        public IntPtr Close;
        public IntPtr Disconnect;
        public IntPtr Capabilities;
        public IntPtr PostConnect;
        public IntPtr Activate;
        public IntPtr Logon;
        public IntPtr Log;
        public IntPtr SendChannelData;
        public IntPtr ReceiveChannelData;
        public int pId;
        public uint ack_frame_id;
        public int local;
        public int connected;
        public IntPtr activated;
        public IntPtr authenticated;
        /// <summary>
        /// Embedded by value, so the identity fields lie inline inside the peer struct instead of
        /// behind a pointer.
        /// </summary>
        public SEC_WINNT_AUTH_IDENTITY identity;
        public IntPtr IsWriteBlocked;
        public IntPtr DrainOutputBuffer;
    }

    /// <summary>
    /// colorPtrAttr is held inline, so its fields follow xorBpp directly in sequential order.
    /// </summary>
    public struct PointerNewUpdate
    {
        public uint xorBpp;
        public PointerColorUpdate colorPtrAttr;
    }
    	
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pInitialize(freerdp_peer* peer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate bool pPeerPostConnect(freerdp_peer* peer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate bool pPeerActivate(freerdp_peer* peer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate bool pClose(freerdp_peer* peer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pDisconnect(freerdp_peer* peer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate bool pPeerCheckFileDescriptor(freerdp_peer* peer);
    /// <summary>
    /// identity points to the credential block; automatic arrives as a plain int.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate bool pPeerLogon(freerdp_peer* peer,
        SEC_WINNT_AUTH_IDENTITY* identity, int automatic);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate bool pPreConnect(freerdp* instance);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate bool pPostConnect(freerdp* instance);
    
   	/// <summary>
   	/// Only IntPtr fields, so on 64-bit each sits 8 bytes after the previous one: Open at 48,
   	/// PeerAccepted at 96, Log at 104.
   	/// </summary>
   	[StructLayout(LayoutKind.Sequential)]
    public unsafe struct freerdp_listener {
		public IntPtr info;
		public IntPtr listener;
		public IntPtr param1;
		public IntPtr param2;
		public IntPtr param3;
		public IntPtr param4;
		public IntPtr Open;
		public IntPtr OpenLocal;
		public IntPtr GetFileDescriptor;
		public IntPtr GetEventHandles;
		public IntPtr CheckFileDescriptor;
		public IntPtr Close;
		public IntPtr PeerAccepted;
		public IntPtr Log;
	}
	
	/// <summary>
	/// A C# char is a 2-byte UTF-16 unit, so bind_address is read as UTF-16 text, not as single
	/// bytes.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pListenerOpen(freerdp_listener* instance, char* bind_address, ushort port);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pListenerClose(freerdp_listener* instance);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate bool pCheckFileDescriptor(freerdp_listener* instance);
	/// <summary>
	/// The second parameter, named context, is the freerdp_peer of the accepted connection.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pPeerAccepted(freerdp_listener* instance, freerdp_peer* context);
    
    /// <summary>
    /// data and size describe one buffer, and totalSize is passed separately; the int result goes
    /// back to the native caller.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate int pReceiveChannelData(freerdp* instance, ushort channelId,
		byte* data, int size, int flags, int totalSize);
	/// <summary>
	/// count is a byte, so one call can carry at most 255 rectangle16 entries at areas.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate void pRefreshRect(rdpContext* context, byte count, rectangle16* areas);
    
    /// <summary>
    /// level crosses as LogLevel's int backing, so native values 0 to 4 map to Debug through
    /// VerboseDebug; the parameter name messasge is kept as declared.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void pLog(LogLevel level, string tag, string messasge);
        
    /// <summary>
    /// The basic and extended mouse callbacks share one signature, with coordinates as unsigned
    /// 16-bit values.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pMouseEvent(rdpInput* input, ushort flags, ushort x, ushort y);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pExtendedMouseEvent(rdpInput* input, ushort flags, ushort x, ushort y);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pKeyboardEvent(rdpInput* input, ushort flags, ushort code);

    /// <summary>
    /// Both channel event handlers take an untyped context pointer along with the event arguments.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pChannelConnectedEventHandler(void* context, ChannelConnectedEventArgs* e);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pChannelDisconnectedEventHandler(void* context, ChannelDisconnectedEventArgs* e);

    /// <summary>
    /// The window-order callbacks take orderInfo and their payloads as IntPtr rather than typed
    /// pointers, so callers cast them themselves.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pMonitoredDesktop(rdpContext* context, IntPtr orderInfo, IntPtr monitored_desktop);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pNonMonitoredDesktop(rdpContext* context, IntPtr orderInfo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pNotifyIconCreate(rdpContext* context, IntPtr orderInfo, IntPtr notify_icon_state);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pNotifyIconDelete(rdpContext* context, IntPtr orderInfo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void pNotifyIconUpdate(rdpContext* context, IntPtr orderInfo, IntPtr notify_icon_state);

    /// <summary>
    /// The bool result is marshalled as a 4-byte BOOL, as in the other bool-returning callbacks.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate bool pOpaqueRect(rdpContext* context, OpaqueRectOrder* rect);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate bool pScrBlt(rdpContext* context, ScrBltOrder* rect);
    
    /// <summary>
    /// The two leading fields are followed by twenty IntPtr slots in sequential order, so on 64-bit
    /// ClientExecute is at 16 and ServerGetAppIdResponse is at 168. The slot order differs from the
    /// RailMessageType numbering, because HandshakeEx follows ServerHandshake here, so slot
    /// positions cannot be derived from enum values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct RailClientContext
    {
        public void* handle;
        public IntPtr custom;
        public IntPtr ClientExecute;
        public IntPtr ClientActivate;
        public IntPtr ClientSystemParam;
        public IntPtr ServerSystemParam;
        public IntPtr ClientSystemCommand;
        public IntPtr ClientHandshake;
        public IntPtr ServerHandshake;
        public IntPtr ClientHandshakeEx;
        public IntPtr ServerHandshakeEx;
        public IntPtr ClientNotifyEvent;
        public IntPtr ClientWindowMove;
        public IntPtr ServerLocalMoveSize;
        public IntPtr ServerMinMaxInfo;
        public IntPtr ClientInformation;
        public IntPtr ClientSystemMenu;
        public IntPtr ClientLanguageBarInfo;
        public IntPtr ServerLanguageBarInfo;
        public IntPtr ServerExecuteResult;
        public IntPtr ClientGetAppIdRequest;
        public IntPtr ServerGetAppIdResponse;
    }
    
    /// <summary>
    /// Four unsigned 16-bit edges, 8 bytes in all, so coordinates range from 0 to 65535.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECTANGLE_16
    {
        public ushort left;
        public ushort top;
        public ushort right;
        public ushort bottom;
    }  
    
    /// <summary>
    /// On 64-bit, flags takes 2 bytes and exeOrFile is aligned to 8. Each RAIL_UNICODE_STRING is 16
    /// bytes, which puts workingDir at 24, arguments at 40 and RemoteApplicationProgram at 56.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct RAIL_EXEC_ORDER
    {
        public ushort flags;
        public RAIL_UNICODE_STRING exeOrFile;
        public RAIL_UNICODE_STRING workingDir;
        public RAIL_UNICODE_STRING arguments;
        public IntPtr RemoteApplicationProgram;
        public IntPtr RemoteApplicationWorkingDir;
        public IntPtr RemoteApplicationArguments;
    }
    
    /// <summary>
    /// The two ushorts and rawResult fill the first 8 bytes, so exeOrFile starts at offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RAIL_EXEC_RESULT_ORDER
    {
        public ushort flags;
        public ushort execResult;
        public uint rawResult;
        public RAIL_UNICODE_STRING exeOrFile;
    }  
    
    [StructLayout(LayoutKind.Sequential)]
    public struct RAIL_HANDSHAKE_ORDER
    {
        public uint buildNumber;
    }  
    
    [StructLayout(LayoutKind.Sequential)]
    public struct RAIL_UNICODE_STRING
    {
        public ushort length;
        public IntPtr @string;
    }   

    [StructLayout(LayoutKind.Sequential)]
    public struct RAIL_CLIENT_STATUS_ORDER
    {
        public uint flags;
    }  
    
    /// <summary>
    /// colorSchemeLength is kept separately from the length inside colorScheme.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RAIL_HIGH_CONTRAST
    {
        public uint flags;
        public uint colorSchemeLength;
        public RAIL_UNICODE_STRING colorScheme;
    }
    
    [StructLayout(LayoutKind.Sequential)]
    public struct RAIL_SYSPARAM_ORDER
    {
        public uint param;
        public uint @params;
        public int dragFullWindows;
        public int keyboardCues;
        public int keyboardPref;
        public int mouseButtonSwap;
        public RECTANGLE_16 workArea;
        public RECTANGLE_16 displayChange;
        public RECTANGLE_16 taskbarPos;
        public RAIL_HIGH_CONTRAST highContrast;
        public int setScreenSaveActive;
        public int setScreenSaveSecure;
    }
    
    [StructLayout(LayoutKind.Sequential)]
    public struct RDP_CB_CLIP_CAPS
    {
        /// <summary>
        /// Every clipboard event struct here starts with a wMessage header, so sequential layout
        /// puts that header at offset zero.
        /// </summary>
        public wMessage channelEvent;
        public uint capabilities;
    }  
    
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct RDP_CB_DATA_REQUEST_EVENT
    {
        public wMessage channelEvent;
        public uint format;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct RDP_CB_DATA_RESPONSE_EVENT
    {
        public wMessage channelEvent;
        /// <summary>
        /// data and size describe the returned buffer, which sits outside the struct.
        /// </summary>
        public byte* data;
        public uint size;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct RDP_CB_FILECONTENTS_REQUEST_EVENT
    {
        public wMessage channelEvent;
        public uint streamId;
        public uint lindex;
        public uint dwFlags;
        /// <summary>
        /// The low and high halves read together as one 64-bit offset: high 1 and low 16 give
        /// 4294967312.
        /// </summary>
        public uint nPositionLow;
        public uint nPositionHigh;
        public uint cbRequested;
        public uint clipDataId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct RDP_CB_FILECONTENTS_RESPONSE_EVENT
    {
        public wMessage channelEvent;
        public byte* data;
        public uint size;
        public uint streamId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct RDP_CB_FORMAT_LIST_EVENT
    {
        public wMessage channelEvent;
        /// <summary>
        /// formats points to num_formats entries; the raw format bytes and their size travel
        /// alongside.
        /// </summary>
        public uint* formats;
        public ushort num_formats;
        public byte* raw_format_data;
        public uint raw_format_data_size;
        public bool raw_format_unicode;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RDP_CB_LOCK_CLIPDATA_EVENT
    {
        public wMessage channelEvent;
        /// <summary>
        /// Lock and unlock carry only the clipDataId that pairs them.
        /// </summary>
        public uint clipDataId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RDP_CB_MONITOR_READY_EVENT
    {
        public wMessage channelEvent;
        public uint capabilities;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RDP_CB_UNLOCK_CLIPDATA_EVENT
    {
        public wMessage channelEvent;
        public uint clipDataId;
    }
}
