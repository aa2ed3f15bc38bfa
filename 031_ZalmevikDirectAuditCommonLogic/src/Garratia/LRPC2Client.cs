// Stand-in for Zalmevik.Garratia.LRPC2Client (070 does not hold it): the client of the local RPC
// (Windows ALPC) endpoints of the Zalmevik client agent. Its wire protocol is not in the tree,
// so Connect reports the endpoint as unreachable and the callers take their "no reply" path;
// Parse reads the reply elements as the callers expect them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Zalmevik.Garratia
{
    public class LRPC2Client : IDisposable
    {
        private readonly string m_endpoint;

        public LRPC2Client(string endpoint)
        {
            m_endpoint = endpoint;
        }

        public void Connect()
        {
            throw new ZalmevikException(SafeFormat.Format("The local RPC endpoint '{0}' of the Zalmevik client is not available", m_endpoint));
        }

        public IEnumerable<object> SendCommandAndGetReply(ushort command, object[] arguments)
        {
            throw new ZalmevikException(SafeFormat.Format("Not connected to the local RPC endpoint '{0}' (command {1})", m_endpoint, command));
        }

        /// <summary>
        /// One element of a reply as T; position only names the element in the error.
        /// </summary>
        public static T Parse<T>(object value, int position)
        {
            if (value is T)
            {
                return (T)value;
            }
            try
            {
                if (typeof(T) == typeof(IEnumerable<string>))
                {
                    List<string> list = new List<string>();
                    foreach (object item in (IEnumerable)value)
                    {
                        list.Add(Convert.ToString(item, CultureInfo.InvariantCulture));
                    }
                    return (T)(object)list;
                }
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                throw new ZalmevikException(SafeFormat.Format("Reply element {0} is not a {1}: {2}", position, typeof(T).Name, e.Message));
            }
        }

        public void Dispose()
        {
        }
    }
}
