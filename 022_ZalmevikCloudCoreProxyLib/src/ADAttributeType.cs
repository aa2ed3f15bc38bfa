namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Value type of an AD attribute.
    /// </summary>
    public enum ADAttributeType
    {
        /// <summary>
        /// Zero is Unknown, so a default value means no type was set.
        /// </summary>
        Unknown     = 0,
        String      = 1,
        Bool        = 2,
        DateTime    = 3,
        ByteArray   = 4
    }
}
