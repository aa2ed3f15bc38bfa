using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Acting as another Windows account (LogonUser) until disposed.
    /// </summary>
    internal class Impersonation : IDisposable
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        private IntPtr m_token;
        private WindowsImpersonationContext m_context;

        /// <summary>
        /// Logs the account on ("domain\user", "user@domain" or "user") and impersonates it. A
        /// remote account's credentials are only used for the network (new credentials logon).
        /// </summary>
        public static Impersonation Create(string username, string password, bool remote, bool loadProfile)
        {
            string domain = null;
            string user = username;
            int slash = username.IndexOf('\\');
            if (slash >= 0)
            {
                domain = username.Substring(0, slash);
                user = username.Substring(slash + 1);
            }
            IntPtr token;
            bool done = remote
                ? LogonUser(user, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out token)
                : LogonUser(user, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token);
            if (!done)
            {
                throw new ImpersonateException(new Win32Exception(Marshal.GetLastWin32Error()).Message);
            }
            Impersonation impersonation = new Impersonation();
            impersonation.m_token = token;
            impersonation.m_context = WindowsIdentity.Impersonate(token);
            return impersonation;
        }

        public void Dispose()
        {
            if (m_context != null)
            {
                m_context.Undo();
                m_context = null;
            }
            if (m_token != IntPtr.Zero)
            {
                CloseHandle(m_token);
                m_token = IntPtr.Zero;
            }
        }
    }
}
