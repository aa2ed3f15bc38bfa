using System;

namespace Zalmevik.Garratia.Vegas.Common
{
    /// <summary>
    /// A collector the client can bind to: host, TCP port and the service principal name
    /// used to authenticate it (HOST/hostname when none is given).
    /// </summary>
    [Serializable]
    public class ServiceEndpoint
    {
        public ServiceEndpoint(string hostname, int port)
            : this(hostname, port, null)
        {
        }

        public ServiceEndpoint(string hostname, int port, string servicePrincipalName)
        {
            Hostname = hostname;
            Port = port;
            ServicePrincipalName = string.IsNullOrEmpty(servicePrincipalName) ? "HOST/" + hostname : servicePrincipalName;
        }

        public string Hostname { get; private set; }
        public int Port { get; private set; }
        public string ServicePrincipalName { get; private set; }

        /// <summary>
        /// Same host (any case) and same SPN; the port may differ.
        /// </summary>
        public bool HostAndSpnMatches(ServiceEndpoint other)
        {
            return other != null &&
                string.Equals(Hostname, other.Hostname, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(ServicePrincipalName, other.ServicePrincipalName, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return SafeFormat.Format("{0}:{1} ({2})", Hostname, Port, ServicePrincipalName);
        }
    }

    /// <summary>
    /// The server module a channel is opened to.
    /// </summary>
    public class ChannelEndpoint
    {
        public ChannelEndpoint(Guid moduleGuid)
        {
            ModuleGuid = moduleGuid;
        }

        public Guid ModuleGuid { get; private set; }
    }

    public enum RemoteType : byte
    {
        Client = 1,
        Server = 2,
    }

    [Flags]
    public enum PacketFlags : byte
    {
        None = 0,
        /// <summary>The sender waits for an answer.</summary>
        Reply = 1,
    }

    /// <summary>
    /// The server's module refused a message; the message is not sent again.
    /// </summary>
    [Serializable]
    public class ModuleException : ZalmevikException
    {
        public ModuleException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The server asks the client to send again after Delay seconds.
    /// </summary>
    [Serializable]
    public class RetryException : ZalmevikException
    {
        public RetryException(string message, int delay)
            : base(message)
        {
            Delay = delay;
        }

        public int Delay { get; private set; }
    }
}
