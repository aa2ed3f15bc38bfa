namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// These numbers travel on the wire, so they must not change. Each enum is its own number
    /// space: LogoffSignal is 53 in one and 54 in another.
    /// </summary>
    public class RfbConstants
    {
        public enum ClientMessage : byte
        {
            SetPixelFormat              = 0,
            SetEncodings                = 2,
            FramebufferUpdateRequest    = 3,
            KeyEvent                    = 4,
            PointerEvent                = 5,
            CutText                     = 6,
            SessionID                   = 50,
            SessionGuid                 = 51,
        };

        public enum RectangleTypes : int
        {
            Raw             =  0,
            CopyRect        =  1,
            RRE             =  2,
            CoRRE           =  4,
            Hextile         =  5,
            Zlib            =  6,
            Tight           =  7,
            TRLE            = 15,
            ZRLE            = 16,
            WindowAuditData = 51,
            PauseResume     = 52,
            /// <summary>
            /// Negative values are RFB pseudo-encodings, not pixel data.
            /// </summary>
            DesktopSize     = -223,
            Cursor          = -239,
            LogoffSignal    = 53,
        };

        public enum ServerMessage : byte
        {
            FrameBufferUpdate   = 0,
            SetColorMapEntries  = 1,

            Bell                = 2,
            CutText             = 3,     // From the server to the client
            SessionID           = 50,
            WindowsAuditData    = 51,
            Suspend             = 52,    // To mark a user left their desktop while the desktop video is being recorded.
            Resume              = 53,    // To mark the user resume to the desktop after suspend (left).
            LogoffSignal        = 54,
        };
    }
}
