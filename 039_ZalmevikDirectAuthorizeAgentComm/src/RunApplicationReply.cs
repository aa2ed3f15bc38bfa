/*
 * Returns the outcome of starting an application. It carries the new process and thread ids, a
 * process handle, the kind of authentication still required, an error code, a public key exponent
 * and modulus, an IV, the user and a session id. Serialize writes these ten fields after the base
 * message with fixed widths. Deserialize reads the same widths back in the same order.
 */
using System;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class RunApplicationReply : AgentMessage
    {
        public RunApplicationReply() { MessageType = MessageID.RunApplicationReply; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write((Int32)ProcessId);
            simpleBinaryWriter.Write((Int32)ThreadId);
            // The handle is always sent as 64 bits, whatever the pointer size. On the reading
            // side, new IntPtr(long) throws OverflowException in a 32-bit process if the value
            // does not fit.
            simpleBinaryWriter.Write(ProcessHandle.ToInt64());
            // The enum is narrowed to 16 bits, so only values up to 65535 make the trip intact.
            // The reader casts any UInt16 back to AuthenticationType without checking that the
            // value is defined.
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
            ProcessId = (Int32)simpleBinaryReader.ReadInt32();
            ThreadId = (Int32)simpleBinaryReader.ReadInt32();
            ProcessHandle = new IntPtr(simpleBinaryReader.ReadInt64());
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
            // The handle, the key parts and the IV are left out of the text.
            return SafeFormat.Format("(ProcessId={0}, ThreadId={1}, User={2}, RequireAuth={3}, LastErrorCode={4}, SessionId={5})",
                ProcessId, ThreadId, User, RequireAuth, LastErrorCode, SessionId);
        }

        public int ProcessId { get; set; }

        public int ThreadId { get; set; }

        public IntPtr ProcessHandle { get; set; }

        public AuthenticationType RequireAuth { get; set; }

        public int LastErrorCode { get; set; }

        public byte[] PublicKeyExponent { get; set; }

        public byte[] PublicKeyModulus { get; set; }

        public byte[] IV { get; set; }

        public SamName User { get; set; }

        public string SessionId { get; set; }
    }
}
