/*
 * Polls the state of the Windows service named "adproxy" and the proxy's cloud connection, and
 * starts or stops that service, exposing the results as bindable properties. Three one-shot timers
 * drive the work: one checks service status, one checks the connection, and one steps through a
 * start/stop state machine held in m_serviceAction. Each timer callback runs off the UI thread and
 * rebuilds its results in local variables. It then posts them through the SynchronizationContext
 * passed to the constructor, so properties change only on that context's thread. After a run, the
 * callback re-arms its own timer.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ProxyClient;
using Zalmevik.Cloud.Mobile.Properties;
using System.Threading;
using Settings = Zalmevik.Cloud.Core.ProxyLib.Settings;

namespace Zalmevik.Cloud.Mobile.Model
{
    class ProxyController : ViewModel
    {
        private bool m_isInstalled;
        private string m_statusMessage;
        private bool m_canStart;
        private bool m_canStop;
        private bool m_isWorking;
        private bool m_isRegistered;
        private string m_lastConnectionTime;
        private string m_lastConnectionResult;
        private Exception m_lastConnectionException;
        private bool? m_proxyCanBeFound;

        /// <summary>
        /// Passed as the state object of every timer here; each callback casts it back and uses
        /// Post on it to apply property changes.
        /// </summary>
        private readonly SynchronizationContext m_syncContext;

        public ProxyController(SynchronizationContext syncContext)
        {
            m_syncContext = syncContext;
        }

        #region Properties
        public bool IsInstalled
        {
            get { return m_isInstalled; }
            set { ChangeProperty(ref m_isInstalled, value, nameof(IsInstalled)); }
        }
        public string StatusMessage
        {
            get { return m_statusMessage; }
            set { ChangeProperty(ref m_statusMessage, value, nameof(StatusMessage)); }
        }
        public bool? ProxyCanBeFound
        {
            get { return m_proxyCanBeFound; }
            set { ChangeProperty(ref m_proxyCanBeFound, value, nameof(ProxyCanBeFound)); }
        }
        private bool CanStart
        {
            get { return m_canStart; }
            // Notifies CanStartService rather than CanStart, because the public property is
            // derived from this private flag and IsWorking; CanStop at the next setter does the
            // same for CanStopService.
            set { ChangeProperty(ref m_canStart, value, nameof(CanStartService)); }
        }
        private bool CanStop
        {
            get { return m_canStop; }
            set { ChangeProperty(ref m_canStop, value, nameof(CanStopService)); }
        }
        public bool IsWorking
        {
            get { return m_isWorking; }
            // CanStartService and CanStopService both depend on IsWorking, so they are named here
            // too; while a start/stop request is running both read false.
            set { ChangeProperty(ref m_isWorking, value, nameof(IsWorking), nameof(CanStartService), nameof(CanStopService)); }
        }
        public bool IsRegistered
        {
            get { return m_isRegistered; }
            set { ChangeProperty(ref m_isRegistered, value, nameof(IsRegistered)); }
        }
        public string LastConnectionTime
        {
            get { return m_lastConnectionTime; }
            set { ChangeProperty(ref m_lastConnectionTime, value, nameof(LastConnectionTime)); }
        }
        public string LastConnectionResult
        {
            get { return m_lastConnectionResult; }
            set { ChangeProperty(ref m_lastConnectionResult, value, nameof(LastConnectionResult)); }
        }
        public Exception LastConnectionException
        {
            get { return m_lastConnectionException; }
            set { ChangeProperty(ref m_lastConnectionException, value, nameof(LastConnectionException)); }
        }
        public bool CanStartService
        {
            // Example: a Paused service sets CanStart and CanStop true, yet both buttons stay off
            // while IsWorking is true.
            get { return !IsWorking && CanStart; }
        }
        public bool CanStopService
        {
            get { return !IsWorking && CanStop; }
        }
        #endregion Properties

        #region service & connection status monitor
        /// <summary>
        /// Shows placeholder texts until the first results arrive, then fires both checks
        /// immediately; they keep rescheduling themselves until CancelPollStatus.
        /// </summary>
        public void StartPollStatus()
        {

            LastConnectionTime = Resx.GetString(() => Resources.CONNECTION_TIME_INITIAL);
            LastConnectionResult = Resx.GetString(() => Resources.CONNECTION_STATUS_INITIAL);
            StartTimer(ref m_serviceStatusUpdateTimer, ServiceStatusCheck, 0);
            StartTimer(ref m_connectionStatusUpdateTimer, ConnectionStatusCheck, 0);
        }

        public void CancelPollStatus()
        {
            // Nulls the fields, so a later StartPollStatus creates fresh timers.
            StopTimer(ref m_serviceStatusUpdateTimer);
            StopTimer(ref m_connectionStatusUpdateTimer);
        }

        private static int GetServiceStatusUpdateInterval()
        {
            // Read from settings on each reschedule, so a changed value applies from the next run;
            // default is 500 ms.
            return Settings.GetInt("ProxyUI.ServiceStatusUpdateIntervalMS", 500);
        }

        private static int GetConnectionStatusUpdateInterval()
        {
            // Default 8000 ms; the connection check calls the proxy, so it runs far less often
            // than the service check.
            return Settings.GetInt("ProxyUI.ConnectionStatusUpdateIntervalMS", 8000);
        }


        private void StartTimer(ref Timer timer, TimerCallback callback, int dueTime)
        {
            // A period of -1 makes the timer fire once; callbacks re-arm it with Change at their
            // end, so one run finishes before the next is scheduled and runs do not overlap.
            var period = -1;
            if (timer == null)
                timer = new Timer(callback, m_syncContext, dueTime, period);
            else
                timer.Change(dueTime, period);
        }

        private void StopTimer(ref Timer timer)
        {
            if (timer != null)
            {
                // Change(-1, -1) disables any pending firing before the reference is dropped.
                timer.Change(-1, -1);
                timer = null;
            }
        }

        private Timer m_serviceStatusUpdateTimer;
        private Timer m_connectionStatusUpdateTimer;

        private void ServiceStatusCheck(object arg)
        {
            try
            {
                var ctx = (SynchronizationContext)arg;
                string latestStatus = null;
                var isInstalled = false;
                var canStart = false;
                var canStop = false;
                bool? proxyCanBeFound = null;

                // Looks the service up among installed services first; if it is absent, the
                // defaults are posted: not installed, null status text, neither action allowed,
                // visibility unknown.
                if (ServiceController.GetServices().Any(s => s.ServiceName == "adproxy"))
                {
                    using (var controller = new ServiceController("adproxy"))
                    {
                        isInstalled = true;
                        // Statuses not listed here leave latestStatus null and both actions false.
                        switch (controller.Status)
                        {
                            case ServiceControllerStatus.Running:
                                latestStatus = Resx.GetString(() => Resources.STATUS_PROXY_STARTED);
                                canStop = true;
                                break;
                            case ServiceControllerStatus.Stopped:
                                latestStatus = Resx.GetString(() => Resources.STATUS_PROXY_STOPPED);
                                canStart = true;
                                break;
                            case ServiceControllerStatus.Paused:
                                latestStatus = Resx.GetString(() => Resources.STATUS_PROXY_PAUSED);
                                // A paused service can be resumed (Continue) or stopped, so both
                                // actions are offered.
                                canStart = true;
                                canStop = true;
                                break;
                            case ServiceControllerStatus.StartPending:
                            case ServiceControllerStatus.ContinuePending:
                                latestStatus = Resx.GetString(() => Resources.STATUS_PROXY_STARTING);
                                break;
                            case ServiceControllerStatus.PausePending:
                                latestStatus = Resx.GetString(() => Resources.STATUS_PROXY_PAUSING);
                                break;
                            case ServiceControllerStatus.StopPending:
                                latestStatus = Resx.GetString(() => Resources.STATUS_PROXY_STOPPING);
                                break;
                        }

                        // Visibility is asked only in AD-integrated setups while the service is
                        // neither stopped nor stopping; the trailing true is passed through to
                        // ExecuteCall, and any failure is swallowed so ProxyCanBeFound stays null
                        // (unknown).
                        if (Configuration.IsADIntegrated && controller.Status != ServiceControllerStatus.Stopped && controller.Status != ServiceControllerStatus.StopPending)
                        {
                            try
                            {
                                InternalProxyClient.ExecuteCall<IDsInternalProxy>(Settings.ProxyId, channel =>
                                {
                                    var visibilityResult = channel.GetProxyVisibilityStatus();
                                    proxyCanBeFound = visibilityResult.ProxyCanBeFound;
                                    return visibilityResult;
                                }, true);
                            }
                            catch
                            {
                                // ignore exception here
                            }
                        }

                    }
                }

                if (ctx != null)
                {
                    // Values are captured in locals and applied together on the context thread
                    // through ServiceStatusUpdate.
                    ctx.Post(o => ServiceStatusUpdate(isInstalled, latestStatus, canStart, canStop,proxyCanBeFound), null);
                }
                // Re-arming happens only after a run that threw nothing; an exception goes to the
                // catch below and this timer is not scheduled again.
                m_serviceStatusUpdateTimer.Change(GetServiceStatusUpdateInterval(), -1);
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error checking Connector service status: {0}", ex);
            }
        }

        private void ServiceStatusUpdate(bool isInstalled, string status, bool canStart, bool canStop,bool? proxyCanBeFound)
        {
            IsInstalled = isInstalled;
            StatusMessage = status;
            CanStart = canStart;
            CanStop = canStop;
            ProxyCanBeFound = proxyCanBeFound;
        }


        /// <summary>
        /// Turns the proxy's cloud status into a timestamp, message and exception; a timestamp of 0
        /// marks that the proxy itself could not be reached.
        /// </summary>
        private void ConnectionStatusCheck(object arg)
        {

            try
            {
                var ctx = (SynchronizationContext)arg;
                var lastCheckTimeStamp = 0L;
                string lastStatus = null;
                Exception lastException = null;

                try
                {
                    InternalProxyClient.ExecuteCall<IInternalProxy>(Settings.ProxyId, channel =>
                    {
                        var result = channel.GetCloudStatus();
                        lastCheckTimeStamp = result.LastPingTimestamp;

                        // A failed ping supplies the message and exception; a successful ping
                        // leaves lastStatus null, which later means success.
                        if (!result.IsPingSuccessful)
                        {
                            lastStatus = result.Message;
                            lastException = result.Exception;
                        }

                        // A later failed connection overrides the result of last ping
                        if (result.LastConnectionTimestamp > result.LastPingTimestamp)
                        {
                            if (result.IsPingSuccessful)
                            {
                                if (!result.IsConnectionSuccessful)
                                {
                                    lastCheckTimeStamp = result.LastConnectionTimestamp;
                                    lastStatus = result.Message ?? Resx.GetString(() => Resources.CONNECTION_STATUS_FAIL_TO_CONNECT_CLOUD);
                                    lastException = result.Exception;
                                }
                            }
                        }

                        return result;
                    }, true);
                }
                catch (ProxyClientException e)
                {
                    // Zero routes ConnectionStatusUpdate to the "not applicable" time, while the
                    // status shows the proxy-connection failure.
                    lastCheckTimeStamp = 0;
                    lastStatus = Resx.GetString(() => Resources.CONNECTION_STATUS_FAIL_TO_CONNECT_PROXY);
                    lastException = e;
                }

                if (ctx != null)
                    ctx.Post(o => ConnectionStatusUpdate(lastCheckTimeStamp, lastException, lastStatus), null);

                // Re-armed with the longer interval only when nothing above threw.
                m_connectionStatusUpdateTimer.Change(GetConnectionStatusUpdateInterval(), -1);
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error having connector to check for cloud connectivity: {0}", ex);
            }
        }

        private void ConnectionStatusUpdate(long lastCheckTimestamp, Exception lastException, string lastStatus)
        {
            // No valid timestamp: time shows "not applicable" and no exception is kept; the status
            // falls back to "not applicable" only when no message was set.
            if (lastCheckTimestamp == 0)
            {
                LastConnectionTime = Resx.GetString(() => Resources.CONNECTION_TIME_NOT_APPLICABLE);
                LastConnectionException = null;
                LastConnectionResult = lastStatus ?? Resx.GetString(() => Resources.CONNECTION_STATUS_NOT_APPLICABLE);
            }
            else
            {
                // The timestamp is a tick count from DateTime.MinValue, the same as new
                // DateTime(ticks); its Kind is Unspecified, which ToLocalTime treats as UTC before
                // converting. Example: 10,000,000 ticks is one second after midnight, 1 January of
                // year 1, UTC.
                var checkTime = (DateTime.MinValue + TimeSpan.FromTicks(lastCheckTimestamp));
                LastConnectionTime = checkTime.ToLocalTime().ToString(System.Globalization.CultureInfo.CurrentUICulture);

                // A null status with a nonzero timestamp means the last check succeeded.
                if (lastStatus == null)
                {
                    LastConnectionResult = Resx.GetString(() => Resources.CONNECTION_STATUS_SUCCESS);
                    LastConnectionException = null;
                }
                else
                {
                    LastConnectionResult = lastStatus;
                    LastConnectionException = lastException;
                }

            }
        }
        #endregion

        #region start & stop services

        private static int ServiceActionWaitInterval()
        {
            return Settings.GetInt("ProxyUI.ServiceActionWaitIntervalMS", 500);
        }

        public void StartService()
        {
            // Records the request before arming the timer, so the first tick already sees
            // STARTING; IsWorking disables both buttons until the state machine reports back.
            Interlocked.Exchange(ref m_serviceAction, SERVICE_ACTION_STARTING);
            IsWorking = true;
            StartTimer(ref m_serviceControlTimer, ServiceControlRoutine, 0);
        }

        public void StopService()
        {
            Interlocked.Exchange(ref m_serviceAction, SERVICE_ACTION_STOPPING);
            IsWorking = true;
            StartTimer(ref m_serviceControlTimer, ServiceControlRoutine, 0);
        }

        /// <summary>
        /// Only the timer is stopped; m_serviceAction and IsWorking keep their current values.
        /// </summary>
        public void CancelStartOrStopService()
        {
            StopTimer(ref m_serviceControlTimer);
        }

        /// <summary>
        /// States of the start/stop machine: STARTING and STOPPING issue the command, WAITING_*
        /// poll for a stable status, NONE means done.
        /// </summary>
        private const int SERVICE_ACTION_NONE = 0;
        private const int SERVICE_ACTION_STARTING = 1;
        private const int SERVICE_ACTION_STOPPING = 2;
        private const int SERVICE_ACTION_WAITING_START = 3;
        private const int SERVICE_ACTION_WAITING_STOP = 4;
        private Timer m_serviceControlTimer;
        /// <summary>
        /// Written by StartService/StopService and by the timer thread, so every access goes
        /// through Interlocked.
        /// </summary>
        private int m_serviceAction;

        private void ServiceControlRoutine(object arg)
        {
            try
            {
                var syncContext = (SynchronizationContext)arg;
                // CompareExchange with 0 for both value and comparand never changes the field; it
                // is used as an atomic read.
                var action = Interlocked.CompareExchange(ref m_serviceAction, 0, 0);
                switch (action)
                {
                    case SERVICE_ACTION_STARTING:
                        // The start and stop routines return the value held before their swap, so
                        // after issuing a command this is still STARTING or STOPPING and the timer
                        // fires again.
                        action = ServiceStartRoutine();
                        break;

                    case SERVICE_ACTION_STOPPING:
                        action = ServiceStopRoutine();
                        break;

                    case SERVICE_ACTION_WAITING_START:
                        // The returned value is discarded, so action stays WAITING_* and the timer
                        // is re-armed; once the wait clears the field, the next tick reads NONE,
                        // matches no case and reports completion.
                        ServiceWaitForStableStatus(action, ServiceControllerStatus.Running, Resx.GetString(() => Resources.ERROR_PROXY_START_FAILED), syncContext);
                        break;

                    case SERVICE_ACTION_WAITING_STOP:
                        ServiceWaitForStableStatus(action, ServiceControllerStatus.Stopped, Resx.GetString(() => Resources.ERROR_PROXY_STOP_FAILED), syncContext);
                        break;
                }

                // NONE ends the sequence by posting IsWorking = false; any other state re-polls
                // after ServiceActionWaitInterval (default 500 ms).
                if (action == SERVICE_ACTION_NONE)
                    syncContext.Post(o => ServiceControlReportResult(false, null), null);
                else
                    m_serviceControlTimer.Change(ServiceActionWaitInterval(), -1);
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error controlling the connector service: {0}",ex);
                // Resets the state so a later request starts clean; the timer is not re-armed
                // here, so the sequence ends with the error posted.
                Interlocked.Exchange(ref m_serviceAction, SERVICE_ACTION_NONE);
                var errorContext = arg as SynchronizationContext;
                if (errorContext != null)
                    errorContext.Post(o => ServiceControlReportResult(false, ex.Message), null);
            }
            
        }

        private void ServiceControlReportResult(bool isWorking, string message)
        {
            // Blank or null messages mean a normal finish; only a real message is logged and
            // raised through OnErrorMessage.
            if (!string.IsNullOrWhiteSpace(message))
            {
                Log.Error("Error occurred when running service worker: {0}",message);
                OnErrorMessage(message);
            }

            // Every caller in this class passes false here, ending the busy state.
            IsWorking = isWorking;
        }

        private int ServiceStartRoutine()
        {
            var action = SERVICE_ACTION_STARTING;
            var controller = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "adproxy");
            // Pending statuses match no case, so action stays STARTING and the command is retried
            // on the next tick.
            switch (controller.Status)
            {
                case ServiceControllerStatus.Stopped:
                    Log.Verbose("Starting service...");
                    controller.Start();
                    // Using the field's current value as comparand makes this an unconditional
                    // swap unless another thread wrote in between; it returns the old value
                    // (STARTING), not WAITING_START.
                    action = Interlocked.CompareExchange(ref m_serviceAction, SERVICE_ACTION_WAITING_START, m_serviceAction);
                    break;

                case ServiceControllerStatus.Paused:
                    Log.Verbose("Resuming service...");
                    controller.Continue();
                    action = Interlocked.CompareExchange(ref m_serviceAction, SERVICE_ACTION_WAITING_START, m_serviceAction);
                    break;

                case ServiceControllerStatus.Running:
                    // Already running: the state becomes NONE, but STARTING is returned, so
                    // completion is reported one tick later.
                    action = Interlocked.CompareExchange(ref m_serviceAction, SERVICE_ACTION_NONE, m_serviceAction);
                    break;
            }
            return action;
        }

        private int ServiceStopRoutine()
        {
            var action = SERVICE_ACTION_STOPPING;
            var controller = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "adproxy");
            // Running and Paused services are both stopped; pending statuses leave STOPPING and
            // are retried later.
            switch (controller.Status)
            {
                case ServiceControllerStatus.Running:
                case ServiceControllerStatus.Paused:
                    Log.Verbose("Stopping service...");
                    controller.Stop();
                    action = Interlocked.CompareExchange(ref m_serviceAction, SERVICE_ACTION_WAITING_STOP, m_serviceAction);
                    break;

                case ServiceControllerStatus.Stopped:
                    // Already stopped: the state clears to NONE and the old value is returned, as
                    // in the start routine.
                    action = Interlocked.CompareExchange(ref m_serviceAction, SERVICE_ACTION_NONE, m_serviceAction);
                    break;
            }
            return action;
        }

        /// <summary>
        /// Waits until the service reaches a stable status; pending statuses change nothing, so
        /// polling continues.
        /// </summary>
        private int ServiceWaitForStableStatus(int action, ServiceControllerStatus status, string message, SynchronizationContext syncContext)
        {
            var controller = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "adproxy");
            switch (controller.Status)
            {
                case ServiceControllerStatus.Running:
                case ServiceControllerStatus.Stopped:
                case ServiceControllerStatus.Paused:
                    // The comparand is the waiting state, so the field clears only if it still
                    // holds that state; a newer StartService or StopService request made meanwhile
                    // is not erased.
                    action = Interlocked.CompareExchange(ref m_serviceAction, SERVICE_ACTION_NONE, action);
                    // A stable status other than the target, such as Stopped while waiting for
                    // Running, posts the failure message.
                    if (controller.Status != status)
                    {
                        syncContext.Post(o => ServiceControlReportResult(false, message), null);
                    }
                    break;
            }
            return action;
        }

        #endregion

    }
}
