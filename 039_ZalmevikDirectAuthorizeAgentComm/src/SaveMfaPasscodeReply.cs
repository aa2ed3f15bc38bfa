/*
 * Carries the reply to the MFA-passcode message. It holds the kind of authentication still
 * required, an error code, a public key exponent and modulus, an IV, the user and a session id.
 * Serialize writes the base message and then these seven fields. Deserialize reads them back with
 * the same widths in the same order. The layout matches SetDesktopInfoReply and
 * SwitchToDesktopReply field for field.
 */
using System;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SaveMfaPasscodeReply : AgentMessage
    {
        public SaveMfaPasscodeReply() { MessageType = MessageID.SaveMfaPasscodeReply; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // RequireAuth travels as a UInt16 and is cast back to AuthenticationType on read with
            // no range check. Enum values above 65535 would not survive the trip.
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
            // The key exponent, modulus and IV are left out of the text.
            return SafeFormat.Format("(User={0}, RequireAuth={1}, LastErrorCode={2}, SessionId={3})", User, RequireAuth, LastErrorCode, SessionId);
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
