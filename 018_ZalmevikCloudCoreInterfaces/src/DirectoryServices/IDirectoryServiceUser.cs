using System;
using Zalmevik.Dravonex.Data;


namespace Zalmevik.Cloud.Core.Interfaces.DirectoryServices
{
    /// <summary>
    /// The user state. This is a bitset.
    /// </summary>
    [Flags]
    public enum UserState
    {
        /// <summary>
        /// The user is neither expired, disabled, nor locked.
        /// </summary>
        None = 0,

        /// <summary>
        /// The user is locked.
        /// </summary>
        Locked = 0x01,

        /// <summary>
        /// The user is disabled.
        /// </summary>
        Disabled = 0x02,

        /// <summary>
        /// The user is expired.
        /// </summary>
        Expired = 0x04
    }

    /// <summary>
    /// Password validation methods defined by the directory service for verifying a users identity before resetting or changing a password.
    /// </summary>
    public enum PasswordValidationMethod
    {
        /// <summary>
        /// There is no method defined for validating the identity of a user requesting a password change or reset.
        /// </summary>
        None,

        /// <summary>
        /// The user is prompted to construct a question in advance for which they alone should know the answer. They are required to manually enter that information in the future to validate their identity.
        /// Dynamic stateful identity information by the user will then allow for them to reset or change their password.
        /// They must enter this information before the requesting process will redirect them to the application for changing or resetting their password.
        /// </summary>
        Answer,

        /// <summary>
        /// The user is redirected away from the application specified by CGI arguments where they have the option to change or reset their password. The directory service knows a priori
        /// if and how the user should go about validating their identity and changing their password, so the process that redirects to any applications with this process is expected to be
        /// performing a pre-authenticated action, knowing the user is validated. Otherwise, each application redirection would be required to support any and all validation methods. For this
        /// reason, pre-validation is abstracted by the directory service. This allows for greater flexibility and expansion over time.
        /// </summary>
        Redirect
    }

    /// <summary>
    /// StatusCode enumerates all the failures which can happen on PasswordChange request.
    /// </summary>
    public enum PasswordChangeErrorCode : uint
    {
        /// <summary>
        /// Successful
        /// </summary>
        OK = 0,

        /// <summary>
        /// New password same as old
        /// </summary>
        NewSameAsOld = 1,

        /// <summary>
        /// New password same as one of the past N passwords
        /// </summary>
        SameAsOneofLastN = 2,

        /// <summary>
        /// Local Admin changing password not allowed
        /// </summary>
        NotAllowed = 3,

        /// <summary>
        /// Invalid Admin account, password can't be changed.
        /// </summary>
        AdminLogonError = 4,

        /// <summary>
        /// Account not managed by AD
        /// </summary>
        NotEnabled = 5,

        /// <summary>
        /// can not find the user in registry
        /// </summary>
        NoSuchUser = 6,

        /// <summary>
        /// The directory service this user comes from is not available to perform the change
        /// </summary>
        NoAvaliableService = 7,

        /// <summary>
        /// Password Valid, but must be changed at next logon
        /// </summary>
        ValidPasswordMustChange = 1907,

        /// <summary>
        /// Wrong Password
        /// </summary>
        OldPasswordWrong = 1326,

        /// <summary>
        /// Access to DC is denied
        /// </summary>
        AccessDenied = 0x80070005,

        /// <summary>
        /// Password does not meet complexity criteria
        /// </summary>
        NewPasswordNotComplex = 0x800708C5,

        /// <summary>
        /// Password has expired
        /// </summary>
        PasswordExpired = 1330,

        /// <summary>
        /// Other errors
        /// </summary>
        OtherError = 40
    }

    /// <summary>
    /// IDirectoryServiceUser defines an interface for a user in the directory service so that it can store the information about the user required
    /// by Convoy.
    /// </summary>
    public interface IDirectoryServiceUser : IDirectoryServiceEntity
    {
        /// <summary>
        /// The email address for the user.
        /// </summary>
        string EmailAddress { get; }

        /// <summary>
        /// The corporate phone number
        /// </summary>
        string OfficeNumber { get; }

        /// <summary>
        /// The mobile number
        /// </summary>
        string MobileNumber { get; }

        /// <summary>
        /// The home phone number
        /// </summary>
        string HomeNumber { get; }

        /// <summary>
        /// First name
        /// </summary>
        string FirstName { get; }

