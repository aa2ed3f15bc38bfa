/*
 * Relays passcode checks to named external RADIUS servers and turns each reply into a DataEntity
 * holding a result and a localisation message key. ConfigConnector fills a static table of servers
 * keyed by name and sets a static enabled flag, and every instance shares both. Each
 * authentication call checks the flag first. It then copies the named server's settings into
 * instance fields, builds a request with host address and identifier attributes, awaits the reply
 * and verifies its authenticator before reporting success. The V2 path also carries RADIUS State
 * between challenge rounds as base64 text, while the V1 wrapper strips that token from its result.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Core.Net;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using FP.Radius;
using log4net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Zalmevik.Cloud.Core.ProxyExternalRadius
{
    public class ExternalRadius : CloudOnlyRpcController, IRadiusServerRpc, IConnectorConfigurator
    {
        private static readonly ILog s_logger = LogManager.GetLogger("ExternalRadius");
        /// <summary>
        /// Configured servers keyed by display name. The table is static, so a ConfigConnector call
        /// on any instance replaces what every instance sees. Entries are stored exactly as given,
        /// shared secret included.
        /// </summary>
        private static readonly Dictionary<string, DataEntity> s_servers = new Dictionary<string, DataEntity>();
        /// <summary>
        /// Starts false, so authentication reports failure until ServiceManager.Start or a
        /// configuration with the enabled field set turns it on.
        /// </summary>
        private static bool s_clientServiceEnabled = false;
        public static bool ClientServiceEnabled
        {
            get { return s_clientServiceEnabled; }
            // Written by ServiceManager on start and stop and by ConfigConnector. Each write is
            // logged, even when the value does not change.
            internal set
            {
                s_clientServiceEnabled = value;
                s_logger.DebugFormat("{0} {1}", s_clientServiceEnabled ? "Enabling" : "Disabling", "ExternalRadiusService");
            }
        }

        /// <summary>
        /// Settings for the current call, overwritten from the server entry at the start of each
        /// authentication. The initial values match the defaults used when an entry lacks a field.
        /// </summary>
        private string m_host;
        private string m_sharedSecret;
        private uint m_port = 1812;
        private int m_recvTimeoutMillis = 5000;
        private int m_maxAttempts = 1;

        public ExternalRadius()
        {
        }

        #region obsolete

        /// <summary>
        /// Forwards to ConfigConnector after logging a warning, so it throws and changes shared
        /// state exactly as that method does.
        /// </summary>
        public void SetServerConfig(DataEntity config)
        {
            s_logger.WarnFormat("SetServerConfig is deprecated. Next time please call ICoreProxy.Config.", Array.Empty<object>());
            ConfigConnector(config);
        }
        #endregion

        #region IConnectorConfigurator implementation

        public string GetConnectorConfiguratorTypeName()
        {
            return "RadiusServer";
        }

        public void ConfigConnector(DataEntity config)
        {
            Contract.IsNotNull(config, "config");

            // The dump is made from a deep copy with shared secrets replaced, so the live
            // configuration keeps its secrets.
            s_logger.DebugFormat("SetServerConfig called with config: {0}", SanitizedConfigDump(config));

            // The flag is applied before the servers field is checked. A configuration without
            // servers therefore still changes it, even though the call then throws. A missing
            // field gives false.
            ClientServiceEnabled = config.Get(RadiusConfig.Fields.HostExternalRadiusEnabled, false);
            if (config.Has(RadiusConfig.Fields.Servers))
            {
                // The table is replaced only when a servers field is present. A configuration
                // without one leaves the old table in place and throws below.
                s_servers.Clear();
                foreach (DataEntity server in config.Get<List<DataEntity>>(RadiusConfig.Fields.Servers))
                {
                    s_logger.DebugFormat("Setting RADIUS server config for \"{0}\", using host at {1}",
                        server.Get<string>(RadiusConfig.ServerFields.HostDisplayName),
                        server.Get<string>(RadiusConfig.ServerFields.HostAddress));

                    // Add throws on a repeated or null display name. Because the table was already
                    // cleared, the entries added before that point remain and later ones are never
                    // added. Example: names [A, B, A] leave A and B in the table, then the call
                    // throws.
                    s_servers.Add(server.Get<string>(RadiusConfig.ServerFields.HostDisplayName), server);
                }
            }
            else
            {
                throw new ArgumentException("Server configuration empty or missing.");
            }
        }

        #endregion

        #region IRadiusServerRpc implementation

        /// <summary>
        /// Blocks on the async path and then drops the response token, so V1 callers get only the
        /// result and message fields. Exceptions from the async path reach the caller wrapped in an
        /// AggregateException through Result.
        /// </summary>
        public DataEntity AuthenticateUserByPasscode(string radiusName, string userId, string passcode)
        {
            var result = AuthenticateUserByPasscodeAsync(radiusName, userId, passcode).Result;
            result.Remove(ExternalRadiusReply.Fields.ResponseToken.ToString()); // sessionInfo not needed for V1 authentication.
            return result;
        }

        /// <summary>
        /// A disabled service gives AuthenticationFailed. An unknown name, or a missing host or
        /// secret, throws InvalidOperationException. No reply gives ServerUnreachable. Otherwise
        /// the reply type and the authenticator check choose the result.
        /// </summary>
        private async Task<DataEntity> AuthenticateUserByPasscodeAsync(string radiusName, string userId, string passcode)
        {
            var externalRadiusReply = new DataEntity();

            // If the service is disabled or client connectivity is disabled, report failure.
            if (!ClientServiceEnabled)
            {
                s_logger.Debug("Authentication called while service is disabled, returning authentication failure.");
                externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationFailed);
                externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Failed");
                return externalRadiusReply;
            }

            // Looks up the exact display name stored by ConfigConnector. Missing fields fall back
            // to an empty host or secret, port 1812, a 5000 ms timeout and one attempt.
            if (s_servers.ContainsKey(radiusName))
            {
                var server = s_servers[radiusName];
                m_host = server.Get(RadiusConfig.ServerFields.HostAddress, "");
                m_sharedSecret = server.Get(RadiusConfig.ServerFields.HostSharedSecret, "");
                m_port = server.Get<uint>(RadiusConfig.ServerFields.HostPort, 1812);
                m_recvTimeoutMillis = server.Get(RadiusConfig.ServerFields.ReceiveTimeout, 5000);
                m_maxAttempts = server.Get(RadiusConfig.ServerFields.MaxAttempts, 1);
                s_logger.DebugFormat("Looked up RADIUS server info using name \"{0}\": actual host is {1}", radiusName, m_host);
            }
            else
            {
                s_logger.WarnFormat("Supplied RADIUS server name \"{0}\" is not a configured server.", radiusName);
                // Clearing host and secret makes the check below throw, so an unknown name is an
                // exception rather than a failure result.
                m_host = null;
                m_sharedSecret = null;
            }

            // Also reached for a known server whose entry lacks an address or secret, because
            // those fields default to empty strings.
            if (string.IsNullOrEmpty(m_host) || string.IsNullOrEmpty(m_sharedSecret))
            {
                throw new InvalidOperationException("Host and/or shared secret must be set.");
            }

            // Only check for PAP, then only build a client if we're going to use it.
            RadiusClient rc = new RadiusClient(m_host, m_sharedSecret, m_recvTimeoutMillis,
                                               m_port,
                                               1813,
                                               null);
            // Builds the request packet from the user name and passcode. Nothing is sent until
            // SendAndReceivePacket.
            RadiusPacket authPacket = rc.Authenticate(userId, passcode);

            // Host addresses and identifier go on after the request is built and before it is
            // sent.
            AddRequiredAttributes(authPacket);

            // Send the packet and block for a response.
            RadiusPacket response = await rc.SendAndReceivePacket(authPacket, m_maxAttempts);

            // If the response is null, the system is unreachable, either because it doesn't exist, or a failure, 
            // or that transient failures can't recover within the window given.
            if (response == null)
            {
                externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.ServerUnreachable);
                externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Unreachable");
                s_logger.WarnFormat("External RADIUS server named {0} is currently unreachable or not responding.", radiusName);
                return externalRadiusReply;
            }

            switch (response.PacketType)
            {
                case RadiusCode.ACCESS_ACCEPT:
                    // Checks the reply's Response Authenticator against the request using the
                    // shared secret. An accept that fails this check is never reported as success.
                    if (rc.VerifyAuthenticator(authPacket, response))
                    {
                        // The passcode is valid.
                        s_logger.DebugFormat("Authentication successful for username {0} on server {1}", userId, radiusName);
                        externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationSuccessful);
                    }
                    else
                    {
                        // The accept could not be verified, so surface it as "Unreachable", since the backend failed.
                        s_logger.WarnFormat("Authenticator check for RADIUS server named {0} failed. Ensure the shared secret is configured correctly.", radiusName);
                        externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationFailed);
                        externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Unreachable");
                    }
                    break;

                case RadiusCode.ACCESS_CHALLENGE:
                    // The RADIUS Server requires authentication via direct challenge.
                    LogStringifiedAuthMsg(radiusName, userId, response);
                    // V1 reports the challenge as incomplete but keeps neither the server's reply
                    // text nor its State, and this path never sends State on a later call.
                    externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationIncomplete);
                    externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Challenge");
                    break;

                case RadiusCode.ACCESS_REJECT:
                    // The passcode isn't valid.
                    LogStringifiedAuthMsg(radiusName, userId, response);
                    // If we're able to verify the authenticator signature, then the rejection is reported as a failure, otherwise
                    // we report it with the Unreachable message.
                    externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationFailed);
                    if (rc.VerifyAuthenticator(authPacket, response) == true)
                    {
                        // If the message is valid, then the info that was returned inside matters.
                        externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Failed");
                    }
                    else
                    {
                        // Otherwise, surface it as "Unreachable", since the backend failed.
                        s_logger.WarnFormat("Authenticator check for RADIUS server named {0} failed. Ensure the shared secret is configured correctly.", radiusName);
                        externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Unreachable");
                    }

                    break;

                default:
                    // Any other reply type counts as a failure with the generic failed message.
                    externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationFailed);
                    externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Failed");
                    break;
            }
            return externalRadiusReply;
        }

        /// <summary>
        /// Blocks the same way as V1 but returns the result unchanged, response token included.
        /// </summary>
        public DataEntity AuthenticateUserByPasscodeV2(string radiusName, string userId, string passcode, DataEntity radiusSessionInfo)
        {
            return AuthenticateUserByPasscodeAsyncV2(radiusName, userId, passcode, radiusSessionInfo).Result;
        }

        /// <summary>
        /// Follows the V1 flow and adds the State round trip. An incoming SessionId is decoded and
        /// sent as State, and a State in a challenge reply comes back base64-encoded as
        /// ResponseToken. Unverified accepts and rejects use the rejected key instead of the
        /// unreachable one, and unknown reply types use the unexpected key.
        /// </summary>
        private async Task<DataEntity> AuthenticateUserByPasscodeAsyncV2(string radiusName, string userId, string passcode, DataEntity radiusSessionInfo)
        {
            var externalRadiusReply = new DataEntity();

            // A null session object is replaced with an empty one, so the SessionId lookup below
            // reads the empty default instead of failing.
            radiusSessionInfo = radiusSessionInfo ?? new DataEntity();

            // If the service is disabled or client connectivity is disabled, report failure.
            if (!ClientServiceEnabled)
            {
                s_logger.Debug("Authentication called while service is disabled, returning authentication failure.");
                externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationFailed);
                externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Failed");
                return externalRadiusReply;
            }

            if (s_servers.ContainsKey(radiusName))
            {
                var server = s_servers[radiusName];
                m_host = server.Get(RadiusConfig.ServerFields.HostAddress, "");
                m_sharedSecret = server.Get(RadiusConfig.ServerFields.HostSharedSecret, "");
                m_port = server.Get<uint>(RadiusConfig.ServerFields.HostPort, 1812);
                m_recvTimeoutMillis = server.Get(RadiusConfig.ServerFields.ReceiveTimeout, 5000);
                m_maxAttempts = server.Get(RadiusConfig.ServerFields.MaxAttempts, 1);
                s_logger.DebugFormat("Looked up RADIUS server info using name \"{0}\": actual host is {1}", radiusName, m_host);
            }
            else
            {
                s_logger.WarnFormat("Supplied RADIUS server name \"{0}\" is not a configured server.", radiusName);
                m_host = null;
                m_sharedSecret = null;
            }

            if (string.IsNullOrEmpty(m_host) || string.IsNullOrEmpty(m_sharedSecret))
            {
                throw new InvalidOperationException("Host and/or shared secret must be set.");
            }

            // Build our client for transmitting the packet to the upstream RADIUS server.
            // Only check for PAP, then only build a client if we're going to use it.
            RadiusClient rc = new RadiusClient(m_host, m_sharedSecret, m_recvTimeoutMillis,
                                               m_port,
                                               1813,
                                               null);
            // The request is built here, and State is attached below before sending.
            RadiusPacket authPacket = rc.Authenticate(userId, passcode);

            AddRequiredAttributes(authPacket);

            // We need to marshal session information from the origin RADIUS request, which may have included
            // prior session/state data that needs to be included in an additional request to the origin RADIUS
            // server.  Add that session/state as an attribute "as-is" if it's present in the radiusSessionInfo instance after
            // decoding from base64.

            string sessionId = radiusSessionInfo.Get<string>("SessionId", "");
            if (!string.IsNullOrEmpty(sessionId))
            {
                s_logger.DebugFormat("Adding session ID to outgoing request ({0})", sessionId);
                // Decodes to raw bytes, the reverse of the encoding the challenge branch uses for
                // ResponseToken. Text that is not valid base64 throws a FormatException here,
                // before anything is sent.
                byte[] sessionBytes = Convert.FromBase64String(sessionId);
                authPacket.SetAttribute(new RadiusAttribute(RadiusAttributeType.STATE, sessionBytes));
            }

            // Logged after State is set, so the dump shows the request as it will be sent.
            s_logger.DebugFormat("Sending packet to external RADIUS:\n{0}", authPacket.RawData.ToHexDump());

            // Send the packet and block for a response
            RadiusPacket response = await rc.SendAndReceivePacket(authPacket, m_maxAttempts);

            // If the response is null, the system is unreachable, either because it doesn't exist, or a failure, 
            // or that transient failures can't recover within the window given.
            if (response == null)
            {
                externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.ServerUnreachable);
                externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Unreachable");
                s_logger.WarnFormat("External RADIUS server named {0} is currently unreachable or not responding.", radiusName);
                return externalRadiusReply;
            }

            // Logged before the type switch, so every reply, whatever its type, is recorded both
            // in hex and in decoded form.
            s_logger.DebugFormat("External RADIUS server returned:\n{0}", response.RawData.ToHexDump());
            LogStringifiedAuthMsg(radiusName, userId, response);

            switch (response.PacketType)
            {
                case RadiusCode.ACCESS_ACCEPT:
                    if (rc.VerifyAuthenticator(authPacket, response))
                    {
                        // The passcode is valid.
                        s_logger.DebugFormat("Authentication successful for username {0} on server {1}", userId, radiusName);
                        externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationSuccessful);
                    }
                    else
                    {
                        s_logger.WarnFormat("Authenticator check for RADIUS server named {0} failed. Ensure the shared secret is configured correctly.", radiusName);
                        externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationFailed);
                        // An unverified accept is reported as failed with the rejected message
                        // key.
                        externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Rejected");
                    }
                    break;

                case RadiusCode.ACCESS_CHALLENGE:
                    // The RADIUS Server requires authentication via direct challenge.  Attributes serve dual
                    // purpose here - some are "reply to user" content that must be sent back to the end user
                    // (out of band channel) per RADIUS spec.  Other attributes are for RADIUS protocol "session" state.
                    // These need not be shown to user but need to be marshalled and stored on behalf of the next 
                    // in line RADIUS request to the origin server.  

                    s_logger.DebugFormat("Authentication challenge for username {0} on server {1}", userId, radiusName);

                    externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationIncomplete);
                    externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Challenge");

                    // Only Reply-Message and State are read. With several of either, the last one
                    // wins, and a Reply-Message replaces the challenge key set above. Example: one
                    // Reply-Message "Enter code" plus one State yields ReplyMessage "Enter code"
                    // and the base64 State as ResponseToken.
                    foreach (var attribute in response.Attributes)
                    {
                        if (attribute.Type==RadiusAttributeType.REPLY_MESSAGE)
                            externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, attribute.Value.Trim());
                        else if (attribute.Type==RadiusAttributeType.STATE)
                        {
                            // Base64 keeps the raw State bytes intact inside a string field.
                            var base64AttrValue = Convert.ToBase64String(attribute.Data);
                            s_logger.DebugFormat("Found STATE in radius response, adding it to session data ({0}).", base64AttrValue);
                            externalRadiusReply.Set(ExternalRadiusReply.Fields.ResponseToken, Convert.ToBase64String(attribute.Data));
                         }
                    }
                    break;

                case RadiusCode.ACCESS_REJECT:
                    // The passcode isn't valid.
                    s_logger.DebugFormat("Authentication reject for username {0} on server {1}", userId, radiusName);
                    externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationFailed);
                    // A reject is reported as failed either way. The check only picks the message
                    // key: failed when verified, rejected when not.
                    if (rc.VerifyAuthenticator(authPacket, response))
                    {
                        // If the message is valid, then the info that was returned inside matters.
                        externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Failed");
                    }
                    else
                    {
                        s_logger.WarnFormat("Authenticator check for RADIUS server named {0} failed. Ensure the shared secret is configured correctly.", radiusName);
                        externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Rejected");
                    }
                    break;

                default:
                    // Any other reply type is logged with its type and reported with the
                    // unexpected message key.
                    s_logger.DebugFormat("Unexpected authentication response for username {0} on server {1}: {2}", userId, radiusName, response.PacketType);
                    externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyResult, ExternalRadiusResult.AuthenticationFailed);
                    externalRadiusReply.Set(ExternalRadiusReply.Fields.ReplyMessage, "_I18N_ExternalRadius_Unexpected");
                    break;
            }
            return externalRadiusReply;
        }
        #endregion

        #region Private Methods

        // We should always provide these, so they don't need to be requested in the packets.
        // Values according to RFC at:  http://www.iana.org/assignments/radius-types/radius-types.xml
        private static void AddRequiredAttributes(RadiusPacket packet)
        {
            // The flags keep only the first IPv4 and the first IPv6 address, in the helper's
            // order. Example: addresses [v6a, v4a, v4b] give NAS-IPv6-Address v6a and
            // NAS-IP-Address v4a.
            bool foundV4 = false;
            bool foundV6 = false;
            try
            {
                // An exception from the helper or from parsing is logged and swallowed. Any
                // address attribute set before the failure stays on the packet.
                foreach (var ipAddressString in IPAddressHelper.GetMyIpAddresses())
                {
                    if (!foundV4 && IPAddressHelper.IsIpv4Address(ipAddressString))
                    {
                        packet.SetAttribute(new RadiusAttribute(RadiusAttributeType.NAS_IP_ADDRESS, IPAddress.Parse(ipAddressString).GetAddressBytes()));
                        foundV4 = true;
                    }
                    else if (!foundV6 && IPAddressHelper.IsIpv6Address(ipAddressString))
                    {
                        packet.SetAttribute(new RadiusAttribute(RadiusAttributeType.NAS_IPV6_ADDRESS, IPAddress.Parse(ipAddressString).GetAddressBytes()));
                        foundV6 = true;
                    }
                }
            }
            catch (Exception exception)
            {
                s_logger.WarnFormat("Unable to obtain IPv4 and/or IPv6 address for current host. => {0}", exception);
            }
            // Sits outside the try, so the machine-name identifier is set even when the address
            // lookup fails.
            packet.SetAttribute(RadiusAttribute.CreateString(RadiusAttributeType.NAS_IDENTIFIER, Environment.MachineName));
        }

        private static string SanitizedConfigDump(DataEntity cfg)
        {
            // Redacts a deep copy, so the configuration that ConfigConnector goes on to read is
            // left untouched.
            var sanitized = cfg.DeepCopy();
            if (sanitized == null)
            {
                return null;
            }


            // Only the shared secret field of each server entry is replaced, and entries without
            // it are left as they are.
            foreach (var entry in sanitized.Get<List<DataEntity>>(RadiusConfig.Fields.Servers))
            {
                if (entry.Has(RadiusConfig.ServerFields.HostSharedSecret))
                {
                    entry.Set(RadiusConfig.ServerFields.HostSharedSecret, "<redacted>");
                }
            }
            return sanitized.Dump();
        }

        private static void LogStringifiedAuthMsg(string radiusName, string userName, RadiusPacket packet)
        {
            var stringy = new StringBuilder();
            // Suppresses the separator before the first printed attribute. Null attributes are
            // skipped and leave it unchanged. Example: attributes [T1 v1, null, T2 v2] print as
            // "T1: v1 | T2: v2".
            bool first = true;
            // A null packet is logged as NULL rather than throwing.
            if (packet == null)
            {
                stringy.Append("NULL");
            }
            else
            {
                stringy.AppendFormat("PacketType: {0}, Attributes: ", packet.PacketType);
                foreach (RadiusAttribute ra in packet.Attributes)
                {
                    if (ra != null)
                    {
                        if (!first)
                        {
                            stringy.Append(" | ");
                        }
                        first = false;
                        stringy.Append(ra.Type.ToString() + ": " + ra.Value);
                    }
                }
            }
            // Logged at debug level only, with attribute values written exactly as received.
            s_logger.DebugFormat("Auth result for user {0} on server \"{1}\" was \"{2}\"", userName, radiusName, stringy.ToString());
        }
        #endregion
    }
}
