/*
 * Converts integer values between host byte order and big-endian network order, with one overload
 * for each signed and unsigned 16-, 32- and 64-bit type. Each overload swaps the bytes only on
 * little-endian hosts and returns the value unchanged on big-endian ones. So applying it twice
 * gives back the input, and the same call serves both directions.
 */
using System;

namespace Zalmevik.Dravonex.Core.Utilities
{
    /// <summary>
    /// This is a utility class to take care of byte alignment between CPU architecture
    /// and network order, became things like IPV4 address from IPAddress.Address are
    /// in network order. (big-endian)
    /// </summary>
    public static class ByteOrder
    {
        public static ulong NetworkOrder(ulong v)
        {
            // Bytes are reversed only here. On a big-endian host the in-memory layout already
            // matches network order.
            if (BitConverter.IsLittleEndian)
            {
                var bytes = BitConverter.GetBytes(v);
                Array.Reverse(bytes);
                v = BitConverter.ToUInt64(bytes, 0);
            }
            return v;
        }

        public static ushort NetworkOrder(ushort v)
        {
            if (BitConverter.IsLittleEndian)
            {
                // Example: 0x1234 is stored as bytes 34 12 on a little-endian host. Reversed to 12
                // 34 and read back, it becomes 0x3412.
                var bytes = BitConverter.GetBytes(v);
                Array.Reverse(bytes);
                v = BitConverter.ToUInt16(bytes, 0);
            }
            return v;
        }

        public static uint NetworkOrder(uint v)
        {
            if (BitConverter.IsLittleEndian)
            {
                var bytes = BitConverter.GetBytes(v);
                Array.Reverse(bytes);
                v = BitConverter.ToUInt32(bytes, 0);
            }
            return v;
        }

        public static long NetworkOrder(long v)
        {
            if (BitConverter.IsLittleEndian)
            {
                var bytes = BitConverter.GetBytes(v);
                Array.Reverse(bytes);
                v = BitConverter.ToInt64(bytes, 0);
            }
            return v;
        }

        public static short NetworkOrder(short v)
        {
            if (BitConverter.IsLittleEndian)
            {
                var bytes = BitConverter.GetBytes(v);
                Array.Reverse(bytes);
                v = BitConverter.ToInt16(bytes, 0);
            }
            return v;
        }

        public static int NetworkOrder(int v)
        {
            if (BitConverter.IsLittleEndian)
            {
                var bytes = BitConverter.GetBytes(v);
                Array.Reverse(bytes);
                v = BitConverter.ToInt32(bytes, 0);
            }
            return v;
        }
    }
}
