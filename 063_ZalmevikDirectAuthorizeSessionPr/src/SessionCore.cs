/*
 * Tracks the desktops of one session and answers session messages about them; ProcessMessage sends
 * each request to its handler and turns any exception into an error reply. Known desktops live in
 * a dictionary of DesktopData keyed by name. The constructor seeds it with the default desktop and
 * with existing desktops that an explorer thread confirms, and CreateDesktop adds more. Work that
 * must run on a given desktop (validating it, closing its processes, asking which desktop a thread
 * uses, refreshing the wallpaper) goes to a DesktopThread bound to that desktop, with a small data
 * object shared between the two threads. Registry watchers on the user's control panel colour and
 * desktop keys trigger a background refresh. Deleting a desktop first closes or kills its
 * processes, then disposes its handle, watchers and name-query worker.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Principal;

using Microsoft.Win32;

using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Session.Common;

namespace Zalmevik.DirectAuthorize.Session.Process
{
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// Owns every DesktopData in m_desktops. Call Dispose to release the desktop handles, stop the
    /// registry watchers and end the name-query workers; the finalizer path only sets the disposed
    /// flag.
    /// </summary>
    class SessionCore : IDisposable
    {
        #region Inner class
        /// <summary>
        /// Resources held for one desktop: its handle, the state of its long-lived name-query
        /// worker and its two registry watchers. Every property goes through m_lockObj. Every
        /// public property throws ObjectDisposedException once the object is disposed, so a caller
        /// racing a delete can tell the desktop is gone.
        /// </summary>
        private class DesktopData: IDisposable
        {
            private SafeDesktopHandle m_handle;
            private GetDesktopNameData m_getNameData;
            private RegistryWatcher m_colorRegWatcher;
            private RegistryWatcher m_wallpaperRegWatcher;
            private readonly object m_lockObj = new object();
            private bool m_disposed = false;

            public DesktopData(SafeDesktopHandle handle)
            {
                // CreateDesktop passes a real handle. The default desktop and desktops found at
                // start-up are stored with null here.
                m_handle = handle;
            }

            /// <summary>
            /// Stays null until the first GetDesktopName request that reaches this desktop creates
            /// the worker; after that the same object is reused for every later query.
            /// </summary>
            public GetDesktopNameData GetNameData 
            {
                get
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        return m_getNameData;
                    }
                }
                set
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        m_getNameData = value;
                    }
                }
            }

            /// <summary>
            /// Assigned only while null by SubscribeControlPanelRegistryChange, so a desktop has at
            /// most one colour watcher; it is started later by StartControlPanelRegistryWatcher.
            /// </summary>
            public RegistryWatcher ColorRegWatcher
            {
                get
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        return m_colorRegWatcher;
                    }
                }
                set
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        m_colorRegWatcher = value;
                    }
                }
            }

            /// <summary>
            /// Same rule as the colour watcher: created at most once per desktop, started lazily
            /// when the desktop's background is refreshed.
            /// </summary>
            public RegistryWatcher WallpaperRegWatcher
            {
                get
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        return m_wallpaperRegWatcher;
                    }
                }
                set
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        m_wallpaperRegWatcher = value;
                    }
                }
            }

            public SafeDesktopHandle Handle 
            {
                get 
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        return m_handle;
                    }
                }
            }

            #region IDisposable Member

            /// <summary>
            /// Deliberately skips ThrowIfDisposed, because it is the flag that ThrowIfDisposed
            /// itself reads.
            /// </summary>
            private bool IsDisposed 
            {
                get
                {
                    lock (m_lockObj)
                    {
                        return m_disposed;
                    }
                }
                
                set
                {
                    lock (m_lockObj)
                    {
                        m_disposed = value;
                    }
                }
            }

            void ThrowIfDisposed()
            {
                if (IsDisposed) throw new ObjectDisposedException("DesktopData"); 
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~DesktopData()
            {
                Dispose(false);
            }

            /// <summary>
            /// Releases the handle first, then disposes the name data, which cancels and wakes its
            /// worker, then stops each watcher before disposing it. The getters used here still
            /// pass ThrowIfDisposed because the flag is set only at the end. When called from the
            /// finalizer (disposing false), it only sets the flag.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (Handle != null)
                        {
                            Handle.Dispose();
                        }

                        if (GetNameData != null)
                        {
                            GetNameData.Dispose();
                        }

                        if (ColorRegWatcher != null)
                        {
                            ColorRegWatcher.Stop();
                            ColorRegWatcher.Dispose();
                        }

                        if (WallpaperRegWatcher != null)
                        {
                            WallpaperRegWatcher.Stop();
                            WallpaperRegWatcher.Dispose();
                        }
                    }
                    // Must come after the cleanup above; setting it earlier would make the Handle
                    // and watcher getters throw in the middle of disposal.
                    IsDisposed = true;
                }
            }
            #endregion
        }

        /// <summary>
        /// Carries a desktop name into ValidateDesktop and brings the verdict back. IsValid starts
        /// false, is written on the desktop thread and is read by InitializeDesktops, so it is
        /// locked; the name never changes after construction.
        /// </summary>
        private class DesktopState
        {
            private string m_desktopName;
            private bool m_isValid;
            private readonly object m_lockObj = new object();

            public DesktopState(string desktopName)
            {
                m_desktopName = desktopName;
            }

            public string DesktopName
            {
                get
                {
                    return m_desktopName;
                }
            }

            public bool IsValid 
            {
                get
                {
                    lock(m_lockObj)
                    {
                        return m_isValid;
                    }
                }
                set
                {
                    lock(m_lockObj)
                    {
                        m_isValid = value;
                    }
                }
            }
        }

        /// <summary>
        /// Input and result of CloseProcesses. Name, force flag and client process id are fixed at
        /// construction. Succeeded starts false, is written on the desktop thread and is read back
        /// by DeleteDesktop.
        /// </summary>
        private class CloseProcessesData
        {
            private string m_desktopName;
            private int m_clientProcessId;
            private bool m_succeeded;
            private bool m_force;
            private readonly object m_lockObj = new object();

            public CloseProcessesData(string desktopName, bool force, int clientProcessId)
            {
                m_desktopName = desktopName;
                m_clientProcessId = clientProcessId;
                m_force = force;
            }

            public string DesktopName
            {
                get
                {
                    return m_desktopName;
                }
            }

            public int ClientProcessId
            {
                get
                {
                    return m_clientProcessId;
                }
            }

            public bool Force
            {
                get
                {
                    return m_force;
                }
            }

            public bool Succeeded
            {
                get
                {
                    lock (m_lockObj)
                    {
                        return m_succeeded;
                    }
                }
                set
                {
                    lock (m_lockObj)
                    {
                        m_succeeded = value;
                    }
                }
            }
        }

        /// <summary>
        /// State shared by GetDesktopName and the single InternalGetDesktopName worker of one
        /// desktop. The requester writes ThreadId, sets WakeupHandle and blocks on WaitHandle. The
        /// worker writes DesktopName, sets WaitHandle and blocks on WakeupHandle. Both events are
        /// auto-reset, so each Set releases one wait and then resets itself.
        /// </summary>
        private class GetDesktopNameData: IDisposable
        {
            string m_desktopName;
            int m_threadId;
            bool m_cancel;
            readonly object m_lockObj = new object();
            /// <summary>
            /// Starts unsignalled, so a new worker runs its first query right away and only then
            /// blocks here for the next request.
            /// </summary>
            EventWaitHandle m_wakeupHandle = new EventWaitHandle(false, EventResetMode.AutoReset);  
            EventWaitHandle m_waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);  
            bool m_disposed = false;

            public GetDesktopNameData()
            {
            }

            public int ThreadId
            {
                get
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        return m_threadId;
                    }
                }
                set
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        m_threadId = value;
                    }
                }
            }

            public string DesktopName
            {
                get
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        return m_desktopName;
                    }
                }
                set
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        m_desktopName = value;
                    }
                }
            }

            public EventWaitHandle WaitHandle
            { 
                get 
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        return m_waitHandle;
                    }
                } 
            }

            public EventWaitHandle WakeupHandle
            {
                get 
                {
                    ThrowIfDisposed();
                    lock (m_lockObj)
                    {
                        return m_wakeupHandle;
                    }
                } 
            }

            /// <summary>
            /// Has no disposed check, so the worker can still read it after Dispose and leave its
            /// loop; only Dispose sets it, through the private setter.
            /// </summary>
            public bool Cancel
            {
                get
                {
                    lock (m_lockObj)
                    {
                        return m_cancel;
                    }
                }
                private set
                {
                    lock (m_lockObj)
                    {
                        m_cancel = value;
                    }
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~GetDesktopNameData()
            {
                Dispose(false);
            }

            bool IsDisposed
            {
                get
                {
                    lock (m_lockObj)
                    {
                        return m_disposed;
                    }
                }
                set
                {
                    lock (m_lockObj)
                    {
                        m_disposed = value;
                    }
                }
            }

            void ThrowIfDisposed()
            {
                if (IsDisposed) throw new ObjectDisposedException("GetDesktopNameData"); 
            }

            /// <summary>
            /// Sets Cancel before setting WakeupHandle, so a worker released from its wait sees
            /// true in the loop condition and returns. Both events are then closed. The getters
            /// used here still work because IsDisposed is set only at the end.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        Cancel = true;
                        WakeupHandle.Set();

                        if (m_waitHandle != null) m_waitHandle.Close();
                        if (m_wakeupHandle != null) m_wakeupHandle.Close();
                    }
                    IsDisposed = true;
                }
            }
        }
        #endregion
        #region DllImport
        /// <summary>
        /// Signature of the console control handler given to SetConsoleCtrlHandler; returning true
        /// reports the event as handled.
        /// </summary>
        delegate bool ConsoleCtrlDelegate(uint dwCtrlEvent);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool TerminateProcess(IntPtr hProcess, uint uExitCode);

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern Boolean AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern Boolean FreeConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern Boolean GenerateConsoleCtrlEvent(uint dwCtrlEvent, uint dwProcessGroupId);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern Boolean SetConsoleCtrlHandler(ConsoleCtrlDelegate handler, Boolean add);
        #endregion

        #region Structure
        /// <summary>
        /// Values of the optional header's Subsystem field. The enum is based on ushort so that,
        /// when marshalled, it takes the same 16 bits the field has in the file.
        /// </summary>
        private enum SubSystemType : ushort
        {
            IMAGE_SUBSYSTEM_UNKNOWN = 0,
            IMAGE_SUBSYSTEM_NATIVE = 1,
            IMAGE_SUBSYSTEM_WINDOWS_GUI = 2,
            IMAGE_SUBSYSTEM_WINDOWS_CUI = 3,
            IMAGE_SUBSYSTEM_OS2_CUI = 5,
            IMAGE_SUBSYSTEM_POSIX_CUI = 7,
            IMAGE_SUBSYSTEM_WINDOWS_CE_GUI = 9,
            IMAGE_SUBSYSTEM_EFI_APPLICATION = 10,
            IMAGE_SUBSYSTEM_EFI_BOOT_SERVICE_DRIVER = 11,
            IMAGE_SUBSYSTEM_EFI_RUNTIME_DRIVER = 12,
            IMAGE_SUBSYSTEM_EFI_ROM = 13,
            IMAGE_SUBSYSTEM_XBOX = 14,
            IMAGE_SUBSYSTEM_WINDOWS_BOOT_APPLICATION = 16,
        }

        const ushort IMAGE_DOS_SIGNATURE = 0x5A4D;
        /// <summary>
        /// Laid out sequentially, the default for C# structs, so Read&lt;T&gt; maps the first
        /// Marshal.SizeOf bytes of the file onto these fields. The ByValArray attributes make the
        /// two reserved arrays count as 4 and 10 inline words. IsConsoleApplication uses only
        /// e_magic and e_lfanew.
        /// </summary>
        struct IMAGE_DOS_HEADER
        {
            public UInt16 e_magic; // Magic number
            public UInt16 e_cblp; // Bytes on last page of file
            public UInt16 e_cp; // Pages in file
            public UInt16 e_crlc; // Relocations
            public UInt16 e_cparhdr; // Size of header in paragraphs
            public UInt16 e_minalloc; // Minimum extra paragraphs needed
            public UInt16 e_maxalloc; // Maximum extra paragraphs needed
            public UInt16 e_ss; // Initial (relative) SS value
            public UInt16 e_sp; // Initial SP value
            public UInt16 e_csum; // Checksum
            public UInt16 e_ip; // Initial IP value
            public UInt16 e_cs; // Initial (relative) CS value
            public UInt16 e_lfarlc; // File address of relocation table
            public UInt16 e_ovno; // Overlay number
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public UInt16[] e_res1; //  Reserved words
            public UInt16 e_oemid; // OEM identifier (for e_oeminfo)
            public UInt16 e_oeminfo; // OEM information; e_oemid specific
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public UInt16[] e_res2; // Reserved words
            public Int32 e_lfanew; // File address of new exe header
        }

        /// <summary>
        /// Two 32-bit values per entry; the optional header ends with sixteen of these.
        /// </summary>
        struct IMAGE_DATA_DIRECTORY
        {
            public UInt32 VirtualAddress;
            public UInt32 Size;
        }

        const UInt32 IMAGE_NT_SIGNATURE = 0x00004550;
        /// <summary>
        /// Read right after the NT signature; reading it moves the stream to the optional header,
        /// and none of its fields is inspected here.
        /// </summary>
        struct IMAGE_FILE_HEADER
        {
            public UInt16 Machine;
            public UInt16 NumberOfSections;
            public UInt32 TimeDateStamp;
            public UInt32 PointerToSymbolTable;
            public UInt32 NumberOfSymbols;
            public UInt16 SizeOfOptionalHeader;
            public UInt16 Characteristics;
        }

        // Optional Header 32 bit
        struct IMAGE_OPTIONAL_HEADER
        {
            //
            // Standard fields.
            //

            public UInt16 Magic;
            public byte MajorLinkerVersion;
            public byte MinorLinkerVersion;
            public UInt32 SizeOfCode;
            public UInt32 SizeOfInitializedData;
            public UInt32 SizeOfUninitializedData;
            public UInt32 AddressOfEntryPoint;
            public UInt32 BaseOfCode;
            public UInt32 BaseOfData;

            //
            // NT additional fields.
            //

            public UInt32 ImageBase;
            public UInt32 SectionAlignment;
            public UInt32 FileAlignment;
            public UInt16 MajorOperatingSystemVersion;
            public UInt16 MinorOperatingSystemVersion;
            public UInt16 MajorImageVersion;
            public UInt16 MinorImageVersion;
            public UInt16 MajorSubsystemVersion;
            public UInt16 MinorSubsystemVersion;
            public UInt32 Win32VersionValue;
            public UInt32 SizeOfImage;
            public UInt32 SizeOfHeaders;
            public UInt32 CheckSum;
            /// <summary>
            /// The only field IsConsoleApplication reads. Every field before it must keep its
            /// marshalled size, or this field would be read from the wrong offset.
            /// </summary>
            public SubSystemType Subsystem;
            public UInt16 DllCharacteristics;
            public UInt32 SizeOfStackReserve;
            public UInt32 SizeOfStackCommit;
            public UInt32 SizeOfHeapReserve;
            public UInt32 SizeOfHeapCommit;
            public UInt32 LoaderFlags;
            public UInt32 NumberOfRvaAndSizes;

            public IMAGE_DATA_DIRECTORY ExportTable;
            public IMAGE_DATA_DIRECTORY ImportTable;
            public IMAGE_DATA_DIRECTORY ResourceTable;
            public IMAGE_DATA_DIRECTORY ExceptionTable;
            public IMAGE_DATA_DIRECTORY CertificateTable;
            public IMAGE_DATA_DIRECTORY BaseRelocationTable;
            public IMAGE_DATA_DIRECTORY Debug;
            public IMAGE_DATA_DIRECTORY Architecture;
            public IMAGE_DATA_DIRECTORY GlobalPtr;
            public IMAGE_DATA_DIRECTORY TLSTable;
            public IMAGE_DATA_DIRECTORY LoadConfigTable;
            public IMAGE_DATA_DIRECTORY BoundImport;
            public IMAGE_DATA_DIRECTORY IAT;
            public IMAGE_DATA_DIRECTORY DelayImportDescriptor;
            public IMAGE_DATA_DIRECTORY CLRRuntimeHeader;
            public IMAGE_DATA_DIRECTORY Reserved;
        }
        #endregion

        #region Constance
        /// <summary>
        /// Passed to GetWindowLong to fetch the window style bits, which CloseProcesses masks with
        /// WS_VISIBLE.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_VISIBLE = 0x10000000;
        /// <summary>
        /// Console control event sent by CloseConsoleProcess through GenerateConsoleCtrlEvent.
        /// </summary>
        private const int CTRL_BREAK_EVENT = 1;
        /// <summary>
        /// Exit code given to TerminateProcess for every process KillProcess ends.
        /// </summary>
        private const int EXIT_CODE = 1;
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_ACCESS_DENIED = 5;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int ERROR_INVALID_PARAMETER = 87;
        private const string WINLOGON_DESKTOP = "WinLogon";
        private const string EXPLORER_PROCESS = "explorer";
        private const string EXPLORER_PROCESS_WITH_EXT = "explorer.exe";
        /// <summary>
        /// Milliseconds CloseProcesses waits after asking a window to close: 5000 for a normal
        /// delete, and FORCE_EXIT_TIME_OUT (1000) when force is set.
        /// </summary>
        private const int EXIT_TIME_OUT = 5000;
        private const int FORCE_EXIT_TIME_OUT = 1000;
        #endregion

        /// <summary>
        /// Keyed by desktop name with the dictionary's default, case-sensitive string comparer. The
        /// dictionary is also the lock object for the accessors below, each of which holds it for a
        /// single dictionary operation only.
        /// </summary>
        private Dictionary<string, DesktopData> m_desktops = new Dictionary<string, DesktopData>();
        private bool m_disposed = false;
        /// <summary>
        /// GetDesktopName holds this around each desktop's query, so two requests never drive the
        /// same GetDesktopNameData worker at once.
        /// </summary>
        private object m_lockGetDesktopName = new object();

        /// <summary>
        /// InitializeDesktops must run first: InitializeDesktopBackground subscribes watchers only
        /// for desktops already in the dictionary.
        /// </summary>
        public SessionCore()
        {
            InitializeDesktops();
            InitializeDesktopBackground();
        }

        /// <summary>
        /// Raised by any desktop's colour or wallpaper watcher. It passes no name, so
        /// RefreshDesktopBackground works on whichever desktop is active at that moment.
        /// </summary>
        private void DesktopSettingsRegistryChanged(object sender, EventArgs e)
        {
            Log.Verbose("DesktopSettingsRegistryChanged detected");
            RefreshDesktopBackground();
        }

        /// <summary>
        /// Creates or opens the subkey and closes the returned key at once through the using block,
        /// so the only effect is that the key exists.
        /// </summary>
        private void CreateKey(RegistryKey baseKey, string keyName)
        {
            using (baseKey.CreateSubKey(keyName))
            {
            }
        }

        /// <summary>
        /// Builds a relative path, for example userSid "S", isPolicy true, subKey "K" gives
        /// S\SOFTWARE\Policies\COMPANY_NAME\K (using the values of the two settings constants).
        /// With no SID the leading part is empty, and Path.Combine then returns the next part
        /// alone.
        /// </summary>
        private string GetKeyName(string subKey, string userSid = null, bool isPolicy = false)
        {
            string keyName = !string.IsNullOrEmpty(userSid) ? userSid : string.Empty;

            keyName = Path.Combine(keyName, ZalmevikCommonSettings.SOFTWARE);
       
            if (isPolicy)
            {
                keyName = Path.Combine(keyName, "Policies");
            }

            keyName = Path.Combine(keyName, ZalmevikCommonSettings.COMPANY_NAME);
            keyName = Path.Combine(keyName, subKey);

            return keyName;
        }
            
        /// <summary>
        /// Returns a copy of the keys, so callers can loop without holding the lock while entries
        /// are added or removed.
        /// </summary>
        private List<string> GetDesktops()
        {
            List<string> names=null;
            lock(m_desktops)
            {
                names = new List<string>(m_desktops.Keys);
            }
            return names;
        }
        private void RemoveDesktop(string desktopName)
        {
            lock (m_desktops)
            {
                m_desktops.Remove(desktopName);
            }
        }
        private bool DesktopExists(string desktopName)
        {
            lock (m_desktops)
            {
                return m_desktops.ContainsKey(desktopName);
            }
        }

        private bool TryGetDesktop(string desktopName, out DesktopData desktop)
        {
            lock (m_desktops)
            {
                return m_desktops.TryGetValue(desktopName, out desktop);
            }
        }

        /// <summary>
        /// The indexer adds a new entry or replaces one with the same name; CreateDesktop checks
        /// DesktopExists before calling this.
        /// </summary>
        private void StoreDesktop(string desktop, SafeDesktopHandle desktopHandle)
        {
            lock (m_desktops)
            {
                m_desktops[desktop] = new DesktopData(desktopHandle);
            }
        }

        /// <summary>
        /// Runs once from the constructor; afterwards the dictionary holds the default desktop and
        /// each other desktop, except WinLogon, that ValidateDesktop confirmed.
        /// </summary>
        void InitializeDesktops()
        {
            // Add default desktop and let the session process to hold it, so that it can be switch to default desktop anytime:
            //   -- SwithcDesktop() function will fail if the desktop is being destoyed.
            //      the function will switch to the default desktop for some case (like screen saver).
            StoreDesktop(Desktop.DefaultDesktopName, null);

            // For other desktops, get exists desktops in the window station
            List<string> desktops = Desktop.GetDesktops();
            foreach (string desktop in desktops)
            {
                 // Current session process shoud not hold the WinLogon desktop, it may result in block
                if(desktop.Equals(WINLOGON_DESKTOP, StringComparison.OrdinalIgnoreCase) ||  
                   desktop.Equals(Desktop.DefaultDesktopName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // There may exists some desktops which are created by other user's dzsession.exe, 
                // we need to do following step to verify the existence of desktop
                // -- Create a new thread
                // -- Switch new thread to the desktop
                // -- Enumerate all the processes in current session id and search explorer.
                //    If we can find the desktop name if any thread, we can conclude it is an exists desktop.
                DesktopThread thr = new DesktopThread(desktop, ValidateDesktop);
                DesktopState state = new DesktopState(desktop);
                // The verdict is read from state right after StartAndWait returns, so only
                // desktops where ValidateDesktop found a matching explorer thread get an entry,
                // with a null handle.
                thr.StartAndWait(state);
                if (state.IsValid)
                {
                    StoreDesktop(desktop, null);
                }
            }
        }

        /// <summary>
        /// Builds Users-hive paths such as "S\Control Panel\Colors" and "S\Control Panel\Desktop"
        /// for SID "S", and hooks both to DesktopSettingsRegistryChanged without starting them.
        /// Nothing happens for a desktop that is not in the dictionary. A null userSid makes
        /// Path.Combine throw ArgumentNullException, which both callers catch and log.
        /// </summary>
        void SubscribeControlPanelRegistryChange(string desktopName, string userSid)
        {
            DesktopData desk;
            if (TryGetDesktop(desktopName, out desk))
            {
                // Control panel color
                if (desk.ColorRegWatcher == null)
                {
                    string keyName = Path.Combine(Path.Combine(userSid, "Control Panel"), "Colors");
                    Log.Verbose("Subscribe control panel color registry watcher for desktop {0} (keyName: {1})", desktopName, keyName);
                    RegistryWatcher watcher = new RegistryWatcher(RegistryHive.Users, keyName);
                    watcher.Changed += new EventHandler(DesktopSettingsRegistryChanged);
                    desk.ColorRegWatcher = watcher;
                }

                // Control panel wallpaper
                if (desk.WallpaperRegWatcher == null)
                {
                    string keyName = Path.Combine(Path.Combine(userSid, "Control Panel"), "Desktop");
                    Log.Verbose("Subscribe control panel wallpaper registry watcher for desktop {0} (keyName: {1})", desktopName, keyName);
                    RegistryWatcher watcher = new RegistryWatcher(RegistryHive.Users, keyName);
                    watcher.Changed += new EventHandler(DesktopSettingsRegistryChanged);
                    desk.WallpaperRegWatcher = watcher;
                }
            }
        } 

        /// <summary>
        /// Starts only watchers that exist and are not already watching, so calling it on every
        /// refresh is harmless. Each start failure is logged on its own, so a failing colour
        /// watcher does not stop the wallpaper watcher from starting.
        /// </summary>
        void StartControlPanelRegistryWatcher(string desktopName)
        {
            DesktopData desk;
            if (TryGetDesktop(desktopName, out desk))
            {
                if (desk.ColorRegWatcher != null && !desk.ColorRegWatcher.IsWatching)
                {
                    try
                    {
                        Log.Verbose("Start control panel color registry watcher for desktop {0}", desktopName);
                        desk.ColorRegWatcher.Start();
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to start control panel color registry watcher for desktop {0}: {1}", desktopName, e.Message);
                    }
                }

                if (desk.WallpaperRegWatcher != null && !desk.WallpaperRegWatcher.IsWatching)
                {
                    try
                    {
                        Log.Verbose("Start control panel wallpaper registry watcher for desktop {0}", desktopName);
                        desk.WallpaperRegWatcher.Start();
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to start control panel wallpaper registry watcher for desktop {0}: {1}", desktopName, e.Message);
                    }
                }
            } 
        }
        
        /// <summary>
        /// Only acts when Desktop.IsPrivilegeDesktopSupported is true. It takes the SID of the user
        /// logged on to this process's session and subscribes watchers for every desktop known so
        /// far. Any exception is logged, so the constructor still completes without background
        /// tracking.
        /// </summary>
        private void InitializeDesktopBackground()
        {
            try
            {
                if (Desktop.IsPrivilegeDesktopSupported())
                {
                    int sessionId = Process.GetCurrentProcess().SessionId;
                    string userSid = string.Empty;
                    using (WindowsIdentity id = TsAPI.GetWindowsIdentity((uint)sessionId))
                    {
                        // The identity is disposed as soon as its SID string has been copied out.
                        userSid = id.User.Value;
                    }

                    foreach (string desktop in GetDesktops())
                    {
                        SubscribeControlPanelRegistryChange(desktop, userSid);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to initialize desktop background: {0}", e.Message);
            }
        }

        /// <summary>
        /// Runs on a thread bound to the candidate desktop. The desktop counts as valid once the
        /// first thread of any explorer process in this session reports that desktop name, compared
        /// case-insensitively. The loop stops at the first match, and a Win32Exception from one
        /// process only skips that process.
        /// </summary>
        void ValidateDesktop(object data)
        {
            DesktopState state = data as DesktopState;
            int sessionId = Process.GetCurrentProcess().SessionId;

            Process[] processes = Process.GetProcessesByName(EXPLORER_PROCESS);
            foreach (Process p in processes)
            {
                try
                {
                    // Ignore explorer in different sessions
                    if (p.SessionId != sessionId || p.HasExited)
                    {
                        continue;
                    }

                    // Retrive desktop name of the first thread
                    if (p.Threads.Count != 0)
                    {
                        // Only the first thread is checked, so an explorer whose first thread sits
                        // on another desktop does not confirm this one.
                        ProcessThread th = p.Threads[0];
                        string desktopName = Desktop.GetDesktopName((uint)th.Id);
                        if (desktopName.Equals(state.DesktopName, StringComparison.OrdinalIgnoreCase))
                        {
                            state.IsValid = true;
                        }
                    }

                    // Notify the sender if we can determine the desktop validation
                    if (state.IsValid)
                    {
                        break;
                    }
                }
                catch (Win32Exception e)
                {
                    Log.Information("Failed to retrieve process information. '{0}'", e.Message);
                }
            }
        }

        /// <summary>
        /// Does no work here; the empty reply only acknowledges the request.
        /// </summary>
        Common.ExitReply Exit(ExitRequest request)
        {
            return new ExitReply();
        }

        /// <summary>
        /// Uses the key snapshot, so the reply lists the default desktop and any desktop validated
        /// at start-up along with created ones.
        /// </summary>
        GetDesktopsReply GetDesktops(GetDesktopsRequest request)
        {
            return new GetDesktopsReply()
            {
                Desktops = GetDesktops(),
            };
        }

        /// <summary>
        /// Rejects an empty or duplicate name, creates the handle and stores it, then subscribes
        /// watchers for the requesting user's SID. A failed subscription is only logged and the
        /// desktop stays created. Of the Win32 errors, only one that translates to
        /// NotEnoughMemoryException is replaced by the maximum-desktops message; the rest propagate
        /// unchanged.
        /// </summary>
        CreateDesktopReply CreateDesktop(CreateDesktopRequest request) 
        {
            if (String.IsNullOrEmpty(request.DesktopName))
            {
                throw new ArgumentException("The desktop name may not be null or empty", "request.DesktopName");
            }

            if (DesktopExists(request.DesktopName))
            {
                throw new AlreadyExistsException(SafeFormat.Format("Desktop '{0}' already exists.", request.DesktopName));
            }
           
            try
            {
                SafeDesktopHandle desktopHandle = Desktop.CreateDesktopHandle(request.DesktopName);
                StoreDesktop(request.DesktopName, desktopHandle);

                // Monitor control panel settings modification and 
                // try to refresh background when the settings change
                try
                {
                    SubscribeControlPanelRegistryChange(request.DesktopName, request.ElevatedUserSid);
                }
                catch (Exception e)
                {
                    Log.Error("Failed to initialize desktop background on {0}: {1}", request.DesktopName, e.Message);
                }
            }
            catch (Win32Exception e)
            {
                Exception ce = ExceptionHandler.TranslateWin32Exception(e);
                
                if (ce is NotEnoughMemoryException)
                {
                    // Desktop type is not configured to support this number of desktops.
                    // Because the error code STATUS_NO_MEMORY(0xC0000017) means "Not enough virtual memory or paging file quota is avaialble."
                    throw new Exception(Session.Process.Properties.Resources.ErrorMaxDesktopsReached, e);
                }

                // A bare throw rethrows the original Win32Exception with its stack trace intact.
                throw;
            }

            return new CreateDesktopReply();
        }

        /// <summary>
        /// A ClientProcessId of 0 deletes the desktop without closing its processes; any other
        /// value closes them first, leaving that client process alone.
        /// </summary>
        DeleteDesktopReply DeleteDesktop(DeleteDesktopRequest request)
        {
            if (String.IsNullOrEmpty(request.DesktopName))
            {
                throw new ArgumentException("The desktop name may not be null or empty", "request.DesktopName");
            }

            bool succeed = DeleteDesktop(request.DesktopName, request.ClientProcessId, request.Force);
            return new DeleteDesktopReply() { Succeeded = succeed };
        }

        /// <summary>
        /// Passes -1, which is nonzero, so each desktop's processes are closed with force set, then
        /// the desktop is removed. Individual results are ignored. A NotFoundException for a
        /// desktop removed after the snapshot ends the loop and becomes an error reply in
        /// ProcessMessage.
        /// </summary>
        DeleteAllDesktopsReply DeleteAllDesktops(DeleteAllDesktopsRequest request)
        {
            List<string> desktops = GetDesktops();
            foreach (string desktop in desktops)
            {
                // Close all processes on the desktop and then delete it
                DeleteDesktop(desktop, -1, true);
            }
            return new DeleteAllDesktopsReply();
        }

        /// <summary>
        /// Reports the active desktop straight from Desktop.GetActiveDesktopName; the dictionary is
        /// not consulted, so the name may be one this process does not track.
        /// </summary>
        GetActiveDesktopNameReply GetActiveDesktopName(GetActiveDesktopNameRequest request)
        {
            string desktopName = Desktop.GetActiveDesktopName();
            Log.Verbose("Active desktopName: {0}", desktopName);
            return new GetActiveDesktopNameReply()
            {
                DesktopName = desktopName,
            };
        }

        /// <summary>
        /// Asks each known desktop's worker, in snapshot order, which desktop the requested thread
        /// uses, and returns the first non-empty answer. If no worker reports one, the reply's name
        /// is null. Each desktop's worker is created lazily on its first query and reused
        /// afterwards. A desktop disposed during its query raises ObjectDisposedException, which is
        /// logged, and the loop goes on to the next desktop.
        /// </summary>
        GetDesktopNameReply GetDesktopName(GetDesktopNameRequest request)
        {
            string desktopName = null;
            List<string> desktops = GetDesktops();
            foreach (string desktopKey in desktops)
            {
                lock (m_lockGetDesktopName)
                {
                    try
                    {
                        DesktopData desktop = null;
                        if (TryGetDesktop(desktopKey, out desktop))
                        {
                            GetDesktopNameData data = desktop.GetNameData;
                            // Create thread the first time
                            if (data == null)
                            {
                                Log.Verbose("Create get desktop name thread: {0}", desktopKey);

                                data = new GetDesktopNameData();
                                // ThreadId is set before the worker starts, so its first pass
                                // already queries the right thread.
                                data.ThreadId = request.ThreadId;

                                DesktopThread thr = new DesktopThread(desktopKey, InternalGetDesktopName);
                                thr.Start(data);

                                // Store in dictionary
                                desktop.GetNameData = data;
                            }
                            else
                            {
                                // Wake it up to do the work
                                data.DesktopName = null;
                                data.ThreadId = request.ThreadId;
                                // Set only after DesktopName has been cleared and ThreadId
                                // updated, so the released worker uses the new thread id and a
                                // stale answer from an earlier request cannot be read as this
                                // one's.
                                data.WakeupHandle.Set();
                            }

                            // Wait until we get the desktops name back
                            data.WaitHandle.WaitOne();

                            // Find the name and leave the loop
                            if (!String.IsNullOrEmpty(data.DesktopName))
                            {
                                desktopName = data.DesktopName;
                                // First match wins; the per-desktop lock is released as the loop
                                // exits.
                                break;
                            }
                        }
                    }
                    catch (ObjectDisposedException e)
                    {
                        Log.Verbose("Desktop {0} is deleted while attemping to check the desktop name of thread {1}: {2}", desktopKey, request.ThreadId, e.Message);
                    }
                }
            }
            return new GetDesktopNameReply()
            {
                DesktopName = desktopName,
            };
        }

        /// <summary>
        /// Loop run on a desktop's worker thread: query the desktop of data.ThreadId, store the
        /// answer, signal WaitHandle, then sleep on WakeupHandle. A failed query is only logged and
        /// leaves DesktopName as it was, which is null because the requester clears it before
        /// waking the worker. The loop ends when Dispose sets Cancel, or when touching the closed
        /// events throws ObjectDisposedException.
        /// </summary>
        void InternalGetDesktopName(object dataObj)
        {
            if (!(dataObj is GetDesktopNameData))
            {
                throw new ArgumentException("Invalid argument");
            }

            GetDesktopNameData data = (GetDesktopNameData)dataObj;
            try
            {
                while (!data.Cancel)
                {
                    try
                    {
                        data.DesktopName = Desktop.GetDesktopName((uint)data.ThreadId);
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Unable to get name of desktop associated with thread {0}: {1}", data.ThreadId, e);
                    }

                    // Notify we got it
                    data.WaitHandle.Set();
        
                    // Wait to be woken up again
                    data.WakeupHandle.WaitOne();
                }
            }
            catch (ObjectDisposedException e)
            {
                Log.Verbose("Desktop is deleted while attemping to check the desktop name of a thread: {0}", e.Message);
            }
        }

        /// <summary>
        /// Throws NotFoundException for an unknown name. Otherwise it optionally closes the
        /// desktop's processes on a thread bound to that desktop. Only if that succeeded does it
        /// dispose the DesktopData and remove the entry. When closing fails, the entry and handle
        /// stay, and false is returned so the caller can retry.
        /// </summary>
        bool DeleteDesktop(string desktopName, int clientProcessId, bool force)
        {
            Log.Verbose("DeleteDesktop desktopName: {0}, clientProcessId:{1}, force:{2}", desktopName, clientProcessId, force);
            DesktopData desktop;
            if (!TryGetDesktop(desktopName, out desktop))
            {
                throw new NotFoundException(SafeFormat.Format("Desktop '{0}' does not exists.", desktopName));
            }

            // Close processes in the desktop first if client process id is not null
            bool succeeded = true;
            if (clientProcessId != 0)
            {
                DesktopThread thr = new DesktopThread(desktopName, CloseProcesses);
                CloseProcessesData data = new CloseProcessesData(desktopName, force, clientProcessId);
                // The result is read from data right after StartAndWait returns; Succeeded stays
                // false unless CloseProcesses sets it.
                thr.StartAndWait(data);
                succeeded = data.Succeeded;
            }
            
            // If successfule, destroy the desktop and remove it from the dictionary
            if (succeeded)
            {
                if (desktop != null)
                {
                    desktop.Dispose();
                }

                RemoveDesktop(desktopName);
            }

            Log.Verbose("DeleteDesktop desktopName: {0}, succeeded: {1}", desktopName, succeeded);
            return succeeded;
        }

        /// <summary>
        /// Switches first, then refreshes the background of the target desktop, which also starts
        /// that desktop's registry watchers if they are not running yet.
        /// </summary>
        SwitchToDesktopReply SwitchToDesktop(SwitchToDesktopRequest request)
        {
            if (String.IsNullOrEmpty(request.DesktopName))
            {
                throw new ArgumentException("The desktop name may not be null or empty", "request.DesktopName");
            }

            // Thread handle might be invalid due to caller process terminated, need create a new one for runas
            Desktop.SwitchDesktop(request.DesktopName);

            // Refresh background wallpaper
            RefreshDesktopBackground(request.DesktopName);

            return new SwitchToDesktopReply();
        }

        /// <summary>
        /// Runs on a thread bound to the target desktop. It sorts processes of this session into
        /// normal processes and explorers, then closes the normal ones and kills explorers last.
        /// This process, the client process and exited processes are skipped. A process whose
        /// desktop can't be read is left alone. Succeeded is true unless a visible window refused
        /// to close in a non-forced delete.
        /// </summary>
        void CloseProcesses(object dataObj)
        {
            if (!(dataObj is CloseProcessesData))
            {
                throw new ArgumentException("Invalid argument");
            }

            CloseProcessesData info = (CloseProcessesData)dataObj;
            if (String.IsNullOrEmpty(info.DesktopName))
            {
                throw new ArgumentException("The desktop name may not be null or empty", "info.DesktopName");
            }

            Log.Verbose("CloseProcesses DesktopName={0}, ClientProcessId={1}, Force={2}", info.DesktopName, info.ClientProcessId, info.Force);

            int currentProcess = Process.GetCurrentProcess().Id;
            int sessionId = Process.GetCurrentProcess().SessionId;
            // The explorer path is built from windir, so an explorer.exe elsewhere on disk counts
            // as a normal process.
            string windir = Environment.GetEnvironmentVariable("windir");
            string expExe = Path.Combine(windir, EXPLORER_PROCESS_WITH_EXT);

            // Put explorer into separate list in order to terminate them in the end.
            List<Process> processes = new List<Process>();
            List<Process> explorers = new List<Process>();

            // Find processes that associate to specific desktop name
            // Get the process list in current sesion, and skip the processes is associated with the terminal desktop.
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    // Ignore processes in different other sessions and process itself/parent process
                    if (p.SessionId != sessionId || p.Id == currentProcess || p.Id == info.ClientProcessId || p.HasExited)
                    {
                        continue;
                    }

                    // Skip the process if it does not associate to any interactive window station.
                    foreach (ProcessThread th in p.Threads)
                    {
                        // One thread on the target desktop is enough to claim the process; the
                        // break below stops checking its other threads.
                        string desktopName = Desktop.GetDesktopName((uint)th.Id);
                        if (desktopName.Equals(info.DesktopName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Reading MainModule can throw Win32Exception, which lands in the
                            // catch below; the process is then neither closed nor killed.
                            if (p.MainModule != null && p.MainModule.FileName.Equals(expExe, StringComparison.OrdinalIgnoreCase))
                            {
                                explorers.Add(p);
                            }
                            else
                            {
                                processes.Add(p);
                            }

                            break;
                        }
                    }
                }
                catch (Win32Exception e)
                {
                    // What we want is exactly identify each process without any confuse
                    // Skip following exception:
                    // -- ERROR_FILE_NOT_FOUND        // The process may have been ended.
                    // -- ERROR_ACCESS_DENIED         // Some system process maybe inaccessible.
                    // -- ERROR_INSUFFICIENT_BUFFER   // It may result from outdated .NET LocalProcessInformation or 
                    //                                // the process may assicated to user desktop object
                    // -- ERROR_INVALID_PARAMETER     /* This error code below is abstracted from following MSDN docmentation:
                    //                                   Certain queries, such as retrieving the module name, cannot be completed for some processes 
                    //                                   (such as the system idle process) because of the way each process shares information. Generally, 
                    //                                   if the MainModule property cannot return the value, it is because the process has not fully loaded or 
                    //                                   has already exited. For example, MainModule will fail on some system processes, and 
                    //                                   MainModule will also fail on 64-bit processes when running in WOW64.
                    //                                */
                    if (e.NativeErrorCode == ERROR_ACCESS_DENIED || e.NativeErrorCode == ERROR_FILE_NOT_FOUND || e.NativeErrorCode == ERROR_INSUFFICIENT_BUFFER || e.NativeErrorCode == ERROR_INVALID_PARAMETER)
                    { 
                        Log.Verbose("Skipping process that maybe assicated to another desktop or not assoiated to any interactive desktop. Process {0} (PID: {1}) '{2}'.", 
                                    p.ProcessName, p.Id, e.Message);                       
                    }
                    else
                    {
                        Log.Warning("Failed to retrieve process information of {0} (PID: {1}). '{2}'", p.ProcessName, p.Id, e.Message);                                                
                    }

                    // If one process is busy, 
                    // we are not able to make a decision whether 
                    // this process or other process is associated to the deleted desktop,
                    // so that we will not just terminate one of these processes.
                }

                // If control reaches here without any catched exception, 
                // the process is not associated with the desktop, so that the process will keep untouched.       
            }

            // Close process by sending close message
            bool succeeded = true;
            // Processes with a main window are asked to close and given a timeout. Those without
            // one are killed at once. A Win32Exception for one process is logged and the loop
            // moves to the next.
            foreach (Process p in processes)
            {
                try
                {
                    Log.Verbose("Close process '{0}' (PID: {1})", p.ProcessName, p.Id);
                    if (!p.HasExited)
                    {
                        if (p.MainWindowHandle != IntPtr.Zero)
                        {
                            try
                            {
                                Log.Verbose("Close process '{0}' (PID: {1}) by sending close message", p.ProcessName, p.Id);
                                // An InvalidOperationException here, such as for a process that
                                // has already exited, is logged, and the wait below still runs.
                                p.CloseMainWindow();
                            }
                            catch (InvalidOperationException e)
                            {
                                Log.Verbose("Failed to send close window message to the process '{0}' (PID: {1}). {2}", p.ProcessName, p.Id, e.Message);
                            }

                            // Wait the exited event ...
                            int waitTime = info.Force ? FORCE_EXIT_TIME_OUT : EXIT_TIME_OUT;
                            bool exited = p.WaitForExit(waitTime);
                            if (!exited)
                            {
                                int style = GetWindowLong(p.MainWindowHandle, GWL_STYLE);
                                // The style is read from the window of a process that has not
                                // exited; a value with the WS_VISIBLE bit clear counts as
                                // invisible.
                                bool visible = ((style & WS_VISIBLE) == WS_VISIBLE);
                                                        
                                // Kill the process if force or any invisible windows
                                if (info.Force || !visible)
                                {
                                    KillProcess(p);
                                }
                                // Otherwise, just return fail.
                                // The process is still holding the desktop handle in this status.
                                // The user wiil need to retry the delete operation after the process has terminate.
                                else
                                {
                                    Log.Verbose("Process '{0}' (PID: {1}) has not exited, it is waiting a response from user", p.ProcessName, p.Id);
                                    succeeded = false;
                                    // Stops at the first visible holdout, so later processes and
                                    // all explorers are left running and DeleteDesktop keeps the
                                    // desktop.
                                    break;
                                }
                            }
                        }
                        // Kill the process if it has no window handle
                        else
                        {
                            KillProcess(p);
                        }
                    }
                }
                catch (Win32Exception e)
                {
                    Log.Warning("Failed to kill the process '{0}' (PID: {1}). {2}", p.ProcessName, p.Id, e.Message);
                }
            }

            // Kill explorer processes last
            if (succeeded)
            {
                // Explorers are terminated outright, with no close request and no wait, and only
                // after every other process was handled.
                foreach (Process p in explorers)
                {
                    KillProcess(p);
                }
            }
            
            // Written last, so DeleteDesktop sees false whenever the loop broke on a visible
            // window.
            info.Succeeded = succeeded;
        }

        /// <summary>
        /// Checks whether an executable targets the console subsystem. It verifies the DOS
        /// signature, follows e_lfanew to the NT signature, then reads the file and optional
        /// headers and compares Subsystem with WINDOWS_CUI (3); a GUI image (2) gives false. Any
        /// error, including a bad signature, is logged and returns false.
        /// </summary>
        private bool IsConsoleApplication(string fileName)
        {
            bool isConsole = false;

            try
            {
                Log.Verbose("Check the application type of {0}", fileName);
                using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    IMAGE_DOS_HEADER dosHeader = Read<IMAGE_DOS_HEADER>(reader);
                    if (dosHeader.e_magic != IMAGE_DOS_SIGNATURE)
                    {
                        throw new InvalidDataException("Invalid DOS signature.");
                    }
                    
                    // e_lfanew is an absolute file offset, hence SeekOrigin.Begin; the four-byte
                    // NT signature is read at that offset.
                    reader.BaseStream.Seek(dosHeader.e_lfanew, SeekOrigin.Begin);
                    UInt32 ntSignature = reader.ReadUInt32();
                    if (ntSignature != IMAGE_NT_SIGNATURE)
                    {
                        throw new InvalidDataException("Invalid NT signature.");
                    }

                    IMAGE_FILE_HEADER fileHeader = Read<IMAGE_FILE_HEADER>(reader);

                    IMAGE_OPTIONAL_HEADER optHeader = Read<IMAGE_OPTIONAL_HEADER>(reader);
                    Log.Verbose("Image subsystem: {0}", optHeader.Subsystem);

                    if (optHeader.Subsystem == SubSystemType.IMAGE_SUBSYSTEM_WINDOWS_CUI)
                    {
                        isConsole = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Error occurred when checking the application type of {0}. {1}", fileName, e.Message);
            }

            return isConsole;
        }

        /// <summary>
        /// Reads Marshal.SizeOf(T) bytes, copies them to unmanaged memory and lets PtrToStructure
        /// build T from that layout. The unmanaged buffer is freed in finally even if the
        /// conversion throws.
        /// </summary>
        private T Read<T>(BinaryReader reader)
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[size];
        
            reader.Read(bytes, 0, size);
            
            object structure = null;
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                structure = Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return (T)structure;
        }

        /// <summary>
        /// Attaches this process to the target's console, installs ConsoleCtrlHandler so this
        /// process does not react to the event itself, and sends CTRL_BREAK_EVENT. The finally
        /// block always detaches from the console; a failure to detach is only logged. Each failed
        /// call before that throws a Win32Exception to the caller.
        /// </summary>
        private void CloseConsoleProcess(uint processId)
        {
            Log.Verbose("Close console process (PID: {0}) by sending console signal", processId);
            try
            {
                if (!AttachConsole(processId))
                {
                    throw ZalmevikException.CreateWin32Exception("AttachConsole failed");
                }

                if (!SetConsoleCtrlHandler(ConsoleCtrlHandler, true))
                {
                    throw ZalmevikException.CreateWin32Exception("SetConsoleCtrlHandler failed");
                }

                // Process group 0 sends the event to every process attached to the console that
                // was just joined.
                if (!GenerateConsoleCtrlEvent(CTRL_BREAK_EVENT, 0))
                {
                    throw ZalmevikException.CreateWin32Exception("GenerateConsoleCtrlEvent failed");
                }
            }
            finally
            {
                // Free current console
                // Process may not in the same session, deattach the console may fial with ACCESS_DENIED
                if (!FreeConsole())
                {
                    int error = Marshal.GetLastWin32Error();
                    Log.Warning("FreeConsole failed: {0}", error);
                }
            }
        }

        /// <summary>
        /// Returning true marks every control event as handled for this process.
        /// </summary>
        private bool ConsoleCtrlHandler(uint dwCtrlEvent)
        {
            return true;
        }

        /// <summary>
        /// Ends the process immediately with EXIT_CODE. A failed TerminateProcess becomes a
        /// Win32Exception that is logged at verbose level like an InvalidOperationException, so a
        /// failed kill never interrupts the caller's loop.
        /// </summary>
        private void KillProcess(Process process)
        {
            try
            {
                Log.Verbose("Terminate process '{0}' (PID: {1})", process.ProcessName, process.Id);
                if (!TerminateProcess(process.Handle, EXIT_CODE))
                {
                    throw ZalmevikException.CreateWin32Exception("TerminateProcess");
                }
            }
            catch (InvalidOperationException e)
            {
                Log.Verbose("Failed to kill the process '{0}' (PID: {1}). {2}", process.ProcessName, process.Id, e.Message);
            }
            catch (Win32Exception e)
            {
                Log.Verbose("Failed to terminate the process '{0}' (PID: {1}). {2}", process.ProcessName, process.Id, e.Message);
            }
        }

        /// <summary>
        /// With no name, targets the active desktop; WinLogon is skipped. Only acts when
        /// IsPrivilegeDesktopSupported is true. Otherwise it starts the desktop's registry watchers
        /// and runs DesktopBackground.RefreshBackground on a thread bound to that desktop, with
        /// StartAndWait. Every failure is logged, so registry events and SwitchToDesktop never fail
        /// because of the background.
        /// </summary>
        private void RefreshDesktopBackground(string desktopName = null)
        {
            try
            {
                if (Desktop.IsPrivilegeDesktopSupported())
                {
                    if (String.IsNullOrEmpty(desktopName))
                    {
                        desktopName = Desktop.GetActiveDesktopName();
                    }

                    if (desktopName.Equals(WINLOGON_DESKTOP, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Verbose("No need to refresh background for winlogon desktop");
                    }
                    else
                    {
                        StartControlPanelRegistryWatcher(desktopName);
                        DesktopThread thr = new DesktopThread(desktopName, delegate (object obj) { DesktopBackground.RefreshBackground(); });
                        thr.StartAndWait(desktopName);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to refresh desktop background on {0}: {1}", Utilities.NoneIfNullOrEmpty(desktopName), e.Message);
            }
        }

        /// <summary>
        /// Dispatches on the request's runtime type, tried in the order listed. Any exception
        /// becomes a SessionErrorReply carrying the message and full exception text, so callers get
        /// a reply object instead of an exception. A null request falls to the final branch, where
        /// request.GetType() throws NullReferenceException, which is also turned into an error
        /// reply.
        /// </summary>
        public SessionMessage ProcessMessage(SessionMessage request)
        {
            SessionMessage reply = null;

            try
            {
                if (request is ExitRequest)
                {
                    reply = Exit((ExitRequest)request);
                }
                else if (request is GetDesktopsRequest)
                {
                    reply = GetDesktops((GetDesktopsRequest)request);
                }
                else if (request is CreateDesktopRequest)
                {
                    reply = CreateDesktop((CreateDesktopRequest)request);
                }
                else if (request is DeleteDesktopRequest)
                {
                    reply = DeleteDesktop((DeleteDesktopRequest)request);
                }
                else if (request is DeleteAllDesktopsRequest)
                {
                    reply = DeleteAllDesktops((DeleteAllDesktopsRequest)request);
                }
                else if (request is GetDesktopNameRequest)
                {
                    reply = GetDesktopName((GetDesktopNameRequest)request);
                }
                else if (request is SwitchToDesktopRequest)
                {
                    reply = SwitchToDesktop((SwitchToDesktopRequest)request);
                }
                else if (request is GetActiveDesktopNameRequest)
                {
                    reply = GetActiveDesktopName((GetActiveDesktopNameRequest)request);
                }
                else
                {
                    throw new Exception(SafeFormat.Format("Don't know about request type request type {0}", request.GetType()));
                }
            }
            catch (Exception e)
            {
                reply = new SessionErrorReply()
                {
                    ShortMessage = e.Message,
                    Detail = e.ToString()
                };
            }

            return (reply);
        }

        #region IDisposable Member

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SessionCore()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes every DesktopData, which closes handles, stops watchers and cancels name-query
        /// workers, then empties the dictionary. From the finalizer (disposing false) only the flag
        /// is set. A second call does nothing because of the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    foreach (DesktopData v in m_desktops.Values)
                    {
                        if (v != null)
                        {
                            v.Dispose();
                        }
                    }
                    m_desktops.Clear();
                }
                
                m_disposed = true;
            }
        }
        #endregion
    }
}
