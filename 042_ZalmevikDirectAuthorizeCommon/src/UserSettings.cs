using System;
using System.IO;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Microsoft.Win32;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Reads and writes per-user registry settings under the given root key, usually
    /// HKEY_CURRENT_USER.
    /// </summary>
    public partial class UserSettings
    {
        /// <summary>
        /// Bound to HKEY_CURRENT_USER of whoever runs the process.
        /// </summary>
        public static readonly UserSettings Current = new UserSettings(Registry.CurrentUser);

        private readonly RegistryKey m_master;

        public UserSettings(RegistryKey master)
        {
            m_master = master;
        }

        /// <summary>
        /// Get or set the flag which controls whether the current user is required to justify while logon
        /// </summary>
        public bool IsRequiredToJustifiy
        {
            get
            {
                // currently any update to UsrPref will be notified by SCP 
                // we don't register the reg-based policy to SCP, so it will never be triggered.
                //
                // Besides no such scenario that reg-based policy of user is changed at runtime and the changes 
                // should be known to the app
                // So we don't register it here like others policies.
                // New policies which are expected to change at runtime should go through 
                // IDirectAuthorizeSettings interface such that any changes will be updated with SCP push even when 
                // app is running
                //
                // However, to keep as runtime, we still reads from the reg instead of cache
                bool justification = ReadUserPolicyValue(m_master,
                                                         RegistrySchema.DIRECT_AUTHORIZE_KEY,
                                                         RegistrySchema.AGENT_NAME,
                                                         RegistrySchema.UserAgent.JUSTIFICATION_ENABLED_REG_NAME,
                                                         RegistrySchema.UserAgent.JUSTIFICATION_ENABLED_REG_NAME_DEFAULT);
                Log.Verbose("Get user - {0}: {1}", RegistrySchema.UserAgent.JUSTIFICATION_ENABLED_REG_NAME, justification);
                return justification;
            }
        }

        /// <summary>
        /// Write a string user value to registry
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <param name="value">Value</param>
        public static void WriteValue(RegistryKey master, string keyPath, string subKeyPath, string valueName, string value)
        {
            WriteUserValue(master, keyPath, subKeyPath, valueName, value);
        }


        /// <summary>
        /// Write a integer user value to registry
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <param name="value">Value</param>
        public static void WriteValue(RegistryKey master, string keyPath, string subKeyPath, string valueName, int? value)
        {
            WriteUserValue(master, keyPath, subKeyPath, valueName, value);
        }

        /// <summary>
        /// Write a boolean user value to registry
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <param name="value">Value. If value is null, the value is removed from registry</param>
        public static void WriteValue(RegistryKey master, string keyPath, string subKeyPath, string valueName, bool? value)
        {
            // Booleans are stored as ints 1 or 0; null deletes the value.
            WriteUserValue(master, keyPath, subKeyPath, valueName, (value != null ? (value == true ? 1 : 0) : null));
        } 
        /// <summary>
        /// Read value from Reg
        /// </summary>
        /// <param name="master">Registry key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="path">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <returns>Value if exist otherwise null is returned</returns>
        public static object ReadValue(RegistryKey master, string path, string valueName)
        {
            // A missing key gives null, the same result as a missing value.
            using (RegistryKey key = master.OpenSubKey(path))
            {
                return key == null ? null : key.GetValue(valueName);
            }
        }

        /// <summary>
        /// Handle int and string conversion for bool reading. Other type will be treated as an error
        /// </summary>
        /// <param name="value">Original value</param>
        /// <returns>Converted value</returns>
        public static object BoolConvertor(object value)
        {
            // Null passes through so the caller falls back to its default.
            if (value == null)
            {
                return value;
            }
            if (value is int)
            {
                return (int)value != 0;
            }
            int v;
            // String values such as "1" or "0" are accepted; any other non-int type is logged and
            // treated as missing.
            if (value is string && int.TryParse(value as string, out v))
            {
                return v != 0;
            }
            Log.Error("Reading value of '{0}':'{1}' is not expected as bool type", value, value.GetType().Name);

            return null;
        }


        /// <summary>
        /// Handle string and integer conversion for integer reading. Other type will be treated as errors
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object IntegerConvertor(object value)
        {
            if (value == null)
            {
                return value;
            }
            if (value is int)
            {
                return (int)value;
            }
            int v;
            // Only int and numeric strings are accepted; a REG_QWORD (long) value is logged and
            // treated as missing.
            if (value is string && int.TryParse(value as string, out v))
            {
                return v;
            }
            Log.Error("Reading value of '{0}':'{1}' is not expected as integer", value, value.GetType().Name);

            return null;
        }

        /// <summary>
        /// Handle value conversion which is to check the obj type is expected
        /// </summary>
        /// <typeparam name="T">Expected type</typeparam>
        /// <param name="value">Object value to be converted</param>
        /// <returns>Value if type match otherwise null is returned</returns>
        public static object DefaultConvertor<T>(object value)
        {
            if (value == null || value is T)
            {
                return value;
            }
            Log.Error("Reading value of '{0}':'{1}' is not expected as {2}", value, value.GetType().Name, typeof(T).FullName);
            return null;
        }

        /// <summary>
        /// Read user value
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <param name="policy">Whether policy value takes priority over non-policy value</param>
        /// <returns></returns>
        private static object ReadUserObject(RegistryKey master, string keyPath, string subKeyPath, string valueName, bool policy)
        {
            // Path.Combine gives keyPath\subKeyPath; if subKeyPath is rooted, keyPath is dropped.
            string keyName = Path.Combine(keyPath, subKeyPath);
            if (policy)
            {
                // try read policy first
                string policyKeyName = Path.Combine(ZalmevikCommonSettings.POLICIES, keyName);
                object policyObj = ReadValue(master, policyKeyName, valueName);
                //if we didn't find a policy value, we'll check the non-policy location
                if (policyObj != null)
                {
                    return policyObj;
                }
            }
            return ReadValue(master, keyName, valueName);
        }

        /// <summary>
        /// Read user policy value from registry
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        private static object ReadUserPolicyObject(RegistryKey master, string keyPath, string subKeyPath, string valueName)
        {
            // Reads only the policy location, with no fallback to the non-policy key.
            string policyKeyName = Path.Combine(ZalmevikCommonSettings.POLICIES, Path.Combine(keyPath, subKeyPath));
            return ReadValue(master, policyKeyName, valueName);
        }

        /// <summary>
        /// Read user policy string value from registry
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <param name="defval">If policy doesn't exist, the value returned</param>
        /// <returns>The retrieved string value</returns>
        private static string ReadUserPolicyValue(RegistryKey master, string keyPath, string subKeyPath, string valueName, string defval)
        {
            return GetObjectOrDefault<string>(ReadUserPolicyObject(master, keyPath, subKeyPath, valueName), defval, DefaultConvertor<string>);
        }

        /// <summary>
        /// Read user policy integer value from registry
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <param name="defval">If policy doesn't exist, the value returned</param>
        /// <returns>The retrieved integer value</returns>
        private static Int32 ReadUserPolicyValue(RegistryKey master, string keyPath, string subKeyPath, string valueName, Int32 defval)
        {
            return GetObjectOrDefault<Int32>(ReadUserPolicyObject(master, keyPath, subKeyPath, valueName), defval, IntegerConvertor);
        }

        /// <summary>
        /// Read user policy boolean value from registry
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <param name="defval">If policy doesn't exist, the value returned</param>
        /// <returns>The retrieved boolean value</returns>
        private static bool ReadUserPolicyValue(RegistryKey master, string keyPath, string subKeyPath, string valueName, bool defval)
        {
            return GetObjectOrDefault<bool>(ReadUserPolicyObject(master, keyPath, subKeyPath, valueName), defval, BoolConvertor);
        }

        /// <summary>
        /// Read user string value from registry
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <param name="policy">Whether policy value takes priority over non-policy value</param>
        /// <param name="defval">If value doesn't exist, the value returned</param>
        /// <returns>The retrieved string value</returns>
        private static string ReadUserValue(RegistryKey master, string keyPath, string subKeyPath, string valueName, bool policy, string defval)
        {
            return GetObjectOrDefault<string>(ReadUserObject(master, keyPath, subKeyPath, valueName, policy), defval, DefaultConvertor<string>);
        }

        /// <summary>
        /// Read user integer value from registry
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <param name="policy">Whether policy value takes priority over non-policy value</param>
        /// <param name="defval">If value doesn't exist, the value returned</param>
        /// <returns>The retrieved integer value</returns>
        private static int ReadUserValue(RegistryKey master, string keyPath, string subKeyPath, string valueName, bool policy, int defval)
        {
            return GetObjectOrDefault<int>(ReadUserObject(master, keyPath, subKeyPath, valueName, policy), defval, IntegerConvertor);
        }

        /// <summary>
        /// Read user boolean value from registry
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <param name="policy">Whether policy value takes priority over non-policy value</param>
        /// <param name="defval">If value doesn't exist, the value returned</param>
        /// <returns>The retrieved boolean value</returns>
        private static bool ReadUserValue(RegistryKey master, string keyPath, string subKeyPath, string valueName, bool policy, bool defval)
        {
            return GetObjectOrDefault<bool>(ReadUserObject(master, keyPath, subKeyPath, valueName, policy), defval, BoolConvertor);
        }

        /// <summary>
        /// Handle value conversion and returns it if a valid value is retrieved
        /// </summary>
        /// <typeparam name="T">Expected type</typeparam>
        /// <param name="value">Value retrieved</param>
        /// <param name="defval">Default value used when no valid value is found</param>
        /// <param name="convertor">Value conversion from type object to type T</param>
        /// <returns>The converted value if the convertor yields one, otherwise default value is returned</returns>
        private static T GetObjectOrDefault<T>(object value, T defval, Func<Object, object> convertor)
        {
            // The convertor must return a value of type T or null, or the cast below throws
            // InvalidCastException.
            object o = convertor(value);
            if (o == null)
                return defval;
            else
                return (T)o;
        }
        /// <summary>
        /// Write value a value to user's reg
        /// </summary>
        /// <param name="master">Reg key name. Typically HKEY_CURRENT_USER name is provided</param>
        /// <param name="keyPath">Key path</param>
        /// <param name="valueName">Value name</param>
        /// <param name="value">Value. If value is null, it is interpreted as to delete this reg value</param>
        private static void WriteUserValue(RegistryKey master, string keyPath, string subKeyPath, string valueName, object value)
        {
            // Unlike the read paths, an empty subKeyPath is skipped here instead of being passed
            // to Path.Combine.
            string path = string.IsNullOrEmpty(subKeyPath) ? keyPath : Path.Combine(keyPath, subKeyPath);

            // CreateSubKey opens the key, or creates it, for writing; even a delete creates the
            // key path.
            using (RegistryKey key = master.CreateSubKey(path))
            {
                if (key == null)
                {
                    throw new ZalmevikException(SafeFormat.Format("Unable to open registry key : {0}", path));
                }
                if (value == null)
                {
                    // passing value === null means we are clearing the entry
                    key.DeleteValue(valueName, false);
                }
                else
                {
                    // The registry type is inferred from the runtime type: int becomes DWORD and
                    // string becomes REG_SZ.
                    key.SetValue(valueName, value);
                }
            }
        }
    }
}
