using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    /// <summary>
    /// Response to a control request, carrying success state and error text
    /// </summary>
    public class ControlResponse : ControlMessage
    {
        /// <summary>
        /// Setters are protected so only derived types can set these after construction.
        /// </summary>
        public bool Success { get; protected set; }

        public string Error { get; protected set; }

        internal ControlResponse() : base()
        {
        }

        public ControlResponse(string channel, bool success, string error) : base()
        {
            OperationId = channel;
            Success = success;
            // A null error becomes empty because BinaryWriter cannot write a null string.
            Error = error ?? "";
        }

        public override MessageTypeEnum MessageType
        {
            get
            {
                return MessageTypeEnum.ControlResponse;
            }
        }

        /// <summary>
        /// Serialize message directly into a reusable buffer
        /// </summary>
        protected override void Serialize(BinaryWriter writer)
        {
            // Derived types call this first and append their own fields after Success and Error.
            writer.Write(Success);
            writer.Write(Error);
        }

        /// <summary>
        /// Deserialize message from a buffer
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            Success = reader.ReadBoolean();
            Error = reader.ReadString();
        }
    }
}
