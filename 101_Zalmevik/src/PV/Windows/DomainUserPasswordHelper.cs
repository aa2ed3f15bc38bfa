/*
 * Changes, resets, validates and reads attributes of Active Directory domain accounts by two
 * routes: AccountManagement principal contexts, and raw LDAP connections obtained from LDAPHelper.
 * The LDAP change and set entry points hand a worker to PasswordChanger.Start. The worker reads
 * RootDSE and the user DN, calls StartPasswordChange just before writing, and reports its outcome
 * through SetPasswordChangeResult. Its catch block uses the changer's Done and InProgress state to
 * tell three cases apart: an exception after a result was recorded, one raised once the change had
 * begun, and a failure before anything was written. Principal-based methods share
 * GetPrincipalContext, FindUserPrincipal and the configurable options from GetContextOptions.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Net;
using log4net;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Core.WindowsApi;
using Zalmevik.Dravonex.Data;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using LogManager = log4net.LogManager;
using Zalmevik.Server;
using Zalmevik.Server.Common;
using Zalmevik.Server.Interface;
using Zalmevik.Dravonex.Helpers.Log4net;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods;
using System.Security.Authentication;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.PV.Windows
{
    static class DomainUserPasswordHelper
    {
        /// <summary>
        /// Status reported when GetRootDSE returns null. unchecked is what allows this constant to
        /// be cast to the enum.
        /// </summary>
        private const NtStatus LdapRootDseStatus = unchecked((NtStatus)0x8FFFFFFF);

        /// <summary>
        /// Changes a password via AccountManagement, binding to the domain as the account itself
        /// with its current password. A missing principal gives a logon-failure result. A
        /// PasswordException gives a validation-required result. A COMException becomes an NtStatus
        /// when HResultToWin32 can convert it and is rethrown otherwise. Any other exception,
        /// including one from building the context, propagates to the caller.
        /// </summary>
        internal static SetPasswordResult ChangeDomainUserPassword(string domain, string user, string currentPassword, string newPassword)
        {
            // Declared outside the try so the finally block can dispose whatever was created
            // before a failure.
            PrincipalContext ctx = null;
            UserPrincipal userPrincipal = null;
            try
            {
                ctx = GetPrincipalContext(domain, user, currentPassword);
                userPrincipal = FindUserPrincipal(ctx, domain, user);
                s_logger.DebugFormat("Changing password for domain {0} account {1} using {2}", domain, user, ctx.ConnectedServer);
                // A principal that cannot be found is reported as a logon failure rather than a
                // separate not-found status.
                if (userPrincipal == null)
                {
                    return new SetPasswordResult(Zalmevik.Dravonex.Core.WindowsApi.WindowsStatus.Create(Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus.NtStatusLogonFailure));
                }
                userPrincipal.ChangePassword(currentPassword, newPassword);
                return new SetPasswordResult(Zalmevik.Dravonex.Core.WindowsApi.WindowsStatus.Create(SafeNativeMethods.NtStatus.Success));
            }
            catch (PasswordException pwException)
            {
                s_logger.DebugFormat("Failed changing password for domain: {0}, account: {1}, Exception:{2}", domain, user, pwException);
                // The PasswordException is wrapped and returned as the result instead of being
                // mapped to a status.
                return new SetPasswordResult(new PasswordValidationRequiredException(string.Format("Failed to change password of {0} in domain {1}",user,domain),pwException));
            }
            catch (System.Runtime.InteropServices.COMException com)
            {
                NtStatus stat;
                if (CommonHelper.HResultToWin32(com, out stat))
                {
                    s_logger.DebugFormat("Failed changing password for domain: {0}, account: {1}, Result: {2}, Exception:{3}", domain, user, stat, com);
                    return new SetPasswordResult(stat);
                }

                // A bare throw rethrows the COMException with its original stack trace.
                throw;
            }
            finally
            {
                // Each disposal has its own try, so an error from the principal does not stop the
                // context being disposed. Neither error replaces the result or exception already
                // leaving the method.
                try
                {
                    userPrincipal?.Dispose();
                }
                catch (Exception ex)
                {
                    s_logger.DebugFormat("Dispose principal error, ignoring: {0}",ex);
                }
                try
                {
                    ctx?.Dispose();
                }
                catch (Exception ex)
                {
                    s_logger.DebugFormat("Dispose context error, ignoring: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Worker run by PasswordChanger.Start for an LDAP change. It binds as runAsUser, which may
        /// be a different account from username, resolves the account's DN under the RootDSE value,
        /// and writes the new password together with the current one. Exceptions are caught and
        /// turned into a SetPasswordChangeResult call, or only logged when a result is already
        /// recorded.
        /// </summary>
        private static void DoLdapPasswordChange(PasswordChanger changer, string domain, string runAsUser, string runsAsPassword, string username, string currentPassword, string newPassword)
        {
            // The same domain names both the bind credential and the connection target.
            var ldapCredential = new System.Net.NetworkCredential(runAsUser, runsAsPassword, domain);
            try
            {
                using (LdapConnection connection = LDAPHelper.GetLdapConnection(domain, ldapCredential))
                {
                    s_logger.DebugFormat("Setup LDAP connection as user {0} for account {1}", runAsUser, username);
                    string rootDseString = LDAPHelper.GetRootDSE(connection);
                    // Nothing about the account is known yet, so this is reported with the file's
                    // own RootDSE status rather than a logon failure.
                    if (rootDseString == null)
                    {
                        // Failed to get RootDSE String - system error.
                        changer.SetPasswordChangeResult(new SetPasswordResult(LdapRootDseStatus));
                        return;
                    }

                    // Find the userDN entry
                    string userDN = LDAPHelper.GetUserDN(connection, domain, username, rootDseString);
                    s_logger.DebugFormat("Changing password for domain {0} account {1} using {2}", domain, username, rootDseString);
                    // A missing DN is reported as a logon failure, the same status the
                    // AccountManagement path gives for a missing principal.
                    if (userDN == null)
                    {
                        changer.SetPasswordChangeResult(new SetPasswordResult(NtStatus.NtStatusLogonFailure));
                        return;
                    }

                    // StartPasswordChange is the last gate before anything is written. A refusal
                    // is reported as password-change-required, and the server is not touched.
                    if (!changer.StartPasswordChange())
                    {
                        changer.SetPasswordChangeResult(new SetPasswordResult(NtStatus.NtStatusPasswordChangeRequired));
                        return;
                    }

                    LDAPHelper.ChangePassword(connection, userDN, currentPassword, newPassword);

                    s_logger.DebugFormat("Password change successful for domain {0} account {1} using {2}", domain, username, rootDseString);
                    // Success is recorded only after ChangePassword returns without throwing.
                    changer.SetPasswordChangeResult(new SetPasswordResult(Zalmevik.Dravonex.Core.WindowsApi.WindowsStatus.Create(SafeNativeMethods.NtStatus.Success)));
                    return;
                }
            }
            catch (Exception e)
            {
                // The order of checks matters. Done comes first because a result is already
                // recorded and is left as it is. InProgress comes next because the write may have
                // reached the server. Only after that come the mappings for failures before the
                // write.
                if (changer.Done)
                {
                    if (changer.Success)
                    {
                        // The exception is only logged; the recorded success stands.
                        s_logger.DebugFormat("Password was changed successfully even though exception was thrown {0} ", e);
                    }
                    else
                    {
                        s_logger.DebugFormat("Password failed: {0} ", e);
                    }
                    return;
                }

                if (changer.InProgress)
                {
                    // A constraint violation is the one in-progress error treated as definite, and
                    // it is mapped to a password-restriction status.
                    if (e is DirectoryOperationException)
                    {
                        var exception = (DirectoryOperationException)e;
                        s_logger.DebugFormat("Failed changing password for user. Domain: {0}, User: {1}, Exception: {2}, ResultCode: {3}, ErrorMessage: {4}", domain, username, exception, exception.Response.ResultCode, exception.Response.ErrorMessage);
                        if (exception.Response.ResultCode == ResultCode.ConstraintViolation)
                        {
                            changer.SetPasswordChangeResult(new SetPasswordResult(WindowsStatus.Create(SafeNativeMethods.NtStatus.NtStatusPasswordRestriction)));
                            return;
                        }
                    }
                    s_logger.DebugFormat("Exception occurs while password is changing: {0}", e);
                    // Any other exception once the change had begun is reported as needing
                    // validation, because whether the password changed is unknown.
                    changer.SetPasswordChangeResult(new SetPasswordResult(new PasswordValidationRequiredException("Need validation", e)));
                    return;
                }
                // Before the write began, LDAP error codes are mapped: 49 to logon failure, 81 to
                // no logon servers, and any other code to a plain LDAP result. Each result keeps
                // the original exception.
                if (e is LdapException)
                {
                    s_logger.DebugFormat("Failed changing password for user. Domain: {0}, account: {1}, Exception:{2}", domain, username, e);
                    switch (((LdapException)e).ErrorCode)
                    {
                        case 49:
                            changer.SetPasswordChangeResult(new SetPasswordResult(SafeNativeMethods.NtStatus.NtStatusLogonFailure, new LDAPException(e)));
                            break;
                        case 81:
                            changer.SetPasswordChangeResult(new SetPasswordResult(SafeNativeMethods.NtStatus.NtStatusNoLogonServers, new LDAPException(e)));
                            break;
                        default:
                            changer.SetPasswordChangeResult(new SetPasswordResult(new LDAPException(e)));
                            break;
                    }
                    return;
                }
                else
                {
                    NtStatus stat;
                    // A COMException whose HRESULT HResultToWin32 can convert becomes that
                    // NtStatus; everything else falls through to the generic result below.
                    if (e is System.Runtime.InteropServices.COMException && CommonHelper.HResultToWin32(e, out stat))
                    {
                        s_logger.DebugFormat("Failed changing password for domain: {0}, account: {1}, Exception:{2}", domain, username, e);
                        changer.SetPasswordChangeResult(new SetPasswordResult(stat));
                        return;
                    }
                }

                s_logger.DebugFormat("Exception occured while changing password for domain: {0}, account: {1}, Exception:{2}", domain, username, e);
                // Fallback for anything unmapped: the exception itself becomes the result.
                changer.SetPasswordChangeResult(new SetPasswordResult(e));
            }
        }

        /// <summary>
        /// Administrator counterpart of DoLdapPasswordChange. It binds with the admin credential,
        /// connects to and searches userDomain, and sets the password without needing the current
        /// one. Error handling follows the change worker, with one addition:
        /// InsufficientAccessRights during the write becomes AccessDenied.
        /// </summary>
        private static void DoLdapPasswordSet(PasswordChanger changer, string adminDomain, string adminUserName, string adminUserPassword, string userDomain, string username, string newPassword)
        {
            // The credential carries adminDomain while the connection targets userDomain, so the
            // two domains may differ.
            var ldapCredential = new System.Net.NetworkCredential(adminUserName, adminUserPassword, adminDomain);
            try
            {
                using (LdapConnection connection = LDAPHelper.GetLdapConnection(userDomain, ldapCredential))
                {
                    s_logger.DebugFormat("Setup LDAP connection as user {0} for account {1}", adminUserName, username);
                    string rootDseString = LDAPHelper.GetRootDSE(connection);
                    if (rootDseString == null)
                    {
                        // Failed to get RootDSE String - system error.
                        changer.SetPasswordChangeResult(new SetPasswordResult(LdapRootDseStatus));
                        return;
                    }

                    // Find the userDN entry
                    string userDN = LDAPHelper.GetUserDN(connection, userDomain, username, rootDseString);
                    s_logger.DebugFormat("Setting password for domain {0} account {1} using {2}", userDomain, username, rootDseString);
                    if (userDN == null)
                    {
                        changer.SetPasswordChangeResult(new SetPasswordResult(NtStatus.NtStatusLogonFailure));
                        return;
                    }

                    // Same gate as in the change worker: a refusal writes nothing.
                    if (!changer.StartPasswordChange())
                    {
                        changer.SetPasswordChangeResult(new SetPasswordResult(NtStatus.NtStatusPasswordChangeRequired));
                        return;
                    }

                    LDAPHelper.SetPassword(connection, userDN, newPassword);    

                    s_logger.DebugFormat("Password set successful for domain {0} account {1} using {2}", userDomain, username, rootDseString);
                    changer.SetPasswordChangeResult(new SetPasswordResult(Zalmevik.Dravonex.Core.WindowsApi.WindowsStatus.Create(SafeNativeMethods.NtStatus.Success)));
                    return;
                }
            }
            catch (Exception e)
            {
                // Same Done / InProgress / pre-write ordering as the change worker.
                if (changer.Done)
                {
                    if (changer.Success)
                    {
                        s_logger.DebugFormat("Password was set successfully even though exception was thrown {0} ", e);
                    }
                    else
                    {
                        s_logger.DebugFormat("Password set failed: {0} ", e);
                    }
                    return;
                }

                if (changer.InProgress)
                {
                    if (e is DirectoryOperationException)
                    {
                        var exception = (DirectoryOperationException)e;
                        s_logger.DebugFormat("Failed setting password for user. Domain: {0}, User: {1}, Exception: {2}, ResultCode: {3}, ErrorMessage: {4}", userDomain, username, exception, exception.Response.ResultCode, exception.Response.ErrorMessage);
                        if (exception.Response.ResultCode == ResultCode.ConstraintViolation)
                        {
                            changer.SetPasswordChangeResult(new SetPasswordResult(WindowsStatus.Create(SafeNativeMethods.NtStatus.NtStatusPasswordRestriction)));
                            return;
                        }
                        // Only the set worker maps insufficient access rights; here it becomes
                        // AccessDenied instead of a validation request.
                        if (exception.Response.ResultCode == ResultCode.InsufficientAccessRights)
                        {
                            changer.SetPasswordChangeResult(new SetPasswordResult(WindowsStatus.Create(SafeNativeMethods.NtStatus.AccessDenied)));
                            return;
                        }
                    }
                    s_logger.DebugFormat("Exception occurs while password is being set: {0}", e);
                    // Other mid-write exceptions leave the outcome unknown, so validation is
                    // requested.
                    changer.SetPasswordChangeResult(new SetPasswordResult(new PasswordValidationRequiredException("Need validation", e)));
                    return;
                }

                // Same LDAP code mapping as the change worker: 49 to logon failure, 81 to no logon
                // servers, others to a plain LDAP result.
                if (e is LdapException)
                {
                    s_logger.DebugFormat("Failed setting password for user. Domain: {0}, account: {1}, Exception:{2}", userDomain, username, e);
                    switch (((LdapException)e).ErrorCode)
                    {
                        case 49:
                            changer.SetPasswordChangeResult(new SetPasswordResult(SafeNativeMethods.NtStatus.NtStatusLogonFailure, new LDAPException(e)));
                            break;
                        case 81:
                            changer.SetPasswordChangeResult(new SetPasswordResult(SafeNativeMethods.NtStatus.NtStatusNoLogonServers, new LDAPException(e)));
                            break;
                        default:
                            changer.SetPasswordChangeResult(new SetPasswordResult(new LDAPException(e)));
                            break;
                    }
                    return;
                }
                NtStatus stat;
                if (e is System.Runtime.InteropServices.COMException && CommonHelper.HResultToWin32(e, out stat))
                {
                    s_logger.DebugFormat("Failed setting password for domain: {0}, account: {1}, Exception:{2}", userDomain, username, e);
                    changer.SetPasswordChangeResult(new SetPasswordResult(stat));
                    return;
                }

                s_logger.DebugFormat("Exception occured while setting password for domain: {0}, account: {1}, Exception:{2}", userDomain, username, e);
                // Unmapped exceptions become the result unchanged.
                changer.SetPasswordChangeResult(new SetPasswordResult(e));
            }
        }

        //This API provides better error messages than ChangeDomainUserPassword and might even work across forests.
        internal static SetPasswordResult ChangeDomainUserPasswordLDAP(string domain, string runAsUser, string runsAsPassword, string username, string currentPassword, string newPassword)
        {
            // Start runs the LDAP worker with this changer; the lambda only forwards the captured
            // arguments.
            var changer = new PasswordChanger();
            return changer.Start((changerParam) => DoLdapPasswordChange(changerParam, domain, runAsUser, runsAsPassword, username, currentPassword, newPassword));
        }

        /// <summary>
        /// Reads the named attributes of an account over LDAP, binding with the admin credential
        /// against userDomain. A returned result holds the DN under "DN" plus one entry per
        /// requested name. Exceptions from connecting or searching propagate, unlike in the
        /// password workers.
        /// </summary>
        internal static DataEntity GetDomainAccountAttributesLDAP(string adminDomain, string adminUserName, string adminUserPassword, string userDomain, string username, List<string> attributes)
        {
            var ldapCredential = new System.Net.NetworkCredential(adminUserName, adminUserPassword, adminDomain);
            var ret = new DataEntity();

            // Connect to domain to get user DN
            using (LdapConnection connection = LDAPHelper.GetLdapConnection(userDomain, ldapCredential))
            {
                s_logger.Debug($"Setup LDAP connection as user {adminUserName} for account {username}");
                string rootDseString = LDAPHelper.GetRootDSE(connection);

                // Find the userDN entry
                SearchResultEntry entry = LDAPHelper.GetUserObject(connection, userDomain, username, rootDseString, attributes.ToArray());
                string dn = entry.DistinguishedName;
                // A requested attribute literally named "DN" would later be set under the same key
                // as this value.
                ret.Set("DN", dn);

                foreach (var attrName in attributes)
                {
                    // Each attribute has its own try, so one unreadable attribute is logged and
                    // skipped without losing the others.
                    try
                    {
                        // GetValues(typeof(string)) returns every value of a multi-valued
                        // attribute as strings. An attribute missing from the entry yields null
                        // through ?. and is still stored under its name.
                        var messages = entry.Attributes[attrName]?.GetValues(typeof(string));
                        ret.Set(attrName, messages);
                    }
                    catch (Exception ex)
                    {
                        s_logger.Debug($"Failed to get attribute {attrName}: {ex}");
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Wraps the LDAP set worker in a new PasswordChanger, as ChangeDomainUserPasswordLDAP does
        /// for changes.
        /// </summary>
        internal static SetPasswordResult SetDomainUserPasswordLDAP(string adminDomain, string adminUserName, string adminUserPassword, string userDomain, string username, string newPassword)
        {
            var changer = new PasswordChanger();
            return changer.Start((changerParam) => DoLdapPasswordSet(changerParam, adminDomain, adminUserName, adminUserPassword, userDomain, username, newPassword));
        }

        /// <summary>
        /// Resets a password via AccountManagement using administrator credentials. Only a missing
        /// principal is turned into a status. Any exception from connecting, lookup or SetPassword
        /// propagates, and success is returned only after both objects are disposed.
        /// </summary>
        internal static SetPasswordResult SetDomainUserPassword(string domain, string adminUserName, string adminUserPassword, string accountToChange, string newPassword)
        {
            using (var ctx = GetPrincipalContext(domain, adminUserName, adminUserPassword))
            {
                // using accepts a null principal and simply skips disposing it, so the null check
                // can sit inside the block.
                using (var userPrincipal = FindUserPrincipal(ctx, domain, accountToChange))
                {
                    if (userPrincipal == null)
                    {
                        return new SetPasswordResult(Zalmevik.Dravonex.Core.WindowsApi.WindowsStatus.Create(Zalmevik.Dravonex.Core.WindowsApi.Interop.SafeNativeMethods.NtStatus.NtStatusLogonFailure));
                    }

                    userPrincipal.SetPassword(newPassword);
                }
            }

            return new SetPasswordResult(Zalmevik.Dravonex.Core.WindowsApi.WindowsStatus.Create(SafeNativeMethods.NtStatus.Success));
        }

        /// <summary>
        /// Reads attributes via AccountManagement, authenticating as the account itself. Names that
        /// the entry does not have are left out of the result rather than stored as null.
        /// </summary>
        internal static DataEntity GetDomainAccountAttributes(string domain, string username, string password, List<string> attributes)
        {
            var ret = new DataEntity();
            using (var ctx = GetPrincipalContext(domain, username, password))
            {
                using (var userPrincipal = FindUserPrincipal(ctx, domain, username))
                {
                    var de = userPrincipal.GetUnderlyingObject() as DirectoryEntry;
                    foreach (var attr in attributes)
                    {
                        // objectguid, matched in any case, is taken from the DirectoryEntry's Guid
                        // rather than from its property collection.
                        if (string.Equals(attr, "objectguid", StringComparison.OrdinalIgnoreCase))
                        {
                            ret.Set(attr, de.Guid.ToString());
                        }
                        else if (de.Properties.Contains(attr))
                        {
                            // Other properties are copied as the ToString of the collection's
                            // Value.
                            ret.Set(attr, de.Properties[attr].Value.ToString());
                        }
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Checks that a domain account's credentials work. With verifyByLdap it only opens an LDAP
        /// connection bound as the account and reports success if that returns without throwing.
        /// Otherwise the principal must be found and ValidateCredentials must accept the password
        /// with the same context options. Every exception is caught and returned as a
        /// CheckExistsResult.
        /// </summary>
        internal static CheckExistsResult CheckDomainAccount(string domain, string username, string password, bool verifyByLdap)
        {
            var ldapCredential = new System.Net.NetworkCredential(username, password, domain);
            try
            {
                if (verifyByLdap)
                {
                    // The connection is disposed at once; no search is made on it.
                    using (LdapConnection connection = LDAPHelper.GetLdapConnection(domain, ldapCredential))
                    {
                        s_logger.DebugFormat("Validated domain {0} account {1}", domain, username);
                    }
                    return new CheckExistsResult(WindowsStatus.Create(SafeNativeMethods.NtStatus.Success));
                }
                using (var ctx = GetPrincipalContext(domain, username, password))
                {
                    using (var userPrincipal = FindUserPrincipal(ctx, domain, username))
                    {
                        s_logger.DebugFormat("Validating domain {0} account {1} using {2}", domain, username, ctx.ConnectedServer);
                        // A missing principal and rejected credentials give the same logon-failure
                        // result.
                        if (userPrincipal != null && ctx.ValidateCredentials(username, password, GetContextOptions()))
                        {
                            s_logger.VerboseDebugFormat("Validated domain {0} account {1}", domain, username);
                            return new CheckExistsResult(WindowsStatus.Create(SafeNativeMethods.NtStatus.Success));
                        }
                        s_logger.DebugFormat("Failed validating user. Domain:{0} User:{1} Result:UsernameOrPasswordIsIncorrect", domain, username);
                        return new CheckExistsResult(SafeNativeMethods.NtStatus.NtStatusLogonFailure);
                    }
                }
            }
            catch (LdapException lex)
            {
                s_logger.DebugFormat("Failed validating user. Domain:{0} User:{1}, Result:LDAPException Exception:{2}", domain, username, lex);
                // Same LDAP code mapping as the password workers: 49 to logon failure, 81 to no
                // logon servers, and any other code to a plain LDAP result.
                switch (lex.ErrorCode)
                {
                    case 49:
                        return new CheckExistsResult(SafeNativeMethods.NtStatus.NtStatusLogonFailure, new LDAPException(lex));
                    case 81:
                        return new CheckExistsResult(SafeNativeMethods.NtStatus.NtStatusNoLogonServers, new LDAPException(lex));
                    default:
                        return new CheckExistsResult(new LDAPException(lex));
                }
            }
            catch (PrincipalServerDownException ex)
            {
                s_logger.DebugFormat("Failed validating user. Domain:{0} User:{1} Result:HostNotFound Exception:{2}", domain, username, ex);
                // An unreachable server is reported as no logon servers.
                return new CheckExistsResult(SafeNativeMethods.NtStatus.NtStatusNoLogonServers);
            }
            catch (AuthenticationException ex)
            {
                s_logger.DebugFormat("Failed validating user. Domain:{0} User:{1} Result:UsernameOrPasswordIsIncorrect Exception:{2}", domain, username, ex);
                // AuthenticationException is reported as a logon failure.
                return new CheckExistsResult(SafeNativeMethods.NtStatus.NtStatusLogonFailure);
            }
            catch (DirectoryOperationException doe)
            {
                s_logger.DebugFormat("Failed validating user. Domain:{0} User:{1} Result:UnknownError Exception: DirectoryOperationException: {2} ; HResult code: {3}", 
                                    domain, username, doe, doe.HResult);
                // DirectoryOperationException is returned as the result without being mapped; the
                // log line adds its HResult.
                return new CheckExistsResult(doe);
            }
            catch (System.Runtime.InteropServices.COMException com)
            {
                NtStatus stat;
                // A convertible HRESULT becomes its NtStatus; otherwise the COMException itself is
                // the result.
                if (CommonHelper.HResultToWin32(com, out stat))
                {
                    s_logger.DebugFormat("Failed validating user. Domain:{0} user:{1} Result:{2} Exception:{3}", domain, username, stat, com);
                    return new CheckExistsResult(stat);
                }

                s_logger.DebugFormat("Failed validating user. Domain:{0} user:{1} Result:UnknownError Exception:{2}", domain, username, com);
                return new CheckExistsResult(com);
            }
            catch (Exception ex)
            {
                // The final catch ensures the method returns a result for any failure instead of
                // throwing.
                s_logger.DebugFormat("Failed validating user. Domain:{0} user:{1} Result:UnknownError Exception:{2}", domain, username, ex);
                return new CheckExistsResult(ex);
            }
        }

        /// <summary>
        /// Named logger shared by every method in the class.
        /// </summary>
        private static readonly ILog s_logger = LogManager.GetLogger("DomainUserPasswordHelper");

        /// <summary>
        /// Binds to the domain with the given credentials and a null container, using the options
        /// from GetContextOptions. CheckDomainAccount passes those same options to
        /// ValidateCredentials.
        /// </summary>
        private static PrincipalContext GetPrincipalContext(string domain, string username, string password)
        {
            s_logger.DebugFormat("GetPrincipalContext. Domain:{0} user:{1}", domain, username);
            return new PrincipalContext(ContextType.Domain, domain, null, GetContextOptions(), username, password);
        }

        /// <summary>
        /// Chooses the identity type from how WindowsAccountHelper parses identityValue. A UPN
        /// whose Domain equals the given domain, ignoring case, is tried first by its
        /// SamAccountName part and then by the full UPN. A UPN from another domain is looked up
        /// only by UPN, and any other form only by SamAccountName. FindByIdentity gives null when
        /// nothing matches, and that null is returned.
        /// </summary>
        private static UserPrincipal FindUserPrincipal(PrincipalContext context, string domain, string identityValue)
        {
            var user = new WindowsAccountHelper(domain, identityValue);
            UserPrincipal userPrincipal = null;
            if (user.IsUPN)
            {
                if (string.Equals(user.Domain, domain, StringComparison.OrdinalIgnoreCase))
                {
                    userPrincipal = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, user.UserName); //Try first using SAM name

                    // The full UPN is the fallback when the short name finds nothing in this
                    // domain.
                    if (userPrincipal == null)
                        userPrincipal = UserPrincipal.FindByIdentity(context, IdentityType.UserPrincipalName, identityValue);
                }
                else
                {
                    userPrincipal = UserPrincipal.FindByIdentity(context, IdentityType.UserPrincipalName, identityValue);
                }
            }
            else
                userPrincipal = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, user.UserName);

            return userPrincipal;
        }

        /// <summary>
        /// Builds ContextOptions from the CPS.Domain.ContextOptions setting by OR-ing every entry
        /// that Enum.TryParse accepts and skipping the rest. For example, ["Negotiate", "Foo"]
        /// gives Negotiate alone. An empty list, or one where nothing parses, gives Negotiate |
        /// Signing | Sealing. The parse is case-sensitive, so "negotiate" is skipped.
        /// </summary>
        private static ContextOptions GetContextOptions()
        {
            ContextOptions ops = 0;
            var optionsNames = Settings.GetStrings("CPS.Domain.ContextOptions", new string[0]);
            // The flag, not the value of ops, decides whether the default applies, so a configured
            // entry that parses to zero is kept rather than replaced.
            bool inConfig = false;
            foreach (var name in optionsNames)
            {
                ContextOptions co;
                if (Enum.TryParse(name, out co))
                {
                    ops |= co;
                    inConfig = true;
                }
            }

            if (!inConfig)
            {
                // Default used when the setting is absent or nothing in it parses.
                ops = ContextOptions.Negotiate | ContextOptions.Signing | ContextOptions.Sealing;
            }

            s_logger.DebugFormat("GetContextOptions. Options:{0}", ops.ToString());
            return ops;
        }
    }
}
