using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;
using System.ServiceModel.Web;
using System.Net;
using Zalmevik.Cloud.Core.ProxyLib;
using Saas.Common;
using System.Collections.Generic;
using System.Text;

namespace Zalmevik.Cloud.Saas.ProxyPlugin
{
    /// <summary>
    /// Hosts the trust callbacks and keeps a shared token cache, bounded and aged by ProxyLib
    /// settings, for all callers.
    /// </summary>
    public class ProxyPlugin : ICfw2Service
    {
        private static readonly ILog s_logger = LogManager.GetLogger("ProxyPlugin");
        private static KeyedObjectCache<string, GenericKeyedObjectCacheEntry<string>> s_tokenCache = new KeyedObjectCache<string, GenericKeyedObjectCacheEntry<string>>(Zalmevik.Cloud.Core.ProxyLib.Settings.TrustControllerSsoTokenCacheMaxLimit);
        private static Encoding s_noBOMEncoding = new UTF8Encoding(false);

        public void Start(string[] args)
        {
            TrustCallbacks.RegisterTrustV2Callback(TrustV2Callback);
            TrustCallbacks.RegisterTrustV1Callback(TrustV1Callback);
        }


        public void Stop()
        {
            // Registering null detaches the callbacks so no requests reach this plugin after Stop.
            TrustCallbacks.RegisterTrustV2Callback(null);
            TrustCallbacks.RegisterTrustV1Callback(null);
        }

        public void Continue()
        {
        }

        public void Pause()
        {
        }

        public bool PowerEvent(PowerChangeEvent powerEvent)
        {
            return true;
        }

        public void SessionChange(SessionChangeEvent changeEvent, int sessionId)
        {
        }

        public void Shutdown()
        {
        }

        public void WebEvent(WebEvent eventType, object sender, EventArgs args)
        {
        }

        /// <summary>
        /// V1 path: the key omits client headers, so callers with the same Windows identity and To
        /// share a cached token.
        /// </summary>
        private static Message TrustV1Callback(string payload)
        {
            string token = null;
            var userInfo = GetUserAgentAndCallerAddrV1();

            string requestMsgId, key;
            GetPayloadInfoV1("TrustV1", payload, out requestMsgId, out key);
            // A cached response carries the RelatesTo of the request that filled it, so it is
            // rewritten to this request's MessageID.
            if (GetCachedEntry(key, out token))
            {
                // return a response with the cached token.
                token = UpdateTokenResponse(token, requestMsgId);
            }

            // If token is null or empty then we did not find a cached token for this most likely
            // due to a different token being used from the same caller. So, send the request to
            // cloud and add a cache entry with the token obtained from cloud.
            if (String.IsNullOrWhiteSpace(token))
            {
                ServiceCallHelper.ExecuteCloudRpc<IO365Service>(channel =>
                {
                    var addlParams = GetAdditionalParamsV1(userInfo.Item1, userInfo.Item2);
                    token = channel.GetSamlTokenForWsTrust2005PayloadV11(payload, addlParams);
                });

                // Adds even when the key is empty; GetCachedEntry never looks up an empty key, so
                // such entries are never served.
                AddCacheEntry(key, token);
            }

            // re-set message content type
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/soap+xml";

            // Optional BOM removal for clients that reject a UTF-8 byte order mark at the start of
            // the body.
            if (Zalmevik.Cloud.Core.ProxyLib.Settings.RemoveBOMFromTrustCallback)
            {
                // Return response without BOM header
                return WebOperationContext.Current.CreateTextResponse(token, "application/soap+xml", s_noBOMEncoding);
            }

            return WebOperationContext.Current.CreateTextResponse(token);
        }

        private static string GetAdditionalParamValue(Dictionary<string, string> additionalParams, string key)
        {
            if (additionalParams.ContainsKey(key))
            {
                return additionalParams[key];
            }

            return string.Empty;
        }

