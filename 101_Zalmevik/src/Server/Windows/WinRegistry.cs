/*
 * Reads a list of named values from one registry key on a remote host under supplied credentials,
 * returning an array aligned with the requested names. GetRegistryValues opens the hive with
 * OpenRegistryKey, then the key with OpenSubKey, and reads each value in turn. Either open step
 * yields null on permission errors unless raiseAccessErrors is set, and a null key leaves every
 * result entry null. String values are cut at the first NUL character, and a missing value only
 * leaves its own slot null.
 */
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Interface;
using Microsoft.Win32;
using System;
using System.IO;
using System.Security;

namespace Zalmevik.Server.Windows
{
    public class WinRegistry : CloudOnlyRpcController, IWinRegistry
    {
        static log4net.ILog s_logger = log4net.LogManager.GetLogger("WinRegistry");

        /// <summary>
        /// RPC entry point that never raises access errors, so a denied hive, key or value shows up
        /// as null entries.
        /// </summary>
        public WinRegistryResult[] GetValues(string user, string password, string host, RegistryHive hive, string keyName, string[] valueNames, WinRegistryOptions options)
        {
            return GetRegistryValues(user, password, host, hive, keyName, valueNames, options, false);
        }

        /// <summary>
        /// Returns null when valueNames is null; otherwise results[i] answers valueNames[i] and
        /// stays null when that value is missing or unreadable.
        /// </summary>
        public static WinRegistryResult[] GetRegistryValues(string user, string password, string host, RegistryHive hive, string keyName, string[] valueNames, WinRegistryOptions options, bool raiseAccessErrors)
        {
            if (valueNames == null) 
            {
                return null;
            }

            return ImpersonateHelper.RunAsNewCredentials(user, password, () =>
            {
                var results = new WinRegistryResult[valueNames.Length];

                // View32 selects the 32-bit registry view, and without it the 64-bit view is used.
                // Environment names in expandable strings are expanded unless
                // DoNotExpandEnvironmentNames is set.
                var regView = options.HasFlag(WinRegistryOptions.View32) ? RegistryView.Registry32 : RegistryView.Registry64;
                var regOptions = options.HasFlag( WinRegistryOptions.DoNotExpandEnvironmentNames ) ? RegistryValueOptions.DoNotExpandEnvironmentNames : RegistryValueOptions.None;

                // Both opens can return null; a using statement accepts a null resource and skips
                // its Dispose, and OpenSubKey passes a null parent straight through as null.
                using (var openKey = OpenRegistryKey(hive, host, regView, raiseAccessErrors))
                using (var subKey = OpenSubKey(openKey, keyName, raiseAccessErrors))
                {
                    // Cannot open registry key - some of our permission issue must be controlled at opening key stage
                    if (subKey != null)
                    {
                        for (int i = 0; i < valueNames.Length; i++)
                        {
                            var valueName = valueNames[i];
                            try
                            {
                                // GetValueKind throws IOException when the value does not exist;
                                // that exception is caught below and leaves results[i] null.
                                var vk = subKey.GetValueKind(valueName);
                                var value = subKey.GetValue(valueName, null, regOptions);
                                var stringValue = value as string;
                                if (!string.IsNullOrEmpty(stringValue))
                                {
                                    // value types are determined not by true value, but actual key value, which maybe wrong
                                    var zeroIndex = stringValue.IndexOf('\0');
                                    // Cuts the string at its first NUL, so abc followed by NUL and
                                    // def becomes abc; ValueKind still reports the stored kind.
                                    if (zeroIndex >= 0)
                                    {
                                        value = stringValue.Substring(0, zeroIndex); // truncate value
                                        s_logger.DebugFormat("Fixed {0}:{1}:{2} value to {3}. Original value: {4}", hive, keyName, valueName, value, stringValue);
                                    }
                                }
                                results[i] = new WinRegistryResult { ValueKind = vk, Value = value };
                            }
                            catch (IOException ex)
                            {
                                s_logger.WarnFormat("Cannot find registry value {2} at key {0}\\{1} [{3}]: {4}", hive, keyName, valueName, options, ex.Message);
                                // fall through - this is a non-fatal error
                                // just means the value does not exist
                            }
                            catch (SecurityException ex)
                            {
                                // Security and access failures are logged per value; with
                                // raiseAccessErrors false the loop moves on to the next name and
                                // leaves this slot null.
                                s_logger.WarnFormat("Permissions error reading registry value {2} at key {0}\\{1} [{3}]: {4}", hive, keyName, valueName, options, ex);
                                // fall through - this is a non-fatal error
                                if (raiseAccessErrors) throw;
                            }
                            catch (UnauthorizedAccessException ex)
                            {
                                s_logger.WarnFormat("Access denied reading registry value {2} at key {0}\\{1} [{3}] by {4} - {5}", hive, keyName, valueName, options, user, ex.Message);
                                // We don't have permissions to open this key
                                // fall through - this is a non-fatal error
                                if (raiseAccessErrors) throw;
                            }
                        }
                    }
                }

                return results;
            });
        }

        /// <summary>
        /// Opens the hive on host. An IOException always becomes WinRegistryConnectionException,
        /// whatever raiseAccessErrors says, while access failures return null unless
        /// raiseAccessErrors rethrows them.
        /// </summary>
        private static RegistryKey OpenRegistryKey(RegistryHive hive, string host, RegistryView view, bool raiseAccessErrors)
        {
            try
            {
                return RegistryKey.OpenRemoteBaseKey(hive, host, view);
            }
            catch (IOException)
            {
                // Registry service is down, or host is not found
                s_logger.InfoFormat("Host '{0}' not found, or Remote Registry service is disabled.", host);
                throw new WinRegistryConnectionException();
            }
            catch (UnauthorizedAccessException)
            {
                // Authentication failed - can't even open connection
                s_logger.InfoFormat("Authentication failed opening Remote Registry from '{0}'.", host);
                if (raiseAccessErrors) throw;
            }
            catch (SecurityException)
            {
                // Account doesn't have access
                s_logger.InfoFormat("Insufficient permissions to access registry {0} on '{1}'.", hive, host);
                if (raiseAccessErrors) throw;
            }
            return null;
        }

        /// <summary>
        /// Opens keyName read-only under key. A null parent, a key that does not exist, or a
        /// SecurityException with raiseAccessErrors false all produce null.
        /// </summary>
        private static RegistryKey OpenSubKey(RegistryKey key, string keyName, bool raiseAccessErrors)
        {
            if (key == null)
            {
                return null;
            }

            try
            {
                var subKey = key.OpenSubKey(keyName, false);
                if (subKey == null)
                {
                    s_logger.InfoFormat("Cannot open registry key {0}\\{1}.", key, keyName);
                }
                return subKey;
            }
            catch (SecurityException)
            {
                s_logger.InfoFormat("Insufficient permissions to access registry key {0}.", keyName);
                if (raiseAccessErrors) throw;
            }
            return null;
        }
    }
}
