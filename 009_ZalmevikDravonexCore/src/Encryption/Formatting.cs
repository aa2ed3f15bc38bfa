/*
 * Recognises encrypted Base64 text by its first three characters and exposes the process-wide
 * encryption level.
 */
using System.Linq;

namespace Zalmevik.Dravonex.Core.Encryption
{
    public static class Formatting
    {
        private static char SIG1;
        private static char SIG2;
        private static char[] SIG3;

        public const byte ENCRYPTION_SIGNATURE_BYTE = 255;

        static Formatting()
        {
            // SIG1 and SIG2 come from byte 255 and the high bits of the version, which are the
            // same for versions 1 to 5. SIG3 holds each version's third character, and its order
            // does not matter to Contains.
            string prefix = Common.EncryptedHeaderV5.Substring(0, 2);
            SIG1 = prefix[0];
            SIG2 = prefix[1];
            SIG3 = new char[5];
            SIG3[0] = Common.EncryptedHeaderV3[2];
            SIG3[1] = Common.EncryptedHeaderV5[2];
            SIG3[2] = Common.EncryptedHeaderV1[2];
            SIG3[3] = Common.EncryptedHeaderV2[2];
            SIG3[4] = Common.EncryptedHeaderV4[2];
        }

        /// <summary>
        /// Only the prefix is checked, so text with a valid prefix that is not Base64 still counts
        /// as encrypted, and string Decrypt can then hit a FormatException.
        /// </summary>
        public static bool IsEncrypted(string cipher)
        {
            if (cipher == null || cipher.Length < 3)
                return false;

            if (cipher[0] != SIG1 || cipher[1] != SIG2)
                return false;

            return SIG3.Contains(cipher[2]);
        }

        public static byte CurrentEncryptionLevel
        {
            get { return Common.s_encryptionLevel; }
            // Values outside 1 to 5 are ignored, so setting 0 or 6 keeps the old level.
            set { Common.s_encryptionLevel = (value <= 5 && value > 0) ? value : Common.s_encryptionLevel; }
        }

        public static byte MaximumEncryptionLevel
        {
            get { return 5; }
        }
    }
}
