using System;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Offline MFA mode of logins and of dzdo, stored in the registry by name
    /// </summary>
    public enum OfflineMfaState
    {
        Disabled,
        Enabled,
        Optional,
        MfaNotAllowed
    }

    /// <summary>
    /// Why a user elevates with a role that requires justification; sent to the agent with the
    /// JustifyPrivilege request and written to the audit trail.
    /// </summary>
    public class Justification : Serializable
    {
        public enum ReasonType
        {
            None,
            Maintenance,
            Troubleshooting,
            Emergency,
            Other,
            AutomaticPrivilegedDesktop
        }

        public Justification()
        {
        }

        public Justification(string ticket, ReasonType reason, string comment)
        {
            Ticket = ticket;
            Reason = reason;
            Comment = comment;
        }

        public Justification(ReasonType reason, string comment) : this(null, reason, comment)
        {
        }

        public string Ticket { get; set; }
        public ReasonType Reason { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Text of a reason as the audit trail shows it
        /// </summary>
        public static string GetReasonDisString(ReasonType reason)
        {
            switch (reason)
            {
                case ReasonType.Maintenance:
                    return "Maintenance";
                case ReasonType.Troubleshooting:
                    return "Troubleshooting";
                case ReasonType.Emergency:
                    return "Emergency";
                case ReasonType.Other:
                    return "Other";
                case ReasonType.AutomaticPrivilegedDesktop:
                    return "Automatic privileged desktop";
                default:
                    return "None";
            }
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Ticket);
            simpleBinaryWriter.Write((int)Reason);
            simpleBinaryWriter.Write(Comment);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Ticket = simpleBinaryReader.ReadString();
            Reason = (ReasonType)simpleBinaryReader.ReadInt32();
            Comment = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(Ticket='{0}', Reason={1}, Comment='{2}')", Ticket, Reason, Comment);
        }
    }
}
