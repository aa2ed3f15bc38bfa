using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.Garratia;

namespace Security.Tests.DirectAudit
{
    /// <summary>
    /// 004's agent target (AuditTrailTargetDb), which sends audit trail events to the agent port
    /// read from the registry. Reconnect is what the registry watcher on the agent key, and each
    /// event sent while unconnected, call.
    /// </summary>
    [Collection("AgentRegistry")]
    public class AuditTrailTargetTests
    {
        // The agent is not listening yet when the first connection is tried; once it listens on
        // that port, the next Reconnect connects and exchanges versions with it.
        [Fact]
        public void AgentTarget_ConnectsOnceTheAgentListensOnThePortThatFailedFirst()
        {
            TcpListener agent = new TcpListener(IPAddress.Loopback, 0);
            agent.Start();
            int port = ((IPEndPoint)agent.LocalEndpoint).Port;
            agent.Stop();
            int oldPort = AgentSettings.CurrentPort;
            AgentSettings.CurrentPort = port;
            Type type = typeof(TcpConnection).Assembly.GetType("Zalmevik.DirectAudit.AuditTrail.AuditTrailTargetDb");
            IDisposable target = (IDisposable)Activator.CreateInstance(type, true);
            MethodInfo reconnect = type.GetMethod("Reconnect");
            agent = new TcpListener(IPAddress.Loopback, port);
            try
            {
                reconnect.Invoke(target, new object[] { null, null });

                agent.Start();
                System.Threading.Tasks.Task<byte> hello = System.Threading.Tasks.Task.Run(() =>
                {
                    using (TcpConnection connection = new TcpConnection(agent.AcceptTcpClient()))
                    {
                        byte message = connection.ReadByte();
                        connection.ReadInt();
                        connection.Write(1);
                        connection.WriteFlush();
                        return message;
                    }
                });
                reconnect.Invoke(target, new object[] { null, null });

                Assert.True(hello.Wait(TimeSpan.FromSeconds(10)), "the agent was not connected to");
                Assert.Equal((byte)AuditTrailMessage.VersionExchange, hello.Result);
            }
            finally
            {
                target.Dispose();
                agent.Stop();
                AgentSettings.CurrentPort = oldPort;
            }
        }
    }
}
