using Zalmevik.Garratia;
using Zalmevik.Dravonex.Core.Diagnostics;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Audit;
using Zalmevik.Server.Interface;
using Zalmevik.Server.RDP;
using Zalmevik.Server.SSH;
using log4net;
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Threading;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Interfaces;
using Zalmevik.Dravonex.Core.Net;
using Zalmevik.Dravonex.Data;
using Zalmevik.Server.Common;
using Zalmevik.PV.Windows;
using Zalmevik.Dravonex.Core.WindowsApi;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;

namespace Zalmevik.Server
{
    /// <summary>
    /// RPC endpoint the cloud calls on this connector. It controls the SSH and RDP listeners,
    /// tracks sessions and pushes them to the cloud, and runs domain and local account operations.
    /// Account operations report failure in their result object instead of throwing.
    /// </summary>
    public class Service :
        Cloud.Core.ProxyLib.CloudOnlyRpcController,
        ICloudToPV,
        IActiveDirectoryCloudToPV,
        IDomainAccountUnlock,
        IDomainAdministrativeAccount
    {
        /// <summary>
        /// LINTBALL_NAME is a const, so it is already set here although it is declared further
        /// down.
        /// </summary>
        static ILog s_logger = LogManager.GetLogger(LINTBALL_NAME);

        /// <summary>
        /// Serializes SyncSessionDataToCloud, so background syncs started by add and remove never
        /// send snapshots at the same time.
        /// </summary>
        private static object sync_object = new object();

        /// <summary>
        /// Static and shared by every instance; SetPVConfig replaces it as a whole.
        /// </summary>
        public static ServerProxyConfig Config { get; private set; }

        // For named LintBall instrumentation in this module
        private const string LINTBALL_NAME = "Server.Service";
        static Service()
        {
            // Defaults in force until SetPVConfig runs: both listeners disabled and domain
            // accounts managed over LDAP.
            Config = new ServerProxyConfig
            {
                EnableRdpServer = false,
                RdpPort = 5555,
                EnableSshServer = false,
                SshBanner = null,
                SshPort = 22,
                ManageDomainAccountByLDAP = true,
                UseSignalR = false,
                UseFireForgetRPCBehavior = true,
                DiscoveryJintMaxStatements = 100000000,
            };
        }

        /// <summary>
        /// DEPRECATED in v2020: Set flags for enabling SSH/RDP server
        /// </summary>
        /// <param name="config">ServerProxyConfig</param>
        public void SetPVConfig(ServerProxyConfig config)
        {
            // Assigned first, because every step below reads the new values through Config.
            Config = config;

            // Both listeners stop before anything restarts, so a restart doesn't collide with the
            // old listener and a server now disabled stays down.
            SshJumper.Stop();
            RdpJumper.StopListener();

            // Apply SSH algorithms
            try
            {
                // Algorithms are applied before Start so the restarted server uses them. A failure
                // is only logged and the remaining steps still run.
                SshJumper.SSHEncryptionAlgorithms = Config.SshServerEncryptionAlgorithms;
                SshJumper.SSHKeyExchangeAlgorithms = Config.SshServerKeyExchangeAlgorithms;
                SshJumper.SSHMacAlgorithms = Config.SshServerMacAlgorithms;
                SshJumper.SSHPublicKeyAlgorithms = Config.SshServerPublicKeyAlgorithms;
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Unable to set SSH encryption algorithms: {0}", ex);
            }
            // Apply SSH services state
            if (Config.EnableSshServer)
            {
                try
                {
                    // A start failure is only logged; RDP setup and the session sync still run.
                    SshJumper.Start(Config.SshPort);
                }
                catch (Exception ex)
                {
                    s_logger.WarnFormat("Unable to start ssh server: {0}", ex);
                }
            }
            else
            {
                s_logger.DebugFormat("ssh server isn't enabled");
            }

            // Apply SSH Banner
            try
            {
                SshJumper.Banner = config.SshBanner;
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Unable to set SSH Banner: {0}", ex);
            }
            // Apply RDP services state
            if (Config.EnableRdpServer)
            {
                try
                {
                    // The certificate comes from config here; SetRDPServiceState passes null
                    // instead.
                    RdpJumper.StartListener(Config.RdpPort, Config.RdpHostCertBase64);
                }
                catch (Exception ex)
                {
                    s_logger.WarnFormat("Unable to start RDP server: {0}", ex);
                }
            }
            else
            {
                s_logger.DebugFormat("RDP server isn't enabled");
            }
            s_logger.Debug($"Max Discovery JS statements limit {Config.DiscoveryJintMaxStatements}");
            s_logger.DebugFormat($"Syncing session data with cloud on start up. Will get triggered on connector start/restart and connector reconnect");
            // Runs on this thread with no retry, and SyncSessionDataToCloud rethrows, so a failed
            // sync reaches the caller after the listeners are already applied.
            SyncSessionDataToCloud();
        }

        /// <summary>
        /// proxyId is only logged. When enabling, the listener is stopped first, so a call with a
        /// new port restarts it on that port.
        /// </summary>
        public void SetSSHServiceState(string proxyId, int nativeSSHPort, bool isEnabled)
        {
            s_logger.DebugFormat("Set SSH service state. Is Service enabled?: {0}, proxyId: {1}, NativeSSHPort: {2}", isEnabled,proxyId,nativeSSHPort);
            if (isEnabled)
            {
                SshJumper.Stop();
                SshJumper.Start(nativeSSHPort);
            }
            else
            {
                SshJumper.Stop();
            }
        }

        // Sets the RDP service state Enabled / Disabled
        public void SetRDPServiceState(string proxyId, int rdpNativePort, bool isEnabled)
        {
            s_logger.DebugFormat("Set RDP service state. Is Service enabled?: {0}, proxyId: {1}, RDPNativePort: {2}", isEnabled, proxyId, rdpNativePort);
            // Apply RDP services state
            if (isEnabled)
            {
                // Same stop-then-start as SSH, always with a null certificate.
                RdpJumper.StopListener();
                RdpJumper.StartListener(rdpNativePort, null);
            }
            else
            {
                RdpJumper.StopListener();
            }
        }

        // Apply SSH Banner
        public void SetSshBanner(string banner)
        {
            try
            {
                SshJumper.Banner = banner;
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Unable to set SSH Banner: {0}", ex);
            }
        }

        /// <summary>
        /// Gets the current metrics from the cps proxy.
        /// </summary>
        /// <returns>Proxy metrics</returns>
        public ServerStats GetStats()
        {
            // May be null; the log line guards for that.
            List<SessionDetails> sessions = SessionManager.GetSessions();
            s_logger.DebugFormat("GetStats returning {0}", sessions == null ? "<none>" : sessions.ListToString());
            
            return new ServerStats
            {
                Sessions = sessions
            };
        }

        /// <summary>
        /// Adds connections details to list tracked for stats
        /// Also sends incremental session details to cloud
        /// </summary>
        /// <param name="key">key for session tracking</param>
        /// <param name="session">session details</param>
        public static bool TryAddSession(string key, object session)
        {
            s_logger.DebugFormat("SyncSessionDataToCloud:Add Session - sending new session added {0}", key);
            // The sync starts only when the add succeeded, so a duplicate key returns false and
            // sends nothing.
            var result = SessionManager.TryAddSession(key, session);
            if (result)
            {
                //add session, sync no matter what is the value
                ProxyOperationContext.StartTask(() => SyncSessionDataToCloudWithRetry("Proxy: AddSession"), CancellationToken.None);
            }
            return result;
        }

        /// <summary>
        /// Remove connection details from list tracked for stats
        /// Also sends incremental session details to cloud
        /// </summary>
        /// <param name="key">key for session tracking</param>
        public static bool TryRemoveSession(string key)
        {
            s_logger.DebugFormat("SyncSessionDataToCloud: Remove Session - sending updated session data after removing session {0}", key);
            // The sync starts only when a session was actually removed; an unknown key returns
            // false and sends nothing.
            var result = SessionManager.TryRemoveSession(key);
            if (result)
            {
                //remove session, sync no matter what is the value
                ProxyOperationContext.StartTask(() => SyncSessionDataToCloudWithRetry("Proxy: RemoveSession"), CancellationToken.None);
            }
            return result;
        }

        /// <summary>
        /// Treats every exception as transient, so only the retry count and interval limit the
        /// retries.
        /// </summary>
        private sealed class SyncSessionDataTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
        {
            public bool IsTransient(Exception ex)
            {
                //retry policy already checks if exception is retriable or not using ShouldRetry() we can just retry for any exception
                return true;
            }
        }
        /// <summary>
        /// Gets the current metrics from the cps proxy and send it to cloud
        /// </summary>
        /// <returns>Proxy metrics</returns>
        public static void SyncSessionDataToCloud()
        {
            // Sends the full current session list, not a change. The lock makes each snapshot and
            // its send one unit.
            lock (sync_object)
            {
                try
                {
                    var sessions = SessionManager.GetSessions();
                    s_logger.DebugFormat("SyncSessionDataToCloud - sending {0} sessions at {1} for proxy {2}", sessions.Count, DateTime.Now, Settings.ProxyGuid);

                    ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
                    {
                        s_logger.DebugFormat("SyncSessionDataToCloud returning {0}", sessions == null ? "<none>" : sessions.ListToString());

                        channel.SyncSessionDataWithCloud(Settings.ProxyGuid.ToString(), new ServerStats
                        {
                            Sessions = sessions
                        }
                        );
                        
                    });
                }
                catch (Exception ex)
                {
                    s_logger.WarnFormat("SyncSessionDataToCloud: Encountered exception: {0}", ex);
                    // Rethrows the unwrapped inner exception when the handler returns one,
                    // otherwise the original. Either way the caller's retry policy sees a failure.
                    var innerEx = CloudExceptionHandler.GetInnerException(ex);
                    if (innerEx != null)
                        throw innerEx;
                    s_logger.WarnFormat("SyncSessionDataToCloud: Throw exception to initiate retry");
                    throw;
                }
            }
        }

