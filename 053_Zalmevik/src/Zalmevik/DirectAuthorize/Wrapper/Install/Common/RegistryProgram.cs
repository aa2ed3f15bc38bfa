/*
 * Reads one installed-program entry from a registry key into a RegistryProgram and supplies the
 * registry helpers that reading needs. Create copies the key's values, preferring each localized
 * MUI string over the plain value, and keeps DWORD flags as nullable ints. When the install date
 * or icon value is absent, it derives them from the key's last write time and from the Windows
 * Installer product list. Any exception while reading is logged and turns the result into null, so
 * callers must expect null entries. The last write time comes from reopening the key by its full
 * name through native calls, with the result held in a static field between DoQuery and
 * LastWriteTime.
 */
using Zalmevik.Garratia;
using Microsoft.Win32;
using System;

namespace Zalmevik.DirectAuthorize.Wrapper.Install.Common
{
    /// <summary>
    /// Read-only view of one program entry. The nullable ints are null when the value is missing or
    /// not stored as a 32-bit number.
    /// </summary>
    public interface IRegistryProgram
    {
        string Id { get; }
        int? SystemComponent { get; }
        int? WindowsInstaller { get; }
        string DisplayName { get; }
        string Publisher { get; }
        /// <summary>
        /// Stored as text; Create may fill it from the key's last write time instead of a stored
        /// value.
        /// </summary>
        string InstallDate { get; }
        int? EstimatedSize { get; }
        string DisplayVersion { get; }
        string HelpLink { get; }
        string URLInfoAbout { get; }
        string URLUpdateInfo { get; }
        int? NoRemove { get; }
        int? NoModify { get; }
        int? NoRepair { get; }
        string UninstallString { get; }
        string ModifyPath { get; }
        string IconPath { get; }
        RegistryHive RegHive { get; }
        RegistryView RegView { get; }
    }

    /// <summary>
    /// Setters are private, so values are assigned only through Create.
    /// </summary>
    public class RegistryProgram : IRegistryProgram
    {
        #region Properties
        public string Id { get; private set; }
        public int? SystemComponent { get; private set; }
        public int? WindowsInstaller { get; private set; }
        public string DisplayName { get; private set; }
        public string Publisher { get; private set; }
        public string InstallDate { get; private set; }
        public int? EstimatedSize { get; private set; }
        public string DisplayVersion { get; private set; }
        public string HelpLink { get; private set; }
        public string URLInfoAbout { get; private set; }
        public string URLUpdateInfo { get; private set; }
        public int? NoRemove { get; private set; }
        public int? NoModify { get; private set; }
        public int? NoRepair { get; private set; }
        public string UninstallString { get; private set; }
        public string ModifyPath { get; private set; }
        public string IconPath { get; private set; }
        public RegistryHive RegHive { get; private set; }
        public RegistryView RegView { get; private set; }
        #endregion
        internal RegistryProgram() { }

