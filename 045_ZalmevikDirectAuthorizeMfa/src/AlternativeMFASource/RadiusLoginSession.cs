/*
 * Holds one RADIUS login attempt: a RadiusClient built from saved settings, plus an idle stopwatch
 * that decides expiry. SessionValid stays true while the time since construction or the last
 * RestartIdleTimer call is at most SessionTimeout. SessionTimeout is ten minutes by default and,
 * being a static field, is shared by every session; exactly 10:00 idle still counts as valid.
 */
using System;
using System.Diagnostics;
using System.Security;
using FP.Radius;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Common;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public class RadiusLoginSession : LoginSession
    {
        public static TimeSpan SessionTimeout = TimeSpan.FromMinutes(10);
        public RadiusClient Client { get; private set; }
        public string UserName { get; internal set; }

        public RadiusAttribute RadiusSessionId { get; internal set; }

        public bool SessionValid
        {
            get { return IdleStopWatch.Elapsed <= SessionTimeout; }
        }

        public void RestartIdleTimer()
        {
            IdleStopWatch.Restart();
        }

        public RadiusLoginSession(LoginType type, RadiusSettingsModel settings)
            : base()
        {
            IdleStopWatch = new Stopwatch();
            IdleStopWatch.Start();
            // ReceiveTimeout is scaled by 1000 before it is passed on, so a setting of 5 becomes
            // 5000.
            Client = new RadiusClient(settings.RadiusServerIP, CloudConfig.ReadRadiusSharedSecret(), settings.ReceiveTimeout*1000, 
                (uint)(int)settings.RadiusServerPort, 1813, null);
        }

        public RadiusLoginSession()
            : base()
        {
 
        }
    }
}
