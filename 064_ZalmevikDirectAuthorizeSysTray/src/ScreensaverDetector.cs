using System;
using System.Runtime.InteropServices;
using System.Threading;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// Polls whether the screen saver runs (user32 SystemParametersInfo) every interval and
    /// raises OnStateChanged when that changes.
    /// </summary>
    public class ScreensaverDetector : IDisposable
    {
        public enum ScreensaverState
        {
            Unknown,
            NotRunning,
            Running
        }

        public delegate void StateChangedHandler(ScreensaverState state);

        public event StateChangedHandler OnStateChanged = state => { };

        private const uint SPI_GETSCREENSAVERRUNNING = 0x0072;
        private readonly Timer m_timer;
        private ScreensaverState m_state = ScreensaverState.Unknown;

        public ScreensaverDetector(int intervalMilliseconds)
        {
            m_timer = new Timer(Poll, null, intervalMilliseconds, intervalMilliseconds);
        }

        public ScreensaverState State
        {
            get { return m_state; }
        }

        private void Poll(object state)
        {
            ScreensaverState current;
            try
            {
                bool running = false;
                current = SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref running, 0)
                    ? (running ? ScreensaverState.Running : ScreensaverState.NotRunning)
                    : ScreensaverState.Unknown;
            }
            catch (Exception ex)
            {
                Log.Verbose("Cannot read the screen saver state: {0}", ex.Message);
                current = ScreensaverState.Unknown;
            }

            if (current != m_state)
            {
                m_state = current;
                try
                {
                    OnStateChanged(current);
                }
                catch (Exception ex)
                {
                    Log.Warning("Failed to report the screen saver state: {0}", ex);
                }
            }
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);
    }
}
