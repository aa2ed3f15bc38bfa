using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Offers a helper utilities to encrypt data in client side and decypt them in server side based on one pair RSA keys.
    /// </summary>
    public static class DataProtector
    {
        #region Encryption

        /// <summary>
        /// Encrypt a plain text with RSA public key given by its exponent and modulus.
        /// </summary>
        /// <param name="plainText">Plain text</param>
        /// <param name="iv">Initialization Vector</param>
        /// <param name="exponent">The exponent of RSA public key</param>
        /// <param name="modulus">The modulus of RSA public key</param>
        /// <param name="encryptedSessionKey">The encryped Session Key</param>
        /// <returns>Encrypted result which can be only decrypted by counterpart RSA private key</returns>
        public static byte[] EncryptString(string plainText, byte[] iv, byte[] exponent, byte[] modulus, out byte[] encryptedSessionKey)
        {
            // The text is encoded as UTF-8, which must match DecryptString. A null plainText makes
            // GetBytes throw before Encrypt's null check runs.
            return Encrypt(Encoding.UTF8.GetBytes(plainText), iv, exponent, modulus, out encryptedSessionKey);
        }

        /// <summary>
        /// Encrypt a byte array with RSA public key given by its exponent and modulus.
        /// </summary>
        /// <param name="data">Plain text data</param>
        /// <param name="iv">Initialization Vector</param>
        /// <param name="exponent">The exponent of RSA public key</param>
        /// <param name="modulus">The modulus of RSA public key</param>
        /// <param name="encryptedSessionKey">The encryped Session Key</param>
        /// <returns>Encrypted result which can be only decrypted by counterpart RSA private key</returns>
        public static byte[] Encrypt(byte[] data, byte[] iv, byte[] exponent, byte[] modulus, out byte[] encryptedSessionKey)
        {
            // Assigned first so the out parameter is null on every early return or failure path.
            encryptedSessionKey = null;

            if (data == null)
            {
                // Null data gives a null result without an error, and encryptedSessionKey stays
                // null.
                return null;
            }

            if (iv == null)
            {
                throw new ArgumentNullException("iv");
            }

            // Stays null when a CryptographicException is caught, so callers must treat a null
            // return as a failure. ArgumentException and other exceptions are not caught and reach
            // the caller.
            byte[] result = null;
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    RSAParameters keyInfo = new RSAParameters
                    {
                        Exponent = exponent,
                        Modulus = modulus
                    };
                    // Only the exponent and modulus are imported, so the key is public-only. The
                    // PublicOnly check below rejects any other case.
                    rsa.ImportParameters(keyInfo);

                    // Make sure we have public key here
                    if (!rsa.PublicOnly)
                    {
                        throw new ArgumentException("Only public key information should be provided.", "keyInfo");
                    }

                    // The data is encrypted with a new AES key, and only that key is wrapped with
                    // RSA. RSA alone can only encrypt a payload smaller than the modulus, so data
                    // of any length goes through AES.
                    Send(rsa, data, iv, out encryptedSessionKey, out result);
                }
            }
            catch (CryptographicException ex)
            {
                Log.Error("Failed to encrypt data: {0}", ex);
            }

            return result;
        }

        /// <summary>
        /// Encrypt a byte array with a new AES session key.
        /// The session key is encrypted with the RSA public key.
        /// </summary>
        /// <param name="key">RSA key context. It could be either only public key or both public and private keys.</param>
        /// <param name="data">The plain text data</param>
        /// <param name="iv">Initialization Vector</param>
        /// <param name="encryptedSessionKey">The encryped Session Key</param>
        /// <param name="encryptedMessage">Encrypted byte array</param>
        private static void Send(RSA key, byte[] data, byte[] iv, out byte[] encryptedSessionKey, out byte[] encryptedMessage)
        {
            using (Aes aes = new AesCryptoServiceProvider())
            {
                // The caller supplies the IV and must send it alongside the result, because
                // Decrypt requires the same IV. The AES key is generated randomly for each call.
                aes.IV = iv;

                // Encrypt the key with RSA public key
                RSAPKCS1KeyExchangeFormatter fmt = new RSAPKCS1KeyExchangeFormatter(key);
                // Uses PKCS#1 v1.5 wrapping, which must match the RSAPKCS1KeyExchangeDeformatter
                // used in Read.
                encryptedSessionKey = fmt.CreateKeyExchange(aes.Key, typeof(Aes));

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // Write data to stream
                        cs.Write(data, 0, data.Length);
                        // Closing the stream flushes the final padded block. It must happen before
                        // ToArray, or the last block would be missing from the output.
                        cs.Close();

                        // Get encrypted array
                        encryptedMessage = ms.ToArray();
                    }
                }
            }
        }
        #endregion

        #region Decryption

        /// <summary>
        /// Decrypt an encrypted data with RSA private key info.
        /// </summary>
        /// <param name="encryptedData">Encrypted data</param>
        /// <param name="iv">Initialization Vector</param>
        /// <param name="encryptedSessionKey">The encryped Session Key</param>
        /// <param name="keyInfo">RSA public/private key context</param>
        /// <returns>Decrypted result</returns>
        public static string DecryptString(byte[] encryptedData, byte[] iv, byte[] encryptedSessionKey, RSAParameters keyInfo)
        {
            // A failed decryption returns null, and Encoding.GetString(null) then throws
            // ArgumentNullException.
            return Encoding.UTF8.GetString(Decrypt(encryptedData, iv, encryptedSessionKey, keyInfo));
        }

        /// <summary>
        /// Decrypt an encrypted data with RSA private key info.
        /// </summary>
        /// <param name="encryptedData">Encrypted data</param>
        /// <param name="iv">Initialization Vector</param>
        /// <param name="encryptedSessionKey">The encryped Session Key</param>
        /// <param name="keyInfo">RSA public/private key context</param>
        /// <returns>Decrypted result</returns>
        public static byte[] Decrypt(byte[] encryptedData, byte[] iv, byte[] encryptedSessionKey, RSAParameters keyInfo)
        {
            if (encryptedData == null)
            {
                return null;
            }

            if (iv == null)
            {
                throw new ArgumentNullException("iv");
            }

            if (encryptedSessionKey == null)
            {
                throw new ArgumentNullException("encryptedSessionKey");
            }

            byte[] result = null;
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    // ImportParameters takes the whole structure. If keyInfo holds only public
                    // fields, the PublicOnly check below throws ArgumentException, which the catch
                    // does not handle.
                    rsa.ImportParameters(keyInfo);

                    // Make sure we have private key here
                    if (rsa.PublicOnly)
                    {
                        throw new ArgumentException("Private key information is not provided.", "keyInfo");
                    }

                    Read(rsa, encryptedData, iv, encryptedSessionKey, out result);
                }
            }
            catch (CryptographicException ex)
            {
                Log.Error("Failed to decrypt data: {0}", ex);
            }

            return result;
        }


        /// <summary>
        /// Read data and try to decrypt
        /// </summary>
        /// <param name="key">RSA key context. It could be either only public key or both public and private keys.</param>
        /// <param name="encryptedData">The encrypted data</param>
        /// <param name="iv">Initialization Vector</param>
        /// <param name="encryptedSessionKey">The encryped Session Key</param>
        /// <param name="plainText">The decrypted plain text data</param>
        private static void Read(RSA key, byte[] encryptedData, byte[] iv, byte[] encryptedSessionKey, out byte[] plainText)
        {
            plainText = null;
            using (Aes aes = new AesCryptoServiceProvider())
            {
                aes.IV = iv;

                // Decrypt encrypted session key
                RSAPKCS1KeyExchangeDeformatter fmt = new RSAPKCS1KeyExchangeDeformatter(key);
                // A wrong private key or a corrupted session key raises CryptographicException
                // here, which Decrypt logs before returning null.
                aes.Key = fmt.DecryptKeyExchange(encryptedSessionKey);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {

                        // Write encrypted data to stream
                        cs.Write(encryptedData, 0, encryptedData.Length);
                        // Closing the stream processes the final block and removes the padding. A
                        // wrong key or IV usually shows up here as a padding
                        // CryptographicException.
                        cs.Close();

                        // Get decrypted text
                        plainText = ms.ToArray();
                    }
                }
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Return an initial vector for AES encryption<para/>
        /// Note, this initial vector will be randomly regenerated for every call
        /// </summary>
        public static byte[] GetInitialVector()
        {
            // Each new AesCryptoServiceProvider starts with a random IV, so every call returns a
            // different one. The array stays valid after the provider is disposed.
            using (Aes aes = new AesCryptoServiceProvider())
            {
                return aes.IV;
            }
        }

        #endregion
    }
}
