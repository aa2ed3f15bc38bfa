/*
 * A serializable exception type with no fields of its own, whose four constructors pass straight
 * to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Zalmevik.Server.Interface
{
    [Serializable]
    public class WinRegistryConnectionException : Exception
    {
        public WinRegistryConnectionException()
        { }

        public WinRegistryConnectionException(string message)
            : base(message)
        { }

        public WinRegistryConnectionException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Serialization calls this constructor to rebuild the exception; the base restores the
        /// message and inner exception.
        /// </summary>
        protected WinRegistryConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
