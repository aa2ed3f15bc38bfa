namespace Zalmevik.Cloud.Core.Interfaces.DirectoryServices
{
    /// <summary>
    /// The self service unlock result fields.
    /// </summary>
    public enum SelfServiceUnlockResultFields
    {
        /// <summary>
        /// A boolean indicating <c>true</c> if the account was unlocked, otherwise <c>false</c>.
        /// </summary>
        Success,

        /// <summary>
        /// The error code in the event of a problem unlocking the account. Based on the <see cref="UnlockAcocuntErrorCode"/> enumeration.
        /// </summary>
        ErrorCode,

        /// <summary>
        /// The error message describing the nature of the problem unlocking the account.
        /// </summary>
        ErrorMessage,

        /// <summary>
        /// The java exception string in the event a java exception needed to be thrown to notify the caller of a failure to unlock the account.
        /// </summary>
        Exception
    }

    /// <summary>
    /// The unlock error code returned from the ZAuth script.
    /// </summary>
    public enum UnlockAcocuntErrorCode : uint
    {
        /// <summary>
        /// An unknown error was given by ZAuth
        /// </summary>
        Unknown,
        
        /// <summary>
        /// A failure not due to an authorization error.
        /// </summary>
        OtherFailure,

        /// <summary>
        /// The account has insufficient rights to unlock a web account.
        /// </summary>
        Unauthorized,

        /// <summary>
        /// The account provided doesn't exist.
        /// </summary>
        NoSuchUser,

        /// <summary>
        /// The Administrative account provided doesn't exist.
        /// </summary>
        NoSuchAdmin,

        /// <summary>
        /// The Administrative account password provided is wrong.
        /// </summary>
        InvalidAdminPassword
    }
}
