using System;
using System.Text;

namespace Zalmevik.Dravonex.Core.Extensions
{
    /// <summary>
    /// Non-cryptographic hashes of a string's UTF-8 bytes (seed 0): MurmurHash64A (Murmur2, 64
    /// bits) and MurmurHash3 x64 (128 bits, as 16 bytes).
    /// </summary>
    public static class HashExtensions
    {
        public static ulong GetMurmur2Hash(this string value)
        {
            const ulong m = 0xc6a4a7935bd1e995UL;
            const int r = 47;
            byte[] data = Encoding.UTF8.GetBytes(value);
            ulong h = (ulong)data.Length * m;
            int blocks = data.Length / 8;
            for (int i = 0; i < blocks; i++)
            {
                ulong k = BitConverter.ToUInt64(data, i * 8);
                k *= m; k ^= k >> r; k *= m;
                h ^= k; h *= m;
            }
            int tail = blocks * 8;
            switch (data.Length & 7)
            {
                case 7: h ^= (ulong)data[tail + 6] << 48; goto case 6;
                case 6: h ^= (ulong)data[tail + 5] << 40; goto case 5;
                case 5: h ^= (ulong)data[tail + 4] << 32; goto case 4;
                case 4: h ^= (ulong)data[tail + 3] << 24; goto case 3;
                case 3: h ^= (ulong)data[tail + 2] << 16; goto case 2;
                case 2: h ^= (ulong)data[tail + 1] << 8; goto case 1;
                case 1: h ^= data[tail]; h *= m; break;
            }
            h ^= h >> r; h *= m; h ^= h >> r;
            return h;
        }

        public static byte[] GetMurmur3Hash(this string value)
        {
            const ulong c1 = 0x87c37b91114253d5UL, c2 = 0x4cf5ad432745937fUL;
            byte[] data = Encoding.UTF8.GetBytes(value);
            ulong h1 = 0, h2 = 0;
            int blocks = data.Length / 16;
            for (int i = 0; i < blocks; i++)
            {
                ulong k1 = BitConverter.ToUInt64(data, i * 16), k2 = BitConverter.ToUInt64(data, i * 16 + 8);
                k1 *= c1; k1 = Rotl(k1, 31); k1 *= c2; h1 ^= k1;
                h1 = Rotl(h1, 27); h1 += h2; h1 = h1 * 5 + 0x52dce729;
                k2 *= c2; k2 = Rotl(k2, 33); k2 *= c1; h2 ^= k2;
                h2 = Rotl(h2, 31); h2 += h1; h2 = h2 * 5 + 0x38495ab5;
            }
            ulong t1 = 0, t2 = 0;
            int tail = blocks * 16, rest = data.Length & 15;
            for (int i = rest - 1; i >= 8; i--) t2 = (t2 << 8) | data[tail + i];
            for (int i = Math.Min(rest, 8) - 1; i >= 0; i--) t1 = (t1 << 8) | data[tail + i];
            if (rest > 8) { t2 *= c2; t2 = Rotl(t2, 33); t2 *= c1; h2 ^= t2; }
            if (rest > 0) { t1 *= c1; t1 = Rotl(t1, 31); t1 *= c2; h1 ^= t1; }
            h1 ^= (ulong)data.Length; h2 ^= (ulong)data.Length;
            h1 += h2; h2 += h1;
            h1 = Mix(h1); h2 = Mix(h2);
            h1 += h2; h2 += h1;
            var result = new byte[16];
            Array.Copy(BitConverter.GetBytes(h1), 0, result, 0, 8);
            Array.Copy(BitConverter.GetBytes(h2), 0, result, 8, 8);
            return result;
        }

        private static ulong Rotl(ulong x, int r)
        {
            return (x << r) | (x >> (64 - r));
        }

        private static ulong Mix(ulong k)
        {
            k ^= k >> 33; k *= 0xff51afd7ed558ccdUL; k ^= k >> 33; k *= 0xc4ceb93e45c6ce53UL; k ^= k >> 33;
            return k;
        }
    }
}
