using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using Zalmevik.DirectAuthorize.Agent.Common;

namespace Security.Tests.DirectAuthorize
{
    /// <summary>
    /// The agent protocol: every message the client (038) sends or the agent answers goes to bytes
    /// through its own Serialize and comes back through AgentMessage.DeserializeMessage, as the
    /// agent's pipe server reads it.
    /// </summary>
    public class AgentProtocolTests
    {
        private static readonly Assembly Protocol = typeof(AgentMessage).Assembly;

        public static IEnumerable<object[]> MessageIds()
        {
            foreach (AgentMessage.MessageID id in Enum.GetValues(typeof(AgentMessage.MessageID)))
            {
                // Only the messages this library defines; the alternative MFA source messages come
                // with their own creator (045), and ReplyFlag is no message.
                if (Protocol.GetType("Zalmevik.DirectAuthorize.Agent.Common." + id) != null)
                    yield return new object[] { id.ToString() };
            }
        }

        [Theory]
        [MemberData(nameof(MessageIds))]
        public void MessageRoundTripsThroughTheWire(string name)
        {
            var type = Protocol.GetType("Zalmevik.DirectAuthorize.Agent.Common." + name);
            var sent = (AgentMessage)Activator.CreateInstance(type);
            Fill(sent);

            byte[] bytes = sent.ToByteArray();
            var received = AgentMessage.DeserializeMessage(new MemoryStream(bytes));

            AssertSameMessage(sent, received);
        }

        /// <summary>
        /// Sets every simple-typed property to a distinct value
        /// </summary>
        internal static void Fill(object message)
        {
            int seed = 1;
            foreach (var property in WritableProperties(message.GetType()))
            {
                object value = Sample(property.PropertyType, seed++);
                if (value != null)
                    property.SetValue(message, value);
            }
        }

        internal static void AssertSameMessage(object sent, object received)
        {
            var type = sent.GetType();
            Assert.IsType(type, received);
            foreach (var property in WritableProperties(type))
            {
                object expected = property.GetValue(sent);
                object actual = property.GetValue(received);
                if ((expected ?? actual) is IEnumerable && !((expected ?? actual) is string))
                    Assert.Equal(Items(expected), Items(actual));
                else
                    Assert.Equal(expected?.ToString(), actual?.ToString());
            }
        }

        [Fact]
        public void UnknownMessageTypeIsRefused()
        {
            var bytes = BitConverter.GetBytes((ushort)0x7777);
            var ex = Assert.Throws<Exception>(() => AgentMessage.DeserializeMessage(new MemoryStream(bytes)));
            Assert.Contains("Unknown message type", ex.Message);
        }

        /// <summary>
        /// A list's items as text; a message may send a null list as an empty one
        /// </summary>
        private static IEnumerable<string> Items(object list)
        {
            return list == null ? Enumerable.Empty<string>() : ((IEnumerable)list).Cast<object>().Select(o => o?.ToString()).ToList();
        }

        private static IEnumerable<PropertyInfo> WritableProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.CanRead && p.GetIndexParameters().Length == 0);
        }

        /// <summary>
        /// A distinct value of the simple types; null leaves the property at its default
        /// </summary>
        private static object Sample(Type type, int seed)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(string)) return "value" + seed;
            if (underlying == typeof(bool)) return seed % 2 == 1;
            if (underlying == typeof(int)) return 1000 + seed;
            if (underlying == typeof(uint)) return (uint)(2000 + seed);
            if (underlying == typeof(long)) return 3000L + seed;
            if (underlying == typeof(Guid)) return new Guid(seed, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11);
            if (underlying == typeof(TimeSpan)) return TimeSpan.FromMinutes(seed);
            if (underlying == typeof(DateTime)) return new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddHours(seed);
            if (underlying == typeof(IntPtr)) return new IntPtr(4000 + seed);
            if (underlying.IsEnum)
            {
                var values = Enum.GetValues(underlying);
                return values.GetValue(seed % values.Length);
            }
            if (underlying == typeof(List<string>)) return new List<string> { "a" + seed, "b" + seed };
            return null;
        }
    }
}