        // Computes a cache key using the To value from payload and returns the payload's MessageID.
        private static void GetPayloadInfo(string tag, string payload, Dictionary<string, string> additionalParams, out string requestMsgId, out string key)
        {
            // initialize the key to string.Empty so that if an error occurs in below code then caching is not utilized.
            requestMsgId = string.Empty;
            key = string.Empty;

            try
            {
                // parse the payload to obtain the values that are used to compute the cache key.
                var xmlDoc = SecureXml.ReadXmlDocument(payload);
                // SelectSingleNode returns null when the element is missing, and the resulting
                // exception leaves key empty to disable caching.
                requestMsgId = xmlDoc.SelectSingleNode("//*[local-name()='MessageID']").InnerText;
                var to = xmlDoc.SelectSingleNode("//*[local-name()='To']").InnerText;

                // Include the non-standard client identifiers like user agent and caller addr.
                key = string.Format(
                    "{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}",
                    tag,
                    ServiceSecurityContext.Current.WindowsIdentity.Name.ToLowerInvariant(),
                    ServiceSecurityContext.Current.WindowsIdentity.User.ToString().ToLowerInvariant(),
                    to.ToLowerInvariant(),
                    GetAdditionalParamValue(additionalParams, "ZalmevikProxyO365UserAgent"),
                    GetAdditionalParamValue(additionalParams, "X-MS-Client-User-Agent"),
                    GetAdditionalParamValue(additionalParams, "X-MS-Client-Application"),
                    GetAdditionalParamValue(additionalParams, "X-MS-Forwarded-Client-IP"));
            }
            catch (Exception)
            {
            }
        }

        // Computes a cache key using the To value from payload and returns the payload's MessageID.
        private static void GetPayloadInfoV1(string tag, string payload, out string requestMsgId, out string key)
        {
            // initialize the key to string.Empty so that if an error occurs in below code then caching is not utilized.
            requestMsgId = string.Empty;
            key = string.Empty;

            try
            {
                // parse the payload to obtain the values that are used to compute the cache key.
                var xmlDoc = SecureXml.ReadXmlDocument(payload);
                requestMsgId = xmlDoc.SelectSingleNode("//*[local-name()='MessageID']").InnerText;
                var to = xmlDoc.SelectSingleNode("//*[local-name()='To']").InnerText;

                key = string.Format(
                    "{0}|{1}|{2}|{3}",
                    tag,
                    ServiceSecurityContext.Current.WindowsIdentity.Name.ToLowerInvariant(),
                    ServiceSecurityContext.Current.WindowsIdentity.User.ToString().ToLowerInvariant(),
                    to.ToLowerInvariant());
            }
            catch (Exception)
            {
            }
        }

        private static void AddCacheEntry(string key, string token)
        {
            // The final true argument is passed on every add, so a newer token for the same key is
            // stored alongside or over the old one per the cache's rules.
            s_tokenCache.Add(key, new GenericKeyedObjectCacheEntry<string>(token, System.TimeSpan.FromMinutes(Zalmevik.Cloud.Core.ProxyLib.Settings.TrustControllerSsoTokenCacheEntryTtlMinutes)), true);

        }

        private static bool GetCachedEntry(string key, out string token)
        {
            GenericKeyedObjectCacheEntry<string> cacheEntry;
            // Disabling the cache setting or an empty key forces a cloud round trip on every
            // request.
            if (Zalmevik.Cloud.Core.ProxyLib.Settings.TrustControllerSsoTokenCacheEnabled &&
                !string.IsNullOrWhiteSpace(key) &&
                s_tokenCache.TryGetValue(key, out cacheEntry))
            {
                token = cacheEntry.Value;
                return true;
            }

            token = string.Empty;
            return false;
        }

        private static Message TrustV2Callback(string payload, string queryParams)
        {
            string token = null;
            var additionalParams = GetAdditionalParams(queryParams);

            string requestMsgId, key;
            GetPayloadInfo("TrustV2", payload, additionalParams, out requestMsgId, out key);
            if (GetCachedEntry(key, out token))
            {
                // return a response with the cached token.
                token = UpdateTokenResponse(token, requestMsgId);
            }

            // If token is null or empty then we did not find a cached token for this most likely
            // due to a different token being used from the same caller. So, send the request to
            // cloud and add a cache entry with the token obtained from cloud.
            if (String.IsNullOrWhiteSpace(token))
            {
                ServiceCallHelper.ExecuteCloudRpc<IProxyToCloud>(channel =>
                {
                    // Unlike V1, the full dictionary including AppQueryParams and forwarded
                    // headers goes to the cloud.
                    token = channel.GetSamlTokenForWsTrust2005V2(payload, additionalParams);
                });

                AddCacheEntry(key, token);
            }

            // re-set message content type
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/soap+xml";

            if (Zalmevik.Cloud.Core.ProxyLib.Settings.RemoveBOMFromTrustCallback)
            {
                // Return response without BOM header
                return WebOperationContext.Current.CreateTextResponse(token, "application/soap+xml", s_noBOMEncoding);
            }

            return WebOperationContext.Current.CreateTextResponse(token);
        }

