/*
 * Wraps HttpWebRequest so that every request from one instance carries the same cookies, user
 * agent, keep-alive flag, no-cache header, timeout, credentials, extra headers and optional client
 * certificate. All verbs start in GetRequest, which copies these settings onto a new request. The
 * body-carrying verbs then go through Upload, which sets method and content type, attaches the
 * certificate, runs the caller's callback and the virtual hooks, writes the body and returns the
 * response. The static GetPostResponse and GetJsonResponse read a response body as bytes or as
 * UTF-8 text. Settings are read only when a request is created, so a change affects later requests
 * only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.Dravonex.Core
{
    public class HttpClient
    {
      /// <summary>
      /// When true, GetRequest attaches m_cookies to each request, so cookies set by one response
      /// are sent again on later requests from this instance.
      /// </summary>
      private bool m_reuseCookies = true;
      public bool ReuseCookies
      {
        get
        {
          return m_reuseCookies;
        }
        set { m_reuseCookies = value; }
      }

      /// <summary>
      /// One container shared by every request of this instance while cookie reuse is on; assigning
      /// a new one through Cookies affects only requests created afterwards.
      /// </summary>
      private CookieContainer m_cookies = new CookieContainer();
      public CookieContainer Cookies
      {
        get
        {
          return m_cookies;
        }
        set { m_cookies = value; }
      }

      private string m_userAgent = "Zalmevik Cloud Service";
      public string UserAgent
      {
        get { return m_userAgent; }
        set { m_userAgent = value; }
      }

      private bool m_keepAlive = true;
      public bool KeepAlive
      {
        get { return m_keepAlive; }
        set { m_keepAlive = value; }
      }

      private bool m_noCache = true;
      public bool NoCache
      {
        get { return m_noCache; }
        set { m_noCache = value; }
      }

      /// <summary>
      /// Kept in milliseconds because HttpWebRequest.Timeout takes an int; 240000 ms is four
      /// minutes.
      /// </summary>
      private int m_timeout = 240000;
      public TimeSpan Timeout
      {
        get { return TimeSpan.FromMilliseconds(m_timeout); }
        // Fractions of a millisecond are dropped by the cast, e.g. 1.5 ms is stored as 1.
        set { m_timeout = (int)value.TotalMilliseconds; }
      }

      public ICredentials Credentials { get; set; }
      public X509Certificate2 ClientCertificate { get; set; }

      /// <summary>
      /// Applied to every request by GetRequest; Headers.Set replaces an existing header of the
      /// same name rather than adding a second one.
      /// </summary>
      public Dictionary<string, string> AdditionalHeaders = new Dictionary<string, string>();

      public HttpClient()
      {
        this.ClientCertificate = null;
      }

      public HttpClient(X509Certificate2 clientCert)
      {
        this.ClientCertificate = clientCert;
      }

      /// <summary>
      /// User a virtual function to allow implement classes to manipulate data before sending the request
      /// </summary>
      /// <param name="request"></param>    
      public virtual void BeforeGetRequestStream(HttpWebRequest request)
      {
      }

      /// <summary>
      /// User a virtual function to allow implement classes to manipulate data before reading the response
      /// </summary>
      /// <param name="request"></param>    
      public virtual void BeforeGetResponse(HttpWebRequest request)
      {
      }

      /// <summary>
      /// POST with no data
      /// </summary>
      /// <param name="url"></param>
      /// <returns></returns>
      public HttpWebResponse POST(string url)
      {
        return POST(url, (byte[])null);
      }

      /// <summary>
      /// POST with string data
      /// </summary>
      /// <param name="url"></param>
      /// <param name="content"></param>
      /// <returns></returns>
      public HttpWebResponse POST(string url, string content)
      {
        // Null and empty strings both become a body-less request with Content-Length 0, instead of
        // opening the request stream to write nothing.
        if (!string.IsNullOrEmpty(content))
        {
          byte[] bytes = System.Text.Encoding.UTF8.GetBytes(content);
          return POST(url, bytes);
        }
        return POST(url, (byte[])null);
      }

      /// <summary>
      /// POST with byte data
      /// </summary>
      /// <param name="url"></param>
      /// <param name="content"></param>
      /// <returns></returns>
      public HttpWebResponse POST(string url, byte[] content)
      {
        // The byte overloads default to the form-urlencoded content type; pass contentType
        // explicitly for JSON or other payloads.
        return POST(url, content, "application/x-www-form-urlencoded");
      }

      public HttpWebResponse POST(string url, byte[] content, string contentType)
      {
        return this.POST(url, content, contentType, null);
      }

      public HttpWebResponse POST(string url, byte[] content, string contentType, Action<HttpWebRequest> beforeRequest)
      {
        return this.Upload("POST", url, content, contentType, beforeRequest);
      }

      /// <summary>
      /// PUT with no data
      /// </summary>
      /// <param name="url"></param>
      /// <returns></returns>
      public HttpWebResponse PUT(string url)
      {
        return PUT(url, (byte[])null);
      }

      /// <summary>
      /// PUT with string data
      /// </summary>
      /// <param name="url"></param>
      /// <param name="content"></param>
      /// <returns></returns>
      public HttpWebResponse PUT(string url, string content)
      {
        if (!string.IsNullOrEmpty(content))
        {
          byte[] bytes = System.Text.Encoding.UTF8.GetBytes(content);
          return PUT(url, bytes);
        }
        return PUT(url, (byte[])null);
      }

      /// <summary>
      /// PUT with byte data
      /// </summary>
      /// <param name="url"></param>
      /// <param name="content"></param>
      /// <returns></returns>
      public HttpWebResponse PUT(string url, byte[] content)
      {
        return PUT(url, content, "application/x-www-form-urlencoded");
      }

      public HttpWebResponse PUT(string url, byte[] content, string contentType)
      {
        return this.Upload("PUT", url, content, contentType, null);
      }

      public HttpWebResponse PUT(string url, byte[] content, string contentType, Action<HttpWebRequest> beforeRequest)
      {
        return this.Upload("PUT", url, content, contentType, beforeRequest);
      }

      public HttpWebResponse PATCH(string url, string content)
      {
        if (!string.IsNullOrEmpty(content))
        {
          byte[] bytes = System.Text.Encoding.UTF8.GetBytes(content);
          return PATCH(url, bytes);
        }
        return PATCH(url, (byte[])null);
      }

      public HttpWebResponse PATCH(string url, byte[] content)
      {
        return PATCH(url, content, "application/x-www-form-urlencoded");
      }


      public HttpWebResponse PATCH(string url, byte[] content, string contentType)
      {
        return this.PATCH(url, content, contentType, null);
      }

      public HttpWebResponse PATCH(string url, byte[] content, string contentType, Action<HttpWebRequest> beforeRequest)
      {
        return this.Upload("PATCH", url, content, contentType, beforeRequest);
      }

      /// <summary>
      /// Shared send path for POST, PUT, PATCH and the DELETE overloads that carry a body; the
      /// order of steps is fixed so that every header change happens before the body is written.
      /// </summary>
      private HttpWebResponse Upload(string httpMethod, string url, byte[] content, string contentType, Action<HttpWebRequest> beforeRequest)
      {
        Contract.IsNotNullOrWhitespace(httpMethod, "httpMethod");
        // The check is case-sensitive, so "post" throws ArgumentException even though it names a
        // valid verb.
        if (httpMethod != "POST" && httpMethod != "PUT" && httpMethod != "PATCH" && httpMethod != "DELETE")
        {
          throw new ArgumentException(string.Format("httpMethod {0} is not supported. Supported values are POST, PUT, PATCH, DELETE.", httpMethod));
        }
        HttpWebRequest request = this.GetRequest(url);
        request.Method = httpMethod;
        request.ContentType = contentType;

        // if a certificate exists, add it as a client certificate
        if (ClientCertificate != null)
        {
          request.ClientCertificates.Add(ClientCertificate);
        }

        // With a body, ContentLength is set before the callbacks so they can read it; both hooks
        // must run before GetRequestStream because HttpWebRequest no longer accepts header changes
        // once the request stream is open.
        if (content != null)
        {
          request.ContentLength = content.Length;
          if (beforeRequest != null)
          {
            beforeRequest(request);
          }
          // This hook runs only when there is a body; body-less requests go straight to
          // BeforeGetResponse.
          this.BeforeGetRequestStream(request);
          using (Stream stream = request.GetRequestStream())
          {
            stream.Write(content, 0, content.Length);
            stream.Flush();
          }
        }
        else
        {
          if (beforeRequest != null)
          {
            beforeRequest(request);
          }
          // Without a body, the callback runs first and Content-Length is then forced to 0,
          // overriding any value the callback set.
          request.ContentLength = 0L;
        }
        this.BeforeGetResponse(request);
        // The caller owns the returned response and must dispose it to release the connection.
        return (HttpWebResponse)request.GetResponse();
      }

      /// <summary>
      /// GET Request
      /// </summary>
      /// <param name="url"></param>
      /// <returns></returns>
      public HttpWebResponse GET(string url)
      {
        return this.GET(url, null);
      }

      /// <summary>
      /// Sends no body and never calls BeforeGetRequestStream; the caller's callback runs before
      /// the BeforeGetResponse hook.
      /// </summary>
      public HttpWebResponse GET(string url, Action<HttpWebRequest> beforeRequest)
      {
        HttpWebRequest request = this.GetRequest(url);
        request.Method = "GET";

        // if a certificate exists, add it as a client certificate
        if (ClientCertificate != null)
        {
          request.ClientCertificates.Add(ClientCertificate);
        }

        if (beforeRequest != null)
        {
          beforeRequest(request);
        }
        BeforeGetResponse(request);

        return (HttpWebResponse)request.GetResponse();
      }

      /// <summary>
      /// DELETE Request
      /// </summary>
      /// <param name="url"></param>
      /// <returns></returns>
      public HttpWebResponse DELETE(string url)
      {
        // This overload takes no callback and sends no body; the overloads with content go through
        // Upload instead.
        HttpWebRequest request = this.GetRequest(url);
        request.Method = "DELETE";

        // if a certificate exists, add it as a client certificate
        if (ClientCertificate != null)
        {
          request.ClientCertificates.Add(ClientCertificate);
        }

        this.BeforeGetResponse(request);

        return (HttpWebResponse)request.GetResponse();
      }

      public HttpWebResponse DELETE(string url, byte[] content, string contentType)
      {
        return DELETE(url, content, contentType, null);
      }

      public HttpWebResponse DELETE(string url, byte[] content, string contentType, Action<HttpWebRequest> beforeRequest)
      {
        return this.Upload("DELETE", url, content, contentType, beforeRequest);
      }

      /// <summary>
      /// Convenience method to return the jSON response from a server
      /// </summary>
      /// <param name="response"></param>
      /// <returns></returns>
      public static string GetJsonResponse(HttpWebResponse response)
      {
        // Null comes back both for a null response and for a response with Content-Length 0, since
        // GetPostResponse leaves its buffer null in that case.
        byte[] bytes = GetPostResponse(response);
        if (bytes == null)
        {
          return null;
        }
        return System.Text.Encoding.UTF8.GetString(bytes);
      }

      // Convenience method to process everything
      public static byte[] GetPostResponse(HttpWebResponse response)
      {
        if (response == null)
        {
          return null;
        }
        byte[] buffer = null;

        // ContentLength is -1 when the server sent no Content-Length header, so the body is copied
        // in 8 KB chunks until Read returns 0.
        if (response.ContentLength == -1)
        {
          // The server didn't set a content length. We have to keep reading until we either
          // get a null (end of stream) or a Read fails (old HTTP/1.0 servers and perhaps others).
          using (MemoryStream ms = new MemoryStream())
          {
            byte[] temp = new byte[8192];
            using (Stream responseStream = response.GetResponseStream())
            {
              int bytesRead = 0;
              do
              {
                bytesRead = responseStream.Read(temp, 0, temp.Length);
                if (bytesRead != 0)
                {
                  ms.Write(temp, 0, bytesRead);
                }
              } while (bytesRead > 0);
            }
            buffer = ms.ToArray();
          }
        }
        else if (response.ContentLength > 0)
        {
          using (Stream responseStream = response.GetResponseStream())
          using (BinaryReader br = new BinaryReader(responseStream))
          {
            // With a known length the buffer is sized exactly and filled in place; Read may return
            // fewer bytes than requested, so each pass advances the offset, e.g. 10000 bytes
            // arriving as 8192 then 1808.
            buffer = new byte[response.ContentLength];
            long totalRead = 0L;
            while (totalRead < response.ContentLength)
            {
              int read = br.Read(buffer, (int)totalRead, (int)(response.ContentLength - totalRead));
              if (read == 0)
              {
                // A read of 0 before the declared length is reached means the stream ended early;
                // without this throw the loop would never end.
                throw new EndOfStreamException("The response ended before the declared content length was read.");
              }
              totalRead += read;
            }
          }
        }
        // Stays null when ContentLength is 0, because neither branch runs, so callers must handle
        // null for an empty body.
        return buffer;
      }

      private HttpWebRequest GetRequest(string url)
      {
        // WebRequest.Create chooses the request type from the URL scheme, so a non-HTTP scheme
        // such as ftp makes this cast throw InvalidCastException.
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.Credentials = this.Credentials;
        if (this.m_reuseCookies)
        {
          request.CookieContainer = this.m_cookies;
        }
        request.UserAgent = this.m_userAgent;
        request.KeepAlive = this.m_keepAlive;
        if (this.m_noCache)
        {
          request.Headers.Set("Pragma", "no-cache");
        }

        // add additional headers
        foreach (KeyValuePair<string, string> kvp in AdditionalHeaders)
        {
          // Accept is a restricted header on HttpWebRequest and is rejected by Headers.Set, so it
          // has to be assigned through the Accept property.
          if (kvp.Key == "Accept")
          {
            request.Accept = kvp.Value;
          }
          else
          {
            request.Headers.Set(kvp.Key, kvp.Value);
          }
        }

        // Applies to both GetRequestStream and GetResponse calls made on this request.
        request.Timeout = m_timeout;
        return request;
      }
    }
}
