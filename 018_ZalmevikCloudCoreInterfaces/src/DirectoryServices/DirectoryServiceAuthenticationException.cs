/*
 * Exception for a failed directory-service authentication that carries an
 * AuthenticationFailureReason alongside the message and inner exception. GetObjectData writes the
 * reason under the key "Reason", and the protected constructor reads it back. ToString adds the
 * native error code when the inner exception is a Win32Exception.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Zalmevik.Cloud.Core.Interfaces.DirectoryServices
{
    public class DirectoryServiceAuthenticationException : DirectoryServiceException
    {
        public DirectoryServiceAuthenticationException(string reason, AuthenticationFailureReason reasonCode = AuthenticationFailureReason.Unknown, Exception innerException = null)
            : base(reason, innerException)
        {
            Reason = reasonCode;
        }

        protected DirectoryServiceAuthenticationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null) throw new ArgumentNullException("info");

            try
            {
                // The cast expects the stored value to be an AuthenticationFailureReason; data
                // without this key, or with a value of another type, ends up in the catch below.
                Reason = (AuthenticationFailureReason)info.GetValue("Reason", typeof(AuthenticationFailureReason));
            }
            catch
            {
                // Any failure to read the key leaves the reason as Unknown instead of failing
                // deserialization.
                Reason = AuthenticationFailureReason.Unknown;
            }
        }

        public enum AuthenticationFailureReason
        {
            /// <summary>
            /// The reason is not known.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// The user is not authorized.
            /// </summary>
            NotAuthorized = 1,
            /// <summary>
            /// The credentials are invalid.
            /// </summary>
            InvalidCredentials = 2,
            /// <summary>
            /// The directory could not be reached.
            /// </summary>
            ConnectionError = 3,
            /// <summary>
            /// An exception occurred.
            /// </summary>
            Exception = 4,
            /// <summary>
            /// The password has expired.
            /// </summary>
            PasswordExpired = 5,
            /// <summary>
            /// The account is locked.
            /// </summary>
            Locked = 6
        }

        /// <summary>
        /// A public, writable field whose default of 0 means Unknown, which is what the
        /// parameterless constructor leaves.
        /// </summary>
        public AuthenticationFailureReason Reason;

        public DirectoryServiceAuthenticationException()
        {
        }

        public override string ToString()
        {
            var win32Exception = InnerException as Win32Exception;
            if (win32Exception != null)
            {
                // For example, an inner Win32Exception with NativeErrorCode 5 yields the base text
                // followed by " Win32 error code: 5".
                return base.ToString() + " Win32 error code: " + win32Exception.NativeErrorCode;
            }
            return base.ToString();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");

            base.GetObjectData(info, context);
            // This key must match the one the serialization constructor reads, or the reason comes
            // back as Unknown.
            info.AddValue("Reason", Reason);
        }
    }
}
