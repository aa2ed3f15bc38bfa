/*
 * Defines a message with an empty body; only the operation id and the type code travel.
 */
using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    public class Ping : ControlMessage
    {
        public Ping()
        {
        }

        public override MessageTypeEnum MessageType => MessageTypeEnum.Ping;

        protected override void Serialize(BinaryWriter writer)
        {
        }

        protected override void Deserialize(BinaryReader reader)
        {
        }
    }

}
