using System;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// This class provides utility function of working with registry
    /// </summary>
    public class Registry
    {
        /// <summary>
        /// Shared subpath used under both HKLM and HKCU.
        /// </summary>
        private const string REGISTRY_ROOT = "SOFTWARE\\Zalmevik\\Cloud\\";

        private const string ENABLE_GROUP_MEMBERSHIP_ASSOCIATION = "EnableGroupMembershipAssociation";
  
        /// <summary>
        /// Defult constructor
        /// We don't want to create this class. Just to make the complier shut up.
        /// </summary>
        private Registry()
        {
        }

        /// <summary>
        /// Get root registry key for the product
        /// </summary>
        /// <param name="writable">Is write permission needed?</param>
        /// <returns></returns>
        public static RegistryKey GetRootRegistryKey(bool writable)
        {
            // When writable is requested, the key is created if it is missing, which normally
            // needs administrator rights under HKLM. A read-only request returns null when the key
            // is absent.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGISTRY_ROOT, writable);
            if (key == null && writable)
            {
                key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(REGISTRY_ROOT);
            }
            if (key != null)
            {
                return new RegistryKey(key);
            }
            return null;
        }

        /// <summary>
        /// Get registry key for current user
        /// </summary>
        /// <param name="writable">Is write permission needed?</param>
        /// <returns></returns>
        public static RegistryKey GetCurrentUserRegistryKey(bool writable)
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(REGISTRY_ROOT, writable);
            if (key == null && writable)
            {
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(REGISTRY_ROOT);
            }
            if (key != null)
            {
                return new RegistryKey(key);
            }
            return null;
        }

        /// <summary>
        /// Is GPO (Group Policy Object) group membership association enabled?
        /// </summary>
        public static bool IsEnabledGroupMembershipAssociation
        {
            get
            {
                bool isEnabled = false;
                try
                {
                    RegistryKey hKey = GetRootRegistryKey(false);
                    if (hKey != null)
                    {
                        // Only the value greater than 0 can be considered as enabled
                        isEnabled = (int)hKey.GetValue(ENABLE_GROUP_MEMBERSHIP_ASSOCIATION, 0) > 0;
                    }
                }
                catch (System.Security.SecurityException e)
                {
                    Trace.Warning("Failed to retrieve the registry for value EnableGroupMembershipAssociation", e);
                }
                return isEnabled;
            }
        }
    }
}
