/*
 * Declares a serializable exception whose constructors only pass their message and inner exception
 * on to System.Exception, adding no state of its own.
 */
namespace Zalmevik.Server.Audit
{
    [System.Serializable]
    public class CorruptedPacketException : System.Exception
    {
        public CorruptedPacketException() { }
        public CorruptedPacketException(string message) : base(message) { }
        public CorruptedPacketException(string message, System.Exception inner) : base(message, inner) { }
        /// <summary>
        /// Rebuilds the exception from serialized data; the base constructor restores its message
        /// and inner exception.
        /// </summary>
        protected CorruptedPacketException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
