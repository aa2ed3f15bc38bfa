using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Data;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// The cloud checks an MFA passcode against a customer's RADIUS server through the
    /// connector (IRadiusServerRpc). The customer's server is a small RADIUS responder on loopback
    /// that accepts one user/passcode pair.
    /// </summary>
    public class ExternalRadiusTests : IDisposable
    {
        private const string Secret = "shared";
        private readonly UdpClient m_server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public ExternalRadiusTests()
        {
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_server.Close();
        }

        private int Port
        {
            get { return ((IPEndPoint)m_server.Client.LocalEndPoint).Port; }
        }

        /// <summary>
        /// Accepts bob with passcode 123456 (PAP, RFC 2865), rejects anything else.
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] request;
                try { request = m_server.Receive(ref from); } catch (Exception) { return; }
                var authenticator = request.Skip(4).Take(16).ToArray();
                string user = null, password = null;
                for (int i = 20; i + 1 < request.Length; i += request[i + 1])
                {
                    var value = request.Skip(i + 2).Take(request[i + 1] - 2).ToArray();
                    if (request[i] == 1)
                        user = Encoding.UTF8.GetString(value);
                    if (request[i] == 2)
                    {
                        var mask = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Secret).Concat(authenticator).ToArray());
                        password = Encoding.UTF8.GetString(value.Take(16).Select((b, k) => (byte)(b ^ mask[k])).ToArray()).TrimEnd('\0');
                    }
                }
                byte code = user == "bob" && password == "123456" ? (byte)2 : (byte)3;
                var head = new byte[] { code, request[1], 0, 20 };
                var responseAuth = MD5.Create().ComputeHash(head.Concat(authenticator).Concat(Encoding.UTF8.GetBytes(Secret)).ToArray());
                var reply = head.Concat(responseAuth).ToArray();
                m_server.Send(reply, reply.Length, from);
            }
        }

        [Fact]
        public void ChecksPasscodesAgainstTheCustomersRadiusServer()
        {
            var config = new DataEntity()
                .Set(RadiusConfig.Fields.HostExternalRadiusEnabled, true)
                .Set(RadiusConfig.Fields.Servers, new List<DataEntity>
                {
                    new DataEntity()
                        .Set(RadiusConfig.ServerFields.HostDisplayName, "corp")
                        .Set(RadiusConfig.ServerFields.HostAddress, "127.0.0.1")
                        .Set(RadiusConfig.ServerFields.HostPort, Port)
                        .Set(RadiusConfig.ServerFields.HostSharedSecret, Secret)
                        .Set(RadiusConfig.ServerFields.ReceiveTimeout, 3000)
                });
            var cloud = ConnectorRpcTests.FromCloud();
            var configured = ConnectorRpcTests.Call(typeof(ICoreProxy).FullName, "Config", cloud, "RadiusServer", config);
            Assert.True(configured["Exception"].Type == JTokenType.Null, configured.ToString());

            var passed = ConnectorRpcTests.Call(typeof(IRadiusServerRpc).FullName, "AuthenticateUserByPasscode", cloud, "corp", "bob", "123456");
            Assert.True(passed["Exception"].Type == JTokenType.Null, passed.ToString());
            Assert.Equal((int)ExternalRadiusResult.AuthenticationSuccessful, (int)passed["Result"][ExternalRadiusReply.Fields.ReplyResult.ToString()]);

            var failed = ConnectorRpcTests.Call(typeof(IRadiusServerRpc).FullName, "AuthenticateUserByPasscode", cloud, "corp", "bob", "654321");
            Assert.Equal((int)ExternalRadiusResult.AuthenticationFailed, (int)failed["Result"][ExternalRadiusReply.Fields.ReplyResult.ToString()]);
        }
    }
}
