namespace Zalmevik.Dravonex.Core.WindowsApi
{
    using System;

    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa384114(v=vs.85).aspx
    /// </summary>
    [Flags]
    public enum DefaultFlags : uint
    {
        /// <summary>
        /// none 
        /// </summary>
        None = 0x00000000,
        /// <summary>
        ///  Use the WinHTTP/WinInet DS mapper to perform client authentication with the provided certificate
        ///  https://msdn.microsoft.com/en-us/library/windows/desktop/aa384026(v=vs.85).aspx
        /// </summary>
        UseDsMapper = 0x00000001,
        /// <summary>
        /// force server certificate request regardless of what client requested 
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa383184(v=vs.85).aspx
        /// </summary>
        NegotiateClientCert = 0x00000002,
        /// <summary>
        /// no filter 
        /// </summary>
        NoRawFilter = 0x00000004                
    }
}
