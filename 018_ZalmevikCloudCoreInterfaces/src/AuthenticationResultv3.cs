using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Result of an authentication contains special codes so that the Connector can 
    /// translate it into the appropriate .NET 
    /// Exceptions.  We don't use exceptions so that we can, the end result can be bubbled up
    /// across SOAP method boundaries and stay meaningful.
    /// Do not use an enum here as we want to be able to version this over time.  If the object gets sent to the
    /// client, but the client doesn't know how to handle it, that may cause problems for us.
    /// If we need to pass more structured info as a result of registration, create a new class to wrap it and Trim gets a response class
    /// encapsulating the result plus the data we want and return that.
    /// </summary>
    [Serializable]
    public class AuthenticationResultv3
    {
        /// <summary>
        /// Values are implicit, so Success is 1, RequestError 2 and AccessDenied 3; adding members
        /// anywhere but the end shifts them.
        /// </summary>
        public enum ResultCode
        {
            UnknownError = 0,
            Success,
            RequestError,
            AccessDenied
        };

        /// <summary>
        /// See AuthenticationResultCode enumeration for details
        /// </summary>
        public ResultCode Code
        {
            set;
            get;
        }

        /// <summary>
        /// Connector ids returned on success.
        /// </summary>
        public List<String> ProxyIds
        {
            get;
            set;
        }

        public List<String> PodRegions
        {
            get;
            set;
        }

        /// <summary>
        /// Authentication payload.
        /// </summary>
        public String AuthData
        {
            get;
            set;
        }
    }
}
