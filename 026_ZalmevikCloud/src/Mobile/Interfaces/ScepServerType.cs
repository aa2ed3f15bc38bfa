namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// Describes the type of SCEP server. This is used to
    /// apply specific workarounds for server-specific deviation
    /// from SCEP specifications.
    /// </summary>
    public enum ScepServerType
    {
        /// <summary>
        /// Unknown server type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Generic third-party server type.
        /// </summary>
        Generic = 1,

        /// <summary>
        /// Microsoft server side extension.
        /// </summary>
        Ndes = 2,
    }
}
