/*
 * Stores the host-to-GP-mode map as one JSON string value under a key in HKEY_LOCAL_MACHINE and
 * reads it back as a dictionary. The key is opened on first use and cached in a static field. Both
 * accessors log access-denied errors as warnings and let every other exception reach the caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Newtonsoft.Json;
using Zalmevik.Cloud.Mobile.ProxyClient;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin
{
    public static class Settings
    {
        private static string m_keyLocation = @"Software\Zalmevik\Cloud";
        private static RegistryKey m_key = null;
        private static string m_gpMode = "";
        private const string TENANT_GPMODE_KEY = "tenantGpMode";

        private static void OpenKey()
        {
            if (m_key == null)
            {
                // CreateSubKey opens the key for writing and creates it if it is absent; if it
                // throws, m_key stays null and the next call tries again.
                m_key = Registry.LocalMachine.CreateSubKey(m_keyLocation);
            }
        }

        private static void SetValue(string name, object value)
        {
            m_gpMode = (string)value;
            try
            {
                OpenKey();
                if (m_key != null)
                {
                    if (value == null)
                    {
                        // throwOnMissingValue is false, so deleting a value that does not exist is
                        // not an error.
                        m_key.DeleteValue(name, false);
                    }
                    else
                    {
                        m_key.SetValue(name, value);
                    }
                }
            }
            catch (Exception ex)
            {
                // Permission failures, such as lacking the rights to write HKEY_LOCAL_MACHINE, are
                // logged and swallowed, and the value is not stored.
                if (ex is System.Security.SecurityException || ex is System.UnauthorizedAccessException)
                {
                    Log.Warning("Error occurred when saving to registry: {0}", ex);
                }
                else
                {
                    throw;
                }
            }
        }

        private static string GetValue(string name)
        {
            try
            {
                OpenKey();
                if (m_key != null)
                {
                    // Falls back to "" when the value does not exist.
                    m_gpMode = (string)m_key.GetValue(name, "");
                }
                return m_gpMode;
            }
            catch (Exception ex)
            {
                if (ex is System.Security.SecurityException || ex is System.UnauthorizedAccessException)
                {
                    Log.Warning("Error occurred when reading registry: {0}", ex);
                    // On a permission error the value last cached in m_gpMode is returned instead.
                    return m_gpMode;
                }
                else
                {
                    throw;
                }
            }
        }

        public static void SetGpModeForTenants(Dictionary<string, string> pairs)
        {
            if (pairs != null)
            {
                // For example, {"host1":"x"} is stored as the string {"host1":"x"}; a null map
                // leaves the stored value untouched.
                string value = JsonConvert.SerializeObject(pairs);
                SetValue(TENANT_GPMODE_KEY, value);
            }
        }

        public static Dictionary<string, string> GetGpModeForTenant()
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(GetValue(TENANT_GPMODE_KEY));
        }
    }
}
