using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    /// <summary>
    /// The first message a host client sends to identify itself with the server
    /// </summary>
    public class HostHello : ControlMessage
    {
        /// <summary>
        /// Written as the first body field so the receiver can tell the sender's format.
        /// </summary>
        public const int CURRENT_HOST_VERSION = 3;

        public string HostAccessKey { get; private set; }

        /// <summary>
        /// The host ID we're requesting
        /// </summary>
        public string HostId { get; private set; }

        public int HostVersion { get; private set; }

        /// <summary>
        /// Default constructor
        /// De-serialization only!
        /// </summary>
        internal HostHello()
        {
            // Deserialize overwrites this with the version read from the frame.
            HostVersion = CURRENT_HOST_VERSION;
        }

        /// <summary>
        /// Host Hello constructor
        ///
        /// </summary>
        /// <param name="hostId">The id under which the host is identifying itself as</param>
        /// <param name="accessKey">Unique access key per host ID</param>
        public HostHello(string hostId, string accessKey)
        {
            HostId = hostId;
            HostAccessKey = accessKey;
            HostVersion = CURRENT_HOST_VERSION;
        }

        /// <summary>
        /// Host hello message type
        /// </summary>
        public override MessageTypeEnum MessageType => MessageTypeEnum.HostHello;

        /// <summary>
        /// Serialize message directly into a reusable buffer
        /// </summary>
        protected override void Serialize(BinaryWriter writer)
        {
            // Version goes first so a reader can branch on it before reading the other fields.
            writer.Write(HostVersion);
            writer.Write(HostId);
            writer.Write(HostAccessKey);
        }

        /// <summary>
        /// Deserialize message from a buffer
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            HostVersion = reader.ReadInt32();
            HostId = reader.ReadString();
            HostAccessKey = reader.ReadString();
        }
    }
}
