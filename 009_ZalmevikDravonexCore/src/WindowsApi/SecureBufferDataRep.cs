namespace Zalmevik.Dravonex.Core.WindowsApi
{
    /// <summary>
    /// Security data representation enumeration.
    /// </summary>
    public enum SecureBufferDataRep
    {
        /// <summary>
        /// Implements the Native.
        /// </summary>
        Native = 0x00000010,
        /// <summary>
        /// Implements the Network.
        /// </summary>
        Network = 0x00000000
    }
}
