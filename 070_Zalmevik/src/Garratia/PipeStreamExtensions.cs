using System.ComponentModel;
using System.IO.Pipes;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Facts about the client of a named pipe
    /// </summary>
    public static class PipeStreamExtensions
    {
        /// <summary>
        /// The process id of the connected client (GetNamedPipeClientProcessId)
        /// </summary>
        public static int GetClientProcessId(this NamedPipeServerStream stream)
        {
            uint processId;
            if (!GetNamedPipeClientProcessId(stream.SafePipeHandle.DangerousGetHandle(), out processId))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return (int)processId;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeClientProcessId(System.IntPtr pipe, out uint clientProcessId);
    }
}
