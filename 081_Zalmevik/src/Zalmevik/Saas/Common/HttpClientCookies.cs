/*
 * Tracks request cookies in two places: a raw cookie string, which every lookup searches, and a
 * list of cookies added through the indexer setter, which only RequestRawCookies returns. Lookups
 * by name ignore the domain argument and match the name case-insensitively. Static helpers convert
 * System.Net cookies to System.Web cookies, to request strings and to Set-Cookie text, the last
 * being what HttpClientBase.DumpCookieJar uses.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;

namespace Zalmevik.Saas.Common
{
    public class HttpClientCookies
    {
        private string m_RawHttpCookiesFromLastRequest;
        private ArrayList m_AddedUserCookies;

        public HttpClientCookies()
        {
            m_RawHttpCookiesFromLastRequest = string.Empty;
            m_AddedUserCookies = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Joins the raw string and each added cookie's ToString text with ';', skipping the
        /// separator while the result is still empty. Only a null or empty assignment has an
        /// effect, clearing both stores; any other value is ignored.
        /// </summary>
        public string RequestRawCookies
        {
            get
            {
                var rc = m_RawHttpCookiesFromLastRequest;
                for (var i = 0; i < m_AddedUserCookies.Count; ++i)
                {
                    if (false == string.IsNullOrEmpty(rc))
                        rc += ";";
                    rc += (GenerateCookieString((Cookie) m_AddedUserCookies[i]));
                }
                return rc;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    Clear();
            }
        }

        public string RawHttpCookiesFromLastRequest
        {
            get { return m_RawHttpCookiesFromLastRequest; }
            set { m_RawHttpCookiesFromLastRequest = value; }
        }

        /// <summary>
        /// The getter searches only the raw string and ignores cookieDomain: for raw "a=1; sid=xyz;
        /// path=/" a request for "SID" returns "xyz", and a miss returns an empty string. The
        /// setter instead appends a new cookie with path "/" to the added list, which the getter
        /// never reads; an empty domain throws, and repeated names pile up.
        /// </summary>
        public string this[string cookieName, string cookieDomain]
        {
            get
            {
                var rc = string.Empty;
                if (false == string.IsNullOrEmpty(cookieName) && false == string.IsNullOrEmpty(m_RawHttpCookiesFromLastRequest))
                {
                    Match match = null;
                    // The cookie name is escaped and must start the text or follow a ';' or ',',
                    // and the match is case insensitive. The value is read up to the next ';'.
                    var regEx = new Regex("(?:^|[;,])\\s*" + Regex.Escape(cookieName) + "=([^;]*)", RegexOptions.IgnoreCase);
                    match = regEx.Match(m_RawHttpCookiesFromLastRequest);
                    if (match.Success)
                    {
                        // The value is taken from the captured group after the '='.
                        rc = match.Groups[1].Value;
                    }
                }
                return rc;
            }
            set
            {
                if (false == string.IsNullOrEmpty(cookieName))
                {
                    if (string.IsNullOrEmpty(cookieDomain))
                        throw new ArgumentNullException("cookieDomain");
                    var c = new Cookie(cookieName, value, "/", cookieDomain);
                    m_AddedUserCookies.Add(c);
                }
            }
        }

        public void Clear()
        {
            m_RawHttpCookiesFromLastRequest = string.Empty;
            m_AddedUserCookies.Clear();
        }

        /// <summary>
        /// Uses the same pattern as the indexer getter, so the domain is ignored, and an empty name
        /// or empty raw string gives false.
        /// </summary>
        public bool Exists(string cookieName, string cookieDomain)
        {
            if (false == string.IsNullOrEmpty(cookieName) && false == string.IsNullOrEmpty(m_RawHttpCookiesFromLastRequest))
            {
                var regEx = new Regex("(?:^|[;,])\\s*" + Regex.Escape(cookieName) + "=([^;]*)", RegexOptions.IgnoreCase);
                return regEx.Match(m_RawHttpCookiesFromLastRequest).Success;
            }
            return false;
        }

        /// <summary>
        /// Splits the value on '&amp;' into subkeys: "a=1&amp;b" adds a=1 and an unnamed entry b.
        /// Expires is copied only when set; Comment, Port and Version are not carried over.
        /// </summary>
        public static System.Web.HttpCookie ConvertToHttpCookies(System.Net.Cookie cookie)
        {
            var rc = new System.Web.HttpCookie(cookie.Name);
            var nv = cookie.Value.Split('&');
            foreach (var s in nv)
            {
                var value = s.Split(new[] { '=' }, 2);
                if (value.Length > 1)
                    rc.Values.Add(value[0], value[1]);
                else
                    rc.Values.Add(null, value[0]);
            }

            rc.Domain = cookie.Domain;
            if (DateTime.MinValue != cookie.Expires)
                rc.Expires = cookie.Expires;
            rc.HttpOnly = cookie.HttpOnly;
            rc.Path = cookie.Path;
            rc.Secure = cookie.Secure;

            return rc;
        }

        /// <summary>
        /// A null cookie yields an empty string.
        /// </summary>
        public static string GenerateCookieString(System.Net.Cookie cookie)
        {
            var s = string.Empty;
            if (null != cookie)
                s = string.Format("{0}", cookie.ToString());
            return s;
        }

        /// <summary>
        /// Converts to UTC except within a day of DateTime.MinValue or MaxValue, then prints the
        /// abbreviated day, day-month-year with hyphens, 24-hour time and a literal GMT in the
        /// invariant culture.
        /// </summary>
        public static string FormatHttpCookieDateTime(DateTime dt)
        {
            if ((dt < System.DateTime.MaxValue.AddDays(-1)) && (dt > System.DateTime.MinValue.AddDays(1)))
                dt = dt.ToUniversalTime();
            return
                dt.ToString("ddd, dd-MMM-yyyy HH':'mm':'ss 'GMT'",
                            DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Builds Set-Cookie text with lowercase attribute names: a cookie named a with value 1,
        /// domain h, path / and Secure gives "a=1; domain=h; path=/; secure". Expires is left out
        /// when unset or already expired, and an empty name leaves only the value.
        /// </summary>
        public static string GetSetCookieHeader(System.Net.Cookie cookie)
        {
            StringBuilder sb = new StringBuilder();

            // Name/Value are special, they are not necessarily labeled
            if (!string.IsNullOrEmpty(cookie.Name))
            {
                sb.Append(cookie.Name);
                sb.Append('=');
            }

            if (!string.IsNullOrEmpty(cookie.Value))
            {
                sb.Append(cookie.Value);
            }

            if (!string.IsNullOrEmpty(cookie.Domain))
            {
                sb.Append("; domain=");
                sb.Append(cookie.Domain);
            }

            if (cookie.Expires != DateTime.MinValue && !cookie.Expired) // dont add if Expired
            {
                sb.Append("; expires=");
                sb.Append(FormatHttpCookieDateTime(cookie.Expires));
            }

            if (!string.IsNullOrEmpty(cookie.Path))
            {
                sb.Append("; path=");
                sb.Append(cookie.Path);
            }

            if (cookie.Secure)
            {
                sb.Append("; secure");
            }

            if (cookie.HttpOnly)
            {
                sb.Append("; HttpOnly");
            }

            return sb.ToString();
        }

        public string GetCookieHeaderByName(string cookieName)
        {
            // Expires is the problem child, it can have comma separators. The values are reversed from a 
            // CookieCreate.
            string result = string.Empty;

            // The domain is ignored. The name is found with an ordinal, case-insensitive IndexOf,
            // as Exists matched case insensitively.
            if (false == string.IsNullOrEmpty(cookieName) && Exists(cookieName, string.Empty))
            {

                // Exists has already matched the name, so this IndexOf finds an occurrence and
                // index is not -1.
                var index = m_RawHttpCookiesFromLastRequest.IndexOf(cookieName + "=", StringComparison.OrdinalIgnoreCase);
                var headerStr = m_RawHttpCookiesFromLastRequest.Substring(index);

                // Note, expires date has , separator. Hence cookieRequest header has to handle, etc.
                index = headerStr.IndexOf(",", StringComparison.Ordinal);
                // The result ends at the first comma unless the text before it contains expires=,
                // in which case the piece after that comma is kept too: "sid=1; expires=Wed, 9
                // GMT; path=/,b=2" yields "sid=1; expires=Wed, 9 GMT; path=/", while "sid=1;
                // path=/,b=2" yields "sid=1; path=/".
                if (index > -1)
                {
                    // look for expires date, hence we MIGHT need to skip first encounter ,
                    var beforeResult = headerStr.Substring(0, index);
                    // Expire=Sat, 21-Jun-2008 02:43:30 GMT; path=/; secure
                    var expiresRegEx = new Regex("expires=([^,]+)", RegexOptions.IgnoreCase);
                    var matchSet = expiresRegEx.Match(beforeResult);
                    // Yes, we need to split out on next comma value
                    if (matchSet.Success)
                    {
                        // take a gamble and do not worry if ", Sharepoint" exists at the end.
                        var afterResult = headerStr.Split(',')[1];
                        beforeResult = beforeResult + "," + afterResult;
                    }

                    result = beforeResult;
                }
                else
                {
                    result = headerStr;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns only the raw string; added cookies are left out.
        /// </summary>
        public override string ToString()
        {
            return m_RawHttpCookiesFromLastRequest;
        }
    }
}
