using System;
using System.Runtime.Serialization;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// The agent has not finished initializing, so it cannot answer yet.
    /// </summary>
    [Serializable]
    public class NotInitializedException : DirectAuthorizeException
    {
        public NotInitializedException() : base("The agent is not initialized")
        {
        }

        protected NotInitializedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The computer is not joined to a zone.
    /// </summary>
    [Serializable]
    public class NotJoinedException : DirectAuthorizeException
    {
        public NotJoinedException() : base("The computer is not joined to a zone")
        {
        }

        protected NotJoinedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The agent runs in rescue mode and refuses the request.
    /// </summary>
    [Serializable]
    public class RescueException : DirectAuthorizeException
    {
        public RescueException() : base("The agent is in rescue mode")
        {
        }

        protected RescueException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
