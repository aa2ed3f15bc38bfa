using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// QuickLZ does fast version of LZ77 based compression.
    /// </summary>
    public class QuickLZ
    {
        /// <summary>
        /// Lets the outer class hold either bitness implementation behind one field and call it the
        /// same way.
        /// </summary>
        private interface LZCompressor
        {
            byte[] Compress(byte[] data);
            byte[] Decompress(byte[] data);
        }

        /// <summary>
        /// Binds to quicklz32.dll, which can only load into a 32-bit process, so it is only created
        /// when pointers are 4 bytes.
        /// </summary>
        private class QLZ32 : LZCompressor
        {
            private byte[] scratch_compress = null;
            private byte[] scratch_decompress = null;

            #region External Methods
            // compress a block of data in one shot. Returns 0 on failure.
            // dstlen must be at least source length + 400 bytes.
            // compress() takes around 20 - 30 CPU cycles per decompressed (source) byte, but up  to 465 cycles for uncompressible data. 
            // compression mode uses 215kb of memory when scratch is NULL.
            // scratch must be at least the constant in _scratch_compress for this version or NULL. Uncompressible data needs the memory.
            [DllImport("quicklz32.dll")]
            private static extern IntPtr qlz_compress(byte[] source, byte[] dest, IntPtr size, byte[] scratch);

            // decompress a block of data in one shot. Returns 0 on failure.
            // dst must point to a buffer with at least the size of decompressed data.
            // decompress() takes around 15 - 25 CPU cycles per byte.
            // decompress() allocates 32-36kb of stack space when scratch is NULL.
            // scratch must be at least 36000 bytes for this version of QuickLZ or NULL.
            [DllImport("quicklz32.dll")]
            private static extern IntPtr qlz_decompress(byte[] source, byte[] dest, byte[] scratch);

            // returns the size of the scratch buffer necessary for a call to compress()
            [DllImport("quicklz32.dll")]
            private static extern IntPtr qlz_scratch_compress();

            // returns the size of the scratch buffer necessary for a call to decompress()
            [DllImport("quicklz32.dll")]
            private static extern IntPtr qlz_scratch_decompress();

            // returns the compressed size of compressed data
            [DllImport("quicklz32.dll")]
            private static extern IntPtr qlz_size_compressed(byte[] source);

            // returns the de-compressed size of compressed data
            [DllImport("quicklz32.dll")]
            private static extern IntPtr qlz_size_decompressed(byte[] source);
            #endregion

            /// <summary>
            /// The native library is loaded on the first call here, so a missing or wrong-bitness
            /// DLL fails at construction and not at the first Compress.
            /// </summary>
            public QLZ32() {
                // Scratch sizes come from the loaded library itself, so the buffers always meet
                // that build's requirement. Concurrent calls on one instance share these buffers.
                scratch_compress = new byte[(int)qlz_scratch_compress()];
                scratch_decompress = new byte[(int)qlz_scratch_decompress()];
            }

            public byte[] Compress(byte[] data)
            {
                // maximum compressed size of the input data. 
                byte[] result_32bit = new byte[data.Length + 400];
                // The native size_t result comes back as IntPtr. A failed call returns 0, which
                // yields an empty array instead of an exception.
                uint size_32bit = (uint)(int)qlz_compress(data, result_32bit, (IntPtr)data.Length, scratch_compress);
                // Trims the worst-case buffer to the real size. For example, a 1000-byte input
                // gets a 1400-byte buffer, and if 600 bytes are written a 600-byte copy is
                // returned.
                byte[] actual_result = new byte[size_32bit];
                Array.Copy(result_32bit, actual_result, size_32bit);
                return actual_result;
            }

            public byte[] Decompress(byte[] data)
            {
                // The decompressed length is read from the header of the compressed block, so the
                // buffer is sized exactly to it.
                byte[] uncompressed = new byte[(int)qlz_size_decompressed(data)];
                qlz_decompress(data, uncompressed, scratch_decompress);
                return uncompressed;
            }
        }

        /// <summary>
        /// The 64-bit counterpart of QLZ32, with the same contract, bound to quicklz64.dll.
        /// </summary>
        private class QLZ64 : LZCompressor
        {
            private byte[] scratch_compress = null;
            private byte[] scratch_decompress = null;

            #region External Methods
            // compress a block of data in one shot. Returns 0 on failure.
            // dstlen must be at least source length + 400 bytes.
            // compress() takes around 20 - 30 CPU cycles per decompressed (source) byte, but up  to 465 cycles for uncompressible data. 
            // compression mode uses 215kb of memory when scratch is NULL.
            // scratch must be at least the constant in _scratch_compress for this version or NULL. Uncompressible data needs the memory.
            [DllImport("quicklz64.dll")]
            private static extern IntPtr qlz_compress(byte[] source, byte[] dest, IntPtr size, byte[] scratch);

            // decompress a block of data in one shot. Returns 0 on failure.
            // dst must point to a buffer with at least the size of decompressed data.
            // decompress() takes around 15 - 25 CPU cycles per byte.
            // decompress() allocates 32-36kb of stack space when scratch is NULL.
            // scratch must be at least 36000 bytes for this version of QuickLZ or NULL.
            [DllImport("quicklz64.dll")]
            private static extern IntPtr qlz_decompress(byte[] source, byte[] dest, byte[] scratch);

            // returns the size of the scratch buffer necessary for a call to compress()
            [DllImport("quicklz64.dll")]
            private static extern IntPtr qlz_scratch_compress();

            // returns the size of the scratch buffer necessary for a call to decompress()
            [DllImport("quicklz64.dll")]
            private static extern IntPtr qlz_scratch_decompress();

            // returns the compressed size of compressed data
            [DllImport("quicklz64.dll")]
            private static extern IntPtr qlz_size_compressed(byte[] source);

            // returns the de-compressed size of compressed data
            [DllImport("quicklz64.dll")]
            private static extern IntPtr qlz_size_decompressed(byte[] source);
            #endregion

            public QLZ64()
            {
                scratch_compress = new byte[(int)qlz_scratch_compress()];
                scratch_decompress = new byte[(int)qlz_scratch_decompress()];
            }

            public byte[] Compress(byte[] data)
            {
                // maximum compressed size of the input data. 
                byte[] result_64bit = new byte[data.Length + 400];
                uint size_64bit = (uint)(int)qlz_compress(data, result_64bit, (IntPtr)data.Length, scratch_compress);
                byte[] actual_result = new byte[size_64bit];
                Array.Copy(result_64bit, actual_result, size_64bit);
                return actual_result;
            }

            public byte[] Decompress(byte[] data)
            {
                byte[] uncompressed = new byte[(int)qlz_size_decompressed(data)];
                qlz_decompress(data, uncompressed, scratch_decompress);
                return uncompressed;
            }
        }

        private LZCompressor m_compressor;
        /// <summary>
        /// Pointer size 8 means a 64-bit process. This is computed once per AppDomain by the static
        /// initializer.
        /// </summary>
        private static Boolean m_is64bit = (Marshal.SizeOf(typeof(IntPtr)) == 8) ? true : false;

        /// <summary>
        /// Construct QuickLZ class. It will load native library to do
        /// compression and decompression.
        /// </summary>
        public QuickLZ()
        {
            // The native DLL must match the process bitness. Loading the other one fails with
            // BadImageFormatException.
            if (m_is64bit)
                m_compressor = new QLZ64();
            else
                m_compressor = new QLZ32();
        }

        /// <summary>
        /// Compress a block of data.
        /// 
        /// estimate the compress ratio with byte[] compressed = compressor.Compress(data);
        /// (double)100 * compressed.Length / data.Length;
        /// </summary>
        /// <param name="data"></param>
        /// <returns>compressed data</returns>
        public byte[] Compress(byte[] data)
        {
            return m_compressor.Compress(data);
        }

        /// <summary>
        /// Decompress a block of data.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] Decompress(byte[] data)
        {
            return m_compressor.Decompress(data);
        }
    }
}
