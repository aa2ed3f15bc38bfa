using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    /// <summary>
    /// Request to subscribe to a topic
    /// </summary>
    public class SubscribeRequest : ControlMessage
    {
        /// <summary>
        /// Used by FromBuffer; Topic stays null until Deserialize fills it.
        /// </summary>
        public SubscribeRequest()
        {
        }

        public SubscribeRequest(string topic)
        {
            Topic = topic;
        }

        public string Topic { get; set; }

        /// <summary>
        /// Return the type of message for reconstruction as the appropriate class
        /// </summary>
        public override MessageTypeEnum MessageType
        {
            get
            {
                return MessageTypeEnum.Subscribe;
            }
        }

        /// <summary>
        /// Serialize message directly into a reusable buffer
        /// </summary>
        protected override void Serialize(BinaryWriter writer)
        {
            // Topic must be non-null when sending, since BinaryWriter throws on a null string.
            writer.Write(Topic);
        }

        /// <summary>
        /// Deserialize message from a buffer
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            Topic = reader.ReadString();
        }
    }
}
