using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;
using Zalmevik.DirectAuthorize.Mfa;

namespace Security.Tests.DirectAuthorize
{
    /// <summary>
    /// The MFA config service protocol (045): ConfigClient's messages go to bytes through their own
    /// Serialize and come back through ConfigMessage.DeserializeMessage as the service reads them;
    /// ConfigClient reaches a pipe server started here under the service's pipe name.
    /// </summary>
    public class ConfigClientTests
    {
        private static readonly Type MessageId = typeof(ConfigMessage).GetNestedType("MessageID", BindingFlags.NonPublic);

        public static IEnumerable<object[]> MessageIds()
        {
            foreach (string id in Enum.GetNames(MessageId))
            {
                if (id != "ReplyFlag")
                    yield return new object[] { id };
            }
        }

        /// <summary>
        /// The message for the id, from the protocol's own factory (as the service builds it)
        /// </summary>
        private static ConfigMessage Create(string id)
        {
            var create = typeof(ConfigMessage).GetMethod("CreateMessage", BindingFlags.NonPublic | BindingFlags.Static);
            return (ConfigMessage)create.Invoke(null, new object[] { Enum.Parse(MessageId, id) });
        }

        [Theory]
        [MemberData(nameof(MessageIds))]
        public void MessageRoundTripsThroughTheWire(string id)
        {
            var sent = Create(id);
            AgentProtocolTests.Fill(sent);

            var received = ConfigMessage.DeserializeMessage(new MemoryStream(sent.ToByteArray()));

            AgentProtocolTests.AssertSameMessage(sent, received);
        }

        [Fact]
        public void UnenrollReplyCarriesTheEnrollResult()
        {
            var sent = new UnenrollReply { Result = CloudJoin.EnrollResult.EndpointFailed };
            var received = (UnenrollReply)ConfigMessage.FromByteArray(sent.ToByteArray());
            Assert.Equal(CloudJoin.EnrollResult.EndpointFailed, received.Result);
        }

        [Fact]
        public void ClientRegistersWithThePipeServer()
        {
            using (var server = new NamedPipeServerStream(ConfigClient.PIPE_NAME, PipeDirection.InOut, 1, PipeTransmissionMode.Byte))
            {
                var serve = Task.Run(() =>
                {
                    server.WaitForConnection();
                    var request = ConfigMessage.DeserializeMessage(server);
                    var reply = new UseConfigServiceReply { CurrentUser = 1 }.ToByteArray();
                    try
                    {
                        server.Write(reply, 0, reply.Length);
                        server.Flush();
                    }
                    catch (IOException)
                    {
                        // under Mono the client may have given up already (see below)
                    }
                    return request;
                });

                Exception clientError = Record.Exception(() => ConfigClient.CheckSharedSecret());

                Assert.True(serve.Wait(TimeSpan.FromSeconds(20)), "no client reached the pipe server");
                var received = Assert.IsType<UseConfigServiceRequest>(serve.Result);
                Assert.True(received.InUse);
                // Under Mono the client stops at WaitForPipeDrain, which only Windows pipes have.
                if (clientError != null)
                    Assert.IsType<PlatformNotSupportedException>(clientError);

            }
        }
    }
}
