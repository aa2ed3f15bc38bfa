/*
 * Defines one chunk of a file transfer: a file name, a MoreChunks flag, an optional
 * length-prefixed byte payload and a FinalAck flag. Success and Error are not serialized, so a
 * received instance keeps the constructor's values.
 */
using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    public class LogResponse : ControlResponse
    {
        public LogResponse() : base()
        {
            Success = true;
            Error = "";
        }

        public string Filename { get; set; }

        public bool MoreChunks { get; set; }

        public byte[] ChunkData { get; set; }

        public bool FinalAck { get; set; }

        /// <summary>
        /// Return the type of message for reconstruction as the appropriate class
        /// </summary>
        public override MessageTypeEnum MessageType
        {
            get
            {
                return MessageTypeEnum.LogResponse;
            }
        }

        /// <summary>
        /// Serialize message directly into a reusable buffer
        /// </summary>
        protected override void Serialize(BinaryWriter writer)
        {
            // Filename must be non-null, since BinaryWriter rejects null strings.
            writer.Write(Filename);
            writer.Write(MoreChunks);

            // A null chunk is written as length 0, and on read a length of 0 leaves ChunkData
            // null, so both null and empty arrays arrive as null.
            if (ChunkData != null)
            {
                writer.Write(ChunkData.Length);
                // Write(byte[]) writes raw bytes with no length of its own, which is why the
                // length is written explicitly before it.
                writer.Write(ChunkData);
            } else
            {
                writer.Write(0);
            }

            writer.Write(FinalAck);
        }

        /// <summary>
        /// Deserialize message from a buffer
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            Filename = reader.ReadString();
            MoreChunks = reader.ReadBoolean();
            var l = reader.ReadInt32();

            // ReadBytes is called only for positive lengths, and it may return fewer bytes if the
            // body ends early.
            if (l > 0)
            {
                ChunkData = reader.ReadBytes(l);
            }

            FinalAck = reader.ReadBoolean();
        }
    }
}
