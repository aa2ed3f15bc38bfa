using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace Zalmevik.Garratia
{
    public static partial class ProcessCreator2
    {
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const uint CREATE_SUSPENDED = 0x00000004;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const int STARTF_USESTDHANDLES = 0x00000100;

        /// <summary>
        /// Logs the user on with the extra groups in its token; the caller closes the token
        /// </summary>
        public static IntPtr LsaLogon(string domain, string username, string password, List<SidAndAttributes> groups, SecurityLogonType logonType)
        {
            var sids = new List<IntPtr>();
            IntPtr tokenGroups = IntPtr.Zero;
            try
            {
                int count = groups == null ? 0 : groups.Count;
                int entrySize = IntPtr.Size * 2;
                // TOKEN_GROUPS: a DWORD count (padded to pointer size) then SID_AND_ATTRIBUTES entries
                tokenGroups = Marshal.AllocHGlobal(IntPtr.Size + entrySize * Math.Max(count, 1));
                Marshal.WriteInt32(tokenGroups, count);
                for (int i = 0; i < count; i++)
                {
                    byte[] sidBytes = new byte[groups[i].Sid.Value.BinaryLength];
                    groups[i].Sid.Value.GetBinaryForm(sidBytes, 0);
                    IntPtr sid = Marshal.AllocHGlobal(sidBytes.Length);
                    Marshal.Copy(sidBytes, 0, sid, sidBytes.Length);
                    sids.Add(sid);
                    IntPtr entry = tokenGroups + IntPtr.Size + i * entrySize;
                    Marshal.WriteIntPtr(entry, sid);
                    Marshal.WriteInt32(entry + IntPtr.Size, (int)groups[i].Attributes);
                }

                IntPtr token;
                if (!LogonUserExExW(username, domain, password, (int)logonType, LOGON32_PROVIDER_DEFAULT,
                                    count > 0 ? tokenGroups : IntPtr.Zero, out token, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                return token;
            }
            finally
            {
                foreach (IntPtr sid in sids) Marshal.FreeHGlobal(sid);
                if (tokenGroups != IntPtr.Zero) Marshal.FreeHGlobal(tokenGroups);
            }
        }

        /// <summary>
        /// Starts the program with the token on the desktop; returns the process id. The process handle
        /// goes to the caller. While isConnected holds, a given unload-profile handle is set when the
        /// process ends.
        /// </summary>
        public static int StartWithToken(IntPtr token, string application, string arguments, string desktop, string startIn,
                                         string title, int parentProcessId, bool suspended, bool inheritHandles,
                                         IntPtr stdInput, IntPtr stdOutput, IntPtr stdError, Func<bool> isConnected,
                                         EventWaitHandle processEndedHandle, out int processId, out IntPtr hProcess)
        {
            STARTUPINFO startupInfo = new STARTUPINFO();
            startupInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));
            startupInfo.lpDesktop = @"winsta0\" + (string.IsNullOrEmpty(desktop) ? "default" : desktop);
            startupInfo.lpTitle = title;
            if (stdInput != IntPtr.Zero || stdOutput != IntPtr.Zero || stdError != IntPtr.Zero)
            {
                startupInfo.dwFlags = STARTF_USESTDHANDLES;
                startupInfo.hStdInput = stdInput;
                startupInfo.hStdOutput = stdOutput;
                startupInfo.hStdError = stdError;
            }

            string commandLine = "\"" + application + "\"" + (string.IsNullOrEmpty(arguments) ? string.Empty : " " + arguments);
            uint flags = CREATE_UNICODE_ENVIRONMENT | (suspended ? CREATE_SUSPENDED : 0);
            PROCESS_INFORMATION processInfo;
            if (!CreateProcessAsUser(token, null, commandLine, IntPtr.Zero, IntPtr.Zero, inheritHandles,
                                     flags, IntPtr.Zero, startIn, ref startupInfo, out processInfo))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            CloseHandle(processInfo.hThread);
            processId = processInfo.dwProcessId;
            hProcess = processInfo.hProcess;
            Log.Verbose("Started '{0}' on desktop {1} (pid {2}, parent {3})", commandLine, startupInfo.lpDesktop, processId, parentProcessId);

            if (processEndedHandle != null)
            {
                int pid = processId;
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        using (var process = System.Diagnostics.Process.GetProcessById(pid))
                            process.WaitForExit();
                    }
                    catch (ArgumentException)
                    {
                    }
                    if (isConnected == null || isConnected())
                        processEndedHandle.Set();
                });
            }
            return processId;
        }

        /// <summary>
        /// The command registered for the verb (null: the default verb) of the file extension, or null
        /// </summary>
        public static string GetAssociationFromVerb(string extension, string verb)
        {
            using (RegistryKey extKey = Registry.ClassesRoot.OpenSubKey(extension))
            {
                string progId = extKey == null ? null : extKey.GetValue(null) as string;
                using (RegistryKey classKey = string.IsNullOrEmpty(progId) ? null : Registry.ClassesRoot.OpenSubKey(progId))
                using (RegistryKey shellKey = (classKey ?? extKey) == null ? null : (classKey ?? extKey).OpenSubKey("shell"))
                {
                    if (shellKey == null)
                        return null;
                    string verbName = verb ?? (shellKey.GetValue(null) as string) ?? "open";
                    using (RegistryKey commandKey = shellKey.OpenSubKey(verbName + @"\command"))
                    {
                        return commandKey == null ? null : commandKey.GetValue(null) as string;
                    }
                }
            }
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUserExExW(string username, string domain, string password, int logonType, int logonProvider,
            IntPtr tokenGroups, out IntPtr token, IntPtr logonSid, IntPtr profileBuffer, IntPtr profileLength, IntPtr quotaLimits);
    }
}
