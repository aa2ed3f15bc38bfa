using System;
using System.Runtime.InteropServices;


namespace Zalmevik.Dravonex.Core.WindowsApi
{
    // SecBuffer
    /// <summary>
    /// see https://msdn.microsoft.com/en-us/library/windows/desktop/aa379816(v=vs.85).aspx
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SecureBufferInternal
    {
        // number of bytes
        /// <summary>
        /// Holder for 'Count' of underlying pBuffer.
        /// From MS doc: "Size, in bytes, of the buffer of memory described by this structure."
        /// </summary>
        public int Count;
        //  specify buffer type
        /// <summary>
        /// Holder for 'Type' of underlying pBuffer.
        /// From MS doc: "Buffer type. The security package may specify one or more buffers that are required for message processing.
        /// For a list of valid values, see the SecBufferDesc documentation (https://msdn.microsoft.com/en-us/library/windows/desktop/aa379816(v=vs.85).aspx)."
        /// </summary>
        public BufferType Type;
        /// <summary>
        /// Attribute that returns 'Buffer'  of underlying pBuffer.
        /// </summary>
        public IntPtr Buffer;
    }
}
