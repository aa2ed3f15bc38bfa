/*
 * Carries one unsigned session number. Serialize writes it after the base part, and Deserialize
 * reads it back with the matching 32-bit width.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SwitchDesktopSessionRequest : AgentMessage
    {
        public uint SessionID {get; set;}

        public SwitchDesktopSessionRequest()
        {
            MessageType = MessageID.SwitchDesktopSessionRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // Uses the uint Write overload; the reader must use ReadUInt32 to consume exactly
            // those bytes.
            simpleBinaryWriter.Write(SessionID);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Reads the single field after the caller has consumed the base part.
            SessionID = simpleBinaryReader.ReadUInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format
                ("(MessageType={0}, SessionID={1})", 
                    MessageType, SessionID);
        }
    }
}
