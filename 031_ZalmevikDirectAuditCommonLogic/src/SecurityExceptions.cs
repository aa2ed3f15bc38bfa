using System;
using System.Runtime.Serialization;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// The server refused the login (wrong credentials or no login for the account).
    /// </summary>
    [Serializable]
    public class AuthenticationException : DirectAuditException
    {
        public AuthenticationException() { }
        public AuthenticationException(string message) : base(message) { }
        public AuthenticationException(string message, Exception inner) : base(message, inner) { }
        protected AuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The login succeeded but the account lacks the permission the operation needs.
    /// </summary>
    [Serializable]
    public class UnauthorizedException : DirectAuditException
    {
        public UnauthorizedException() { }
        public UnauthorizedException(string message) : base(message) { }
        public UnauthorizedException(string message, Exception inner) : base(message, inner) { }
        protected UnauthorizedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
