/*
 * Turns a license key string into a license type, seat count, expiry and serial number, and judges
 * it against an install date and a current date. The constructor strips separators and, for
 * 24-character keys, tries up to three attempts and stops at the first that yields a known type:
 * the main 3DES table, then the version-1 3DES table, then the Rijndael path. Each attempt
 * unscrambles the first 16 hex digits with a byte permutation seeded by a hash of the last 8. It
 * then splits the result into hex fields, derives a cipher key from two of them and decrypts fixed
 * blobs until one gives a known type code. Eval types then set expiry and seats; other types take
 * seats and serial from the fields.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;
using System.Runtime.Serialization;

using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic.Api
{
    public class LicenseKey
    {
        public const string EvalLicenseKey = "DA2685C0-51294000-8D4FDF1C";

        const string KEY_SEPARATOR = "-";
        /// <summary>
        /// Length after separators are removed; any other length skips extraction, leaving the type
        /// NotDefined and IsValid false.
        /// </summary>
        const int KEY_LENGTH = 24;
        const string IV_STR = "BphAjT7JN62uN431ctKbCQ==";
        /// <summary>
        /// A decrypted type code equal to this is reported as UnixServer with IsVersion1 set.
        /// </summary>
        const int UNIX_AGENT_V1_LICENSE_TYPE = 1000;

        DateTime m_currentTime;
        DateTime m_installTime;
        /// <summary>
        /// MaxValue means no expiry; only the four eval branches replace it.
        /// </summary>
        DateTime m_expiry = DateTime.MaxValue;
        /// <summary>
        /// Day zero for the specific eval types, whose expiry is counted in days from here rather
        /// than from the install date.
        /// </summary>
        readonly DateTime m_baseTime = new DateTime(2004, 1, 1);

        string m_key;
        LicenseType m_type;
        string m_displayType;
        int m_count;
        bool m_isEval;
        bool m_isLimitedEval;
        int m_serialNumber;
        bool m_isVersion1;

        //Encrypted Data for DA 1.1
        string[] m_encryptedDataListV1 = new string[] { "r8pYW2p1Jz18nkWFM5gfIA==" };
        /// <summary>
        /// Tried only after the main table gave no type, and before the Rijndael list.
        /// </summary>
        string[] m_3DESencryptedDataListV1 = new string[] { "Op5pVrQB8Wn4Bce5H0n7Zw==" };

        //Encrypted Data
        string[] m_3DESencryptedDataList = new string[]
            {
                 "DpyPER5yHp2LFSclz0RbyA==",
                 "CVkaVnVX16wN6nxZueFnXQ==",
                 "NQjvySLry3yaRxUY9mOuzA==",
                 "BXKs0Y2BM8o25nzygcRknA==",
                 "rzmQbTW35v33KviYB0HM4g==",
                 "ChM1bwPTsj+72wndCtNGKQ==",
                 "24LB7olNmSLwcChFaOaiyw==",
                 "T9gSQiFtsd4LfpcBRpjT8Q=="
             };

        /// <summary>
        /// Selects both the hash used for seeding and the cipher. The Rijndael path uses
        /// SHA1Managed and SHA256Managed, which throw InvalidOperationException on systems that
        /// enforce FIPS policy.
        /// </summary>
        enum EncryptionType
        {
            ManagedRijndael = 0,
            TripleDes = 1
        }

        /////////////////////////////////////////////////////
        // Constructor
        /////////////////////////////////////////////////////

        public LicenseKey(string key, DateTime installTime, DateTime currentTime)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            // Only calendar days count, so a key whose expiry equals today still passes, because
            // expiry < current compares midnight ticks.
            m_currentTime = currentTime.Date;
            m_installTime = installTime.Date;

            // For example "AAAA-BBBB" becomes "AAAABBBB"; Key returns this stripped form.
            key = key.Replace(KEY_SEPARATOR, string.Empty);
            m_key = key;

            // Starts true, and only the Rijndael fallback in ExtractKeyForV1UnixAgent sets it to
            // false.
            IsFips = true;

            if (key.Length == KEY_LENGTH)
            {
                ExtractKey(key);

                // The version-1 attempts run only when the main table produced no type.
                if (m_type == LicenseType.NotDefined)
                {
                    //Try to extract key for DA 1.1
                    ExtractKeyForV1UnixAgent(key);
                }
            }
        }

        private void ExtractKey(string key)
        {
            ExtractKey(key, EncryptionType.TripleDes, m_3DESencryptedDataList);
        }

        private void ExtractKeyForV1UnixAgent(string key)
        {
            ExtractKey(key, EncryptionType.TripleDes, m_3DESencryptedDataListV1);

            // The Rijndael attempt runs only if the version-1 3DES table also failed.
            if (m_type == LicenseType.NotDefined)
            {
                try
                {
                    ExtractKey(key, EncryptionType.ManagedRijndael, m_encryptedDataListV1);
                    // Reached whenever the Rijndael attempt did not throw
                    // NonFipsCompliantException, even if the type stayed NotDefined.
                    IsFips = false;
                }
                catch (NonFipsCompliantException)
                {
                    // The exception is swallowed, so the type stays NotDefined and IsFips stays
                    // true.
                    Log.Verbose("Failed to extract key by non-FIPS complaint algorithm");
                }
            }
        }

        /// <summary>
        /// On success fills m_type and then m_count, m_expiry, m_serialNumber and the eval flags.
        /// Every early return leaves m_type unchanged, which is NotDefined on each call the
        /// constructor makes.
        /// </summary>
        private void ExtractKey(string key, EncryptionType encryptionType, string[] encryptedDataList)
        {
            try
            {
                // Permutation size; all index arithmetic below is taken modulo this value, so
                // every index stays within 0 to 254.
                int S_LEN = 255;

                byte[] s = new byte[S_LEN]; //sbox
                for (int idx = 0; idx < S_LEN; idx++)
                    s[idx] = (byte)idx; //Initialize

                // Key "0123456789ABCDEF12345678" splits into the scrambled code "0123456789ABCDEF"
                // and the seed "12345678".
                var lcode = key.Substring(0, 16);
                var derivedBaseStr = key.Substring(16, 8);

                long licenseCode = 0;
                long derivedBase = 0;
                // Either part not parsing as hex ends the attempt with the type unchanged. Sixteen
                // hex digits fill a long, so a leading digit of 8 or higher parses as a negative
                // value.
                if (!long.TryParse(lcode, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out licenseCode) ||
                    !long.TryParse(derivedBaseStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out derivedBase))
                    return;

                // The eight bytes of the seed, in BitConverter byte order, are what gets hashed.
                byte[] derivedBaseBytes = BitConverter.GetBytes(derivedBase);
                byte[] hashValue = null;

                switch (encryptionType)
                {
                    case EncryptionType.ManagedRijndael:
                        try
                        {
                            hashValue = new SHA1Managed().ComputeHash(derivedBaseBytes);
                        }
                        catch (InvalidOperationException ex)
                        {
                            Log.Verbose("Failed to compute SHA1 hash, error: {0}", ex.Message);
                            throw new NonFipsCompliantException(ex.Message);
                        }
                        break;

                    case EncryptionType.TripleDes:
                        hashValue = new HMACSHA1(new byte[] { 0x00, 0x00, 0x00, 0x00 }).
                            ComputeHash(derivedBaseBytes);
                        break;
                }

                // ASCII decoding turns every byte above 0x7F into '?', and the char code values
                // feed the key schedule below.
                char[] hashStr = Encoding.ASCII.GetChars(hashValue);
                long l = hashStr.Length;

                long z = 0;
                // Key-scheduling pass: each step mixes the current entry and a hash char, cycled
                // by i % l, into z and swaps entries i and z. The same seed always produces the
                // same permutation.
                for (long i = 0; i < S_LEN; i++)
                {
                    z = (z + s[i] + hashStr[i % l]) % S_LEN;
                    byte tmp = s[i];
                    s[i] = s[z];
                    s[z] = tmp;
                }

                long yi = 0;
                long yj = 0;

                byte[] depackedLicenseCodeBytes = BitConverter.GetBytes(licenseCode);
                byte[] packedLicenseCodeBytes = new byte[depackedLicenseCodeBytes.Length];

                // RC4-style keystream: for each of the 8 code bytes it advances two indices, swaps
                // their entries and XORs the byte with a permutation entry.
                for (long i = 0; i < depackedLicenseCodeBytes.Length; i++)
                {
                    yi = (yi + 1) % S_LEN;
                    yj = (yj + s[yi]) % S_LEN;
                    byte tmp = s[yi];
                    s[yi] = s[yj];
                    s[yj] = tmp;
                    byte xi = depackedLicenseCodeBytes[i];
                    byte si = s[((int)(s[yi] + s[yj])) % S_LEN];
                    packedLicenseCodeBytes[i] = (byte)(xi ^ si);
                }

                // Formatted as lowercase hex and left-padded to 16 characters, so codeLong 0x1A
                // gives "000000000000001a". A negative value gives all 16 two's-complement digits.
                // The 8 seed characters are appended to restore 24 characters.
                long codeLong = BitConverter.ToInt64(packedLicenseCodeBytes, 0);
                key = new String('0', 16) + Convert.ToString(codeLong, 16);
                key = key.Substring(key.Length - 16); //keep the last 16 bytes
                key = key + derivedBaseStr;

                // Layout over the rebuilt 24 characters: 0-11 and 12-23 are the masked halves, 3-5
                // the seat count, 6-11 the serial, and 3-11 the eval day offset. Positions 3-8
                // hold the limited-eval days and 9-11 the limited seat cap. Fields overlap, and
                // the type found decides which are used.
                string key_49_60 = key.Substring(0, 12);
                string key_61_72 = key.Substring(12, 12);

                string key_4_6 = key.Substring(3, 3);
                string key_7_12 = key.Substring(6, 6);

                string key_4_12 = key.Substring(3, 9);
                string key_4_9 = key.Substring(3, 6);
                string key_10_12 = key.Substring(9, 3);

                long maskedData1;
                long maskedData2;

                int numberOfEvalDays2Count;
                int serialNumber;

                long maskedDate3;
                int limitedEvalDays;
                int limitedEvalMaxCount;

                try
                {
                    // A parse failure returns with the type unchanged.
                    maskedData1 = long.Parse(key_49_60, NumberStyles.HexNumber, CultureInfo.CurrentCulture);
                    maskedData2 = long.Parse(key_61_72, NumberStyles.HexNumber, CultureInfo.CurrentCulture);

                    numberOfEvalDays2Count = int.Parse(key_4_6, NumberStyles.HexNumber, CultureInfo.CurrentCulture);
                    serialNumber = int.Parse(key_7_12, NumberStyles.HexNumber, CultureInfo.CurrentCulture);
                    maskedDate3 = long.Parse(key_4_12, NumberStyles.HexNumber, CultureInfo.CurrentCulture);
                    limitedEvalDays = int.Parse(key_4_9, NumberStyles.HexNumber);
                    limitedEvalMaxCount = int.Parse(key_10_12, NumberStyles.HexNumber);
                }
                catch (FormatException)
                {
                    //BAD KEY
                    return;
                }

                // Each half is 12 hex digits, below 2^48, so the sum cannot overflow; its 8 bytes
                // seed the cipher key.
                var baseVectorBytes = BitConverter.GetBytes(maskedData1 + maskedData2);
                byte[] passwordBytes = null;

                switch (encryptionType)
                {
                    case EncryptionType.ManagedRijndael:
                        // The 32-byte SHA-256 digest is used directly as the Rijndael key.
                        passwordBytes = new SHA256Managed().ComputeHash(baseVectorBytes);
                        break;

                    case EncryptionType.TripleDes:
                        //tripleDes 24 bytes key
                        byte[] passwordSHA256Bytes1;
                        byte[] passwordSHA256Bytes2;
                        // Each HMACSHA1 digest is 20 bytes, so the loops below take all 20 from
                        // the first and 4 from the second to fill the 24-byte (0x18) 3DES key.
                        passwordSHA256Bytes1 = new HMACSHA1(new byte[] { 0x00, 0x00, 0x00, 0x00 }).
                            ComputeHash(baseVectorBytes);
                        passwordSHA256Bytes2 = new HMACSHA1(new byte[] { 0x00, 0x00, 0x00, 0x00 }).
                            ComputeHash(baseVectorBytes);

                        //cut down needed bytes
                        byte[] keyBytes;
                        int tripleDesKeySize = 0x18;
                        keyBytes = new byte[tripleDesKeySize];
                        byte keyIndex = 0x00;
                        for (byte srcIndex = 0; srcIndex < passwordSHA256Bytes1.GetLength(0); srcIndex++)
                        {
                            if (keyIndex >= tripleDesKeySize)
                                break;
                            keyBytes[keyIndex] = passwordSHA256Bytes1[srcIndex];
                            keyIndex++;
                        }
                        for (int srcIndex = 0; srcIndex < passwordSHA256Bytes2.GetLength(0); srcIndex++)
                        {
                            if (keyIndex >= tripleDesKeySize)
                                break;
                            keyBytes[keyIndex] = passwordSHA256Bytes2[srcIndex];
                            keyIndex++;
                        }

                        passwordSHA256Bytes1 = null;
                        passwordBytes = keyBytes;
                        break;
                }

                // The same IV is used for every blob and both ciphers.
                var ivBytes = Convert.FromBase64String(IV_STR);

                ///////////////////////////////////
                // decrypt to get license mode
                ///////////////////////////////////

                foreach (var encryptedData in encryptedDataList)
                {
                    // A wrong key usually fails padding with CryptographicException, which is
                    // skipped. The loop stops at the first blob whose first four decrypted bytes
                    // form a known type code.
                    try
                    {
                        byte[] encryptedBytes = Convert.FromBase64String(encryptedData);
                        ICryptoTransform decryptor = null;

                        switch (encryptionType)
                        {
                            case EncryptionType.ManagedRijndael:
                                decryptor = new RijndaelManaged().CreateDecryptor(passwordBytes, ivBytes);
                                break;
                            case EncryptionType.TripleDes:
                                decryptor = new TripleDESCryptoServiceProvider().CreateDecryptor(passwordBytes, ivBytes);
                                break;
                        }

                        byte[] licenceBytes = decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);

                        Int32 encyptedLicenseType = BitConverter.ToInt32(licenceBytes, 0);

                        // m_isVersion1 is overwritten on every blob tried, so it reflects the blob
                        // that ended the loop.
                        m_type = GetLicenseType(encyptedLicenseType, out m_isVersion1);

                        if (m_type != LicenseType.NotDefined)
                            break;
                    }
                    catch (CryptographicException)
                    {
                    }
                }

                // No blob matched, so the key stays invalid and no seats or expiry are set.
                if (m_type == LicenseType.NotDefined) //Failed to get license type from key
                    return;

                ///////////////////////////////////
                // Process the eval
                ///////////////////////////////////
                if (m_type == LicenseType.InstallEval)
                {
                    // Expiry counts maskedDate3 days from the install date; for example, field
                    // "00000001E" gives install day plus 30.
                    m_expiry = m_installTime.AddDays(maskedDate3);
                    // Seats are unlimited (Int32.MaxValue) up to and including the expiry day,
                    // then zero.
                    m_count = m_expiry.Ticks < m_currentTime.Ticks ? 0 : Int32.MaxValue;
                    m_isEval = true;
                }
                else if (m_type == LicenseType.SpecificEval)
                {
                    // Counted from m_baseTime instead, so the expiry does not depend on when the
                    // product was installed.
                    m_expiry = m_baseTime.AddDays(maskedDate3);
                    m_count = m_expiry.Ticks < m_currentTime.Ticks ? 0 : Int32.MaxValue;
                    m_isEval = true;
                }
                else if (m_type == LicenseType.LimitedInstallEval)
                {
                    // Day count from characters 3-8 and seat cap from 9-11; for example "00001E"
                    // and "00A" give 30 days and 10 seats.
                    m_expiry = m_installTime.AddDays(limitedEvalDays);
                    m_count = m_expiry.Ticks < m_currentTime.Ticks ? 0 : limitedEvalMaxCount;
                    m_isLimitedEval = true;
                }
                else if (m_type == LicenseType.LimitedSpecificEval)
                {
                    // The same fields as above, counted from m_baseTime instead of the install
                    // date.
                    m_expiry = m_baseTime.AddDays(limitedEvalDays);
                    m_count = m_expiry.Ticks < m_currentTime.Ticks ? 0 : limitedEvalMaxCount;
                    m_isLimitedEval = true;
                }
                ///////////////////////////////////
                // Process the real license
                ///////////////////////////////////
                else
                {
                    // Non-eval keys keep m_expiry at MaxValue; characters 3-5 give seats, for
                    // example "032" is 50.
                    m_count = numberOfEvalDays2Count;
                    m_serialNumber = serialNumber;
                }
            }
            catch (ArgumentException ex)
            {
                Log.Error("Failed to create a Key object. Reason: {0}", ex);
                m_type = LicenseType.NotDefined;
            }
        }

        /// <summary>
        /// Codes not found among LicenseType's values give NotDefined, except the version-1 code,
        /// which overrides to UnixServer.
        /// </summary>
        private static LicenseType GetLicenseType(int code, out bool isVersion1)
        {
            LicenseType result = LicenseType.NotDefined;

            isVersion1 = false;
            foreach (LicenseType type in Enum.GetValues(typeof(LicenseType)))
            {
                if ((int)type == code)
                {
                    result = type;
                    break;
                }
            }
            if (code == UNIX_AGENT_V1_LICENSE_TYPE)
            {
                result = LicenseType.UnixServer;
                isVersion1 = true;
            }
            return result;
        }

        public bool IsValid
        {
            get
            {
                // A key is valid only if its type is known, it has at least one seat and its
                // expiry is not before the current date.
                if ((m_type == LicenseType.NotDefined) || (m_count <= 0) || (m_expiry.Ticks < m_currentTime.Ticks))
                    return false;
                else
                    return true;
            }
        }

        public bool IsEval { get { return m_isEval; } }
        public bool IsLimitedEval { get { return m_isLimitedEval; } }
        public LicenseType Type { get { return m_type; } }
        public bool IsVersion1 { get { return m_isVersion1; } }

        public string DisplayType
        {
            get
            {
                // Computed on first read and stored. Types with no mapping give an empty string,
                // which is recomputed on every read.
                if (string.IsNullOrEmpty(m_displayType))
                {
                    m_displayType = GetLicenseType(m_type);
                }
                return m_displayType;
            }
        }

        public int SerialNumber { get { return m_serialNumber; } }
        public int NumberOfSeats { get { return m_count; } }
        public DateTime ExpiryDate { get { return m_expiry; } }

        public string Key { get { return m_key; } }

        /// <summary>
        /// Set in the constructor and only ever cleared by the Rijndael fallback.
        /// </summary>
        public bool IsFips { get; private set; }

        [Serializable]
        private class NonFipsCompliantException : DirectAuditException
        {
            public NonFipsCompliantException()
            {
            }

            public NonFipsCompliantException(string message) : base(message)
            {
            }

            public NonFipsCompliantException(string message, Exception inner) : base(message, inner)
            {
            }

            protected NonFipsCompliantException(
              SerializationInfo info,
              StreamingContext context) : base(info, context)
            {
            }
        }

        /// <summary>
        /// All four eval types share one label; NotDefined and any unmapped value return an empty
        /// string.
        /// </summary>
        public static string GetLicenseType(LicenseType type)
        {
            string result = string.Empty;
            switch (type)
            {
                case LicenseType.UnixServer:
                    result = Properties.Resources.LICENSE_TYPE_UNIX_SERVER;
                    break;
                case LicenseType.WindowsServer:
                    result = Properties.Resources.LICENSE_TYPE_WINDOWS_SERVER;
                    break;
                case LicenseType.UnixWorkstation:
                    result = Properties.Resources.LICENSE_TYPE_UNIX_WORKSTATION;
                    break;
                case LicenseType.WindowsWorkstation:
                    result = Properties.Resources.LICENSE_TYPE_WINDOWS_WORKSTATION;
                    break;
                case LicenseType.InstallEval:
                case LicenseType.SpecificEval:
                case LicenseType.LimitedInstallEval:
                case LicenseType.LimitedSpecificEval:
                    result = Properties.Resources.LICENSE_TYPE_EVALUTION;
                    break;
            }
            return result;
        }
    }
}
