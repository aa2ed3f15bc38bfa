/*
 * Defines a message naming one host id to remove, sent as a single string.
 */
using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    public class RemoveHost : ControlMessage
    {
        public string Host { get; private set; }

        public RemoveHost()
        {
        }

        public RemoveHost(string hostid)
        {
            Host = hostid;
        }

        public override MessageTypeEnum MessageType => MessageTypeEnum.RemoveHost;

        protected override void Serialize(BinaryWriter writer)
        {
            // Host must be set first, because the parameterless constructor leaves it null and
            // BinaryWriter rejects null strings.
            writer.Write(Host);
        }

        protected override void Deserialize(BinaryReader reader)
        {
            Host = reader.ReadString();
        }
    }
}
