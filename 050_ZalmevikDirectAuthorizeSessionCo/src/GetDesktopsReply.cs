/*
 * The reply returns a list of desktop names. Serialize writes the type byte and then the list
 * through WriteStringList. Deserialize rebuilds the list with the matching ReadStringList call,
 * and ToString formats it with ListToString.
 */
using System.Collections.Generic;

using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Common
{
    public class GetDesktopsReply : SessionMessage
    {
        public List<string> Desktops { get; set; }

        public GetDesktopsReply()
        {
            MessageType = MessageId.GetDesktopsReply;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteStringList(Desktops);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Desktops = simpleBinaryReader.ReadStringList();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType={0}, Desktops={1})", MessageType, Desktops.ListToString());
        }
    }
}
