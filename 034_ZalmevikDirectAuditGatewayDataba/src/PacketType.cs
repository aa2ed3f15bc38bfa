namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// Type of input/output data.
    /// </summary>
    public enum PacketType
    {
        /// <summary>
        /// An unknown error type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// A window size change packet.
        /// </summary>
        ResizeWindow = 1,

        /// <summary>
        /// Standard Input.
        /// </summary>
        StandardIn = 2,

        /// <summary>
        /// Standard Output.
        /// </summary>
        StandardOut =3,

        /// <summary>
        ///Standard Error
        /// </summary>
        StandardError =4
    }
}
