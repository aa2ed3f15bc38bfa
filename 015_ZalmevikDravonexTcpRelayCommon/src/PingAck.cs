using System.IO;
namespace Zalmevik.Dravonex.TcpRelay.Common
{
    /// <summary>
    /// Reply to a ping; it has no fields beyond Success, so its own Serialize and Deserialize move
    /// no bytes.
    /// </summary>
    public class PingAck : ControlResponse
    {
        /// <summary>
        /// Empty ctor defaults to success
        /// </summary>
        public PingAck()
        {
            Success = true;
        }

        /// <summary>
        /// Ctor when ack boolean is specified
        /// </summary>
        public PingAck(bool ack)
        {
            Success = ack;
        }

        public override ControlMessage.MessageTypeEnum MessageType
        {
            // Fixed tag: a failed ack still reports PingAck.
            get { return ControlMessage.MessageTypeEnum.PingAck; }
        }

        protected override void Serialize(BinaryWriter writer)
        {
            // no info beyond success, so nothing to serialize.
        }

        protected override void Deserialize(BinaryReader reader)
        {
            // no info beyond success, so nothing to deserialize.
        }
    }
}
