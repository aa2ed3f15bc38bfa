/*
 * Turns registry uninstall entries into program objects and runs their uninstall, repair and
 * change actions. GetInstalledPrograms first loads the shell's program list into lookup sets. It
 * then keeps only the visible registry entries that match one of them, and builds each through
 * Create, which works out the support flags. Windows Installer products are handled in-process
 * through msi.dll, with an external UI callback that raises InstallEnd; other programs run their
 * stored command line as a child process whose exit raises the same event. The static
 * SetCmdRunningFlag event, shared by all instances, reports when an operation starts and ends, and
 * outcomes go to the audit trail.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Log = Zalmevik.Garratia.Log;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Wrapper.Install.Common
{
    /// <summary>
    /// Properties have private setters and are filled from a registry entry by Create, so the
    /// support flags reflect the entry as it was read.
    /// </summary>
    public class InstalledProgram
    {
        #region Constructors

        /// <summary>
        /// Creates an installed program instance from a registry program entry.
        /// </summary>
        /// <param name="regProgram">The program entry read from the registry.</param>
        internal static InstalledProgram Create(IRegistryProgram regProgram)
        {
            // The entry's Windows Installer flag must be exactly 1 to count. NoRemove and NoModify
            // block an action only when they are exactly 1, so a missing value leaves the action
            // allowed. An empty InstallDate becomes null without any parsing.
            InstalledProgram program = new InstalledProgram
            {
                Id = regProgram.Id,
                IsWindowsInstaller = regProgram.WindowsInstaller.HasValue && regProgram.WindowsInstaller.Value == 1,
                Name = regProgram.DisplayName,
                Publisher = regProgram.Publisher,
                InstallDate = !String.IsNullOrEmpty(regProgram.InstallDate) ? GetDate(regProgram.InstallDate) : null,
                Size = regProgram.EstimatedSize,
                Version = regProgram.DisplayVersion,
                HelpLink = regProgram.HelpLink,
                SupportLink = regProgram.URLInfoAbout,
                UpdateInfo = regProgram.URLUpdateInfo,
                UninstallString = regProgram.UninstallString,
                ModifyString = regProgram.ModifyPath,
                SupportUninstall = !regProgram.NoRemove.HasValue || regProgram.NoRemove.Value != 1,
                SupportChange = !regProgram.NoModify.HasValue || regProgram.NoModify.Value != 1,
                IconPath = regProgram.IconPath,
                RegHive = regProgram.RegHive,
                RegView = regProgram.RegView
            };
            // This is set after the initializer because it reads IsWindowsInstaller. A non-MSI
            // entry never supports repair, and an MSI entry with NoRepair set to 1 does not
            // either.
            program.SupportRepair = program.IsWindowsInstaller && (!regProgram.NoRepair.HasValue || regProgram.NoRepair.Value != 1);
            // Example: a non-MSI entry with removal and modification both allowed and no
            // ModifyPath gives true, so one uninstall command stands for both Uninstall and
            // Change.
            program.MergeUninstallChange = !program.IsWindowsInstaller && program.SupportUninstall && program.SupportChange && String.IsNullOrEmpty(program.ModifyString);
            return program;
        }

        /// <summary>
        /// Returns null when the text does not parse, so a bad registry value never stops
        /// enumeration.
        /// </summary>
        private static DateTime? GetDate(string val)
        {
            DateTime? dateTime = null;

            try
            {
                // Only an exact eight-digit year, month, day string parses; any separator or extra
                // character throws FormatException. The result is taken as local time.
                dateTime = DateTime.ParseExact(val, "yyyyMMdd", null, DateTimeStyles.AssumeLocal);
            }
            catch (FormatException fe)
            {
                // Only a format failure is caught and logged; the method then returns the initial
                // null.
                Cfw.Log.Warning("Failed to parse date '{0}'. Reason: {1}", val, fe.Message);
            }

            return dateTime;
        }

        #endregion

        #region Program enumeration

        /// <summary>
        /// Gets the installed programs that are visible in the shell.
        /// </summary>
        public static IEnumerable<InstalledProgram> GetInstalledPrograms()
        {
            // Uses the live shell list and the registry as the two sources.
            return GetInstalledPrograms(new EnumShellPrograms(), new RegistryPrograms());
        }

        /// <summary>
        /// Gets the registry programs that match a program listed by the shell.
        /// </summary>
        /// <param name="shellPrograms">The source of the shell programs.</param>
        /// <param name="regPrograms">The source of the registry programs.</param>
        public static IEnumerable<InstalledProgram> GetInstalledPrograms(IEnumShellPrograms shellPrograms, IEnumRegistryPrograms regPrograms)
        {
            // All three sets ignore case, so names, publishers, versions and Ids that differ only
            // in letter case count as equal.
            HashSet<string> shellProgramFullKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> shellProgramNameKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> returnedProgramKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            Log.Information("Get installed programs...");

            // Because this method is an iterator, the shell is queried only when the caller first
            // moves through the result, not when the method is called.
            foreach (IShellProgram shellProgram in shellPrograms.GetPrograms())
            {
                if (shellProgram.IsNameOnly)
                {
                    shellProgramNameKeys.Add(shellProgram.Name);
                }
                else
                {
                    // Name, publisher and version are joined with newlines so that, for example, a
                    // name ending in text that looks like a publisher cannot collide with a
                    // different split of the same characters.
                    string key = string.Format("{0}\n{1}\n{2}", shellProgram.Name, shellProgram.Publisher, shellProgram.Version);
                    shellProgramFullKeys.Add(key);
                }
            }

            // The registry source yields per-user entries before machine entries, so when an Id
            // repeats, the first entry seen wins.
            foreach (IRegistryProgram regProgram in regPrograms.GetPrograms())
            {
                if (!IsProgramVisible(regProgram)) continue;

                string fullkey = string.Format("{0}\n{1}\n{2}", regProgram.DisplayName, regProgram.Publisher, regProgram.DisplayVersion);
                // An entry passes if the shell listed its exact name, publisher and version
                // together, or listed its name alone. Example: the shell lists name X with version
                // 2 only as a full key; a registry entry for X at version 1 is skipped.
                if (!shellProgramFullKeys.Contains(fullkey) && !shellProgramNameKeys.Contains(regProgram.DisplayName))
                {
                    continue;
                }

                // The same Id can appear in both registry views or in both hives; only the first
                // occurrence is returned.
                if (returnedProgramKeys.Contains(regProgram.Id))
                {
                    continue;
                }

                InstalledProgram prog = Create(regProgram);
                returnedProgramKeys.Add(regProgram.Id);
                Log.Information("Installed program: {0}", prog.Name);
                yield return prog;
            }
        }

        /// <summary>
        /// An entry is hidden when it has no display name, when SystemComponent is 1, or when it
        /// lacks an uninstall string and is not a Windows Installer product.
        /// </summary>
        private static bool IsProgramVisible(IRegistryProgram prog)
        {
            bool visible = true;

            if (string.IsNullOrEmpty(prog.DisplayName))
            {
                visible = false;
            }

            if (visible && prog.SystemComponent.HasValue && prog.SystemComponent.Value == 1)
            {
                visible = false;
            }

            // A Windows Installer product stays visible without an uninstall string because it is
            // removed through msi.dll by Id rather than by a command line.
            if (visible && string.IsNullOrEmpty(prog.UninstallString)
                && (!prog.WindowsInstaller.HasValue || prog.WindowsInstaller.Value != 1))
            {
                visible = false;
            }

            return visible;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the product.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets whether the program is installed by Windows Installer package.
        /// </summary>
        public bool IsWindowsInstaller { get; private set; }

        /// <summary>
        /// Gets the product name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the publisher of the product.
        /// </summary>
        public string Publisher { get; private set; }

        /// <summary>
        /// Gets the installed date of the product.
        /// </summary>
        public DateTime? InstallDate { get; private set; }

        /// <summary>
        /// Gets the size, in KB, of the disk space that is required for the installation.
        /// </summary>
        public int? Size { get; private set; }

        /// <summary>
        /// Gets the version number of the product.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Gets the URL for the help information of the product.
        /// </summary>
        public string HelpLink { get; private set; }

        /// <summary>
        /// Gets the URL for the support information of the product.
        /// </summary>
        public string SupportLink { get; private set; }

        /// <summary>
        /// Gets the URL for the update information of the product.
        /// </summary>
        public string UpdateInfo { get; private set; }

        /// <summary>
        /// Gets the uninstall string for the product.
        /// </summary>
        public string UninstallString { get; private set; }

        /// <summary>
        /// Gets the modify string for the product.
        /// </summary>
        public string ModifyString { get; private set; }

        /// <summary>
        /// Gets the icon path of the product.
        /// </summary>
        public string IconPath { get; private set; }

        /// <summary>
        /// Gets the registry hive from
        /// which the subkey is opened.
        /// </summary>
        public RegistryHive RegHive { get; private set; }

        /// <summary>
        /// Gets the view from which to retrieve the subkey.
        /// </summary>
        public RegistryView RegView { get; private set; }

        /// <summary>
        /// Determines whether the product can be uninstalled.
        /// </summary>
        public bool SupportUninstall { get; private set; }

        /// <summary>
        /// For the content of related registry keys, please refer to
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa372105
        /// </summary>
        public bool SupportChange { get; private set; }

        /// <summary>
        /// For the content of related registry keys, please refer to
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa372105
        /// </summary>
        public bool SupportRepair { get; private set; }

        /// <summary>
        /// Determines this installed program appears=ed as Uninstall and Change in the referenence of
        /// https://learn.microsoft.com/en-us/windows/win32/msi/uninstalling-applications
        /// </summary>
        public bool MergeUninstallChange { get; private set; }

        #endregion

        #region Uninstall/Repair/Change operations

        /// <summary>
        /// Wait until the uninstall completes.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        ///     uninstall not supported.</exception>
        /// <exception cref="Win32Exception">
        ///     corresponding Windows Installer error.</exception>
        public void Uninstall()
        {
            Log.Information("Uninstall program {0} (ID: {1})...", Name, Id);
            // The check comes before any state change, so an unsupported call leaves the running
            // flag untouched.
            if (!SupportUninstall)
            {
                throw new InvalidOperationException("This program does not support uninstall.");
            }

            // Windows Installer products are removed synchronously through msi.dll, using Id as
            // the product code.
            if (IsWindowsInstaller)
            {
                SetProgRunningState(true);
                Log.Information("Calling MsiSetExternalUI...");
                uint retCode = 0;
                try
                {
                    // The delegate is kept in a static field so it stays reachable while msi.dll
                    // holds the callback pointer.
                    m_installUIHandler = InstallUIHandler;

                    // The filter is 1 shifted left by 0x1B, the message type's top byte, so the
                    // handler receives only install-end messages.
                    Native.MsiSetExternalUI(m_installUIHandler,
                            Native.INSTALLLOGMODE_INSTALLEND, IntPtr.Zero);

                    Log.Information("Calling MsiConfigureProduct...");
                    // Requesting the absent state removes the product at the default install
                    // level.
                    retCode = Native.MsiConfigureProduct(Id,
                        Native.INSTALLLEVEL_DEFAULT,
                        Native.INSTALLSTATE_ABSENT);

                    // Success, user cancel and both reboot codes count as completion; any other
                    // code is raised as a Win32Exception carrying that code.
                    if (retCode != Native.ERROR_SUCCESS
                        && retCode != Native.ERROR_INSTALL_USEREXIT
                        && retCode != Native.ERROR_SUCCESS_REBOOT_INITIATED
                        && retCode != Native.ERROR_SUCCESS_REBOOT_REQUIRED)
                    {
                        SetProgRunningState(false);
                        Log.Warning("Failed to uninstall program, error code: {0}", retCode);
                        throw new Win32Exception((int)retCode);
                    }
                    Log.Information("return code: {0}", retCode);
                }
                catch (Exception e)
                {
                    // Any failure, including the Win32Exception thrown just above, is written to
                    // the audit trail before being rethrown unchanged.
                    LogFailureEvent(DzWrappersAuditTrail.OpTypeProgram.Uninstall, this.Name, e.Message);
                    throw;
                }

                // A cancelled operation finishes without error but gets no success audit entry.
                if (retCode != Native.ERROR_INSTALL_USEREXIT)
                {
                    LogSuccessEvent(DzWrappersAuditTrail.OpTypeProgram.Uninstall, this.Name, retCode);                    
                }
                SetProgRunningState(false);
            }
            else
            {
                string commandLine = this.UninstallString;
                // A null string, an empty one or one of only whitespace is rejected before any
                // process starts.
                if (string.IsNullOrEmpty(commandLine) || commandLine.Trim().Length == 0)
                {
                    Log.Warning("Empty UninstallString string: '{0}'", commandLine ?? "<null>");
                    throw new InvalidOperationException("Empty uninstall string");
                }

                Log.Information("Calling '{0}'...", commandLine);
                // This returns once the process has started; completion is signalled later through
                // process_Exited.
                RunCommand(commandLine);
            }
            Log.Information("Uninstall program {0} (ID: {1})...[Done]", Name, Id);
        }

        /// <summary>
        /// Wait until the repair completes.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        ///     repair not supported.</exception>
        /// <exception cref="Win32Exception">
        ///     corresponding Windows Installer error.</exception>
        public void Repair()
        {
            Log.Information("Repair program {0} (ID: {1})...", Name, Id);
            // SupportRepair is false for every non-MSI entry, so the non-MSI branch below is
            // reached only if that flag is somehow true for one.
            if (!SupportRepair)
            {
                throw new InvalidOperationException("This program does not support repair.");
            }

            if (IsWindowsInstaller)
            {
                SetProgRunningState(true);
                Log.Information("Calling MsiReinstallProduct...");

                uint retCode = 0;
                try
                {
                    // The flags reinstall machine and user registry data and shortcuts, and
                    // re-cache the package. Files are replaced when missing or older, and
                    // checksums of existing files are verified.
                    retCode = Native.MsiReinstallProduct(Id,
                        Native.REINSTALLMODE_MACHINEDATA |
                        Native.REINSTALLMODE_USERDATA |
                        Native.REINSTALLMODE_SHORTCUT |
                        Native.REINSTALLMODE_PACKAGE |
                        Native.REINSTALLMODE_FILEOLDERVERSION |
                        Native.REINSTALLMODE_FILEVERIFY);

                    if (retCode != Native.ERROR_SUCCESS
                        && retCode != Native.ERROR_INSTALL_USEREXIT
                        && retCode != Native.ERROR_SUCCESS_REBOOT_INITIATED
                        && retCode != Native.ERROR_SUCCESS_REBOOT_REQUIRED)
                    {
                        SetProgRunningState(false);
                        Log.Warning("Failed to repair program, error code: {0}", retCode);
                        throw new Win32Exception((int)retCode);
                    }
                    Log.Information("return code: {0}", retCode);
                }
                catch (Exception e)
                {
                    LogFailureEvent(DzWrappersAuditTrail.OpTypeProgram.Repair, this.Name, e.Message);
                    throw;
                }

                if (retCode != Native.ERROR_INSTALL_USEREXIT)
                {
                    LogSuccessEvent(DzWrappersAuditTrail.OpTypeProgram.Repair, this.Name, retCode);
                }
                SetProgRunningState(false);
            }
            else
            {
                throw new InvalidOperationException("This program does not support repair for non-MSI installer.");
            }
            Log.Information("Repair program {0} (ID: {1})...[Done]", Name, Id);
        }

        /// <summary>
        /// Wait until the change completes.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        ///     change not supported.</exception>
        /// <exception cref="Win32Exception">
        ///     corresponding Windows Installer error.</exception>
        public void Change(IntPtr wnd)
        {
            Log.Information("Change program {0} (ID: {1})...", Name, Id);
            // Change uses the same return-code rules as Uninstall, but the running flag and UI
            // level are restored in finally on every path.
            if (!SupportChange)
            {
                throw new InvalidOperationException("This program does not support change.");
            }

            if (IsWindowsInstaller)
            {
                SetProgRunningState(true);
                Log.Information("Calling MsiConfigureProduct...");
                uint retCode = 0;
                // Shows the product's full authored UI with wnd as parent; the previous level is
                // kept so it can be restored afterwards.
                var retUILevel = Native.MsiSetInternalUI(Native.INSTALLUILEVEL_FULL, ref wnd);
                try
                {
                    Log.Information("Calling MsiSetExternalUI...");
                    m_installUIHandler = InstallUIHandler;

                    Native.MsiSetExternalUI(m_installUIHandler,
                            Native.INSTALLLOGMODE_INSTALLEND, IntPtr.Zero);

                    retCode = Native.MsiConfigureProduct(Id,
                        Native.INSTALLLEVEL_DEFAULT,
                        Native.INSTALLSTATE_DEFAULT);

                    // As with uninstall and repair, reboot return codes are accepted here as
                    // completion.
                    if (retCode != Native.ERROR_SUCCESS
                        && retCode != Native.ERROR_INSTALL_USEREXIT
                        && retCode != Native.ERROR_SUCCESS_REBOOT_INITIATED
                        && retCode != Native.ERROR_SUCCESS_REBOOT_REQUIRED)
                    {
                        Log.Warning("Failed to change program, error code: {0}", retCode);
                        throw new Win32Exception((int)retCode);
                    }
                    Log.Information("return code: {0}", retCode);
                }
                catch (Exception e)
                {
                    LogFailureEvent(DzWrappersAuditTrail.OpTypeProgram.Change, this.Name, e.Message);
                    throw;
                }
                finally
                {
                    SetProgRunningState(false);
                    // Restores the UI level that was in effect before this call.
                    Native.MsiSetInternalUI(retUILevel, ref wnd);
                }

                if (retCode != Native.ERROR_INSTALL_USEREXIT)
                {
                    LogSuccessEvent(DzWrappersAuditTrail.OpTypeProgram.Change, this.Name, retCode);
                }
            }
            else
            {
                // A non-MSI change runs ModifyPath, which is separate from the uninstall command.
                string commandLine = this.ModifyString;
                if (string.IsNullOrEmpty(commandLine) || commandLine.Trim().Length == 0)
                {
                    Log.Warning("Empty ModifyString string: '{0}'", commandLine ?? "<null>");
                    throw new InvalidOperationException("Empty modify string");
                }

                Log.Information("Calling '{0}'...", commandLine);
                RunCommand(commandLine);
            }
            Log.Information("Change program {0} (ID: {1})...[Done]", Name, Id);
        }

        #endregion

        #region Install event handlers

        /// <summary>
        /// Raised when msi.dll reports install end, or when a started command's process exits.
        /// </summary>
        public event Action<InstalledProgram> InstallEnd = null;

        /// <summary>
        /// Called by msi.dll on its own schedule; the messageType filter keeps other messages from
        /// raising InstallEnd.
        /// </summary>
        public int InstallUIHandler(IntPtr context, uint messageType, string message)
        {
            if (messageType == Native.INSTALLMESSAGE_INSTALLEND)
            {
                InstallEnd?.Invoke(this);
            }

            // Returning 0 leaves the message for Windows Installer to handle.
            return 0;
        }

        /// <summary>
        /// Returns false only when the command line yields no arguments. The first argument becomes
        /// fileName, and the rest of the raw string, from its first space, becomes arguments, so
        /// quoting inside the arguments is kept.
        /// </summary>
        private bool ParseCommandLine(string commandLine, out string fileName, out string arguments)
        {
            bool hasFileName = false;
            fileName = string.Empty;
            arguments = string.Empty;

            int argc;
            // Windows splits the string by its own quoting rules into an array of wide-string
            // pointers, which must be freed as one block.
            IntPtr argv = Native.CommandLineToArgvW(commandLine, out argc);
            if (argv == IntPtr.Zero)
            {
                int err = Marshal.GetLastWin32Error();
                if (err != 0)
                {
                    throw new Win32Exception(err);
                }
            }
            try
            {
                List<string> args = new List<string>(argc);
                for (int i = 0; i < argc; i++)
                {
                    // Each array slot holds one pointer, so slot i is read at offset i times the
                    // pointer size.
                    IntPtr p = Marshal.ReadIntPtr(argv, i * IntPtr.Size);
                    args.Add(Marshal.PtrToStringUni(p));
                }

                if (args.Count > 0)
                {
                    fileName = args[0];
                    if (args.Count > 1)
                    {
                        arguments = commandLine.Substring(fileName.Length);
                        while (arguments.Length > 1 && arguments[0] != ' ')
                        {
                            arguments = arguments.Substring(1);
                        }
                    }
                    hasFileName = true;
                }
            }
            finally
            {
                // The argv block from the shell call is released even if reading the strings
                // throws.
                Marshal.FreeHGlobal(argv);
            }

            return hasFileName;
        }

        private void RunCommand(string commandline)
        {
            string fileName;
            string arguments;

            // A string naming an existing file is run as-is, so an unquoted path with spaces is
            // not split apart.
            if (File.Exists(commandline))
            {
                fileName = commandline;
                arguments = string.Empty;
            }
            else
            {
                bool success = ParseCommandLine(commandline, out fileName, out arguments);
                if (!success)
                {
                    string msg = string.Format("Failed to parse command line '{0}'", commandline);
                    Log.Warning(msg);
                    throw new ApplicationException(msg);
                }
            }

            Log.Verbose("Run command, FileName : {0}", fileName);
            Log.Verbose("Run command, Arguments: {0}", arguments);

            // Specifies whether to use the shell to start the process.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                CreateNoWindow = true,
                UseShellExecute = false
            };

            // Create process object to start our command.
            Process process = new Process();
            // The process runs directly, without the shell, and without a console window.
            process.StartInfo = startInfo;

            // Subscribe to the processes exit to use it for cleanup.
            process.EnableRaisingEvents = true;
            // EnableRaisingEvents must be true for Exited to fire; the handler then clears the
            // running flag and raises InstallEnd.
            process.Exited += new EventHandler(this.process_Exited);

            // Start the process.
            process.Start();
            // The flag is set only after Start succeeds, so a failed start leaves it unchanged.
            SetProgRunningState(true);
        }

        /// <summary>
        /// The Process class raises Exited on a thread pool thread, so InstallEnd handlers run off
        /// the caller's thread.
        /// </summary>
        private void process_Exited(object sender, System.EventArgs e)
        {
            // Do our cleanup and reset counters or things.
            SetProgRunningState(false);

            // Let the event callback method do its thing.
            InstallEnd?.Invoke(this);  // raise the event
        }

        #endregion

        #region Registry key operations

        public bool IsInstalled
        {
            get
            {
                // Checks whether the program's subkey still exists under the uninstall key, in the
                // same hive and view it was read from.
                using (RegistryKey key = RegistryKey.OpenBaseKey(this.RegHive, this.RegView).OpenSubKey(Path.Combine(UninstallRegistryKey, this.Id)))
                {
                    return key != null;
                }
            }
        }

        /// <summary>
        /// Static, so every instance reports to the same subscribers; the empty default handler
        /// keeps the event non-null until every handler is removed.
        /// </summary>
        public static event EventHandler<IsRunningEventArgs> SetCmdRunningFlag = (s, e) => { };

        #endregion

        #region Private methods
        
        private static void SetProgRunningState(bool isCmdRunning)
        {
            // The sender is null because the flag is not tied to any one program.
            SetCmdRunningFlag?.Invoke(null, new IsRunningEventArgs(isCmdRunning));
        }
        #endregion

        private const string UninstallRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Shared by all instances, so a later operation replaces the delegate kept for an earlier
        /// one.
        /// </summary>
        static private Native.InstallUIHandler m_installUIHandler;

        #region DZ Wrapper Audit log events

        /// <summary>
        /// Each program writes its success and failure entries through its own operation logger.
        /// </summary>
        private DzWrappersAuditTrail.ProgramOperation m_auditProgOperation = new DzWrappersAuditTrail.ProgramOperation();

        private void LogSuccessEvent(DzWrappersAuditTrail.OpTypeProgram opType, string programName, 
            	UInt32 retCode)
        {
            m_auditProgOperation.Success(opType, programName);

            // When Windows Installer has started a reboot, the audit trail is unloaded right after
            // the success entry.
            if (retCode == Native.ERROR_SUCCESS_REBOOT_INITIATED)
            {
                DzWrappersAuditTrail.UnLoad();
            }
        }

        private void LogFailureEvent(DzWrappersAuditTrail.OpTypeProgram opType, string programName, string errorMsg)
        {
            m_auditProgOperation.Failure(opType, programName, errorMsg);
        }

        #endregion
    }

    /// <summary>
    /// Carries whether an install operation is starting (true) or has finished (false).
    /// </summary>
    public class IsRunningEventArgs: EventArgs
    {
        public bool CmdIsRunning { get; set; }
        public IsRunningEventArgs(bool isRunning)
        {
            CmdIsRunning = isRunning;
        }
    }
}
