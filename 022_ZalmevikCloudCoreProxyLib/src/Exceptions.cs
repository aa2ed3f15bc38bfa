using System;
using System.Runtime.Serialization;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// A base class for all Cloud Service exceptions.
    /// </summary>
    [Serializable]
    public class CloudServiceException : ApplicationException
    {
        /// <summary>
        /// Every type in this file derives from this one, so catching CloudServiceException covers
        /// communication, timeout, sync, proxy authentication and settings failures alike.
        /// </summary>
        public CloudServiceException() {}
        public CloudServiceException(string message) : base(message) {}
        public CloudServiceException(string message, Exception inner) : base(message, inner) {}
        /// <summary>
        /// Needed with [Serializable] so the exception can be rebuilt after crossing a
        /// serialization boundary; each subclass repeats it because constructors are not inherited.
        /// </summary>
        protected CloudServiceException(
            SerializationInfo info, 
            StreamingContext context) : base(info, context) {}
    }

    /// <summary>
    /// This exception returns when communication exception happens with Cloud Service Bus.
    /// </summary>
    [Serializable]
    public class CloudCommunicationException : CloudServiceException
    {
        public CloudCommunicationException() {}
        public CloudCommunicationException(string message) : base(message) {}
        /// <summary>
        /// Pass the original transport error as inner so callers can still see its type and stack
        /// through InnerException.
        /// </summary>
        public CloudCommunicationException(string message, Exception inner) : base(message, inner) {}
        protected CloudCommunicationException(
            SerializationInfo info, 
            StreamingContext context) : base(info, context) {}
    }

    /// <summary>
    /// This exception returns when operation timeout happens with Cloud Service Bus.
    /// </summary>
    [Serializable]
    public class CloudOperationTimeoutException : CloudServiceException
    {
        /// <summary>
        /// Not derived from CloudCommunicationException, so a catch for that type does not catch
        /// timeouts.
        /// </summary>
        public CloudOperationTimeoutException() { }
        public CloudOperationTimeoutException(string message) : base(message) { }
        public CloudOperationTimeoutException(string message, Exception inner) : base(message, inner) { }
        protected CloudOperationTimeoutException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// This exception returns when fails to sync data from Cloud Service Bus.
    /// </summary>
    [Serializable]
    public class SyncFromCloudException : CloudServiceException
    {
        /// <summary>
        /// The two sync directions are separate sibling types; catch CloudServiceException to
        /// handle both.
        /// </summary>
        public SyncFromCloudException() { }
        public SyncFromCloudException(string message) : base(message) { }
        public SyncFromCloudException(string message, Exception inner) : base(message, inner) { }
        protected SyncFromCloudException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// This exception returns when fails to sync data to Cloud Service Bus.
    /// </summary>
    [Serializable]
    public class SyncToCloudException : CloudServiceException
    {
        public SyncToCloudException() { }
        public SyncToCloudException(string message) : base(message) { }
        public SyncToCloudException(string message, Exception inner) : base(message, inner) { }
        protected SyncToCloudException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A exception returns when web proxy authentication is required.
    /// </summary>
    [Serializable]
    public class WebProxyAuthenticationException : CloudServiceException
    {
        /// <summary>
        /// Sits beside the communication type rather than under it, so a catch for
        /// CloudCommunicationException does not catch it.
        /// </summary>
        public WebProxyAuthenticationException() { }
        public WebProxyAuthenticationException(string message) : base(message) { }
        public WebProxyAuthenticationException(string message, Exception inner) : base(message, inner) { }
        protected WebProxyAuthenticationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// This exception returns when falis to get settings from Cloud Service.
    /// </summary>
    [Serializable]
    public class GetCloudSettingsException : CloudServiceException
    {
        /// <summary>
        /// The get and set settings failures share no type except CloudServiceException.
        /// </summary>
        public GetCloudSettingsException() { }
        public GetCloudSettingsException(string message) : base(message) { }
        public GetCloudSettingsException(string message, Exception inner) : base(message, inner) { }
        protected GetCloudSettingsException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// This exception returns when failes to set settings to Cloud Service.
    /// </summary>
    [Serializable]
    public class SetCloudSettingsException : CloudServiceException
    {
        public SetCloudSettingsException() { }
        public SetCloudSettingsException(string message) : base(message) { }
        public SetCloudSettingsException(string message, Exception inner) : base(message, inner) { }
        protected SetCloudSettingsException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
