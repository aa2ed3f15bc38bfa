using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables {
    /// <summary>
    /// X11 Database format table
    /// </summary><remarks>This table defines the X11 capture format used in the capture.</remarks>
    [View("X11CaptureFormat")]
    public enum X11CaptureFormat {
        #region Identity
        /// <summary>The unique ID of the X11 capture format record in the parent session.</summary>
        [Column(SqlDbType.BigInt)]
        Id,
        #endregion

        #region Indexing
        /// <summary>The session ID of the parent session.</summary>
        [Column(SqlDbType.UniqueIdentifier)]
        SessionId,

        /// <summary>The pixel type of the pixel buffer for captured images.</summary>
        /// <remarks>See X11, 3.2 Pixel Formats.</remarks>
        [Column(SqlDbType.SmallInt)]
        PixelFormat,

        /// <summary>Complete color map for captured images if using a pseudo color format.</summary>
        /// <remarks>This field may contain lots of information and can be very time consuming to calculate.  For this
        /// reason this field is only initialized when the captures are to audited or if the data is in the use
        /// capture output format<hpara>See X11, 3.1 Colormaps.</hpara></remarks>
        [Column(SqlDbType.VarBinary, 2048, true)]
        ColorMap,
        #endregion}
    }

    /// <summary>This table defines the X11 data events recorded in the X11 capture session.</summary>
    [View("X11Data")]
    public enum X11Data {
        #region Identity
        /// <summary>The unique ID number of the X11 data record in the parent X11 capture session</summary>
        [Column(SqlDbType.BigInt)]
        Id,
        #endregion

        #region Indexing
        /// <summary>The session ID of the X11 capture session that owns this data event record</summary>
        [Column(SqlDbType.UniqueIdentifier)]
        SessionId,
        #endregion

        #region Application Data
        /// <summary>The sequence number for this X11 data event</summary>
        /// <remarks>This number defines the time-order of events in the X11 capture session and should
        /// align events uniquely if they occur at the same time</remarks>
        [Column(SqlDbType.Int)]
        SequenceNumber,

        /// <summary>The time in which the data event occured (using server time base)</summary>
        /// <remarks>This value is usually 0 for various X11 message types which are associated with interactive
        /// events. This value is usually non-zero for message type with passive or data (image) updates.</remarks>
        [Column(SqlDbType.BigInt)]
        SystemTime,

        /// <summary>The application (tester) system time when the event occured</summary>
        /// <remarks>This value is usually 0 for various X11 message types which are associated with interactive
        /// events. This value is usually non-zero for message type with passive or data (image) updates.</remarks>
        [Column(SqlDbType.BigInt)]
        TimeStamp,

        /// <summary>The binary data of the data event which includes the XML definition of the X11 message</summary>
        /// <remarks>See X11, 6.2 Events and HDDP X11 Session Design.  The format of the binary data is defined
        /// in X, Appendix B Data Extensions and HDDP X11 Session Design.</remarks>
        [Column(SqlDbType.VarBinary, -1)]
        Data,

        /// <summary>The size of the data event.</summary>
        [Column(SqlDbType.BigInt, true)]
        Size,

        /// <summary>The thumbprint of the record.</summary>
        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint,
        #endregion}
    }

    /// <summary>This table defines the X11 event events recorded in the X11 capture session.</summary>
    [View("X11Event")]
    public enum X11Event {
        #region Identity
        /// <summary>The unique ID number of the X11 event record in the parent capture session</summary>
        [Column(SqlDbType.BigInt)]
        Id,
        #endregion

        #region Indexing
        /// <summary>The session ID of the X11 capture session that owns this event event record</summary>
        [Column(SqlDbType.UniqueIdentifier)]
        SessionId,
        #endregion

        #region Application Data
        /// <summary>The sequence number for this X11 event event</summary>
        /// <remarks>This number defines the time-order of events in the X11 capture session and should
        /// align events uniquely if they occur at the same time</remarks>
        [Column(SqlDbType.Int)]
        SequenceNumber,

        /// <summary>The time in which the event event occured (using server time base)</summary>
        /// <remarks>This value is usually 0 for various X11 message types which are associated with interactive
        /// events. This value is usually non-zero for message type with passive or data (image) updates.</remarks>
        [Column(SqlDbType.BigInt)]
        SystemTime,

        /// <summary>The application (tester) system time when the event occured</summary>
        /// <remarks>This value is usually 0 for various X11 message types which are associated with interactive
        /// events. This value is usually non-zero for message type with passive or data (image) updates.</remarks>
        [Column(SqlDbType.BigInt)]
        TimeStamp,

        /// <summary>The type of X11 event event</summary>
        /// <remarks>The event types are defined in <see cref="Zalmevik.DirectAudit.GatewayDatabase.X11EventType"/></remarks>
        [Column(SqlDbType.TinyInt)]
        Event,

        /// <summary>The process ID that created the window</summary>
        /// <remarks>This event is captured if supported on the target machine.</remarks>
        [Column(SqlDbType.Int)]
        Pid,

        /// <summary>The executed binary image name path and filename</summary>
        /// <remarks>This event is captured if supported on the target machine.</remarks>
        [Column(SqlDbType.NVarChar, 512, true)]
        Module,

        /// <summary>The application window title</summary>
        /// <remarks>An application window title might be insufficient in some use cases to properly describe some
        /// application image.  For this reason any text change or window activate event will cause the 
        /// title text of the window to be represented.</remarks>
        [Column(SqlDbType.NVarChar, -1, true)]
        Text,

        /// <summary>The size of the data event.</summary>
        [Column(SqlDbType.BigInt, true)]
        Size,

        /// <summary>The thumbprint of the record.</summary>
        [Column(SqlDbType.NVarChar, 40, true)]
        Thumbprint,
        #endregion}
    }
}
