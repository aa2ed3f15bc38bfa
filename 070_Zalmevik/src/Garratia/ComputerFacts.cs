using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Local accounts of this computer
    /// </summary>
    public static partial class Account
    {
        /// <summary>
        /// SID of the computer's own account domain (the prefix of its local accounts' SIDs)
        /// </summary>
        public static SecurityIdentifier GetComputerSid()
        {
            var administrator = (SecurityIdentifier)new NTAccount(Environment.MachineName, "Administrator").Translate(typeof(SecurityIdentifier));
            return administrator.AccountDomainSid;
        }

        /// <summary>
        /// A local account of this computer (its SID is in the computer's account domain) or a
        /// built-in well-known local SID
        /// </summary>
        public static bool IsSidLocalAccount(SecurityIdentifier sid)
        {
            if (sid == null)
                return false;
            if (sid.AccountDomainSid == null)
                return sid.IsWellKnown(WellKnownSidType.LocalSystemSid) || sid.Value.StartsWith("S-1-5-32-", StringComparison.Ordinal);
            return sid.AccountDomainSid.Equals(GetComputerSid());
        }
    }

    /// <summary>
    /// Edition of the running Windows
    /// </summary>
    public static class OSProductInfo
    {
        private const byte VER_NT_WORKSTATION = 1;

        /// <summary>
        /// True on a client edition, false on a server, null when it cannot be told
        /// </summary>
        public static bool? IsWorkstation()
        {
            var info = new OSVERSIONINFOEX { dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX)) };
            try
            {
                if (!GetVersionEx(ref info))
                    return null;
            }
            catch (Exception)
            {
                return null;
            }
            return info.wProductType == VER_NT_WORKSTATION;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX info);
    }

    /// <summary>
    /// File facts beyond FileInfo
    /// </summary>
    public partial class ExtendedFileInfo
    {
        public static IdentityReference GetFileOwner(string path)
        {
            return File.GetAccessControl(path, AccessControlSections.Owner).GetOwner(typeof(SecurityIdentifier));
        }
    }

    /// <summary>
    /// The connection to a service or directory was lost; worth trying again later
    /// </summary>
    [Serializable]
    public class DisconnectedException : ZalmevikException
    {
        public DisconnectedException(string message) : base(message)
        {
        }

        public DisconnectedException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// A SecureString copied into unmanaged memory (as BSTR) for an API that takes plain text; the
    /// copy is zeroed and freed on Dispose
    /// </summary>
    public sealed class SecureStringMarshalBuffer : IDisposable
    {
        private IntPtr m_buffer;
        private readonly bool m_unicode;

        public SecureStringMarshalBuffer(System.Security.SecureString secureString, bool unicode)
        {
            m_unicode = unicode;
            m_buffer = secureString == null ? IntPtr.Zero
                : unicode ? Marshal.SecureStringToGlobalAllocUnicode(secureString) : Marshal.SecureStringToGlobalAllocAnsi(secureString);
        }

        public IntPtr Address { get { return m_buffer; } }

        public void Dispose()
        {
            if (m_buffer == IntPtr.Zero)
                return;
            if (m_unicode)
                Marshal.ZeroFreeGlobalAllocUnicode(m_buffer);
            else
                Marshal.ZeroFreeGlobalAllocAnsi(m_buffer);
            m_buffer = IntPtr.Zero;
        }
    }
}
