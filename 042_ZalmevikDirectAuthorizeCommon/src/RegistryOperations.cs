using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Registry operations
    /// </summary>
    public class RegistryOperations
    {
        /// <summary>
        /// Open registry key
        /// If the key does not exist, throw RegistryNotFoundException
        /// </summary>
        /// <param name="rootKey">Local, CurrentUser</param>
        /// <param name="keyName">The name of the registry, not starting with '\'</param>
        /// <param name="right">Right to check or change</param>
        /// <param name="keyView">Open with either 64 or 32bit view.  Defaults to the view matching the application.</param>
        /// <returns>RegistryKey</returns>
        /// <exception cref="RegistryNotFoundException">The key doesn't exist</exception>
        public static RegistryKey OpenRegistryKey(RegistryKey rootKey, string keyName, RegistryRights right, RegistryAccessView keyView = RegistryAccessView.None)
        {
            // The returned key's view is fixed by keyView; None uses the view of the running
            // process, so a 32-bit process reaches redirected keys unless Key64 is given.
            RegistryKey key64 = null;
            if (keyView == RegistryAccessView.None)
            {
                // ReadWriteSubTree lets subkeys opened or created from this key inherit write
                // access without another permission check.
                key64 = rootKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree, right);
                if (key64 == null)
                {
                    throw new RegistryNotFoundException(string.Format(CultureInfo.InvariantCulture, "Registry key '{0}' not found.", keyName));
                }
            }
            else
            {
                var rv = keyView == RegistryAccessView.Key64 ? RegistryView.Registry64 : RegistryView.Registry32;
                // These are the KEY_WOW64_64KEY and KEY_WOW64_32KEY access flags; OR-ing one into
                // the requested rights makes RegOpenKeyEx read that registry view.
                int regsam = rv == RegistryView.Registry64 ? 0x0100 : 0x0200;
                IntPtr keyHandle = IntPtr.Zero;
                // The predefined handles for HKEY_CLASSES_ROOT, HKEY_CURRENT_USER and
                // HKEY_LOCAL_MACHINE; any other root key maps to 0.
                int rootHandle = rootKey == Registry.ClassesRoot
                    ? unchecked((int)0x80000000)
                    : rootKey == Registry.CurrentUser ? unchecked((int)0x80000001)
                    : rootKey == Registry.LocalMachine ? unchecked((int)0x80000002) : 0;
                // A non-zero return is a Win32 error code, so the key was missing or access was
                // denied.
                if (NativeMethods.RegOpenKeyEx(new IntPtr(rootHandle), keyName, 0u, (int)right | regsam, ref keyHandle) != 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), string.Format(CultureInfo.InvariantCulture, "Cannot open registry key '{0}'", keyName));
                }

                // This guards the case where the call reports success but gives back no handle.
                if (keyHandle == IntPtr.Zero)
                {
                    throw new RegistryNotFoundException(string.Format(CultureInfo.InvariantCulture, "Registry key '{0}' not found.", keyName));
                }

                // The raw handle is wrapped in a SafeRegistryHandle that owns it (second argument
                // true), so disposing the RegistryKey closes it.
                Type handleType = Type.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
                object safeHandle = handleType.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null,
                    new Type[] { typeof(IntPtr), typeof(bool) }, null).Invoke(new object[] { keyHandle, true });
                // The non-public RegistryKey constructor is reached through reflection so the
                // native handle can be used as an ordinary writable RegistryKey.
                key64 = Type.GetType("Microsoft.Win32.RegistryKey").GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new Type[] { handleType, typeof(bool), typeof(RegistryView) }, null).Invoke(new object[] { safeHandle, true, rv }) as RegistryKey;
            }

            return key64;
        }

        /// <summary>
        /// Enable the privilege we need to take the ownership of a registry key
        /// </summary>
        public static void EnablePrivilege()
        {
            // GetCurrentProcess returns a pseudo-handle, so only the token handle is closed below.
            IntPtr curPro = NativeMethods.GetCurrentProcess();
            IntPtr proToken = IntPtr.Zero;
            try
            {
                // TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY
                if (!NativeMethods.OpenProcessToken(curPro, 0x0020 | 0x0008, out proToken))
                {
                    ZalmevikException.CreateWin32Exception("OpenProcessToken failed");
                }

                // SeTakeOwnershipPrivilege lets the process take ownership of a key it has no
                // rights on, and SeRestorePrivilege lets it set an owner other than itself.
                RegistryPrivilegeElevation.AdjustPrivilege(proToken, "SeTakeOwnershipPrivilege", true);
                RegistryPrivilegeElevation.AdjustPrivilege(proToken, "SeRestorePrivilege", true);
            }
            finally
            {
                if (proToken != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(proToken);
                }
            }
        }

        /// <summary>
        /// Grant the access right to the registry.
        /// </summary>
        /// <param name="rootKey">the root key</param>
        /// <param name="keyName">the key name</param>
        /// <param name="is64Key">if it is 64bit registry key</param>
        /// <param name="rule">the access rule to grant</param>
        /// <param name="owner">the owner to take the registry</param>
        /// <param name="originalOwner">the original owner</param>
        /// <exception cref="UnauthorizedAccessException">Not enough privilege</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Will dispose in the caller function.")]
        public static void GrantPermission(RegistryKey rootKey, string keyName, bool is64Key, RegistryAccessRule rule, IdentityReference owner, out IdentityReference originalOwner)
        {
            var accessView = is64Key ? RegistryAccessView.Key64 : RegistryAccessView.Key32;

            // Ownership is changed first, in its own open, because the owner can always rewrite
            // the access rules even when the current rules deny ChangePermissions.
            using (RegistryKey regKey = OpenRegistryKey(rootKey, keyName, RegistryRights.TakeOwnership, accessView))
            {
                var regSec = regKey.GetAccessControl();
                // The previous owner is kept as a SecurityIdentifier so the caller can pass it to
                // RevokePermission later.
                originalOwner = regSec.GetOwner(typeof(SecurityIdentifier));
                regSec.SetOwner(owner);
                regKey.SetAccessControl(regSec);
            }

            try
            {
                // The key is reopened so that the ChangePermissions check runs against the new
                // owner.
                using (RegistryKey regKey = OpenRegistryKey(rootKey, keyName, RegistryRights.ChangePermissions, accessView))
                {
                    var regSec = regKey.GetAccessControl();
                    regSec.AddAccessRule(rule);
                    regKey.SetAccessControl(regSec);
                }
            }
            catch (Exception)
            {
                // If adding the rule fails, the owner is put back and the rule removed, so the key
                // is not left owned by the new owner.
                try
                {
                    using (RegistryKey regKey = OpenRegistryKey(rootKey, keyName,
                        RegistryRights.TakeOwnership, accessView))
                    {
                        var regSec = regKey.GetAccessControl();
                        regSec.SetOwner(originalOwner);
                        regSec.RemoveAccessRule(rule);
                        regKey.SetAccessControl(regSec);
                    }
                }
                catch (Exception t)
                {
                    // A failed rollback is only logged, so the exception from adding the rule is
                    // the one rethrown.
                    Log.Error("Cannot rollback to original owner for registry {0}: {1}", keyName, t);
                }

                throw;
            }
        }

        /// <summary>
        /// Revoke the access right to the registry.
        /// </summary>
        /// <param name="rootKey">the root key</param>
        /// <param name="keyName">the key name</param>
        /// <param name="is64Key">if its 64bit registry key</param>
        /// <param name="rule">the access rule to grant</param>
        /// <param name="originalOwner">the original owner</param>
        /// <exception cref="UnauthorizedAccessException">Not enough privilege</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Will dispose in the caller function.")]
        public static void RevokePermission(RegistryKey rootKey, string keyName, bool is64Key, RegistryAccessRule rule, IdentityReference originalOwner)
        {
            // One open covers both changes, because restoring the owner and removing the rule go
            // into a single SetAccessControl call.
            using (RegistryKey regKey = OpenRegistryKey(rootKey, keyName,
                RegistryRights.ChangePermissions | RegistryRights.TakeOwnership, is64Key ? RegistryAccessView.Key64 : RegistryAccessView.Key32))
            {
                var regSec = regKey.GetAccessControl();
                regSec.SetOwner(originalOwner);
                regSec.RemoveAccessRule(rule);
                regKey.SetAccessControl(regSec);
            }
        }

        /// <summary>
        /// Get all user node registry (Software) as the cache RegistryKeys.
        /// </summary>
        /// <returns>An sequence of cache RegistryKeys</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "rootkey does not need to open on every loop.")]
        public static IEnumerable<RegistryKey> GetAllUserNormalRegistry()
        {
            // The Restore and Backup privileges stay enabled until enumeration ends or the
            // enumerator is disposed, since the using block spans every yield.
            using (new RegistryPrivilegeElevation(RegistryPrivilegeElevation.Permission.Restore | RegistryPrivilegeElevation.Permission.Backup))
            {
                var sids = UserProfile.GetAllSids();
                foreach (var sid in sids)
                {
                    using (var userReg = new UserRegistryKey(sid, false))
                    {
                        // Each yielded key is disposed as soon as the caller moves to the next
                        // item, so a key must not be used after the loop advances.
                        yield return userReg.Key;
                    }
                }
            }
        }

        /// <summary>
        /// Get all user node registry (Software\Classes) as the cache RegistryKeys.
        /// </summary>
        /// <returns>An sequence of cache RegistryKeys</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "rootkey does not need to open on every loop.")]
        public static IEnumerable<RegistryKey> GetAllUserClassRegistry()
        {
            using (new RegistryPrivilegeElevation(RegistryPrivilegeElevation.Permission.Restore | RegistryPrivilegeElevation.Permission.Backup))
            {
                var sids = UserProfile.GetAllSids();
                foreach (var sid in sids)
                {
                    // The second argument true selects the Software\Classes node of each user's
                    // hive instead of Software.
                    using (var userReg = new UserRegistryKey(sid, true))
                    {
                        yield return userReg.Key;
                    }
                }
            }
        }

        /// <summary>
        /// Add support for McAfee Full Disk Encryption Integration
        /// </summary>
        /// <param name="installVersion">If specified agent is getting upgraded. This will ensure that registry value for Version is
        /// updated to latest version after the upgrade</param>
        public static void AddMcAfeeIntegratedCP(string installVersion = null)
        {
            try
            {
                // The key is opened in the 64-bit view so a 32-bit agent process writes to the
                // same place as 64-bit readers of this key.
                using (var regKey = OpenRegistryKey(Registry.LocalMachine,
                           @"SOFTWARE\McAfee EndPoint Encryption\IntegratedCredentialProviders", RegistryRights.WriteKey, RegistryAccessView.Key64))
                {
                    // CreateSubKey opens the subkey if it already exists, so calling this again
                    // does not fail.
                    using (var subKey = regKey.CreateSubKey(@"{6FBD1D90-9D9D-40D9-B487-C4162172F45D}"))
                    {
                        // An existing Version value means the agent is already registered, so the
                        // other values are left as they are.
                        if (subKey.GetValue("Version") != null)
                        {
                            if (!string.IsNullOrEmpty(installVersion))
                            {
                                // We are upgrading CP and needs to update version key to the current installed version.
                                subKey.SetValue("Version", installVersion);
                            }
                            // When installVersion is empty, nothing is written for an existing
                            // registration.
                            return;
                        }

                        subKey.SetValue("Vendor", "Zalmevik Corporation");
                        subKey.SetValue("Product", "Zalmevik Agent for Windows");
                        if (string.IsNullOrEmpty(installVersion))
                        {
                            // A fresh install with no installVersion records the running agent's
                            // version.
                            subKey.SetValue("Version", AgentSettings.Version);
                        }
                        else
                        {
                            subKey.SetValue("Version", installVersion);
                        }
                        subKey.SetValue("BuiltAgainst", "1.0.0.7");
                    }
                }
            }
            catch (RegistryNotFoundException)
            {
                // do nothing, McAfee Endpoint Encryption is not installed.
            }
            catch (Exception e)
            {
                // Registry key might not be existing if McAfee is not installed so ignore this error
                Log.Verbose("Cannot add registry key or values to the key:{0} ", e);
            }
        }

        /// <summary>
        /// Delete Integrated CP from McAfee
        /// </summary>
        public static void DeleteMcAfeeIntegratedCP()
        {
            try
            {
                // This opens the same 64-bit view that AddMcAfeeIntegratedCP writes to, so the
                // subkey it created is the one deleted.
                using (var regKey = OpenRegistryKey(Registry.LocalMachine,
                           @"SOFTWARE\McAfee EndPoint Encryption\IntegratedCredentialProviders", RegistryRights.Delete, RegistryAccessView.Key64))
                {
                    // DeleteSubKey throws if the subkey is absent or still has child keys; that
                    // error is logged below and not rethrown.
                    regKey.DeleteSubKey(@"{6FBD1D90-9D9D-40D9-B487-C4162172F45D}");
                }
            }
            catch (Exception e)
            {
                // Registry value could not be deleted and V1 CP will be enumerated along with V2.
                Log.Error("Registry value could not be deleted, error:{0} ", e);
            }
        }
    }
}