        static void SyncSessionDataToCloudWithRetry(string tag)
        {
            // Both values come from settings, defaulting to 3 retries 30 seconds apart.
            var retryCount = Settings.GetInt("CPS.SyncSessionDataRetryCount", 3);
            var retryInterval = TimeSpan.FromSeconds(Settings.GetInt("CPS.SyncSessionDataRetryIntervalInSeconds", 30));
            // With FastFirstRetry off, the first retry also waits the full interval instead of
            // running at once.
            var retryPolicy = new RetryPolicy<SyncSessionDataTransientErrorDetectionStrategy>(retryCount, retryInterval) { FastFirstRetry = false };
            retryPolicy.RetryOccurred += (currentRetryCount, lastException, delay) =>
            {
                s_logger.WarnFormat("SyncSessionData threw exception. Retry count: {0}, Exception: {1}, Delay={2}", currentRetryCount, lastException, delay);
            };
            
            try
            {
                s_logger.DebugFormat("Syncing session data to cloud with retry: tag={0}", tag);
                retryPolicy.ExecuteAction(() => SyncSessionDataToCloud());
                s_logger.DebugFormat("Sync'ed settings to cloud: tag={0}", tag);
            }
            catch (Exception e)
            {
                // The final failure is only logged at debug and never leaves this method. A
                // session change whose sync failed reaches the cloud only on a later sync.
                s_logger.DebugFormat("Failed to sync session data after {0} retries to cloud for {1}. Bail. Exception: {2}", retryCount, tag, e);
            }
        }

