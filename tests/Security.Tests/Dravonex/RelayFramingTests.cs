using System;
using System.IO;
using System.Text;
using Xunit;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.TcpRelay.Common;

namespace Security.Tests.Dravonex
{
    /// <summary>
    /// 015 relay wire format: a 4 byte length, then the message, read back by ControlMessage.FromBuffer.
    /// </summary>
    public class RelayFramingTests
    {
        private static ControlMessage RoundTrip(ControlMessage message, out long written)
        {
            using (var stream = new MemoryStream())
            {
                written = message.WriteToStream(stream);
                byte[] frame = stream.ToArray();
                int length = BitConverter.ToInt32(frame, 0);
                Assert.Equal(frame.Length - 4, length);
                return ControlMessage.FromBuffer(frame, 4, length);
            }
        }

        [Fact]
        public void DataMessage_FramesOnlyItsWindowOfTheBuffer()
        {
            byte[] buffer = Encoding.UTF8.GetBytes("xxPAYLOADyy");
            var message = new DataMessage("op-1", "host-7", "client-3", buffer, 2, 7, true, null)
            {
                Continues = true,
                IsBroadcast = true,
                MessageSendTime = 1234567
            };

            long written;
            var read = Assert.IsType<DataMessage>(RoundTrip(message, out written));

            Assert.Equal("op-1", read.OperationId);
            Assert.Equal("host-7", read.TargetId);
            Assert.Equal("client-3", read.SourceId);
            Assert.Equal("PAYLOAD", Encoding.UTF8.GetString(read.Buffer));
            Assert.True(read.Success);
            Assert.Equal("", read.Error);
            Assert.True(read.Continues);
            Assert.True(read.IsBroadcast);
            Assert.Equal(1234567, read.MessageSendTime);
        }

        [Fact]
        public void HealthResponse_CarriesAdditionalStatsEntity()
        {
            var stats = new DataEntity();
            stats.Set("Queue", 17);
            stats.Set("Name", "relay-a");
            var message = new HealthResponse { OperationId = "op-2", TotalConnects = 9, LastNavelSample = "", AdditionalStats = stats };

            long written;
            var read = Assert.IsType<HealthResponse>(RoundTrip(message, out written));

            Assert.Equal(9UL, read.TotalConnects);
            Assert.Equal(17, read.AdditionalStats.Get("Queue", 0));
            Assert.Equal("relay-a", read.AdditionalStats.Get("Name"));
        }

        [Fact]
        public void HealthResponse_WithoutANavelSample_IsSent()
        {
            long written;
            var read = Assert.IsType<HealthResponse>(RoundTrip(new HealthResponse { OperationId = "op-4", TotalUptimeSeconds = 60 }, out written));

            Assert.Equal(60UL, read.TotalUptimeSeconds);
            Assert.Equal("", read.LastNavelSample);
        }

        [Fact]
        public void HostHello_CarriesCredentials()
        {
            long written;
            var read = Assert.IsType<HostHello>(RoundTrip(new HostHello("connector-1", "key-1") { OperationId = "op-3" }, out written));

            Assert.Equal("connector-1", read.HostId);
            Assert.Equal("key-1", read.HostAccessKey);
            Assert.Equal(HostHello.CURRENT_HOST_VERSION, read.HostVersion);
        }
    }
}