        /// <summary>
        /// Generation from RegistryKey.
        /// </summary>
        // If failed, return null....
        internal static RegistryProgram Create(RegistryHive hive, RegistryKey key, string keyName)
        {
            // value stays null unless every read below succeeds, so a partly read entry is never
            // returned.
            RegistryProgram value = null;
            try
            {
                // Id is the key name passed in by the caller, not a value read from the key.
                var program = new RegistryProgram() { Id = keyName };
                Log.Verbose("- [Reg]ID              : {0}", program.Id);
                // Records which registry view the key was opened in; LastWriteTime later reopens
                // the key in this same view.
                program.RegView = key.View;
                Log.Verbose("  [Reg]RegView         : {0}", program.RegView);
                program.RegHive = hive;
                Log.Verbose("  [Reg]RegHive         : {0}", program.RegHive);

                // Flags stored as DWORDs; GetRegistryNumber leaves them null when absent or stored
                // as another type.
                program.SystemComponent = GetRegistryNumber(key, "SystemComponent");
                Log.Verbose("  [Reg]SystemComponent : {0}", program.SystemComponent);
                program.WindowsInstaller = GetRegistryNumber(key, "WindowsInstaller");
                Log.Verbose("  [Reg]WindowsInstaller: {0}", program.WindowsInstaller);

                // The _Localized value is tried first. LoadMuiStringValue returns null on any
                // failure, in which case the plain value is used. The as cast turns a non-string
                // value into null.
                program.DisplayName = (key.LoadMuiStringValue("DisplayName_Localized")
                    ?? key.GetValue("DisplayName")) as string;

                Log.Verbose("  [Reg]DisplayName     : {0}", program.DisplayName);

                program.Publisher = (
                    key.LoadMuiStringValue("Publisher_Localized") ?? key.GetValue("Publisher")) as string;
                Log.Verbose("  [Reg]Publisher       : {0}", program.Publisher);

                program.InstallDate = (
                                    key.LoadMuiStringValue("InstallDate_Localized") ?? key.GetValue("InstallDate")) as string;

                Log.Verbose("  [Reg]InstallDate     : {0}", program.InstallDate);
                // With no stored date, the key's last write time is used instead, formatted as
                // four-digit year, two-digit month and two-digit day with no separators. The date
                // stays null if the native query fails.
                if (string.IsNullOrEmpty(program.InstallDate))
                {
                    var lastWrite = key.LastWriteTime();
                    program.InstallDate = lastWrite?.ToString("yyyyMMdd");
                }

                program.EstimatedSize = GetRegistryNumber(key, "EstimatedSize");
                Log.Verbose("  [Reg]EstimatedSize   : {0}", program.EstimatedSize);

                program.DisplayVersion = (key.LoadMuiStringValue("DisplayVersion_Localized")
                    ?? key.GetValue("DisplayVersion")) as string;
                Log.Verbose("  [Reg]DisplayVersion  : {0}", program.DisplayVersion);

                program.HelpLink = (
                    key.LoadMuiStringValue("HelpLink_Localized") ?? key.GetValue("HelpLink")) as string;
                Log.Verbose("  [Reg]HelpLink        : {0}", program.HelpLink);

                program.URLInfoAbout = (key.LoadMuiStringValue("URLInfoAbout_Localized")
                    ?? key.GetValue("URLInfoAbout")) as string;
                Log.Verbose("  [Reg]URLInfoAbout    : {0}", program.URLInfoAbout);

                // URLUpdateInfo, UninstallString and ModifyPath are read as plain values only,
                // with no localized lookup.
                program.URLUpdateInfo = key.GetValue("URLUpdateInfo") as string;
                Log.Verbose("  [Reg]URLUpdateInfo   : {0}", program.URLUpdateInfo);

                program.NoRemove = GetRegistryNumber(key, "NoRemove");
                Log.Verbose("  [Reg]NoRemove        : {0}", program.NoRemove);
                program.NoModify = GetRegistryNumber(key, "NoModify");
                Log.Verbose("  [Reg]NoModify        : {0}", program.NoModify);
                program.NoRepair = GetRegistryNumber(key, "NoRepair");
                Log.Verbose("  [Reg]NoRepair        : {0}", program.NoRepair);

                program.UninstallString = key.GetValue("UninstallString") as string;
                Log.Verbose("  [Reg]UninstallString : {0}", program.UninstallString);
                program.ModifyPath = key.GetValue("ModifyPath") as string;
                Log.Verbose("  [Reg]ModifyPath      : {0}", program.ModifyPath);

                string iconPath;
                // DisplayIcon may hold a path followed by a comma and an icon index, and only the
                // part before the first comma is kept. Example: app.exe,0 gives app.exe.
                if (key.GetValue("DisplayIcon") != null)
                {
                    iconPath = key.GetValue("DisplayIcon").ToString().Split(',')[0];
                }
                else
                {
                    // Without DisplayIcon, the icon is looked up by the plain DisplayName among
                    // Windows Installer products. If DisplayName is missing, ToString throws here
                    // and Create returns null.
                    iconPath = GetIconForRoot(key.GetValue("DisplayName").ToString());
                }
                program.IconPath = iconPath;
                value = program;
            }
            catch (Exception e)
            {
                // Any failure, including one in the icon lookup, is logged with the key path, and
                // the entry is dropped by returning null.
                Log.Warning("Failed to read Registry at {0}", key.Name);
                Log.Warning("Message: {0}", e);
            }
            return value;
        }

        /// <summary>
        /// Returns the value only when it is stored as an int, as a REG_DWORD is. Strings, QWORDs
        /// and missing values give null; for example, DWORD 1 gives 1 but the string "1" gives
        /// null.
        /// </summary>
        static int? GetRegistryNumber(RegistryKey key, string name)
        {
            int? value = null;
            var val = key.GetValue(name);
            if (val != null && val is int)
            {
                value = (int)val;
            }
            return value;
        }

