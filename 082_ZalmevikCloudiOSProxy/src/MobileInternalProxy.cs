/*
 * Exposes device remote-control and management operations as RPC endpoints, relaying most of them
 * to a cloud service channel and converting the outcome into result objects. Most device commands
 * log the caller and then go through the private ExecuteCloudRpc. That method runs a
 * boolean-returning callback on an IiOSService channel via ServiceCallHelper and maps true, false,
 * access-denied and other exceptions to result codes. A few reads (GetDevice,
 * GetActiveSyncServers, GetAutoUpdateLocation) call the helper directly and return the channel's
 * own result object, with the same exception-to-code mapping. Status, settings, GP mode, the
 * encryption pass-throughs and license activation answer without a channel call. Authorize rejects
 * a context that carries no username.
 */
using System;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Security.Principal;
using System.Collections.Generic;
using System.Linq;
using log4net;

using Zalmevik.Dravonex.Rpc;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.iOS.Interfaces;


using CloudStatusResult = Zalmevik.Cloud.iOS.Interfaces.CloudStatusResult;
using UpdateLocationActionResult = Zalmevik.Cloud.iOS.Interfaces.UpdateLocationActionResult;
namespace Zalmevik.Cloud.iOS.Proxy
{
    //
    // Remote control APIs
    //
    public class MobileInternalProxy : ProxyBaseRpcController, IiOSInternalProxy, IPingable
    {
        /// <summary>
        /// One log4net logger under a fixed name, shared by every method here, so filtering on that
        /// name covers all of these endpoints.
        /// </summary>
        readonly ILog m_logger = log4net.LogManager.GetLogger("MobileInternalProxy");

        /// <summary>
        /// Shared wrapper for device commands: runs action on a TInterface channel through
        /// ServiceCallHelper and turns its boolean into a result code. True gives Success and false
        /// gives ActionFailed. An UnauthorizedAccessException gives AccessDenied with a fixed text,
        /// and any other exception is logged as an error and mapped by
        /// CloudRpc.GetResultCodeFromException. Callers that need extra detail, such as an error
        /// text, capture it in their own closure variables.
        /// </summary>
        AuthorizedActionResult ExecuteCloudRpc<TInterface>(Func<TInterface, bool> action) where TInterface : class
        {
            string username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            
            try
            {
                // Starts false, so if the helper returns without invoking the callback the call is
                // reported as ActionFailed rather than Success.
                var opSent = false;

                // The helper takes a callback with no return value, so the action's boolean is
                // carried out through the captured opSent variable.
                ServiceCallHelper.ExecuteCloudRpc<TInterface>(channel =>
                {
                    opSent = action(channel);
                });

                if (opSent)
                {
                    return new AuthorizedActionResult { Code = AuthorizedActionResult.ResultCode.Success };
                }
                else
                {
                    return new AuthorizedActionResult { Code = AuthorizedActionResult.ResultCode.ActionFailed };
                }
            }
            catch (UnauthorizedAccessException e)
            {
                // This handler must stay before the general Exception handler, because C# rejects
                // a catch clause placed after one for its base type. It logs at Info level, not
                // Error, and the caller gets only the fixed "Access Denied" text.
                m_logger.InfoFormat("Access denied - Exception: {0}", e);
                return new AuthorizedActionResult { Code = AuthorizedActionResult.ResultCode.AccessDenied, Message = "Access Denied" };
            }
            catch (Exception e)
            {
                // The text holds the whole exception as rendered by string concatenation (its
                // ToString), and it is both logged and returned to the caller in Message.
                var message = "Unable to connect to server - Exception: " + e;
                m_logger.Error(message);
                // The raw exception is first passed through CloudExceptionHandler, so the result
                // code is derived from a CloudServiceException rather than from whatever type the
                // call threw.
                var ex = CloudExceptionHandler.GetException(e);
                return new AuthorizedActionResult { Code = CloudRpc.GetResultCodeFromException(ex), Message = message };

            }
        }

        /// <summary>
        /// Overrides the base controller's authorization hook. A null or empty Username is rejected
        /// by throwing RpcClientCredentialValidationException, and any non-empty name passes with
        /// no further check here.
        /// </summary>
        public override void Authorize(RpcContext context)
        {
            if (string.IsNullOrEmpty(context.Username))
            {
                throw new RpcClientCredentialValidationException();
            }
        }


