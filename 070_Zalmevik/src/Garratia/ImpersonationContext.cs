using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Runs the calling thread as another account until disposed: the account signs on with its
    /// password (a new-credentials logon, so the local identity stays and network access such as
    /// LDAP binds uses the given account). A wrong password throws Win32Exception with the logon
    /// error (1326).
    /// </summary>
    public sealed class ImpersonationContext : IDisposable
    {
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        private IntPtr m_token = IntPtr.Zero;
        private WindowsImpersonationContext m_context;

        public ImpersonationContext(string username, string password, string domain)
        {
            if (!NativeMethods.LogonUser(username, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out m_token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                m_context = WindowsIdentity.Impersonate(m_token);
            }
            catch
            {
                NativeMethods.CloseHandle(m_token);
                m_token = IntPtr.Zero;
                throw;
            }
        }

        public void Dispose()
        {
            if (m_context != null)
            {
                m_context.Undo();
                m_context.Dispose();
                m_context = null;
            }
            if (m_token != IntPtr.Zero)
            {
                NativeMethods.CloseHandle(m_token);
                m_token = IntPtr.Zero;
            }
        }

        private static class NativeMethods
        {
            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool CloseHandle(IntPtr hObject);
        }
    }
}