        /// <summary>
        /// Get Icon from Registry root.
        /// Client got this from running of msiexec.exe.
        /// Add code to make it available when user manually remove program from Add/Remove Program.
        /// </summary>
        static string GetIconForRoot(string productName)
        {
            // Scans every product under HKEY_CLASSES_ROOT\Installer\Products and compares
            // ProductName exactly and case-sensitively. If several products match, the last one
            // that has a ProductIcon wins.
            string iconPath = null;
            string rootPath = @"Installer\Products";
            using (var root = Registry.ClassesRoot.OpenSubKey(rootPath))
            {
                foreach (var sub in root.GetSubKeyNames())
                {
                    using (var subKey = root.OpenSubKey(sub))
                    {
                        // Since we author our program name, it should be good to find a match program by program name.
                        if (subKey.GetValue("ProductName") != null)
                        {
                            if (productName == subKey.GetValue("ProductName").ToString())
                            {
                                if (subKey.GetValue("ProductIcon") != null)
                                {
                                    iconPath = subKey.GetValue("ProductIcon").ToString();
                                }
                            }
                        }
                    }
                }
            }
            return iconPath;
        }
    }
    /// <summary>
    /// References:
    /// https://stackoverflow.com/questions/15958028/c-sharp-exporting-registry-key-value-and-subkeys-with-their-values
    /// </summary>
    public static class ExtensionRegistry
    {
        /// <summary>
        /// Only these two Win32 return codes are tested; any other code counts as failure.
        /// </summary>
        private enum ErrorCode
        {
            Success = 0,
            MoreData = 234
        }

        [System.Runtime.InteropServices.DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "RegLoadMUIString")]
        public static extern int RegLoadMUIString(IntPtr registryKeyHandle, string value, System.Text.StringBuilder outputBuffer, int outputBufferSize, out int requiredSize, RegistryLoadMuiStringOptions options, string path);

        /// <summary>
        /// Loads a MUI-resolved string into a 1024-character buffer. If the API reports more data,
        /// it grows the buffer to the reported size and retries once; any other outcome gives null.
        /// </summary>
        public static string LoadMuiStringValue(this RegistryKey key, string name)
        {
            var buffer = new System.Text.StringBuilder(1024);
            int required;
            // The raw handle is borrowed from the key, so the key must stay open across both
            // calls.
            var registryKeyHandle = key.Handle.DangerousGetHandle();

            var code = (ErrorCode)RegLoadMUIString(registryKeyHandle, name, buffer, buffer.Capacity, out required, RegistryLoadMuiStringOptions.None, null);
            if (code == ErrorCode.MoreData)
            {
                buffer.EnsureCapacity(required);
                code = (ErrorCode)RegLoadMUIString(registryKeyHandle, name, buffer, buffer.Capacity, out required, RegistryLoadMuiStringOptions.None, null);
            }

            return code == ErrorCode.Success ? buffer.ToString() : null;
        }

