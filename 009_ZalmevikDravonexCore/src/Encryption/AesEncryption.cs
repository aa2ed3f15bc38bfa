/*
 * AES-CBC helper base that picks its working key when constructed: a given key, a key found by id,
 * or the context key, with the root key used when none is found. Every instance shares one lazily
 * built algorithm object set to 128-bit blocks, 256-bit keys and PKCS7 padding. The envelope
 * format itself comes from SymmetricEncryptionHelper and Common.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace Zalmevik.Dravonex.Core.Encryption
{
    public abstract class AesEncryption : SymmetricEncryptionHelper
    {
        /// <summary>
        /// Built once per process on first use and handed to every instance, so no instance may
        /// dispose it.
        /// </summary>
        private static Lazy<SymmetricAlgorithm> s_Aes = new Lazy<SymmetricAlgorithm>(() =>
        {
            SymmetricAlgorithm aes = AlgorithmHelper.GetSymmetric();
            aes.BlockSize = 128;
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        });

        private static ILogger s_logger = CoreLogger.GetLogger("DataEncryptor");

        /// <summary>
        /// Static, so one root key and one key cache are shared by every instance of every derived
        /// class.
        /// </summary>
        protected static SymmetricKey s_rootKey = null;
        protected static ConcurrentDictionary<string, SymmetricKey> s_keyCache = new ConcurrentDictionary<string, SymmetricKey>();

        protected ILogger m_logger = s_logger;

        public string CurrentKeyID
        {
            get
            {
                if (m_currentKey == null)
                    return null;

                return m_currentKey.KeyId;
            }
        }

        public SymmetricKey CurrentKey
        {
            get { return m_currentKey; }
            set { m_currentKey = value; }
        }

        public AesEncryption() : this(false)
        {
            m_algorithm = s_Aes.Value;
        }

        /// <summary>
        /// GetContextKey and GetRootKey are virtual calls made from this base constructor, so a
        /// derived override runs before the derived constructor body. An
        /// InvalidEncryptionKeyIdException from the context lookup counts as having no context key.
        /// </summary>
        public AesEncryption(bool forceRoot)
        {
            m_algorithm = s_Aes.Value;

            if (!forceRoot)
            {
                try
                {
                    m_currentKey = GetContextKey();
                }
                catch (InvalidEncryptionKeyIdException)
                {
                    m_currentKey = null;
                }
            }

            if (m_currentKey == null)
            {
                m_currentKey = GetRootKey();
            }
        }

        public AesEncryption(string keyId)
        {
            m_algorithm = s_Aes.Value;
            // A null result from GetKeyById falls back to the root key.
            m_currentKey = GetKeyById(keyId) ?? GetRootKey();
        }

        public AesEncryption(SymmetricKey key)
        {
            m_algorithm = s_Aes.Value;
            m_currentKey = key;
        }

        /// <summary>
        /// Only marks the instance disposed and skips the base disposal of m_algorithm, which is
        /// the shared s_Aes object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_disposed = true;
        }
    }
}