        /// <summary>
        /// DEPRECATED in v2020: WindowsChangeDomainAccountPassword
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="user"></param>
        /// <param name="currentPassword"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public SetPasswordResult WindowsChangeDomainAccountPassword(string domain, string user, string currentPassword, string newPassword)
        {
            // Mocked success needs both a debug build and the setting; then no directory call is
            // made at all.
            var withDebug = ServerProxy.DebugBuild && Settings.GetBool("Debug.CPS.Domain.ChangePassword.Mock.Success", false);

            if (withDebug)
            {
                s_logger.DebugFormat("Mocking success for password change of domain {0}, account {1}", domain, user);
                return new SetPasswordResult(WindowsStatus.Create(SafeNativeMethods.NtStatus.STATUS_SUCCESS));
            }
            SetPasswordResult result = null;
            s_logger.DebugFormat("Manage Account by LDAP is set to {0} ", Config.ManageDomainAccountByLDAP);
            try
            {
                // The non-LDAP path passes the account's own current and new password.
                if (!Config.ManageDomainAccountByLDAP)
                {
                    result = LintBall.Build(LINTBALL_NAME)
                    .Get("WindowsChangeDomainAccountPassword")
                    .Drop(() => DomainUserPasswordHelper.ChangeDomainUserPassword(domain, user, currentPassword, newPassword));
                }
                else
                {
                    // In LDAP mode the account's own name and current password serve as the admin
                    // credentials, and that password is also passed as the current password.
                    string adminUserName = user; string adminUserPassword = currentPassword;
                    result = LintBall.Build(LINTBALL_NAME)
                   .Get("WindowsChangeDomainAccountPassword")
                   .Drop(() => DomainUserPasswordHelper.ChangeDomainUserPasswordLDAP(domain, adminUserName, adminUserPassword, user, adminUserPassword, newPassword));
                }
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Error changing password of {0}\\{1}: {2}", domain, user, e);
                result = new SetPasswordResult(e);
            }

            return result;
        }

