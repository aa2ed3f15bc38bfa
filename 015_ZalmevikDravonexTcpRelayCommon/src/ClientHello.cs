using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    /// <summary>
    /// The first message a client sends to identify itself with the server
    /// </summary>
    public class ClientHello : ControlMessage
    {
        /// <summary>
        /// Current client protocol version
        /// </summary>
        public const int CURRENT_CLIENT_VERSION = 5;

        /// <summary>
        /// Field order on the wire is version, ClientId, MasterAccessKey, then TargetId.
        /// </summary>
        public string MasterAccessKey { get; private set; }

        public string ClientId { get; private set; }

        public int ClientVersion { get; private set; }

        /// <summary>
        /// 'Target' of session, either host, client, or subscribed type
        /// </summary>
        public string TargetId { get; private set; }

        /// <summary>
        /// Default constructor
        /// De-serialization only!
        /// </summary>
        internal ClientHello()
        {
            // TargetId starts empty so senders below version 3, which omit it, still give a
            // non-null value.
            ClientVersion = CURRENT_CLIENT_VERSION;
            TargetId = "";
        }

        /// <summary>
        /// Client Hello constructor
        ///
        /// </summary>
        /// <param name="clientId">The id of the client you're trying to connect to</param>
        /// <param name="accessKey">The master access key for the server</param>
        public ClientHello(string clientId, string accessKey, string target)
        {
            ClientVersion = CURRENT_CLIENT_VERSION;
            ClientId = clientId;
            MasterAccessKey = accessKey;
            TargetId = target;
        }

        /// <summary>
        /// Return the type of message for reconstruction as the appropriate class
        /// </summary>
        public override MessageTypeEnum MessageType
        {
            get
            {
                return MessageTypeEnum.ClientHello;
            }
        }

        /// <summary>
        /// Serialize message directly into a reusable buffer
        /// </summary>
        protected override void Serialize(BinaryWriter writer)
        {
            writer.Write(ClientVersion);
            writer.Write(ClientId);
            writer.Write(MasterAccessKey);
            // TargetId must be non-null, since BinaryWriter throws on a null string.
            writer.Write(TargetId);
        }

        /// <summary>
        /// Deserialize message from a buffer
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            ClientVersion = reader.ReadInt32();
            ClientId = reader.ReadString();
            MasterAccessKey = reader.ReadString();

            // Senders below version 3 end the frame after MasterAccessKey; reading TargetId from
            // them would run past the data.
            if (ClientVersion >= 3)
            {
                TargetId = reader.ReadString();
            }
        }
    }
}
