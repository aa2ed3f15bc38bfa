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

        private class WaitingBinder : IBinder
        {
            public readonly ManualResetEvent Entered = new ManualResetEvent(false);
            public readonly ManualResetEvent Release = new ManualResetEvent(false);
            public int Calls;

            public IList<ServiceEndpoint> GetServers()
            {
                Interlocked.Increment(ref Calls);
                Entered.Set();
                Release.WaitOne();
                return new List<ServiceEndpoint>();
            }
        }

        // A bind still under way when the broker stops must not arm the binding timer again.
        [Fact]
        public void Stop_DuringABind_KeepsTheBrokerFromBindingAgain()
        {
            var binder = new WaitingBinder();
            string spool = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var broker = new Broker(binder, spool, TimeSpan.Zero, TimeSpan.FromSeconds(5), TimeSpan.Zero,
                                    TimeSpan.FromSeconds(1), 10, null);
            broker.Start();
            Assert.True(binder.Entered.WaitOne(5000));
            broker.Stop();
            binder.Release.Set();
            Thread.Sleep(2500);

            Assert.Equal(1, binder.Calls);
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
