using System;

namespace Zalmevik.Dravonex.Core.Encryption
{
    /// <summary>
    /// The cipher text names a key id that the helper does not hold.
    /// </summary>
    [Serializable]
    public class InvalidEncryptionKeyIdException : Exception
    {
        public InvalidEncryptionKeyIdException(string message) : base(message) { }
    }

    /// <summary>
    /// The cipher text's signature (marker or HMAC) does not match.
    /// </summary>
    [Serializable]
    public class InvalidEncryptionSignatureException : Exception
    {
        public InvalidEncryptionSignatureException(string message) : base(message) { }
    }

    /// <summary>
    /// The cipher text carries a format version this code does not know.
    /// </summary>
    [Serializable]
    public class UnknownEncryptionVersionException : Exception
    {
        public UnknownEncryptionVersionException(string message) : base(message) { }
    }
}
