using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Enables the registry privileges (SeBackupPrivilege, SeRestorePrivilege) on the process token
    /// for its lifetime, so registry keys and hives can be read, written and loaded whatever their
    /// ACLs; disposing turns off again what it turned on.
    /// </summary>
    public class RegistryPrivilegeElevation : IDisposable
    {
        [Flags]
        public enum Permission
        {
            Backup = 1,
            Restore = 2,
            ReadWrite = Backup | Restore,
            /// <summary>
            /// Enough to remove the product's keys when leaving a zone
            /// </summary>
            LIMITED_CLEANUP_RIGHT = Restore,
            /// <summary>
            /// Read and write the product's keys while impersonating another user
            /// </summary>
            AccessProductRegions = Backup | Restore
        }

        private const string SE_BACKUP_NAME = "SeBackupPrivilege";
        private const string SE_RESTORE_NAME = "SeRestorePrivilege";
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const uint TOKEN_QUERY = 0x0008;
        private const uint SE_PRIVILEGE_ENABLED = 0x0002;

        private readonly List<string> m_enabled = new List<string>();
        private bool m_disposed;

        public RegistryPrivilegeElevation(Permission permission)
        {
            IntPtr token = OpenProcessToken();
            try
            {
                if ((permission & Permission.Backup) != 0 && AdjustPrivilege(token, SE_BACKUP_NAME, true))
                    m_enabled.Add(SE_BACKUP_NAME);
                if ((permission & Permission.Restore) != 0 && AdjustPrivilege(token, SE_RESTORE_NAME, true))
                    m_enabled.Add(SE_RESTORE_NAME);
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Enables or disables one privilege on the token; false when the token does not hold it
        /// </summary>
        public static bool AdjustPrivilege(IntPtr token, string privilege, bool enable)
        {
            var tp = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = enable ? SE_PRIVILEGE_ENABLED : 0 };
            if (!LookupPrivilegeValue(null, privilege, out tp.Luid))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            if (!AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            // ERROR_NOT_ALL_ASSIGNED: the token lacks the privilege
            return Marshal.GetLastWin32Error() != 1300;
        }

        public void Dispose()
        {
            if (m_disposed)
                return;
            m_disposed = true;
            if (m_enabled.Count == 0)
                return;
            IntPtr token = OpenProcessToken();
            try
            {
                foreach (string privilege in m_enabled)
                    AdjustPrivilege(token, privilege, false);
            }
            finally
            {
                CloseHandle(token);
            }
        }

        private static IntPtr OpenProcessToken()
        {
            IntPtr token;
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return token;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TOKEN_PRIVILEGES newState, uint bufferLength, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }

    /// <summary>
    /// Loads a registry hive file (a user's NTUSER.DAT) under a root key for its lifetime
    /// (RegLoadKey / RegUnLoadKey); needs the backup and restore privileges.
    /// </summary>
    public class RegistryHiveLoader : IDisposable
    {
        private static readonly UIntPtr HKEY_USERS = new UIntPtr(0x80000003u);
        private static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);

        private readonly UIntPtr m_root;
        private readonly string m_subKey;
        private bool m_loaded;

        public RegistryHiveLoader(string hivePath, Microsoft.Win32.RegistryHive hive, string subKey)
        {
            m_root = hive == Microsoft.Win32.RegistryHive.LocalMachine ? HKEY_LOCAL_MACHINE : HKEY_USERS;
            m_subKey = subKey;
            int error = RegLoadKey(m_root, subKey, hivePath);
            if (error != 0)
                throw new Win32Exception(error);
            m_loaded = true;
            var root = hive == Microsoft.Win32.RegistryHive.LocalMachine ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.Users;
            Key = root.OpenSubKey(subKey, true);
        }

        /// <summary>
        /// The loaded hive's root key
        /// </summary>
        public Microsoft.Win32.RegistryKey Key { get; private set; }

        public void Dispose()
        {
            if (Key != null)
            {
                Key.Dispose();
                Key = null;
            }
            if (m_loaded)
            {
                m_loaded = false;
                RegUnLoadKey(m_root, m_subKey);
            }
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegLoadKey(UIntPtr hKey, string subKey, string file);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegUnLoadKey(UIntPtr hKey, string subKey);
    }
}
