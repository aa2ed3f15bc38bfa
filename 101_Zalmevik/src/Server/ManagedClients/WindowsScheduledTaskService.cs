/*
 * Exposes Windows scheduled task operations to the cloud as RPC calls. Each public method runs the
 * matching WindowsScheduledTaskHelper call through DoAction and returns a DataEntity. DoAction
 * sets Success and Result on success. Task-not-found, task-authentication and access-denied
 * failures come back as an Exception entry, and everything else is rethrown. SetCreds converts a
 * logon failure into TaskAuthenticationException before DoAction sees it, so that case also comes
 * back as data.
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
    public class WindowsScheduledTaskService : CloudOnlyRpcController, Interface.IWindowsScheduleTasksCloudToProxy
    {
        private const string LINTBALL_NAME = "Server.WindowsScheduleTaskService";
        
        private static ILog m_logger = LogManager.GetLogger("WindowsScheduledTaskService");

		/// <summary>
		/// Same contract as the IIS service: Success starts false and becomes true, together with
		/// Result, only when the action completes through LintBall.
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
            catch (TaskNotFoundException ex) // Such exception is not logged.
            {
                // This catch comes before the general handler, so the exception is stored as
                // Exception and no HResult mapping is tried.
                retEntity.Set("Exception", ex);
            }
            catch (Exception e)
            {
                m_logger.WarnFormat("Error in doing {0}, Exception: {1}, HResult: {2}", actionName, e, e.HResult.ToString("x"));

                // We need to handle those errors that are permanent, We cannot just retry because we
                // need to keep retries to a minimum. These are agent-defined errors that we
                // communicate back to the cloud without retrying.
                if (e is TaskAuthenticationException || e is TaskNotFoundException)
                {
                    // TaskAuthenticationException, including the one SetCreds raises for a logon
                    // failure, is stored unchanged.
                    retEntity.Set("Exception", e);
                }
                else
                {
                    SafeNativeMethods.NtStatus win32err;
                    // Only access denied is mapped here, to AdminAuthenticationException. Other
                    // Win32 codes, and exceptions with no Win32 code, fall through to the rethrow
                    // below.
                    if (CommonHelper.HResultToWin32(e, out win32err)
                        && win32err == SafeNativeMethods.NtStatus.StatusAccessDenied)
                    {
                        retEntity.Set("Exception", new AdminAuthenticationException("Task administrator authentication error", e));
                    }
                }

                if (!retEntity.Has("Exception"))
                {
                    // A bare throw keeps the original exception and its stack for the caller.
                    throw;
                }
            }
            return retEntity;
        }

        public DataEntity StopTask(
                string taskPath,
                string username,
                string password,
                string host,
                string domain)
        {
            return DoAction<object>("StopTask", () =>
            {
                WindowsScheduledTaskHelper.StopTask(taskPath, username, password, host, domain);
                return null;
            });
        }

        public DataEntity DisableTask(
            string taskPath,
            string username,
            string password,
            string host,
            string domain)
        {
            return DoAction<object>("DisableTask", () =>
            {
                WindowsScheduledTaskHelper.DisableTask(taskPath, username, password, host, domain);
                return null;
            });
        }

        public DataEntity EnableTask(
            string taskPath,
            string username,
            string password,
            string host,
            string domain)
        {
            return DoAction<object>("EnableTask", () =>
            {
                WindowsScheduledTaskHelper.EnableTask(taskPath, username, password, host, domain);
                return null;
            });
        }

        public DataEntity GetScheduledTask(
            string taskPath,
            string username,
            string password,
            string host,
            string domain)
        {
            return DoAction("GetScheduledTask", () =>
            {
                return WindowsScheduledTaskHelper.GetScheduledTask(taskPath, username, password, host, domain);
            });
        }

        public DataEntity GetScheduledTasks(
            string username,
            string password,
            string host,
            string domain,
            WindowsScheduledTaskLogonType types)
        {
            // types is passed through unchanged. T is inferred from the helper's return type, so
            // Result carries whatever the helper returns.
            return DoAction("GetScheduledTasks", () =>
            {
                return WindowsScheduledTaskHelper.GetScheduledTasks(username, password, host, domain, types);
            });
        }

        public DataEntity SetCreds(
            string taskPath,
            string username,
            string password,
            string host,
            string domain,
            string taskUser,
            string taskUserPassword)
        {
            return DoAction<object>("SetCreds", () =>
            {
                try
                {
                    // The wrapping try lets a logon failure surface as
                    // TaskAuthenticationException, which DoAction returns as data instead of
                    // rethrowing.
                    WindowsScheduledTaskHelper.SetCreds(taskPath, username, password, host, domain, taskUser, taskUserPassword);
                }
                catch(Exception e)
                {
                    // Logged here with its HResult, and DoAction logs the converted or rethrown
                    // exception again.
                    m_logger.WarnFormat("Error in SetCreds, Exception: {0}, HResult: {1}", e, e.HResult.ToString("x"));
                    SafeNativeMethods.NtStatus win32err;
                    // Example: an exception that HResultToWin32 maps to StatusLogonFailure is
                    // replaced by a TaskAuthenticationException created without arguments, so the
                    // original is not attached. Any other failure is rethrown as it is.
                    if (CommonHelper.HResultToWin32(e, out win32err)
                        && win32err == SafeNativeMethods.NtStatus.StatusLogonFailure)
                    {
                        throw new TaskAuthenticationException();
                    }
                    else
                    {
                        throw;
                    }
                }
            
                return null;
            });
        }
    }
}
