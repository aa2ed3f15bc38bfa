/*
 * Host side of a TCP relay. It connects to the relay service, registers itself with a host hello,
 * and then passes each new incoming data operation to an abstract handler that a subclass
 * supplies. A control message for an operation that already has a receive queue is appended to
 * that queue. A data message for an unknown operation creates the queue, seeds it with that
 * message, and runs InnerProcessIncomingMessage on a thread-pool item, a dedicated worker or
 * inline, depending on m_dequeueMode. Start resizes the shared message slab and initializes the
 * dedicated worker once the hello response arrives.
 */
using System;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.TcpRelay.Common;

namespace Zalmevik.Dravonex.TcpRelay.Host
{
    public abstract class TcpRelayHost : TcpRelayServiceClient
    {
        /// <summary>
        /// Created only by the constructor that takes numDedicatedThreads, and only when that count
        /// is positive; otherwise it stays null.
        /// </summary>
        private AsyncProducerConsumer<DataMessage> m_worker;

        /// <summary>
        /// Receives the id of a new data operation whose first message is already in its receive
        /// queue; the subclass is expected to send the reply, for example through SendReplyMessage.
        /// </summary>
        protected abstract void OperationHandler(string operationId);

        protected enum DequeueThreadMode
        {
            DedicatedThreads,
            QueueUserWorkItem,
            Synchronous
        }

        /// <summary>
        /// Default mode; the dedicated-thread constructor changes it, and since the field is
        /// protected a subclass may also set it.
        /// </summary>
        protected DequeueThreadMode m_dequeueMode = DequeueThreadMode.QueueUserWorkItem;

        public TcpRelayHost(string host, int port, string myId, string accessKey, string expectedHostCertHash) : base(host, port, accessKey, expectedHostCertHash, myId)
        {
        }

        /// <summary>
        /// A numDedicatedThreads of zero or less keeps the QueueUserWorkItem default and creates no
        /// worker.
        /// </summary>
        public TcpRelayHost(string host, int port, string myId, string accessKey, string expectedHostCertHash, int numDedicatedThreads) : base(host, port, accessKey, expectedHostCertHash, myId)
        {
            if (numDedicatedThreads > 0)
            {
                m_dequeueMode = DequeueThreadMode.DedicatedThreads;
                m_worker = new AsyncProducerConsumer<DataMessage>("TcpRelayHost.Operations", InnerProcessIncomingMessage, numDedicatedThreads);
            }
        }

        public override void Start(int millisecondsTimeout)
        {
            Connect();

            // registration, authenticate as the host
            try
            {
                // The reply callback handles three cases: a HelloResponse is accepted, any other
                // message type is rejected, and a null reply is treated as a timeout.
                StartControlOperation(new HostHello(m_id, m_accessKey), millisecondsTimeout, (opid, reply) =>
                {
                    if (reply is HelloResponse)
                    {
                        HelloResponse hr = reply as HelloResponse;
                        m_maxMessageSize = hr.MaxMessageSize;
                        m_serverVersion = hr.ServiceVersion;
                        // The static slab is rebuilt only when the server's maximum message size
                        // differs from its current block size, so pooled buffers match the
                        // server's limit.
                        if (m_maxMessageSize != s_messageSlab.BlockSize)
                        {
                            s_messageSlab.ReInit(m_maxMessageSize, 8);
                        }
                    } 
                    else if (reply!=null)
                    {
                        // received connection without expected welcome message
                        throw new Exception(string.Format("Expected hello response, but got: {0}", reply.MessageType));
                    }
                    else
                    {
                        throw new TimeoutException();
                    }
                    // The worker starts only after a valid hello response, so dedicated threads
                    // begin consuming after registration.
                    if (m_worker != null)
                    {
                        m_worker.Initialize();
                    }
                    return false;
                });
            }
            catch (Exception e)
            {
                // Any exception reaching here drops the connection and rethrows with the original
                // exception text included.
                m_connection.Dispose();
                m_connection = null;
                throw new Exception(string.Format("Unable to connect to relay service: {0}", e));
            }
        }

        protected void SendReplyMessage(string operationId, string targetId, byte[] buffer, int offset, int length)
        {
            // Sends under the same operation id, with this host's id as the source and targetId as
            // the destination.
            SendDataMessage(false, operationId, targetId, m_id, buffer, offset, length);
        }

        /// <summary>
        /// Runs one incoming data operation whose receive queue already holds the first message:
        /// lets the subclass handle it, and always closes the queue afterwards, even
        /// if the handler throws.
        /// </summary>
        private void InnerProcessIncomingMessage(DataMessage message)
        {
            // note: we assume the handler will always finish up sending the reply message
            try
            {
                OperationHandler(message.OperationId);
            }
            catch (Exception ex)
            {
                m_logger.DebugFormat("Operation handler threw: {0}", ex);
                // On handler failure, a payload-less DataMessage carrying the exception text goes
                // back to the operation's source.
                SendMessage(new DataMessage(message.OperationId, message.SourceId, m_id, null, 0, 0, false, ex.ToString()));
            }
            finally
            {
                // The queue is closed in every case, so a later message with the same id starts a
                // new operation.
                CloseReceiveQueue(message.OperationId);
            }
        }

        /// <summary>
        /// may be called by base class on receipt of responses:
        /// queue them for processing by request thread
        /// </summary>
        /// <param name="message"></param>
        protected override void ProcessIncomingControlMessage(ControlMessage message)
        {
            try
            {
                // An existing queue means the operation is already being handled, so the message
                // goes to the thread reading that queue.
                var q = GetReceiveQueue(message.OperationId);
                if (q != null)
                {
                    q.Add(message);
                }
                else
                {
                    // create operation
                    switch (message.MessageType)
                    {
                        case ControlMessage.MessageTypeEnum.Data:
                            switch (m_dequeueMode)
                            {
                                case DequeueThreadMode.QueueUserWorkItem:
                                    // The queue is created and seeded before the work item is
                                    // scheduled, so the handler finds the first message when it
                                    // reads.
                                    GetOrCreateReceiveQueue(message.OperationId).Add(message);
                                    Threading.QueueUserWorkItem(() => InnerProcessIncomingMessage(message as DataMessage), "ProcessIncomingControlMessage");
                                    break;
                                case DequeueThreadMode.DedicatedThreads:
                                    // If no worker exists, the message is dropped without creating
                                    // a queue.
                                    if (m_worker != null)
                                    {
                                        GetOrCreateReceiveQueue(message.OperationId).Add(message);
                                        m_worker.Produce(message as DataMessage);
                                    }
                                    break;
                                case DequeueThreadMode.Synchronous:
                                    GetOrCreateReceiveQueue(message.OperationId).Add(message);
                                    InnerProcessIncomingMessage(message as DataMessage);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            m_logger.WarnFormat("Dropping incoming control message for non-existent channel: {0}", message.OperationId);
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are only logged, so this method does not throw to its caller.
                m_logger.WarnFormat("Unexpected issue during message processing, continuing, but with suspicion: {0}", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The base is disposed first; the worker is stopped and released afterwards, and only
            // on explicit disposal.
            base.Dispose(disposing);

            if (disposing)
            {
                if (m_worker != null)
                {
                    m_worker.Stop();
                    m_worker = null;
                }
            }
        }
    }
}
