namespace Zalmevik.Dravonex.Core.WindowsApi
{
    /// <summary>
    /// Security buffer type enumeration.
    /// </summary>
    public enum BufferType
    {
        /// <summary>
        /// Implements the Empty.
        /// </summary>
        Empty = 0,
        /// <summary>
        /// Implements the Data.
        /// </summary>
        Data = 1,
        /// <summary>
        /// Implements the Token.
        /// </summary>
        Token = 2,
        /// <summary>
        /// Implements the Parameters.
        /// </summary>
        Parameters = 3,
        /// <summary>
        /// Implements the Missing.
        /// </summary>
        Missing = 4,
        /// <summary>
        /// Implements the Extra.
        /// </summary>
        Extra = 5,
        /// <summary>
        /// Implements the Trailer.
        /// </summary>
        Trailer = 6,
        /// <summary>
        /// Implements the Header.
        /// </summary>
        Header = 7,
        /// <summary>
        /// Implements the Padding.
        /// </summary>
        Padding = 9,
        /// <summary>
        /// Implements the Stream.
        /// </summary>
        Stream = 10,
        /// <summary>
        /// Implements the ChannelBindings.
        /// </summary>
        ChannelBindings = 14,
        /// <summary>
        /// Implements the TargetHost.
        /// </summary>
        TargetHost = 16,
        /// <summary>
        /// Implements the ReadOnlyFlag.
        /// </summary>
        ReadOnlyFlag = unchecked((int)0x80000000),
        /// <summary>
        /// Implements the ReadOnlyWithChecksum.
        /// </summary>
        ReadOnlyWithChecksum = 0x10000000               
    }
}
