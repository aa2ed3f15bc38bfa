using System;

namespace Zalmevik.DirectControl.Util.DirectoryServices
{
    /// <summary>
    /// Exception thrown by a <see cref="DirectoryService"/> class when it
    /// cannot locate a server.
    /// </summary>
    [Serializable]
    public class ServerNotOperationalException : System.SystemException
    {
        public ServerNotOperationalException() { }
        public ServerNotOperationalException(string message) : base(message) { }
        /// <summary>
        /// HandleCOMException throws this for both the server-down and the no-such-domain codes,
        /// with the COMException as inner.
        /// </summary>
        public ServerNotOperationalException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Required by [Serializable]: rebuilds the exception when it is deserialized or crosses an
        /// application domain.
        /// </summary>
        protected ServerNotOperationalException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Exception thrown by a <see cref="DirectoryService"/> class when it
    /// cannot resolve referral.
    /// </summary>
    [Serializable]
    public class ReferralException : System.SystemException
    {
        public ReferralException() { }
        public ReferralException(string message) : base(message) { }
        /// <summary>
        /// HandleCOMException throws this for the referral code, with the COMException as inner.
        /// </summary>
        public ReferralException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Deserialization constructor, needed for the same reason as above.
        /// </summary>
        protected ReferralException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Exception thrown when an entry with the same name already
    /// exists in the system.
    /// </summary>
    [Serializable]
    public class AlreadyExistsException : System.Exception
    {
        public AlreadyExistsException() { }
        public AlreadyExistsException(string message) : base(message) { }
        public AlreadyExistsException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Deserialization constructor, needed for the same reason as above.
        /// </summary>
        protected AlreadyExistsException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Exception thrown if an invalid filter is specified for a search.
    /// Usually this happens when no vendor specific filter string is set for a query.
    /// </summary>
    [Serializable]
    public class UnwillingProcessRequestException : System.Exception
    {
        public UnwillingProcessRequestException() { }
        public UnwillingProcessRequestException(string message) : base(message) { }
        public UnwillingProcessRequestException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Deserialization constructor, needed for the same reason as above.
        /// </summary>
        protected UnwillingProcessRequestException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
