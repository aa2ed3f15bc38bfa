using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zalmevik.DirectAuthorize.Session.Common;

namespace Security.Tests.DirectAuthorize
{
    /// <summary>
    /// The session protocol (050) between the agent and dzsession: every message goes to bytes and
    /// back through SessionMessage.DeserializeMessage.
    /// </summary>
    public class SessionProtocolTests
    {
        public static IEnumerable<object[]> MessageTypes()
        {
            return typeof(SessionMessage).Assembly.GetTypes()
                .Where(t => typeof(SessionMessage).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => new object[] { t.Name });
        }

        [Theory]
        [MemberData(nameof(MessageTypes))]
        public void MessageRoundTripsThroughThePipe(string name)
        {
            var type = typeof(SessionMessage).Assembly.GetTypes().Single(t => t.Name == name);
            var sent = (SessionMessage)Activator.CreateInstance(type);
            AgentProtocolTests.Fill(sent);

            var received = SessionMessage.DeserializeMessage(new MemoryStream(sent.ToByteArray()));

            AgentProtocolTests.AssertSameMessage(sent, received);
        }
    }
}
