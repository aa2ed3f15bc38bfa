using System;

namespace FreeRDP
{
    public interface ILogger
    {
        void Log(LogLevel level, string format, params object[] args);
    }

    /// <summary>
    /// The client side's clipboard events, from the remote server.
    /// </summary>
    public interface IClipboardListener
    {
        void ClipboardMonitorReady();
        void ClipboardReceiveFormatList(ClipboardFormatList clipboardFormats);
        void ClipboardLockClipData(uint clipDataId);
        void ClipboardUnlockClipData(uint clipDataId);
        void ClipboardDataRequest(ClipboardFormat clipboardFormat);
        void ClipboardFileContentsRequest(uint streamId, uint lindex, uint flags, ulong position, uint requestedSize, uint clipDataId);
        void Log(LogLevel level, string format, params object[] args);
    }

    /// <summary>
    /// The server side's clipboard events, from the connected client.
    /// </summary>
    public interface IClipboardServerListener
    {
        void ClipboardServerFormatList(ClipboardFormatList clipboardFormats);
        void ClipboardServerLockClipData(uint clipDataId);
        void ClipboardServerUnlockClipData(uint clipDataId);
        void ClipboardServerDataRequest(ClipboardFormat clipboardFormat);
        void ClipboardServerFileContentsRequest(uint streamId, uint lindex, uint flags, ulong position, uint requestedSize, uint clipDataId);
        void Log(LogLevel level, string format, params object[] args);
    }

    /// <summary>
    /// Clipboard format ids (standard Windows formats; registered formats carry other ids).
    /// </summary>
    public enum ClipboardFormat : uint
    {
        Text = 1,
        Bitmap = 2,
        MetafilePict = 3,
        Sylk = 4,
        Dif = 5,
        Tiff = 6,
        OemText = 7,
        Dib = 8,
        Palette = 9,
        PenData = 10,
        Riff = 11,
        Wave = 12,
        UnicodeText = 13,
        EnhMetafile = 14,
        HDrop = 15,
        Locale = 16,
        DibV5 = 17
    }

    /// <summary>
    /// A format offered on the clipboard: its id and, for a registered format, its name.
    /// </summary>
    public class ClipboardFormatName
    {
        public uint Id { get; set; }
        public string Name { get; set; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? Id.ToString() : $"{Id}:{Name}";
    }

    /// <summary>
    /// General capability flags of the clipboard channel (CB_*).
    /// </summary>
    [Flags]
    public enum ClipboardCapabilities : uint
    {
        None = 0,
        UseLongFormatNames = 0x2,
        StreamFileclipEnabled = 0x4,
        FileclipNoFilePaths = 0x8,
        CanLockClipdata = 0x10
    }
}
