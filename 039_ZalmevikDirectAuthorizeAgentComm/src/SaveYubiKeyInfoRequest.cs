/*
 * Extends SaveMfaRequest with slot, touch, access-code and secret fields. Serialize and
 * Deserialize first run the SaveMfaRequest versions, so the layout on the wire is the base part,
 * SessionId, KerberosAuthentication, and then these four fields in order.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class SaveYubiKeyInfoRequest : SaveMfaRequest
    {
        public short YubiKeySlot { get; set; }
        public bool YubiKeyTouch { get; set; }
        public byte[] YubiKeyAccessCode { get; set; }
        public byte[] YubiKeySecret { get; set; }

        public SaveYubiKeyInfoRequest()
        {
            // The SaveMfaRequest constructor runs first and sets its own type, and this line then
            // overwrites it, so instances carry SaveYubiKeyInfoRequest.
            MessageType = MessageID.SaveYubiKeyInfoRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);

            simpleBinaryWriter.Write(YubiKeySlot);
            simpleBinaryWriter.Write(YubiKeyTouch);
            // Both byte arrays use the byte[] Write overload, matching the two ReadByteArray
            // calls.
            simpleBinaryWriter.Write(YubiKeyAccessCode);
            simpleBinaryWriter.Write(YubiKeySecret);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Must come first: it reads SessionId and KerberosAuthentication, leaving the reader
            // positioned at YubiKeySlot.
            base.Deserialize(simpleBinaryReader);

            // Read as Int16 to match the short written for YubiKeySlot.
            YubiKeySlot = simpleBinaryReader.ReadInt16();
            YubiKeyTouch = simpleBinaryReader.ReadBool();
            YubiKeyAccessCode = simpleBinaryReader.ReadByteArray();
            YubiKeySecret = simpleBinaryReader.ReadByteArray();
        }

        public override string ToString()
        {
            // The access code and secret are printed as <hidden>; only the session id, slot and
            // touch flag appear.
            return SafeFormat.Format("(SessionId={0}, YubiKeySlot={1}, YubiKeyTouch={2}, YubiKeyAccessCode=<hidden>, YubiKeySecret=<hidden>)",
                SessionId, YubiKeySlot, YubiKeyTouch);
        }
    }
}
