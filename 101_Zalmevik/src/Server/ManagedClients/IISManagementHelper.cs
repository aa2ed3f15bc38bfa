/*
 * Starts, stops, restarts, lists and queries IIS application pools on a remote host, and changes
 * their identity. Each public method impersonates the supplied account through
 * Impersonator.PerformNetworkActionNewCredentials. Inside that action it opens a ServerManager on
 * the host and disposes it before returning, so no connection survives between calls. Single pools
 * are resolved by name through FindApplicationPool. The state these methods share is the logger
 * and MaximumStatusWaitTime, which the static constructor reads once and which bounds how long
 * RestartApplicationPool waits for a stop.
 */
namespace Zalmevik.Server.ManagedClients
{
    using Microsoft.Web.Administration;
    using log4net;
    #region ---------- Using ----------
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Zalmevik.Dravonex.Core;
    using Zalmevik.Cloud.Core.ProxyLib;
    using Zalmevik.Server.Interface;
    #endregion

    /// <summary>
    /// Utility class for IIS management.
    /// </summary>
    public class IISManagementHelper  
    {
        #region ---------- Static Fields ----------
        private static ILog m_logger = LogManager.GetLogger("IISManagementHelper");
        #endregion

        #region ---------- Static helper functions ----------
        private const string MAXIMUMSTATUSWAITTIMENAME = "MaximumStatusWaitTime";

        /// <summary>
        /// Upper bound on the one-second polls in RestartApplicationPool. The static constructor
        /// passes this initial 20 to Settings.GetInt as the default for the MaximumStatusWaitTime
        /// setting and stores the result.
        /// </summary>
        private static int MaximumStatusWaitTime = 20;
        static IISManagementHelper()
        {
            MaximumStatusWaitTime = Settings.GetInt(MAXIMUMSTATUSWAITTIMENAME, MaximumStatusWaitTime);
        }

        /// <summary>
        /// Shared body for StartApplicationPool and StopApplicationPool. It impersonates, opens the
        /// remote manager, resolves the pool and hands it to action while the manager is still
        /// open. The manager is disposed as soon as action returns, so action must finish its work
        /// inside that call.
        /// </summary>
        private static void ProcessApplicationPool(string pool, string username, string password, string host, string domain, Action<ApplicationPool> action)
        {
            Impersonator.PerformNetworkActionNewCredentials(username, domain, password, false, () =>
            {
                using (var mgr = ServerManager.OpenRemote(host))
                {
                    var p = FindApplicationPool(mgr.ApplicationPools, pool);
                    action(p);
                }
            });
        }

        /// <summary>
        /// Matches names case-insensitively and takes the first hit. A miss is logged at debug
        /// level and raised as IISApplicationPoolNotFoundException, which
        /// IISManagementService.DoAction returns to the cloud as data rather than rethrowing.
        /// </summary>
        private static ApplicationPool FindApplicationPool(ApplicationPoolCollection pools, string pool)
        {
            var p = pools.FirstOrDefault(x => string.Compare(x.Name, pool, true) == 0);
            if (p == null)
            {
                m_logger.DebugFormat("application pool not found {0}", pool);
                throw new IISApplicationPoolNotFoundException();
            }
            return p;
        }
        #endregion

        #region ---------- Static apis ----------
        /// <summary>
        /// Returns once Stop has been issued. Unlike RestartApplicationPool, it does not poll until
        /// the pool reports Stopped.
        /// </summary>
        public static void StopApplicationPool(string pool, string username, string password, string host, string domain)
        {
            m_logger.DebugFormat("Stopping application pool: {0}, username: {1}, host: {2}, domain: {3}", pool, username, host, domain);
            ProcessApplicationPool(pool, username, password, host, domain, appPool =>
            {
                m_logger.DebugFormat("Stopping pool: {0}", appPool.Name);
                appPool.Stop();
            });
        }

        public static void StartApplicationPool(string pool, string username, string password, string host, string domain)
        {
            m_logger.DebugFormat("Starting application pool: {0}, username: {1}, host: {2}, domain: {3}", pool, username, host, domain);
            ProcessApplicationPool(pool, username, password, host, domain, appPool =>
            {
                m_logger.DebugFormat("Starting pool: {0}", appPool.Name);
                appPool.Start();
            });
        }

