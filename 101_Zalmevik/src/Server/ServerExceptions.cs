using System;
using System.Runtime.Serialization;

namespace Zalmevik.Server
{
    /// <summary>
    /// A password change started but gave no result in time: the account may or may not have the new password.
    /// </summary>
    [Serializable]
    public class PasswordChangeInProgressTimeoutException : TimeoutException
    {
        public PasswordChangeInProgressTimeoutException(string message, Exception innerException) : base(message, innerException) { }
        protected PasswordChangeInProgressTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A remote script started but gave no result in time, so it cannot be run again safely.
    /// </summary>
    [Serializable]
    public class ScriptRunInProgressTimeoutException : TimeoutException
    {
        public ScriptRunInProgressTimeoutException(string message, Exception innerException) : base(message, innerException) { }
        protected ScriptRunInProgressTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A remote script timed out before it started.
    /// </summary>
    [Serializable]
    public class ScriptNotRunTimeoutException : TimeoutException
    {
        public ScriptNotRunTimeoutException() : base("Script did not start before the timeout") { }
        protected ScriptNotRunTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The named scheduled task does not exist on the target.
    /// </summary>
    [Serializable]
    public class TaskNotFoundException : Exception
    {
        public TaskNotFoundException() : base("Scheduled task not found") { }
        protected TaskNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The task's run-as account was refused when the task was saved.
    /// </summary>
    [Serializable]
    public class TaskAuthenticationException : Exception
    {
        public TaskAuthenticationException() : base("Scheduled task account authentication error") { }
        protected TaskAuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The administrator account used to reach the target was refused.
    /// </summary>
    [Serializable]
    public class AdminAuthenticationException : Exception
    {
        public AdminAuthenticationException(string message, Exception innerException) : base(message, innerException) { }
        protected AdminAuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A domain password change whose outcome is not known (or that the policy refused): the caller
    /// has to check the password before relying on it.
    /// </summary>
    [Serializable]
    public class PasswordValidationRequiredException : Exception
    {
        public PasswordValidationRequiredException(string message, Exception innerException) : base(message, innerException) { }
        protected PasswordValidationRequiredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The directory refused the credentials a discovery was given.
    /// </summary>
    [Serializable]
    public class DomainAuthenticationException : Exception
    {
        public DomainAuthenticationException(string message, Exception innerException) : base(message, innerException) { }
        protected DomainAuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The server a discovery was to search could not be reached.
    /// </summary>
    [Serializable]
    public class HostNotFoundException : Exception
    {
        public HostNotFoundException(string message, Exception innerException) : base(message, innerException) { }
        protected HostNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An operation on a managed system (its services, tasks, pools) failed; the cause is the inner
    /// exception.
    /// </summary>
    [Serializable]
    public class ConnectorOperationException : Exception
    {
        public ConnectorOperationException(string message, Exception innerException) : base(message, innerException) { }
        protected ConnectorOperationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A failure shown to the user of a native SSH session in their language: the text is the
    /// localized string of the key (or the message given).
    /// </summary>
    [Serializable]
    public class I18NException : Exception
    {
        public I18NException(string userName, string i18nKey)
            : this(userName, LocalizationCache.GetString(userName, i18nKey), i18nKey)
        {
        }

        public I18NException(string userName, string message, string i18nKey) : base(message)
        {
            UserName = userName;
            I18NKey = i18nKey;
        }

        protected I18NException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public string UserName { get; }

        public string I18NKey { get; }
    }
}

namespace Zalmevik.Server.ManagedClients
{
    /// <summary>
    /// No application pool of that name on the IIS host.
    /// </summary>
    [Serializable]
    public class IISApplicationPoolNotFoundException : Exception
    {
        public IISApplicationPoolNotFoundException() : base("Application pool not found") { }
        protected IISApplicationPoolNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The application pool did not reach Stopped within the wait, so a restart was not started.
    /// </summary>
    [Serializable]
    public class IISApplicationPoolNotStopped : Exception
    {
        public IISApplicationPoolNotStopped() : base("Application pool did not stop") { }
        protected IISApplicationPoolNotStopped(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The IIS host could not be reached over RPC.
    /// </summary>
    [Serializable]
    public class IISApplicationPoolRPCUnavailable : Exception
    {
        public IISApplicationPoolRPCUnavailable(string message, Exception innerException) : base(message, innerException) { }
        protected IISApplicationPoolRPCUnavailable(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// IIS's admin objects are not registered on the host (IIS not installed).
    /// </summary>
    [Serializable]
    public class IISApplicationPoolComNotRegistered : Exception
    {
        public IISApplicationPoolComNotRegistered(string message, Exception innerException) : base(message, innerException) { }
        protected IISApplicationPoolComNotRegistered(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An application pool as the cloud sees it: name, run-time state, and the account it runs as
    /// (the user name, or the built-in identity's name).
    /// </summary>
    public class CPSApplicationPool
    {
        public string Name { get; set; }
        public string State { get; set; }
        public string IdentityType { get; set; }
    }
}
