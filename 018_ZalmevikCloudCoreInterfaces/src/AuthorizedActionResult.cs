using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Plain carrier of an action's outcome; the parameterless constructor leaves Code at Success,
    /// the enum's zero value, and Message null.
    /// </summary>
    [Serializable]
    public class AuthorizedActionResult
    {
        public enum ResultCode
        {
            Success,
            ActionFailed,
            AccessDenied,
            UnknownFailure,
            UnknownCustomerId,
            CommunicationFailure,
            OperationTimeout,
            // The cloud call failed: generic, RPC transport, timeout, not authenticated, invalid operation.
            Cloud_Error,
            Cloud_Error_RpcFailed,
            Cloud_Error_Timeout,
            Cloud_Error_NotAuthenticated,
            Cloud_Error_AppRequestFailed_InvalidOperation
        };

        ///
        /// Set the result code for the action that was performed
        /// 
        public ResultCode Code { get; set; }

        ///
        /// Information about what happened from the authorized action
        /// 
        public string Message { get; set; }

        public AuthorizedActionResult()
        {
        }

        public AuthorizedActionResult(ResultCode code, string message)
        {
            Code = code;
            Message = message;
        }
    }
}