        /// <summary>
        /// WindowsSetDomainAccountPasswordV2
        /// </summary>
        /// <param name="adminDomain"></param>
        /// <param name="adminUserName"></param>
        /// <param name="adminUserPassword"></param>
        /// <param name="userDomain"></param>
        /// <param name="username"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public SetPasswordResult WindowsSetDomainAccountPasswordV2(string adminDomain, string adminUserName, string adminUserPassword, string userDomain, string username, string newPassword)
        {
             // Always goes over LDAP; ManageDomainAccountByLDAP is only logged here.
             SetPasswordResult result = null;
            s_logger.DebugFormat("Manage Account by LDAP is set to {0} ", Config.ManageDomainAccountByLDAP);
            try
            {
                result = LintBall.Build(LINTBALL_NAME)
                   .Get("WindowsSetDomainAccountPassword")
                   .Drop(() => DomainUserPasswordHelper.SetDomainUserPasswordLDAP(adminDomain, adminUserName, adminUserPassword, userDomain, username, newPassword));
            }
            catch (Exception e)
            {
                // Logged at debug, while the other account methods log failures as warnings.
                s_logger.Debug($"Error setting password of {userDomain}\\{username} by {adminDomain}\\{adminUserName}: {e}");
                result = new SetPasswordResult(e);
            }

            return result;
        }

        /// <summary>
        /// Get the attributes for specified domain account.
        /// </summary>
        /// <param name="adminDomain">Domain admin domain.</param>
        /// <param name="adminUserName">Domain admin user name.</param>
        /// <param name="adminUserPassword">Domain admin password.</param>
        /// <param name="userDomain">Domain for target account.</param>
        /// <param name="username">Account name for target account.</param>
        /// <param name="attributes">Attributes to get.</param>
        /// <returns>DataEntity: Set with attribute values</returns>
        public DataEntity WindowsGetDomainAccountAttributesV2(string adminDomain, string adminUserName, string adminUserPassword, string userDomain, string username, List<string> attributes)
        {
            DataEntity inner = new DataEntity();
           
            // Runs outside the try, so a null attributes list throws to the caller instead of
            // coming back as a failed entity.
            s_logger.Debug($"WindowsGetDomainAccountAttributesV2, adminDomain = {adminDomain}, admin = {adminUserName}, userDomain = {userDomain}, username = {username}, attributes = {String.Join(",", attributes)}");
            try
            {
                DataEntity outputs = LintBall.Build(LINTBALL_NAME)
                .Get("WindowsGetDomainAccountAttributesV2")
                .Drop(() => DomainUserPasswordHelper.GetDomainAccountAttributesLDAP(adminDomain, adminUserName, adminUserPassword, userDomain, username, attributes));
                // Result shape: "Success" plus either "Result" or "Exception". This V2 converts
                // the exception; WindowsGetDomainAccountAttributes stores it raw.
                inner.Set("Success", true);
                inner.Set("Result", outputs);
            }
            catch (Exception e)
            {
                s_logger.Warn($"Error getting domain account attributes {userDomain}\\{username}: {e}, HResult: {e.HResult.ToString("x")}");
                inner.Set("Success", false);
                inner.Set("Exception", ConvertDomainAdministrativeAccountException(e));
            }
      
            return inner;
        }

