/*
 * Reads length-prefixed messages from an AsyncTcpSslConnection one at a time. A 4-byte header is
 * read into a header-slab block and decoded as an Int32 length; the body is then read into a
 * message-slab block and handed to the data callback. Each stage chains asynchronous reads through
 * a lambda that calls BeginRead on itself until the requested byte count has arrived, so short
 * reads are handled. A zero-byte read or an exception frees any held block and disconnects. A new
 * header read starts only when PullNextMessageFromNetwork is called again.
 */
using System;
using System.Net.Sockets;

using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Net;
using Zalmevik.Dravonex.Helpers.Log4net;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    /// <summary>
    /// Communication and connection processing expects a stream of
    ///     [messagelengthasint][messages...]
    ///     
    /// </summary>
    public class AsyncIncomingMessagePump
    {
        /// <summary>
        /// dataCallback receives (buffer, offset, length) for each complete body. For slab-backed
        /// bodies the block goes back to the slab as soon as the callback returns, so the callback
        /// must copy any bytes it wants to keep.
        /// </summary>
        public AsyncIncomingMessagePump(AsyncTcpSslConnection conn, string id, SlabBufferManager headerSlab, SlabBufferManager messageSlab, Action<byte[], int, int> dataCallback)
        {
            m_connection = conn;
            m_id = id;

            m_headerSlab = headerSlab;
            m_messageSlab = messageSlab;

            // The logger is keyed by the session id, so changing the id also requires a new
            // logger, as ResetId does.
            m_logger = SessionLogger.GetSessionLogger("AsyncIncomingMessagePump", m_id);

            m_dataCallback = dataCallback;
        }

        /// <summary>
        /// Client ids are more flexible than host ids
        /// Host hello sent after client hello will identify accordingly
        /// </summary>
        public void ResetId(string id)
        {
            // Logs the old and new id together before the old one is overwritten.
            m_logger.DebugFormat("Re-identifying given client's id: {0} is now {1}", m_id, id);
            m_id = id;
            // Rebuilds the logger so that later log lines carry the new id.
            m_logger = SessionLogger.GetSessionLogger("AsyncIncomingMessagePump", m_id);
        }

        /// <summary>
        /// Starts one header-then-body cycle and returns at once, because every read is
        /// asynchronous.
        /// </summary>
        public void PullNextMessageFromNetwork()
        {
            ReadHeader();
        }

        private void ReadHeader()
        {
            // The header block is held across partial reads and is freed either on failure or as
            // soon as the length has been decoded.
            var memoryBlock = m_headerSlab.GetBlock();
            // The prefix is one Int32, matching the 4 bytes that ControlMessage.WriteToStream
            // writes with BitConverter in machine byte order.
            int headerNeedBytes = 4;
            int headerReadBytes = 0;

            // The variable is assigned null first so the lambda can pass itself to follow-up
            // BeginRead calls.
            Action<int, Exception> readHeaderAction = null;
            readHeaderAction = (headerBytesReadThisTime, headerReadException) =>
            {
                //
                // Done with the header block always
                //
                if (headerBytesReadThisTime == 0 || headerReadException != null)
                {
                    // A zero-byte read means the peer closed the connection; with no exception,
                    // the log shows a placeholder text instead.
                    m_logger.WarnFormat("Exception during read header: {0}", headerReadException != null ? headerReadException.ToString() : "[Client Closed Connection]");
                    m_headerSlab.FreeBlock(memoryBlock);
                    m_connection.Disconnect();
                    return;
                }
                headerReadBytes += headerBytesReadThisTime;

                if (headerReadBytes < headerNeedBytes)
                {
                    // Continues a short header read. For example, if 1 byte arrived, this reads 3
                    // more bytes at Offset + 1.
                    m_connection.BeginRead(memoryBlock.BaseBlock, memoryBlock.Offset + headerReadBytes, headerNeedBytes - headerReadBytes, readHeaderAction);
                }
                else if (headerReadBytes == headerNeedBytes)
                {
                    //
                    // Read length of the next message
                    //
                    int messageLength = BitConverter.ToInt32(memoryBlock.BaseBlock, memoryBlock.Offset);

                    //
                    // Header block no longer needed
                    //
                    m_headerSlab.FreeBlock(memoryBlock);

                    // Zero and negative lengths are rejected, which also covers corrupt prefixes
                    // that decode as negative.
                    if (messageLength <= 0)
                    {
                        m_logger.ErrorFormat("Invalid message length {0} received - disconnecting client", messageLength);
                        m_connection.Disconnect();
                    }
                    else if (messageLength > m_messageSlab.BlockSize)
                    {
                        //
                        // Abort, abort, abort
                        //
                        m_logger.ErrorFormat("Attempt to read {0} message bytes cannot be made, max is {1} - disconnecting client", messageLength, m_messageSlab.BlockSize);
                        // Lengths above the message slab's block size are refused before any body
                        // read, so one slab block always fits the body.
                        m_connection.Disconnect();
                    } else
                    {

                        //
                        // Read message body
                        //
                        ReadMessage(messageLength);
                    }
                }
            };

            //
            // Initiate reading of the next message
            //
            m_connection.BeginRead(memoryBlock.BaseBlock, memoryBlock.Offset, headerNeedBytes - headerReadBytes, readHeaderAction);
        }

        /// <summary>
        /// Uses a pooled slab block when the length fits within BlockSize; otherwise it allocates a
        /// dedicated array.
        /// </summary>
        private void ReadMessage(int messageLength)
        {
            if (messageLength <= m_messageSlab.BlockSize)
            {
                ReadMessageWithBlock(messageLength, m_messageSlab.GetBlock());
            }
            else
            {
                ReadMessageWithBuffer(messageLength);
            }
        }

        /// <summary>
        /// Reads exactly messageLength bytes into the block, starting at block.Offset, and tracks
        /// progress in bufferReadBytes across callbacks.
        /// </summary>
        private void ReadMessageWithBlock(int messageLength, SlabBufferManager.Slab.Block block)
        {
            int bufferNeedBytes = messageLength;
            int bufferReadBytes = 0;

            Action<int, Exception> readBodyAction = null;
            readBodyAction = (readBodyThisTime, bodyException) =>
            {
                //
                // Got message body or error
                //
                if (readBodyThisTime == 0 || bodyException != null)
                {
                    m_logger.WarnFormat("Exception during read message[{0}]: {1}", messageLength, bodyException != null ? bodyException.ToString() : "[Client Closed Connection]");
                    // The block is returned to the slab before disconnecting, so a failed read
                    // does not hold pooled memory.
                    m_messageSlab.FreeBlock(block);
                    m_connection.Disconnect();
                    return;
                }

                //
                // Body chunk received
                //
                bufferReadBytes += readBodyThisTime;

                // For example, with a 100-byte body after 60 bytes have arrived, the next read
                // asks for 40 bytes at block.Offset + 60.
                if (bufferReadBytes < bufferNeedBytes)
                {
                    //
                    // Keep reading more of the body
                    //
                    m_connection.BeginRead(block.BaseBlock, bufferReadBytes + block.Offset, bufferNeedBytes - bufferReadBytes, readBodyAction);
                }
                else if (bufferReadBytes == bufferNeedBytes)
                {
                    // The finally block returns the slab block even if the callback throws, so the
                    // callback's view of the buffer is valid only during the call.
                    try
                    {
                        //
                        // Pass message received to the incoming message callback
                        //
                        m_dataCallback(block.BaseBlock, block.Offset, messageLength);
                    }
                    finally
                    {
                        //
                        // Using direct buffer - can return memory
                        //
                        m_messageSlab.FreeBlock(block);
                    }
                }
            };

            //
            // Initiate message reading..
            //
            m_connection.BeginRead(block.BaseBlock, bufferReadBytes + block.Offset, bufferNeedBytes - bufferReadBytes, readBodyAction);
        }

        /// <summary>
        /// Uses a freshly allocated array sized to the message, which needs no slab return and is
        /// left to the garbage collector.
        /// </summary>
        private void ReadMessageWithBuffer(int messageLength)
        {
            byte[] body_buffer = new byte[messageLength];

            int bufferNeedBytes = messageLength;
            int bufferReadBytes = 0;

            Action<int, Exception> readBodyAction = null;
            readBodyAction = (readBodyThisTime, bodyException) =>
            {
                //
                // Got message body or error
                //
                if (readBodyThisTime == 0 || bodyException != null)
                {
                    m_logger.WarnFormat("Exception during read message[{0}]: {1}", messageLength, bodyException != null ? bodyException.ToString() : "[Client Closed Connection]");
                    // There is no pooled block to release on this path, so failure only logs and
                    // disconnects.
                    m_connection.Disconnect();
                    return;
                }

                //
                // Body chunk received
                //
                bufferReadBytes += readBodyThisTime;

                // Here the offsets start at 0 because the array belongs to this message alone.
                if (bufferReadBytes < bufferNeedBytes)
                {
                    //
                    // Keep reading more of the body
                    //
                    m_connection.BeginRead(body_buffer, bufferReadBytes, bufferNeedBytes - bufferReadBytes, readBodyAction);
                }
                else if (bufferReadBytes == bufferNeedBytes)
                {
                    //
                    // Pass message received to the incoming message callback
                    //
                    m_dataCallback(body_buffer, 0, messageLength);
                }
            };

            //
            // Initiate message reading..
            //
            m_connection.BeginRead(body_buffer, bufferReadBytes, bufferNeedBytes - bufferReadBytes, readBodyAction);
        }

        /// <summary>
        /// Header-slab blocks must hold at least 4 bytes. The message slab's BlockSize is the
        /// largest body length ReadHeader accepts.
        /// </summary>
        private SlabBufferManager m_headerSlab;
        private SlabBufferManager m_messageSlab;

        /// <summary>
        /// All reads and every disconnect go through this one connection.
        /// </summary>
        private AsyncTcpSslConnection m_connection;
        private string m_id;
        private SessionLogger m_logger;

        /// <summary>
        /// Invoked once for each fully received message body.
        /// </summary>
        private Action<byte[], int, int> m_dataCallback;
    }
}
