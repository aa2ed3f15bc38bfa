/*
 * Byte array kept only in encrypted form. The constructors encrypt their input with a helper of
 * the type named in EncryptionHelperType, and Decrypted runs that helper on every read. Equality,
 * hashing, cloning and serialization all work on the encrypted bytes.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Zalmevik.Dravonex.Core.Encryption
{
    [Serializable]
    public sealed class SafeByteArray : IEquatable<SafeByteArray>, ICloneable, ISerializable
    {
        /// <summary>
        /// Must be set to a SymmetricEncryptionHelper subclass with a public parameterless
        /// constructor before any instance encrypts or decrypts. It is read when the Lazy below is
        /// first used.
        /// </summary>
        public static Type EncryptionHelperType { get; set; }

        public byte[] Value { get; private set; }

        public int Length
        {
            get { return Value.Length; }
        }

        public byte[] Decrypted
        {
            get { return Decrypt(); }
        }

        /// <summary>
        /// Each instance creates its own helper on first use, and the Lazy is built without thread
        /// safety.
        /// </summary>
        private Lazy<SymmetricEncryptionHelper> m_encryptor = new Lazy<SymmetricEncryptionHelper>(
            () => (SymmetricEncryptionHelper)Activator.CreateInstance(EncryptionHelperType), false);

        public SafeByteArray()
        {
            Value = new byte[0];
        }

        public SafeByteArray(byte[] arg)
        {
            Value = Encrypt(arg, false);
        }

        public SafeByteArray(byte[] arg, bool skipEncrypt)
        {
            Value = Encrypt(arg, skipEncrypt);
        }

        public SafeByteArray(SafeByteArray arg)
        {
            // Shares the other instance's array instead of copying it, so Clone returns an object
            // holding the same Value array.
            Value = arg != null ? arg.Value : new byte[0];
        }

        private SafeByteArray(SerializationInfo info, StreamingContext context)
        {
            Value = (byte[])info.GetValue("Value", typeof(byte[]));
        }

        public bool IsEmpty()
        {
            return Value.Length == 0;
        }

        public override string ToString()
        {
            // Returns the array's type name, not its contents.
            return Value.ToString();
        }

        public bool Equals(SafeByteArray s)
        {
            // Compares encrypted bytes, so two instances built from the same plaintext differ
            // unless their random 2-byte salts happen to match.
            return ReferenceEquals(Value, s.Value) || (Value != null && s.Value != null && Value.SequenceEqual(s.Value));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            if (obj == null || GetType() != obj.GetType())
                return false;

            return Equals((SafeByteArray)obj);
        }

        public override int GetHashCode()
        {
            // Hash over the encrypted bytes that matches Equals: equal sequences give equal
            // hashes.
            int hash = 17;
            foreach (byte b in Value)
                hash = unchecked(hash * 31 + b);
            return hash;
        }

        public object Clone()
        {
            return new SafeByteArray(this);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info != null)
            {
                info.AddValue("Value", Value);
            }
        }

        public static implicit operator SafeByteArray(byte[] s)
        {
            return new SafeByteArray(s);
        }

        private SymmetricEncryptionHelper Encryptor
        {
            get { return m_encryptor.Value; }
        }

        private byte[] Encrypt(byte[] arg, bool skipEncrypt)
        {
            if (skipEncrypt)
                return arg;

            // With the base helper methods, a null argument gives a null Value, because
            // Common.Encrypt returns null for null input and on any failure.
            return Encryptor.Encrypt(arg);
        }

        private byte[] Decrypt()
        {
            // An empty Value decrypts to an empty array without creating the helper.
            if (Value.Length == 0)
                return new byte[0];

            return Encryptor.Decrypt(Value);
        }
    }
}
