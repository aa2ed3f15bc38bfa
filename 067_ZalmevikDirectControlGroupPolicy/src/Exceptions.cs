/*
 * Three exception types, each derived from ApplicationException with the usual constructors, give
 * the policy code separate failures to throw. ZalmevikPolicy throws AccessDeniedException for
 * security or permission errors, AlreadyExistsException when a migration would replace an existing
 * policy file, and FileIOException for other file I/O errors.
 */
using System;
using System.Runtime.Serialization;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    public class AccessDeniedException : System.ApplicationException
    {
        public AccessDeniedException() : base() { }
        public AccessDeniedException(string message) : base(message) { }
        public AccessDeniedException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Restores an instance from serialized data by passing both arguments to the base
        /// constructor unchanged.
        /// </summary>
        protected AccessDeniedException(
          SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public class AlreadyExistsException : System.ApplicationException
    {
        public AlreadyExistsException() : base() { }
        public AlreadyExistsException(string message) : base(message) { }
        public AlreadyExistsException(string message, Exception inner) : base(message, inner) { }

        protected AlreadyExistsException(
          SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public class FileIOException : System.ApplicationException
    {
        public FileIOException() : base() { }
        public FileIOException(string message) : base(message) { }
        public FileIOException(string message, Exception inner) : base(message, inner) { }

        protected FileIOException(
          SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