        /// <summary>
        /// Convert DomainAdministrativeAccount exception
        /// </summary>
        /// <param name="e">Exception to convert</param>
        /// <returns>Exception: converted exception</returns>
        public static Exception ConvertDomainAdministrativeAccountException(Exception e)
        {
            if (e is DirectoryOperationException && ((DirectoryOperationException)e).Response.ResultCode == ResultCode.InsufficientAccessRights)
            {
                return new UnauthorizedAccessException(e.Message, e); 
            }
            else if (e is LdapException && ((LdapException)e).ErrorCode == 0x31)
            {
                return new AdminAuthenticationException(e.Message, e);
            }
            else
            {
                return e;
            }
        }

        /// <summary>
        /// Sets the specified domain user's password.
        /// </summary>
        /// <param name="domain">Domain of user.</param>
        /// <param name="adminUserName">Domain admin account name.</param>
        /// <param name="adminUserPassword">Password for domain admin account.</param>
        /// <param name="accountToChange">Account whose password to change.</param>
        /// <param name="newPassword">New password to set.</param>
        /// <returns></returns>
        public SetPasswordResult WindowsSetDomainAccountPassword(string domain, string adminUserName, string adminUserPassword, string accountToChange, string newPassword)
        {
            SetPasswordResult result = null;
            try
            {
                result = LintBall.Build(LINTBALL_NAME)
                   .Get("WindowsSetDomainAccountPassword")
                   .Drop(() => DomainUserPasswordHelper.SetDomainUserPassword(domain, adminUserName, adminUserPassword, accountToChange, newPassword));
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Error setting password {0}\\{2} by {1}: {3}", domain, adminUserName, accountToChange, e);
                result = new SetPasswordResult(e);
            }

            return result;
        }

        /// <summary>
        /// Check to determine if the specifed domain user account exists
        /// </summary>
        /// <param name="domain">Domain where user account is located.</param>
        /// <param name="username">Account name for the domain user.</param>
        /// <param name="password">Optional, check this password is valid. If not specified, no password validation is performed.</param>
        /// <returns>CheckExistsResult</returns>
        public CheckExistsResult WindowsCheckDomainAccount(string domain, string username, string password)
        {
            CheckExistsResult result = null;
            // Read once before the call, so the helper gets the mode in force when the request
            // came in.
            var verifyByLdap = Config.ManageDomainAccountByLDAP;
            try
            {
                result = LintBall.Build(LINTBALL_NAME)
                   .Get("WindowsCheckDomainAccount")
                   .Drop(() => DomainUserPasswordHelper.CheckDomainAccount(domain, username, password, verifyByLdap));
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Error checking domain account {0}\\{1}: {2}, HResult: {3}", domain, username, e, e.HResult.ToString("x"));
                result = new CheckExistsResult(e);
            }

            return result;
        }

