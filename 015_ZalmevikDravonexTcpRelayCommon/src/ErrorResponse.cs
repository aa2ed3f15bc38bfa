using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    public class ErrorResponse : ControlResponse
    {
        public enum ErrorCodeEnum
        {
            Success,
            Unknown,
            EndpointNotFound,
        }

        public ErrorCodeEnum ErrorCode { get; set; }

        internal ErrorResponse() : base()
        {
        }

        /// <summary>
        /// Always built as a failure, with channel as OperationId.
        /// </summary>
        public ErrorResponse(string channel, string error, ErrorCodeEnum err) : base (channel, false, error)
        {
            ErrorCode = err;
        }

        /// <summary>
        /// Return the type of message for reconstruction as the appropriate class
        /// </summary>
        public override MessageTypeEnum MessageType
        {
            get
            {
                return MessageTypeEnum.ErrorResponse;
            }
        }

        /// <summary>
        /// Serialize message directly into a reusable buffer
        /// </summary>
        protected override void Serialize(BinaryWriter writer)
        {
            // ControlResponse fields come first and ErrorCode is appended, so Deserialize must
            // call the base before reading it.
            base.Serialize(writer);
            writer.Write((int)ErrorCode);
        }

        /// <summary>
        /// Deserialize message from a buffer
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            // Any Int32 is cast without range checking.
            ErrorCode = (ErrorCodeEnum)reader.ReadInt32();
        }
    }
}
