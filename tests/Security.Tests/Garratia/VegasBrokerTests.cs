using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Vegas.Client;
using Zalmevik.Garratia.Vegas.Common;

namespace Security.Tests.Garratia
{
    public class VegasBrokerTests
    {
        private class LoopbackBinder : IBinder
        {
            private readonly int m_port;

            public LoopbackBinder(int port)
            {
                m_port = port;
            }

            public IList<ServiceEndpoint> GetServers()
            {
                return new List<ServiceEndpoint> { new ServiceEndpoint("127.0.0.1", m_port) };
            }
        }

        // The collector on this machine accepts the connection; without Kerberos here the
        // broker cannot authenticate it, so what the agent sends must wait in the spool file.
        [Fact]
        public void Broker_SpoolsMessagesUntilItIsBoundToACollector()
        {
            var collector = new TcpListener(IPAddress.Loopback, 0);
            collector.Start();
            int port = ((IPEndPoint)collector.LocalEndpoint).Port;
            string spool = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Guid module = Guid.NewGuid();
            Guid session = Guid.NewGuid();
            var broker = new Broker(new LoopbackBinder(port), spool);
            try
            {
                broker.Start();
                using (TcpClient accepted = collector.AcceptTcpClient())
                {
                    AsyncChannel channel = broker.OpenAsyncChannel(module, session, new byte[] { 1, 2 });
                    MemoryWriter packet = channel.StartPacket(true);
                    packet.Put("audit event");
                    channel.Write(packet);

                    Assert.False(broker.IsBound);
                    string file = Path.Combine(spool, session + DBQ_Manager.FILE_EXTENSION);
                    var set = new SortedList<string, string> { { Path.GetFileName(file), file } };
                    using (var queue = new DBQ_Manager(set, DBQ_FIFO_MODE.ReadOnly))
                    {
                        Assert.Equal(1, queue.Count);
                        byte[] head = queue.GetHead();
                        Assert.Equal("audit event", new MemoryReader(head, 0, head.Length, true).GetString());
                        byte[] descriptor = queue.GetDescriptor();
                        Assert.Equal(module, new Guid(new MemoryReader(descriptor, 0, descriptor.Length, false).GetBytes()));
                    }
                }
            }
            finally
            {
                broker.Stop();
                collector.Stop();
            }
        }
    }
}
