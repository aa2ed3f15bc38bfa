/*
 * Defines a successful reply to a hello, adding a service version and a maximum message size after
 * the inherited Success and Error fields.
 */
using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    public class HelloResponse : ControlResponse
    {
        public int ServiceVersion { get; private set; }

        public int MaxMessageSize { get; private set; }

        internal HelloResponse() : base()
        {
            // Sets the default service version for received instances, though Deserialize
            // overwrites it from the wire.
            ServiceVersion = 1;
        }

        public HelloResponse(string opId, int maxMessageSize)
        {
            ServiceVersion = 1;
            OperationId = opId;
            Success = true;
            Error = "";
            // The maximum message size is stored as given and sent unchanged.
            MaxMessageSize = maxMessageSize;
        }

        public override MessageTypeEnum MessageType
        {
            get
            {
                return MessageTypeEnum.HelloResponse;
            }
        }

        protected override void Serialize(BinaryWriter writer)
        {
            // The base fields are written first, and then the two ints, in the order Deserialize
            // reads them.
            base.Serialize(writer);

            writer.Write(ServiceVersion);
            writer.Write(MaxMessageSize);
        }

        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);

            ServiceVersion = reader.ReadInt32();
            MaxMessageSize = reader.ReadInt32();
        }
    }
}
