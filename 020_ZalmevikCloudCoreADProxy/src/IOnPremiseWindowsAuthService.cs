/*
 * Hosts a WCF REST service for Windows-authenticated callers. It answers pings, redirects a
 * browser to the cloud with a one-time passcode (OTC), returns an OTC as JSONP or as CORS JSON,
 * and forwards SAML trust request bodies to callbacks registered in TrustCallbacks. Every
 * operation first calls Init, which resets the thread context and stamps transaction headers. It
 * then runs its body inside LintBall.Build("IWA").Get(name).Drop and clears the thread context
 * again in a finally block. Contract methods take no parameters; query values named in the
 * UriTemplates are read from the raw HTTP request by GetQueryParams.
 */
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Cloud.Core.ProxyLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Helpers.Log4net;
using System.Collections.Specialized;
using System.Security.Policy;
using Zalmevik.Dravonex.Core;


namespace Zalmevik.Cloud.Core.ADProxy
{
    /// <summary>
    /// Service contract that represents the endpoints the Cloud Proxy Windows Authentication Client will proxy to
    /// </summary>
    [ServiceContract]
    public interface IOnPremiseWindowsAuthService
    {
        /// <summary>
        /// Returns text naming the Windows identity and authentication type that the caller
        /// negotiated, which shows whether integrated authentication reached the host.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Core/Ping")]
        Message Ping();
        /// <summary>
        /// The {jsoncallback} template variable is not bound to a parameter; PingJsonp reads it
        /// from the query string itself.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Core/PingJsonp?jsoncallback={jsoncallback}")]
        Message PingJsonp();

        /// <summary>
        /// refUrl is read from the query string and becomes the URL-encoded targetUrl of the cloud
        /// redirect.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Core/RedirectToCloud?refUrl={refUrl}")]
        Message RedirectToCloud();

