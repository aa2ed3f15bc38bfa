/*
 * Wraps two header collections: request headers, taken from the given HttpWebRequest or created on
 * first assignment, and response headers installed by SetHeaders. The indexer writes to the
 * request side and reads from the response side. Exists and ToString look only at response
 * headers, and ToString uses the status fields that HttpClientBase.SetProtectedMembers sets.
 */
using System;
using System.Net;
using System.Globalization;
namespace Zalmevik.Saas.Common
{
    public class HttpClientHeaders
    {
        public int StatusHeader { get; internal set; }

        public string StatusDescriptionHeader { get; internal set; }

        /// <summary>
        /// A null request leaves the request headers null and the version at 1.1.
        /// </summary>
        public HttpClientHeaders(System.Net.HttpWebRequest browser)
        {
            m_HttpWebReqHdrs = (null != browser) ? browser.Headers : null;
            m_HttpWebHTTPVer = (null != browser) ? browser.ProtocolVersion.ToString() : "1.1";
            StatusDescriptionHeader = string.Empty;
        }

        private System.Net.WebHeaderCollection m_HttpWebReqHdrs;
        private System.Net.WebHeaderCollection m_HttpWebRespHdrs;
        private string m_HttpWebHTTPVer;

        public WebHeaderCollection HttpWebRequestHeaders
        {
            get { return m_HttpWebReqHdrs; }
        }

        /// <summary>
        /// Reading before SetHeaders returns an empty string; afterwards a missing header gives
        /// WebHeaderCollection's null. The setter ignores an empty name, stores a null value as
        /// empty, and appends to an existing header through Add.
        /// </summary>
        public string this[string headerName]
        {
            get
            {
                var rc = string.Empty;
                if (null != m_HttpWebRespHdrs)
                    rc = m_HttpWebRespHdrs[headerName];
                return rc;
            }
            set
            {
                //Do not allow assignment of null header name, however header value can be empty or null
                if (false == string.IsNullOrEmpty(headerName))
                {
                    var headerValue = (null != value) ? value : string.Empty;
                    if (null == m_HttpWebReqHdrs)
                        m_HttpWebReqHdrs = new WebHeaderCollection();
                    m_HttpWebReqHdrs.Add(headerName, headerValue);
                }
            }
        }

        public void SetHeaders(System.Net.WebHeaderCollection httpWebResponseHeaders)
        {
            m_HttpWebRespHdrs = httpWebResponseHeaders;
        }

        /// <summary>
        /// Compares names case-insensitively under the current culture; returns false before
        /// SetHeaders.
        /// </summary>
        public bool Exists(string headerName)
        {
            if (null != m_HttpWebRespHdrs)
            {
                foreach (var key in m_HttpWebRespHdrs.AllKeys)
                {
                    if (0 == String.Compare(headerName, key, true, CultureInfo.CurrentCulture))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Produces a status line such as HTTP/1.1 200 OK, then one name: value line per response
        /// header, each ending in CRLF; without response headers it returns an empty string.
        /// </summary>
        public override string ToString()
        {
            var responseHeaders = string.Empty;
            if (null != m_HttpWebRespHdrs)
            {
                responseHeaders = string.Format("HTTP/{0} {1} {2}\r\n", m_HttpWebHTTPVer, StatusHeader,
                                                StatusDescriptionHeader);
                foreach (var key in m_HttpWebRespHdrs.AllKeys)
                {
                    responseHeaders += string.Format("{0}: {1}\r\n", key, m_HttpWebRespHdrs[key]);
                }
            }

            return responseHeaders;
        }
    }
}
