using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// This class encapsulates discovery and save of configuration settings in the Windows Registry.
    /// </summary>
    public class RegistryWriter
    {
        /// <summary>
        /// Write a string value to a registry key in HKEY_LOCAL_MACHINE.  
        /// </summary>
        /// <param name="keyName">The name of the key to write</param>
        /// <param name="valueName">The name of the value to write</param>
        /// <param name="value">The value to write under keyName</param>
        /// <remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        public static void WriteMachineString(string keyName, string valueName, string value)
        {
            // The path written is HKLM\Software\<COMPANY_NAME>\keyName, not keyName itself;
            // writing under HKLM normally needs administrative rights, and a denial surfaces as an
            // exception from the registry API rather than being swallowed.
            WriteValue(Registry.LocalMachine, keyName, valueName, value);
        }

        /// <summary>
        /// <param name="keyName">The name of the key to write</param>
        /// <param name="valueName">The name of the value to write</param>
        /// <param name="value">The value to write under keyName</param>
        /// <remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        /// </summary>
        public static void WriteMachineInt(string keyName, string valueName, int value)
        {
            // SetValue receives a boxed int, so the value is stored as REG_DWORD.
            WriteValue(Registry.LocalMachine, keyName, valueName, value);
        }

        /// <summary>
        /// Call WriteMachineInt: write 1 if value is true; 0 otherwise.
        /// </summary>
        /// <param name="keyName">The name of the key to write</param>
        /// <param name="valueName">The name of the value to write</param>
        /// <param name="value">The value to write under keyName</param>
        public static void WriteMachineBool(string keyName, string valueName, bool value)
        {
            // Stored as a REG_DWORD of 1 or 0, so readers must compare with an integer rather than
            // parse a string.
            WriteMachineInt(keyName, valueName, value ? 1 : 0);
        }

        /// <summary>
        /// Write a multi-string (REG_MULTI_SZ) value to a registry key in HKEY_LOCAL_MACHINE
        /// </summary>
        /// <param name="keyName">The name of the key to write</param>
        /// <param name="valueName">The name of the value to write</param>
        /// <param name="value">The value to write under keyName</param>
        /// <remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        public static void WriteMachineMultiString(string keyName, string valueName, IEnumerable<string> value)
        {
            // A null sequence is passed through as null, which makes WriteValue delete the value
            // instead of writing an empty list; an empty sequence still writes an empty
            // REG_MULTI_SZ.
            string[] valueArray = (value == null) ? null : value.ToArray();
            WriteValue(Registry.LocalMachine, keyName, valueName, valueArray);
        }

        /// <summary>
        ///<param name="keyName">The name of the key to write</param>
        ///<param name="valueName">The name of the value to write</param>
        ///<param name="value">The value to write under keyName</param>
        ///<remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        /// </summary>
        public static void WriteMachineBinary(string keyName, string valueName, byte[] value)
        {
            // A byte array is stored as REG_BINARY; passing null deletes the value.
            WriteValue(Registry.LocalMachine, keyName, valueName, value);
        }

        /// <summary>
        ///<param name="keyName">The name of the key to write</param>
        ///<param name="valueName">The name of the value to write</param>
        ///<param name="value">The value to write under keyName</param>
        ///<remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        /// </summary>
        public static void WriteUserString(string keyName, string valueName, string value)
        {
            // Goes to HKEY_CURRENT_USER of the calling process's identity, which for a service may
            // differ from the interactive user.
            WriteCurrentUserValue(keyName, valueName, value);
        }

        /// <summary>
        ///<param name="userSid">The SID for which to write the value</param>
        ///<param name="keyName">The name of the key to write</param>
        ///<param name="valueName">The name of the value to write</param>
        ///<param name="value">The value to write under keyName</param>
        ///<remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        /// </summary>
        public static void WriteUserString(string userSid, string keyName, string valueName, string value)
        {
            WriteUserValue(userSid, keyName, valueName, value);
        }

        /// <summary>
        ///<param name="keyName">The name of the key to write</param>
        ///<param name="valueName">The name of the value to write</param>
        ///<param name="value">The value to write under keyName</param>
        ///<remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        /// </summary>
        public static void WriteUserInt(string keyName, string valueName, int value)
        {
            WriteCurrentUserValue(keyName, valueName, value);
        }

        /// <summary>
        ///<param name="userSid">The SID for which to write the value</param>
        ///<param name="keyName">The name of the key to write</param>
        ///<param name="valueName">The name of the value to write</param>
        ///<param name="value">The value to write under keyName</param>
        ///<remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        /// </summary>
        public static void WriteUserInt(string userSid, string keyName, string valueName, int value)
        {
            WriteUserValue(userSid, keyName, valueName, value);
        }

        /// <summary>
        /// Write 1 if value is true; 0 otherwise.
        /// </summary>
        ///<param name="keyName">The name of the key to write</param>
        ///<param name="valueName">The name of the value to write</param>
        ///<param name="value">The value to write under keyName</param>
        public static void WriteUserBool(string keyName, string valueName, bool value)
        {
            // Same 1/0 REG_DWORD encoding as WriteMachineBool.
            WriteCurrentUserValue(keyName, valueName, value ? 1 : 0);
        }

        /// <summary>
        ///<param name="userSid">The SID for which to write the value</param>
        ///<param name="keyName">The name of the key to write</param>
        ///<param name="valueName">The name of the value to write</param>
        ///<param name="value">The value to write under keyName</param>
        ///<remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        /// </summary>
        public static void WriteUserBool(string userSid, string keyName, string valueName, bool value)
        {
            WriteUserValue(userSid, keyName, valueName, value ? 1 : 0);
        }

        /// <summary>
        ///<param name="keyName">The name of the key to write</param>
        ///<param name="valueName">The name of the value to write</param>
        ///<param name="value">The value to write under keyName</param>
        ///<remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        /// </summary>
        public static void WriteUserMultiString(string keyName, string valueName, IEnumerable<string> value)
        {
            // Null deletes the value and empty writes an empty list, as in
            // WriteMachineMultiString.
            string[] valueArray = (value == null) ? null : value.ToArray();
            WriteCurrentUserValue(keyName, valueName, valueArray);
        }

        /// <summary>
        ///<param name="userSid">The SID for which to write the value</param>
        ///<param name="keyName">The name of the key to write</param>
        ///<param name="valueName">The name of the value to write</param>
        ///<param name="value">The value to write under keyName</param>
        ///<remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        /// </summary>
        public static void WriteUserMultiString(string userSid, string keyName, string valueName, IEnumerable<string> value)
        {
            string[] valueArray = (value == null) ? null : value.ToArray();
            WriteUserValue(userSid, keyName, valueName, valueArray);
        }

        /// <summary>
        ///<param name="keyName">The name of the key to write</param>
        ///<param name="valueName">The name of the value to write</param>
        ///<param name="value">The value to write under keyName</param>
        ///<remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        /// </summary>
        static void WriteCurrentUserValue<T>(string keyName, string valueName, T value)
        {
            WriteValue(Registry.CurrentUser, keyName, valueName, value);
        }

        /// <summary>
        ///<param name="userSid">The SID for which to write the value</param>
        ///<param name="keyName">The name of the key to write</param>
        ///<param name="valueName">The name of the value to write</param>
        ///<param name="value">The value to write under keyName</param>
        ///<remarks>Keys are created if needed; no exceptions are thrown if a key is missing.</remarks>
        /// </summary>
        static void WriteUserValue<T>(string userSid, string keyName, string valueName, T value)
        {
            // The opened hive root is disposed here, and WriteValue then disposes the key it opens
            // beneath it.
            using (var hkUser = Registry.Users.CreateSubKey(userSid))
            {
                WriteValue(hkUser, keyName, valueName, value);
            }
        }

        /// <summary>
        /// Probes for write access by creating, or opening for write, the HKLM key; a side effect
        /// is that the key exists afterwards when access is allowed. Only
        /// UnauthorizedAccessException maps to false, and other failures still propagate.
        /// </summary>
        public static bool AllowModify(string keyName)
        {
            string subKeyName = CreateKeyPath(keyName);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKeyName))
                {
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            return false;
        }

        /// <summary>
        /// This function deletes a registry sub tree if exists.
        /// </summary>
        public static void DeleteMachineKey(string keyName)
        {
            // CreateSubKey creates the key before deleting it, so the tree delete never fails on a
            // missing key, though it briefly makes one.
            string subKeyName = CreateKeyPath(keyName);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKeyName))
            {
                if (key != null)
                {
                    // The handle opened above stays open during the delete; the delete goes
                    // through the HKLM root rather than that handle.
                    Registry.LocalMachine.DeleteSubKeyTree(subKeyName);
                }
            }
        }

        /// <summary>
        /// This function creates a key under HKLM if it is not exist.
        /// </summary>
        public static void CreateKey(string keyName)
        {
            string subKeyName = CreateKeyPath(keyName);
            // The returned handle is only disposed; the call matters solely for its side effect of
            // creating missing keys along the path.
            using (Registry.LocalMachine.CreateSubKey(subKeyName))
            {
            }
        }

        /// <summary>
        /// This function creates a key under HKLM with same permission granted to Administrators and LocalSystem only
        /// It does not create the key if it alrealy exist
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        public static void CreateSecureKey(string keyName)
        {
            // CreateSubKey also opens an existing key, so the ACL below is applied to existing
            // keys too and replaces their access list.
            string subKeyName = CreateKeyPath(keyName);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKeyName))
            {
                RegistrySecurity rs = new RegistrySecurity();

                SecurityIdentifier sidBuiltinAdmin = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                SecurityIdentifier sidLocalSys = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);

                RegistryAccessRule accAdmins = new RegistryAccessRule(sidBuiltinAdmin, RegistryRights.FullControl, AccessControlType.Allow);
                // The InheritOnly copies do not apply to this key itself; they exist so that
                // subkeys and their values inherit the same grants, while the plain rules above
                // cover this key.
                RegistryAccessRule accAdminsInheritOnly = new RegistryAccessRule(sidBuiltinAdmin, RegistryRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                RegistryAccessRule accLocalSys = new RegistryAccessRule(sidLocalSys, RegistryRights.FullControl, AccessControlType.Allow);
                RegistryAccessRule accLocalSysInheritOnly = new RegistryAccessRule(sidLocalSys, RegistryRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                // With protection on and existing inherited rules discarded, the four rules added
                // below become the whole DACL, so any other account loses access.
                rs.SetAccessRuleProtection(true, false);      // Turn of auto inherit and clear existing entries

                // add rules to allow access to the container itself and its children containers
                rs.AddAccessRule(accAdmins);
                rs.AddAccessRule(accAdminsInheritOnly);
                rs.AddAccessRule(accLocalSys);
                rs.AddAccessRule(accLocalSysInheritOnly);

                // Writing the DACL requires WRITE_DAC on the key; without it this throws after the
                // key has already been created.
                key.SetAccessControl(rs);
            }
        }

        private static string CreateKeyPath(string keyName)
        {
            // Every public method goes through this prefix, so keyName is always relative to
            // Software\<COMPANY_NAME>.
            return string.Format(@"Software\{0}\{1}", ZalmevikCommonSettings.COMPANY_NAME, keyName);
        }

        static void WriteValue(RegistryKey baseKey, string keyName, string valueName, object value)
        {
            // Builds the same path as CreateKeyPath, so the two must be kept in step.
            string subKeyName = string.Format(@"Software\{0}\{1}", ZalmevikCommonSettings.COMPANY_NAME, keyName);
            using (RegistryKey key = baseKey.CreateSubKey(subKeyName))
            {
                if (key == null)
                {
                    throw new Exception("Unable to open registry key " + subKeyName);
                }

                // A null value means "remove": the value is deleted, and the false flag keeps an
                // already missing value from throwing.
                if (value == null)
                {
                    key.DeleteValue(valueName, false);
                    return; 
                }

                // The registry type comes from the runtime type: int gives REG_DWORD, string
                // REG_SZ, string[] REG_MULTI_SZ and byte[] REG_BINARY.
                key.SetValue(valueName, value);
            }
        }
    }
}
