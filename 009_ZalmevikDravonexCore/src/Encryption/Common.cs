/*
 * Writes and reads the versioned binary envelope for symmetric encryption. Encrypt writes byte
 * 255, the version, the key id and the salt length, adds a 32-byte HMAC-SHA256 of the ciphertext
 * from version 5 on, and then writes the AES output of salt, optional inner marker and caller
 * data. Decrypt checks the 255 byte and the version and hands off to a per-version reader; that
 * reader resolves the key from the embedded id, may replace the helper's current Key, and skips
 * the salt. It then gives the plaintext stream and a version number to a callback.
 * s_encryptionLevel is process-wide and sets the version of every write that does not force one.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Core.WindowsApi;

namespace Zalmevik.Dravonex.Core.Encryption
{
    internal static class Common
    {
        internal const byte HIGHEST_ENCRYPTION_LEVEL_SUPPORTED = 5;

        private static ILogger s_logger = CoreLogger.GetLogger("Dravonex.Data.Encryption.Common");

        /// <summary>
        /// Two-byte marker encrypted right after the salt in version 4 and checked by Decrypt_v4 on
        /// read.
        /// </summary>
        internal static readonly byte[] ENCRYPTION_WRAPPED_SIGNATURE = new byte[] { 222, 173 };

        /// <summary>
        /// Default write version for all helpers; Formatting.CurrentEncryptionLevel changes it and
        /// accepts only 1 to 5.
        /// </summary>
        internal static byte s_encryptionLevel = 5;

        /// <summary>
        /// Base64 prefixes of the first two header bytes for each version, which Formatting uses to
        /// recognise encrypted text.
        /// </summary>
        internal static string s_encryptedStringHeaderV1 = EncryptedBase64HeaderWithVersion(1);
        internal static string s_encryptedStringHeaderV2 = EncryptedBase64HeaderWithVersion(2);
        internal static string s_encryptedStringHeaderV3 = EncryptedBase64HeaderWithVersion(3);
        internal static string s_encryptedStringHeaderV4 = EncryptedBase64HeaderWithVersion(4);
        internal static string s_encryptedStringHeaderV5 = EncryptedBase64HeaderWithVersion(5);

        internal static string EncryptedHeaderV1 { get { return s_encryptedStringHeaderV1; } }
        internal static string EncryptedHeaderV2 { get { return s_encryptedStringHeaderV2; } }
        internal static string EncryptedHeaderV3 { get { return s_encryptedStringHeaderV3; } }
        internal static string EncryptedHeaderV4 { get { return s_encryptedStringHeaderV4; } }
        internal static string EncryptedHeaderV5 { get { return s_encryptedStringHeaderV5; } }

        /// <summary>
        /// Encodes bytes 255 and the version, then drops the '=' padding, leaving three characters.
        /// For example 255,5 gives '/wU=' and then '/wU'. The third character holds the version's
        /// low four bits followed by two zero padding bits.
        /// </summary>
        internal static string EncryptedBase64HeaderWithVersion(byte version)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(ms);
                writer.Write((byte)255);
                writer.Write(version);
                writer.Flush();
                return Convert.ToBase64String(ms.ToArray()).TrimEnd('=');
            }
        }

        /// <summary>
        /// Returns null, not an empty array, for length 0, and Encrypt treats null as no salt.
        /// </summary>
        internal static byte[] GenerateRandomSalt(byte length)
        {
            byte[] salt = null;
            if (length > 0)
            {
                salt = new byte[length];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(salt);
                }
            }
            return salt;
        }

        /// <summary>
        /// Runs the stream-based Encrypt into a MemoryStream and returns the whole envelope. Any
        /// failure is logged and returned as null instead of being thrown.
        /// </summary>
        internal static byte[] Encrypt(byte[] plain, byte[] salt, byte forceVersion, SymmetricEncryptionHelper helper)
        {
            if (plain == null)
                return null;

            try
            {
                using (MemoryStream output = new MemoryStream())
                {
                    Encrypt(output, stream =>
                    {
                        BinaryWriter writer = new BinaryWriter(stream);
                        // A 4-byte length prefix is written for forced version 3 and for levels
                        // below 5, and Decrypt(byte[]) skips exactly 4 bytes when the version is
                        // under 5. With level 5 and no forced version, the plaintext follows the
                        // salt directly.
                        if (forceVersion != 0 || s_encryptionLevel < 5)
                        {
                            writer.Write(plain.Length);
                        }
                        writer.Write(plain, 0, plain.Length);
                        writer.Flush();
                    }, salt, forceVersion, helper);

                    return output.ToArray();
                }
            }
            catch (Exception ex)
            {
                s_logger.ErrorFormat("Unable to encrypt {0} byte buffer: {1}", plain.Length, ex);
                return null;
            }
        }

        internal static void Encrypt(Stream outputStream, Action<Stream> action, byte[] salt, byte forceVersion, SymmetricEncryptionHelper helper)
        {
            LintBall.Build("Core").Get("Encryption/Encrypt").Drop(() =>
            {
                // Only 0, meaning the current level, and 3 are accepted as forced versions; any
                // other value throws.
                byte version = forceVersion > 0 ? forceVersion : s_encryptionLevel;
                if (forceVersion > 0 && forceVersion != 3)
                {
                    throw new ArgumentException("Encryption: Invalid force version", forceVersion.ToString());
                }

                byte saltLength = 0;
                if (salt != null)
                {
                    // The salt length is stored in one header byte, so 255 is the largest allowed
                    // salt.
                    if (salt.Length > 255)
                    {
                        throw new ArgumentException(string.Format("Salt for Encrypt() may not exceed {0} bytes in length ({1}).", (byte)255, salt.Length));
                    }
                    saltLength = (byte)salt.Length;
                }

                BinaryWriter header = new BinaryWriter(outputStream);
                header.Write((byte)255);
                header.Write(version);
                // BinaryWriter writes the key id with a length prefix, and each Decrypt_v reader
                // reads it back with ReadString.
                header.Write(helper.Key.KeyId);
                header.Write(saltLength);

                // Ciphertext is buffered instead of written straight to outputStream because the
                // version 5 HMAC has to sit in the header ahead of it.
                using (MemoryStream cipherStream = new MemoryStream())
                {
                    CryptoStream cryptoStream = null;
                    try
                    {
                        using (ICryptoTransform encryptor = helper.Algorithm.CreateEncryptor(helper.Key.Key, helper.Key.IV))
                        {
                            cryptoStream = new CryptoStream(cipherStream, encryptor, CryptoStreamMode.Write);
                            BinaryWriter writer = new BinaryWriter(cryptoStream);

                            // The salt is encrypted as the first plaintext bytes, and readers
                            // discard it after decrypting.
                            if (saltLength > 0)
                            {
                                writer.Write(salt, 0, saltLength);
                            }

                            if (version == 4)
                            {
                                writer.Write(ENCRYPTION_WRAPPED_SIGNATURE);
                                writer.Flush();
                            }

                            action(cryptoStream);

                            // The final padded block has to be flushed before the HMAC and the
                            // copy below read cipherStream, or the last block would be left out.
                            if (!cryptoStream.HasFlushedFinalBlock)
                            {
                                cryptoStream.FlushFinalBlock();
                            }
                        }

                        cipherStream.Position = 0L;
                        if (version >= 5)
                        {
                            // The HMAC key is the key's Salt, and the HMAC covers only the
                            // ciphertext bytes. Its 32 bytes go straight after the salt-length
                            // byte, where Decrypt_v5 reads them.
                            using (HMACSHA256 hmac = new HMACSHA256(helper.Key.Salt))
                            {
                                byte[] signature = hmac.ComputeHash(cipherStream);
                                header.Write(signature, 0, 32);
                            }
                        }

                        // Rewound again because ComputeHash leaves the stream at its end; for
                        // versions below 5 this is the first read.
                        cipherStream.Position = 0L;
                        cipherStream.CopyTo(outputStream);
                    }
                    finally
                    {
                        // Disposed in finally so the crypto stream is released on failure as well.
                        if (cryptoStream != null)
                        {
                            cryptoStream.Dispose();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Version 1 layout after the version byte: the key id, then ciphertext, with no
        /// salt-length byte. With earlyOutKeyId set, only the id is read.
        /// </summary>
        private static string Decrypt_v1(Stream inputStream, Action<Stream, int> action, bool earlyOutKeyId, SymmetricEncryptionHelper helper)
        {
            string keyId = new BinaryReader(inputStream).ReadString();
            if (earlyOutKeyId)
                return keyId;

            // The current key is kept if its id already matches. Otherwise it is replaced, so the
            // helper keeps the decrypting key for later calls. Ids starting 'RootIndex:' are
            // passed whole to GetRootKey(string).
            if (helper.Key == null || helper.Key.KeyId != keyId)
            {
                if (keyId.StartsWith("RootIndex:"))
                    helper.Key = helper.GetRootKey(keyId);
                else
                    helper.Key = helper.GetKeyById(keyId);

                if (helper.Key == null)
                    throw new InvalidEncryptionKeyIdException("(v1) Unknown key id: " + keyId);
            }

            using (ICryptoTransform decryptor = helper.Algorithm.CreateDecryptor(helper.Key.Key, helper.Key.IV))
            using (CryptoStream cryptoStream = new CryptoStream(inputStream, decryptor, CryptoStreamMode.Read))
            {
                action(cryptoStream, 1);
            }

            return keyId;
        }

        /// <summary>
        /// Versions 2 and 3 add a salt-length byte after the key id, and the callback receives 3
        /// for both.
        /// </summary>
        private static string Decrypt_v2_v3(Stream inputStream, Action<Stream, int> action, bool isV2, bool earlyOutKeyId, SymmetricEncryptionHelper helper)
        {
            BinaryReader reader = new BinaryReader(inputStream);
            string keyId = reader.ReadString();
            if (earlyOutKeyId)
                return keyId;

            if (helper.Key == null || helper.Key.KeyId != keyId)
            {
                if (keyId.StartsWith("RootIndex:"))
                    helper.Key = helper.GetRootKey(keyId);
                else
                    helper.Key = helper.GetKeyById(keyId);

                if (helper.Key == null)
                    throw new InvalidEncryptionKeyIdException("(v2/v3) Unknown key id: " + keyId);
            }

            byte saltLength = reader.ReadByte();

            using (ICryptoTransform decryptor = helper.Algorithm.CreateDecryptor(helper.Key.Key, helper.Key.IV))
            using (CryptoStream cryptoStream = new CryptoStream(inputStream, decryptor, CryptoStreamMode.Read))
            {
                BinaryReader cryptoReader = new BinaryReader(cryptoStream);
                if (saltLength > 0)
                {
                    // For version 2, any non-zero stored length is read as 16 salt bytes; a stored
                    // 2, for example, still skips 16 bytes.
                    if (isV2)
                        saltLength = 16;

                    cryptoReader.ReadBytes(saltLength);
                }

                action(cryptoStream, 3);
            }

            return keyId;
        }

        /// <summary>
        /// Version 4 is the version 3 layout with the two-byte marker after the salt. The wrapper
        /// reads and compares the marker, throws InvalidEncryptionSignatureException on a mismatch,
        /// and then calls the caller's action with version 4.
        /// </summary>
        private static string Decrypt_v4(Stream inputStream, Action<Stream, int> action, bool earlyOutKeyId, SymmetricEncryptionHelper helper)
        {
            return Decrypt_v2_v3(inputStream, (stream, version) =>
            {
                byte[] signature = new BinaryReader(stream).ReadBytes(ENCRYPTION_WRAPPED_SIGNATURE.Length);
                if (!ByteExtensions.MemoryEqual(signature, ENCRYPTION_WRAPPED_SIGNATURE))
                {
                    throw new InvalidEncryptionSignatureException("Inner signature mismatch");
                }
                action(stream, 4);
            }, false, earlyOutKeyId, helper);
        }

        /// <summary>
        /// Version 5 reads the key id, the salt length and a 32-byte HMAC, buffers the rest of the
        /// input, and checks the HMAC before any decryption.
        /// </summary>
        private static string Decrypt_v5(Stream inputStream, Action<Stream, int> decryptedStreamAction, bool earlyOutKeyId, SymmetricEncryptionHelper helper)
        {
            BinaryReader reader = new BinaryReader(inputStream);
            string keyId = reader.ReadString();
            if (earlyOutKeyId)
                return keyId;

            if (helper.Key == null || helper.Key.KeyId != keyId)
            {
                if (keyId.StartsWith("RootIndex:"))
                    helper.Key = helper.GetRootKey(keyId);
                else
                    helper.Key = helper.GetKeyById(keyId);

                if (helper.Key == null)
                    throw new InvalidEncryptionKeyIdException("(v5) Unknown key id: " + keyId);
            }

            byte saltLength = reader.ReadByte();
            byte[] expectedSignature = reader.ReadBytes(32);

            using (MemoryStream cipherStream = new MemoryStream())
            {
                // All remaining input is copied into memory because it is hashed first and then
                // decrypted from the start.
                inputStream.CopyTo(cipherStream);
                cipherStream.Position = 0L;

                byte[] actualSignature = null;
                using (HMACSHA256 hmac = new HMACSHA256(helper.Key.Salt))
                {
                    actualSignature = hmac.ComputeHash(cipherStream);
                }

                // Any difference between the computed and stored HMAC rejects the data with
                // InvalidEncryptionSignatureException.
                if (Interop.MemoryCompare(actualSignature, expectedSignature) != 0)
                {
                    throw new InvalidEncryptionSignatureException(string.Format("Invalid HMAC signature"));
                }

                cipherStream.Position = 0L;

                using (ICryptoTransform decryptor = helper.Algorithm.CreateDecryptor(helper.Key.Key, helper.Key.IV))
                using (CryptoStream cryptoStream = new CryptoStream(cipherStream, decryptor, CryptoStreamMode.Read))
                {
                    BinaryReader cryptoReader = new BinaryReader(cryptoStream);
                    if (saltLength > 0)
                    {
                        cryptoReader.ReadBytes(saltLength);
                    }

                    decryptedStreamAction(cryptoStream, 5);
                }
            }

            return keyId;
        }

        /// <summary>
        /// Decrypts a whole envelope into a byte array, and null input gives null. For versions
        /// below 5 it skips the 4-byte length prefix that Encrypt(byte[]) writes and copies
        /// everything after it.
        /// </summary>
        internal static byte[] Decrypt(byte[] cipher, SymmetricEncryptionHelper helper)
        {
            if (cipher == null)
                return null;

            byte[] result = null;
            using (MemoryStream input = new MemoryStream(cipher))
            {
                Decrypt(input, (stream, version) =>
                {
                    using (MemoryStream plain = new MemoryStream())
                    {
                        if (version < 5)
                        {
                            new BinaryReader(stream).ReadBytes(4);
                        }
                        stream.CopyTo(plain);
                        result = plain.ToArray();
                    }
                }, false, helper);

                return result;
            }
        }

        /// <summary>
        /// Entry point for every format: it checks the leading 255 byte, reads the version and
        /// hands off to the matching reader. It returns the key id from the header, and
        /// earlyOutKeyId stops right after reading the id, so GetKeyId needs no key.
        /// </summary>
        internal static string Decrypt(Stream inputStream, Action<Stream, int> action, bool earlyOutKeyId, SymmetricEncryptionHelper helper)
        {
            return LintBall.Build("Core").Get("Encryption/Decrypt").Drop<string>(() =>
            {
                BinaryReader reader = new BinaryReader(inputStream);
                byte signature = reader.ReadByte();
                if (signature != 255)
                {
                    throw new InvalidEncryptionSignatureException(string.Format("Invalid encryption signature ({0}); expected ({1}).", signature, (byte)255));
                }

                byte version = reader.ReadByte();
                switch (version)
                {
                    case 1:
                        return Decrypt_v1(inputStream, action, earlyOutKeyId, helper);
                    case 2:
                        return Decrypt_v2_v3(inputStream, action, true, earlyOutKeyId, helper);
                    case 3:
                        return Decrypt_v2_v3(inputStream, action, false, earlyOutKeyId, helper);
                    case 4:
                        return Decrypt_v4(inputStream, action, earlyOutKeyId, helper);
                    case 5:
                        return Decrypt_v5(inputStream, action, earlyOutKeyId, helper);
                    default:
                        // Version 0 and anything above 5 throw UnknownEncryptionVersionException,
                        // which TryDecrypt turns into returning the input.
                        throw new UnknownEncryptionVersionException("Unknown encryption version: " + version.ToString());
                }
            });
        }
    }
}
