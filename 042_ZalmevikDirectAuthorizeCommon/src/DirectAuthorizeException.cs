using System;
using System.Runtime.Serialization;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Base of the DirectAuthorize errors that the agent, its client and the tools report to the user.
    /// </summary>
    [Serializable]
    public class DirectAuthorizeException : Exception
    {
        public DirectAuthorizeException()
        {
        }

        public DirectAuthorizeException(string message) : base(message)
        {
        }

        public DirectAuthorizeException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DirectAuthorizeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The agent needs (re-)authentication before it elevates: carries what the credential prompt needs
    /// to answer it.
    /// </summary>
    [Serializable]
    public class AuthenticationFailureException : DirectAuthorizeException
    {
        public AuthenticationFailureException(SamName user, int errorCode, ushort authType, string sessionId, AuthenticationPackage.EncryptProperty encryptProperty)
            : base(string.Format("Authentication of '{0}' failed (error {1})", user, errorCode))
        {
            User = user;
            ErrorCode = errorCode;
            AuthType = authType;
            SessionId = sessionId;
            EncryptProperty = encryptProperty;
        }

        public AuthenticationFailureException(SamName user, int errorCode, ushort authType, string sessionId, AuthenticationPackage.EncryptProperty encryptProperty, string message)
            : base(message)
        {
            User = user;
            ErrorCode = errorCode;
            AuthType = authType;
            SessionId = sessionId;
            EncryptProperty = encryptProperty;
        }

        public SamName User { get; private set; }
        public int ErrorCode { get; private set; }
        /// <summary>
        /// The AuthenticationType flags the agent requires, as a number
        /// </summary>
        public ushort AuthType { get; private set; }
        public string SessionId { get; private set; }
        public AuthenticationPackage.EncryptProperty EncryptProperty { get; private set; }
    }

    [Serializable]
    public class RoleNotFoundException : DirectAuthorizeException
    {
        public RoleNotFoundException(string message) : base(message)
        {
        }
    }

    [Serializable]
    public class PrivilegedSessionExpiredException : DirectAuthorizeException
    {
        public PrivilegedSessionExpiredException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The role asks for a justification before it is used
    /// </summary>
    [Serializable]
    public class JustificationException : DirectAuthorizeException
    {
        public JustificationException() : base("A justification is required to use this role.")
        {
        }
    }

    [Serializable]
    public class SecurityVulnerabilityException : DirectAuthorizeException
    {
        public SecurityVulnerabilityException(string message) : base(message)
        {
        }
    }

    [Serializable]
    public class InsufficientPermissionException : DirectAuthorizeException
    {
        public InsufficientPermissionException(string message) : base(message)
        {
        }
    }

    [Serializable]
    public class RegistryNotFoundException : DirectAuthorizeException
    {
        public RegistryNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A connector, tenant or other object the request named was not found.
    /// </summary>
    [Serializable]
    public class NotFoundException : DirectAuthorizeException
    {
        public NotFoundException(string message) : base(message)
        {
        }

        protected NotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
