/*
 * Defines a failed control response that also names a topic; on the wire, Topic follows the
 * inherited Success and Error fields.
 */
using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    public class BroadcastFail : ControlResponse
    {
        public string Topic { get; set; }

        internal BroadcastFail()
        {
        }

        /// <summary>
        /// Always marks failure and sets fixed error text; opid correlates the response with its
        /// request.
        /// </summary>
        public BroadcastFail(string topic, string opid)
        {
            OperationId = opid;
            Success = false;
            Error = "Topic does not exist";
            Topic = topic;
        }

        public override MessageTypeEnum MessageType => MessageTypeEnum.BroadcastFail;

        protected override void Serialize(BinaryWriter writer)
        {
            // The base fields come first, so Deserialize must read them in the same order before
            // Topic.
            base.Serialize(writer);
            writer.Write(Topic);
        }

        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Topic = reader.ReadString();
        }
    }
}
