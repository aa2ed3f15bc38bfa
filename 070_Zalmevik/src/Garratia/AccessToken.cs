using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// The facts of a Windows access token: user, groups with their attributes, owner, primary
    /// group, default DACL and session (GetTokenInformation).
    /// </summary>
    public partial class AccessToken : IDisposable
    {
        private const int TokenGroups = 2;
        private const int TokenOwner = 4;
        private const int TokenPrimaryGroup = 5;
        private const int TokenDefaultDacl = 6;
        private const int TokenSessionId = 12;

        private readonly WindowsIdentity m_identity;

        public AccessToken(WindowsIdentity identity)
        {
            m_identity = identity;
            PrimarySid = identity.User == null ? null : new SerializableSid(identity.User);
            if (identity.Name != null && identity.Name.Contains("\\"))
                SamName = new SamName(identity.Name);
            IntPtr token = identity.Token;
            GroupSids = ReadGroups(token);
            Owner = ReadSid(token, TokenOwner);
            PrimaryGroup = ReadSid(token, TokenPrimaryGroup);
            DefaultDacl = ReadDefaultDacl(token);
            byte[] session = ReadInformation(token, TokenSessionId);
            SessionId = session == null ? Utilities.InvalidSessionId : BitConverter.ToInt32(session, 0);
        }

        public SerializableSid PrimarySid { get; private set; }
        public List<SidAndAttributes> GroupSids { get; private set; }
        public SamName SamName { get; private set; }
        public int SessionId { get; private set; }
        public SerializableSid Owner { get; private set; }
        public SerializableSid PrimaryGroup { get; private set; }
        public byte[] DefaultDacl { get; private set; }

        /// <summary>
        /// "sid(0xattributes); ..." of every group
        /// </summary>
        public static string FormatGroupSids(List<SidAndAttributes> groupSids)
        {
            if (groupSids == null)
                return "<none>";
            return string.Join("; ", groupSids.Select(g => SafeFormat.Format("{0}(0x{1:x})", g.Sid, (uint)g.Attributes)));
        }

        public void Dispose()
        {
        }

        private static byte[] ReadInformation(IntPtr token, int informationClass)
        {
            int length;
            IntPtr buffer = Allocate(token, informationClass, out length);
            if (buffer == IntPtr.Zero)
                return null;
            try
            {
                var bytes = new byte[length];
                Marshal.Copy(buffer, bytes, 0, length);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// TOKEN_OWNER and TOKEN_PRIMARY_GROUP hold one pointer to a SID
        /// </summary>
        private static SerializableSid ReadSid(IntPtr token, int informationClass)
        {
            int length;
            IntPtr buffer = Allocate(token, informationClass, out length);
            if (buffer == IntPtr.Zero)
                return null;
            try
            {
                return new SerializableSid(new SecurityIdentifier(Marshal.ReadIntPtr(buffer)));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private List<SidAndAttributes> ReadGroups(IntPtr token)
        {
            int length;
            IntPtr buffer = Allocate(token, TokenGroups, out length);
            if (buffer == IntPtr.Zero)
                return null;
            try
            {
                int count = Marshal.ReadInt32(buffer);
                int entrySize = IntPtr.Size * 2;
                IntPtr first = buffer + IntPtr.Size;
                var groups = new List<SidAndAttributes>(count);
                for (int i = 0; i < count; i++)
                {
                    IntPtr entry = first + i * entrySize;
                    var sid = new SecurityIdentifier(Marshal.ReadIntPtr(entry));
                    uint attributes = (uint)Marshal.ReadInt32(entry + IntPtr.Size);
                    groups.Add(new SidAndAttributes(new SerializableSid(sid), (GroupAttributes)attributes));
                }
                return groups;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private static byte[] ReadDefaultDacl(IntPtr token)
        {
            int length;
            IntPtr buffer = Allocate(token, TokenDefaultDacl, out length);
            if (buffer == IntPtr.Zero)
                return null;
            try
            {
                IntPtr acl = Marshal.ReadIntPtr(buffer);
                if (acl == IntPtr.Zero)
                    return null;
                // ACL header: revision, sbz1, AclSize (ushort)
                int aclSize = (ushort)Marshal.ReadInt16(acl, 2);
                var bytes = new byte[aclSize];
                Marshal.Copy(acl, bytes, 0, aclSize);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private static IntPtr Allocate(IntPtr token, int informationClass, out int length)
        {
            GetTokenInformation(token, informationClass, IntPtr.Zero, 0, out length);
            if (length <= 0)
                return IntPtr.Zero;
            IntPtr buffer = Marshal.AllocHGlobal(length);
            if (!GetTokenInformation(token, informationClass, buffer, length, out length))
            {
                Marshal.FreeHGlobal(buffer);
                return IntPtr.Zero;
            }
            return buffer;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);
    }
}
