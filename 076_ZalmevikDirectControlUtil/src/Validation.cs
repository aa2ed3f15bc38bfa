using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// Input and environment checks.
    /// </summary>
    public static class Validation
    {
        private static readonly Regex EMAIL = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool IsValidEmail(string email)
        {
            return !String.IsNullOrEmpty(email) && EMAIL.IsMatch(email);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWow64Process(IntPtr hProcess, [MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// True on 64-bit Windows: a 64-bit process, or a 32-bit process under WOW64.
        /// </summary>
        public static bool Is64BitWindowsOS()
        {
            if (IntPtr.Size == 8)
            {
                return true;
            }
            bool wow64;
            try
            {
                return IsWow64Process(GetCurrentProcess(), out wow64) && wow64;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
