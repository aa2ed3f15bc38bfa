using Microsoft.Win32;
using System.ComponentModel;
using System.Linq;

namespace Zalmevik.Dravonex.Core.Utilities
{
    public static class RegUtils
    {
        /// <summary>
        /// Get DWORD value from registry
        /// </summary>
        /// <param name="hivePath">Reg hive containing the value</param>
        /// <param name="keyName">Reg value to return</param>
        /// <param name="throwOnNotFound">Throw on not found. If set to false then return null if reg hive or value not found.</param>
        /// <returns></returns>
        public static int? GetDwordRegKey(string hivePath, string keyName, bool throwOnNotFound)
        {
            int value;

            // The unboxing cast in GetRegKey throws InvalidCastException when the value is not a
            // DWORD.
            if (GetRegKey<int>(hivePath, keyName, throwOnNotFound, out value))
                return value;

            return null;
        }

        public static bool GetRegKey<T>(string hivePath, string keyName, bool throwOnNotFound, out T value)
        {
            // Paths are always relative to HKLM. With a 32-bit process this is subject to registry
            // redirection.
            using (var hive = Registry.LocalMachine.OpenSubKey(hivePath))
            {
                if (hive == null && throwOnNotFound)
                    throw new Win32Exception(3, $"Reg hive {hivePath} does not exist");
                if (hive == null)
                {
                    value = default(T);
                    return false;
                }
                var rawValue = hive.GetValue(keyName);

                if (rawValue == null && throwOnNotFound)
                    throw new Win32Exception(3, $"Reg key {keyName} does not exist");

                if (rawValue == null)
                {
                    value = default(T);
                    return false;
                }

                // This is a direct unboxing cast, so T must match the stored type exactly, e.g.
                // int for REG_DWORD and string for REG_SZ.
                value = (T)rawValue;
                return true;
            }
        }

        /// <summary>
        /// Clear a key value
        /// </summary>
        /// <param name="hivePath">Reg hive containing the value</param>
        /// <param name="keyName">Reg value to delete</param>
        public static void ClearRegKey(string hivePath, string keyName)
        {
            using (var hive = Registry.LocalMachine.OpenSubKey(hivePath, true))
            {
                if (hive == null)
                    return;
                // The false argument makes a missing value a no-op instead of throwing.
                hive.DeleteValue(keyName, false);
            }
        }

        /// <summary>
        /// Set DWORD value to registry
        /// </summary>
        /// <param name="hivePath">Reg hive path</param>
        /// <param name="keyName">Key name</param>
        /// <param name="value">DWORD Value</param>
        /// <param name="throwOnNotFound">Throw on not found</param>
        public static void SetDwordRegKey(string hivePath, string keyName, int value, bool throwOnNotFound)
        {
            if (throwOnNotFound)
            {
                // The existence check happens before CreateSubKey, so with throwOnNotFound a
                // missing key is never created.
                using (var hive = Registry.LocalMachine.OpenSubKey(hivePath, false))
                {
                    if (hive == null)
                        throw new Win32Exception(3, $"Reg hive {hivePath} does not exist");
                }
            }
            // CreateSubKey opens the key if it exists and creates the whole path otherwise.
            using (var hive = Registry.LocalMachine.CreateSubKey(hivePath))
            {
                if (hive == null)
                    throw new Win32Exception(3, $"Reg hive {hivePath} is not created");

                hive.SetValue(keyName, value, RegistryValueKind.DWord);
            }
        }

        public static void SetStringRegKey(string hivePath, string keyName, string value)
        {
            // Creates the key path if needed. SetValue with a string stores REG_SZ.
            using (var regKey = Registry.LocalMachine.CreateSubKey(hivePath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                regKey.SetValue(keyName, value);
            }
        }
    }
}
