/*
 * Extension methods on JumpSessionDescription that read remote-app settings from its
 * ProtocolOptions under the fixed key names held in the constants. A description counts as a
 * desktop-app jump when a RemoteAppProgram string is present; the other two methods return the
 * program and its argument.
 */
using System;

using Zalmevik.Server.Interface;

namespace Zalmevik.Server.Common.DesktopApp
{
    public static class DesktopAppHelper
    {
        public const string PROTOCOLOPT_NativeRdpUser = "NativeRdpUser";
        public const string PROTOCOLOPT_NativeRdpDisplayName = "NativeRdpDisplayName";
        public const string PROTOCOLOPT_NativeRdpUserSid = "NativeRdpUserSid";
        public const string PROTOCOLOPT_RemoteAppProgram = "RemoteAppProgram";
        public const string PROTOCOLOPT_RemoteAppProgramArgumentCensored = "RemoteAppProgramArgumentCensored";
        public const string PROTOCOLOPT_RemoteAppProgramArgument = "RemoteAppProgramArgument";

        /// <summary>
        /// Throws ArgumentNullException for a null description, and returns false when
        /// ProtocolOptions is null or the RemoteAppProgram lookup gives null.
        /// </summary>
        public static bool IsDesktopAppJumpDescription(this JumpSessionDescription jumpDesc)
        {
            if (null == jumpDesc)
            {
                throw new ArgumentNullException(nameof(jumpDesc));
            }

            return ((jumpDesc.ProtocolOptions != null)
                    && (jumpDesc.ProtocolOptions.Get<string>(PROTOCOLOPT_RemoteAppProgram) != null));
        }

        public static string GetProgramName(this JumpSessionDescription jumpDesc)
        {
            if (null == jumpDesc)
            {
                throw new ArgumentNullException(nameof(jumpDesc));
            }

            // The null-conditional operator returns null when ProtocolOptions is null instead of
            // throwing.
            return jumpDesc.ProtocolOptions?.Get<string>(PROTOCOLOPT_RemoteAppProgram, null);
        }

        public static string GetProgramNameArgument(this JumpSessionDescription jumpDesc)
        {
            if (null == jumpDesc)
            {
                throw new ArgumentNullException(nameof(jumpDesc));
            }

            // Reads RemoteAppProgramArgument, not the censored variant.
            return jumpDesc.ProtocolOptions?.Get<string>(PROTOCOLOPT_RemoteAppProgramArgument, null);
        }
    }
}
