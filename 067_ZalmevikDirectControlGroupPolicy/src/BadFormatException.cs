/*
 * Defines an exception with an optional message and inner exception, plus the protected
 * constructor that rebuilds an instance from serialization data.
 */
using System;
using System.Runtime.Serialization;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    public class BadFormatException : ApplicationException
    {
        public BadFormatException()
        {
        }

        public BadFormatException(string message)
            : base(message)
        {
        }

        public BadFormatException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected BadFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
