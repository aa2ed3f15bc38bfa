/*
 * Handles relayed RPC requests: gathers a request's chained DataMessages, passes the bytes through
 * Zipper.UnZipIf, and reads a JSON call description. It runs the method through
 * RpcHostEndpointRegistrar, with RpcClientCertificate placed on the security context only for that
 * call. It then writes a flag-plus-string reply, compresses it when large enough, and sends it
 * back to the connector that sent the request. Failures while executing or replying are logged and
 * produce no reply.
 */
using System;
using System.IO;
using System.IO.Compression;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Dravonex.TcpRelay.Common;
using Zalmevik.Dravonex.TcpRelay.Host;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using Newtonsoft.Json;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;

namespace Zalmevik.Cloud.Core.ADProxy
{
    class SimpleRelayHost: TcpRelayHost
    {
        // Set by the host passing in the peer certificate
        internal X509Certificate2 RpcClientCertificate { get; set; }

        /// <summary>
        /// The relay thread pool size comes from RelayHost.ThreadPoolSize, defaulting to 0.
        /// </summary>
        public SimpleRelayHost(string host, int port, string myId, string accessKey, string expectedHostCertHash) : 
            base(host, port, myId, accessKey, expectedHostCertHash, Settings.GetInt("RelayHost.ThreadPoolSize", 0)) { }

        // Called when a message arrives for theHost
        protected override void OperationHandler(string operationId)
        {
            byte[] remainingBytes = null;
            string sourceConnectorId = null;
            long msgSentTime = 0;

            using (var completeMessage = new MemoryStream())
            {
                // Take blocks until the first message of the operation arrives; its source id and
                // send time are kept for the reply and the RPC call.
                DataMessage message = GetReceiveQueue(operationId).Take() as DataMessage;
                sourceConnectorId = message.SourceId;
                msgSentTime = message.MessageSendTime;
                completeMessage.Write(message.Buffer, 0, message.Buffer.Length);
                
                // Accumulate messages until the last one no longer indicates a continuation (handles > 64K messages)
                if (message.Continues)
                {
                    ControlMessage continuation;
                    int number = 0;
                    bool anotherPleaseMrPostman = false;

                    // Each continuation is waited for up to RelayHost.MaxWaitContinue
                    // milliseconds, 30000 by default. A timeout drops the whole operation with no
                    // reply.
                    do
                    {
                        // number advances only when logging is not suppressed, since it is used
                        // only in this message.
                        if (!m_suppressLogging) m_logger.DebugFormat("Message for {0} indications continuation, fetching continue #{1}", operationId, number++);

                        if (GetReceiveQueue(operationId).TryTake(out continuation, Settings.GetInt("RelayHost.MaxWaitContinue", 30000)))
                        {
                            // handle the chained data
                            DataMessage msg = continuation as DataMessage;
                            completeMessage.Write(msg.Buffer, 0, msg.Buffer.Length);
                            anotherPleaseMrPostman = msg.Continues;
                        }
                        else
                        {
                            m_logger.WarnFormat("Continuation for {0} not received within max wait time, dropping.", operationId);
                            return;
                        }
                    } while (anotherPleaseMrPostman == true);
                }

                // All messages are chained into one now
                remainingBytes = completeMessage.ToArray();
            }

            // The assembled bytes are read back as a length-prefixed UTF-8 string, the form
            // BinaryReader.ReadString expects.
            using (var XLargeBuffer = new MemoryStream(Zipper.UnZipIf(remainingBytes), false))
            using (var reader = new BinaryReader(XLargeBuffer, Encoding.UTF8, true))
            {
                try
                {
                    // The call description must carry Method, CallInfo and Args fields, which are
                    // handed to ExecuteJsonMethod with the original send time.
                    var apiCallData = JsonConvert.DeserializeObject<DataEntity>(reader.ReadString());
                    
                    if (RpcClientCertificate != null) {
                        CustomSecurityContext.Current.Certificates.Add(RpcClientCertificate);
                    }

                    // Always deserializing strings as they come from CfwPublicApi/Client service to the client
                    string json_result;
                    try
                    {
                        json_result = ((RpcHostEndpointRegistrar)RpcHostEndpointRegistrar.Endpoint).ExecuteJsonMethod(
                            apiCallData.Get("Method"),
                            apiCallData.Get("CallInfo"),
                            apiCallData.Get("Args"),
                            msgSentTime);
                    }
                    finally
                    {
                        // Cleared even if ExecuteJsonMethod throws, so the certificate does not
                        // stay on the pooled thread's context.
                        CustomSecurityContext.Current.Certificates.Clear();
                    }

                    using (var outBuffer = new MemoryStream())
                    using (var writer = new BinaryWriter(outBuffer, Encoding.UTF8, true))
                    {
                        // Reply layout is a boolean flag, then the length-prefixed result string
                        // only when it is non-null, so a null result is a single false byte.
                        writer.Write(json_result != null);
                        if (json_result != null)
                            writer.Write(json_result);
                        writer.Flush();
                        
                        byte[] buffer = outBuffer.ToArray();
                        byte[] sendBuffer = buffer;

                        // This only makes sense for large buffers
                        if (Settings.GetBool("TcpRelay.CompressReply", true) &&
                                    buffer.Length >= Settings.GetInt("TcpRelay.CompressMinSize", 1 << 10))
                        {
                            // Compression applies when TcpRelay.CompressReply is on (default true)
                            // and the reply is at least TcpRelay.CompressMinSize bytes, 1024 by
                            // default. For example, an 800-byte reply is sent uncompressed.
                            sendBuffer = Zipper.Zip(buffer, CompressionLevel.Fastest);
                        }
                        // The counter adds the original length minus the sent length, which is
                        // zero when the reply was not compressed.
                        LintBall.Build("TcpRelayHost").Get("Reply/BytesSaved", Lint.Style.INCREMENTING).Deposit(buffer.Length - sendBuffer.Length);

                        SendReplyMessage(operationId, sourceConnectorId, sendBuffer, 0, sendBuffer.Length);
                    }
                } catch (Exception ex)
                {
                    // Errors from deserializing, executing or sending are only logged, so the
                    // requesting connector receives no reply for this operation.
                    m_logger.WarnFormat("Unable to reply to message: {0} => {1}", operationId, ex);
                }
            }
        }
    }
}
