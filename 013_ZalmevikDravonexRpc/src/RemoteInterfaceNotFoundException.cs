using System;
using System.Runtime.Serialization;

namespace Zalmevik.Dravonex.Rpc
{
    /// <summary>
    /// An exception to indicate that the remote interface is not found
    /// </summary>
    [Serializable]
    public class RemoteInterfaceNotFoundException : Exception
    {
        /// <summary>
        /// {0} is the interface name, so "ICalc" gives "RPC Interface 'ICalc' does not exist", and
        /// null leaves the quotes empty. The parameterless constructor skips this text. The
        /// serialization constructor lets RpcHostSerializedException keep this exception whole.
        /// </summary>
        private const string FormatString = "RPC Interface '{0}' does not exist";

        /// <summary>
        /// Empty remote interface not found exception constructor
        /// </summary>
        public RemoteInterfaceNotFoundException()
            : base()
        { }

        /// <summary>
        /// Remote Interface not found exception constructor
        /// </summary>
        /// <param name="iface">The interface not found</param>
        /// <param name="innerException">The inner exception</param>
        public RemoteInterfaceNotFoundException(string iface, Exception innerException)
            : base(string.Format(FormatString, iface), innerException)
        { }

        /// <summary>
        /// Interface not found constructor
        /// </summary>
        /// <param name="iface">The interface that was request</param>
        public RemoteInterfaceNotFoundException(string iface)
            : base(string.Format(FormatString, iface))
        { }

        /// <summary>
        /// Remote Interface not found constructor for serialization
        /// </summary>
        /// <param name="info">The serialized info</param>
        /// <param name="context">The serlized context</param>
        protected RemoteInterfaceNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
