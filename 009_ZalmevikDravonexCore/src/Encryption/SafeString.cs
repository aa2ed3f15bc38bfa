/*
 * String kept in encrypted Base64 form, produced by a helper of the type named in
 * EncryptionHelperType, with Decrypted returning the plaintext. Input that already has the
 * encrypted prefix is stored as it is unless encryption is forced, so encrypted values pass
 * through without being encrypted twice. Implicit conversions work in both directions, but
 * converting to string yields the ciphertext, not the plaintext.
 */
using System;
using System.Runtime.Serialization;

namespace Zalmevik.Dravonex.Core.Encryption
{
    [Serializable]
    public sealed class SafeString : IEquatable<SafeString>, ICloneable, ISerializable
    {
        /// <summary>
        /// Must name a SymmetricEncryptionHelper subclass with a public parameterless constructor
        /// before the first encrypt or decrypt.
        /// </summary>
        public static Type EncryptionHelperType { get; set; }

        public string Value { get; private set; }

        public int Length
        {
            get { return Value.Length; }
        }

        public string Decrypted
        {
            get { return Decrypt(); }
        }

        /// <summary>
        /// One helper per instance, created without thread safety on first use.
        /// </summary>
        private Lazy<SymmetricEncryptionHelper> m_encryptor = new Lazy<SymmetricEncryptionHelper>(
            () => (SymmetricEncryptionHelper)Activator.CreateInstance(EncryptionHelperType), false);

        public SafeString()
        {
            Value = string.Empty;
        }

        public SafeString(string arg)
        {
            Value = Encrypt(arg, false);
        }

        public SafeString(string arg, bool forceEncrypt)
        {
            Value = Encrypt(arg, forceEncrypt);
        }

        /// <summary>
        /// Joins the characters into one string before encrypting.
        /// </summary>
        public SafeString(char[] args)
        {
            Value = Encrypt(string.Join("", args), false);
        }

        /// <summary>
        /// Joins all parts with no separator before encrypting.
        /// </summary>
        public SafeString(params string[] args)
        {
            Value = Encrypt(string.Join("", args), false);
        }

        public SafeString(SafeString arg)
        {
            // Copies the ciphertext as it is, with no re-encryption.
            Value = arg != null ? arg.Value : string.Empty;
        }

        private SafeString(SerializationInfo info, StreamingContext context)
        {
            // A null info gives an empty value; otherwise the stored string is taken as the
            // ciphertext.
            Value = info != null ? info.GetString("Value") : string.Empty;
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Value);
        }

        public char[] ToCharArray()
        {
            return Value.ToCharArray();
        }

        public override string ToString()
        {
            return Value;
        }

        public bool Equals(SafeString s)
        {
            // Compares ciphertext, so two instances made from the same plaintext are unequal
            // unless one was copied from the other or their random salts match.
            return Value == s.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            if (obj == null || GetType() != obj.GetType())
                return false;

            return Equals((SafeString)obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public object Clone()
        {
            return new SafeString(this);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info != null)
            {
                info.AddValue("Value", Value);
            }
        }

        /// <summary>
        /// Yields the encrypted text; Decrypted gives the plaintext.
        /// </summary>
        public static implicit operator string(SafeString s)
        {
            if (s == null)
                return null;

            return s.Value;
        }

        /// <summary>
        /// Encrypts unless s already has the encrypted prefix.
        /// </summary>
        public static implicit operator SafeString(string s)
        {
            return new SafeString(s);
        }

        private SymmetricEncryptionHelper Encryptor
        {
            get { return m_encryptor.Value; }
        }

        private string Encrypt(string arg, bool forceEncrypt)
        {
            // Null and empty both become empty without encryption.
            if (string.IsNullOrEmpty(arg))
                return string.Empty;

            // Text that passes Formatting.IsEncrypted is stored unchanged unless forceEncrypt is
            // true.
            if (!forceEncrypt && Formatting.IsEncrypted(arg))
                return arg;

            return Encryptor.Encrypt(arg);
        }

        private string Decrypt()
        {
            // An empty value decrypts to empty without creating the helper.
            if (string.IsNullOrEmpty(Value))
                return string.Empty;

            return Encryptor.Decrypt(Value);
        }
    }
}
