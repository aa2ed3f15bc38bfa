using System;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Terminal services (WTS) did not answer yet, e.g. early at boot.
    /// </summary>
    [Serializable]
    public class TerminalServicesNotAvailable : Exception
    {
        public TerminalServicesNotAvailable(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Session kind bits, in the LogonType the agent keeps for a terminal session.
    /// </summary>
    internal static class SessionFlags
    {
        public const LogonType SF_RDP = LogonType.RemoteInteractive;
    }

    /// <summary>
    /// Values of AgentSettings.MfaSource
    /// </summary>
    internal static class MfaSourceType
    {
        /// <summary>The built-in source: password then the cloud MFA challenge.</summary>
        public const int PasswordValidation = (int)MfaSourceId.Zalmevik;
    }

    /// <summary>
    /// Category ids of the audit event definition file.
    /// </summary>
    internal static class AuditEventDefinitionCategoryIDEnum
    {
        public const ushort AUDIT_CATEGORY_ZALMEVIK_SUITE = 1;
    }
}

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Unit constants of the agent
    /// </summary>
    internal static class Constants
    {
        public const int MSEC_PER_SEC = 1000;
    }
}
