/*
 * Client helpers that ask the cloud core service to encrypt or decrypt a string through
 * ServiceCallHelper. Neither method throws on failure. The exception is logged, mapped through
 * CloudExceptionHandler.GetException, and turned into an EncryptActionResult whose Code comes from
 * GetResultCodeFromException and whose Message holds the full exception text.
 */
using System;
using System.ServiceModel;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class CloudRpc
    {
        /// <summary>
        /// Encrypt a password 
        /// </summary>
        /// <param name="value">Password to encrypt</param>
        /// <returns>EncryptActionResult</returns>
        public static EncryptActionResult CloudEncrypt(string value)
        {
            try
            {
                EncryptActionResult result = null;
                // The channel's result is captured through the closure, and whatever the service
                // returns, including null, is passed back unchanged.
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel => result = channel.EncryptString(value));
                return result;
            }
            catch (Exception ex)
            {
                string msg = "Unable to connect to server - Exception: " + ex.ToString();
                s_logger.ErrorFormat(msg);
                CloudServiceException cloudEx = CloudExceptionHandler.GetException(ex);
                EncryptActionResult encryptResult = new EncryptActionResult();
                // For example, a TimeoutException becomes CloudOperationTimeoutException and so
                // Cloud_Error_Timeout, while a plain UnauthorizedAccessException is wrapped in a
                // CloudServiceException and yields Cloud_Error_NotAuthenticated.
                encryptResult.Code = GetResultCodeFromException(cloudEx);
                encryptResult.Message = msg;
                return encryptResult;
            }
        }

        /// <summary>
        /// Decrypt a password 
        /// </summary>
        /// <param name="value">Password to decrypt</param>
        /// <returns>EncryptActionResult</returns>
        public static EncryptActionResult CloudDecrypt(string value)
        {
            try
            {
                EncryptActionResult result = null;
                // Same flow as CloudEncrypt; only the service call differs.
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel => result = channel.DecryptString(value));
                return result;
            }
            catch (Exception ex)
            {
                string msg = "Unable to connect to server - Exception: " + ex.ToString();
                s_logger.Error(msg);
                CloudServiceException cloudEx = CloudExceptionHandler.GetException(ex);
                EncryptActionResult encryptResult = new EncryptActionResult();
                encryptResult.Code = GetResultCodeFromException(cloudEx);
                encryptResult.Message = msg;
                return encryptResult;
            }
        }

        /// <summary>
        /// Subtype checks run before the inner-exception checks, so a communication or timeout
        /// wrapper wins regardless of what it wraps. The inner checks look only one level deep, at
        /// the exception that GetException wrapped. A null argument falls through to the generic
        /// Cloud_Error.
        /// </summary>
        public static AuthorizedActionResult.ResultCode GetResultCodeFromException(CloudServiceException ex)
        {
            if (ex is CloudCommunicationException)
            {
                return AuthorizedActionResult.ResultCode.Cloud_Error_RpcFailed;
            }

            if (ex is CloudOperationTimeoutException)
            {
                return AuthorizedActionResult.ResultCode.Cloud_Error_Timeout;
            }

            if (ex != null && ex.InnerException is System.UnauthorizedAccessException)
            {
                return AuthorizedActionResult.ResultCode.Cloud_Error_NotAuthenticated;
            }

            if (ex != null && ex.InnerException is System.InvalidOperationException)
            {
                return AuthorizedActionResult.ResultCode.Cloud_Error_AppRequestFailed_InvalidOperation;
            }

            return AuthorizedActionResult.ResultCode.Cloud_Error;
        }

        private static ILog s_logger = LogManager.GetLogger("CloudRpc");
    }
}
