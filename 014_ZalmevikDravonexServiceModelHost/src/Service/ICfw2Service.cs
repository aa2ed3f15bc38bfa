using System;

namespace Zalmevik.Dravonex.ServiceModel.Service
{
    /// <summary>
    /// A plug-in of the service host: it receives every life-cycle event of the Windows service
    /// (or of the console host) that loaded it.
    /// </summary>
    public interface ICfw2Service
    {
        void Start(string[] args);

        void Stop();

        void Pause();

        void Continue();

        void Shutdown();

        bool PowerEvent(PowerChangeEvent powerEvent);

        void SessionChange(SessionChangeEvent changeEvent, int sessionId);

        void WebEvent(WebEvent eventType, object sender, EventArgs args);
    }

    /// <summary>
    /// System.ServiceProcess.SessionChangeReason, plus Unknown.
    /// </summary>
    public enum SessionChangeEvent
    {
        Unknown = 0,
        ConsoleConnect,
        ConsoleDisconnect,
        RemoteConnect,
        RemoteDisconnect,
        SessionLogon,
        SessionLogoff,
        SessionLock,
        SessionUnlock,
        SessionRemoteControl
    }

    /// <summary>
    /// System.ServiceProcess.PowerBroadcastStatus, plus Unknown.
    /// </summary>
    public enum PowerChangeEvent
    {
        Unknown = 0,
        BatteryLow,
        OemEvent,
        PowerStatusChange,
        QuerySuspend,
        QuerySuspendFailed,
        ResumeAutomatic,
        ResumeCritical,
        ResumeSuspend,
        Suspend
    }

    /// <summary>
    /// Web events the host passes on to its plug-ins.
    /// </summary>
    public enum WebEvent
    {
        Unknown = 0
    }
}
