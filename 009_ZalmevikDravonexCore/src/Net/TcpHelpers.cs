using System.Net;

namespace Zalmevik.Dravonex.Core.Net
{
    /// <summary>
    /// Helper methods for managing TCP connectivity
    /// </summary>
    public static class TcpHelpers
    {
        /// <summary>
        /// Turns a string hostname and TCP port number into an IP endpoint
        /// </summary>
        /// <param name="host">Hostname or IP address</param>
        /// <param name="port">TCP port number</param>
        /// <returns>An IP endpoint that can be used by a TCP Socket to connect a socket</returns>
        public static IPEndPoint EndpointFromHostPort(string host, int port)
        {
            IPAddress addr;
            // An IP literal skips DNS entirely.
            if (IPAddress.TryParse(host, out addr))
                return new IPEndPoint(addr, port);
            // The first resolved address is used, IPv4 or IPv6, in resolver order; an empty result
            // throws IndexOutOfRangeException.
            IPAddress[] ips = Dns.GetHostAddresses(host);
            return new IPEndPoint(ips[0], port);
        }
    }
}
