namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// One-time-password token kinds: time-based or counter-based. The explicit numbers keep stored
    /// values stable.
    /// </summary>
    public enum OathType
    {
        /// <summary>
        /// Totp OATH token
        /// </summary>
        Totp = 0,

        /// <summary>
        /// Hotp OATH token
        /// </summary>
        Hotp = 1,
    }
}