        /// <summary>
        /// Forwards the ping through ExecuteCloudRpc; the channel's boolean decides between Success
        /// and ActionFailed. The caller name from the service security context is used only in the
        /// debug log.
        /// </summary>
        public AuthorizedActionResult PingDevice(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("PingDevice({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.PingDevice(deviceId));
        }

        /// <summary>
        /// Same single-call pattern as PingDevice. deviceId is not checked locally, so an empty id
        /// goes straight to the channel.
        /// </summary>
        public AuthorizedActionResult WipeDevice(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("WipeDevice({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.WipeDevice(deviceId));
        }


        /// <summary>
        /// Forwards the lock request unchanged; the result code follows the ExecuteCloudRpc
        /// mapping.
        /// </summary>
        public AuthorizedActionResult LockDevice(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("LockDevice({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.LockDevice(deviceId));
        }

        /// <summary>
        /// Validates the passcode locally before any RPC. Null or empty returns ActionFailed with
        /// "Passcode cannot be null or empty.", and a value that OSXRemotePasscodeVerifier.IsValid
        /// rejects returns ActionFailed with "Passcode is invalid.". Only a passing passcode is
        /// sent with the wipe, and neither rejection reaches ExecuteCloudRpc.
        /// </summary>
        public AuthorizedActionResult WipeOSXDevice(string deviceId, string passcode)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("WipeOSXDevice({0}) by {1}", deviceId, username);

            // Confirm the provided passcode is valid.
            if (!string.IsNullOrEmpty(passcode))
            {
                if (!OSXRemotePasscodeVerifier.IsValid(passcode))
                {
                    // The log records only that validation failed, not the passcode value.
                    m_logger.DebugFormat("WipeOSXDevice failed: Passcode is invalid.");

                    // Failed with error message
                    return new AuthorizedActionResult { Code = AuthorizedActionResult.ResultCode.ActionFailed, Message = "Passcode is invalid." };
                }
            }
            else
            {
                // Failed with error message
                return new AuthorizedActionResult { Code = AuthorizedActionResult.ResultCode.ActionFailed, Message = "Passcode cannot be null or empty." };
            }

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.WipeOSXDevice(deviceId, passcode));
        }

        /// <summary>
        /// Same passcode checks, messages and order as WipeOSXDevice before the lock is forwarded;
        /// keep the two in step when changing the validation rules.
        /// </summary>
        public AuthorizedActionResult LockOSXDevice(string deviceId, string passcode)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("LockOSXDevice({0}) by {1}", deviceId, username);

            // Confirm the provided passcode is valid.
            if (!string.IsNullOrEmpty(passcode))
            {
                if (!OSXRemotePasscodeVerifier.IsValid(passcode))
                {
                    m_logger.DebugFormat("LockOSXDevice failed: Passcode is invalid.");

                    // Failed with error message
                    return new AuthorizedActionResult { Code = AuthorizedActionResult.ResultCode.ActionFailed, Message = "Passcode is invalid." };
                }
            }
            else
            {
                // Failed with error message
                return new AuthorizedActionResult { Code = AuthorizedActionResult.ResultCode.ActionFailed, Message = "Passcode cannot be null or empty." };
            }

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.LockOSXDevice(deviceId, passcode));
        }

