/*
 * Performs an HTTP request on behalf of the cloud side and returns the outcome as an
 * HttpForwardResponse. Request picks the HttpClient verb from the method name, and ExtractResponse
 * copies status, headers, metadata and the decoded body from the resulting HttpWebResponse. For a
 * WebException, the same extraction runs on the embedded error response, and the result is
 * attached with the numeric status to the exception's Data before it is rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Zalmevik.Dravonex.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Common;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.HttpForward
{
    public class HttpForwardService : CloudOnlyRpcController, IHttpForwardCloudToProxy
    {
        /// <summary>
        /// content and contentType are not passed for GET; additionalHeaders is assigned to the
        /// client only when non-null.
        /// </summary>
        public HttpForwardResponse Request(string url, string httpMethod, byte[] content, string contentType,
            Dictionary<string, string> additionalHeaders)
        {
            try
            {
                var httpClient = new Zalmevik.Dravonex.Core.HttpClient();
                if (additionalHeaders != null)
                {
                    httpClient.AdditionalHeaders = additionalHeaders;
                }

                HttpWebResponse webResponse;
                var errorMsg = $"HTTP method {httpMethod} is not supported. Supported values are GET, POST, PUT, PATCH, DELETE.";
                // Enum.TryParse here is case-sensitive, so "get" is rejected; a value that parses
                // but matches none of the five cases, such as an undefined number, reaches the
                // default branch with the same message.
                if (!Enum.TryParse(httpMethod, out HttpMethods method))
                {
                    throw new ArgumentException(errorMsg);
                }

                switch (method)
                {
                    case HttpMethods.GET:
                        webResponse = httpClient.GET(url);
                        break;
                    case HttpMethods.POST:
                        webResponse = httpClient.POST(url, content, contentType);
                        break;
                    case HttpMethods.PUT:
                        webResponse = httpClient.PUT(url, content, contentType);
                        break;
                    case HttpMethods.PATCH:
                        webResponse = httpClient.PATCH(url, content, contentType);
                        break;
                    case HttpMethods.DELETE:
                        webResponse = httpClient.DELETE(url, content, contentType);
                        break;
                    default:
                        throw new ArgumentException(errorMsg);
                }

                return ExtractResponse(webResponse);
            }
            catch (WebException webException) // Include the embedded response in the web exception response
            {
                // The status is always attached, the extracted response only when one was
                // received; both branches rethrow with throw so the original stack trace is kept.
                webException.Data.Add("WebExStatus", (int) webException.Status);
                if (webException.Response != null)
                {
                    webException.Data.Add("WebResponse", ExtractResponse((HttpWebResponse)webException.Response));
                    throw;
                }

                throw;
            }
        }

        /// <summary>
        /// Header entries are copied by name into a new dictionary; a header repeated in the
        /// response arrives here as one comma-joined value from WebHeaderCollection.
        /// </summary>
        private HttpForwardResponse ExtractResponse(HttpWebResponse webResponse)
        {
            var httpForwardResponse = new HttpForwardResponse
            {
                CharacterSet = webResponse.CharacterSet,
                ContentEncoding = webResponse.ContentEncoding,
                ContentLength = webResponse.ContentLength,
                ContentType = webResponse.ContentType,
                Headers = new Dictionary<string, string>()
            };
            foreach (var item in webResponse.Headers.AllKeys)
            {
                httpForwardResponse.Headers.Add(item, webResponse.Headers[item]);
            }

            httpForwardResponse.IsFromCache = webResponse.IsFromCache;
            httpForwardResponse.IsMutuallyAuthenticated = webResponse.IsMutuallyAuthenticated;
            httpForwardResponse.LastModified = webResponse.LastModified;
            httpForwardResponse.Method = webResponse.Method;
            httpForwardResponse.ProtocolVersion = webResponse.ProtocolVersion.ToString();
            httpForwardResponse.ResponseUri = webResponse.ResponseUri.ToString();
            httpForwardResponse.Server = webResponse.Server;
            httpForwardResponse.StatusCode = (int) webResponse.StatusCode;
            httpForwardResponse.StatusDescription = webResponse.StatusDescription;

            System.Text.Encoding encoding;
            try
            {
                // CharacterSet is taken only where the content type names a charset (for a bare
                // "text/..." it gives ISO-8859-1); otherwise GetEncoding rejects the empty name
                // with ArgumentException, so the body is decoded as UTF-8.
                encoding = System.Text.Encoding.GetEncoding((webResponse.ContentType ?? string.Empty).IndexOf("charset", StringComparison.OrdinalIgnoreCase) >= 0 ? webResponse.CharacterSet : string.Empty);
            }
            catch (ArgumentException)
            {
                encoding = System.Text.Encoding.UTF8;
            }

            // A failure while reading the body is not fatal: Content becomes empty and the
            // metadata already copied is still returned. The body is always decoded to text with
            // the encoding chosen above.
            try
            {
                using (var sourceStream = webResponse.GetResponseStream())
                using (var reader = new StreamReader(sourceStream, encoding))
                {
                    httpForwardResponse.Content = reader.ReadToEnd();
                    webResponse.Close();
                }
            }
            catch (Exception ex)
            {
                httpForwardResponse.Content = string.Empty;
                Logger.DebugFormat("Got {0} when getting web response stream. {1}", ex.GetType(), ex);
            }

            return httpForwardResponse;
        }
    }
}
