namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// Tells how CertCollectionBytes is formatted: a single X.509 certificate or CMS SignedData.
    /// </summary>
    public enum ScepServerCaCertType
    {
        /// <summary>
        /// Undefined CA/RA certificate type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Download CA certificate only. CA cert is X.509 format in reply content.
        /// </summary>
        CaOnly = 1,

        /// <summary>
        /// Download CA/RA certificates. CA/RA certificates is CMS SignedData format in reply content.
        /// </summary>
        CaAndRa = 2
    }
}
