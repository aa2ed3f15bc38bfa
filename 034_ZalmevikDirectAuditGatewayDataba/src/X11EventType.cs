namespace Zalmevik.DirectAudit.GatewayDatabase {
    /// <summary>
    ///  Enumeration used for the type-specific field for X11 events.
    /// </summary>
    public enum X11EventType {
        /// <summary>
        /// An X11 title change event recorded when the user application saves
        /// the updated window title text.
        /// </summary>
        TitleChange = 0x00,
        
        /// <summary>
        /// An X11 show event recorded when the user application shows a window
        /// and it gets the focus.
        /// </summary>
        Activate = 0x01
    }
}
