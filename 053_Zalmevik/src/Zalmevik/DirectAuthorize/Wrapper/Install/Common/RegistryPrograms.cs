/*
 * Lists uninstall entries lazily from the per-user hive and then the machine hive, each in its
 * 64-bit and then its 32-bit view. A machine setting decides whether per-user entries that are not
 * Windows Installer products are included; machine entries are never filtered here. Subkeys that
 * cannot be opened or turned into a program are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalmevik.Garratia;
using Cfw_Reg = Zalmevik.Garratia.RegistryReader;
using Zalmevik.DirectAuthorize.Common;
using Microsoft.Win32;

namespace Zalmevik.DirectAuthorize.Wrapper.Install.Common
{
    public class RegistryPrograms: IEnumRegistryPrograms
    {
        #region Constructors

        public RegistryPrograms()
        {
        }

        #endregion

        #region Methods        

        public IEnumerable<IRegistryProgram> GetPrograms()
        {
            // Read once per enumeration, from the machine value with its policy override and a
            // default.
            bool showAll = Cfw_Reg.GetMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.APP_MANAGER_SHOW_ALL,
                RegistrySchema.Agent.APP_MANAGER_SHOW_ALL_GP, RegistrySchema.Agent.APP_MANAGER_SHOW_ALL_DEFAULT);
            Log.Verbose("Get registry {0}: {1}", RegistrySchema.Agent.APP_MANAGER_SHOW_ALL, showAll);

            foreach (RegistryProgram prog in GetInstalledProgramsFromRegistry(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                // Unless showAll is set, a per-user entry passes only when its Windows Installer
                // flag is exactly 1; null or any other value skips it.
                if (!showAll && !(prog.WindowsInstaller == 1)) continue;
                yield return prog;
            }
            foreach (RegistryProgram prog in GetInstalledProgramsFromRegistry(RegistryHive.CurrentUser, RegistryView.Registry32))
            {
                if (!showAll && !(prog.WindowsInstaller == 1)) continue;
                yield return prog;
            }
            // Machine-wide entries are yielded whatever showAll says.
            foreach (RegistryProgram prog in GetInstalledProgramsFromRegistry(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                yield return prog;
            }
            foreach (RegistryProgram prog in GetInstalledProgramsFromRegistry(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                yield return prog;
            }
        }
        #endregion
        private const string UninstallRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private static IEnumerable<RegistryProgram> GetInstalledProgramsFromRegistry(RegistryHive hive, RegistryView view)
        {
            Log.Verbose("Getting program list from Registry ({0}, {1})...", hive, view);
            // A view with no uninstall key yields nothing rather than failing.
            using (RegistryKey key = RegistryKey.OpenBaseKey(hive, view).OpenSubKey(UninstallRegistryKey))
            {
                if (key != null)
                {
                    string[] subkeyNames = key.GetSubKeyNames();
                    foreach (string subkeyName in subkeyNames)
                    {
                        using (RegistryKey subkey =
                            getOpenSubKey(key, subkeyName))
                        {
                            // A subkey that could not be opened is skipped, and enumeration goes
                            // on with the next name.
                            if (null == subkey)
                            {
                                continue;
                            }

                            RegistryProgram prog = RegistryProgram.Create(hive, subkey, subkeyName);
                            // Entries that the program factory rejects are dropped here.
                            if (prog == null) continue;

                            yield return prog;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Catches any exception from opening the subkey, logs the full path and the exception, and
        /// returns null instead.
        /// </summary>
        private static RegistryKey getOpenSubKey(RegistryKey key, string subKeyName)
        {
            RegistryKey subkey = null;
            try
            {
                subkey = key.OpenSubKey(subKeyName);
            }
            catch (Exception e)
            {
                Log.Warning("Failed to open the registry key {0}.", Path.Combine(key.Name, subKeyName));
                Log.Warning(e.ToString());
            }
            return subkey;
        }
    }
}