        /// <summary>
        /// Returns an empty string on any parse failure, which makes the caller fall back to the
        /// cloud instead of serving a broken response.
        /// </summary>
        private static string UpdateTokenResponse(string signedSoapRstr, string requestMsgId)
        {
            try
            {
                var xml = SecureXml.ReadXmlDocument(signedSoapRstr);
                var pNode = xml.SelectSingleNode("//*[local-name()='RelatesTo']");

                if (pNode != null)
                {
                    pNode.InnerText = requestMsgId;
                }

                return XmlDocumentToString(xml);
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        private static string XmlDocumentToString(XmlDocument document)
        {
            // The XML declaration is omitted so the rewritten body starts at the SOAP envelope
            // like the original token.
            var writerSettings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = UTF8Encoding.UTF8 };
            var stringBuilder = new StringBuilder();

            using (var xmlWriter = XmlWriter.Create(stringBuilder, writerSettings))
            {
                document.WriteContentTo(xmlWriter);
                xmlWriter.Flush();
                return stringBuilder.ToString();
            }
        }

        private static Dictionary<string, string> GetAdditionalParams(string queryParams)
        {
            // Keys compare case-insensitively, and Add throws on a duplicate key, so each name is
            // added at most once.
            Dictionary<string, string> additionalParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            additionalParams.Add("AppQueryParams", queryParams);

            // Retrieve the following from the message and add it to the request to cloud.
            // 1. Caller's address from RemoteEndpointMessageProperty.
            // 2. Caller's user agent from HttpRequestMessageProperty.User-Agent
            var msgProperties = OperationContext.Current.IncomingMessageProperties;
            if (msgProperties == null)
            {
                return additionalParams;
            }

            if (msgProperties.ContainsKey(RemoteEndpointMessageProperty.Name))
            {
                var remoteEndpoint = msgProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                if (remoteEndpoint != null)
                {
                    additionalParams.Add("ZalmevikProxyO365OnPremCallerAddr", remoteEndpoint.Address);
                }
            }

            if (msgProperties.ContainsKey(HttpRequestMessageProperty.Name))
            {
                var httpRequest = msgProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
                if (httpRequest != null)
                {
                    // Missing headers yield null values, which become empty fields in the cache
                    // key.
                    additionalParams.Add("ZalmevikProxyO365UserAgent", httpRequest.Headers["User-Agent"]);
                    additionalParams.Add("X-MS-Client-User-Agent", httpRequest.Headers["X-MS-Client-User-Agent"]);
                    additionalParams.Add("X-MS-Client-Application", httpRequest.Headers["X-MS-Client-Application"]);
                    additionalParams.Add("X-MS-Forwarded-Client-IP", httpRequest.Headers["X-MS-Forwarded-Client-IP"]);
                }
            }

            return additionalParams;
        }

        /// <summary>
        /// Item1 is the caller address and Item2 the user agent; either is null when the property
        /// is absent.
        /// </summary>
        private static Tuple<string, string> GetUserAgentAndCallerAddrV1()
        {
            string callerAddr = null;
            string callerUserAgent = null;

            var msgProperties = OperationContext.Current.IncomingMessageProperties;
            if (msgProperties != null)
            {
                if (msgProperties.ContainsKey(RemoteEndpointMessageProperty.Name))
                {
                    var remoteEndpoint = msgProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                    if (remoteEndpoint != null)
                    {
                        callerAddr = remoteEndpoint.Address;
                    }
                }

                if (msgProperties.ContainsKey(HttpRequestMessageProperty.Name))
                {
                    var httpRequest = msgProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
                    if (httpRequest != null)
                    {
                        callerUserAgent = httpRequest.Headers["User-Agent"];
                    }
                }
            }

            return Tuple.Create(callerAddr, callerUserAgent);
        }

        private static Dictionary<string, string> GetAdditionalParamsV1(string ipAddr, string callerUserAgent)
        {
            var additionalParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Blank values are left out, so the cloud sees no key rather than an empty one.
            if (!String.IsNullOrWhiteSpace(ipAddr))
            {
                additionalParams.Add("ZalmevikProxyO365OnPremCallerAddr", ipAddr);
            }
            if (!String.IsNullOrWhiteSpace(callerUserAgent))
            {
                additionalParams.Add("ZalmevikProxyO365UserAgent", callerUserAgent);
            }
            return additionalParams;
        }
    }
}
