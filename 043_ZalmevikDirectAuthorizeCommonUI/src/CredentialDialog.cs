using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Common.UI
{
    /// <summary>
    /// The Windows credential prompt (credui.dll): asks for a user name and password, and gives them
    /// back as typed, split into user and domain, or as an AuthenticationPackage for the agent.
    /// </summary>
    public class CredentialDialog
    {
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The Vista-style prompt (CredUIPromptForWindowsCredentials) instead of the classic one
        /// </summary>
        public bool UseVistaDialog { get; set; }
        public string TargetName { get; set; }
        /// <summary>
        /// The user name given stays fixed; only the password is asked for
        /// </summary>
        public bool KeepUserName { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// The error the last attempt failed with, shown in the prompt
        /// </summary>
        public int LastErrorCode { get; set; }
        public string Password { get; private set; }
        public string UserNameOnly { get; private set; }
        public string Domain { get; private set; }

        /// <summary>
        /// The entered credentials as the package the agent's elevation requests carry
        /// </summary>
        public AuthenticationPackage Package
        {
            get
            {
                return new AuthenticationPackage
                {
                    Type = AuthenticationPackage.LogonType.InteractiveLogon,
                    Username = UserNameOnly ?? string.Empty,
                    Domain = Domain ?? string.Empty,
                    Password = Password == null ? null : Encoding.Unicode.GetBytes(Password)
                };
            }
        }

        public DialogResult ShowDialog(IntPtr owner)
        {
            var info = new CREDUI_INFO
            {
                cbSize = Marshal.SizeOf(typeof(CREDUI_INFO)),
                hwndParent = owner,
                pszCaptionText = Title,
                pszMessageText = Description
            };
            int error = UseVistaDialog ? PromptVista(ref info) : PromptClassic(ref info);
            if (error == ERROR_CANCELLED)
                return DialogResult.Cancel;
            if (error != 0)
                throw new System.ComponentModel.Win32Exception(error);

            var user = new StringBuilder(CREDUI_MAX_USERNAME_LENGTH);
            var domain = new StringBuilder(CREDUI_MAX_USERNAME_LENGTH);
            if (CredUIParseUserName(UserName, user, user.Capacity, domain, domain.Capacity) == 0)
            {
                UserNameOnly = user.ToString();
                Domain = domain.ToString();
            }
            else
            {
                UserNameOnly = UserName;
                Domain = string.Empty;
            }
            return DialogResult.OK;
        }

        private int PromptClassic(ref CREDUI_INFO info)
        {
            var user = new StringBuilder(UserName ?? string.Empty, CREDUI_MAX_USERNAME_LENGTH);
            var password = new StringBuilder(CREDUI_MAX_PASSWORD_LENGTH);
            bool save = false;
            int flags = CREDUI_FLAGS_DO_NOT_PERSIST | CREDUI_FLAGS_GENERIC_CREDENTIALS | (KeepUserName ? CREDUI_FLAGS_KEEP_USERNAME : 0);
            int error = CredUIPromptForCredentials(ref info, TargetName ?? string.Empty, IntPtr.Zero, LastErrorCode,
                user, user.Capacity, password, password.Capacity, ref save, flags);
            if (error == 0)
            {
                UserName = user.ToString();
                Password = password.ToString();
            }
            return error;
        }

        private int PromptVista(ref CREDUI_INFO info)
        {
            IntPtr inBuffer = IntPtr.Zero;
            int inSize = 0;
            if (!string.IsNullOrEmpty(UserName))
            {
                CredPackAuthenticationBuffer(0, UserName, string.Empty, inBuffer, ref inSize);
                inBuffer = Marshal.AllocCoTaskMem(inSize);
                if (!CredPackAuthenticationBuffer(0, UserName, string.Empty, inBuffer, ref inSize))
                    return Marshal.GetLastWin32Error();
            }
            try
            {
                uint package = 0;
                IntPtr outBuffer;
                uint outSize;
                bool save = false;
                int error = CredUIPromptForWindowsCredentials(ref info, LastErrorCode, ref package, inBuffer, inSize,
                    out outBuffer, out outSize, ref save, CREDUIWIN_GENERIC | (inBuffer != IntPtr.Zero ? CREDUIWIN_IN_CRED_ONLY : 0));
                if (error != 0)
                    return error;
                try
                {
                    var user = new StringBuilder(CREDUI_MAX_USERNAME_LENGTH);
                    var domain = new StringBuilder(CREDUI_MAX_USERNAME_LENGTH);
                    var password = new StringBuilder(CREDUI_MAX_PASSWORD_LENGTH);
                    int userSize = user.Capacity, domainSize = domain.Capacity, passwordSize = password.Capacity;
                    if (!CredUnPackAuthenticationBuffer(0, outBuffer, outSize, user, ref userSize, domain, ref domainSize, password, ref passwordSize))
                        return Marshal.GetLastWin32Error();
                    UserName = domain.Length > 0 ? domain + "\\" + user : user.ToString();
                    Password = password.ToString();
                    return 0;
                }
                finally
                {
                    CoTaskMemFreeZeroed(outBuffer, (int)outSize);
                }
            }
            finally
            {
                if (inBuffer != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(inBuffer);
            }
        }

        private static void CoTaskMemFreeZeroed(IntPtr buffer, int size)
        {
            if (buffer == IntPtr.Zero)
                return;
            Marshal.Copy(new byte[size], 0, buffer, size);
            Marshal.FreeCoTaskMem(buffer);
        }

        private const int ERROR_CANCELLED = 1223;
        private const int CREDUI_MAX_USERNAME_LENGTH = 513;
        private const int CREDUI_MAX_PASSWORD_LENGTH = 256;
        private const int CREDUI_FLAGS_DO_NOT_PERSIST = 0x2;
        private const int CREDUI_FLAGS_GENERIC_CREDENTIALS = 0x40000;
        private const int CREDUI_FLAGS_KEEP_USERNAME = 0x100000;
        private const int CREDUIWIN_GENERIC = 0x1;
        private const int CREDUIWIN_IN_CRED_ONLY = 0x20;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDUI_INFO
        {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern int CredUIPromptForCredentials(ref CREDUI_INFO info, string targetName, IntPtr reserved, int authError,
            StringBuilder userName, int maxUserName, StringBuilder password, int maxPassword, ref bool save, int flags);

        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern int CredUIPromptForWindowsCredentials(ref CREDUI_INFO info, int authError, ref uint authPackage,
            IntPtr inAuthBuffer, int inAuthBufferSize, out IntPtr outAuthBuffer, out uint outAuthBufferSize, ref bool save, int flags);

        [DllImport("credui.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredPackAuthenticationBuffer(int flags, string userName, string password, IntPtr packedCredentials, ref int packedCredentialsSize);

        [DllImport("credui.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredUnPackAuthenticationBuffer(int flags, IntPtr authBuffer, uint authBufferSize, StringBuilder userName,
            ref int maxUserName, StringBuilder domainName, ref int maxDomainName, StringBuilder password, ref int maxPassword);

        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern int CredUIParseUserName(string userName, StringBuilder user, int userMaxChars, StringBuilder domain, int domainMaxChars);
    }
}
