/*
 * Normalizes arbitrary exceptions from cloud calls into the CloudServiceException family, and
 * searches an exception chain for an HTTP 407 proxy authentication failure. GetException is used
 * by callers such as CloudRpc, whose result codes depend on the subtype chosen here.
 */
using System;
using System.Net;
using System.ServiceModel;
using log4net;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static class CloudExceptionHandler
    {
        public static CloudServiceException GetException(Exception ex)
        {
            if (ex is CloudServiceException) {
                return (CloudServiceException)ex;
            }

            if (ex is CommunicationException) {
                return new CloudCommunicationException("Unable to communicate with the Zalmevik Cloud Service.", ex);
            }

            if (ex is TimeoutException) {
                return new CloudOperationTimeoutException("The operation timed out.", ex);
            }

            return new CloudServiceException("Error occurred in the Zalmevik Cloud Service.", ex);
        } // GetException

        /// <summary>
        /// Recurses down InnerException. For example, a CommunicationException wrapping a
        /// WebException whose response is 407 yields a new WebProxyAuthenticationException. If no
        /// 407 appears anywhere in the chain, the result is null, not the innermost exception.
        /// </summary>
        public static Exception GetInnerException(Exception ex)
        {
            WebException webEx = ex as WebException;
            if (webEx != null)
            {
                HttpWebResponse httpResponse = webEx.Response as HttpWebResponse;
                if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    return new WebProxyAuthenticationException(ex.Message, webEx);
                }
            }

            if (ex.InnerException != null)
            {
                return CloudExceptionHandler.GetInnerException(ex.InnerException);
            }

            return null;
        } // GetInnerException
    }
}
