using System;
using System.IO;
using System.IO.Compression;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// GZip compression of message buffers; a receiver unzips only what is zipped.
    /// </summary>
    public static class Zipper
    {
        public static byte[] Zip(byte[] data, CompressionLevel level)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, level, true))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] UnZip(byte[] data)
        {
            using (var input = new MemoryStream(data, false))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// The unzipped bytes when the data starts with the GZip header, else the data as it is.
        /// </summary>
        public static byte[] UnZipIf(byte[] data)
        {
            return IsZipped(data) ? UnZip(data) : data;
        }

        public static bool IsZipped(byte[] data)
        {
            return data != null && data.Length >= 3 && data[0] == 0x1f && data[1] == 0x8b && data[2] == 0x08;
        }
    }
}
