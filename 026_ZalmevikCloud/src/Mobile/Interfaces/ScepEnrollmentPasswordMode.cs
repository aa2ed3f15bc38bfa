namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// SCEP server challenge password mode, which tells whether certificate
    /// enrollment requires a challenge password and if a new password needs to
    /// be requested for each and every enrollment.
    /// </summary>
    public enum ScepEnrollmentPasswordMode
    {
        /// <summary>
        /// No password required.
        /// </summary>
        NoPassword = 1,

        /// <summary>
        /// All enrollment shares same password.
        /// </summary>
        SameForAllEnrollments = 2,

        /// <summary>
        /// A new password is required for each enrollment.
        /// </summary>
        NewForEachEnrollment = 3,

        /// <summary>
        /// Not specified.
        /// </summary>
        Unknown = 0,
    }
}
