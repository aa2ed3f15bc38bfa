/*
 * Sends one UDP datagram to a given host and port and returns the first reply, along with the
 * sender's address and port. Payload checks come first, then optional settings can adjust
 * timeouts, buffer size and TTL before the send. The client is closed on every path.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Interface;
using log4net;
using System;
using System.Linq;
using System.Net.Sockets;

namespace Zalmevik.Server.UdpForward
{
    #region RpcService
    /// <summary>
    /// Forwards a UDP request to a target host and returns the response
    /// </summary>
    public class UdpForwardService : CloudOnlyRpcController, IUdpForwardCloudToProxy
    {
        /// <summary>
        /// Payloads over this many bytes are rejected before anything is sent.
        /// </summary>
        private const int MAX_REQUEST_PAYLOAD_LENGTH = 65535;
        private const int DEFAULT_TIMEOUT = 30000; // in ms

        public UdpForwardResponse Request(string host, int port, byte[] payload, DataEntity settings)
        {
            UdpForwardResponse response = new UdpForwardResponse();
            UdpClient client = new UdpClient();
            try
            {
                if (payload == null || payload.Length == 0)
                    throw new ArgumentException("No request payload");

                if (payload.Length > MAX_REQUEST_PAYLOAD_LENGTH)
                    throw new ArgumentException("Request payload too large.");

                // Set target host and port to forward the request to
                client.Connect(host, port);

                // Both timeouts start at 30 seconds. Settings can only shorten them, since values
                // outside 1 to 30000 ms are ignored.
                client.Client.SendTimeout = DEFAULT_TIMEOUT;
                client.Client.ReceiveTimeout = DEFAULT_TIMEOUT;

                if (settings != null)
                {
                    // A missing or non-positive value keeps the default.
                    int val = settings.Get<int>(UdpClientSettings.SendTimeout, 0);
                    if (val > 0 && val <= DEFAULT_TIMEOUT) client.Client.SendTimeout = val;

                    val = settings.Get<int>(UdpClientSettings.ReceiveTimeout, 0);
                    if (val > 0 && val <= DEFAULT_TIMEOUT) client.Client.ReceiveTimeout = val;

                    // Zero or a negative size leaves the socket's buffer size as it was.
                    val = settings.Get<int>(UdpClientSettings.ReceiveBufferSize, 0);
                    if (val > 0) client.Client.ReceiveBufferSize = val;

                    // The default of -1 leaves the socket's TTL unchanged, and a value such as 300
                    // falls outside 0 to 255 and is ignored too.
                    short val2 = (short)settings.Get<int>(UdpClientSettings.Ttl, -1);
                    if (val2 >= 0 && val2 <= 255) client.Client.Ttl = val2;
                }

                // Send request payload to the server
                client.Send(payload, payload.Length);

                // Receive response bytes from remote host, result byte array does not include endpoint
                System.Net.IPEndPoint endPoint = null;
                // Blocks for a single datagram, or throws once ReceiveTimeout elapses. endPoint is
                // filled with the reply's source.
                byte[] data = client.Receive(ref endPoint);

                response.Payload = data;

                DataEntity info = new DataEntity();
                info.Set(UdpResponseInfo.Address, endPoint.Address.ToString());
                info.Set(UdpResponseInfo.Port, endPoint.Port);
                response.Info = info;

                return response;
            }
            catch
            {
                throw;
            }
            finally 
            {
                // Close UDP connection 
                client.Close();
            }
        }
    }
    #endregion
}
