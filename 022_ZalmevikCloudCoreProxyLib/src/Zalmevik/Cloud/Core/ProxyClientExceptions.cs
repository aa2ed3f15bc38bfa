using System;
using System.ServiceModel;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Garratia;

namespace Zalmevik.Cloud.Core
{
    /// <summary>
    /// A failure met by a tool calling a connector's on-premises RPC (InternalProxyClient).
    /// </summary>
    [Serializable]
    public class ProxyClientException : Exception
    {
        public ProxyClientException() { }
        public ProxyClientException(string message) : base(message) { }
        public ProxyClientException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The connector could not be reached.
    /// </summary>
    [Serializable]
    public class ProxyCommunicationException : ProxyClientException
    {
        public ProxyCommunicationException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The connector did not answer in time.
    /// </summary>
    [Serializable]
    public class ProxyOperationTimeoutException : ProxyClientException
    {
        public ProxyOperationTimeoutException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// No connector answered.
    /// </summary>
    [Serializable]
    public class ProxyNotFoundException : ProxyClientException
    {
        public ProxyNotFoundException() : base(ProxyLib.Properties.Resources.ERROR_PROXY_INVALID) { }
        public ProxyNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// No connector is registered in Active Directory.
    /// </summary>
    [Serializable]
    public class ProxyScpNotFoundException : ProxyNotFoundException
    {
        public ProxyScpNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// The connector ran the call and answered with a failure code.
    /// </summary>
    [Serializable]
    public class AuthorizedActionException : ProxyClientException
    {
        public AuthorizedActionException(string message) : base(message) { }
    }

    /// <summary>
    /// Turns a connector's answer or a call's failure into the ProxyClientException the tools
    /// show.
    /// </summary>
    public static class ProxyExceptionHandler
    {
        public static void HandleAuthorizedActionResult(AuthorizedActionResult.ResultCode result)
        {
            switch (result)
            {
                case AuthorizedActionResult.ResultCode.Success:
                    return;
                case AuthorizedActionResult.ResultCode.ActionFailed:
                    throw new AuthorizedActionException("The connector could not perform the action.");
                case AuthorizedActionResult.ResultCode.AccessDenied:
                    throw new AuthorizedActionException("Access denied: you are not allowed to perform this action on the connector.");
                case AuthorizedActionResult.ResultCode.UnknownCustomerId:
                    throw new AuthorizedActionException("The connector does not serve this customer id.");
                case AuthorizedActionResult.ResultCode.CommunicationFailure:
                    throw new AuthorizedActionException("The connector could not reach the cloud service.");
                case AuthorizedActionResult.ResultCode.OperationTimeout:
                    throw new AuthorizedActionException("The operation timed out on the connector.");
                case AuthorizedActionResult.ResultCode.UnknownFailure:
                    throw new AuthorizedActionException("The connector reported an unknown failure.");
                default:
                    return;
            }
        }

        public static ProxyClientException GetException(Exception ex)
        {
            if (ex is ProxyClientException)
                return (ProxyClientException)ex;
            if (ex is CommunicationException)
                return new ProxyCommunicationException("The connector could not be reached.", ex);
            if (ex is TimeoutException)
                return new ProxyOperationTimeoutException("The connector did not answer in time.", ex);
            if (ex is ZalmevikException)
                return new ProxyClientException(ex.Message, ex);
            return new ProxyClientException("The call to the connector failed.", ex);
        }
    }
}
