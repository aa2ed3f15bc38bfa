using System;
using System.Runtime.Serialization;

namespace Zalmevik.Dravonex.Rpc
{
    /// <summary>
    /// An exception to indicate that a remote procedure was not found
    /// </summary>
    [Serializable]
    public class RemoteProcedureNotFoundException : Exception
    {
        /// <summary>
        /// {0} is the method name, so "Add" gives "RPC Method 'Add' does not exist", and a null
        /// name gives "RPC Method '' does not exist". The protected serialization constructor lets
        /// RpcHostSerializedException keep this exception whole instead of only its message.
        /// </summary>
        private const string FormatString = "RPC Method '{0}' does not exist";

        /// <summary>
        /// Exception empty constructor
        /// </summary>
        public RemoteProcedureNotFoundException()
            : base()
        { }

        /// <summary>
        /// Exception constructor from a string and exception
        /// </summary>
        /// <param name="methodName">The method that could not be found</param>
        /// <param name="innerException">The inner exception</param>
        public RemoteProcedureNotFoundException(string methodName, Exception innerException)
            : base(string.Format(FormatString, methodName), innerException)
        { }

        /// <summary>
        /// Exception constructor from string
        /// </summary>
        /// <param name="methodName">The method that could not be found</param>
        public RemoteProcedureNotFoundException(string methodName)
            : base(string.Format(FormatString, methodName))
        { }

        /// <summary>
        /// Exception constructor from serialization
        /// </summary>
        /// <param name="info">The serialization info</param>
        /// <param name="context">The serialization context</param>
        protected RemoteProcedureNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
