using System;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// The AuthorizationDesktop class represents a particular desktop name, plus authorization information. 
    /// </summary>
    /// <remarks>
    /// This class is returned within AuthorizationSession instances when enumerating authorizations for a given
    /// session ID.
    /// </remarks>
    public class AuthorizationDesktop : Serializable
    {
        /// <summary>
        /// The name of the Windows desktop to which this authorization applies, or player.exe for non-Windows agents.
        /// </summary>
        /// <remarks>
        /// Desktop names are almost always "Default" (in the case of a user desktop), "Winlogon" (for the
        /// GINA process), or "Disconnect" (for the post-remote-session cleanup desktop).  There is additionally
        /// an invented Desktop of "Player.exe" for applications started by our desktop launch application.
        /// </remarks>
        public string DesktopName { get; set; }

        /// <summary>
        /// These three fields and DesktopName form the wire layout, in the order Serialize writes
        /// them.
        /// </summary>
        public bool AlwaysAudit { get; set; }
        public bool AuditNow { get; set; }
        public AuthenticationType AuthRequired { get; set; }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <param name="simpleBinaryWriter"></param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(AlwaysAudit);
            simpleBinaryWriter.Write(AuditNow);
            // AuthRequired is narrowed to UInt16 on the wire. Any AuthenticationType value above
            // 65535 would be truncated, and Deserialize reads it back as UInt16.
            simpleBinaryWriter.Write((UInt16)AuthRequired);
        }

        /// <summary>
        /// Deserializes the specified object
        /// </summary>
        /// <param name="simpleBinaryReader"></param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Reads must follow the Serialize order exactly, because the stream carries no field
            // tags.
            DesktopName = simpleBinaryReader.ReadString();
            AlwaysAudit = simpleBinaryReader.ReadBool();
            AuditNow = simpleBinaryReader.ReadBool();
            AuthRequired = (AuthenticationType)simpleBinaryReader.ReadUInt16();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return SafeFormat.Format("(DesktopName={0}, AlwaysAudit={1}, AuditNow={2}, AuthRequired={3})",
                DesktopName.NoneIfNullOrEmpty(),
                AlwaysAudit,
                AuditNow,
                AuthRequired);
        }
    }
}
