using System;
using System.Windows;
using Microsoft.Win32;

namespace Zalmevik.WinAgent.ServiceConfig.Util
{
    /// <summary>
    /// Closes a window when the session it is shown in is disconnected (console or remote), and
    /// stops listening when the window closes.
    /// </summary>
    public static class SessionDisconnectExtension
    {
        public static void HandleSessionDisconnect(this Window window)
        {
            SessionSwitchEventHandler handler = (sender, e) =>
            {
                if (e.Reason == SessionSwitchReason.ConsoleDisconnect || e.Reason == SessionSwitchReason.RemoteDisconnect)
                {
                    window.Dispatcher.BeginInvoke(new Action(window.Close));
                }
            };
            SystemEvents.SessionSwitch += handler;
            window.Closed += (sender, e) => SystemEvents.SessionSwitch -= handler;
        }
    }
}