        /// <summary>
        /// Forwards the unlock unchanged; no local state about the device is kept or checked.
        /// </summary>
        public AuthorizedActionResult UnlockDevice(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("UnlockDevice({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.UnlockDevice(deviceId));
        }

        /// <summary>
        /// The endpoint is named RemoveProfileFromDevice, but the channel method it calls is
        /// RemoveProfileForDevice.
        /// </summary>
        public AuthorizedActionResult RemoveProfileFromDevice(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("RemoveProfileFromDevice({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.RemoveProfileForDevice(deviceId));
        }

        // some device-related apis, moved from the conventional backend proxy
        public GetDeviceActionResult GetDevice(string deviceId)
        {
            // Unlike the command methods, this returns the channel's own GetDeviceActionResult and
            // bypasses ExecuteCloudRpc. There is no separate AccessDenied branch, so every
            // exception lands in the single catch below.
            m_logger.DebugFormat("GetDevice({0})", deviceId);

            try
            {
                // Stays null if the helper returns without running the callback, and in that case
                // null is returned to the caller.
                GetDeviceActionResult getDeviceWithPoliciesActionResult = null;

                ServiceCallHelper.ExecuteCloudRpc<IiOSService>(channel =>
                    getDeviceWithPoliciesActionResult = channel.GetDevice(deviceId)
                );

                return getDeviceWithPoliciesActionResult;
            }
            catch (Exception e)
            {
                var message = "Unable to connect to server - Exception: " + e;
                m_logger.Error(message);
                // Same normalization and code mapping as ExecuteCloudRpc, wrapped in a
                // GetDeviceActionResult so the caller gets the expected type on failure.
                CloudServiceException ex = CloudExceptionHandler.GetException(e);
                return new GetDeviceActionResult
                {
                    Code = CloudRpc.GetResultCodeFromException(ex),
                    Message = message
                };
            }
        }

        /// <summary>
        /// Forced update: passes force = true, which selects AsynUpdatePolicy.
        /// </summary>
        public AuthorizedActionResult UpdatePolicy(string deviceId)
        {
            return InternalUpdatePolicy(deviceId, true);
        }

        /// <summary>
        /// Passes force = false, which selects AsynCheckAndUpdatePolicy.
        /// </summary>
        public AuthorizedActionResult CheckAndUpdatePolicy(string deviceId)
        {
            return InternalUpdatePolicy(deviceId, false);
        }

        /// <summary>
        /// Shared by both public policy endpoints. The debug line says UpdatePolicy on either path,
        /// so the two cannot be told apart in the log.
        /// </summary>
        private AuthorizedActionResult InternalUpdatePolicy(string deviceId, bool force)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("UpdatePolicy({0}) by {1}", deviceId, username);
            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel =>
            {
                if (force)
                {
                    channel.AsynUpdatePolicy(deviceId);
                }
                else // check and update
                {
                    channel.AsynCheckAndUpdatePolicy(deviceId);
                }
                
                // The callback returns true whatever the channel does, so this path yields Success
                // unless an exception is thrown; ActionFailed cannot come out of it.
                return true;
            });
        }

        /// <summary>
        /// ApplicationException is handled inside the callback, so it never reaches
        /// ExecuteCloudRpc's handlers. The callback returns false, the result becomes ActionFailed,
        /// and the exception text is copied into Message afterward. Any other exception type still
        /// escapes to ExecuteCloudRpc and is mapped there.
        /// </summary>
        public AuthorizedActionResult CreateKnoxContainer(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("CreateKnoxContainer({0}) by {1}", deviceId, username);

            // Captured by the callback and set only on the ApplicationException path.
            string errorMsg = null;
            var result = ExecuteCloudRpc<IiOSService>(channel =>
            {
                var succeed = false;
                try
                {
                    succeed = channel.CreateKnoxContainer(deviceId);
                }
                catch (ApplicationException e)
                {
                    succeed = false;
                    errorMsg = e.Message;
                }
                
                return succeed;
            });

            // Only a non-empty text replaces Message. An ApplicationException with an empty
            // message therefore leaves ActionFailed with no message, since ExecuteCloudRpc sets
            // none for the false case.
            if (!string.IsNullOrEmpty(errorMsg))
            {
                result.Message = errorMsg;
            }

            // Authorized caller: cloud rpc
            return result;
        }

