/*
 * Lists, queries, starts, stops, restarts and reconfigures Windows services on a given host. Each
 * public operation is wrapped in ImpersonateHelper.RunAsNewCredentials so the service control
 * calls run under the supplied account. Public RPC methods open a ServiceController for the named
 * service and host, then hand off to the private Start and Restart helpers, which check the
 * current status first so that a service already in the target state is left alone. Service
 * listings are flattened into DataEntity records, with each logon account read through
 * QueryServiceConfig, while SetCreds writes a new account and password through
 * ChangeServiceConfig.
 */
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Interface;
using Zalmevik.Server.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace Zalmevik.Server.ManagedClients
{
    public class WinService : CloudOnlyRpcController, IWinService
    {
        /// <summary>
        /// All-ones value passed to ChangeServiceConfig for the numeric settings, which tells the
        /// API to keep the existing setting.
        /// </summary>
        private const uint SERVICE_NO_CHANGE = uint.MaxValue;

        /// <summary>
        /// Instance entry point; it always includes user services, because the overload it calls
        /// passes false for the skip flag.
        /// </summary>
        public List<DataEntity> GetServices(string user, string password, string host)
        {
            return GetWindowsServices(user, password, host);
        }

        public static List<DataEntity> GetWindowsServices(string user, string password, string host)
        {
            return GetWindowsServices(user, password, host, false);
        }

        /// <summary>
        /// Enumerates the services on host under the given credentials and returns one DataEntity
        /// per service with DisplayName, ServiceName, Status, CanStop and runas (the logon
        /// account). When skipUserServices is true, services whose type equals either of the two
        /// numeric values below are left out.
        /// </summary>
        public static List<DataEntity> GetWindowsServices(string user, string password, string host, bool skipUserServices)
        {
            return ImpersonateHelper.RunAsNewCredentials(user, password, () =>
            {
                List<DataEntity> result = new List<DataEntity>();
                // Enum.Parse on a numeric string yields that raw number as a ServiceType even if
                // no named member has that value, so the skip test is exact value equality and a
                // type carrying any extra bits would not match.
                foreach (ServiceController svc in ServiceController.GetServices(host))
                {
                    // skip user services
                    if (skipUserServices &&
                         (svc.ServiceType == (ServiceType)Enum.Parse(typeof(ServiceType), "208") // UserOwnProcess
                         || svc.ServiceType == (ServiceType)Enum.Parse(typeof(ServiceType), "224") // UserShareProcess
                        )
                       )
                    {
                        continue;
                    }
                    var de = new DataEntity();
                    de.Set("DisplayName", svc.DisplayName);
                    de.Set("ServiceName", svc.ServiceName);
                    de.Set("Status", svc.Status);
                    de.Set("CanStop", svc.CanStop);
                    try
                    {
                        // Any exception while reading the configuration, such as ExternalException
                        // when the query is refused, drops this service from the result through
                        // the continue below; the finally block still disposes the controller.
                        var q = GetServiceConfig(svc.ServiceHandle);
                        de.Set("runas", q.lpServiceStartName);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    finally
                    {
                        // Runs on both paths, so on success the controller is disposed before the
                        // entity is added; the entity already holds the values read above.
                        svc.Dispose();
                    }

                    result.Add(de);
                }
                return result;
            });
        }

        /// <summary>
        /// Returns a DataEntity holding only Status; the entity is filled inside the delegate and
        /// handed back through the generic RunAsNewCredentials overload.
        /// </summary>
        public DataEntity GetServiceStatus(string user, string password, string host, string service)
        {
            var de = new DataEntity();
            return ImpersonateHelper.RunAsNewCredentials(user, password,
                () =>
                {
                    using (ServiceController sc = new ServiceController(service, host))
                    {
                        de.Set("Status", sc.Status);
                        return de;
                    }
                });
        }

        /// <summary>
        /// Stops the service only when it is Running or StartPending; in any other state, including
        /// Paused, the call does nothing and raises no error. With sync true it blocks until
        /// Stopped, and WaitForStatus throws System.ServiceProcess.TimeoutException once timeout
        /// elapses.
        /// </summary>
        public void Stop(string user, string password, string host, string service, bool sync, TimeSpan timeout)
        {
            ImpersonateHelper.RunAsNewCredentials(user, password,
                 delegate ()
                 {
                     using (ServiceController sc = new ServiceController(service, host))
                     {
                         // CPS only allows a service to be stopped if it is running
                         if (sc.Status == ServiceControllerStatus.Running ||
                             sc.Status == ServiceControllerStatus.StartPending)
                         {
                             sc.Stop();
                             if (sync)
                             {
                                 sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                             }
                         }
                     }
                 });
        }

        /// <summary>
        /// Opens a controller for the named service and defers to the private Start, so a service
        /// that is already running, starting or paused is not touched.
        /// </summary>
        public void Start(string user, string password, string host, string service, bool sync, TimeSpan timeout)
        {
            ImpersonateHelper.RunAsNewCredentials(user, password,
                 delegate ()
                 {
                     using (ServiceController sc = new ServiceController(service, host))
                     {
                         Start(sc, sync, timeout);
                     }
                 });
        }

        /// <summary>
        /// Restarts a service and then returns its dependent services to the states they had
        /// beforehand. ServiceController.Stop also stops dependents, so their statuses are
        /// snapshotted before the restart. For example, a dependent that was Paused is started,
        /// waited on and paused again, while one that was Stopped stays stopped.
        /// </summary>
        public void Restart(string user, string password, string host, string service, TimeSpan timeout)
        {
            ImpersonateHelper.RunAsNewCredentials(user, password,
                delegate ()
                {
                    using (ServiceController sc = new ServiceController(service, host))
                    {
                        // DependentServices is read once and these same controller objects are
                        // used as dictionary keys and looped over again, so the lookups in the
                        // switch find the snapshot entries.
                        var dsvcs = sc.DependentServices;

                        var status = new Dictionary<ServiceController, ServiceControllerStatus>();
                        foreach (var dsvc in dsvcs)
                        {
                            status[dsvc] = dsvc.Status;
                        }

                        Restart(sc, timeout);

                        // restart dependent services
                        foreach (var dsvc in dsvcs)
                        {
                            // Drops the cached status so that Start, called next, sees the state
                            // after the restart rather than the old snapshot.
                            dsvc.Refresh();
                            switch (status[dsvc])
                            {
                                case ServiceControllerStatus.Stopped:
                                    break;
                                case ServiceControllerStatus.StartPending:
                                case ServiceControllerStatus.Running:
                                case ServiceControllerStatus.ContinuePending:
                                    Start(dsvc, true, timeout);
                                    break;
                                case ServiceControllerStatus.PausePending:
                                case ServiceControllerStatus.Paused:
                                    Start(dsvc, true, timeout);
                                    dsvc.Pause();
                                    break;
                                // Reached for StopPending: a dependent that was already shutting
                                // down is not brought back.
                                default:
                                    // do nothing - do not restart service
                                    break;
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Stops the service only if it is running or starting and waits for Stopped, then starts
        /// it and waits for Running; a Stopped or Paused service goes straight to Start. Either
        /// wait throws when timeout passes, so the whole call can take up to twice timeout.
        /// </summary>
        private void Restart(ServiceController sc, TimeSpan timeout)
        {
            if (sc.Status == ServiceControllerStatus.Running ||
                sc.Status == ServiceControllerStatus.StartPending)
            {
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            sc.Start();
            sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
        }

        /// <summary>
        /// Starts only from Stopped or StopPending; Running, Paused and the pending start and
        /// continue states are left as they are. The wait for Running happens only when sync is
        /// true.
        /// </summary>
        private void Start(ServiceController sc, bool sync, TimeSpan timeout)
        {
            if (sc.Status == ServiceControllerStatus.Stopped ||
                sc.Status == ServiceControllerStatus.StopPending)
            {
                sc.Start();
                if (sync)
                {
                    sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
            }
        }

        /// <summary>
        /// Change the user credentials for a service running on the host.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <param name="host"></param>
        /// <param name="service"></param>
        /// <param name="newUser"></param>
        /// <param name="newPass"></param>
        public void SetCreds(string user, string password, string host, string service, string newUser, string newPass)
        {
            // newUser and newPass become the service's logon account and password; the call runs
            // under the caller's credentials against the handle of the controller opened below.
            ImpersonateHelper.RunAsNewCredentials(user, password,
                delegate ()
                {
                    using (ServiceController sc = new ServiceController(service, host))
                    {
                        // Create new credentials by using the new user name and password. 
                        // The specific values used here mean NO change to the service config.
                        if (!SafeNativeMethods.ChangeServiceConfig(
                            sc.ServiceHandle,
                            SERVICE_NO_CHANGE,  // service type
                            SERVICE_NO_CHANGE,  // start type
                            SERVICE_NO_CHANGE,  // error control
                            null,               // binary file path
                            null,               // ordering group for the service
                            IntPtr.Zero,        // tag identifier
                            null,               // array of dependency names
                            newUser,            // service start name
                            newPass,            // password
                            null))
                        {
                            // GetLastWin32Error reads the error code left by the failed native
                            // call, so it is taken before any other call; the message text comes
                            // from the Win32Exception built for that code.
                            Win32Exception ex = new Win32Exception(
                                Marshal.GetLastWin32Error());

                            throw new ExternalException(
                                "Could not change service start type: " + ex.Message);
                        }
                    }
                });
        }

        /// <summary>
        /// Convenience overload that opens a controller for service on host and reads its
        /// configuration while the handle is still open.
        /// </summary>
        private static SafeNativeMethods.QUERY_SERVICE_CONFIG GetServiceConfig(string host, string service)
        {
            using (ServiceController sc = new ServiceController(service, host))
            {
                return GetServiceConfig(sc.ServiceHandle);
            }
        }

        /// <summary>
        /// Uses a two-call pattern: the first QueryServiceConfig call, with a zero-size buffer,
        /// only reports the byte count needed, and the second fills a buffer of that size.
        /// </summary>
        private static SafeNativeMethods.QUERY_SERVICE_CONFIG GetServiceConfig(SafeHandle ServiceHandle)
        {
            var ptr = IntPtr.Zero;
            try
            {
                // needed is overwritten by the first call; Convert.ToInt32 below throws
                // OverflowException if it exceeds int.MaxValue.
                uint needed = 0;
                // first pass of buffer size - it will always fail, just to know how much we need
                SafeNativeMethods.QueryServiceConfig(ServiceHandle, IntPtr.Zero, 0, out needed);

                // Allocate memory for the buffer and then
                // get the configuration information for the service.
                ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(Convert.ToInt32(needed));

                // if this call fails, then we can't even find the service. Does not have the correct permission and/or service not found
                if (!SafeNativeMethods.QueryServiceConfig(ServiceHandle,
                    ptr, needed, out needed))
                {
                    Win32Exception ex = new Win32Exception(
                        System.Runtime.InteropServices.Marshal.GetLastWin32Error());

                    throw new ExternalException(
                        "Could not query service : " + ex.Message);
                }
                // PtrToStructure copies the structure, including its string fields, into managed
                // memory, so the result stays usable after the buffer is freed in finally.
                return (SafeNativeMethods.QUERY_SERVICE_CONFIG)
                    System.Runtime.InteropServices.Marshal.PtrToStructure(
                        ptr, typeof(SafeNativeMethods.QUERY_SERVICE_CONFIG));
            }
            finally
            {
                // Free the allocated memory.
                if (ptr != IntPtr.Zero)
                {
                    // Frees the buffer on every path, including when the second query throws.
                    Marshal.FreeCoTaskMem(ptr);
                }
            }
        }
    }
}
