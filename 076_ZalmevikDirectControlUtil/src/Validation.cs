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

        /// <summary>
        /// Whether the text is a DNS name: dot-separated labels of letters, digits and hyphens,
        /// each 1 to 63 characters, not starting or ending with a hyphen, 253 characters at most.
        /// </summary>
        public static bool IsValidDnsName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > 253)
            {
                return false;
            }
            return Regex.IsMatch(name.TrimEnd('.'),
                @"^(?!-)[A-Za-z0-9-]{1,63}(?<!-)(\.(?!-)[A-Za-z0-9-]{1,63}(?<!-))*$");
        }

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

        private static readonly Regex WPA2_HEX_KEY = new Regex("^[0-9A-Fa-f]{64}$");

        /// <summary>
        /// A WPA/WPA2 pre-shared key: a passphrase of 8 to 63 printable ASCII characters, or a
        /// 64-digit hex key (085's Wi-Fi pages).
        /// </summary>
        public static bool VerifyWPA2Password(string password)
        {
            if (String.IsNullOrEmpty(password))
            {
                return false;
            }
            if (WPA2_HEX_KEY.IsMatch(password))
            {
                return true;
            }
            if (password.Length < 8 || password.Length > 63)
            {
                return false;
            }
            foreach (char c in password)
            {
                if (c < 0x20 || c > 0x7E)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