        /// <summary>
        /// Forwards container removal unchanged, under the standard ExecuteCloudRpc mapping.
        /// </summary>
        public AuthorizedActionResult RemoveKnoxContainer(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("RemoveKnoxContainer({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.RemoveKnoxContainer(deviceId));
        }

        /// <summary>
        /// Forwards the container lock; no passcode check is done, unlike the OSX lock.
        /// </summary>
        public AuthorizedActionResult LockKnoxContainer(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("LockKnoxContainer({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.LockKnoxContainer(deviceId));
        }

        /// <summary>
        /// Forwards the container unlock unchanged.
        /// </summary>
        public AuthorizedActionResult UnlockKnoxContainer(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("UnlockKnoxContainer({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.UnlockKnoxContainer(deviceId));
        }

        /// <summary>
        /// enableSSO is forwarded but not logged; only deviceId and the caller appear in the debug
        /// line.
        /// </summary>
        public AuthorizedActionResult SetSSOSetting(string deviceId, bool enableSSO)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("SetSSOSetting({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.SetSSOSetting(deviceId, enableSSO));
        }

        /// <summary>
        /// In the format string {1} is the username, so the log reads deviceId, pkgName and clsName
        /// followed by the caller. The later app methods use the same index layout.
        /// </summary>
        public AuthorizedActionResult KnoxStartApp(string deviceId, string pkgName, string clsName)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("KnoxStartApp({0}, {2}, {3}) by {1}" , deviceId, username, pkgName, clsName);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.KnoxStartApp(deviceId, pkgName, clsName));
        }

        public AuthorizedActionResult KnoxStopApp(string deviceId, string pkgName)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("KnoxStopApp({0}, {2}) by {1}", deviceId, username, pkgName);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.KnoxStopApp(deviceId, pkgName));
        }

        /// <summary>
        /// installType is passed through as a plain int with no range check here.
        /// </summary>
        public AuthorizedActionResult KnoxInstallApp(string deviceId, string pkgPath, int installType)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("KnoxInstallApp({0}, {2}, {3}) by {1}", deviceId, username, pkgPath, installType);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.KnoxInstallApp(deviceId, pkgPath, installType));
        }

        public AuthorizedActionResult KnoxUninstallApp(string deviceId, string pkgName)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("KnoxUninstallApp({0}, {2}) by {1}", deviceId, username, pkgName);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.KnoxUninstallApp(deviceId, pkgName));
        }

        /// <summary>
        /// data is sent to the channel, but only pkgName and filename are logged, not the bytes.
        /// </summary>
        public AuthorizedActionResult KnoxWriteData(string deviceId, string pkgName, string filename, byte[] data)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("KnoxWriteData({0}, {2}, {3}) by {1}", deviceId, username, pkgName, filename);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.KnoxWriteData(deviceId, pkgName, filename, data));
        }

        /// <summary>
        /// Forwards container re-authentication unchanged.
        /// </summary>
        public AuthorizedActionResult KnoxReauthenticateContainer(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("KnoxReauthenticateContainer({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.KnoxReauthenticateContainer(deviceId));
        }

        /// <summary>
        /// Forwards the container password reset; no new password is supplied from this side.
        /// </summary>
        public AuthorizedActionResult KnoxResetContainerPassword(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("KnoxResetContainerPassword({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.KnoxResetContainerPassword(deviceId));
        }

        /// <summary>
        /// Explicit interface implementation, reachable only through an IPingable reference. It
        /// reports true without contacting the cloud, so it shows only that this proxy process
        /// answers.
        /// </summary>
        bool IPingable.Ping()
        {
            return true;
        }

        /// <summary>
        /// Builds a status snapshot entirely from local static state, with no RPC. Code is always
        /// Success, so callers must read IsConnectionSuccessful and IsPingSuccessful to judge
        /// health.
        /// </summary>
        [SilentRpc]
        public CloudStatusResult GetCloudStatus()
        {
            string username = ServiceSecurityContext.Current.WindowsIdentity.Name;

            // Settings.UseRestRPC picks whether RestClientEndpoint or WcfClient supplies the
            // connection timestamp, success flag and fallback exception. Exception prefers
            // ProxyStatusHelper.LastException and uses the client's last connection exception only
            // when that is null.
            return new CloudStatusResult
            {
                Code = AuthorizedActionResult.ResultCode.Success,
                LastConnectionTimestamp = Settings.UseRestRPC ? RestClientEndpoint.LastConnectionTimestamp : WcfClient.LastConnectionTimestamp,
                IsConnectionSuccessful = Settings.UseRestRPC ? RestClientEndpoint.LastConnectionSuccessful : WcfClient.LastConnectionSuccessful,
                LastPingTimestamp = ProxyStatusHelper.LastTimestamp,
                IsPingSuccessful = ProxyStatusHelper.IsOverallSuccessful,
                Exception = ProxyStatusHelper.LastException ?? (Settings.UseRestRPC ? RestClientEndpoint.LastConnectionException : WcfClient.LastConnectionException),
                Message = ProxyStatusHelper.LastFailureMessage
            };
        }

        /// <summary>
        /// Reloads web proxy settings with all three arguments null. There is no try/catch, so any
        /// exception goes to the RPC caller instead of becoming a result code.
        /// </summary>
        public AuthorizedActionResult RefreshWebProxySettings()
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("RefreshWebProxySettings() by {0}", username);

            Settings.RefreshWebProxySettings(null, null, null);

            return new AuthorizedActionResult
            {
                Code = AuthorizedActionResult.ResultCode.Success
            };
        }

        /// <summary>
        /// A non-empty Settings.DefaultAutoUpdateLocation is returned as is, and the core service
        /// is never asked. Only when it is null or empty is ICoreService.GetSoftwareUpdateLocation
        /// called with the caller's parameters. Example: with the setting empty and the core
        /// returning L, Value is L; with the setting S, Value is S whatever parameters hold.
        /// </summary>
        public UpdateLocationActionResult GetAutoUpdateLocation(Dictionary<string, string> parameters)
        {
            // If the proxy has manual update ULR specified, it overrides the versions from cloud/core
            var updateLocation = Settings.DefaultAutoUpdateLocation;

            try
            {
                if (string.IsNullOrEmpty(updateLocation))
                {
                    ServiceCallHelper.ExecuteCloudRpc<Zalmevik.Cloud.Core.Interfaces.ICoreService>(channel =>
                    {
                        updateLocation = channel.GetSoftwareUpdateLocation(parameters);
                    });
                }

                return new UpdateLocationActionResult
                {
                    Code = AuthorizedActionResult.ResultCode.Success,
                    Value = updateLocation
                };
            }
            catch (Exception e)
            {
                // The error text names Settings.CoreUrl, because the core service is the only one
                // contacted here.
                var message = "Unable to connect to " + Settings.CoreUrl + " - Exception: " + e;
                m_logger.Error(message);
                var ex = CloudExceptionHandler.GetException(e);
                return new UpdateLocationActionResult
                {
                    Code = CloudRpc.GetResultCodeFromException(ex),
                    Message = message
                };
            }
        }

        /// <summary>
        /// Direct pass-through to CloudRpc.CloudEncrypt, with no logging or exception handling in
        /// this class.
        /// </summary>
        public EncryptActionResult EncryptString(string value)
        {
            return CloudRpc.CloudEncrypt(value);
        }

        /// <summary>
        /// Pass-through to CloudRpc.CloudDecrypt, returned in the same EncryptActionResult type as
        /// encryption.
        /// </summary>
        public EncryptActionResult DecryptString(string value)
        {
            return CloudRpc.CloudDecrypt(value);
        }

        /// <summary>
        /// Same shape as GetDevice: returns the channel's result directly, or null if the callback
        /// did not run, and maps any exception to a code in an ActiveSyncActionResult.
        /// </summary>
        public ActiveSyncActionResult GetActiveSyncServers()
        {
            m_logger.DebugFormat("GetActiveSyncServers()");

            try
            {
                ActiveSyncActionResult getActiveSyncActionResult = null;

                ServiceCallHelper.ExecuteCloudRpc<IiOSService>(channel =>
                    getActiveSyncActionResult = channel.GetActiveSyncServers()
                );

                return getActiveSyncActionResult;
            }
            catch (Exception e)
            {
                var message = "Unable to connect to server - Exception: " + e;
                m_logger.Error(message);
                CloudServiceException ex = CloudExceptionHandler.GetException(e);
                return new ActiveSyncActionResult
                {
                    Code = CloudRpc.GetResultCodeFromException(ex),
                    Message = message
                };
            }
        }

        /// <summary>
        /// Forwards the calls-count reset for the device unchanged.
        /// </summary>
        public AuthorizedActionResult ResetCallsCount(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("ResetCallsCount({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.ResetCallsCount(deviceId));
        }

        /// <summary>
        /// Forwards the data-usage reset unchanged.
        /// </summary>
        public AuthorizedActionResult ResetDataUsage(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("ResetDataUsage({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.ResetDataUsage(deviceId));
        }

        /// <summary>
        /// time is forwarded as the raw string, with no parsing or format check, and it is not
        /// logged.
        /// </summary>
        public AuthorizedActionResult ResetDataCallingLog(string deviceId, string time)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("ResetDataCallingLog({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.ResetDataCallingLog(deviceId, time));
        }

        /// <summary>
        /// Always returns ActionFailed with a fixed message; no cloud call is made.
        /// </summary>
        [Obsolete]
        public AuthorizedActionResult ActivateLicense(string deviceId, string licenseKey)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("ActivateLicense({0}) by {1}", deviceId, username);

            return new AuthorizedActionResult { Code = AuthorizedActionResult.ResultCode.ActionFailed, Message = "ActivateLicense is no longer supported" };
        }

        /// <summary>
        /// password, message and phones are forwarded unchanged; only deviceId and the caller are
        /// written to the log.
        /// </summary>
        public AuthorizedActionResult Lockout(string deviceId, string password, string message, List<string> phones)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("Lockout({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.Lockout(deviceId, password, message, phones));
        }

        /// <summary>
        /// Forwards the password-change demand unchanged.
        /// </summary>
        public AuthorizedActionResult EnforcePasswordChange(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("EnforcePasswordChange({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.EnforcePasswordChange(deviceId));
        }

        /// <summary>
        /// Forwards power-off; the result reflects only the channel's boolean or a mapped
        /// exception.
        /// </summary>
        public AuthorizedActionResult PowerOff(string deviceId)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("PowerOff({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.PowerOff(deviceId));
        }

        /// <summary>
        /// reason is forwarded to the channel but not logged.
        /// </summary>
        public AuthorizedActionResult Reboot(string deviceId, string reason)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("Reboot({0}) by {1}", deviceId, username);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.Reboot(deviceId, reason));
        }

        /**
         * Batch Unenroll devices of specified OUs
         */
        public AuthorizedActionResult BatchUnenrollDevices(List<string> ous)
        {
            // SelectMany flattens the ids of every OU in list order and keeps duplicates. For
            // example, ous ["A","B"] with A giving [d1,d2] and B giving [d2] yields [d1,d2,d2].
            // This lookup sits outside the try, so its exceptions, including the
            // ArgumentNullException LINQ throws for a null ous, reach the caller unconverted.
            var deviceIds = ous.SelectMany(ou => DeviceObjects.GetDeviceIdsFromOu(ou)).ToList(); ;
            try
            {
                // An empty id list skips the RPC but still falls through to the success log and a
                // Success result.
                if (deviceIds.Count() != 0)
                {
                    // Authorized caller: cloud rpc
                    ServiceCallHelper.ExecuteCloudRpc<IiOSService>(channel => channel.BatchUnerollDevices(deviceIds));
                }
            }
            catch (Exception e)
            {
                // Unlike ExecuteCloudRpc, there is no AccessDenied branch; every exception is
                // mapped through CloudRpc.GetResultCodeFromException.
                var message = "Unable to connect to server - Exception: " + e;
                m_logger.Error(message);
                var ex = CloudExceptionHandler.GetException(e);
                return new AuthorizedActionResult { Code = CloudRpc.GetResultCodeFromException(ex), Message = message };
            }

            // Logged only when no exception was caught.
            m_logger.Info("Batch un-enroll devices successfully.");
            // Success here means only that the call returned without throwing; no per-device
            // outcome is checked.
            return new AuthorizedActionResult { Code = AuthorizedActionResult.ResultCode.Success };
        }

        /// <summary>
        /// Same ApplicationException handling as CreateKnoxContainer: the text is captured in the
        /// callback and copied into Message when non-empty, and the code stays ActionFailed.
        /// emailAddresses is passed as a single string and not split here.
        /// </summary>
        public AuthorizedActionResult RelayPostAuditLogCommand(string deviceId, string emailAddresses, bool wifiOnly)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("RelayPostAuditLogCommand({0}) by {1}", deviceId, username);

            string errorMsg = null;
            var result = ExecuteCloudRpc<IiOSService>(channel =>
            {
                var succeed = false;
                try
                {
                    succeed = channel.RelayPostAuditLogCommand(deviceId, emailAddresses, wifiOnly);
                }
                catch (ApplicationException e)
                {
                    succeed = false;
                    errorMsg = e.Message;
                }
                return succeed;
            });

            if (!String.IsNullOrEmpty(errorMsg))
            {
                result.Message = errorMsg;
            }

            return result;
        }


        /// <summary>
        /// Same capture-and-copy pattern. The three address sequences are forwarded as given, with
        /// no null or empty check, and none are logged.
        /// </summary>
        public AuthorizedActionResult RelayPostDeviceLogCommand(string deviceId, bool wifiOnly, IEnumerable<string> toAddresses, IEnumerable<string> ccAddresses, IEnumerable<string> bccAddresses)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("RelayPostDeviceLogCommand({0}) by {1}", deviceId, username);

            string errorMsg = null;
            var result = ExecuteCloudRpc<IiOSService>(channel =>
            {
                var succeed = false;
                try
                {
                    succeed = channel.RelayPostDeviceLogCommand(deviceId, wifiOnly, toAddresses, ccAddresses, bccAddresses);
                }
                catch (ApplicationException e)
                {
                    succeed = false;
                    errorMsg = e.Message;
                }
                return succeed;
            });

            if (!String.IsNullOrEmpty(errorMsg))
            {
                result.Message = errorMsg;
            }

            return result;
        }

        /// <summary>
        /// Reads iOSSettings.GpMode locally and always reports Success; no RPC.
        /// </summary>
        public ConfiguredGPModeResult GetGPMode()
        {
            return new ConfiguredGPModeResult
            {
                Code = AuthorizedActionResult.ResultCode.Success,
                GPMode = iOSSettings.GpMode
            };
        }

        //
        // Administer extension applications
        //
        public AuthorizedActionResult SafeStartApp(string deviceId, string pkgName, string clsName)
        {
            // First of the Safe* group. Each method logs its arguments with the caller at index
            // {1} and forwards them unchanged through ExecuteCloudRpc, using the same mapping as
            // the Knox methods.
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("SafeStartApp({0}, {2}, {3}) by {1}", deviceId, username, pkgName, clsName);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.SafeStartApp(deviceId, pkgName, clsName));
        }

        public AuthorizedActionResult SafeStopApp(string deviceId, string pkgName)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("SafeStopApp({0}, {2}) by {1}", deviceId, username, pkgName);

            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.SafeStopApp(deviceId, pkgName));
        }

        /// <summary>
        /// apkPath is not checked locally, and useSdCard is forwarded as given.
        /// </summary>
        public AuthorizedActionResult SafeInstallApp(string deviceId, string apkPath, bool useSdCard)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("SafeInstallApp({0}, {2}, {3}) by {1}", deviceId, username, apkPath, useSdCard);
            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.SafeInstallApp(deviceId, apkPath, useSdCard));
        }

        /// <summary>
        /// keepData is forwarded and appears in the debug line.
        /// </summary>
        public AuthorizedActionResult SafeUninstallApp(string deviceId, string pkgName, bool keepData)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("SafeUninstallApp({0}, {2}, {3}) by {1}", deviceId, username, pkgName, keepData);
            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.SafeUninstallApp(deviceId, pkgName, keepData));
        }

        /// <summary>
        /// Forwards the management-info deletion for pkgName unchanged.
        /// </summary>
        public AuthorizedActionResult SafeDeleteMgmtInfoApp(string deviceId, string pkgName)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("SafeDeleteMgmtInfoApp({0}, {2}) by {1}", deviceId, username, pkgName);
            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.SafeDeleteMgmtInfoApp(deviceId, pkgName));
        }

        /// <summary>
        /// Forwards the app-data wipe for pkgName with no confirmation step on this side.
        /// </summary>
        public AuthorizedActionResult SafeWipeAppData(string deviceId, string pkgName)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("SafeWipeAppData({0}, {2}) by {1}", deviceId, username, pkgName);
            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.SafeWipeAppData(deviceId, pkgName));
        }

        /// <summary>
        /// path is forwarded unchanged and logged at index {2}.
        /// </summary>
        public AuthorizedActionResult SafeUpdateApp(string deviceId, string path)
        {
            var username = ServiceSecurityContext.Current.WindowsIdentity.Name;
            m_logger.DebugFormat("SafeUpdateApp({0}, {2}) by {1}", deviceId, username, path);
            // Authorized caller: cloud rpc
            return ExecuteCloudRpc<IiOSService>(channel => channel.SafeUpdateApp(deviceId, path));
        }
    }
}
