using System;
using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    /// <summary>
    /// Request that server sends zip file of log contents
    /// </summary>
    public class LogRequest : ControlMessage
    {
        /// <summary>
        /// Marked Flags but the members are 0 and 1, so Navel is the value of no flags set.
        /// </summary>
        [Flags]
        public enum LogType : int
        {
            Navel = 0,
            Log = 1
        }

        public LogRequest()
        {
        }

        public LogType RequestedType { get; set; }

        /// <summary>
        /// Return the type of message for reconstruction as the appropriate class
        /// </summary>
        public override MessageTypeEnum MessageType
        {
            get
            {
                return MessageTypeEnum.LogRequest;
            }
        }

        /// <summary>
        /// Serialize message directly into a reusable buffer
        /// </summary>
        protected override void Serialize(BinaryWriter writer)
        {
            // Sent as its Int32 value; any integer read back is cast without range checking.
            writer.Write((int)RequestedType);
        }

        /// <summary>
        /// Deserialize message from a buffer
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            RequestedType = (LogType)reader.ReadInt32();
        }
    }
}
