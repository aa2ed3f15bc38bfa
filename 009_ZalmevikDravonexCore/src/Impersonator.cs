using System;
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;
using Zalmevik.Dravonex.Core.WindowsApi;

namespace Zalmevik.Dravonex.Core {
    /// <summary>
    /// Allows impersonation of other users using credentials or a passed in token
    /// </summary>
    public class Impersonator {
        /// <summary>
        /// Authenticates a user and performs the provided action.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="domainName">The domain name.</param>
        /// <param name="password">The password.</param>
        /// <param name="loadUsersProfile">if set to <c>true</c>, the user's profile is loaded.</param>
        /// <param name="func">The func.</param>
        /// <exception cref="Zalmevik.Cfw2.Core.WindowsApi.Interop.Win32Exception">
        ///   <para>If the LogonUser call fails, a Win32Exception will be thrown, which can be used to get the native error code and call the CanBeRetried function to identify errors that can be retried.</para>
        ///   <para>If the LoadUserProfile call fails a Win32Exception will be thrown, which can be used to get the native error code and call the CanBeRetried function to identify errors that can be retried if the failure was due to the service being down.</para>
        /// </exception>
        /// <exception cref="System.Security.SecurityException">If the user could not be authenticated, a <see cref="SecurityException"/> is thrown.</exception>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static void PerformInteractiveAction(string userName, string domainName, string password, bool loadUsersProfile, Action func) {
            // The token is disposed when this block exits, after impersonation has been reverted,
            // also when func throws.
            using (var token = Interop.LogonUserInteractive(userName, domainName, password)) {
                PerformAction(token, loadUsersProfile, func);
            }
        }

