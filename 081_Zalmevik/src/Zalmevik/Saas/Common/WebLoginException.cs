using System;
using System.Runtime.Serialization;

namespace Zalmevik.Saas.Common
{
    /// <summary>
    /// The exception that is thrown when a web login authentication error occurs.
    /// </summary>
    [Serializable]
    public class WebLoginException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the WebLoginException class. 
        /// </summary>
        public WebLoginException()
            : base("Web login failure")
        {
        }

        /// <summary>
        /// Initializes a new instance of the WebLoginException class with information about the exception that is thrown 
        /// when a web login error occurs. 
        /// </summary>
        public WebLoginException(string message)
            : base("Web login failure: " + message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WebLoginException class with information about the exception that is thrown 
        /// when a web login error occurs.
        /// </summary>
        public WebLoginException(string message, Exception exception)
            : base("Web login failure: " + message, exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WebLoginException class with information about the exception that is thrown 
        /// when a web login error occurs. 
        /// </summary>
        protected WebLoginException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