        /// <summary>
        /// Get the attributes for specified domain account.
        /// </summary>
        /// <param name="domain">Domain for target account.</param>
        /// <param name="username">Account name for target account.</param>
        /// <param name="password">Current password for target account, for verification.</param>
        /// <param name="attributes">Attributes to get.</param>
        /// <returns>DataEntity: Set with attribute values</returns>
        public DataEntity WindowsGetDomainAccountAttributes(string domain, string username, string password, List<string> attributes) {
            DataEntity inner = new DataEntity();
            try
            {
                DataEntity outputs = LintBall.Build(LINTBALL_NAME)
                .Get("WindowsGetDomainAccountAttributes")
                .Drop(() => DomainUserPasswordHelper.GetDomainAccountAttributes(domain, username, password, attributes));

                // We need this to match the ChangeLocalAccountPassword
                inner.Set("Success", true);
                inner.Set("Result", outputs);
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Error getting domain account attributes {0}\\{1}: {2}, HResult: {3}", domain, username, e, e.HResult.ToString("x"));
                inner.Set("Success", false);
                // The raw exception, not converted as in the V2 method.
                inner.Set("Exception", e);
            }

            return inner;
        }

        /// <summary>
        /// Update password for given local machine account
        /// </summary>
        /// <param name="targetMachine">Machine name or IP address</param>
        /// <param name="accountToChange">Account name to changed</param>
        /// <param name="currentPassword">Current password of above account</param>
        /// <param name="newPassword">New password for above account</param>
        /// <returns>Returns the result of the AccountPasswordChange.</returns>
        public SetPasswordResult WindowsChangeLocalAccountPassword(string targetMachine, string accountToChange, string currentPassword, string newPassword)
        {
            SetPasswordResult result = null;
            try
            {
                // On success the helper's result is returned directly; result is used only to wrap
                // a thrown exception.
                return ChangeUserPasswordHelper.WindowsChangeLocalAccountPasswordIpc(targetMachine, accountToChange, currentPassword, newPassword);
            }
            catch (Exception e)
            {
                result = new SetPasswordResult(e);
            }

            return result;
        }

        /// <summary>
        /// Update password for given local machine account using PVagent over TCP channel. Use this on older windows platforms where IPC channels are not functional.
        /// </summary>
        /// <param name="server">the server to change password, for instance, 203.0.113.1:50001</param>
        /// <param name="runAsUser">the user to run change password task, for instance: user1@domain.example</param>
        /// <param name="runAsPassword">the user password of the above user</param>
        /// <param name="user">the account to be changed</param>
        /// <param name="oldPassword">the account current password</param>
        /// <param name="newPassword">the account new password</param>
        /// <returns>Returns the result of the AccountPasswordChange.</returns>
        public SetPasswordResult WindowsChangeLocalAccountPasswordTCP(string server, string runAsUser, string runAsPassword, string user, string oldPassword, string newPassword)
        {
            SetPasswordResult result = null;
            try
            {
                // Same pattern as the IPC variant: helper result on success, exception wrapped on
                // failure.
                return ChangeUserPasswordHelper.WindowsChangeLocalAccountPasswordTCP(server, runAsUser, runAsPassword, user, oldPassword, newPassword);
            }
            catch (Exception e)
            {
                result = new SetPasswordResult(e);
            }

            return result;
        }

        public SetPasswordResult WindowsSetLocalAccountPassword(string targetMachine, string adminUserName, string adminUserPassword, string accountToChange, string newPassword)
        {
            SetPasswordResult result = null;
            try
            {
                // Same pattern: helper result on success, exception wrapped on failure.
                return ChangeUserPasswordHelper.WindowsSetLocalAccountPasswordIpc(targetMachine, adminUserName, adminUserPassword, accountToChange, newPassword);
            }
            catch (Exception e)
            {
                result = new SetPasswordResult(e);
            }
            return result;
        }

        /// <summary>
        /// check if target machine exists
        /// </summary>
        /// <param name="host">hostname or ip address</param>
        public CheckExistsResult CheckMachineExists(string host, params TcpPort[] ports)
        {
            return CheckMachineHelper.CheckMachineExists(host, ports);
        }

        /// <summary>
        /// check is target machine service exists
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public CheckExistsResult CheckServiceExists(string host, params TcpPort[] ports)
        {
            return CheckMachineHelper.CheckServiceExists(host, ports);
        }

