using System;
using System.Runtime.InteropServices;


namespace Zalmevik.Dravonex.Core.WindowsApi
{
    // see https://msdn.microsoft.com/en-us/library/windows/desktop/aa379820(v=vs.85).aspx
    /// <summary>
    /// Wrapper for "SecBufferDesc"  inorder to directly used by function that requires
    /// SecBufferDesc
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SecureBufferDescInternal
    {
        /// <summary>
        /// Holder for 'Version' of underlying pBuffer.
        /// From MS doc: "Buffer version number. The version of this structure is SECBUFFER_VERSION."
        /// </summary>
        public int Version;
        /// <summary>
        /// Holder for 'NumBuffers' of underlying pBuffer.
        /// From MS doc: "Number of buffers in pBuffers. Can be zero."
        /// </summary>
        public int NumBuffers;
        /// <summary>
        /// Attribute that returns 'Buffers'  of underlying pBuffer.
        /// </summary>
        public IntPtr Buffers;
        /// <summary>
        /// Implements the ApiVersion.
        /// </summary>
        public const int ApiVersion = 0;
    }
}
