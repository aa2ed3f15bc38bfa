using System;
using System.Runtime.Serialization;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// The cloud does not accept this connector's protocol or software version.
    /// </summary>
    [Serializable]
    public class VersionMismatchException : Exception
    {
        public VersionMismatchException() { }
        public VersionMismatchException(string message) : base(message) { }
        public VersionMismatchException(string message, Exception inner) : base(message, inner) { }
        protected VersionMismatchException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