        /// <summary>
        /// Stops the pool, waits for it to report Stopped, then starts it. It opens the manager
        /// itself because the polling loop re-reads pools from mgr, and ProcessApplicationPool does
        /// not pass mgr to its action.
        /// </summary>
        public static void RestartApplicationPool(string pool, string username, string password, string host, string domain)
        {
            m_logger.DebugFormat("Restarting application pool: {0}, username: {1}, host: {2}, domain: {3}", pool, username, host, domain);
            Impersonator.PerformNetworkActionNewCredentials(username, domain, password, false, () =>
            { 
                using (var mgr = ServerManager.OpenRemote(host))
                {
                    var p = FindApplicationPool(mgr.ApplicationPools, pool);
                    m_logger.DebugFormat("PppPool Status : {0}", p.State);
                    // A pool that is already Stopped, or whose state is Unknown, skips the stop
                    // and the wait and goes straight to Start.
                    if (
                        p.State != ObjectState.Stopped
                        && p.State != ObjectState.Unknown
                        )
                    {
                        m_logger.DebugFormat("Stopping application pool: {0}, username: {1}, host: {2}, domain: {3} ", pool, username, host, domain);
                        p.Stop();
                        // i runs from 0 to MaximumStatusWaitTime inclusive. With the value 20 that
                        // gives up to 21 state checks and about 21 seconds of waiting, because a
                        // one-second delay follows each check that has not yet seen Stopped.
                        for (int i = 0; i <= MaximumStatusWaitTime; i++)
                        {
                            // Re-resolves the pool each pass to read a current State. p then holds
                            // the last fetched object, and both the check after the loop and Start
                            // use it.
                            p = FindApplicationPool(mgr.ApplicationPools, pool);
                            if (p.State == ObjectState.Stopped)
                            {
                                break;
                            }
                            Task.Delay(1000).Wait();
                        }

                        // If the pool is still not Stopped after the last poll, this throws
                        // IISApplicationPoolNotStopped and Start is never called.
                        if (p.State  != ObjectState.Stopped)
                        {
                            m_logger.DebugFormat("Failed to stop the application pool: {0}, username: {1}, host: {2}, domain: {3} ", pool, username, host, domain);
                            throw new IISApplicationPoolNotStopped();
                        }
                    }

                    m_logger.DebugFormat("Starting application pool: {0}, username: {1}, host: {2}, domain: {3}", pool, username, host, domain);
                    p.Start();
                }
            });
        }

        /// <summary>
        /// Returns one CPSApplicationPool per pool on the host, or an empty list when there are
        /// none. The list is filled inside the impersonated action and becomes this method's result
        /// through PerformNetworkActionNewCredentials.
        /// </summary>
        public static List<CPSApplicationPool> GetApplicationPools(string username, string password, string host, string domain)
        {
            m_logger.DebugFormat("Getting all application pools, Username {0}, host: {1}, domain: {2}", username, host, domain);
            var poolList = new List<CPSApplicationPool>();
           
            return Impersonator.PerformNetworkActionNewCredentials(username, domain, password, false, () =>
            {
                using (var mgr = ServerManager.OpenRemote(host))
                {
                    var pools = mgr.ApplicationPools;
                    string ident = String.Empty;
                    foreach (var pool in pools)
                    {
                        m_logger.DebugFormat("Name : {0}, State : {1}, IdentityType : {2}", pool.Name, pool.State, pool.ProcessModel.IdentityType);
                        if (pool.ProcessModel.IdentityType == ProcessModelIdentityType.SpecificUser)
                        {
                            m_logger.DebugFormat("App Pool {0} is running as specific user {1}", pool.Name, pool.ProcessModel.UserName);
                            ident = pool.ProcessModel.UserName;
                        }
                        else
                        {
                            // Pools not set to SpecificUser report the enum name instead. For
                            // example, a pool using ApplicationPoolIdentity gets the string
                            // "ApplicationPoolIdentity".
                            ident = pool.ProcessModel.IdentityType.ToString();
                        }
                        
                        poolList.Add(
                            new CPSApplicationPool()
                            {
                                Name = pool.Name,
                                State = pool.State.ToString(),
                                IdentityType = ident
                            }
                            );
                    }
                    return poolList;
                }
            });
        }

        /// <summary>
        /// Fills only Name and State; IdentityType stays unset here, unlike in GetApplicationPools.
        /// </summary>
        public static CPSApplicationPool GetApplicationPool(string pool, string username, string password, string host, string domain)
        {
            m_logger.DebugFormat("Getting application pool. Username {0}, host: {1}, domain: {2}, pool {3}", username, host, domain, pool);
            return Impersonator.PerformNetworkActionNewCredentials(username, domain, password, false, () =>
            {
                using (var mgr = ServerManager.OpenRemote(host))
                {
                    var p = FindApplicationPool(mgr.ApplicationPools, pool);
                    return new CPSApplicationPool()
                    {
                        Name = p.Name,
                        State = p.State.ToString(),
                    };
                }
            });
        }

        /// <summary>
        /// Switches the pool to SpecificUser with the given account and password. The caller's own
        /// credentials only open the connection. The debug line logs the new user name but not its
        /// password.
        /// </summary>
        public static void SetApplicationPoolProcessModelIdentity(string pool, string username, string password, string host, string domain,
            string poolUserName, string poolUserPassword)
        {
            m_logger.DebugFormat("Setting application pool identity. Username {0}, host: {1}, domain: {2}, pool {3}, new user {4}", username, host, domain, pool, poolUserName);
            Impersonator.PerformNetworkActionNewCredentials(username, domain, password, false, () =>
            {
                using (var mgr = ServerManager.OpenRemote(host))
                {
                    var p = FindApplicationPool(mgr.ApplicationPools, pool);
                    p.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                    p.ProcessModel.UserName = poolUserName;
                    p.ProcessModel.Password = poolUserPassword;
                    // Without this call the ProcessModel changes stay only in the in-memory
                    // ServerManager, and they are lost when it is disposed.
                    mgr.CommitChanges();
                }
            });
        }
        #endregion
    }
}
