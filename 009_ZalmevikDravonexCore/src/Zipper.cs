using System.IO;
using System.IO.Compression;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// GZip for message payloads. UnZipIf inflates only data that starts with the gzip magic
    /// number and hands anything else back as it is, so senders may compress or not.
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

        public static byte[] UnZipIf(byte[] data)
        {
            if (data == null || data.Length < 2 || data[0] != 0x1f || data[1] != 0x8b)
                return data;
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
