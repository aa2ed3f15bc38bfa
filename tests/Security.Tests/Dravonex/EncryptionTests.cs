using System;
using System.Security.Cryptography;
using Xunit;
using Zalmevik.Dravonex.Core.Encryption;

namespace Security.Tests.Dravonex
{
    /// <summary>
    /// 009 symmetric encryption (AES + HMAC, format v5) through AesEncryption with a key store of one key.
    /// </summary>
    public class EncryptionTests
    {
        private class OneKeyEncryption : AesEncryption
        {
            private readonly SymmetricKey m_key;

            public OneKeyEncryption(SymmetricKey key) : base(key)
            {
                m_key = key;
            }

            public override SymmetricKey GetRootKey() => m_key;
            public override SymmetricKey GetContextKey() => m_key;
            public override SymmetricKey GetRootKey(string index) => null;
            public override SymmetricKey GetKeyById(string id) => id == m_key.KeyId ? m_key : null;
        }

        private static SymmetricKey NewKey(string id)
        {
            byte[] Random(int n) { var b = new byte[n]; using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b); return b; }
            return new SymmetricKey { KeyId = id, Key = Random(32), IV = Random(16), Salt = Random(32) };
        }

        [Fact]
        public void EncryptDecrypt_RoundTrip()
        {
            using (var helper = new OneKeyEncryption(NewKey("k1")))
            {
                string cipher = helper.Encrypt("secret text", 8);

                Assert.NotEqual("secret text", cipher);
                Assert.True(Formatting.IsEncrypted(cipher));
                Assert.Equal("k1", helper.GetKeyId(Convert.FromBase64String(cipher)));
                Assert.Equal("secret text", helper.Decrypt(cipher));
            }
        }

        [Fact]
        public void Decrypt_TamperedCipher_FailsSignature()
        {
            using (var helper = new OneKeyEncryption(NewKey("k1")))
            {
                byte[] cipher = helper.Encrypt(new byte[] { 1, 2, 3, 4 });
                cipher[cipher.Length - 1] ^= 0x55;

                Assert.Throws<InvalidEncryptionSignatureException>(() => helper.Decrypt(cipher));
            }
        }

        [Fact]
        public void Decrypt_UnknownKeyId_Fails()
        {
            byte[] cipher;
            using (var writer = new OneKeyEncryption(NewKey("k1")))
                cipher = writer.Encrypt(new byte[] { 1, 2, 3, 4 });

            using (var reader = new OneKeyEncryption(NewKey("k2")))
                Assert.Throws<InvalidEncryptionKeyIdException>(() => reader.Decrypt(cipher));
        }
    }
}