        /// <summary>
        /// Last name
        /// </summary>
        string LastName { get; }

        /// <summary>
        /// Gets the preferred culture of the user.
        /// </summary>
        string PreferredCulture { get; }

        /// <summary>
        /// Provides the last password change date for the user.
        /// </summary>
        DateTime LastPasswordChangeDate { get; }

        /// <summary>
        /// Provides the current state as presented by Active Directory or the equivalent this implementation represents.
        /// </summary>
        UserState CurrentState { get; }

        /// <summary>
        /// Gets a value indicating whether the user is enabled or disabled.
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Gets a value indicating if the user is locked.
        /// </summary>
        bool Locked { get; }

        /// <summary>
        /// Gets a value indicating if the user has expired.
        /// </summary>
        bool Expired { get; }

        /// <summary>
        /// Indicates whether this user was authenticated by the provider.
        /// </summary>
        /// <param name="password">The password to match against the user.</param>
        /// <returns>Returns true if the authentication was successful.</returns>
        bool Authenticate(string password);

        /// <summary>
        /// A method to allow for a quick management policy evaluation for a user server-side. The method will return with a state detailing why the user would not be authenticated. This
        /// is used on the server-side when optimizing an authentication process by scanning for users that failed these checks, e.g., were expired, locked, or disabled.
        /// </summary>
        /// <param name="userState">A pass-by-reference variable representing the current state of the user in the form of flags.</param>
        /// <returns>A result of true indicates that the user is OK to proceed to authentication. Otherwise, a result of false indicates the user is not okay to proceed with authentication.</returns>
        bool QuickValidate(out UserState userState);

        /// <summary>
        /// Indicates that the user can be authenticated against a directory service if an exception is not thrown, otherwise it throws an exception subclass of ZalmevikException.
        /// </summary>
        bool QuickValidate();

        /// <summary>
        /// Gets or sets a value indicating whether the user is in the everybody role.
        /// </summary>
        bool InEverybodyRole { get; set; }

        /// <summary>
        /// Gets a value indicating whether the user can edit user attributes.
        /// </summary>
        bool CanEditUserAttributes { get; }

        /// <summary>
        /// Gets a value indicating if the user has a picture or not.
        /// </summary>
        bool HasPicture { get; }

        /// <summary>
        /// Provides the calculation of the password expiration date. This is computed locally, not by the directory service
        /// but by the local agent querying information from the directory service. The reason for this is so that caching policies
        /// can be utilized to optimize LDAP queries and supplement equivalent behavior on GC and RODC (read only domain controllers).
        /// </summary>
        DateTime PasswordExpDate { get; }

        /// <summary>
        /// Provides access to a data entity containing the directory service tree for this user separated into groups containing users,
        /// and groups not containing users.
        /// </summary>
        DataEntity UserHierarchy { get; }

        /// <summary>
        /// Provides the password validation method specified for the directory service by which this user was queried.
        /// </summary>
        PasswordValidationMethod PasswordValidationMethod { get; }

        /// <summary>
        /// Changes the user's password to the one specified, provided the user's original password was correct.
        /// </summary>
        /// <param name="oldPass">The old password for authentication.</param>
        /// <param name="newPass">The new password to set.</param>
        /// <returns>Returns true if the password was properly set.</returns>
        PasswordChangeErrorCode ChangePassword(string oldPass, string newPass);

        /// <summary>
        /// Resets a user's password.
        /// </summary>
        /// <param name="newpass">The new password.</param>
        /// <returns>Returns true if the password was properly set.</returns>
        PasswordChangeErrorCode ResetPassword(string newpass);

        /// <summary>
        /// Request for unlocking a screen-locked account. This is a privileged operation, and the caller must take
        /// care in calling this method. The admin is stripped from the results if possible.
        /// </summary>
        /// <returns>true if unlocked. false if failed.</returns>
        bool UnlockAccount();

        /// <summary>
        /// Provides software specified requirements specifying interview resources needed to validate password authentication.
        /// </summary>
        /// <param name="requestEntity">An entity containing arguments and any already known information about the request for password validation.</param>
        /// <returns>Returns an entity containing the validation methodology and method with attributes containing the validation information if any.</returns>
        DataEntity GetPasswordValidationInfo(DataEntity requestEntity);

        /// <summary>
        /// Gets the specified attribute, or null if not found.
        /// </summary>
        string GetScriptingAttribute(string attributeName);
    }
}
