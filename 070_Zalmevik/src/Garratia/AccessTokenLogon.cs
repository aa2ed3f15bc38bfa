using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// TOKEN_ELEVATION_TYPE: a UAC split token is Limited (filtered) or Full; Default has no linked token
    /// </summary>
    public enum TokenElevationType
    {
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull = 2,
        TokenElevationTypeLimited = 3,
        Default = TokenElevationTypeDefault,
        Full = TokenElevationTypeFull,
        Limited = TokenElevationTypeLimited
    }

    /// <summary>
    /// The token's identity, logon session, logon SID and UAC elevation (with its linked token)
    /// </summary>
    public partial class AccessToken
    {
        private const int TokenStatistics = 10;
        private const int TokenElevationTypeClass = 18;
        private const int TokenLinkedToken = 19;

        public WindowsIdentity WindowsIdentity
        {
            get { return m_identity; }
        }

        /// <summary>
        /// The logon SID (S-1-5-5-x-y) among the token's groups; null when it has none
        /// </summary>
        public SerializableSid LogonSid
        {
            get
            {
                if (GroupSids == null)
                    return null;
                var logon = GroupSids.FirstOrDefault(g => (g.Attributes & GroupAttributes.SE_GROUP_LOGON_ID) == GroupAttributes.SE_GROUP_LOGON_ID);
                return logon == null ? null : logon.Sid;
            }
        }

        /// <summary>
        /// The logon session (TOKEN_STATISTICS.AuthenticationId)
        /// </summary>
        public Luid LogonId
        {
            get { return ReadLogonId(m_identity.Token); }
        }

        public TokenElevationType TokenElevationType
        {
            get
            {
                byte[] value = ReadInformation(m_identity.Token, TokenElevationTypeClass);
                return value == null ? TokenElevationType.TokenElevationTypeDefault : (TokenElevationType)BitConverter.ToInt32(value, 0);
            }
        }

        /// <summary>
        /// The logon session of the linked token of a UAC split token
        /// </summary>
        public Luid LinkedTokenLogonId
        {
            get
            {
                IntPtr linked = GetLinkedToken(m_identity.Token);
                try
                {
                    return ReadLogonId(linked);
                }
                finally
                {
                    CloseHandle(linked);
                }
            }
        }

        /// <summary>
        /// The linked token of a UAC split token; the caller closes the handle
        /// </summary>
        public static IntPtr GetLinkedToken(IntPtr token)
        {
            byte[] value = ReadInformation(token, TokenLinkedToken);
            if (value == null)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return IntPtr.Size == 8 ? (IntPtr)BitConverter.ToInt64(value, 0) : (IntPtr)BitConverter.ToInt32(value, 0);
        }

        /// <summary>
        /// One fact a line, for the trace
        /// </summary>
        public string ToFormattedString()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(SafeFormat.Format("User: {0} ({1})", SamName, PrimarySid));
            text.AppendLine(SafeFormat.Format("Session: {0}", SessionId));
            text.AppendLine(SafeFormat.Format("Logon id: {0}", LogonId));
            text.AppendLine(SafeFormat.Format("Elevation: {0}", TokenElevationType));
            text.AppendLine(SafeFormat.Format("Owner: {0}", Owner));
            text.AppendLine(SafeFormat.Format("Primary group: {0}", PrimaryGroup));
            text.Append(SafeFormat.Format("Groups: {0}", FormatGroupSids(GroupSids)));
            return text.ToString();
        }

        private static Luid ReadLogonId(IntPtr token)
        {
            byte[] statistics = ReadInformation(token, TokenStatistics);
            if (statistics == null)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            // TOKEN_STATISTICS: TokenId (LUID), AuthenticationId (LUID), ...
            return new Luid(BitConverter.ToUInt32(statistics, 8), BitConverter.ToInt32(statistics, 12));
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
