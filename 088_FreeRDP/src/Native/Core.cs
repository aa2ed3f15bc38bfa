// The FreeRDP 1.x native structures the binding passes by pointer. Fields the binding reads are
// mapped at their native offsets (64-bit process, each setting in its own 8-byte slot as the 1.x
// headers align them); the rest stay opaque and are only handed back to native code.
using System;
using System.Runtime.InteropServices;

namespace FreeRDP
{
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct rdpContext
    {
        [FieldOffset(0)]
        public freerdp* instance;
        [FieldOffset(8)]
        public freerdp_peer* peer;
        [FieldOffset(288)]
        public void* channels;
        [FieldOffset(296)]
        public rdpGraphics* graphics;
        [FieldOffset(304)]
        public rdpInput* input;
        [FieldOffset(312)]
        public rdpUpdate* update;
        [FieldOffset(320)]
        public rdpSettings* settings;
    }

    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct rdpSettings
    {
        [FieldOffset(641 * 8)]
        public IntPtr ShellWorkingDirectory;
        [FieldOffset(2115 * 8)]
        public IntPtr RemoteApplicationProgram;
        [FieldOffset(2118 * 8)]
        public IntPtr RemoteApplicationCmdLine;
        [FieldOffset(4800 * 8)]
        public int RedirectClipboard;
    }

    /// <summary>
    /// A channel message (winpr wMessage); clipboard and rail events start with one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct wMessage
    {
        public uint id;
        public void* context;
        public void* wParam;
        public void* lParam;
        public ulong time;
        public IntPtr Free;

        /// <summary>
        /// The message type is the low byte of the id; the class is the third byte.
        /// </summary>
        public uint GetMessageType() => id & 0xFF;

        public uint GetMessageClass() => (id >> 16) & 0xFF;
    }

    public struct rdpBitmap { }
    public struct rdpGlyph { }
    public struct rdpInput { }
    public struct rdpBrush { }
    public struct rdpGraphics { }
    public struct rdpUpdate { }
    public struct rdpBounds { }
    public struct rdpPointer { }
    public struct rectangle16 { }
    public struct BitmapUpdate { }
    public struct DeltaPoint { }
    public struct ChannelConnectedEventArgs { }
    public struct ChannelDisconnectedEventArgs { }

    /// <summary>
    /// Channel event classes of the 1.x event API (freerdp_event_new).
    /// </summary>
    public enum EventClass : ushort
    {
        Debug = 0,
        ClipChannel = 1,
        TsmfChannel = 2,
        RailChannel = 3
    }

    /// <summary>
    /// Clipboard channel event types.
    /// </summary>
    public enum ClipboardMessageType : uint
    {
        MonitorReady = 1,
        FormatList = 2,
        DataRequest = 3,
        DataResponse = 4,
        ClipCaps = 5,
        FilecontentsRequest = 6,
        FilecontentsResponse = 7,
        LockClipdata = 8,
        UnLockClipdata = 9
    }

    /// <summary>
    /// Memory that native code frees with free(): taken from the C runtime's malloc.
    /// </summary>
    public static unsafe class Memory
    {
        [DllImport("msvcrt", EntryPoint = "malloc", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr malloc(UIntPtr size);

        public static void* Malloc(int size)
        {
            IntPtr p = malloc((UIntPtr)size);
            if (p == IntPtr.Zero)
                throw new OutOfMemoryException();
            return (void*)p;
        }
    }

    /// <summary>
    /// FreeRDP's own log (wLog), under a tag.
    /// </summary>
    public static class RDP
    {
        public enum LogLevel : uint
        {
            TRACE = 0,
            DEBUG = 1,
            INFO = 2,
            WARN = 3,
            ERROR = 4,
            FATAL = 5,
            OFF = 6
        }

        [DllImport("libfreerdp", CallingConvention = CallingConvention.Cdecl)]
        public static extern void freerdp_log(string tag, LogLevel level, string message);
    }

    /// <summary>
    /// A format string and its arguments, formatted only when the text is asked for (a log that
    /// drops the level never pays for it).
    /// </summary>
    public class ArgsFormat
    {
        private readonly string m_format;
        private readonly object[] m_args;

        public ArgsFormat(string format, object[] args)
        {
            m_format = format;
            m_args = args;
        }

        public override string ToString()
        {
            return m_args == null || m_args.Length == 0 ? m_format : string.Format(m_format, m_args);
        }
    }
}

namespace FreeRDP.Native
{
    /// <summary>
    /// Secondary drawing orders the cache callbacks receive (opaque to the binding).
    /// </summary>
    public struct CacheBitmapOrder { }
    public struct CacheBitmapV2Order { }
    public struct CacheBitmapV3Order { }
    public struct CacheColorTableOrder { }
    public struct CacheGlyphOrder { }
    public struct CacheGlyphV2Order { }
    public struct CacheBrushOrder { }
}
