/*
 * Defines the base type and the framing for all control-channel messages. GetBuffer writes the
 * operation id, the message type as an int, and then the derived class's fields. FromBuffer reads
 * those two header fields, creates the matching concrete class from the type, and lets that class
 * read the rest, so each derived Serialize and Deserialize pair must agree on field order.
 * WriteToStream adds the 4-byte length prefix that AsyncIncomingMessagePump reads, and it writes
 * under a lock on the stream.
 */
using System;
using System.IO;
using System.Text;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    /// <summary>
    /// Base class for all control channel messages
    /// 
    /// Supports versioning through derived class implementations
    /// and offers 2 method receiving/serializing
    /// </summary>
    public abstract class ControlMessage
    {
        /// <summary>
        /// All possible control message types
        /// </summary>
        public enum MessageTypeEnum
        {
            /// <summary>
            /// Members are sent as their ordinal ints, which start at 0 here (HostHello 0 through
            /// Disconnect 16). Inserting or reordering members changes the wire codes, so any new
            /// member belongs at the end.
            /// </summary>
            HostHello,
            ClientHello,
            CreateHostSlot,
            Data,
            ControlResponse,
            HelloResponse,
            HealthRequest,
            HealthResponse,
            LogRequest,
            LogResponse,
            Subscribe,
            BroadcastFail,
            ErrorResponse,
            Ping,
            PingAck,
            RemoveHost,
            Disconnect
        };

        /// <summary>
        /// Return the type of message for reconstruction as the appropriate class
        ///
        /// Override and implement in derived class 
        /// </summary>
        public abstract MessageTypeEnum MessageType { get; }

        /// <summary>
        /// Correspondence handle
        /// </summary>
        public string OperationId { get; set; }

        /// <summary>
        /// Serialize message directly into a reusable buffer
        /// 
        /// Override and implement in derived class 
        /// </summary>
        protected abstract void Serialize(BinaryWriter writer);

        /// <summary>
        /// Deserialize message from a buffer
        ///
        /// Override and implement in derived class 
        /// </summary>
        protected abstract void Deserialize(BinaryReader reader);

        /// <summary>
        /// Return message in byte buffer form
        /// </summary>
        /// <returns></returns>
        public byte[] GetBuffer()
        {
            // BinaryWriter writes strings with a length prefix and rejects null, so OperationId
            // must be set before a message is serialized.
            using (var ms = new MemoryStream())
            {
                // leaveOpen is true, so disposing the writer does not close the stream; the stream
                // is closed by its own using block.
                using (var writer = new BinaryWriter(ms, Encoding.UTF8, true))
                {
                    writer.Write(OperationId);
                    // The type code must precede the derived fields because FromBuffer needs it to
                    // choose the class that reads them.
                    writer.Write((int)this.MessageType);

                    this.Serialize(writer);

                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Output message to stream in a thread safe way
        /// </summary>
        /// <param name="outputStream"></param>
        public long WriteToStream(Stream outputStream)
        {
            // Same as the two-argument overload, with no callback inside the lock.
            return WriteToStream(outputStream, null);
        }


        /// <summary>
        /// Output message to stream in a thread safe way
        /// </summary>
        /// <param name="outputStream"></param>
        public long WriteToStream(Stream outputStream, Action whenStreamLocked)
        {
            // The body is serialized before the lock is taken, so slow serialization does not
            // block other writers on the same stream.
            var body_buffer = this.GetBuffer();
            // For example, a 37-byte body gives a 4-byte prefix holding 37, and the method returns
            // 41.
            var prefix_buffer = BitConverter.GetBytes(body_buffer.Length);

            // Locking on the stream object stops concurrent writers from interleaving one
            // message's prefix with another's body; every writer must lock this same object.
            lock (outputStream)
            {
                if (whenStreamLocked != null)
                {
                    // Runs while the lock is held and before any bytes are written.
                    whenStreamLocked.Invoke();
                }

                outputStream.Write(prefix_buffer, 0, prefix_buffer.Length);
                outputStream.Write(body_buffer, 0, body_buffer.Length);
                outputStream.Flush();
            }

            // Returns the total number of bytes written, including the prefix.
            return prefix_buffer.Length + body_buffer.Length;
        }

        /// <summary>
        /// Reconstruct a message from a buffer
        /// </summary>
        /// <returns></returns>
        static public ControlMessage FromBuffer(byte[] buffer, int offset, int length)
        {
            // A read-only stream over just this message's slice, so its Length is the message end.
            // Derived classes compare Position to Length to detect optional trailing fields.
            using (var ms = new MemoryStream(buffer, offset, length, false))
            {
                using (var reader = new BinaryReader(ms, Encoding.UTF8, true))
                {
                    var op_id = reader.ReadString();
                    // The cast to the enum does not validate the value; ints outside 0 to 16 reach
                    // the default case and throw.
                    var msg_type = reader.ReadInt32();
                    var type = (MessageTypeEnum)msg_type;

                    ControlMessage message = null;
                    switch (type)
                    {
                        case MessageTypeEnum.ControlResponse:
                            message = new ControlResponse();
                            break;

                        case MessageTypeEnum.HostHello:
                            message = new HostHello();
                            break;

                        case MessageTypeEnum.ClientHello:
                            message = new ClientHello();
                            break;

                        case MessageTypeEnum.CreateHostSlot:
                            message = new CreateHostSlot();
                            break;

                        case MessageTypeEnum.Data:
                            message = new DataMessage();
                            break;

                        case MessageTypeEnum.HelloResponse:
                            message = new HelloResponse();
                            break;

                        case MessageTypeEnum.HealthRequest:
                            message = new HealthRequest();
                            break;

                        case MessageTypeEnum.HealthResponse:
                            message = new HealthResponse();
                            break;

                        case MessageTypeEnum.LogRequest:
                            message = new LogRequest();
                            break;

                        case MessageTypeEnum.LogResponse:
                            message = new LogResponse();
                            break;

                        case MessageTypeEnum.Subscribe:
                            message = new SubscribeRequest();
                            break;

                        case MessageTypeEnum.BroadcastFail:
                            message = new BroadcastFail();
                            break;

                        case MessageTypeEnum.ErrorResponse:
                            message = new ErrorResponse();
                            break;

                        case MessageTypeEnum.Ping:
                            message = new Ping();
                            break;

                        case MessageTypeEnum.PingAck:
                            message = new PingAck();
                            break;

                        case MessageTypeEnum.Disconnect:
                            message = new Disconnect();
                            break;

                        case MessageTypeEnum.RemoveHost:
                            message = new RemoveHost();
                            break;

                        default:
                            throw new Exception($"MessageType {msg_type} cannot be deserialized");
                    }

                    // The operation id is assigned here, before Deserialize, because derived
                    // classes read only their own fields.
                    message.OperationId = op_id;
                    message.Deserialize(reader);

                    return message;
                }
            }
        }
    }
}
