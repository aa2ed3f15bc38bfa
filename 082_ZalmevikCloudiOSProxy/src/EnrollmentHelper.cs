/*
 * Enrolls a device for a directory user in two stages. First it either validates the user's
 * password or just looks the user up, filling FastEnrollResult with the canonical user name and
 * lowercase GUID. Then it creates the device's machine account through
 * iOSProxyService.SingletonProxy. On success it updates the account with the leftover values and
 * can enable it. A shared bad-password cache refuses repeated invalid username/password pairs
 * without calling ValidateUser. Exceptions during enrollment are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.iOS.Interfaces;
using log4net;

namespace Zalmevik.Cloud.iOS.Proxy
{
    /// <summary>
    /// Fast device enrollment
    /// </summary>
    internal static class EnrollmentHelper
    {
        /// <summary>
        /// Static, so every call in the process shares it. Only pairs rejected with
        /// InvalidCredentials are added, and a later successful login removes the user's entry.
        /// </summary>
        private static readonly BadPasswordCache s_badpasscache = new BadPasswordCache();

        internal static FastEnrollResult AuthenticateAndEnrollDevice(string username, string password, string deviceId, Dictionary<string, string> values,
           bool enableDeviceAfterCreation,
            string ou = null)
        {
            var logger = LogManager.GetLogger(string.Format("AuthenticateAndEnrollDevice({0}, ...)", deviceId));
            logger.DebugFormat("Starting fast android enrollment for user {0}", username);
            var result = new FastEnrollResult { OU = ou };

            try
            {
                logger.DebugFormat("Authenticating user {0}", username);
                // Authenicate catches its own exceptions, so any failure there shows up only as
                // AuthenicateOk false with whatever ErrorCode it set.
                Authenicate(username, password, deviceId, result);
                if (!result.AuthenicateOk)
                {
                    return result;
                }

                // result.OU holds the caller's ou here, and enrollment replaces it with the
                // container actually used.
                EnrollDeviceInternal(deviceId, values, logger, result, enableDeviceAfterCreation);
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Encountered unhandled exception during enrollment for user {0}. Error is {1}", username, ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// No password check: the user only has to exist. When the user is missing, OU stays null
        /// and ErrorCode is NotFound.
        /// </summary>
        internal static FastEnrollResult EnrollDevice(string username, string deviceId, Dictionary<string, string> values,
            bool enableDeviceAfterCreation,
            string ou = null)
        {
            var logger = LogManager.GetLogger(string.Format("EnrollDevice({0}, ...)", deviceId));
            logger.DebugFormat("Starting fast android enrollment for user {0}", username);
            var result = new FastEnrollResult();

            try
            {
                var user = ADHelper.FindUserObject(username);
                if (user == null)
                {
                    logger.ErrorFormat("Unable to locate user object {0}", username);
                    result.AuthenicateOk = false;
                    result.ErrorCode = (int)UserAuthenticationResult.UserAuthErrorCode.NotFound;
                    return result;
                }

                using (var userEntry = user.GetDirectoryEntry())
                {
                    result.AuthenicateOk = true;
                    result.CanonicalUserName = GetCanonicalUserName(userEntry);
                    result.UserUuid = GetUserUuid(userEntry);
                    result.OU = ou;
                }

                EnrollDeviceInternal(deviceId, values, logger, result, enableDeviceAfterCreation);
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Encountered unhandled exception during enrollment for user {0}. Error is {1}", username, ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Removes the keys it consumes from the caller's dictionary, so only unconsumed entries
        /// reach UpdateDevice. If any of DeviceName, operatingSystem or operatingSystemVersion is
        /// missing, the lookup throws and ErrorCode becomes -1. In that case AAR is never set, and
        /// keys read before the missing one have already been removed.
        /// </summary>
        private static void EnrollDeviceInternal(string deviceId, Dictionary<string, string> values, ILog logger,
            FastEnrollResult enrollResult, bool enableDeviceAfterCreation)
        {
            string name, platform, osVersion, desc, machineName;
            try
            {
                name = values["DeviceName"];
                values.Remove("DeviceName");
                platform = values["operatingSystem"];
                values.Remove("operatingSystem");
                osVersion = values["operatingSystemVersion"];
                values.Remove("operatingSystemVersion");
            }
            catch (Exception ex)
            {
                logger.Error("Mandatory parameter missing.", ex);
                enrollResult.ErrorCode = -1;
                return;
            }

            // description and machineName are optional. When absent they are built from the device
            // name, the canonical user name and, for the machine name, the device id.
            if (values.TryGetValue("description", out desc))
            {
                values.Remove("description");
            }

            if (values.TryGetValue("machineName", out machineName))
            {
                values.Remove("machineName");
            }

            var canonicalUserName = enrollResult.CanonicalUserName;
            machineName = machineName ?? MobileProxyHelper.ConstructMachineName(name, canonicalUserName, deviceId);
            desc = desc ?? MobileProxyHelper.ConstructMachineDescription(canonicalUserName, name);

            logger.DebugFormat("Creating machine {0} for user {1}", machineName, canonicalUserName);

            // enrollResult.OU is passed as both OU inputs, then overwritten through the out
            // parameter. UpdateDevice and EnableMachineForDevice therefore use the container
            // actually chosen.
            enrollResult.AAR = iOSProxyService.SingletonProxy.InternalCreateMachineForDevice(bulk: false, ouForBulkDevice: enrollResult.OU
                , username: canonicalUserName, deviceId: deviceId
                , machineName: machineName, deviceOs: platform, deviceOsVersion: osVersion
                , description: desc
                , ouFromCloud: enrollResult.OU, enrollContainer: out enrollResult.OU);

            // Updating and enabling happen only on Success. Any other code is just logged and
            // returned in AAR.
            if (enrollResult.AAR.Code == AuthorizedActionResult.ResultCode.Success)
            {
                iOSProxyService.SingletonProxy.UpdateDevice(deviceId, enrollResult.OU, values);

                if (enableDeviceAfterCreation)
                {
                    iOSProxyService.SingletonProxy.EnableMachineForDevice(deviceId, enrollResult.OU);
                }
            }
            logger.DebugFormat("Done. Return code is {0}. Message: {1}. Username: {2}", enrollResult.AAR.Code, enrollResult.AAR.Message, canonicalUserName);
        }

        /// <summary>
        /// Leaves AuthenicateOk false unless ValidateUser returns a user object. The cache is
        /// checked first, and a hit takes its error code from the cache and skips ValidateUser.
        /// Password-must-change and expired results return without touching the cache. Only
        /// InvalidCredentials failures are cached, and other error codes are passed back uncached.
        /// A blank username returns without setting ErrorCode.
        /// </summary>
        private static void Authenicate(string username, string password, string deviceId, FastEnrollResult result)
        {
            var logger = LogManager.GetLogger(string.Format("FastEnroll({0}, ...)", deviceId));
            result.AuthenicateOk = false;
            if (string.IsNullOrWhiteSpace(username))
            {
                logger.ErrorFormat("Cannot authenticate because null user was passed");
                return;
            }

            try
            {
                // The out argument writes straight into result.ErrorCode, so the cache's code is
                // reported when a repeat attempt is refused.
                if (s_badpasscache.IsPasswordBad(username, password, out result.ErrorCode))
                {
                    logger.WarnFormat("Failing repeated validate attempt, bad password cache blocked actual validation. User dname {0}", username);
                    return;
                }

                var authResult = ADHelper.ValidateUser(username, password, false);
                result.ErrorCode = authResult.ErrorCode;
                if ((long)UserAuthenticationResult.UserAuthErrorCode.PasswordMustChange == result.ErrorCode)
                {
                    logger.ErrorFormat("Fail to authenticate user {0}. Password must be changed.", username);
                    return;
                }
                if ((long)UserAuthenticationResult.UserAuthErrorCode.PasswordExpired == result.ErrorCode)
                {
                    logger.ErrorFormat("Fail to authenticate user {0}. Password expired.", username);
                    return;
                }

                if (authResult.UserObject != null)
                {
                    using (var userEntry = authResult.UserObject)
                    {
                        // A successful login clears any cached failure for this username.
                        s_badpasscache.Remove(username);
                        result.AuthenicateOk = true;
                        result.CanonicalUserName = GetCanonicalUserName(userEntry);
                        result.UserUuid = GetUserUuid(userEntry);
                    }
                }
                else if (result.ErrorCode == (long)UserAuthenticationResult.UserAuthErrorCode.InvalidCredentials)
                {
                    s_badpasscache.Add(username, password, result.ErrorCode);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("AuthenticateUser({0}, ...) Exception: {1}", username, ex);
            }
        }

        /// <summary>
        /// Prefers the userPrincipalName unless it is blank or starts with "@". Otherwise it builds
        /// sAMAccountName@domain, with the domain derived from the entry's Path. For example, UPN
        /// missing and sAMAccountName "svc1" gives "svc1@" plus that domain. Returns null when
        /// neither attribute can be read.
        /// </summary>
        internal static string GetCanonicalUserName(DirectoryEntry userObj)
        {
            string canonicalUserName = null;

            // Outside any try, so an entry with no distinguishedName throws to the caller.
            string userDN = userObj.Properties["distinguishedName"].Value.ToString();
            string userPrincipalName = null;

            try
            {
                // Indexing [0] throws when the attribute has no values. That is caught here and
                // the sAMAccountName fallback is used.
                userPrincipalName = userObj.Properties["userPrincipalName"][0].ToString();
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Failed to get user userPrincipalName for user {0}.  Exception = {1}", userDN, ex);
            }

            if (!string.IsNullOrWhiteSpace(userPrincipalName) && !(userPrincipalName.StartsWith("@")))
            {
                canonicalUserName = userPrincipalName;
            }
            else
            {
                try
                {
                    string sAMAccountName = userObj.Properties["sAMAccountName"][0].ToString();
                    if (!string.IsNullOrWhiteSpace(sAMAccountName))
                    {
                        canonicalUserName = sAMAccountName;
                        canonicalUserName += "@";
                        canonicalUserName += ADUtils.DomainFromDN(userObj.Path);
                    }
                }
                catch (Exception ex)
                {
                    s_logger.ErrorFormat("Failed to get user sAMAccountName for {0}.  Exception = {1}", userDN, ex);
                }
            }
            return canonicalUserName;
        }

        /// <summary>
        /// Returns the objectGuid as 36-character lowercase "D" text, or null when the attribute is
        /// missing or is not a 16-byte array.
        /// </summary>
        internal static string GetUserUuid(DirectoryEntry userObj)
        {
            try
            {
                Guid userGuid = new Guid((byte[])userObj.Properties["objectGuid"][0]);
                return userGuid.ToString("D").ToLower();
            }
            catch (Exception ex)
            {
                s_logger.ErrorFormat("Failed to get user guid of {0}.  Exception = {1}", userObj.Properties["distinguishedName"].Value, ex);
            }
            return null;
        }

        /// <summary>
        /// Used only by the two user-attribute helpers; the enrollment methods create loggers named
        /// after the device id.
        /// </summary>
        private static readonly ILog s_logger = LogManager.GetLogger("EnrollmentHelper");
    }
}
