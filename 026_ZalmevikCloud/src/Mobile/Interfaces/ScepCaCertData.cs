namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// Holds the raw CA certificate download together with the type that tells callers how to parse
    /// those bytes.
    /// </summary>
    public class ScepCaCertData
    {
        /// <summary>
        /// Bytes array which is joint together downloaded bytes of CA/RA/etc
        /// </summary>
        public byte[] CertCollectionBytes { get; set; }

        public ScepServerCaCertType CaCertType { get; set; }
    }
}