        /// <summary>
        /// The POST body is not bound to a parameter; WindowsTrust2005 serialises the whole request
        /// message back to a string and hands it to the registered V1 callback.
        /// </summary>
        [XmlSerializerFormat]
        [OperationContract]
        [WebInvoke(Method="POST", UriTemplate = "Auth/WindowsTrust2005", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        Message WindowsTrust2005();

        /// <summary>
        /// Besides the body, the data query value is passed to the V2 callback as its redirect URL.
        /// </summary>
        [XmlSerializerFormat]
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Auth/WindowsTrust2005V2?data={data}", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        Message WindowsTrust2005V2();

        /// <summary>
        /// JSONP endpoint that returns an OTC only when the Referer host matches a configured
        /// domain.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Core/SiteCheck?jsoncallback={jsoncallback}")]
        Message SiteCheck();

        /// <summary>
        /// Plain JSON endpoint for the OTC, with CORS headers for permitted origins and no referrer
        /// check.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetOneTimePass")]
        Message GetOneTimePass();

        /// <summary>
        /// The root path performs the same redirect as Core/RedirectToCloud.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/")]
        Message Default();

        /// <summary>
        /// Ignores the request body and always answers with the text "no".
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Core/WriteEvent")]
        Message WriteEvent();
    }


    /// <summary>
    /// Implements the contract; instance state is limited to the logger, and all request data comes
    /// from WebOperationContext and OperationContext.Current.
    /// </summary>
    public sealed class OnPremiseWindowsAuthService : IOnPremiseWindowsAuthService
    {
        private readonly ILog m_logger = LogManager.GetLogger("OnPremiseRestController");
        internal static readonly string IwaVersion = "3.0";

        /// <summary>
        /// Produces per-method logger names such as "OnPremiseRestController:Ping", separate from
        /// the shared m_logger, for the Invoking/Finished trace lines.
        /// </summary>
        private ILog MethodLogger(string method)
        {
            return LogManager.GetLogger($"OnPremiseRestController:{method}");
        }

        /// <summary>
        /// Must run before the response is built, because it adds headers to the current outgoing
        /// response.
        /// </summary>
        private void Init()
        {
            // Clears thread context left over from an earlier request on this thread before new
            // thread info is set.
            Zalmevik.Dravonex.Core.ThreadContext.Clear();
            CommonAppenderHelper.InitThreadInfo();
            WebOperationContext.Current.OutgoingResponse.Headers.Add("X-CFY-TX-ID", CommonAppenderHelper.GetTxId());
            // The date header is DateTime.UtcNow.ToString() passed through ToUriSafeBase64String,
            // so its text follows the current culture's date format.
            WebOperationContext.Current.OutgoingResponse.Headers.Add("X-CFY-TX-DT", DateTime.UtcNow.ToString().ToUriSafeBase64String());
        }

        public Message Ping()
        {
            Init();
            return LintBall.Build("IWA").Get("Ping").Drop(() =>
            {
                try
                {
                    MethodLogger("Ping").DebugFormat("Invoking");
                    m_logger.DebugFormat("Ping");
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
                    WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";

                    var message = string.Format("Cloud Services IWA Host - Authenticated {0} using {1} protocol", ServiceSecurityContext.Current.WindowsIdentity.Name, ServiceSecurityContext.Current.WindowsIdentity.AuthenticationType);
                    return WebOperationContext.Current.CreateTextResponse(message);
                }
                finally
                {
                    MethodLogger("Ping").DebugFormat("Finished");
                    Zalmevik.Dravonex.Core.ThreadContext.Clear();
                }
            });
        }

        public Message PingJsonp()
        {
            Init();
            return LintBall.Build("IWA").Get("PingJsonp").Drop(() =>
            {
                try
                {
                    MethodLogger("PingJsonp").DebugFormat("Invoking");
                    m_logger.DebugFormat("PingJsonp");

                    var reqParams = GetQueryParams();
                    string callbackpara = reqParams["jsoncallback"];
                    // With jsoncallback=cb the body is cb("") because an empty string serialises
                    // to "". A missing parameter yields null, and the body becomes ("").
                    string retString = string.Format("{0}({1})", callbackpara, JsonConvert.SerializeObject(string.Empty));
                    WebOperationContext.Current.OutgoingResponse.ContentType = "application/javascript";
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;

                    return WebOperationContext.Current.CreateTextResponse(retString);
                }
                finally
                {
                    MethodLogger("PingJsonp").DebugFormat("Finished");
                    Zalmevik.Dravonex.Core.ThreadContext.Clear();
                }
            });
        }

        public Message RedirectToCloud()
        {
            Init();
            return LintBall.Build("IWA").Get("RedirectToCloud").Drop(() =>
            {
                MethodLogger("RedirectToCloud").DebugFormat("Invoking");
                try
                {
                    m_logger.DebugFormat("RedirectToCloud called by {0}", ServiceSecurityContext.Current.WindowsIdentity.Name);
                    var reqParams = GetQueryParams();
                    string callbackpara = reqParams["refUrl"];
                    string oneTimeToken = UserPortalUtility.GetOneTimePasscode();
                    // Drops the last path segment of CoreUrl, so a CoreUrl ending in /a/b becomes
                    // one ending in /a. A CoreUrl with no '/' makes LastIndexOf return -1, and
                    // Remove then throws.
                    var coreUrl = Settings.CoreUrl.Remove(Settings.CoreUrl.LastIndexOf('/'));
                    // The OTC goes into the URL as is; refUrl is URL-encoded so that its own query
                    // string survives. A missing refUrl encodes to null and leaves targetUrl
                    // empty.
                    var url = string.Format("{0}/Core/ProcessProxyIwaCloudRedirect?oneTimePass={1}&targetUrl={2}", coreUrl, oneTimeToken,
                        HttpUtility.UrlEncode(callbackpara));
                    // A 302 with a Location header and an empty body makes the browser follow the
                    // redirect.
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Found;
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Location", url);
                    var message = WebOperationContext.Current.CreateTextResponse(string.Empty);
                    // The ordinary debug line logs only the base URL. The full URL carries the
                    // passcode and goes through SecureDebugFormat instead.
                    m_logger.DebugFormat("Redirecting {0} to {1} with OTC", ServiceSecurityContext.Current.WindowsIdentity.Name, coreUrl);
                    m_logger.SecureDebugFormat("OTC Url: {0}", url);
                    return message;
                }
                catch (Exception ex)
                {
                    m_logger.ErrorFormat("RedirectToCloud failed: {0}", ex);
                    // Rethrows after logging, so the Drop wrapper sees the failure; the finally
                    // block still clears the thread context.
                    throw;
                }
                finally
                {
                    MethodLogger("RedirectToCloud").DebugFormat("Finished");
                    Zalmevik.Dravonex.Core.ThreadContext.Clear();
                }
            });
        }

        public Message SiteCheck()
        {
            Init();
            return LintBall.Build("IWA").Get("SiteCheck").Drop(() =>
            {
                try
                {
                    MethodLogger("SiteCheck").DebugFormat("Invoking");
                    m_logger.DebugFormat("SiteCheck called");

                    var retString = new Dictionary<string, string>();
                    // Fallback body, used only when the outer catch swallows an error.
                    string defRetStr = "{ \"result\" : \"success\" }";
                    try
                    {
                        var reqParams = GetQueryParams();
                        string callbackpara = reqParams["jsoncallback"];

                        try
                        {
                            // An untrusted referrer and a failed OTC fetch both land in the inner
                            // catch. The caller then gets result "failure" in a normal JSONP
                            // response, not an HTTP error.
                            if (!IsTrustedReferrer())
                            {
                                throw new InvalidOperationException("Referrer is not permitted for site check");
                            }
                            retString["result"] = "success";
                            retString["otc"] = UserPortalUtility.GetOneTimePasscode();
                            m_logger.DebugFormat("Successfully retrieved OTC");
                        }
                        catch (Exception ex)
                        {
                            retString["result"] = "failure";
                            // Exception text is exposed to the caller only when
                            // IWA.SiteCheckIncludeException is set to true; it defaults to false.
                            if (Settings.GetBool("IWA.SiteCheckIncludeException", false))
                            {
                                retString["exception"] = ex.ToString();
                            }
                            m_logger.WarnFormat("Failed to retrieve OTC: {0}", ex);
                        }


                        // For example, cb({"result":"success","otc":"..."}). On failure the otc
                        // key is absent.
                        string jsonStr = string.Format("{0}({1})", callbackpara, JsonConvert.SerializeObject(retString));
                        return WebOperationContext.Current.CreateTextResponse(jsonStr);

                    }
                    catch (Exception ex)
                    {
                        // Reached only if query parsing or building the response throws. The error
                        // is logged and not rethrown, and defRetStr is returned through
                        // CreateJsonResponse.
                        m_logger.ErrorFormat("SiteCheck failed: {0}", ex);
                    }
                    return WebOperationContext.Current.CreateJsonResponse(defRetStr);
                }
                finally
                {
                    MethodLogger("SiteCheck").DebugFormat("Finished");
                    Zalmevik.Dravonex.Core.ThreadContext.Clear();
                }
            });
        }

        public Message GetOneTimePass()
        {
            Init();
            return LintBall.Build("IWA").Get("GetOneTimePass").Drop(() =>
            {
                try
                {
                    MethodLogger("GetOneTimePass").DebugFormat("Invoking");

                    var retString = new Dictionary<string, string>();
                    string defRetStr = "{ \"result\" : \"success\" }";
                    try
                    {
                        try
                        {
                            // The "success" value is overwritten with "failure" if
                            // GetOneTimePasscode throws.
                            retString["result"] = "success";
                            retString["otc"] = UserPortalUtility.GetOneTimePasscode();
                            m_logger.DebugFormat("Successfully retrieved OTC");
                        }
                        catch (Exception ex)
                        {
                            retString["result"] = "failure";
                            // Exception text is included only when
                            // IWA.GetOneTimePassIncludeException is true; it defaults to false.
                            if (Settings.GetBool("IWA.GetOneTimePassIncludeException", false))
                            {
                                retString["exception"] = ex.ToString();
                            }
                            m_logger.WarnFormat("Failed to retrieve OTC: {0}", ex);
                        }

                        //issue: 13275 - result must be valid JSON for use in client JS code when called in the server proxy. For migrating apps or forms logon because the endpoint just returns the OTC
                        string jsonStr = string.Format("{0}", JsonConvert.SerializeObject(retString));

                        // Origin is matched as the whole header string with a case-insensitive
                        // suffix test. Each domain test is skipped when the domain is empty,
                        // because EndsWith("") is true for any string and would admit every
                        // origin.
                        var respOriginHeader = WebOperationContext.Current.IncomingRequest.Headers["Origin"];
                        if (respOriginHeader != null)
                        {
                            if (WindowsAuthController.AllowAllOrigins ||
                                (!string.IsNullOrEmpty(WindowsAuthController.PodDomain) &&
                                 respOriginHeader.EndsWith(WindowsAuthController.PodDomain, StringComparison.OrdinalIgnoreCase)) ||
                                (!string.IsNullOrEmpty(WindowsAuthController.TenantUrlDomain) &&
                                 respOriginHeader.EndsWith(WindowsAuthController.TenantUrlDomain, StringComparison.OrdinalIgnoreCase)))
                            {
                                // Echoes the request's own origin instead of "*", since a wildcard
                                // origin is not accepted by browsers together with
                                // Access-Control-Allow-Credentials: true.
                                WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", respOriginHeader);
                                WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Request-Method", "GET,OPTIONS");
                                WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Headers", "Content-Type,WWW-Authenticate,Origin");
                                WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Credentials", "true");
                            }
                            else
                            {
                                // Without CORS headers the body is still returned, but a
                                // cross-origin browser script cannot read it.
                                m_logger.DebugFormat("No Cors headers as origin '{0}' is not in '{1}' or '{2}'", respOriginHeader, WindowsAuthController.PodDomain, WindowsAuthController.TenantUrlDomain);
                            }
                        }
                        else
                        {
                            m_logger.Debug("No Cors headers as no origin header is provided.");
                        }

                        // Returned as plain text holding bare JSON, not JSONP.
                        return WebOperationContext.Current.CreateTextResponse(jsonStr);

                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorFormat("Get One Time Pass using Cors failed: {0}", ex);
                    }
                    // As in SiteCheck, only failures outside the OTC fetch reach this fallback.
                    return WebOperationContext.Current.CreateJsonResponse(defRetStr);
                }
                finally
                {
                    MethodLogger("GetOneTimePass").DebugFormat("Finished");
                    Zalmevik.Dravonex.Core.ThreadContext.Clear();
                }
            });
        }

        public Message Default()
        {
            Init();
            return LintBall.Build("IWA").Get("Default").Drop(() =>
            {
                MethodLogger("Default").DebugFormat("Invoking");
                try
                {
                    // Init runs again inside RedirectToCloud, and its inner finally clears the
                    // thread context before this one does.
                    return RedirectToCloud();
                }
                finally
                {
                    MethodLogger("Default").DebugFormat("Finished");
                    Zalmevik.Dravonex.Core.ThreadContext.Clear();
                }
            });
        }

        public Message WriteEvent()
        {
            Init();
            return LintBall.Build("IWA").Get("WriteEvent").Drop(() =>
            {
                try
                {
                    // No logging and no request reading happen here; only the fixed response is
                    // produced.
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
                    WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
                    return WebOperationContext.Current.CreateTextResponse("no");
                }
                finally
                {
                    Zalmevik.Dravonex.Core.ThreadContext.Clear();
                }
            });
        }

        public Message WindowsTrust2005()
        {
            Init();
            return LintBall.Build("IWA").Get("WindowsTrust2005").Drop(() =>
            {
                try
                {
                    MethodLogger("WindowsTrust2005").DebugFormat("Invoking");
                    try
                    {
                        m_logger.Debug("Reading WindowsTrust2005 payload");
                        // Reads the body before the callback lookup. A WCF message can be written
                        // only once, so the body must be read only once per request.
                        var tokenPayload = LoadXmlPayloadString();
                        // The registered callback builds the whole response Message; this method
                        // only supplies the payload.
                        var callback = TrustCallbacks.GetTrustV1Callback();
                        if (callback != null)
                        {
                            return callback(tokenPayload);
                        }
                        m_logger.Warn("No call back registered");
                        // Thrown when no callback is registered, then logged and rethrown by the
                        // catch below.
                        throw new InvalidOperationException("Callback to process WindowsTrust2005V1 was not registered");
                    }
                    catch (Exception ex)
                    {
                        // The exception is passed to Warn as the exception argument, so it is
                        // logged with its stack, then rethrown unchanged.
                        m_logger.Warn("Unhandled exception when getting SAML token.", ex);
                        throw;
                    }
                }
                finally
                {
                    MethodLogger("WindowsTrust2005").DebugFormat("Finished");
                    Zalmevik.Dravonex.Core.ThreadContext.Clear();
                }
            });
        }

        public Message WindowsTrust2005V2()
        {
            Init();
            return LintBall.Build("IWA").Get("WindowsTrust2005V2").Drop(() =>
            {
                try
                {
                    MethodLogger("WindowsTrust2005V2").DebugFormat("Invoking");
                    try
                    {
                        m_logger.Debug("Reading WindowsTrust2005V2 payload");
                        var reqParams = GetQueryParams();
                        // Null when the data parameter is absent; the V2 callback receives that
                        // null as is.
                        var redirectUrl = reqParams["data"];
                        var tokenPayload = LoadXmlPayloadString();
                        // The V2 callback is looked up separately from the V1 one. Registering
                        // only one of them leaves the other endpoint throwing
                        // InvalidOperationException.
                        var callback = TrustCallbacks.GetTrustV2Callback();
                        if (callback != null)
                        {
                            return callback(tokenPayload, redirectUrl);
                        }
                        m_logger.Warn("No call back registered");
                        throw new InvalidOperationException("Callback to process WindowsTrust2005V2 was not registered");
                    }
                    catch (Exception ex)
                    {
                        m_logger.Warn("Unhandled exception when getting SAML token.", ex);
                        throw;
                    }
                }
                finally
                {
                    MethodLogger("WindowsTrust2005V2").DebugFormat("Finished");
                    Zalmevik.Dravonex.Core.ThreadContext.Clear();
                }
            });
        }

        /// <summary>
        /// Unlike the Origin check in GetOneTimePass, this compares only the host part of the
        /// Referer. For example, a Referer host "a.pod.domain" with PodDomain "pod.domain" returns
        /// true.
        /// </summary>
        private static bool IsTrustedReferrer()
        {
            if (WindowsAuthController.AllowAllOrigins)
            {
                return true;
            }
            Uri referrer;
            var header = WebOperationContext.Current.IncomingRequest.Headers["Referer"];
            // A missing, empty or relative Referer makes the check fail, unless AllowAllOrigins
            // was already set.
            if (string.IsNullOrEmpty(header) || !Uri.TryCreate(header, UriKind.Absolute, out referrer))
            {
                return false;
            }
            var host = referrer.Host;
            // Empty domain settings are skipped for the same reason as in GetOneTimePass:
            // EndsWith("") always matches.
            return (!string.IsNullOrEmpty(WindowsAuthController.PodDomain) &&
                    host.EndsWith(WindowsAuthController.PodDomain, StringComparison.OrdinalIgnoreCase)) ||
                   (!string.IsNullOrEmpty(WindowsAuthController.TenantUrlDomain) &&
                    host.EndsWith(WindowsAuthController.TenantUrlDomain, StringComparison.OrdinalIgnoreCase));
        }

        private static NameValueCollection GetQueryParams()
        {
            // Query values come from the HTTP request property because the contract methods
            // declare no parameters. ParseQueryString decodes the values, and a missing key reads
            // as null.
            var pToken = OperationContext.Current.IncomingMessageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
            return HttpUtility.ParseQueryString(pToken.QueryString);
        }

        /// <summary>
        /// Serialises the incoming message to a string without an XML declaration and then unwraps
        /// raw binary bodies. WriteMessage consumes the request message, so this can be called only
        /// once per request.
        /// </summary>
        private string LoadXmlPayloadString()
        {
            var messageString = string.Empty;
            var xws = new XmlWriterSettings { Encoding = Encoding.UTF8, OmitXmlDeclaration = true };
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb, xws))
            {
                OperationContext.Current.RequestContext.RequestMessage.WriteMessage(writer);
                writer.Flush();
            }
            messageString = sb.ToString();
            return DecodePayloadString(messageString);
        }

        private string LoadPayloadString()
        {
            var messageString = OperationContext.Current.RequestContext.RequestMessage.ToString();
            return DecodePayloadString(messageString);
        }

        /// <summary>
        /// A raw-format body serialises as &lt;Binary&gt;base64&lt;/Binary&gt;. This strips the
        /// element tags and decodes the base64 as UTF-8, so "&lt;Binary&gt;aGk=&lt;/Binary&gt;"
        /// becomes "hi". Anything else is returned unchanged.
        /// </summary>
        private string DecodePayloadString(string message)
        {
            if (message.StartsWith("<Binary>"))
            {
                message = message.Substring(message.IndexOf(">") + 1);
                // Cuts at the first "</" after the opening tag. If there is none, IndexOf returns
                // -1 and Substring throws.
                message = message.Substring(0, message.IndexOf("</"));
                var bytes = Convert.FromBase64String(message);
                message = Encoding.UTF8.GetString(bytes);
            }
            return message;
        }
    }
}
