using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    /// <summary>
    /// Registers a host id together with its access key; both strings are sent in order.
    /// </summary>
    public class CreateHostSlot : ControlMessage
    {
        public string HostId { get; private set; }

        /// <summary>
        /// Both fields stay null when the internal constructor is used, until Deserialize sets
        /// them.
        /// </summary>
        public string HostAccessKey { get; private set; }

        /// <summary>
        /// Default constructor
        /// De-serialization only!
        /// </summary>
        internal CreateHostSlot()
        {
        }

        /// <summary>
        /// Create host slot constructor
        ///
        /// </summary>
        /// <param name="hostId">The id you want the host to use</param>
        /// <param name="accessKey">The accesskey the host will use, and the one that the master access key unlocks</param>
        public CreateHostSlot(string hostId, string accessKey)
        {
            HostId = hostId;
            HostAccessKey = accessKey;
        }

        /// <summary>
        /// Return the type of message for reconstruction as the appropriate class
        /// </summary>
        public override MessageTypeEnum MessageType
        {
            get
            {
                return MessageTypeEnum.CreateHostSlot;
            }
        }

        /// <summary>
        /// Serialize message directly into a reusable buffer
        /// </summary>
        protected override void Serialize(BinaryWriter writer)
        {
            // Both values must be non-null when sending, since BinaryWriter throws on a null
            // string.
            writer.Write(HostId);
            writer.Write(HostAccessKey);
        }

        /// <summary>
        /// Deserialize message from a buffer
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            HostId = reader.ReadString();
            HostAccessKey = reader.ReadString();
        }
    }
}
