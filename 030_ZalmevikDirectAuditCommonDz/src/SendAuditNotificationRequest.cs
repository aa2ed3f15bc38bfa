/*
 * Request carrying a session ID, user SID, desktop name and desktop GUID to the pipe server.
 * Serialize writes the base message ID and then the four fields; the stream has no field tags, so
 * both sides depend on this exact order.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common.Dz
{

    public class SendAuditNotificationRequest : WdadMessage
    {

        public int SessionId { get; set; }
        public String UserSid { get; set; }
        public String DesktopName { get; set; }
        public Guid DesktopGuid  { get; set; }

        public SendAuditNotificationRequest()
        {
           MessageType = MessageID.SendAuditNotificationRequest;
        }

        #region Serializable Member Functions

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(UserSid);
            simpleBinaryWriter.Write(DesktopName);
            simpleBinaryWriter.Write(DesktopGuid);
        }

        /// <summary>
        /// This order must match Serialize field for field, because the message ID was already read
        /// by DeserializeMessage before this call.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadInt32();
            UserSid = simpleBinaryReader.ReadString();
            DesktopName = simpleBinaryReader.ReadString();
            DesktopGuid = simpleBinaryReader.ReadGuid();
        }

        #endregion

        public override string ToString()
        {
			// A null or empty DesktopName is shown through Utilities.NoneIfNullOrEmpty, while
			// UserSid is formatted unchanged.
			return SafeFormat.Format("(Sessionid={0}, UserSid='{1}', DesktopName='{2}', DesktopGuid={3})", 
						   SessionId, 
					       UserSid, 
						   Utilities.NoneIfNullOrEmpty(DesktopName),
						   DesktopGuid);
        }


    }
}
