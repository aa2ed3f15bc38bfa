using System;
using System.Linq;
using Microsoft.Win32;

using Branding = Zalmevik.Garratia.Windows.Branding;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// Generic interface to access the registry settings for Zalmevik
    /// </summary>
    public static class ZalmevikSettings
    {
        private const String REGISTRY_ROOT = @"SOFTWARE\Zalmevik";

        private const String ENCRYPT_DATA = "EncryptData";
        private const Boolean DEFAULT_ENCRYPT_DATA = true;

        ///
        /// Set value of a variable in Readonly context
        ///
        private static readonly Boolean m_encryptData;

        /// <summary>
        /// Query whether data should be encrypted
        /// </summary>
        public static Boolean EncryptData
        {
            get { return m_encryptData; }
        }

        /// <summary>
        /// Read once per process; a registry change needs a restart to take effect.
        /// </summary>
        static ZalmevikSettings()
        {
            ///
            /// Should this data be encrypted ? It is encrypted by default, but the
            /// registry can override this.
            ///
            m_encryptData = GetBoolean(REGISTRY_ROOT, ENCRYPT_DATA, DEFAULT_ENCRYPT_DATA);
        }

        ///
        /// Obtains a boolean value from the Zalmevik registry root and sub key. If the value
        /// does not exist or is NULL, the supplied default value is returned.
        ///
        private static Boolean GetBoolean(String subKey, String value, Boolean defaultValue)
        {
            // Only a DWORD value counts; any non-zero means true. A missing value or any other
            // type keeps the default, true.
            return GetRegistryKey<Boolean>(subKey, value, defaultValue, x => x is Int32, x => ((int)x != 0));
        }

        /// <summary>
        /// Reusable method to get LocalMachine subkey, read value and get desired result type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="subkey">The subkey to read value</param>
        /// <param name="value">The value name to get</param>
        /// <param name="defaultValue">The default value used if subkey is null or value is null</param>
        /// <param name="predicate">Used to validate the read value whether is valid</param>
        /// <param name="func">Used to format the read value as desired type</param>
        /// <returns>The desired result typed value</returns>
        private static T GetRegistryKey<T>(String subkey, String value, T defaultValue, Predicate<Object> predicate, Func<Object,T> func)
        {
            T result = defaultValue;
            // Opened read-only under HKEY_LOCAL_MACHINE; a missing key returns the default.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey, false);
            if (key != null)
            {
                ///
                /// Enclose in class to be compatible with .Net Framework 3.5
                ///
                RegistryKey keyEx = new RegistryKey(key);
                object oValue = keyEx.GetValue(value);
                // The predicate runs before the conversion so a value of the wrong type never
                // reaches the cast in func.
                if (predicate(oValue))
                {
                    result = func(oValue);
                }
            }
            return result;
        }
    }
}
