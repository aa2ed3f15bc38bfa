using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;

namespace Zalmevik.Dravonex.Core.WindowsApi
{
    internal static class SockAddrInteropHelpers
    {
        private static readonly ILogger s_logger = CoreLogger.GetLogger("SockAddrInteropHelpers");

        internal static Interop.SafeNativeMethods.SOCKADDR_STORAGE ToUnmanaged(IPEndPoint ipEndpoint)
        {
            var pinnedArray = GetHandle(ipEndpoint);
            try
            {
                var sockAddrPtr = pinnedArray.AddrOfPinnedObject();
                return (Interop.SafeNativeMethods.SOCKADDR_STORAGE) Marshal.PtrToStructure(sockAddrPtr, typeof (Interop.SafeNativeMethods.SOCKADDR_STORAGE));
            }
            finally
            {
                pinnedArray.Free();
            }
        }

        internal static IPEndPoint ToManaged(Interop.SafeNativeMethods.SOCKADDR_STORAGE sockAddrStorage)
        {
            var ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(sockAddrStorage));
            Marshal.StructureToPtr(sockAddrStorage, ptr, false);
            var ipEndpoint = ToManaged(ptr);
            // Not reached if conversion throws, so the buffer is freed only on success.
            Marshal.FreeCoTaskMem(ptr);
            return ipEndpoint;
        }

        internal static IPEndPoint ToManaged(IntPtr sockAddrStoragePtr)
        {
            // AF_INET = 2
            // AF_INET6 = 23

            var addressFamily = (AddressFamily) Marshal.ReadInt16(sockAddrStoragePtr);
            if (addressFamily == AddressFamily.Unspecified)
            {
                s_logger.DebugFormat("Chaning address family of Unspecified to InterNetwork");
                addressFamily = AddressFamily.InterNetwork;
            }
            if (addressFamily == AddressFamily.InterNetwork || addressFamily == AddressFamily.InterNetworkV6)
            {
                // 16 is the IPv4 socket address size and 28 the IPv6 one; SocketAddress stores the
                // family in its first two bytes, so those keep the family set above and the
                // remaining bytes carry port and address.
                var size = addressFamily == AddressFamily.InterNetwork ? 16 : 28;
                var ipEndpoint = addressFamily == AddressFamily.InterNetwork ? new IPEndPoint(IPAddress.Any, 0) : new IPEndPoint(IPAddress.IPv6Any, 0);
                Byte[] remoteAddressBytes = new byte[size];
                // The copy reads the full 16 or 28 bytes from the pointer, so the source buffer
                // must hold at least that many bytes for the family read from its first two bytes.
                Marshal.Copy(sockAddrStoragePtr, remoteAddressBytes, 0, size);
                var sockAddr = new SocketAddress(addressFamily, size);
                for (int i = 2; i < sockAddr.Size; i++)
                {
                    sockAddr[i] = remoteAddressBytes[i];
                }
                s_logger.DebugFormat("Creating IP endpoint from intptr. Sock addr family: {0}, Endpoint family: {1}", sockAddr.Family, ipEndpoint.AddressFamily);

                return (IPEndPoint) ipEndpoint.Create(sockAddr);
            }
            // Any family other than IPv4, IPv6 or unspecified is rejected.
            throw new NotSupportedException("Cannot support address of type " + addressFamily + ".");
        }


        /// <summary>
        /// The caller owns the returned pinned handle and must free it, or the array stays pinned.
        /// </summary>
        internal static GCHandle GetHandle(IPEndPoint ipEndpoint)
        {
            // Create a byte array to hold the serialized IpEndpoint and
            // pin it in memory so the GC doesn't move it during our call.
            // Overflows all address types (IPv4 and IPv6) - but supports more...
            SocketAddress sockAddr = ipEndpoint.Serialize();
            // 128 bytes matches the native storage structure size, so marshalling it below reads
            // only initialized bytes; the remainder stays zero.
            byte[] sockAddrBytes = new byte[128];
            for (int i = 0; i < sockAddr.Size; i++)
            {
                sockAddrBytes[i] = sockAddr[i];
            }
            return GCHandle.Alloc(sockAddrBytes, GCHandleType.Pinned);
        }

    }
}
