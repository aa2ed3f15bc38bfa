using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Settings live under Software\{company}\{name} and policies under
    /// Software\Policies\{company}\{name}, in HKLM, HKCU or HKEY_USERS\{sid}. A missing value, or
    /// one of the wrong type, yields defval.
    /// </summary>
    public static class RegistryReader
    {
        /// <summary>
        /// P/Invoke and reflection into internal constructors both require unmanaged code
        /// permission.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
        public static RegistryKey GetRegistryKey(RegistryType type, string keyname)
        {
            RegistryKey registryKey = null;
            IntPtr handle = IntPtr.Zero;

            // If any failure to open registry (like file not found, access denied, etc.), an error will return.
            if (NativeMethods.RegOpenKeyEx(new IntPtr(NativeMethods.HKEY_LOCAL_MACHINE), keyname, 0, NativeMethods.KEY_QUERY_VALUE | (type == RegistryType.Key32 ? NativeMethods.KEY_WOW64_32KEY : NativeMethods.KEY_WOW64_64KEY), ref handle) != 0)
            {
                // Readable only because the import declares SetLastError = true.
                Int32 lastError = Marshal.GetLastWin32Error();
                Log.Error("Error occurs when getting registry key {0}, type={1}, error={2}", keyname, type, lastError);
            }

            // On failure the handle stays zero and null is returned, so callers must check for
            // null.
            if (handle != IntPtr.Zero)
            {
                Log.Verbose("Opened registry key={0}, type={1}", keyname, type);

                // Constructors of RegistryKey and SafeRegistryHandle are internal, so use reflection to get RegistryKey.
                Type safeRegistryHandle = Type.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
                // ownsHandle is true, so disposing the returned key closes the native handle.
                // GetConstructor returns null if the internal signature differs, which makes
                // Invoke throw.
                object registeryHandle = safeRegistryHandle.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(IntPtr), typeof(bool) }, null).Invoke(new object[] { handle, true });
                registryKey = Type.GetType("Microsoft.Win32.RegistryKey").GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { safeRegistryHandle, typeof(bool) }, null).Invoke(new object[] { registeryHandle, true }) as RegistryKey;
            }
            return registryKey;
        }

        private static class NativeMethods
        {
            /// <summary>
            /// Cast through unchecked Int32 so that IntPtr sign-extends it on 64-bit, matching the
            /// predefined handle value.
            /// </summary>
            public const Int32 HKEY_LOCAL_MACHINE = unchecked((Int32)0x80000002);
            public const Int32 KEY_QUERY_VALUE = 1;
            public const Int32 KEY_WOW64_64KEY = 0x0100;
            public const Int32 KEY_WOW64_32KEY = 0x0200;
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern Int32 RegOpenKeyEx(IntPtr hKey, string lpSubKey, UInt32 ulOptions, Int32 samDesired, ref IntPtr phkResult);
        }

        /// <summary>
        /// return value if it is with expected type T; else return default value.
        /// </summary>
        private static T GetObjectOrDefault<T>(object value, T defval)
        {
            var o = value;
            // Null or a different runtime type falls back. For example, a REG_DWORD read as
            // string, or a REG_QWORD (long) read as Int32, returns defval.
            return (o is T) ? (T)o : defval;
        }

        // if value is non-null, predicate exact once; else use default value.
        // we use this w/ policy bool, because its type can be different from user settings.
        private static T GetObjectOrDefault<T>(object value, T defval, Predicate<object> predicate)
        {
            var o = value;
            // The predicate must accept only values castable to T, otherwise the cast throws
            // InvalidCastException.
            return predicate(value) ? (T)o : defval;
        }

        // if value is non-null, predicate and func exact once; else use default value.
        // we use this w/ policy bool, because its type can be different from user settings.
        private static T GetObjectOrDefault<T>(object value, T defval, Predicate<object> predicate, Func<object, T> func)
        {
            // For bools, only REG_DWORD counts: 0 gives false and 5 gives true, while a string "1"
            // gives defval.
            return predicate(value) ? func(value) : defval;
        }

        // get a value of a user via SID.
        private static T GetUserValue<T>(string userSid, string name, string value, bool policy, T defval)
        {
            // HKEY_USERS only contains loaded profiles, so a user whose hive is not loaded gets
            // defval.
            using (var key = Registry.Users.OpenSubKey(userSid))
            {
                return (key == null) ? defval : GetObjectOrDefault(GetValue(key, name, value, policy), defval);
            }
        }

        // get a *user policy* via SID
        private static T GetPolicyUserValue<T>(string userSid, string name, string value, T defval)
        {
            using (var key = Registry.Users.OpenSubKey(userSid))
            {
                // Reads the policy path only, with no fallback to the settings path.
                return (key == null) ? defval : GetObjectOrDefault(GetPolicyObject(key, name, value, true), defval);
            }
        }

        /// <summary>
        /// Get a machine policy or setting stored in the registry for the current machine.
        /// </summary>
        /// <param name="name">Name of the setting - excluding {policy} and company</param>
        /// <param name="value">Registry item</param>
        /// <param name="policy">True is policy values are to be used</param>
        /// <param name="defval">Default value</param>
        /// <returns></returns>
        /// <summary>
        /// A machine string of another company's settings (Software[\Policies]\{company}\{name});
        /// the policy value wins when policy is set.
        /// </summary>
        public static string GetMachineString(string company, string name, string value, bool policy, string defval)
        {
            object retval = null;
            foreach (string root in policy ? new[] { "Software\\Policies\\", "Software\\" } : new[] { "Software\\" })
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(root + company + "\\" + name))
                {
                    retval = key == null ? null : key.GetValue(value);
                }
                if (retval != null)
                    break;
            }
            return GetObjectOrDefault(retval, defval);
        }
        public static string GetMachineString(string name, string value, bool policy, string defval)
        {
            return GetObjectOrDefault(GetValue(Registry.LocalMachine, name, value, policy), defval);
        }
        public static Int32 GetMachineInt(string name, string value, bool policy, Int32 defval)
        {
            return GetObjectOrDefault(GetValue(Registry.LocalMachine, name, value, policy), defval);
        }
        /// <summary>
        /// As GetMachineInt; with acceptString a REG_SZ holding a number counts as well.
        /// </summary>
        public static Int32 GetMachineInt(string name, string value, bool policy, Int32 defval, bool acceptString)
        {
            object o = GetValue(Registry.LocalMachine, name, value, policy);
            int parsed;
            if (acceptString && o is string && Int32.TryParse((string)o, out parsed))
                return parsed;
            return GetObjectOrDefault(o, defval);
        }
        /// <summary>
        /// A REG_MULTI_SZ value of the settings path only; null when absent.
        /// </summary>
        public static string[] GetMachineMultiString(string name, string value)
        {
            return GetMachineMultiString(name, value, false, null);
        }
        public static string[] GetMachineMultiString(string name, string value, bool policy, string[] defval)
        {
            // REG_MULTI_SZ values come back as string[]. Any other type gives defval.
            return GetObjectOrDefault(GetValue(Registry.LocalMachine, name, value, policy), defval); 
        }
        /// <summary>
        /// return all keys under given key with given policy.
        /// </summary>
        public static string[] GetMachineSubkeys(string name, bool policy, string[] defval)
        {
            RegistryKey key = null;
            // The policy key's existence decides the path: if it exists, even with no subkeys, its
            // (possibly empty) list is returned and the settings key is not consulted.
            if (policy)
                key = Registry.LocalMachine.OpenSubKey(CreateKeyName(name, true));

            // always check if policy really has any subkey.
            if (key == null)
                key = Registry.LocalMachine.OpenSubKey(CreateKeyName(name, false));

            // if reg key not exist
            if (key == null)
                return defval;
            else
                return key.GetSubKeyNames();
        }
        public static byte[] GetMachineBinary(string name, string value, bool policy, byte[] defval)
        {
            // Only REG_BINARY values arrive as byte[].
            return GetObjectOrDefault(GetValue(Registry.LocalMachine, name, value, policy), defval); 
        }
        public static Boolean GetMachineBool(string name, string value, bool policy, Boolean defval)
        {
            return GetObjectOrDefault(GetValue(Registry.LocalMachine, name, value, policy), defval, x => x is int, x => (int)x != 0);
        }
        public static Object GetMachineObject(string name, string value, bool policy, Object defval)
        {
            // Any registry type is returned as is. defval is used only when the value is absent
            // from both paths.
            return GetValue(Registry.LocalMachine, name, value, policy) ?? defval;
        }
        public static string GetPolicyMachineString(string name, string value, string defval)
        {
            // Policy-only readers never fall back to the settings path.
            return GetObjectOrDefault(GetPolicyObject(Registry.LocalMachine, name, value, true), defval);
        }
        public static Int32 GetPolicyMachineInt(string name, string value, Int32 defval)
        {
            return GetObjectOrDefault(GetPolicyObject(Registry.LocalMachine, name, value, true), defval);
        }
        public static byte[] GetPolicyMachineBinary(string name, string value, byte[] defval)
        {
            return GetObjectOrDefault(GetPolicyObject(Registry.LocalMachine, name, value, true), defval);
        }
        public static Boolean GetPolicyMachineBool(string name, string value, Boolean defval)
        {
            return GetObjectOrDefault(GetPolicyObject(Registry.LocalMachine, name, value, true), defval, x => x is int, x => (int)x != 0);
        }
        public static Object GetPolicyMachineObject(string name, string value, Object defval)
        {
            return GetPolicyObject(Registry.LocalMachine, name, value, true) ?? defval;
        }

        /// <summary>
        /// Get a user policy or setting stored in the registry for the current machine.
        /// </summary>
        /// <param name="name">Name of the setting - excluding company</param>
        /// <param name="value">Registry item</param>
        /// <param name="policy">True is policy values are to be used</param>
        /// <param name="defval">Default value</param>
        /// <returns></returns>
        public static string GetUserString(string name, string value, bool policy, string defval)
        {
            return GetObjectOrDefault(GetValue(Registry.CurrentUser, name, value, policy), defval); 
        }
        public static string GetUserString(string userSid, string name, string value, bool policy, string defval)
        {
            return GetUserValue(userSid, name, value, policy, defval);
        }
        public static Int32 GetUserInt(string name, string value, bool policy, Int32 defval)
        {
            return GetObjectOrDefault(GetValue(Registry.CurrentUser, name, value, policy), defval); 
        }
        public static Int32 GetUserInt(string userSid, string name, string value, bool policy, Int32 defval)
        {
            return GetUserValue(userSid, name, value, policy, defval);
        }
        public static string[] GetUserMultiString(string name, string value, bool policy, string[] defval)
        {
            return GetObjectOrDefault(GetValue(Registry.CurrentUser, name, value, policy), defval); 
        }
        public static string[] GetUserMultiString(string userSid, string name, string value, bool policy, string[] defval)
        {
            return GetUserValue(userSid, name, value, policy, defval);
        }
        public static Boolean GetUserBool(string name, string value, bool policy, Boolean defval)
        {
            return GetObjectOrDefault(GetValue(Registry.CurrentUser, name, value, policy), defval, x => x is int, x => (int)x != 0); 
        }
        public static Boolean GetUserBool(string userSid, string name, string value, bool policy, Boolean defval)
        {
            using (var key = Registry.Users.OpenSubKey(userSid))
            {
                return (key == null) ? defval : GetObjectOrDefault(GetValue(key, name, value, policy), defval, x => x is int, x => (int)x != 0);
            }
        }
        public static string GetPolicyUserString(string name, string value, string defval)
        {
            return GetObjectOrDefault(GetPolicyObject(Registry.CurrentUser, name, value, true), defval); 
        }
        public static string GetPolicyUserString(string userSid, string name, string value, string defval)
        {
            return GetPolicyUserValue(userSid, name, value, defval);
        }
        public static Int32 GetPolicyUserInt(string name, string value, Int32 defval)
        {
            return GetObjectOrDefault(GetPolicyObject(Registry.CurrentUser, name, value, true), defval);
        }
        public static Int32 GetPolicyUserInt(string userSid, string name, string value, Int32 defval)
        {
            return GetPolicyUserValue(userSid, name, value, defval);
        }
        public static string[] GetPolicyUserMultiString(string name, string value, string[] defval)
        {
            return GetObjectOrDefault(GetPolicyObject(Registry.CurrentUser, name, value, true), defval);
        }
        public static string[] GetPolicyUserMultiString(string userSid, string name, string value, string[] defval)
        {
            return GetPolicyUserValue(userSid, name, value, defval);
        }
        public static Boolean GetPolicyUserBool(string name, string value, Boolean defval)
        {
            return GetObjectOrDefault(GetPolicyObject(Registry.CurrentUser, name, value, true), defval, x => x is int, x => (int)x != 0);
        }
        public static Boolean GetPolicyUserBool(string userSid, string name, string value, Boolean defval)
        {
            using (var key = Registry.Users.OpenSubKey(userSid))
            {
                return (key == null) ? defval : GetObjectOrDefault(GetPolicyObject(key, name, value, true), defval, x => x is int, x => (int)x != 0);
            }
        }

        /// <summary>
        /// Retrieve a value from a registry key from the given base key.
        /// </summary>
        /// <param name="basekey">Base registry key - HKCU or HKLM</param>
        /// <param name="name">Setting name</param>
        /// <param name="value">Registry item to be returned</param>
        /// <param name="policy">True is policy values are to be used</param>
        /// <returns></returns>
        public static object GetPolicyObject(RegistryKey basekey, string name, string value, bool policy)
        {
            object retval = null;

            // With policy false this reads the settings path, despite the method name.
            string keyname = CreateKeyName(name, policy);

            using (RegistryKey key = basekey.OpenSubKey(keyname))
            {
                if (key != null)
                {
                    // Null when the value is missing. REG_EXPAND_SZ strings are expanded by
                    // default.
                    retval = key.GetValue(value);
                }
                return retval;
            }
        }

        /// <summary>
        /// Determines whether the specified setting is defined in the machine's registry. Normally
        /// used when the called passes "false" for the Policy setting as GetMachineObject() does not
        /// offer the chance to check for a missing setting.
        /// </summary>
        public static bool MachineKeyExists(string name)
        {
            var keyname = CreateKeyName(name, false);
            // Checks that the key exists, not that any value inside it does.
            return Registry.LocalMachine.OpenSubKey(keyname) != null;
        }

        /// <summary>
        /// Whether the machine's registry holds the value: under the policy key when machineOwned
        /// (a value machine policy manages), else under the settings key.
        /// </summary>
        public static bool MachineValueExists(string name, string value, bool machineOwned)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CreateKeyName(name, machineOwned)))
            {
                return key != null && key.GetValue(value) != null;
            }
        }


        /// <summary>
        /// Create the full key name given the settings name
        /// </summary>
        /// <param name="name">Setting name</param>
        /// <param name="policy">If true, the name starts with "Policies" otherwise "Software"</param>
        /// <returns></returns>
        private static string CreateKeyName(string name, bool policy)
        {
            // For example, name "Agent" gives Software\Policies\{company}\Agent when policy is
            // true, or Software\{company}\Agent when it is false.
            return string.Format("Software\\{0}{1}\\{2}", policy ? "Policies\\" : string.Empty, ZalmevikCommonSettings.COMPANY_NAME, name);
        }

        // get value of a registry key; try with policy filter set to true; if value not found, set filter to false.
        private static object GetValue(RegistryKey basekey, string name, string value, bool policy)
        {            
            object retval = null;

            // for policy setting, try to get policy value first.
            if (policy)
                retval = GetPolicyObject(basekey, name, value, true);

            // Only a missing value falls through. A policy value of the wrong type is not null, so
            // the setting is skipped and the caller gets defval.
            if (retval == null)
                retval = GetPolicyObject(basekey, name, value, false);

            return retval;
        }       
    }
}