        [System.Flags]
        enum RegSAM
        {
            /// <summary>
            /// Access and view flags passed to RegOpenKeyEx; the WOW64 bits select the 64-bit or
            /// 32-bit view explicitly.
            /// </summary>
            QueryValue = 1,
            WOW64_32Key = 0x0200,
            WOW64_64Key = 0x0100
        }
        [System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true)]
        static extern int RegOpenKeyEx_DllImport(
             UIntPtr hKey,
             string lpSubKey,
             uint ulOptions,
             int samDesired,
             out UIntPtr phkResult);

        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCloseKey(UIntPtr hKey);

        [System.Flags]
        public enum RegistryLoadMuiStringOptions : uint
        {
            None = 0,
            Truncate = 1
        }

        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegQueryInfoKey(
            UIntPtr hkey,     // key handle
            System.Text.StringBuilder lpClass,  // class name buffer
            ref uint lpcbClass,      // length of class string
            IntPtr lpReserved,   // reserved
            out uint lpcSubKeys,      // number of subkeys
            out uint lpcbMaxSubKeyLen,// longest subkey size
            out uint lpcbMaxClassLen, // longest class string 
            out uint lpcValues,       // number of value entries
            out uint lpcbMaxValueNameLen, // longest value name
            out uint lpcbMaxValueLen, // longest value data 
            out uint lpcbSecurityDescriptor, // security descriptor 
            out long lpftLastWriteTime);  // last write time       

        /// <summary>
        /// State shared by DoQuery and LastWriteTime: DoQuery writes the last write time here and
        /// LastWriteTime reads it right after. hKeyVal holds the reopened handle until DoQuery
        /// closes it.
        /// </summary>
        static long lpftLastWriteTime = 0;
        static UIntPtr hKeyVal = UIntPtr.Zero;
        /// <summary>
        /// Reopens the key through the native API and reads its info. It returns zero only when
        /// both the open and the query return zero, because the two codes are combined with bitwise
        /// OR.
        /// </summary>
        private static int DoQuery(RegistryKey key)
        {
            UIntPtr rootKey = (UIntPtr)0x8000_0002;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(255);
            uint sbCapacity;
            sbCapacity = (uint)(sb.Capacity + 1);
            uint lpcSubKeys;
            uint lpcbMaxSubKeyLen;
            uint lpcbMaxClassLen;
            uint lpcValues;
            uint lpcbMaxValueNameLen;
            uint lpcbMaxValueLen;
            uint lpcbSecurityDescriptor;
            string keyName = key.Name;
            // The full key name is split once at the first backslash, so
            // HKEY_LOCAL_MACHINE\SOFTWARE\X gives HKEY_LOCAL_MACHINE and SOFTWARE\X. Long and
            // short hive names are both accepted, and an unrecognized name keeps the local machine
            // root set above.
            string[] parts = keyName.Split(new char[] { '\\' }, 2);
            if (string.Equals(parts[0], "HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase) || string.Equals(parts[0], "HKLM", StringComparison.OrdinalIgnoreCase))
                rootKey = (UIntPtr)0x8000_0002;
            else if (string.Equals(parts[0], "HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase) || string.Equals(parts[0], "HKCU", StringComparison.OrdinalIgnoreCase))
                rootKey = (UIntPtr)0x8000_0001;
            else if (string.Equals(parts[0], "HKEY_CLASSES_ROOT", StringComparison.OrdinalIgnoreCase) || string.Equals(parts[0], "HKCR", StringComparison.OrdinalIgnoreCase))
                rootKey = (UIntPtr)0x8000_0000;
            else if (string.Equals(parts[0], "HKEY_USERS", StringComparison.OrdinalIgnoreCase) || string.Equals(parts[0], "HKU", StringComparison.OrdinalIgnoreCase))
                rootKey = (UIntPtr)0x8000_0003;
            else if (string.Equals(parts[0], "HKEY_CURRENT_CONFIG", StringComparison.OrdinalIgnoreCase) || string.Equals(parts[0], "HKCC", StringComparison.OrdinalIgnoreCase))
                rootKey = (UIntPtr)0x8000_0005;
            int openResult = 0;
            // A key in the default view is opened without a WOW64 flag.
            if (key.View.Equals(RegistryView.Registry64))
            {
                // The 64-bit and 32-bit views add the matching WOW64 flag, so the reopened key is
                // the same one that key refers to.
                openResult = RegOpenKeyEx_DllImport(rootKey, parts[1], 0, (int)RegSAM.QueryValue | (int)RegSAM.WOW64_64Key, out hKeyVal);
            }
            else if (key.View.Equals(RegistryView.Registry32))
            {
                openResult = RegOpenKeyEx_DllImport(rootKey, parts[1], 0, (int)RegSAM.QueryValue | (int)RegSAM.WOW64_32Key, out hKeyVal);
            }
            else
            {
                openResult = RegOpenKeyEx_DllImport(rootKey, parts[1], 0, (int)RegSAM.QueryValue, out hKeyVal);
            }
            // Only lpftLastWriteTime is used afterwards; the other outputs are discarded.
            int queryResult = RegQueryInfoKey(
               hKeyVal,        // key handle 
               sb,                 // buffer for class name 
               ref sbCapacity,           // length of class string 
               IntPtr.Zero,               // reserved 
               out lpcSubKeys,               // number of subkeys 
               out lpcbMaxSubKeyLen,            // longest subkey size 
               out lpcbMaxClassLen,            // longest class string 
               out lpcValues,           // number of value entries 
               out lpcbMaxValueNameLen,         // longest value name 
               out lpcbMaxValueLen,            // longest value data 
               out lpcbSecurityDescriptor,   // security descriptor 
               out lpftLastWriteTime);       // last write time 
            // The handle is closed only when the open succeeded, then reset to zero so the static
            // field does not keep a closed handle.
            if (openResult == 0 && hKeyVal != UIntPtr.Zero)
            {
                RegCloseKey(hKeyVal);
                hKeyVal = UIntPtr.Zero;
            }
            return openResult | queryResult;
        }

        /// <summary>
        /// Converts the FILETIME that DoQuery stored to local time with DateTime.FromFileTime. It
        /// returns null when either native call failed.
        /// </summary>
        public static DateTime? LastWriteTime(this RegistryKey key)
        {
            if (DoQuery(key) == 0)
                return DateTime.FromFileTime(lpftLastWriteTime);
            return null;
        }
    }
}
