using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// class to store the diagnostics data between data collector .NET host and native agent.
    /// </summary>
    public class DiagnosticsData
    {
        /// <summary>
        /// the abstract class for data response
        /// </summary>
        public abstract class Response : Serializable
        {
            /// <summary>
            /// Only derived diagnostic types can be built; each writes its own fields through
            /// Serialize and reads them back in the same order through Deserialize.
            /// </summary>
            protected Response()
            {
            }
        }

        /// <summary>
        /// Diagnostics tool for http header
        /// </summary>
        public class HttpHeader : Serializable
        {
            /// <summary>
            /// Copies every header of a HttpWebResponse into two parallel lists, so Keys[i] always
            /// pairs with Values[i]. Returns null when the response has no header collection.
            /// </summary>
            public static HttpHeader Get(HttpWebResponse response)
            {
                if (response.Headers == null)
                {
                    return null;
                }
                HttpHeader header = new HttpHeader();
                header.Code = response.StatusCode;
                header.Keys = new List<string>();
                header.Values = new List<string>();
                // Headers are read by index, so a key and its value come from the same position,
                // and the two lists always end up the same length.
                for (int i = 0; i < response.Headers.Count; i++)
                {
                    header.Keys.Add(response.Headers.Keys[i]);
                    header.Values.Add(response.Headers[i]);
                }
                return header;
            }
            /// <summary>
            /// HttpClient headers can hold several values per name. Each name becomes one entry
            /// whose values are joined with commas, so "Accept" with "a" and "b" is stored as
            /// "a,b".
            /// </summary>
            public static HttpHeader Get(HttpResponseMessage response)
            {
                if (response.Headers == null)
                {
                    return null;
                }
                HttpHeader header = new HttpHeader();
                header.Code = response.StatusCode;
                header.Keys = new List<string>();
                header.Values = new List<string>();
                foreach (var item in response.Headers)
                {
                    header.Keys.Add(item.Key);
                    header.Values.Add(string.Join(",", item.Value));
                }
                return header;
            }
            public HttpStatusCode Code
            {
                get;
                set;
            }

            public List<string> Keys
            {
                get;
                set;
            }

            public List<string> Values
            {
                get;
                set;
            }


            /// <summary>
            /// override method: Encode
            /// </summary>
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // The status code travels as an int. Keys and Values are written as separate
                // lists, so a reader that expects them to pair up relies on both being written
                // from the same loop.
                simpleBinaryWriter.Write((int)Code);
                simpleBinaryWriter.WriteStringList(Keys);
                simpleBinaryWriter.WriteStringList(Values);
            }

            /// <summary>
            /// override method: Decode
            /// </summary>
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // Fields must be read in the same order Serialize writes them: code, then keys,
                // then values.
                Code = (HttpStatusCode)simpleBinaryReader.ReadInt32();
                Keys = simpleBinaryReader.ReadStringList();
                Values = simpleBinaryReader.ReadStringList();
            }

            /// <summary>
            /// override method: ToString
            /// </summary>
            public override string ToString()
            {
                return SafeFormat.Format("(Code='{0}', Keys='{1}', Values='{2}')", this.Code, this.Keys == null ? "<none>" : this.Keys.ListToString(), this.Values == null ? "<none>" : this.Values.ListToString());
            }
        }

        /// <summary>
        /// Identity Cert related diagnostics 
        /// </summary>
        public class IdentityCertificate : Response
        {
            /// <summary>
            /// the result of diagnostics action 
            /// </summary>
            public enum Result
            {
                /// <summary>
                /// no error
                /// </summary>
                SuccessCheck,
                /// <summary>
                /// no tenant 
                /// </summary>
                NoTenant,
                /// <summary>
                /// iwa cert issue
                /// </summary>
                IwaCertIssue,
                /// <summary>
                /// cloud trust issue
                /// </summary>
                CloudCertIssue,
                /// <summary>
                /// dns problem
                /// </summary>
                DNSProblem,
                /// <summary>
                /// connection problem
                /// </summary>
                ConnectProblem,

                /// connector problem
                ConnectorProblem,
                /// <summary>
                /// network problem: write in other diagnostics tool
                /// </summary>
                NetworkProblem,
                /// <summary>
                /// no connector is working
                /// </summary>
                NoConnectorWork,
                /// <summary>
                /// there is no connector in this tenant
                /// </summary>
                ConnectorZero,
                /// <summary>
                /// fail to obtain connector from cloud
                /// </summary>
                RetrieveConnectorFail,
                /// <summary>
                /// abnormal exception occur
                /// </summary>
                ExceptionFail,
                // the same results under the names the cloud service and the diagnostics checks use
                Success = SuccessCheck,
                Healthy = SuccessCheck,
                TenantNofFound = NoTenant,
                CertIssue = IwaCertIssue,
                CommunicationFailure = IwaCertIssue,
                GeneralFail = CloudCertIssue,
                ConnectorCannotConnectDuration = CloudCertIssue,
                NameResolutionError = DNSProblem,
                ConnectionForbidden = ConnectProblem,
                OtpMissed = ConnectorProblem,
                ConnectorCannotConnectMessage = NetworkProblem,
                NoConnectorFound = NoConnectorWork,
                ConnectorNotConfigured = ConnectorZero,
                ConnectorNotRetrieved = RetrieveConnectorFail,
                ConnectorCannotEnroll = RetrieveConnectorFail,
                Unexpected = ExceptionFail,
                UnknownError = ExceptionFail,
                Failure = ExceptionFail,
            }

            /// <summary>
            /// result of diagnostics action
            /// </summary>
            public Result ResultValue
            {
                get;
                set;
            }

            /// <summary>
            /// if validation check failed
            /// </summary>
            public bool Validation
            {
                get;
                set;
            }


            /// <summary>
            /// Agent Tenant
            /// </summary>
            public string Tenant
            {
                get;
                set;
            }

            /// <summary>
            /// tenant override by adcc.ini
            /// </summary>
            public string TenantOverride
            {
                get;
                set;
            }

            /// <summary>
            /// connector override by adcc.ini
            /// </summary>
            public string ConnectorOverride
            {
                get;
                set;
            }

            /// <summary>
            /// name or ip address of HTTPS proxy server, zero length string if none
            /// </summary>
            public string ProxyServer
            {
                get;
                set;
            }

            /// <summary>
            /// if diagnostics action fail, the details will show in message
            /// </summary>
            public List<string> Message
            {
                get;
                set;
            }

            /// <summary>
            /// http header returning from HttpWebResponse
            /// </summary>
            public HttpHeader ResponseHeader
            {
                get;
                set;
            }


            /// <summary>
            /// override method: Encode
            /// </summary>
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // Field order here is the wire format, and Deserialize reads the same sequence.
                // Adding, removing or reordering a field on one side only breaks decoding for
                // every field after it.
                simpleBinaryWriter.Write((int)this.ResultValue);
                simpleBinaryWriter.Write(this.Validation);
                simpleBinaryWriter.Write(this.Tenant);
                simpleBinaryWriter.Write(this.TenantOverride);
                simpleBinaryWriter.Write(this.ConnectorOverride);
                simpleBinaryWriter.Write(this.ProxyServer);
                simpleBinaryWriter.WriteStringList(this.Message);
                // The header is written as a nested Serializable, and Deserialize reads it back
                // with Read<HttpHeader>. It may be null, because HttpHeader.Get returns null when
                // a response has no headers.
                simpleBinaryWriter.Write(this.ResponseHeader);
            }

            /// <summary>
            /// override method: decode
            /// </summary>
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                // The enum travels as its int value, so inserting a new member before existing
                // ones shifts the meaning of values already sent by the other side. Append new
                // members at the end instead.
                this.ResultValue = (Result)simpleBinaryReader.ReadInt32();
                this.Validation = simpleBinaryReader.ReadBool();
                this.Tenant = simpleBinaryReader.ReadString();
                this.TenantOverride = simpleBinaryReader.ReadString();
                this.ConnectorOverride = simpleBinaryReader.ReadString();
                this.ProxyServer = simpleBinaryReader.ReadString();
                this.Message = simpleBinaryReader.ReadStringList();
                this.ResponseHeader = simpleBinaryReader.Read<HttpHeader>();
            }

            /// <summary>
            /// override method: ToString
            /// </summary>
            public override string ToString()
            {
                // Validation is serialized but left out of this text.
                return SafeFormat.Format("(ResultValue='{0}', Tenant='{1}', TenantOverride='{2}', ConnectorOverride='{3}', ProxyServer='{4}', Message='{5}', ResponseHeader='{6}')",
                    this.ResultValue.ToString(),
                    this.Tenant.NoneIfNullOrEmpty(),
                    this.TenantOverride.NoneIfNullOrEmpty(),
                    this.ConnectorOverride.NoneIfNullOrEmpty(),
                    this.ProxyServer.NoneIfNullOrEmpty(),
                    this.Message == null ? "<none>" : this.Message.ListToString(),
                    this.ResponseHeader == null ? "<none>" : this.ResponseHeader.ToString());
            }
        }

        /// <summary>
        /// Identity connection diagnostics
        /// </summary>
        public class IdentityConnection : Response
        {
            /// <summary>
            /// Identity Connection result
            /// </summary>
            public enum Result
            {
                /// <summary>
                /// no error
                /// </summary>
                SuccessCheck,

                /// <summary>
                /// DNS Problem
                /// </summary>
                DNSProblem,
                /// <summary>
                /// Connection Problem
                /// </summary>
                ConnectProblem,
                /// <summary>
                /// proxy server cannot be used
                /// </summary>
                ProxyServerProblem,
                /// <summary>
                /// proxy server need authentication
                /// </summary>
                ProxyAuthentication,
                /// <summary>
                /// no connector is working
                /// </summary>
                NoConnectorWork,
                /// <summary>
                /// there is no connector in this tenant
                /// </summary>
                ConnectorZero,
                /// <summary>
                /// fail to obtain connector from cloud
                /// </summary>
                RetrieveConnectorFail,
                /// <summary>
                /// connector cert not valid
                /// </summary>
                CertIssue,
                /// <summary>
                /// network problem: write in other diagnostics tool
                /// </summary>
                NetworkProblem,
                /// <summary>
                /// abnormal exception occur
                /// </summary>
                ExceptionFail,
                // the same results under the names the cloud service and the diagnostics checks use
                Success = SuccessCheck,
                Healthy = SuccessCheck,
                InvalidUrl = DNSProblem,
                NameResolutionError = DNSProblem,
                ConnectFailure = ConnectProblem,
                ConnectionForbidden = ConnectProblem,
                ProxyInvalid = ProxyServerProblem,
                ConnectorCannotConnect = ProxyServerProblem,
                ProxyCredential = ProxyAuthentication,
                ProxyAuthError = ProxyAuthentication,
                NoneWork = NoConnectorWork,
                ConnectorEnrollError = NoConnectorWork,
                NoConnector = ConnectorZero,
                ConnectorNotConfigured = ConnectorZero,
                NoInfoRetrieved = RetrieveConnectorFail,
                NoConnectorFound = RetrieveConnectorFail,
                TrustFailure = CertIssue,
                TLSError = CertIssue,
                ConnectResponseFailure = NetworkProblem,
                Unreachable = NetworkProblem,
                Error = ExceptionFail,
                UnknownError = ExceptionFail,
                Failure = ExceptionFail,
            }

            /// <summary>
            /// Result of diagnostics action
            /// </summary>
            public Result ResultValue
            {
                get;
                set;
            }

            /// <summary>
            /// if diagnostics action fail, the details will show in message
            /// </summary>
            public List<string> Message
            {
                get;
                set;
            }

            /// <summary>
            /// http header returning from HttpWebResponse
            /// </summary>
            public HttpHeader ResponseHeader
            {
                get;
                set;
            }


            /// <summary>
            /// override method: encode
            /// </summary>
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // This writes the same result, message and header prefix as IdentityCertificate,
                // with no tenant or proxy fields in between.
                simpleBinaryWriter.Write((int)this.ResultValue);
                simpleBinaryWriter.WriteStringList(this.Message);
                simpleBinaryWriter.Write(this.ResponseHeader);
            }

            /// <summary>
            /// override method: decode
            /// </summary>
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                this.ResultValue = (Result)simpleBinaryReader.ReadInt32();
                this.Message = simpleBinaryReader.ReadStringList();
                this.ResponseHeader = simpleBinaryReader.Read<HttpHeader>();
            }

            /// <summary>
            /// override method: ToString
            /// </summary>
            public override string ToString()
            {
                return SafeFormat.Format("(ResultValue='{0}', Message='{1}', ResponseHeader='{2}')",
                    this.ResultValue.ToString(),
                    this.Message == null ? "<none>" : this.Message.ListToString(),
                    this.ResponseHeader == null ? "<none>" : this.ResponseHeader.ToString());
            }
        }

        /// <summary>
        /// Role Permission related diagnostics
        /// </summary>
        public class RolePermission : Response
        {
            /// <summary>
            /// the result of permission validation
            /// </summary>
            public enum Result
            {
                /// <summary>
                /// no error
                /// </summary>
                SuccessCheck,
                /// <summary>
                /// cannot impersonate
                /// </summary>
                ImpersonateFail,
                /// <summary>
                /// cannot find this authentication profile
                /// </summary>
                AuthProfileNotFound,
                /// <summary>
                /// the rule for this authentication profile is always allow
                /// </summary>
                AuthProfileAlwaysAllow,
                /// <summary>
                /// too much policy or MFA configuration fails
                /// </summary>
                AuthProfileFailure,
                /// <summary>
                /// fail to obtain connector from cloud
                /// </summary>
                RetrieveConnectorFail,
                /// <summary>
                /// network error: this data is used in diagnostics tools
                /// </summary>
                NetworkProblem,
                /// <summary>
                /// abnormal exception occur: this data is used in diagnostics tools
                /// </summary>
                ExceptionFail,
                // the same results under the names the cloud service and the diagnostics checks use
                Success = SuccessCheck,
                Allowed = SuccessCheck,
                ImpersonateFailed = ImpersonateFail,
                NotAssigned = AuthProfileNotFound,
                Unsupported = AuthProfileAlwaysAllow,
                Failed = AuthProfileFailure,
                ProxyNotAllowed = RetrieveConnectorFail,
                NoConnectorFound = RetrieveConnectorFail,
                TimeoutFail = NetworkProblem,
                Unavaiable = NetworkProblem,
                Error = ExceptionFail,
                UnknownError = ExceptionFail,
                Failure = ExceptionFail,
            }


            /// <summary>
            /// result of diagnostics action
            /// </summary>
            public Result ResultValue
            {
                get;
                set;
            }

            /// <summary>
            /// if diagnostics action fail, the details will show in message
            /// </summary>
            public List<string> Message
            {
                get;
                set;
            }

            /// <summary>
            /// override method: Encode
            /// </summary>
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // RolePermission carries no HTTP header, so it writes only the result and the
                // message list.
                simpleBinaryWriter.Write((int)this.ResultValue);
                simpleBinaryWriter.WriteStringList(this.Message);
            }

            /// <summary>
            /// override method: Decode
            /// </summary>
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                this.ResultValue = (Result)simpleBinaryReader.ReadInt32();
                this.Message = simpleBinaryReader.ReadStringList();
            }

            /// <summary>
            /// override method: ToString
            /// </summary>
            public override string ToString()
            {
                return SafeFormat.Format("(ResultValue='{0}', Message='{1}')", this.ResultValue.ToString(), this.Message == null ? "<none>" : this.Message.ListToString());
            }
        }

        /// <summary>
        /// Class stores information about one connector
        /// </summary>
        public class Connector : Response
        {
            /// <summary>
            /// This enum has its own numbering, so an int from the wire must be cast to
            /// Connector.Result and not to another Result type. For example, DNSProblem is 2 here
            /// but 4 in IdentityCertificate.Result.
            /// </summary>
            public enum Result
            {
                /// <summary>
                /// no error
                /// </summary>
                SuccessCheck,

                /// <summary>
                /// could not validate certification
                /// </summary>
                CertIssue,

                /// <summary>
                /// DNS lookup problem
                /// </summary>
                DNSProblem,

                /// <summary>
                /// could not establish connection
                /// </summary>
                ConnectProblem,

                /// <summary>
                /// network error
                /// </summary>
                NetworkProblem,

                /// <summary>
                /// connector is not functional properly
                /// </summary>
                ConnectorProblem,
                /// <summary>
                /// could not impersonate connector
                /// </summary>
                ImpersonateFail,
                /// <summary>
                /// abnormal exception occur 
                /// </summary>
                ExceptionFail,
                // the same results under the names the cloud service and the diagnostics checks use
                Success = SuccessCheck,
                Healthy = SuccessCheck,
                ConnectionError = CertIssue,
                NameResolutionFailure = DNSProblem,
                Unreachable = ConnectProblem,
                ProtocolError = NetworkProblem,
                OtpMissed = ConnectorProblem,
                CompRoleProblem = ImpersonateFail,
                NotEnrolled = ImpersonateFail,
                Unexpected = ExceptionFail,
                UnknownError = ExceptionFail,
                Failure = ExceptionFail,
            }


            public Result ResultValue
            {
                get;
                set;
            }

            public List<string> Message
            {
                get;
                set;
            }

            public HttpHeader ResponseHeader
            {
                get;
                set;
            }

            /// <summary>
            /// If connector is available or not
            /// </summary>
            /// <returns>True if it's available</returns>
            public bool Available
            {
                get;
                set;
            }

            /// <summary>
            /// Last contact time if connector is not available
            /// </summary>
            /// <returns>The timestamp for the last contact if it's not available</returns>
            public Nullable<DateTime> LastUpdate
            {
                get;
                set;
            }

            /// <summary>
            /// get tenant URL
            /// </summary>
            /// <returns>tenant URL</returns>
            public Uri Tenant
            {
                get;
                set;
            }

            /// <summary>
            /// IwaEnabled returns true if, and only if, the register data indicates that Windows Integrated Authentication is enabled on the connector.
            /// </summary>
            public bool IsIwaEnabled
            {
                get;
                set;
            }

            /// <summary>
            /// IwaHostName returns the name of the connector's host machine, in preparation for building an SPN.  It is only valid if IwaEnabled is true.
            /// </summary>
            public string IwaHostName
            {
                get;
                set;
            }

            /// <summary>
            /// Port returns the port on which the connector's non-secured HTTP listener is listening, or zero if it is not listening at all.
            /// </summary>
            public uint Port
            {
                get;
                set;
            }

            /// <summary>
            /// SecurePort returns the port on which the connector's secure HTTPS listener is listening, or zero if it is not listening at all.
            /// </summary>
            public uint SecurePort
            {
                get;
                set;
            }

            /// <summary>
            /// IsHttpsEnabled indicate the connector is using https connection
            /// </summary>
            public bool IsHttpsEnabled
            {
                get;
                set;
            }

            /// <summary>
            /// WebProxy returns the name of the proxy server used by this client, or zero-length string if there is no proxy.
            /// </summary>
            ///
            public string WebProxy
            {
                get;
                set;
            }

            /// <summary>
            /// IsProxyEnable returns whether proxy is enabled for this client.
            /// </summary>
            ///
            public bool IsProxyEnable
            {
                get;
                set;
            }

            /// <summary>
            /// Site returns the name of the site to which the connector belongs, or zero-length string if none.
            /// </summary>
            public string Site
            {
                get;
                set;
            }

            /// <summary>
            /// override method: encode
            /// </summary>
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // The first three fields use the same layout as IdentityConnection. Connector
                // details follow, and Deserialize must read them in exactly this order.
                simpleBinaryWriter.Write((int)this.ResultValue);
                simpleBinaryWriter.WriteStringList(this.Message);
                simpleBinaryWriter.Write(this.ResponseHeader);

                simpleBinaryWriter.Write(Available);
                // LastUpdate is nullable and is written through the nullable overload, so that
                // Deserialize's ReadDateTime can restore it to the same property.
                simpleBinaryWriter.Write(LastUpdate);
                simpleBinaryWriter.Write(this.Tenant);
                simpleBinaryWriter.Write(this.IsIwaEnabled);
                simpleBinaryWriter.Write(this.IwaHostName);
                // Port and SecurePort are unsigned 32-bit values; zero means the listener is not
                // running. Reading them with any other width would misalign every field after
                // them.
                simpleBinaryWriter.Write(this.Port);
                simpleBinaryWriter.Write(this.SecurePort);
                simpleBinaryWriter.Write(this.IsHttpsEnabled);
                simpleBinaryWriter.Write(this.WebProxy);
                simpleBinaryWriter.Write(this.IsProxyEnable);
                simpleBinaryWriter.Write(this.Site);
            }

            /// <summary>
            /// override method: decode
            /// </summary>
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                this.ResultValue = (Result)simpleBinaryReader.ReadInt32();
                this.Message = simpleBinaryReader.ReadStringList();
                this.ResponseHeader = simpleBinaryReader.Read<HttpHeader>();

                this.Available = simpleBinaryReader.ReadBool();
                this.LastUpdate = simpleBinaryReader.ReadDateTime();
                this.Tenant = simpleBinaryReader.ReadUri();
                this.IsIwaEnabled = simpleBinaryReader.ReadBool();
                this.IwaHostName = simpleBinaryReader.ReadString();
                this.Port = simpleBinaryReader.ReadUInt32();
                this.SecurePort = simpleBinaryReader.ReadUInt32();
                this.IsHttpsEnabled = simpleBinaryReader.ReadBool();
                this.WebProxy = simpleBinaryReader.ReadString();
                this.IsProxyEnable = simpleBinaryReader.ReadBool();
                this.Site = simpleBinaryReader.ReadString();
            }

            /// <summary>
            /// override method: toString
            /// </summary>
            public override string ToString()
            {
                // LastUpdate is shown in local time with the general "G" format, while the value
                // stored and serialized is left unchanged.
                return SafeFormat.Format("(ResultValue='{0}', Message='{1}', ResponseHeader='{2}', Uri='{3}', IsIwaEnabled='{4}', IwaHostName='{5}', Port='{6}', SecurePort='{7}', IsHttpsEnabled='{8}', WebProxy='{9}', IsProxyEnable='{10}', Site='{11}', Available='{12}', LastUpdate='{13}')",
                    this.ResultValue.ToString(),
                    this.Message == null ? "<none>" : this.Message.ListToString(),
                    this.ResponseHeader == null ? "<none>" : this.ResponseHeader.ToString(),
                    this.Tenant == null ? "<none>" : this.Tenant.ToString(),
                    this.IsIwaEnabled,
                    this.IwaHostName,
                    this.Port,
                    this.SecurePort,
                    this.IsHttpsEnabled,
                    this.WebProxy,
                    this.IsProxyEnable,
                    this.Site,
                    this.Available,
                    this.LastUpdate == null ? "<none>" : this.LastUpdate.Value.ToLocalTime().ToString("G"));
            }
        }


        /// <summary>
        /// Whether the cloud lets this endpoint enroll for the user, and why not
        /// </summary>
        public class EndpointCloudPermission : Response
        {
            /// <summary>
            /// result of the cloud policy check; the Connector* values say why the connector
            /// that relays the check failed
            /// </summary>
            public enum Result
            {
                Success,
                NoUserPermission,
                NoConnectorInForest,
                ConnectorListProblem,
                ConnectorNotWork,
                ConnectorTrustFail,
                ConnectorCertificateProblem,
                ConnectorDnsProblem,
                ConnectorNetworkProblem,
                ConnectorRemoteProblem,
                ConnectorProxyProblem,
                ConnectorProxyCredentialProblem,
                ConnectorResponseProblem,
                CPCInternalError,
                RegistrationFail,
                TenantTrustFail,
            }

            public Result ResultValue { get; set; }

            /// <summary>
            /// details of a failure: host, destination, proxy, error text
            /// </summary>
            public List<string> Message { get; set; }

            public HttpHeader ResponseHeader { get; set; }

            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                simpleBinaryWriter.Write((int)this.ResultValue);
                simpleBinaryWriter.WriteStringList(this.Message);
                simpleBinaryWriter.Write(this.ResponseHeader);
            }

            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                this.ResultValue = (Result)simpleBinaryReader.ReadInt32();
                this.Message = simpleBinaryReader.ReadStringList();
                this.ResponseHeader = simpleBinaryReader.Read<HttpHeader>();
            }

            public override string ToString()
            {
                return SafeFormat.Format("(ResultValue='{0}', Message='{1}', ResponseHeader='{2}')", this.ResultValue.ToString(),
                    this.Message == null ? "<none>" : this.Message.ListToString(),
                    this.ResponseHeader == null ? "<none>" : this.ResponseHeader.ToString());
            }
        }

        /// <summary>
        /// Class stores information about radius service connection
        /// </summary>
        public class RadiusConnection : Response
        {
            /// <summary>
            /// radius connection result
            /// </summary>
            public bool Result
            {
                get;
                set;
            }

            /// <summary>
            /// radius connection message
            /// </summary>
            public string Message
            {
                get;
                set;
            }

            /// <summary>
            /// override method: encode
            /// </summary>
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                // RADIUS carries a single pass/fail flag instead of an enum, plus one message
                // string and not a list.
                simpleBinaryWriter.Write(this.Result);
                simpleBinaryWriter.Write(this.Message);
            }

            /// <summary>
            /// override method: decode
            /// </summary>
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                this.Result = simpleBinaryReader.ReadBool();
                this.Message = simpleBinaryReader.ReadString();
            }

            /// <summary>
            /// override method: toString
            /// </summary>
            public override string ToString()
            {
                return SafeFormat.Format("(Result='{0}', Message='{1}')", this.Result, this.Message);
            }
        }
    }
}
