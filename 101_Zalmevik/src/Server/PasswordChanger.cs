/*
 * Runs a password change as a critical step under a time limit by delegating to
 * CriticalStepRunner<SetPasswordResult>. The caller's action calls StartPasswordChange before
 * touching the account and records the outcome through SetPasswordChangeResult. When the wait
 * ends, ResultHandler turns the stage that was reached into the final SetPasswordResult.
 */
using System;

using Zalmevik.Dravonex.Core.WindowsApi;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Common;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server
{
    public class PasswordChanger
    {
        private CriticalStepRunner<SetPasswordResult> m_criticalStepRunner;

        /// <summary>
        /// Read from settings on each access, with a 10 second default; the runner subtracts it
        /// from the remaining operation time.
        /// </summary>
        private static TimeSpan MarginTime
        {
            get { return CommonHelper.ParseTime(Settings.GetString("CPS.PasswordChanger.MarginTime", ""), TimeSpan.FromSeconds(10)); }
        }
        public PasswordChanger() 
        {
            this.m_criticalStepRunner = new CriticalStepRunner<SetPasswordResult>(ResultHandler, MarginTime);
        }

        public bool Done { get { return this.m_criticalStepRunner.Done; } }
        public bool InProgress { get { return this.m_criticalStepRunner.InProgress; } }
        /// <summary>
        /// False until a result is recorded, and also false when the recorded result reports
        /// failure.
        /// </summary>
        public bool Success { get { SetPasswordResult result = m_criticalStepRunner.Result; return result != null && result.Success; } }

        /// <summary>
        /// Returns false once Start has stopped waiting, so the action must not begin the change
        /// after that.
        /// </summary>
        public bool StartPasswordChange()
        {
            return this.m_criticalStepRunner.StartCriticalStep();
        }

        private static SetPasswordResult ResultHandler(CriticalStepState state, SetPasswordResult currentResult, Exception exceptionInRunning)
        {
            switch (state)
            {
                case CriticalStepState.Started:
                    // The change began but no result arrived in time, so the account may or may
                    // not have been changed.
                    return new SetPasswordResult(new PasswordChangeInProgressTimeoutException("Leave account in uncertain state", exceptionInRunning));
                case CriticalStepState.NotStarted:
                    if (exceptionInRunning != null)
                        return new SetPasswordResult(exceptionInRunning);
                    else
                        return new SetPasswordResult(SafeNativeMethods.NtStatus.Timeout);
                case CriticalStepState.Finished:
                    return currentResult;
                default:
                    throw new Exception("Internal Error: Should not reach here");
            }
        }

        public void SetPasswordChangeResult(SetPasswordResult result)
        {
            this.m_criticalStepRunner.SetCriticalStepResult(result);
        }

        public SetPasswordResult Start(Action<PasswordChanger> action)
        {
            // Gives the action this PasswordChanger rather than the runner, so it uses
            // StartPasswordChange and SetPasswordChangeResult.
            return this.m_criticalStepRunner.Start((CriticalStepRunner<SetPasswordResult> criticalStepRunner) => action(this));
        }
    }
}