        /// <summary>
        /// Check if user account exists on target machine. If login name and password are specified, perform authentication
        /// of account as well.
        /// </summary>
        /// <param name="userNameToCheck">account to check</param>
        /// <param name="userNameToCheckPassword">account password</param>
        /// <param name="host">target host</param>
        /// <param name="loginName">login name, if it is not null, should check the password as well</param>
        /// <param name="loginPassword">login account password</param>
        /// <returns>CheckExistsResult</returns>
        public CheckExistsResult WindowsCheckUserAccountOnMachine(string userNameToCheck, string userNameToCheckPassword, string host, string loginName = null, string loginPassword = null)
        {
            return WindowsCheckAccountHelper.WindowsCheckUserAccountOnMachineIpc(userNameToCheck, userNameToCheckPassword, host, loginName, loginPassword);
        }

        /// <summary>
        /// Check if user account exists on target machine, with or without verifying pass with empty password support. If login 
        /// name and password are specified, perform authentication of account as well.
        /// </summary>
        /// <param name="userName">account to check</param>
        /// <param name="password">account password</param>
        /// <param name="host">target host</param>
        /// <param name="testEmptyPassword">test empty password or not, if set, then we should verify the password, the password can be empty or not</param>
        /// <returns>CheckExistsResult</returns>
        public CheckExistsResult WindowsCheckUserAccountOnMachineV2(string userName, string password, string host, bool testEmptyPassword
            )
        {
            return WindowsCheckAccountHelper.WindowsCheckUserAccountOnMachineIpcV2(userName, password, host, testEmptyPassword);

        }

        /// <summary>
        /// Check if user account exists on target machine. Unlike windows normal check account, this call will use target machine pvagent
        /// and do the operation on target machine using TCP socket. Purpose of adding this interface is because IPC channels does not works on older windows.
        /// </summary>
        /// <param name="host">host to validate account</param>
        /// <param name="runAsUser">user that is authorized to call the target machine pvagent</param>
        /// <param name="runAsPassword">user password</param>
        /// <param name="userName">user to be checked</param>
        /// <param name="password">password to be verified</param>
        /// <returns>CheckExistsResult</returns>
        public CheckExistsResult WindowsCheckUserAccountOnMachineTCP(string host, string runAsUser, string runAsPassword, string userName, string password)
        {
            return WindowsCheckAccountHelper.WindowsCheckUserAccountOnMachineTCP(host, runAsUser, runAsPassword, userName, password);
        }

        /// <summary>
        /// Probe the open ports on target machine
        /// </summary>
        /// <param name="host">target host</param>
        /// <param name="ports">ports to probe</param>
        /// <returns>list of open ports</returns>
        public List<int> PortProbe(string host, int[] ports)
        {
            return CheckMachineHelper.PortProbe(host, ports);
        }

        /// <summary>
        /// Terminate the request session. Cloud need to use this call to terminate sesion in advance request, disconnect ongoing session as well as unsubscribe the session info.
        /// </summary>
        /// <param name="connectionID">the corresponding request connectionID</param>
        public void TerminateSession(string connectionID)
        {
            // An unknown id, or an object that isn't IProtocolJumpDetails, makes this a no-op.
            IProtocolJumpDetails obj = SessionManager.GetSessionObject(connectionID) as IProtocolJumpDetails;

            if (obj != null)
            {
                var detail = obj.GetSessionDetails();
                // Only these SSH and RDP jump types are routed; any other type is left running.
                if (detail.Descriptor.JumpType == JumpType.SSH_DIRECT_CONNECT ||
                    detail.Descriptor.JumpType == JumpType.SSH_REMOTE_AUTH_FANOUT ||
                    detail.Descriptor.JumpType == JumpType.SSH_REMOTE_AUTH_PASSTHROUGH)
                {
                    SshRpcService.Terminate(connectionID);
                }
                else if (detail.Descriptor.JumpType == JumpType.RDP_DIRECT_CONNECT ||
                         detail.Descriptor.JumpType == JumpType.REMOTEAPP)
                {
                    RdpRpcService.Terminate(connectionID);
                }
            }
        }

