namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// Values 0 to 4 appear to follow SCEP failInfo codes, while client-defined states sit at the
    /// top of the int range so they cannot collide with those codes.
    /// </summary>
    public enum ScepClientErrorState : int
    {
        BadAlgorithm = 0,
        BadMessageCheck = 1,
        BadRequest = 2,
        BadTime = 3,
        BadCertId = 4,

        /// <summary>
        /// 0x7ffffffb, Failed to get password
        /// </summary>
        GetPasswordFailed = 0x7ffffffb,

        /// <summary>
        /// 0x7ffffffc, No password URL to retreive password
        /// </summary>
        GetPasswordNotSupported = 0x7ffffffc,

        /// <summary>
        /// 0x7ffffffd, Transport related error reported by client
        /// </summary>
        TransportError = 0x7ffffffd,

        /// <summary>
        /// 0x7ffffffe, CA/RA certificates successful downloaded / status pending receive.
        /// </summary>
        Success = 0x7ffffffe,

        /// <summary>
        /// 0x7fffffff, CsrPending, CaOnlyNoRa, Unexpected, Unknown error
        /// </summary>
        Failed = 0x7fffffff
    }
}