        /// <summary>
        /// Authenticates a user and performs the provided function.
        /// </summary>
        /// <typeparam name="T">Type of return value</typeparam>
        /// <param name="userName">The user name.</param>
        /// <param name="domainName">The domain name.</param>
        /// <param name="password">The password.</param>
        /// <param name="loadUsersProfile">if set to <c>true</c>, the user's profile is loaded.</param>
        /// <param name="func">The func.</param>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static T PerformInteractiveAction<T>(string userName, string domainName, string password, bool loadUsersProfile, Func<T> func) {
            T retVal = default(T);
            // The closure carries the result out. If func throws, the exception propagates and no
            // value is returned.
            PerformInteractiveAction(userName, domainName, password, loadUsersProfile, () => { retVal = func(); });
            return retVal;
        }

        /// <summary>
        /// Authenticates a user and performs the provided action for network use.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="domainName">The domain name.</param>
        /// <param name="password">The password.</param>
        /// <param name="loadUsersProfile">if set to <c>true</c>, the user's profile is loaded.</param>
        /// <param name="func">The func.</param>
        /// <exception cref="Zalmevik.Cfw2.Core.WindowsApi.Interop.Win32Exception">
        ///   <para>If the LogonUser call fails, a Win32Exception will be thrown, which can be used to get the native error code and call the CanBeRetried function to identify errors that can be retried.</para>
        ///   <para>If the LoadUserProfile call fails a Win32Exception will be thrown, which can be used to get the native error code and call the CanBeRetried function to identify errors that can be retried if the failure was due to the service being down.</para>
        /// </exception>
        /// <exception cref="System.Security.SecurityException">If the user could not be authenticated, a <see cref="SecurityException"/> is thrown.</exception>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static void PerformNetworkAction(string userName, string domainName, string password, bool loadUsersProfile, Action func) {
            // Same flow as PerformInteractiveAction, differing only in the Interop logon call that
            // produces the token.
            using (var token = Interop.LogonUserWithCleartext(userName, domainName, password)) {
                PerformAction(token, loadUsersProfile, func);
            }
        }

        /// <summary>
        /// Authenticates a user and performs the provided function for network use.
        /// </summary>
        /// <typeparam name="T">Type of return value</typeparam>
        /// <param name="userName">The user name.</param>
        /// <param name="domainName">The domain name.</param>
        /// <param name="password">The password.</param>
        /// <param name="loadUsersProfile">if set to <c>true</c>, the user's profile is loaded.</param>
        /// <param name="func">The func.</param>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static T PerformNetworkAction<T>(string userName, string domainName, string password, bool loadUsersProfile, Func<T> func) {
            T retVal = default(T);
            // Same closure pattern as PerformInteractiveAction<T>; an exception from func
            // propagates unchanged.
            PerformNetworkAction(userName, domainName, password, loadUsersProfile, () => { retVal = func(); });
            return retVal;
        }

        /// <summary>
        /// Authenticates a user and performs the provided action for network use.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="domainName">The domain name.</param>
        /// <param name="password">The password.</param>
        /// <param name="loadUsersProfile">if set to <c>true</c>, the user's profile is loaded.</param>
        /// <param name="func">The func.</param>
        /// <exception cref="Zalmevik.Cfw2.Core.WindowsApi.Interop.Win32Exception">
        ///   <para>If the LogonUser call fails, a Win32Exception will be thrown, which can be used to get the native error code and call the CanBeRetried function to identify errors that can be retried.</para>
        ///   <para>If the LoadUserProfile call fails a Win32Exception will be thrown, which can be used to get the native error code and call the CanBeRetried function to identify errors that can be retried if the failure was due to the service being down.</para>
        /// </exception>
        /// <exception cref="System.Security.SecurityException">If the user could not be authenticated, a <see cref="SecurityException"/> is thrown.</exception>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static void PerformNetworkActionNewCredentials(string userName, string domainName, string password, bool loadUsersProfile, Action func) {
            // Same as PerformNetworkAction except for the Interop logon call. The token is closed
            // once func returns or throws.
            using (Interop.SafeTokenHandle token = Interop.LogonUserNewCredentials(userName, domainName, password)) {
                PerformAction(token, loadUsersProfile, func);
            }
        }

        /// <summary>
        /// Authenticates a user and performs the provided function for network use.
        /// </summary>
        /// <typeparam name="T">Type of return value</typeparam>
        /// <param name="userName">The user name.</param>
        /// <param name="domainName">The domain name.</param>
        /// <param name="password">The password.</param>
        /// <param name="loadUsersProfile">if set to <c>true</c>, the user's profile is loaded.</param>
        /// <param name="func">The func.</param>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static T PerformNetworkActionNewCredentials<T>(string userName, string domainName, string password, bool loadUsersProfile, Func<T> func) {
            T retVal = default(T);
            PerformNetworkActionNewCredentials(userName, domainName, password, loadUsersProfile, () => { retVal = func(); });
            return retVal;
        }

        /// <summary>
        /// Performs the action using the account information provided via a token.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="loadUsersProfile">
        /// If set to <c>true</c>, for interactive tokens, we will also load the user's profile.
        /// Treated as a no-op if not an interactive token.
        /// </param>
        /// <param name="func">The func.</param>
        /// <exception cref="Zalmevik.Cfw2.Core.WindowsApi.Interop.Win32Exception">
        ///   <para>If the LoadUserProfile call fails a Win32Exception will be thrown, which can be used to get the native error code and call the CanBeRetried function to identify errors that can be retried if the failure was due to the service being down.</para>
        /// </exception>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static void PerformAction(Interop.SafeTokenHandle token, bool loadUsersProfile, Action func) {
            // A using statement accepts a null resource and skips disposing it, so nothing is
            // loaded or unloaded when loadUsersProfile is false. Because the blocks nest, the
            // profile is loaded before impersonation starts and released only after impersonation
            // has been reverted.
            using (loadUsersProfile ? Interop.LoadUserProfile(token) : null) {
                // DangerousGetHandle adds no reference, so the token must stay open until this
                // block ends. This method never disposes the token; the caller keeps ownership.
                // Disposing the returned context reverts the thread to its previous identity, also
                // when func throws.
                using (WindowsIdentity.Impersonate(token.DangerousGetHandle())) {
                    func();
                }
            }
        }

        /// <summary>
        /// Performs the action under the properties of the account named.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="loadUsersProfile">
        /// If set to <c>true</c>, for interactive tokens, we will also load the user's profile.
        /// Treated as a no-op if not an interactive token.
        /// </param>
        /// <param name="func">The func.</param>
        /// <exception cref="Zalmevik.Cfw2.Core.WindowsApi.Interop.Win32Exception">
        ///   <para>If the LoadUserProfile call fails a Win32Exception will be thrown, which can be used to get the native error code and call the CanBeRetried function to identify errors that can be retried if the failure was due to the service being down.</para>
        /// </exception>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static void PerformAction(string userName, bool loadUsersProfile, Action func) {
            // The string is taken as a user principal name, and no password is supplied for it.
            WindowsIdentity identity = new WindowsIdentity(userName);
            // Same nesting as the token overload: the profile is loaded first and released after
            // impersonation is reverted.
            using(loadUsersProfile ? Interop.LoadUserProfile(identity.Token) : null) {
                using (identity.Impersonate())
                {
                    func();
                }
            }
        }
    }
}
