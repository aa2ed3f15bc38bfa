namespace Zalmevik.Cloud.Core.ADProxy
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The layout matches the native HTTP Server API version structure: two 16-bit fields packed at
    /// 2 bytes, 4 bytes in total.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct HttpApiVersion
    {
        /// <summary>
        /// Gets or sets the major version number of the HTTP Server API.
        /// </summary>
        public UInt16 HttpApiMajorVersion;
        /// <summary>
        /// Gets or sets the minor version number of the HTTP Server API.
        /// </summary>
        public UInt16 HttpApiMinorVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpApiVersion"/> struct.
        /// </summary>
        /// <param name="majorVersion">The major version number.</param>
        /// <param name="minorVersion">The minor version number.</param>
        public HttpApiVersion(UInt16 majorVersion, UInt16 minorVersion)
            : this()
        {
            HttpApiMajorVersion = majorVersion;
            HttpApiMinorVersion = minorVersion;
        }
    }
}
