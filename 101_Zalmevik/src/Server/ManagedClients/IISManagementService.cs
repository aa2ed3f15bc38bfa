/*
 * Exposes IIS application pool operations to the cloud as RPC calls. Each public method runs the
 * matching IISManagementHelper call through DoAction and returns a DataEntity instead of a plain
 * value. DoAction records Success and Result for successful calls. For a small set of recognized
 * failures it records an Exception entry holding an agent-defined exception, so the caller gets
 * those errors as data; every other failure is rethrown. Helper calls with no result are wrapped
 * as Func<object> returning null, so their Result is null.
 */
#region ---------- Using ----------

using System;
using log4net;
using Zalmevik.Dravonex.Data;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Interface;
using Zalmevik.Server.Common;

#endregion

namespace Zalmevik.Server.ManagedClients
{
    public class IISManagementService : CloudOnlyRpcController, IWindowsIISManagementCloudToProxy
    {
        private const string LINTBALL_NAME = "Server.IISManagementService";
        private static ILog m_logger = LogManager.GetLogger("IISManagementService");

        /// <summary>
        /// Success is written as false first, so every path that stores an Exception leaves it
        /// false. It becomes true, together with Result, only after the action returns through
        /// LintBall under actionName.
        /// </summary>
        private DataEntity DoAction<T>( string actionName, Func<T> action)
        {
            var retEntity = new DataEntity();
            retEntity.Set("Success", false);
            try
            {
                m_logger.DebugFormat("Doing {0}", actionName);
                var result = LintBall.Build(LINTBALL_NAME).Get(actionName).Drop(() =>
                {
                    return action();
                });

                retEntity.Set("Success", true);
                retEntity.Set("Result", result);
            }
            catch (Exception e)
            {
                m_logger.WarnFormat("Error in doing {0}, Exception: {1}, HResult: {2}", actionName, e, e.HResult.ToString("x"));
                // We need to handle those errors that are permanent, We cannot just retry because we
                // need to keep retries to a minimum. These are agent-defined errors that we
                // communicate back to the cloud without retrying.
                
                if (e is IISApplicationPoolNotFoundException)
                {
                    // Stored unchanged; no HResult mapping is tried for a missing pool.
                    retEntity.Set("Exception", e);
                }
                else
                {
                    SafeNativeMethods.NtStatus win32err;
                    // When HResultToWin32 yields a code, only access denied and RPC server
                    // unavailable are mapped, and the COM check below is skipped. Any other
                    // converted code leaves Exception unset, so the error is rethrown.
                    if (CommonHelper.HResultToWin32(e, out win32err))
                    {
                        switch (win32err)
                        {
                            case SafeNativeMethods.NtStatus.StatusAccessDenied:
                                retEntity.Set("Exception", new AdminAuthenticationException("Application pool administrator authentication error", e));
                                break;
                            case SafeNativeMethods.NtStatus.StatusRpcServerUnavailable:
                                retEntity.Set("Exception", new IISApplicationPoolRPCUnavailable("Application pool cannot be accessed. RPC unavailable error", e));
                                break;
                        }
                    }
                    else
                    {
                        IISHelper.COMError IISHelperError;
                        // Reached only when no Win32 code was derived. For example, a COMException
                        // with ErrorCode 0x80040154 maps to ClassNotRegistered and is returned as
                        // IISApplicationPoolComNotRegistered.
                        if (IISHelper.GetComErrorCode(e, out IISHelperError)
                            && IISHelperError == IISHelper.COMError.ClassNotRegistered)
                        {
                            retEntity.Set("Exception", new IISApplicationPoolComNotRegistered("Application pool cannot be accessed. IIS is not installed", e));
                        }
                    }

                    if (!retEntity.Has("Exception"))
                    {
                        // No mapping matched. A bare throw rethrows the original exception with
                        // its stack, and no DataEntity is returned.
                        throw;
                    }
                }
            }
            return retEntity;
        }
        public DataEntity StopApplicationPool(string pool,
                string username,
                string password,
                string host,
                string domain)
        {
            return DoAction<object>("StopApplicationPool", () =>
            {
                IISManagementHelper.StopApplicationPool(pool, username, password, host, domain);
                return null;
            });
        }
        /// <summary>
        /// This can fail with IISApplicationPoolNotStopped from the helper's wait loop; DoAction
        /// stores it only if one of its mappings matches.
        /// </summary>
        public DataEntity RestartApplicationPool(string pool,
            string username,
            string password,
            string host,
            string domain)
        {
            return DoAction<object>("RestartApplicationPool", () =>
            {
                IISManagementHelper.RestartApplicationPool(pool, username, password, host, domain);
                return null;
            });
        }

        public DataEntity StartApplicationPool(string pool,
            string username,
            string password,
            string host,
            string domain)
        {
            return DoAction<object>("StartApplicationPool", () =>
            {
                IISManagementHelper.StartApplicationPool(pool, username, password, host, domain);
                return null;
            });
        }

        public DataEntity GetApplicationPools(
                string username,
                string password,
                string host,
                string domain)
        {
        // T is inferred as List<CPSApplicationPool>, so Result carries the whole list.
        return DoAction("GetApplicationPools", () =>
            {
                return IISManagementHelper.GetApplicationPools(username, password, host, domain);
            });
        }

        public DataEntity GetApplicationPool(
            string pool,
                string username,
                string password,
                string host,
                string domain)
        {
            // T is inferred as CPSApplicationPool, so Result carries the single pool.
            return DoAction("GetApplicationPool", () =>
            {
                return IISManagementHelper.GetApplicationPool(pool, username, password, host, domain);
            });
        }

        public DataEntity SetApplicationPoolCredential(
            string pool,
                string username,
                string password,
                string host,
                string domain,
                string poolUserName,
                string poolUserPassword)
        {
            return DoAction<object>("SetApplicationPoolCredential", () =>
            {
                // Logs the failure with its HResult and rethrows it unchanged. DoAction then logs
                // it again and applies the same mapping as for every other call.
                try
                {
                    IISManagementHelper.SetApplicationPoolProcessModelIdentity(pool, username, password, host, domain,
                        poolUserName,
                        poolUserPassword);
                }
                catch (Exception e)
                {
                    m_logger.WarnFormat("Error in SetApplicationPoolCredential, Exception: {0}, HResult: {1}", e, e.HResult.ToString("x"));
                    throw;
                }
                return null;
            });
        }

    }
}
