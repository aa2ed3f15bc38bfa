// Stand-in for the Granados SSH library's Granados.SSHC namespace (connection parameters,
// event receivers, channels). The SSH protocol work is handed on to SSH.NET.
using System;
using System.Net;
using System.Net.Sockets;
using Renci.SshNet;

namespace Granados.SSHC
{
    public enum SSHProtocol
    {
        SSH1,
        SSH2,
    }

    [Flags]
    public enum AuthenticationType
    {
        PASSWORD = 0x01,
        PUBLICKEY = 0x02,
        KEYBOARD_INTERACTIVE = 0x04,
        GSSAPI = 0x08,
        GSSKEYEX = 0x10,
        EXTERNALKEYS = 0x20,
        Password = PASSWORD,
        PublicKey = PUBLICKEY,
        KeyboardInteractive = KEYBOARD_INTERACTIVE,
        Negotiate = GSSAPI,
        ExAuth = PUBLICKEY | KEYBOARD_INTERACTIVE | PASSWORD,
    }

    public enum PortForwardingCheckResult
    {
        Ok,
        Reject,
    }

    public class SSHConnectionParameter
    {
        public string HostName;
        public string UserName;
        public string Password;
        public string IdentityFile;
        public SSHProtocol Protocol = SSHProtocol.SSH2;
        public AuthenticationType AuthenticationType = AuthenticationType.PASSWORD;
        public int WindowSize = 0x1000;
        public int TerminalWidth = 80;
        public int TerminalHeight = 25;
        public string TerminalName = "vt100";
    }

    public class SSHException : Exception
    {
        private readonly byte[] m_packetData;

        public SSHException(string message)
            : base(message)
        {
        }

        public SSHException(string message, byte[] packetData)
            : base(message)
        {
            m_packetData = packetData;
        }

        public SSHException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public byte[] PacketData
        {
            get { return m_packetData; }
        }
    }

    public interface ISSHConnectionEventReceiver
    {
        void OnDebugMessage(bool always_display, byte[] msg);
        void OnIgnoreMessage(byte[] msg);
        void OnUnknownMessage(byte type, byte[] data);
        void OnError(Exception error, string msg);
        void OnConnectionClosed();
        void OnAuthenticationPrompt(string[] prompts);
        PortForwardingCheckResult CheckPortForwardingRequest(string remote_host, int remote_port, string originator_ip, int originator_port);
        void EstablishPortforwarding(ISSHChannelEventReceiver receiver, SSHChannel channel);
    }

    public interface ISSHChannelEventReceiver
    {
        void OnChannelCreated(SSHChannel channel);
        void OnExitStatus(int status);
        void OnData(byte[] data, int offset, int length);
        void OnExtendedData(int type, byte[] data);
        void OnChannelClosed();
        void OnChannelEOF();
        void OnChannelError(Exception error, string msg);
        void OnChannelReady();
        void OnMiscPacket(byte type, byte[] data, int offset, int length);
    }

    /// <summary>
    /// One channel of a connection: data is sent with Transmit; what the peer sends arrives at
    /// the channel's receiver.
    /// </summary>
    public abstract class SSHChannel
    {
        public void Transmit(byte[] data)
        {
            Transmit(data, 0, data.Length);
        }

        public abstract void Transmit(byte[] data, int offset, int length);

        public abstract void Close();
    }

    /// <summary>
    /// An authenticated SSH connection.
    /// </summary>
    public abstract class SSHConnection
    {
        protected readonly SSHConnectionParameter m_param;
        protected readonly ISSHConnectionEventReceiver m_eventReceiver;

        protected SSHConnection(SSHConnectionParameter param, ISSHConnectionEventReceiver receiver)
        {
            m_param = param;
            m_eventReceiver = receiver;
        }

        public bool AutoDisconnect { get; set; }

        public SSHConnectionParameter Param
        {
            get { return m_param; }
        }

        public abstract void Close();

        /// <summary>
        /// Connects and signs in to the peer the socket is connected to. SSH.NET opens its own
        /// connection to that end point, so the given socket is closed.
        /// </summary>
        public static SSHConnection Connect(SSHConnectionParameter param, ISSHConnectionEventReceiver receiver, Socket socket)
        {
            if (param.Protocol != SSHProtocol.SSH2)
            {
                throw new SSHException("Only SSH2 is supported");
            }
            IPEndPoint endPoint = (IPEndPoint)socket.RemoteEndPoint;
            socket.Close();
            return new SSHCV2.SSH2Connection(param, receiver, endPoint.Address.ToString(), endPoint.Port);
        }
    }
}

namespace Granados.IO.SSH1
{
    /// <summary>
    /// SSH1 is not handled by this stand-in; the namespace holds its protocol marker only.
    /// </summary>
    internal static class SSH1Protocol
    {
        internal const int Version = 1;
    }
}
