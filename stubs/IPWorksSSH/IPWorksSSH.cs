// Stand-in for nsoftware IP*Works! SSH (the licensed SSH daemon, exec client and certificate
// manager the server suite hosts), which no registry serves: the classes, members and events the
// callers use. The product runs only under a runtime licence, and this stand-in has none: starting
// the daemon, logging the client on, sending on a connection or making a certificate fails with the
// licence error, as the product does without a licence. Settings (Config) and SSH packet encoding
// (SetSSHParam) work as they do before any connection exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace nsoftware.IPWorksSSH
{
    public class IPWorksSSHException : Exception
    {
        public IPWorksSSHException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }

    internal static class License
    {
        /// <summary>
        /// The runtime licence check: no licence is installed with this stand-in, so it always
        /// refuses.
        /// </summary>
        internal static void Check(string runtimeLicense)
        {
            throw new IPWorksSSHException(1, "No valid runtime license was found for IPWorks SSH.");
        }
    }

    /// <summary>
    /// The component's settings, read and written as "Name=Value" (Config("Name") reads).
    /// </summary>
    public abstract class Component : IDisposable
    {
        private readonly Dictionary<string, string> m_config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string RuntimeLicense { get; set; }

        public string Config(string configurationString)
        {
            int equals = configurationString.IndexOf('=');
            if (equals < 0)
            {
                string value;
                return m_config.TryGetValue(configurationString.Trim(), out value) ? value : string.Empty;
            }
            m_config[configurationString.Substring(0, equals).Trim()] = configurationString.Substring(equals + 1);
            return string.Empty;
        }

        public virtual void Dispose()
        {
        }
    }

    public class Certificate
    {
        public Certificate()
        {
        }

        /// <summary>
        /// A certificate with its private key, as encoded text.
        /// </summary>
        public Certificate(byte[] encoded)
        {
            Encoded = Encoding.ASCII.GetString(encoded);
        }

        public string Encoded { get; internal set; }

        public string PrivateKey { get; internal set; }
    }

    public class Certmgr : Component
    {
        public Certificate Cert { get; set; }

        public void CreateCertificate(string subject, int serialNumber)
        {
            License.Check(RuntimeLicense);
        }
    }

    public class SSHConnection
    {
        public string ConnectionId { get; internal set; }

        public bool Connected { get; internal set; }

        public string LocalAddress { get; internal set; }

        public string RemoteHost { get; internal set; }

        public int RemotePort { get; internal set; }

        /// <summary>
        /// Seconds an operation on the connection may take (0: no limit).
        /// </summary>
        public int Timeout { get; set; }
    }

    public class Sshdaemon : Component
    {
        private bool m_listening;

        public Sshdaemon()
        {
            Connections = new Dictionary<string, SSHConnection>();
        }

        public string About { get; set; }

        public string DefaultAuthMethods { get; set; }

        public string SSHEncryptionAlgorithms { get; set; }

        public Certificate SSHCert { get; set; }

        public int LocalPort { get; set; }

        /// <summary>
        /// The open client connections, by connection id.
        /// </summary>
        public IDictionary<string, SSHConnection> Connections { get; }

        /// <summary>
        /// Listening needs the runtime licence.
        /// </summary>
        public bool Listening
        {
            get { return m_listening; }
            set
            {
                if (value)
                    License.Check(RuntimeLicense);
                m_listening = value;
            }
        }

        public event EventHandler<SshdaemonConnectedEventArgs> OnConnected;
        public event EventHandler<SshdaemonConnectionRequestEventArgs> OnConnectionRequest;
        public event EventHandler<SshdaemonDisconnectedEventArgs> OnDisconnected;
        public event EventHandler<SshdaemonErrorEventArgs> OnError;
        public event EventHandler<SshdaemonSSHChannelClosedEventArgs> OnSSHChannelClosed;
        public event EventHandler<SshdaemonSSHChannelDataInEventArgs> OnSSHChannelDataIn;
        public event EventHandler<SshdaemonSSHChannelEOFEventArgs> OnSSHChannelEOF;
        public event EventHandler<SshdaemonSSHChannelOpenRequestEventArgs> OnSSHChannelOpenRequest;
        public event EventHandler<SshdaemonSSHChannelOpenedEventArgs> OnSSHChannelOpened;
        public event EventHandler<SshdaemonSSHChannelReadyToSendEventArgs> OnSSHChannelReadyToSend;
        public event EventHandler<SshdaemonSSHChannelRequestEventArgs> OnSSHChannelRequest;
        public event EventHandler<SshdaemonSSHChannelRequestedEventArgs> OnSSHChannelRequested;
        public event EventHandler<SshdaemonSSHServiceRequestEventArgs> OnSSHServiceRequest;
        public event EventHandler<SshdaemonSSHStatusEventArgs> OnSSHStatus;
        public event EventHandler<SshdaemonSSHUserAuthRequestEventArgs> OnSSHUserAuthRequest;

        /// <summary>
        /// Appends one field to an SSH packet payload: "s" a string, "i" a uint32, "f" a boolean,
        /// "l" a uint64, "b" a byte (RFC 4251 encodings).
        /// </summary>
        public byte[] SetSSHParam(byte[] payload, string fieldType, string fieldValue)
        {
            var stream = new MemoryStream();
            if (payload != null)
                stream.Write(payload, 0, payload.Length);
            var writer = new BinaryWriter(stream);
            switch (fieldType)
            {
                case "s":
                    byte[] text = Encoding.UTF8.GetBytes(fieldValue ?? string.Empty);
                    writer.Write(IPAddress.HostToNetworkOrder(text.Length));
                    writer.Write(text);
                    break;
                case "i":
                    writer.Write(IPAddress.HostToNetworkOrder((int)uint.Parse(fieldValue)));
                    break;
                case "l":
                    writer.Write(IPAddress.HostToNetworkOrder((long)ulong.Parse(fieldValue)));
                    break;
                case "f":
                    writer.Write((byte)(bool.Parse(fieldValue) ? 1 : 0));
                    break;
                case "b":
                    writer.Write(byte.Parse(fieldValue));
                    break;
                default:
                    throw new IPWorksSSHException(2, "Unknown SSH field type " + fieldType);
            }
            writer.Flush();
            return stream.ToArray();
        }

        public void SendSSHPacket(string channelId, int packetType, byte[] payload)
        {
            License.Check(RuntimeLicense);
        }

        public void SendChannelData(string channelId, byte[] data)
        {
            License.Check(RuntimeLicense);
        }

        public void CloseChannel(string channelId)
        {
            License.Check(RuntimeLicense);
        }

        public void Shutdown()
        {
            m_listening = false;
        }
    }

    public class Sexec : Component
    {
        public string SSHHost { get; set; }

        public string SSHUser { get; set; }

        public string SSHPassword { get; set; }

        public int ExitStatus { get; internal set; }

        public event EventHandler<SexecSSHServerAuthenticationEventArgs> OnSSHServerAuthentication;
        public event EventHandler<SexecStdoutEventArgs> OnStdout;
        public event EventHandler<SexecStderrEventArgs> OnStderr;

        public void SSHLogon(string host, int port)
        {
            License.Check(RuntimeLicense);
        }

        public void Execute(string command)
        {
            License.Check(RuntimeLicense);
        }
    }
}
