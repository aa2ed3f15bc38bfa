using System;
using System.IO;
using System.Reflection;

namespace Zalmevik.Dravonex.Core.Utilities
{
    public static class PeUtils
    {
        const int PE_HEADER_SIZE = 2048;
        /// <summary>
        /// e_lfanew, the file offset of the PE signature, is stored at 0x3C.
        /// </summary>
        const int PE_HEADER_OFFSET = 60;
        /// <summary>
        /// TimeDateStamp follows the 4-byte signature and the 2-byte Machine and 2-byte
        /// NumberOfSections fields, which makes offset 8.
        /// </summary>
        const int PE_LINKER_TIMESTAMP_OFFSET = 8;

        /// <summary>
        /// Obtains the application's linker timestamp in UTC
        /// </summary>
        /// <returns></returns>
        public static DateTime GetLinkerTimestampUTC()
        {
            // GetCallingAssembly reports the caller, so inlining could make this the wrong
            // assembly.
            return GetLinkerTimestampUTC(Assembly.GetCallingAssembly().Location);
        }

        /// <summary>
        /// Get linker timestamp from assembly.
        /// </summary>
        /// <param name="assemblyPath">Full path to assembly from where we need to extract the linker timestamp</param>
        /// <returns>DateTime structure for that assembly</returns>
        public static DateTime GetLinkerTimestampUTC(string assemblyPath)
        {
            try
            {
                byte[] b = new byte[PE_HEADER_SIZE];
                using (var file = new FileStream(assemblyPath, FileMode.Open, FileAccess.Read))
                using (var reader = new BinaryReader(file))
                    b = reader.ReadBytes(PE_HEADER_SIZE);

                // get the secs since 1/1/1970
                int secsSince1970 = BitConverter.ToInt32(b, BitConverter.ToInt32(b, PE_HEADER_OFFSET) + PE_LINKER_TIMESTAMP_OFFSET);

                // convert epoch time to datetime
                DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                date = date.AddSeconds(secsSince1970);

                return date.ToUniversalTime();
            }
            catch
            {
                // Any failure returns MinValue instead of throwing, so callers must check for it.
                return DateTime.MinValue.ToUniversalTime();
            }
        }
    }
}
