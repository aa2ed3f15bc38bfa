/*
 * Holds the state of one HTTP exchange for derived clients: the last response body, status and
 * headers, plus a cookie jar kept across requests. The helpers here only read state that derived
 * classes supply: they must assign Headers and Cookies and, after each response, call
 * SetProtectedMembers and StoreCookiesInCookieJar. HTML lookups pass the stored body to
 * BasicClientUtilities, and the Verify methods report through the inherited Assert calls.
 * GetCookiesHeaderFromCookieJar turns the jar back into a Cookie header for a later request to a
 * matching host.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace Zalmevik.Saas.Common
{
    public abstract class HttpClientBase : HttpClientAssertion
    {
        /// <summary>
        /// Cookies parsed from Set-Cookie response headers and kept across requests; ResetCookieJar
        /// replaces this collection rather than clearing it.
        /// </summary>
        private System.Net.CookieCollection m_CookieJar;
        private bool m_AutoRedirectInCode;

        /// <summary>
        /// Null until a derived class assigns Headers; the indexer, HeaderExists,
        /// VerifyHeaderTextExists and SetProtectedMembers all dereference it.
        /// </summary>
        private HttpClientHeaders m_Headers;
        /// <summary>
        /// Null until a derived class assigns Cookies; CookieExists and both cookie Verify methods
        /// dereference it.
        /// </summary>
        private HttpClientCookies m_Cookies;
        /// <summary>
        /// Starts empty and is replaced by SetProtectedMembers; TextExists and every HTML helper
        /// read it.
        /// </summary>
        private string m_ResponseBody;
        private bool m_FollowRedirects;
        private int m_ResponseTimeout;
        private int m_HttpStatus;
        private string m_HttpStatusDesc;
        private Version m_HttpProtocolVersion;

        public const string ContentTypeFormUrlEncode = "application/x-www-form-urlencoded";

        protected HttpClientBase()
        {
            m_ResponseBody = string.Empty;
            m_HttpStatusDesc = string.Empty;
            // HTTP 1.1 by default; the ProtocolVersion setter can replace it.
            m_HttpProtocolVersion = new Version("1.1");
            m_CookieJar = new System.Net.CookieCollection();
        }

        /// <summary>
        /// Fixed at false, with no setter.
        /// </summary>
        public static bool LoadJavaScripts
        {
            get { return false; }
        }

        public CookieCollection CookieJar
        {
            get { return m_CookieJar; }
        }

        public HttpClientHeaders Headers
        {
            get { return m_Headers; }
            protected set { m_Headers = value; }
        }

        public HttpClientCookies Cookies
        {
            get { return m_Cookies; }
            protected set { m_Cookies = value; }
        }

        public string Body
        {
            get { return m_ResponseBody; }
        }

        public int HttpStatus
        {
            get { return m_HttpStatus; }
        }

        public string HttpStatusDescription
        {
            get { return m_HttpStatusDesc; }
        }

        public string PageTitle
        {
            get { return BasicClientUtilities.GetHtmlPageTitleValue(m_ResponseBody); }
        }

        public string PageId
        {
            get { return BasicClientUtilities.GetHtmlPageId(m_ResponseBody); }
        }

        public bool FollowRedirects
        {
            get { return m_FollowRedirects; }
            set { m_FollowRedirects = value; }
        }

        /// <summary>
        /// Turning this on forces FollowRedirects off; turning it off leaves FollowRedirects as it
        /// was.
        /// </summary>
        public bool AutoRedirectInCode
        {
            get { return m_AutoRedirectInCode; }
            set
            {
                if (value)
                    m_FollowRedirects = false;
                m_AutoRedirectInCode = value;
            }
        }

        public int ResponseTimeout
        {
            get { return m_ResponseTimeout; }
            set { m_ResponseTimeout = value; }
        }

        /// <summary>
        /// The setter parses with System.Version, so a value needs at least major and minor parts:
        /// "1.0" works, while "1" or "abc" make the Version constructor throw.
        /// </summary>
        public string ProtocolVersion
        {
            get
            {
                return m_HttpProtocolVersion.ToString();
            }
            set
            {
                if (string.IsNullOrEmpty(value) == false)
                    m_HttpProtocolVersion = new Version(value);
                else
                    throw new HttpClientException("'ProtocolVersion' CANNOT be NULL or EMPTY!");
            }
        }

        protected Version HttpProtocolVersion
        {
            get { return m_HttpProtocolVersion; }
        }

        /// <summary>
        /// Reads come from the response headers but writes go to the request headers, so a value
        /// just set is not read back here.
        /// </summary>
        public virtual string this[string headerName]
        {
            get { return m_Headers[headerName]; }
            set { m_Headers[headerName] = value; }
        }

        #region -- HTML utilities --

        public string GetInputFieldValue(string fieldName)
        {
            return BasicClientUtilities.GetHtmlInputFieldValue(fieldName, this.m_ResponseBody);
        }

        public string GetFormActionValue(string formName)
        {
            return BasicClientUtilities.GetHtmlFormActionValue(formName, m_ResponseBody);
        }

        public string GetFormMethodValue(string formName)
        {
            return BasicClientUtilities.GetHtmlFormMethodValue(formName, m_ResponseBody);
        }

        public Dictionary<string, string> GetFormInputValues(string formName)
        {
            return BasicClientUtilities.GetHtmlFormInputValues(formName, m_ResponseBody);
        }

        /// <summary>
        /// The text is escaped before matching, so characters such as '.' or '(' match literally:
        /// "a.b" does not match "axb".
        /// </summary>
        public bool TextExists(string text, bool ignoreCase)
        {
            Regex matchSet = null;
            var pattern = System.Text.RegularExpressions.Regex.Escape(text);
            if (ignoreCase)
                matchSet = new Regex(pattern, RegexOptions.IgnoreCase);
            else
                matchSet = new Regex(pattern);
            return matchSet.Match(m_ResponseBody).Success;
        }

        /// <summary>
        /// Returns false when the text is not found in the response body.
        /// </summary>
        public bool VerifyTextExists(string text, bool ignoreCase)
        {
            var found = TextExists(text, ignoreCase);

            // Only an HttpClientException from Assert is turned into false; any other exception
            // propagates to the caller.
            try
            {
                Assert(found, string.Format("'{0}' does not exist in HTTP body.", text));
            }
            catch (HttpClientException)
            {
                return false;
            }

            return true;
        }

        public bool VerifyPageTitle(string pageTitle)
        {
            // Exact, case-sensitive comparison with the title parsed from the current body.
            return (string.Compare(PageTitle, pageTitle, false, CultureInfo.InvariantCulture) == 0);
        }

        public bool VerifyHttpStatus(int status)
        {
            return (m_HttpStatus == status);
        }
        #endregion

        public bool HeaderExists(string name)
        {
            return m_Headers.Exists(name);
        }

        public bool CookieExists(string cookieName, string cookieDomain)
        {
            return m_Cookies.Exists(cookieName, cookieDomain);
        }

        /// <summary>
        /// The old collection is not emptied, so references taken earlier from CookieJar still hold
        /// their cookies.
        /// </summary>
        public void ResetCookieJar()
        {
            if (m_CookieJar != null)
                m_CookieJar = new CookieCollection();
        }

        public bool VerifyHeaderTextExists(string name, string expectedValue, bool ignoreCase)
        {
            // A missing header is reported through Assert before any value comparison is made.
            Assert(m_Headers.Exists(name), string.Format("HTTP header, '{0}', DOES NOT EXIST.", name));
            var actualValue = m_Headers[name];
            // Ordinal comparison, so no culture rules apply; ignoreCase only folds letter case.
            var res = string.Compare(actualValue, expectedValue, (ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
            var message = string.Format("Expected: '{0}={1}' Got: '{2}={3}'.", name, expectedValue, name, actualValue);
            Assert(res == 0, message);
            // Returns true once both Assert calls have completed; failures surface only through
            // Assert.
            return true;
        }

        public bool VerifyCookieExists(string cookieName, string cookieDomain)
        {
            // HttpClientCookies.Exists ignores the domain, so cookieDomain only shapes the
            // message, and the check runs on the raw request cookies, not on the cookie jar.
            var res = CookieExists(cookieName, cookieDomain);
            // With name "sid" and domain "h" the message becomes "sid: Cookie does not exist in
            // domain, h."; a blank domain drops the ", h" part.
            var args = new[] { cookieName, ", " + cookieDomain };
            var message = "{0}: Cookie does not exist in domain{1}.";

            if ((string.IsNullOrEmpty(cookieName) == true) || (cookieName.Trim().Length == 0))
                args[0] = "<cookieName empty>";
            if ((string.IsNullOrEmpty(cookieDomain) == true) || (cookieDomain.Trim().Length == 0))
                args[1] = String.Empty;
            AssertEquals(res, true, String.Format(message, args));
            return true;
        }

        public bool VerifyCookieNotExists(string cookieName, string cookieDomain)
        {
            // Same lookup and message handling as VerifyCookieExists, but asserting that the
            // cookie is absent.
            var res = m_Cookies.Exists(cookieName, cookieDomain);
            var args = new[] { cookieName, ", " + cookieDomain };
            var message = "{0}: Cookie does exist in domain{1}.";

            if ((string.IsNullOrEmpty(cookieName) == true) || (cookieName.Trim().Length == 0))
                args[0] = "<cookieName empty>";
            if ((string.IsNullOrEmpty(cookieDomain) == true) || (cookieDomain.Trim().Length == 0))
                args[1] = String.Empty;
            AssertEquals(res, false, String.Format(message, args));
            return true;
        }

        /// <summary>
        /// Each value goes through the indexer into the request headers by WebHeaderCollection.Add,
        /// so a second call appends the values again instead of replacing them.
        /// </summary>
        public void SetDefaultHeaders()
        {
            var accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, ";
            accept += "application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
            var userAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322; ";
            userAgent += "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; THMDR))";
            this["Version"] = "1.1";
            this["Accept"] = accept;
            this["Accept-Language"] = "en-us";
            // Request bodies default to form URL encoding, the shape EncodePostData produces.
            this["Content-Type"] = ContentTypeFormUrlEncode;
            this["User-Agent"] = userAgent;
        }

        /// <summary>
        /// Parses the response's Set-Cookie header into Cookie objects and adds each to the jar,
        /// giving any cookie without a Domain attribute the response URI host; a null response,
        /// missing headers or an empty Set-Cookie value leave the jar untouched.
        /// </summary>
        protected void StoreCookiesInCookieJar(WebResponse response)
        {
            //Strip cookies from response payload
            if (response != null && response.Headers != null &&
                (false == string.IsNullOrEmpty(response.Headers[HttpResponseHeader.SetCookie])))
            {
                //Cookie header can contain multiple cookies separated by commas
                var cookies = response.Headers[HttpResponseHeader.SetCookie].Split(',');
                // The outer and inner loops share i: after the inner loop joins continuation
                // pieces, i points at the last piece used, and the outer ++i moves on to the next
                // cookie.
                for (var i = 0; i < cookies.Length; ++i)
                {
                    var cookieRegEx = cookies[i];
                    //Enumerate and find if cookie has been split out over separated by commas. Cookie attributes separated by ;
                    for (; i < cookies.Length - 1; ++i)
                    {
                        // A piece starts a new cookie when it has '=' and no ';' before that '='.
                        // For "a=1; expires=Mon, 5 GMT; path=/,b=2" the piece " 5 GMT; path=/" has
                        // ';' before '=' and is joined back onto "a=1; expires=Mon", while "b=2"
                        // starts the next cookie.
                        var cookieIndex = cookies[i + 1];
                        //No = out before ; for split cookie values
                        if ((cookieIndex.Contains("=") && (cookieIndex.IndexOf(';') == -1 || cookieIndex.IndexOf(';') >= cookieIndex.IndexOf('='))))
                            break;
                        cookieRegEx = cookieRegEx + "," + cookieIndex;
                    }
                    var cookieAttributes = cookieRegEx.Split(';');
                    // The value is everything after the first '=', so "t=a=b" gives name "t" and
                    // value "a=b"; a first part with no '=' passes a null value.
                    var cookieValue = cookieAttributes[0].Split('=');
                    string cookieValueString = null;
                    if (1 < cookieValue.Length)
                        cookieValueString = cookieAttributes[0].Substring((cookieAttributes[0].IndexOf('=') + 1));

                    var c = new Cookie(cookieValue[0].Trim(), cookieValueString);
                    //Check for cookie attributes, other than name/value
                    if (cookieAttributes.Length != 1)
                    {
                        // Attributes are split again from the text after the first ';', and each
                        // name is trimmed; a name BuildCookie does not recognise makes it throw
                        // HttpClientException.
                        cookieAttributes = cookieRegEx.Substring((cookieRegEx.IndexOf(';') + 1)).Split(';');
                        foreach (var attribute in cookieAttributes)
                        {
                            if (false == string.IsNullOrEmpty(attribute))
                            {
                                var indexOfEq = attribute.IndexOf('=');
                                String attrib = null;
                                // An attribute without '=' keeps the previous value in
                                // cookieValueString; BuildCookie ignores the value for the
                                // Discard, HttpOnly and Secure flags.
                                if (indexOfEq == -1)
                                {
                                    attrib = attribute;
                                }
                                else
                                {
                                    attrib = attribute.Substring(0, indexOfEq);
                                    cookieValueString = attribute.Substring(indexOfEq + 1);
                                }
                                attrib = attrib.Trim();
                                c = BuildCookie(c, attrib, cookieValueString);
                            }
                        }
                    }
                    //Allocate cookie bucket
                    if (m_CookieJar == null)
                        m_CookieJar = new CookieCollection();
                    //Set domain attribute if empty
                    if (string.IsNullOrEmpty(c.Domain))
                        c.Domain = response.ResponseUri.Host;
                    //Add cookie to bucket. Faux browsing using HttpWebRequest mimics http browser cookie management.
                    m_CookieJar.Add(c);
                }
            }
        }

        /// <summary>
        /// Renders each cookie that is neither Expired nor Discard with GetSetCookieHeader and
        /// joins them with ';', dropping the last separator: two cookies give "a=1; domain=h;b=2;
        /// domain=h". An empty jar gives an empty string.
        /// </summary>
        public string DumpCookieJar()
        {
            var rc = string.Empty;
            if (m_CookieJar != null && m_CookieJar.Count != 0)
            {
                foreach (Cookie c in m_CookieJar)
                {
                    if (!(c.Expired || c.Discard))
                        rc += (HttpClientCookies.GetSetCookieHeader(c) + ";"); 
                }

                if (!string.IsNullOrEmpty(rc))
                    rc = rc.Substring(0, rc.Length - 1);
            }

            return rc;
        }

        /// <summary>
        /// Builds a Cookie request header from live jar cookies whose domain matches the address,
        /// as name=value pairs joined by ';' without spaces, such as "a=1;b=2"; path, port and
        /// Secure are not consulted.
        /// </summary>
        public string GetCookiesHeaderFromCookieJar(string requestAddress)
        {
            var rc = string.Empty;
            if (m_CookieJar != null && m_CookieJar.Count != 0 && false == string.IsNullOrEmpty(requestAddress))
            {
                foreach (Cookie c in m_CookieJar)
                {
                    //Ignore deprecated cookies
                    if (!(c.Expired || c.Discard || !CookieDomainMatches(c.Domain, requestAddress)))
                        rc += (c.Name + "=" + c.Value + ";");  
                }

                if (!string.IsNullOrEmpty(rc))
                    rc = rc.Substring(0, rc.Length - 1);
            }

            return rc;
        }

        private static bool CookieDomainMatches(string cookieDomain, string requestAddress)
        {
            if (string.IsNullOrEmpty(cookieDomain))
                return false;
            var address = requestAddress.Trim();
            string host;
            Uri uri;
            // An address without a scheme can still parse as absolute with an empty host, so an
            // empty host also falls back to the manual cut.
            if (Uri.TryCreate(address, UriKind.Absolute, out uri) && !string.IsNullOrEmpty(uri.Host))
                host = uri.Host;
            else
            {
                var end = address.IndexOfAny(new[] { ':', '/', '?', '#' });
                host = (end == -1) ? address : address.Substring(0, end);
            }
            var domain = cookieDomain.Trim().TrimStart('.');
            // A domain made only of dots or spaces matches nothing.
            if (domain.Length == 0)
                return false;
            return host.Equals(domain, StringComparison.OrdinalIgnoreCase) ||
                   host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stores a finished response's state and mirrors the status and description into Headers,
        /// which must already be assigned.
        /// </summary>
        protected void SetProtectedMembers(string body, int status, string statusDescription, bool redirects, int timeout)
        {
            m_ResponseBody = body;
            m_HttpStatusDesc = statusDescription;
            m_FollowRedirects = redirects;
            m_ResponseTimeout = timeout;
            m_HttpStatus = status;

            m_Headers.StatusHeader = m_HttpStatus;
            m_Headers.StatusDescriptionHeader = m_HttpStatusDesc;
        }

        /// <summary>
        /// Applies one attribute by case-insensitive name and returns the same cookie. Discard,
        /// HttpOnly and Secure ignore the value, Expires or Version values that fail to parse are
        /// skipped, and unknown names throw HttpClientException.
        /// </summary>
        private static System.Net.Cookie BuildCookie(System.Net.Cookie cookie, string name, string value)
        {
            if (string.Compare("Comment", name, StringComparison.InvariantCultureIgnoreCase) == 0)
                cookie.Comment = value;
            else if (string.Compare("CommentUri", name, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                if (!Uri.IsWellFormedUriString(value, UriKind.RelativeOrAbsolute))
                    throw new HttpClientException(name + "=" + value +
                                                  " is not a well formed uri string.");
                cookie.CommentUri = new Uri(value);
            }
            else if (string.Compare("Discard", name, StringComparison.InvariantCultureIgnoreCase) == 0)
                cookie.Discard = true;
            else if (string.Compare("Domain", name, StringComparison.InvariantCultureIgnoreCase) == 0)
                cookie.Domain = value;
            else if (string.Compare("Expires", name, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                DateTime dT = new DateTime();
                if (DateTime.TryParse(value, out dT))
                {
                    cookie.Expires = dT;
                    // Expires is parsed with the current culture, and Expired is fixed at parse
                    // time by comparing with local now.
                    cookie.Expired = (DateTime.Now > cookie.Expires);
                }
            }
            else if (string.Compare("HttpOnly", name, StringComparison.InvariantCultureIgnoreCase) == 0)
                cookie.HttpOnly = true;
            else if (string.Compare("Path", name, StringComparison.InvariantCultureIgnoreCase) == 0)
                cookie.Path = value;
            else if (string.Compare("Port", name, StringComparison.InvariantCultureIgnoreCase) == 0)
                cookie.Port = value;
            else if (string.Compare("Secure", name, StringComparison.InvariantCultureIgnoreCase) == 0)
                cookie.Secure = true;
            else if (string.Compare("Version", name, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                var nVersion = 0;
                if (Int32.TryParse(value, out nVersion))
                    cookie.Version = nVersion;
            }
            else
                throw new HttpClientException("Cookie property " + name + "=" + value +
                                              " is not currently supported.");

            return cookie;
        }
        //Special characters as found as http://msdn.microsoft.com/en-us/library/5bc9zz6c(v=vs.71).aspx
        protected static string EncodePostData(string postData)
        {
            // URL-encodes the text between '?', '=' and '&' and keeps those characters literal, so
            // "a b=c&d" becomes "a+b=c&d"; a null input gives an empty string.
            var sb = new StringBuilder(string.Empty);
            char[] specialChars = {'?', '=', '&'};
            if (null != postData)
            {
                var index = 0;
                while (index < postData.Length)
                {
                    var specialIndex = postData.IndexOfAny(specialChars, index);
                    if (specialIndex == -1)
                    {
                        sb.Append(HttpUtility.UrlEncode(postData.Substring(index, postData.Length - index)));
                        break;
                    }
                    var plainPart = postData.Substring(index, (specialIndex - index));
                    sb.Append(HttpUtility.UrlEncode(plainPart));
                    var specialCharString = postData.Substring(specialIndex, 1);
                    sb.Append(specialCharString);
                    // A trailing separator ends the loop, so "a=" stays "a=".
                    index = (specialIndex + 1);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the trimmed text after the first '?' up to any second '?': "p?x=1?y" gives
        /// "x=1", and an address with no '?' gives an empty string. A null address throws.
        /// </summary>
        public static string GetQueryString(string address)
        {
            string[] strings = { "?" };
            string[] addressParts = address.Split(strings, StringSplitOptions.None); //Handle empty value
            return (addressParts.Length >= 2) ? addressParts[1].Trim() : string.Empty;
        }
    }
}
