using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia.NativeCode
{
    /// <summary>
    /// Writes a mini dump of this process (dbghelp) for crash analysis.
    /// </summary>
    public static class MiniDumpWriter
    {
        /// <summary>
        /// Called from an unhandled-exception handler: writes NAME_yyyyMMdd_HHmmss.dmp to the temp
        /// folder, with the crashing thread's exception pointers. Failures are only logged.
        /// </summary>
        public static void WriteMiniDumpAtCrash(string name)
        {
            try
            {
                string path = Path.Combine(Path.GetTempPath(), SafeFormat.Format("{0}_{1:yyyyMMdd_HHmmss}.dmp", name, DateTime.Now));
                using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
                using (Process process = Process.GetCurrentProcess())
                {
                    MINIDUMP_EXCEPTION_INFORMATION info = new MINIDUMP_EXCEPTION_INFORMATION();
                    info.ThreadId = GetCurrentThreadId();
                    info.ExceptionPointers = Marshal.GetExceptionPointers();
                    info.ClientPointers = false;
                    if (!MiniDumpWriteDump(process.Handle, (uint)process.Id, file.SafeFileHandle.DangerousGetHandle(),
                                           MiniDumpNormal, ref info, IntPtr.Zero, IntPtr.Zero))
                    {
                        Log.Error("Unable to write the mini dump {0}: error {1}", path, Marshal.GetLastWin32Error());
                        return;
                    }
                }
                Log.Error("Mini dump written to {0}", path);
            }
            catch (Exception e)
            {
                Log.Error("Unable to write a mini dump: {0}", e);
            }
        }

        private const int MiniDumpNormal = 0;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MINIDUMP_EXCEPTION_INFORMATION
        {
            public uint ThreadId;
            public IntPtr ExceptionPointers;
            [MarshalAs(UnmanagedType.Bool)]
            public bool ClientPointers;
        }

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr process, uint processId, IntPtr file, int dumpType,
            ref MINIDUMP_EXCEPTION_INFORMATION exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);
    }
}
