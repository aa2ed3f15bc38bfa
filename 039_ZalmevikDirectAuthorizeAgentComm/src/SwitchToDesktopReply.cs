/*
 * Carries the reply to a desktop switch. It holds the kind of authentication still required, an
 * error code, a public key exponent and modulus, an IV, the user and a session id. Serialize
 * writes the base message and then these seven fields. Deserialize reads them back with the same
 * widths in the same order. The layout matches SaveMfaPasscodeReply and SetDesktopInfoReply field
 * for field.
 */
using System;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SwitchToDesktopReply : AgentMessage
    {
        public SwitchToDesktopReply() { MessageType = MessageID.SwitchToDesktopReply; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // RequireAuth goes out as a UInt16 and comes back through a plain cast to
            // AuthenticationType, so only 16-bit values survive the trip.
            simpleBinaryWriter.Write((UInt16)RequireAuth);
            simpleBinaryWriter.Write(LastErrorCode);
            simpleBinaryWriter.Write(PublicKeyExponent);
            simpleBinaryWriter.Write(PublicKeyModulus);
            simpleBinaryWriter.Write(IV);
            simpleBinaryWriter.Write(User);
            simpleBinaryWriter.Write(SessionId);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            RequireAuth = (AuthenticationType)simpleBinaryReader.ReadUInt16();
            LastErrorCode = (int)simpleBinaryReader.ReadInt32();
            PublicKeyExponent = simpleBinaryReader.ReadByteArray();
            PublicKeyModulus = simpleBinaryReader.ReadByteArray();
            IV = simpleBinaryReader.ReadByteArray();
            User = simpleBinaryReader.Read<SamName>();
            SessionId = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // The label printed for RequireAuth is RequirePassword, so logs show it under that
            // name.
            return SafeFormat.Format("(User={0}, RequirePassword={1}, LastErrorCode={2}, SessionId={3})", User, RequireAuth, LastErrorCode, SessionId);
        }

        public AuthenticationType RequireAuth { get; set; }

        public int LastErrorCode { get; set; }

        public byte[] PublicKeyExponent { get; set; }

        public byte[] PublicKeyModulus { get; set; }

        public byte[] IV { get; set; }

        public SamName User { get; set; }

        public string SessionId { get; set; }
    }
}
