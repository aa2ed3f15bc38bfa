/*
 * Error reply that the pipe server can send in place of an expected reply, carrying a short
 * message and a detail string. Both strings are written after the base message ID and read back in
 * that order. WdadClient.ReceiveReply logs both and throws an Exception carrying ShortMessage, so
 * ExchangeMessage never returns this object to its callers.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common.Dz
{

    public class WdadErrorReply : WdadMessage
    {

        public string ShortMessage { get; set; }
        public string Detail { get; set; }

        public WdadErrorReply()
        {
            MessageType = MessageID.WdadErrorReply;
        }

		#region Serializable Member Functions

		public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
		{
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(ShortMessage);
            simpleBinaryWriter.Write(Detail);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ShortMessage = simpleBinaryReader.ReadString();
            Detail = simpleBinaryReader.ReadString();
        }

        #endregion

        public override string ToString()
        {
			// Null or empty strings are shown through Utilities.NoneIfNullOrEmpty, and the message
			// type is included so the error ID appears in logs.
			return SafeFormat.Format("(MessageType={0}, ShortMessage='{1}', Detail='{2}')", 
						   MessageType, 
						   Utilities.NoneIfNullOrEmpty(ShortMessage), 
						   Utilities.NoneIfNullOrEmpty(Detail));
        }

    }
}
