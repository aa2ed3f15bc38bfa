/*
 * Base for symmetric encryptors: derived classes supply key lookup by root, context, root index
 * and id, and they set m_algorithm and m_currentKey. The Encrypt overloads default to a random
 * 2-byte salt and version 0 and hand off to Common, which writes the envelope with the current
 * Key. Decrypt hands off to Common, which may replace Key with the key named in the ciphertext.
 * Because Key is shared state, decrypting data under another key changes which key later Encrypt
 * calls use. The string overloads add UTF-8 and Base64 on top of the byte forms.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Zalmevik.Dravonex.Core.Encryption
{
    public abstract class SymmetricEncryptionHelper : IDisposable
    {
        protected SymmetricAlgorithm m_algorithm;
        protected SymmetricKey m_currentKey;
        protected bool m_disposed;

        /// <summary>
        /// Common's decrypt readers use these to resolve header key ids: ids starting 'RootIndex:'
        /// go to GetRootKey(string) and all others to GetKeyById. A null result makes decryption
        /// throw InvalidEncryptionKeyIdException.
        /// </summary>
        public abstract SymmetricKey GetRootKey();
        public abstract SymmetricKey GetContextKey();
        public abstract SymmetricKey GetRootKey(string index);
        public abstract SymmetricKey GetKeyById(string id);

        internal SymmetricAlgorithm Algorithm
        {
            get { return m_algorithm; }
        }

        /// <summary>
        /// Common's decrypt readers set this when the ciphertext names a different key.
        /// </summary>
        internal SymmetricKey Key
        {
            get { return m_currentKey; }
            set { m_currentKey = value; }
        }

        public virtual byte[] Encrypt(byte[] plain)
        {
            // The default is a 2-byte random salt and version 0, meaning the current level.
            return Encrypt(plain, 2);
        }

        public virtual byte[] Encrypt(byte[] plain, byte saltLength)
        {
            // A saltLength of 0 gives a null salt, so the output contains no salt bytes.
            byte[] salt = Common.GenerateRandomSalt(saltLength);
            return Encrypt(plain, salt);
        }

        public virtual byte[] Encrypt(byte[] plain, byte[] salt)
        {
            return Encrypt(plain, salt, 0);
        }

        public virtual byte[] Encrypt(byte[] plain, byte[] salt, byte forceVersion)
        {
            return Common.Encrypt(plain, salt, forceVersion, this);
        }

        public virtual void Encrypt(Stream outputStream, Action<Stream> action)
        {
            Encrypt(outputStream, action, 2);
        }

        public virtual void Encrypt(Stream outputStream, Action<Stream> action, byte saltLength)
        {
            byte[] salt = Common.GenerateRandomSalt(saltLength);
            Encrypt(outputStream, action, salt);
        }

        public virtual void Encrypt(Stream outputStream, Action<Stream> action, byte[] salt)
        {
            Encrypt(outputStream, action, salt, 0);
        }

        public virtual void Encrypt(Stream outputStream, Action<Stream> action, byte[] salt, byte forceVersion)
        {
            Common.Encrypt(outputStream, action, salt, forceVersion, this);
        }

        public virtual byte[] Decrypt(byte[] cipher)
        {
            return Common.Decrypt(cipher, this);
        }

        public virtual string Decrypt(Stream inputStream, Action<Stream, int> action)
        {
            return Decrypt(inputStream, action, false);
        }

        public virtual string Decrypt(Stream inputStream, Action<Stream, int> action, bool earlyOutKeyId)
        {
            return Common.Decrypt(inputStream, action, earlyOutKeyId, this);
        }

        /// <summary>
        /// Reads the header only as far as the key id, so no matching key is needed; null input
        /// gives null.
        /// </summary>
        public virtual string GetKeyId(byte[] cipher)
        {
            if (cipher == null)
                return null;

            using (MemoryStream input = new MemoryStream(cipher))
            {
                return Decrypt(input, (stream, version) => { }, true);
            }
        }

        /// <summary>
        /// Returns the input unchanged when it lacks the 255 byte, fails the version 4 or 5
        /// signature check, or has an unknown version. Other errors, such as an unknown key id,
        /// still propagate.
        /// </summary>
        public virtual byte[] TryDecrypt(byte[] cipher)
        {
            try
            {
                return Decrypt(cipher);
            }
            catch (InvalidEncryptionSignatureException)
            {
                return cipher;
            }
            catch (UnknownEncryptionVersionException)
            {
                return cipher;
            }
        }

        public virtual string Encrypt(string plain)
        {
            return Encrypt(plain, 2);
        }

        public virtual string Encrypt(string plain, byte saltLength)
        {
            byte[] salt = Common.GenerateRandomSalt(saltLength);
            return Encrypt(plain, salt);
        }

        public virtual string Encrypt(string plain, byte[] salt)
        {
            return Encrypt(plain, salt, 0);
        }

        public virtual string Encrypt(string plain, byte[] salt, byte forceVersion)
        {
            // Null and empty are returned as they are instead of being encrypted.
            if (string.IsNullOrEmpty(plain))
                return plain;

            byte[] plainBytes = Encoding.UTF8.GetBytes(plain);
            // The Base64 output begins with the prefix that Formatting.IsEncrypted recognises.
            return Convert.ToBase64String(Encrypt(plainBytes, salt, forceVersion));
        }

        public virtual string Decrypt(string cipher)
        {
            if (string.IsNullOrEmpty(cipher))
                return cipher;

            // Text without the encrypted prefix is returned as it is, so plaintext passes through.
            if (!Formatting.IsEncrypted(cipher))
                return cipher;

            byte[] cipherBytes = Convert.FromBase64String(cipher);
            byte[] plainBytes = Decrypt(cipherBytes);
            return Encoding.UTF8.GetString(plainBytes);
        }

        public virtual string TryDecrypt(string cipher)
        {
            try
            {
                return Decrypt(cipher);
            }
            catch (FormatException)
            {
                return cipher;
            }
            catch (InvalidEncryptionSignatureException)
            {
                return cipher;
            }
            catch (UnknownEncryptionVersionException)
            {
                return cipher;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls harmless, because m_algorithm is disposed at most
            // once.
            if (m_disposed)
                return;

            if (disposing)
            {
                m_algorithm.Dispose();
            }

            m_disposed = true;
        }
    }
}
