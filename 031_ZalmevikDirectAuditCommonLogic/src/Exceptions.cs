/*
 * Exception types that ExceptionHandler returns or throws in place of a SqlException. Each type
 * has the same four constructors: none, a message, a message with an inner exception, and the
 * protected serialization one. None of them adds fields, so callers tell cases apart only by type
 * and message. The Database-prefixed types come from GetEmbeddedException, which handles error
 * 50000 with the ExceptionCaught state, an error number carried at the start of the message text.
 * The unprefixed types come from the direct number-and-state mapping.
 */
using System;
using System.Runtime.Serialization;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using Zalmevik.DirectAudit.Common.Logic.Properties;

namespace Zalmevik.DirectAudit.Common.Logic
{
    [Serializable]
    public class AlreadyUsedByAnotherInstallationException : DirectAuditException
    {
        public AlreadyUsedByAnotherInstallationException() { }
        public AlreadyUsedByAnotherInstallationException(string message) : base(message) { }
        public AlreadyUsedByAnotherInstallationException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Serialization constructor: the runtime calls it when a [Serializable] exception is
        /// deserialized, so each type here keeps one and forwards it to the base.
        /// </summary>
        protected AlreadyUsedByAnotherInstallationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    [Serializable]
    public class StoredProcedureNotFoundException : DirectAuditException
    {
        public StoredProcedureNotFoundException() { }
        public StoredProcedureNotFoundException(string message) : base(message) { }
        public StoredProcedureNotFoundException(string message, Exception inner) : base(message, inner) { }
        protected StoredProcedureNotFoundException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// The direct mapping builds this for the six server-connection numbers (-1, 2, 53, 64, 10054,
    /// 10061). The embedded path uses DatabaseConnectDatabaseException for the same numbers.
    /// </summary>
    [Serializable]
    public class ConnectDatabaseException : DirectAuditException
    {
        public ConnectDatabaseException() { }
        public ConnectDatabaseException(string message) : base(message) { }
        public ConnectDatabaseException(string message, Exception inner) : base(message, inner) { }
        protected ConnectDatabaseException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Built only by the embedded path, for the same connection numbers as
    /// ConnectDatabaseException, plus number 0 with the SSPI-context message.
    /// </summary>
    [Serializable]
    public class DatabaseConnectDatabaseException : DirectAuditException
    {
        public DatabaseConnectDatabaseException() { }
        public DatabaseConnectDatabaseException(string message) : base(message) { }
        public DatabaseConnectDatabaseException(string message, Exception inner) : base(message, inner) { }
        protected DatabaseConnectDatabaseException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Embedded-path form of the login failures 18452, 18456 and 4060. Because it derives from
    /// AuthenticationException, a catch for the base type also receives it.
    /// </summary>
    [Serializable]
    public class DatabaseAuthenticationException : AuthenticationException
    {
        public DatabaseAuthenticationException() { }
        public DatabaseAuthenticationException(string message) : base(message) { }
        public DatabaseAuthenticationException(string message, Exception inner) : base(message, inner) { }
        protected DatabaseAuthenticationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Embedded-path form of the permission-denied numbers 229, 15247, 15151, 2760, 7666 and 7314.
    /// A catch for UnauthorizedException also receives it.
    /// </summary>
    [Serializable]
    public class DatabaseUnauthorizedException : UnauthorizedException
    {
        public DatabaseUnauthorizedException() { }
        public DatabaseUnauthorizedException(string message) : base(message) { }
        public DatabaseUnauthorizedException(string message, Exception inner) : base(message, inner) { }
        protected DatabaseUnauthorizedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Raised for error 50000 with a version-mismatch state, and for stored-procedure call errors
    /// 8144, 8145, 8146, 201, 8114 and 2812. The message, not the type, tells which of client,
    /// audit server or audit store is older or newer.
    /// </summary>
    [Serializable]
    public class IncompatibleDatabaseVersionException : DirectAuditException
    {
        public IncompatibleDatabaseVersionException() { }
        public IncompatibleDatabaseVersionException(string message) : base(message) { }
        public IncompatibleDatabaseVersionException(string message, Exception inner) : base(message, inner) { }
        protected IncompatibleDatabaseVersionException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Thrown when the object to be created (name, database, login...) already exists.
    /// </summary>
    [Serializable]
    public class AlreadyExistsException : DirectAuditException
    {
        public AlreadyExistsException() { }
        /// <summary>
        /// ExceptionHandler uses this message-only form for 2714, 2627, 1801 and 1802, so the
        /// SqlException is not attached as inner.
        /// </summary>
        public AlreadyExistsException(string message) : base(message) { }
        public AlreadyExistsException(string message, Exception inner) : base(message, inner) { }
        protected AlreadyExistsException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Thrown when the object asked for does not exist (any more).
    /// </summary>
    [Serializable]
    public class ObjectNotFoundException : DirectAuditException
    {
        public ObjectNotFoundException() { }
        /// <summary>
        /// ExceptionHandler uses this form for error 15410, the user-does-not-exist case.
        /// </summary>
        public ObjectNotFoundException(string message) : base(message) { }
        public ObjectNotFoundException(string message, Exception inner) : base(message, inner) { }
        protected ObjectNotFoundException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Thrown when a checked input or database does not pass validation.
    /// </summary>
    [Serializable]
    public class ValidationException : DirectAuditException
    {
        public ValidationException() { }
        public ValidationException(string message) : base(message) { }
        public ValidationException(string message, Exception inner) : base(message, inner) { }
        protected ValidationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Thrown for a database error the client has no more specific exception for.
    /// </summary>
    [Serializable]
    public class UnexpectedException : DirectAuditException
    {
        public UnexpectedException() { }
        public UnexpectedException(string message) : base(message) { }
        /// <summary>
        /// When no mapping matches, ExceptionHandler uses this form with the internal-error message
        /// and the original SqlException as inner, so the server's number and text stay reachable.
        /// </summary>
        public UnexpectedException(string message, Exception inner) : base(message, inner) { }
        protected UnexpectedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
