/*
 * Request telling the pipe server that a session switched desktops, giving the desktop name and
 * GUID. The wire form is the base message ID, then SessionId, DesktopName and DesktopGuid in that
 * order, and WdadClient.SwitchDesktop sends it and expects a SwitchDesktopReply.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common.Dz
{

    public class SwitchDesktopRequest : WdadMessage
    {

        public int SessionId { get; set; }
        public String DesktopName { get; set; }
        public Guid DesktopGuid  { get; set; }

        public SwitchDesktopRequest()
        {
           MessageType = MessageID.SwitchDesktopRequest;
        }

        #region Serializable Member Functions

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(DesktopGuid);
        }

        /// <summary>
        /// The field order must match Serialize exactly, because the message ID was consumed
        /// earlier by DeserializeMessage.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadInt32();
            DesktopName = simpleBinaryReader.ReadString();
            DesktopGuid = simpleBinaryReader.ReadGuid();
        }

        #endregion

        public override string ToString()
        {
			return SafeFormat.Format("(Sessionid={0}, DesktopName='{1}', DesktopGuid={2})", 
						   SessionId, 
						   Utilities.NoneIfNullOrEmpty(DesktopName),
						   DesktopGuid);
        }


    }
}
