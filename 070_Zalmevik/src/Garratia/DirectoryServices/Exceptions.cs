using System;
using System.Runtime.Serialization;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Thrown when the server refuses the user name or password.
    /// </summary>
    [Serializable]
    public class AuthenticationException : ZalmevikException
    {
        public AuthenticationException() { }
        public AuthenticationException(string message) : base(message) { }
        public AuthenticationException(string message, Exception inner) : base(message, inner) { }
        protected AuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when no server of the directory can be reached.
    /// </summary>
    [Serializable]
    public class ServerNotOperationalException : ZalmevikException
    {
        public ServerNotOperationalException() { }
        public ServerNotOperationalException(string message) : base(message) { }
        public ServerNotOperationalException(string message, Exception inner) : base(message, inner) { }
        protected ServerNotOperationalException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when an object of that name already exists.
    /// </summary>
    [Serializable]
    public class ObjectAlreadyExistException : ZalmevikException
    {
        public ObjectAlreadyExistException() { }
        public ObjectAlreadyExistException(string message) : base(message) { }
        public ObjectAlreadyExistException(string message, Exception inner) : base(message, inner) { }
        protected ObjectAlreadyExistException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when the server refers the request to another server.
    /// </summary>
    [Serializable]
    public class ReferralException : ZalmevikException
    {
        public ReferralException() { }
        public ReferralException(string message) : base(message) { }
        public ReferralException(string message, Exception inner) : base(message, inner) { }
        protected ReferralException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when the object does not exist.
    /// </summary>
    [Serializable]
    public class ObjectNotFoundException : ZalmevikException
    {
        public ObjectNotFoundException() { }
        public ObjectNotFoundException(string message) : base(message) { }
        public ObjectNotFoundException(string message, Exception inner) : base(message, inner) { }
        protected ObjectNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private readonly string m_path;

        public ObjectNotFoundException(string message, string path, Exception inner)
            : base(SafeFormat.Format("{0} ({1})", message, path), inner)
        {
            m_path = path;
        }

        /// <summary>
        /// Path of the object that was not found, when known.
        /// </summary>
        public string Path
        {
            get { return m_path; }
        }
    }

    /// <summary>
    /// Thrown when the operation needs an object without children.
    /// </summary>
    [Serializable]
    public class NotAllowedOnNonLeafObjectException : ZalmevikException
    {
        public NotAllowedOnNonLeafObjectException() { }
        public NotAllowedOnNonLeafObjectException(string message) : base(message) { }
        public NotAllowedOnNonLeafObjectException(string message, Exception inner) : base(message, inner) { }
        protected NotAllowedOnNonLeafObjectException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when a value breaks a constraint of the schema.
    /// </summary>
    [Serializable]
    public class ConstraintViolationException : ZalmevikException
    {
        public ConstraintViolationException() { }
        public ConstraintViolationException(string message) : base(message) { }
        public ConstraintViolationException(string message, Exception inner) : base(message, inner) { }
        protected ConstraintViolationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when the request goes past an administrative limit.
    /// </summary>
    [Serializable]
    public class AdminLimitException : ZalmevikException
    {
        public AdminLimitException() { }
        public AdminLimitException(string message) : base(message) { }
        public AdminLimitException(string message, Exception inner) : base(message, inner) { }
        protected AdminLimitException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when the server is unwilling to perform the request.
    /// </summary>
    [Serializable]
    public class UnwillingToPerformException : ZalmevikException
    {
        public UnwillingToPerformException() { }
        public UnwillingToPerformException(string message) : base(message) { }
        public UnwillingToPerformException(string message, Exception inner) : base(message, inner) { }
        protected UnwillingToPerformException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when the server reports a general failure.
    /// </summary>
    [Serializable]
    public class GeneralFailureException : ZalmevikException
    {
        public GeneralFailureException() { }
        public GeneralFailureException(string message) : base(message) { }
        public GeneralFailureException(string message, Exception inner) : base(message, inner) { }
        protected GeneralFailureException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when a value has the wrong syntax for its attribute.
    /// </summary>
    [Serializable]
    public class InvalidAttributeSyntaxException : ZalmevikException
    {
        public InvalidAttributeSyntaxException() { }
        public InvalidAttributeSyntaxException(string message) : base(message) { }
        public InvalidAttributeSyntaxException(string message, Exception inner) : base(message, inner) { }
        protected InvalidAttributeSyntaxException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when the server reports an operations error.
    /// </summary>
    [Serializable]
    public class OperationsErrorException : ZalmevikException
    {
        public OperationsErrorException() { }
        public OperationsErrorException(string message) : base(message) { }
        public OperationsErrorException(string message, Exception inner) : base(message, inner) { }
        protected OperationsErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when a distinguished name has the wrong syntax.
    /// </summary>
    [Serializable]
    public class InvalidDNSyntaxException : ZalmevikException
    {
        public InvalidDNSyntaxException() { }
        public InvalidDNSyntaxException(string message) : base(message) { }
        public InvalidDNSyntaxException(string message, Exception inner) : base(message, inner) { }
        protected InvalidDNSyntaxException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when a password does not meet the password policy.
    /// </summary>
    [Serializable]
    public class PasswordNotMeetPolicyRequirementException : ZalmevikException
    {
        public PasswordNotMeetPolicyRequirementException() { }
        public PasswordNotMeetPolicyRequirementException(string message) : base(message) { }
        public PasswordNotMeetPolicyRequirementException(string message, Exception inner) : base(message, inner) { }
        protected PasswordNotMeetPolicyRequirementException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when an object's class is not one this library knows.
    /// </summary>
    [Serializable]
    public class UnknownClassException : ZalmevikException
    {
        public UnknownClassException() { }
        public UnknownClassException(string message) : base(message) { }
        public UnknownClassException(string message, Exception inner) : base(message, inner) { }
        protected UnknownClassException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when a name cannot be translated from one form to another.
    /// </summary>
    [Serializable]
    public class TranslationException : ZalmevikException
    {
        public TranslationException() { }
        public TranslationException(string message) : base(message) { }
        public TranslationException(string message, Exception inner) : base(message, inner) { }
        protected TranslationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown when an attribute that was asked for does not exist.
    /// </summary>
    [Serializable]
    public class RequestedAttributeNotExist : ZalmevikException
    {
        public RequestedAttributeNotExist() { }
        public RequestedAttributeNotExist(string message) : base(message) { }
        public RequestedAttributeNotExist(string message, Exception inner) : base(message, inner) { }
        protected RequestedAttributeNotExist(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

}
