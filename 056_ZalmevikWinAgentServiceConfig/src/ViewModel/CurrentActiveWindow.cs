using System;
using System.Collections.Generic;
using System.Windows;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// Keeps track of the window on top: the main window is added first, each dialog is pushed
    /// while it is shown and popped when the using block ends.
    /// </summary>
    public sealed class CurrentActiveWindow : IDisposable
    {
        private static readonly LinkedList<Window> s_windows = new LinkedList<Window>();
        private readonly Window m_window;

        public CurrentActiveWindow(Window window)
        {
            m_window = window;
            lock (s_windows) s_windows.AddLast(window);
        }

        public static void AddFirst(Window window)
        {
            lock (s_windows) s_windows.AddFirst(window);
        }

        public static Window Current()
        {
            lock (s_windows) return s_windows.Count == 0 ? null : s_windows.Last.Value;
        }

        public void Dispose()
        {
            lock (s_windows) s_windows.Remove(m_window);
        }
    }
}
