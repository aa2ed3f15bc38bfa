/*
 * Watches one registry key on a background thread and raises Changed whenever Windows reports a
 * change under it. Start opens the key with notify rights and starts the thread. The thread arms
 * an asynchronous change notification on an auto-reset event, then waits on that event and a stop
 * event, arming the notification again after each signal. Stop sets the stop event and joins the
 * thread, which closes the key handle in its finally block. Dispose runs Stop once, and after that
 * Start throws ObjectDisposedException.
 */
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia
{
    public class RegistryWatcher : IDisposable
    {
        /// <summary>
        /// Start ORs these three together when opening the key; KEY_NOTIFY is the right
        /// RegNotifyChangeKeyValue needs.
        /// </summary>
        private const Int32 KEY_QUERY_VALUE = 0x0001;
        private const Int32 KEY_NOTIFY = 0x0010;
        private const Int32 STANDARD_RIGHTS_READ = 0x00020000;

        private const Int32 ERROR_SUCCESS = 0;
        private const Int32 ERROR_FILE_NOT_FOUND = 2;

        private RegistryHive m_hive;
        private string m_subKey;
        private RegChangeNotifyFilter m_filter;

        private IntPtr m_hKey;
        /// <summary>
        /// Predefined root key handles, which ConvertRegistryHive picks from; unchecked is needed
        /// because the values are above Int32.MaxValue.
        /// </summary>
        private static readonly IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((Int32)0x80000000));
        private static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((Int32)0x80000001));
        private static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((Int32)0x80000002));
        private static readonly IntPtr HKEY_USERS = new IntPtr(unchecked((Int32)0x80000003));
        private static readonly IntPtr HKEY_PERFORMANCE_DATA = new IntPtr(unchecked((Int32)0x80000004));
        private static readonly IntPtr HKEY_CURRENT_CONFIG = new IntPtr(unchecked((Int32)0x80000005));
        private static readonly IntPtr HKEY_DYN_DATA = new IntPtr(unchecked((Int32)0x80000006));

        /// <summary>
        /// The order matters: WaitAny returns 0 for a registry change and 1 for stop, and only
        /// index 0 leads to NotifyChange.
        /// </summary>
        private WaitHandle[] m_waitHandles;
        private Thread m_thread;

        // Flags to free resources
        private Boolean m_disposed = false;

        /// <summary>
        /// Registry Change Notification Filter.
        /// </summary>
        [Flags()]
        public enum RegChangeNotifyFilter
        {
            /// <summary>
            /// Notify the caller if a subkey is added or deleted.
            /// </summary>
            Key = 1,
            /// <summary>
            /// Notify the caller of changes to the attributes of the key,
            /// such as the security descriptor information.
            /// </summary>
            Attribute = 2,
            /// <summary>
            /// Notify the caller of changes to a value of the key. This can
            /// include adding or deleting a value, or changing an existing value.
            /// </summary>
            Value = 4,
            /// <summary>
            /// Alias with the same bit as Value (4), so adding it to a mask changes nothing.
            /// </summary>
            LastSet = Value,
            /// <summary>
            /// Notify the caller of changes to the security descriptor of the key.
            /// </summary>
            Security = 8,
            /// <summary>
            /// Every change a Windows Server 2003 key notification can report.
            /// </summary>
            Windows2003Mask = Key | Attribute | Value | Security
        }

        /// <summary>
        /// Raised on the watcher thread with null event args.
        /// </summary>
        public event EventHandler Changed;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Int32 RegOpenKeyEx(IntPtr hKey, string subKey, UInt32 options, Int32 samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Int32 RegCloseKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Int32 RegNotifyChangeKeyValue(IntPtr hKey, Boolean bWatchSubtree, RegChangeNotifyFilter dwNotifyFilter, SafeWaitHandle hEvent, Boolean fAsynchronous);

        /// <summary>
        /// Watches a registry key for changes.
        /// </summary>
        /// <param name="hive">registry Hive</param>
        /// <param name="subKey">registry Subkey name</param>
        public RegistryWatcher(RegistryHive hive, string subKey)
            : this(hive, subKey, RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Attribute | RegChangeNotifyFilter.Value | RegChangeNotifyFilter.Security)
        {
        }

        /// <summary>
        /// Manual reset, so once set it stays set and both the WaitAny and the loop check in
        /// WatcherThread see it.
        /// </summary>
        private ManualResetEvent m_stopEvent = new ManualResetEvent(false);

        /// <summary>
        /// Auto reset, so the WaitAny that returns 0 also clears it, and the next wait blocks until
        /// a newly armed notification fires.
        /// </summary>
        private AutoResetEvent m_registryChangedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Nothing is opened here; a missing key is only detected when Start runs.
        /// </summary>
        public RegistryWatcher(RegistryHive hive, string subKey, RegChangeNotifyFilter filter)
        {
            m_hive = hive;
            m_subKey = subKey;
            m_filter = filter;

            m_waitHandles = new WaitHandle[] { m_registryChangedEvent, m_stopEvent };
        }

        public Boolean IsWatching
        {
            // True from Start until Stop, and false again if arming the notification fails.
            get { return m_thread != null; }
        }

        /// <summary>
        /// Starts watching the registry field.
        /// </summary>
        public void Start()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("RegistryWatcher");
            }
            // A second Start while a thread is running does nothing.
            if (m_thread == null)
            {
                Int32 error = RegOpenKeyEx(ConvertRegistryHive(m_hive), m_subKey, 0, STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_NOTIFY, out m_hKey);
                // On either error no thread is started and the exception leaves Start.
                if (error == ERROR_FILE_NOT_FOUND)
                {
                    throw new Exception(string.Format("The watching key does not exist: {0}\\{1}", m_hive, m_subKey));
                }
                else if (error != ERROR_SUCCESS)
                {
                    throw new Exception(string.Format("Unable to watch key {0}\\{1}: {2}", m_hive, m_subKey, new Win32Exception(error)));
                }

                // Needed for a restart after Stop, since the stop event is still set and the new
                // loop would exit at once.
                m_stopEvent.Reset();
                m_thread = new Thread(new ThreadStart(WatcherThread));
                // A background thread does not keep the process alive.
                m_thread.IsBackground = true;
                m_thread.Name = "Zalmevik Registry Watcher thread";
                m_thread.Start();
            }
        }

        /// <summary>
        /// Stops watching the registry field.
        /// </summary>
        public void Stop()
        {
            // Calling Stop before Start, twice, or after Dispose does nothing.
            if (!m_disposed && m_thread != null && m_thread.IsAlive)
            {
                try
                {
                    m_stopEvent.Set();
                }
                catch (System.Threading.ThreadStateException ex)
                {
                    Log.Trace("Failed to abort RegistryWatcher thread because the thread had been suspended: {0}", ex);
                }
                // After Join returns, the thread's finally block has closed the key handle;
                // clearing m_thread lets Start open the key again.
                m_thread.Join();
                m_thread = null;
            }
        }

        private void WatcherThread()
        {
            try
            {
                // A zero timeout polls the stop event without blocking.
                while (!m_stopEvent.WaitOne(0, true))
                {
                    // The notification fires once per registration, so it is armed again on every
                    // pass.
                    if (!WatchKey())
                    {
                        return;
                    }
                    // On index 1 (stop), the loop condition sees the set stop event and the thread
                    // ends.
                    if (WaitHandle.WaitAny(m_waitHandles) == 0)
                    {
                        NotifyChange();
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including a failed WatchKey and an exception thrown
                // from the loop.
                RegCloseKey(m_hKey);
            }
        }

        private Boolean WatchKey()
        {
            // Watches the whole subtree and returns at once; Windows signals the event when a
            // change matching m_filter happens.
            Int32 error = RegNotifyChangeKeyValue(m_hKey, true, m_filter, m_registryChangedEvent.SafeWaitHandle, true);
            if (error != ERROR_SUCCESS)
            {
                Log.Warning("Error watching key {0}\\{1}: {2}", m_hive, m_subKey, new Win32Exception(error));
                // Makes IsWatching false; Stop then skips the Join because this thread is ending
                // by itself.
                m_thread = null;
                return false;
            }
            return true;
        }

        private IntPtr ConvertRegistryHive(RegistryHive hive)
        {
            switch (hive)
            {
                case RegistryHive.ClassesRoot:
                    return HKEY_CLASSES_ROOT;
                case RegistryHive.CurrentConfig:
                    return HKEY_CURRENT_CONFIG;
                case RegistryHive.CurrentUser:
                    return HKEY_CURRENT_USER;
                case RegistryHive.DynData:
                    return HKEY_DYN_DATA;
                case RegistryHive.LocalMachine:
                    return HKEY_LOCAL_MACHINE;
                case RegistryHive.PerformanceData:
                    return HKEY_PERFORMANCE_DATA;
                case RegistryHive.Users:
                    return HKEY_USERS;
                default:
                    // Thrown from Start before the key is opened or any thread is created.
                    throw new ArgumentException("Invalid registry hive for Registry Watcher.");
            }
        }        

        private void NotifyChange()
        {
            try
            {
                // Handler exceptions are swallowed so one failing handler does not end the watcher
                // thread.
                if (Changed != null)
                {
                    Changed(this, null);
                }
            }
            catch (Exception)
            {
                // Don't let thread die!
            }
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only a call with disposing true stops the thread; either way the object is marked
        /// disposed exactly once.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    Stop();
                }

                m_disposed = true;
            }
        }
    }
}
