using System;
using System.Runtime.Serialization;

namespace Zalmevik.Saas.Common
{
    /// <summary>
    /// The exception that is thrown when an HTTP client error occurs.
    /// </summary>
    [Serializable]
    public class HttpClientException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the HttpClientException class. 
        /// </summary>
        public HttpClientException()
            : base("HTTP client failure.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the HttpClientException class with information about the exception that is thrown 
        /// when an HTTP client error occurs. 
        /// </summary>
        public HttpClientException(string message)
            : base("HTTP client failure: " + message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the HttpClientException class with information about the exception that is thrown 
        /// when an HTTP client error occurs.
        /// </summary>
        public HttpClientException(string message, Exception inner)
            : base("HTTP client failure: " + message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the HttpClientException class with serialized data. 
        /// </summary>
        protected HttpClientException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    
        /// <summary>
        /// Implements the base Exceptions GetObjectData call for serializing/saving state.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
