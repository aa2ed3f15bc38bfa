/*
 * Handles one received datagram, from parsing to reply bytes. Execute parses the packet, looks up
 * the sender among the configured clients and requires a client secret. For Access-Request only,
 * it asks the cloud through the server's engine to authenticate the user or answer a challenge.
 * The cloud's ReplyCommand selects an accept, reject or challenge reply that carries the request's
 * ID. Execute copies any ProxyState attributes into that reply before Protocol signs it with the
 * same secret. m_client is set in Execute and later read by GetDoctoredReplyMessage, so the build
 * methods depend on Execute running first.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.Interfaces;
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Zalmevik.Cloud.Core.RadiusServer
{
    internal class Request
    {
        private const int AUTHENTICATOR_LENGTH = 16;

        private IPEndPoint      m_sender;
        private byte[]          m_payload;
        private Server          m_server;
        private DataEntity      m_client;

        internal Request(IPEndPoint sender, byte[] payload, Server server)
        {
            InternalContract.IsNotNull(sender, nameof(sender));
            InternalContract.IsNotNull(server, nameof(server));
            InternalContract.IsNotNull(payload, nameof(payload));

            m_sender = sender;
            m_server = server;
            m_payload = payload;
            m_client = null;
        }

        /// <summary>
        /// Returns the signed reply packet, or null when the request is discarded, unsupported,
        /// cancelled, answered with NoResponse, or throws. Every exception, parse errors included,
        /// is logged and swallowed here.
        /// </summary>
        internal byte[] Execute(CancellationToken cancelToken)
        {
            try
            {
                RadiusOperation request = Protocol.ReadRequest(m_payload);
                m_server.m_logger.DebugFormat("Request: received: {0}, sender: {1}", request.Command, m_sender.Address);

                m_client = m_server.Engine.GetClient(m_sender.Address);

                if (m_client == null)
                {
                    m_server.m_logger.WarnFormat("Request: sender {0} is not a known client; request discarded: {1}",
                                                 m_sender.Address, request);
                    return null;
                }

                // The same secret later decodes the password and signs the reply, so a request
                // without one is dropped instead of answered.
                string secret = m_client.Get(RadiusConfig.Fields.ClientSecret);
                if (string.IsNullOrEmpty(secret))
                {
                    m_server.m_logger.WarnFormat("Request: client {0} has no secret; request discarded: {1}",
                                                 m_sender.Address, request);
                    return null;
                }

                m_server.m_logger.DebugFormat("Request {0} from client {1}", request, m_sender.Address);

                RadiusOperation reply = null;
                switch (request.Command)
                {
                    case RadiusCommand.AccessRequest:
                        reply = ProcessAccessRequest(request, m_client, cancelToken);
                        break;
                    default:
                        m_server.m_logger.WarnFormat("Request: Unsupported request command: {0}.", request.Command);
                        break;
                }

                if (reply != null)
                {
                    // ProxyState attributes are copied unchanged and in their original order,
                    // after the reply's own attributes.
                    foreach(AVP avp in request.Args.Where(avp => avp.Type == AvpId.ProxyState))
                    {
                        reply.Args.Add(avp);
                    }

                    m_server.m_logger.DebugFormat("Reply with {0} for request from {1}: {2}", reply, m_sender.Address, request);
                    return Protocol.MarshalReply(reply, request.Authenticator, secret); 
                }

                return null;  
            }
            catch (System.Exception exc)
            {
                m_server.m_logger.WarnFormat("Exception parsing request from {0}: {1}", m_sender.Address, exc);
                return null;
            }
        }

        /// <summary>
        /// Builds a text fingerprint from each attribute's type and hex bytes, then the ID,
        /// authenticator and command, and hashes it with Murmur2. A retransmitted packet with the
        /// same ID, authenticator and attributes gives the same value, which is sent to the cloud
        /// as "Hash".
        /// </summary>
        private ulong HashRequest(RadiusOperation request)
        {
            var hashString = new StringBuilder();
    
            foreach(var arg in request.Args)
            {
                // Uses the re-encoded bytes, taking attributes in the order they appeared in the
                // packet.
                hashString.AppendLine($"{arg.Type}-{System.BitConverter.ToString(arg.GetBytes())}");
            }

            hashString.AppendLine($"{"ID"}-{request.ID}");
            hashString.AppendLine($"{"Authenticator"}-{System.BitConverter.ToString(request.Authenticator)}");
            hashString.AppendLine($"{"Command"}-{request.Command}");

            return hashString.ToString().GetMurmur2Hash();
        }

        private RadiusOperation ProcessAccessRequest(RadiusOperation request, DataEntity client, CancellationToken cancelToken)
        {
            m_server.m_logger.DebugFormat("AccessRequest: Processing: {0}", request);

            // Only the first UserName attribute is used. If it is missing, the result is a plain
            // reject with no message.
            var nameArg = request.Args.Find(avp => avp.Type == AvpId.UserName) as AVPText;
            if (nameArg == null)
            {
                m_server.m_logger.WarnFormat("AccessRequest: no user!");
                return BuildAccessReject(request, null);
            }

            var userName = nameArg.Text;
            var passwordArg = request.Args.Find(avp => avp.Type == AvpId.UserPassword) as AVPBlob;
            if (passwordArg == null)
            {
                m_server.m_logger.WarnFormat("AccessRequest: no password!");
                return BuildAccessReject(request, null);
            }

            ulong requestHash = HashRequest(request);

            // The password is recovered locally with the client secret, and the cloud receives it
            // as plain text.
            var password = DecodePassword(passwordArg.Blob, request.Authenticator, client.Get(RadiusConfig.Fields.ClientSecret, string.Empty));
            DataEntity cloudResult = null;
            var stateArg = request.Args.Find(avp => avp.Type == AvpId.State) as AVPText;
            // A State attribute means the client is answering an earlier Access-Challenge. Its
            // text goes to the cloud as the state id, instead of starting a new authentication.
            if (stateArg != null)
            {
                m_server.m_logger.DebugFormat("AccessRequest: State: {0}, call cloud to challenge user: {1}.", stateArg.Text, userName);
                cloudResult = m_server.Engine.Challenge(m_sender.Address, stateArg.Text, userName, password, requestHash);
            }
            else
            {
                m_server.m_logger.DebugFormat("AccessRequest: call cloud to authenticate user: {0}.", userName);
                cloudResult = m_server.Engine.Authenticate(m_sender.Address, userName, password, requestHash);
            }

            // Checked after the cloud call returns, so a cancelled request sends nothing even if
            // the cloud did answer.
            if (cancelToken.IsCancellationRequested)
            {
                m_server.m_logger.WarnFormat("AccessRequest: Canceled; returning NULL.");
                return null;
            }

            if (cloudResult == null)
            {
                m_server.m_logger.WarnFormat("AccessRequest: No reply from cloud; failing!");
                return BuildAccessReject(request, null);
            }

            m_server.m_logger.DebugFormat("AccessRequest: result: {0}", cloudResult.Dump());
            RadiusOperation reply = null;
            // A result without ReplyCommand counts as AccessReject.
            var command = cloudResult.Get<RadiusCommand>(RadiusReply.Fields.ReplyCommand, RadiusCommand.AccessReject);
            switch (command)
            {
                case RadiusCommand.AccessAccept:
                    reply = BuildAccessAccept(request, cloudResult);
                    break;
                case RadiusCommand.AccessReject:
                    reply = BuildAccessReject(request, cloudResult);
                    break;
                case RadiusCommand.AccessChallenge:
                    reply = BuildAccessChallenge(request, cloudResult);
                    break;
                // NoResponse leaves reply null, so Execute sends nothing back.
                case RadiusCommand.NoResponse:
                    reply = null;
                    break;
                default:
                    m_server.m_logger.WarnFormat("AccessRequest: Unsupported reply command: {0}; will reject.", command);
                    reply = BuildAccessReject(request, cloudResult);
                    break;
            }

            return reply;
        }

        private RadiusOperation BuildAccessAccept(RadiusOperation request, DataEntity cloudResult) 
        {
            RadiusOperation reply = new RadiusOperation(RadiusCommand.AccessAccept, request);

            // With a null cloud result, the accept carries no attributes at all.
            if (cloudResult != null)
            {
                if (cloudResult.Has(RadiusReply.Fields.ReplyMsg))
                {
                    reply.Args.Add(new AVPText 
                    {
                        Type = AvpId.ReplyMessage,
                        Text = GetDoctoredReplyMessage(cloudResult)
                    });
                }

                // ServiceType and FramedProtocol are echoed from the request only when present.
                // FramedProtocol also adds FramedRouting 0 and FramedIPXNetwork 0xFFFFFFFE.
                var serviceType = request.Args.Find(avp => avp.Type == AvpId.ServiceType) as AVPInteger;
                if (serviceType != null)
                {
                    reply.Args.Add(new AVPInteger
                    {
                        Type = AvpId.ServiceType, 
                        Value = serviceType.Value 
                    });
                }

                var protocolType = request.Args.Find(avp => avp.Type == AvpId.FramedProtocol) as AVPInteger;
                if (protocolType != null)
                {
                    reply.Args.Add(new AVPInteger
                    {
                        Type = AvpId.FramedProtocol, 
                        Value = protocolType.Value
                    });

                    reply.Args.Add(new AVPInteger
                    {
                        Type = AvpId.FramedRouting, 
                        Value = 0 
                    });

                    reply.Args.Add(new AVPInteger
                    {
                        Type = AvpId.FramedIPXNetwork,
                        Value = 0xFFFFFFFE
                    });
                }
            }

            return reply;
        }

        /// <summary>
        /// Rejects built from local failures pass a null result, so they carry no ReplyMessage.
        /// </summary>
        private RadiusOperation BuildAccessReject(RadiusOperation request, DataEntity cloudResult)
        {
            RadiusOperation reply = new RadiusOperation(RadiusCommand.AccessReject, request);

            if (cloudResult != null)
            {
                if (cloudResult.Has(RadiusReply.Fields.ReplyMsg))
                {
                    reply.Args.Add(new AVPText 
                    {
                        Type = AvpId.ReplyMessage, 
                        Text = GetDoctoredReplyMessage(cloudResult)
                    });
                }
            }

            return reply;
        }

        private RadiusOperation BuildAccessChallenge(RadiusOperation request, DataEntity cloudResult)
        {
            RadiusOperation reply = new RadiusOperation(RadiusCommand.AccessChallenge, request);

            if (cloudResult != null)
            {
                // State is always added, with empty text when the cloud gave no ChallengeState.
                // The client's next Access-Request will therefore take the Challenge path.
                reply.Args.Add(new AVPText
                {
                    Type = AvpId.State,
                    Text = cloudResult.Get<string>(RadiusReply.Fields.ChallengeState, string.Empty)
                });

                if (cloudResult.Has(RadiusReply.Fields.ChallengeTimeout))
                {
                    // ChallengeTimeout is sent to the client as the SessionTimeout attribute.
                    reply.Args.Add(new AVPInteger
                    {
                        Type = AvpId.SessionTimeout,
                        Value = (uint)cloudResult.Get<int>(RadiusReply.Fields.ChallengeTimeout)
                    });
                }

                if (cloudResult.Has(RadiusReply.Fields.ReplyMsg))
                {
                    reply.Args.Add(new AVPText
                    {
                        Type = AvpId.ReplyMessage, 
                        Text = GetDoctoredReplyMessage(cloudResult)
                    });
                }
            }

            return reply;
        }

        /// <summary>
        /// Returns the ReplyMsg text, or null when ReplyMsg is absent. When the client's
        /// ClientAllowNewLinesInPrompts is false, each "\n" is replaced by two spaces, so
        /// "Enter\ncode" becomes "Enter  code". The setting defaults to true, and with no m_client
        /// the text is left as is.
        /// </summary>
        private string GetDoctoredReplyMessage(DataEntity cloudResult)
        {
            if (cloudResult.Has(RadiusReply.Fields.ReplyMsg))
            {
                string replyMessage = cloudResult.Get(RadiusReply.Fields.ReplyMsg);
                if (m_client != null && !m_client.Get(RadiusConfig.Fields.ClientAllowNewLinesInPrompts, true))
                {
                    replyMessage = replyMessage.Replace("\n", "  ");
                }
                return replyMessage;
            }

            return null;
        }

        /// <summary>
        /// Reverses RADIUS User-Password hiding: each 16-byte block is XORed with MD5(secret +
        /// previous ciphertext block), and the first block uses the request authenticator in place
        /// of a previous block. For a 32-byte blob, the first round hashes the secret plus the
        /// authenticator, and the second hashes the secret plus the first 16 cipher bytes.
        /// </summary>
        private string DecodePassword(byte[] hash, byte[] ra, string secret)
        {
            var md5 = System.Security.Cryptography.MD5.Create();
            byte[] secretBytes = Encoding.UTF8.GetBytes(secret);
            byte[] chainCipher = new byte[AUTHENTICATOR_LENGTH];
            Array.Copy(ra, chainCipher, AUTHENTICATOR_LENGTH);
            string password = string.Empty;
            int i = 0;
            while(i < hash.Length)
            {
                // Compute hashes until we have enough payload to format the next 128 bits of password
                byte[] intermediate = new byte[secretBytes.Length + AUTHENTICATOR_LENGTH];
                Array.Copy(secretBytes, 0, intermediate, 0, secretBytes.Length);
                Array.Copy(chainCipher, 0, intermediate, secretBytes.Length, AUTHENTICATOR_LENGTH);

                byte[] bHash = md5.ComputeHash(intermediate);

                // save the next chain
                Array.Copy(hash, i, chainCipher, 0, AUTHENTICATOR_LENGTH);

                // The next round's key was copied from this ciphertext block just before this
                // line. Select runs lazily, so i only advances by 16 inside ToArray on the next
                // line, and each block is decoded to text separately.
                var bEnc = bHash.Select(b => (byte)(b ^ hash[i++]));
                string sEnc = Encoding.UTF8.GetString(bEnc.ToArray());
                password += sEnc;
            }

            // remove any padding
            password = password.TrimEnd('\0');
            return password;
        }
    }
}
