namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Signature methods
    /// </summary>
    public enum SignatureTypes
    {
        /// <summary>
        /// Unknown signature method
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// HMAC-SHA1
        /// </summary>
        HmacSha1 = 1,
        /// <summary>
        /// Plain text
        /// </summary>
        Plaintext = 2,
        /// <summary>
        /// RSA-SHA1
        /// </summary>
        RsaSha1 = 3,
    }
}