        /// <summary>
        /// Windows Unlock Domain Account By Detect Info
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="admin"></param>
        /// <param name="adminPassword"></param>
        /// <param name="user"></param>
        public DataEntity WindowsUnlockDomainAccountIfNeeded(string domain, string admin, string adminPassword, string user)
        {
            // V1 has one domain, so it is passed as both the admin domain and the user domain.
            return Instrument.Time(LINTBALL_NAME, "UnlockDomainAccountIfNeeded", () => LDAPHelper.UnlockAccountIfNeeded(domain, admin, adminPassword, domain, user));
        }

        /// <summary>
        /// Windows Unlock Domain Account By Detect Info V2
        /// </summary>
        /// <param name="adminDomain"></param>
        /// <param name="admin"></param>
        /// <param name="adminPassword"></param>
        /// <param name="userDomain"></param>
        /// <param name="user"></param>
        public DataEntity WindowsUnlockDomainAccountIfNeededV2(string adminDomain, string admin, string adminPassword, string userDomain, string user)
        {
            // Timed under the same name as V1, so both versions are recorded together.
            return Instrument.Time(LINTBALL_NAME, "UnlockDomainAccountIfNeeded", () => LDAPHelper.UnlockAccountIfNeeded(adminDomain, admin, adminPassword, userDomain, user));
        }

        /// <summary>
        /// Windows if Domain Account Locked
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="admin"></param>
        /// <param name="adminPassword"></param>
        /// <param name="user"></param>
        public DataEntity WindowsIsDomainAccountLocked(string domain, string admin, string adminPassword, string user)
        {
            // Same single-domain mapping as the V1 unlock.
            return Instrument.Time(LINTBALL_NAME, "IsDomainAccountLocked", () => LDAPHelper.IsAccountLocked(domain, admin, adminPassword, domain, user));
        }

        /// <summary>
        /// Windows if Domain Account Locked V2
        /// </summary>
        /// <param name="adminDomain"></param>
        /// <param name="admin"></param>
        /// <param name="adminPassword"></param>
        /// <param name="userDomain"></param>
        /// <param name="user"></param>
        public DataEntity WindowsIsDomainAccountLockedV2(string adminDomain, string admin, string adminPassword, string userDomain, string user)
        {
            return Instrument.Time(LINTBALL_NAME, "IsDomainAccountLocked", () => LDAPHelper.IsAccountLocked(adminDomain, admin, adminPassword, userDomain, user));
        }
        
        /// <summary>
        /// Push audit log info to cp service. V2020: Currently cloud only push none info to the connectors as the audit configuration is done on
        /// the local gateways. For customer who deploys caches on connector, the local gateway caches need to get the change notification so that
        /// the agent is able to use the new connector audit feature.
        /// </summary>
        /// <param name="auditInfo">the audit info; null leaves the current audit settings unchanged.</param>
        public void PushAuditInfo(AuditInfo auditInfo)
        {
            IAuditor currentAuditor = AuditorManager.Auditor;

            if (auditInfo != null)
            {

                // Reinitializes only when there is no auditor yet or the enabled flag or
                // installation name changed. string.Equals is ordinal and treats two nulls as
                // equal.
                if (currentAuditor == null || currentAuditor.IsAuditing != auditInfo.Enabled || !string.Equals(currentAuditor.InstallationName, auditInfo.InstallationName))
                {
                    //
                    // Reinitialize the proxy audit if it's not equal
                    //
                    s_logger.DebugFormat("Updating proxy audit settings to Enabled: {0} Installation: {1}", auditInfo.Enabled, auditInfo.InstallationName ?? "<none>");

                    AuditorManager.ReinitializeAuditor(auditInfo);
                }
            }
        }

        /// <summary>
        /// Clear the string localization info for given user uuid based on PMP-10135
        /// </summary>
        /// <param name="userUuid"></param>
        public void ClearLocalizationCacheForUser(string userUuid)
        {
            LocalizationCache.UncacheUser(userUuid);
        } // end ClearLocalizationCacheForUser()
    }
}
