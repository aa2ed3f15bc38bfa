using System;
using System.Linq;
using System.Net;
using System.Net.Security;

namespace Zalmevik.Cloud.Tools.ConnectionTest
{
    /// <summary>
    /// Resolves the cloud service host name.
    /// </summary>
    public class DnsCheckRoutine : CheckRoutine
    {
        private readonly Uri m_url;

        public DnsCheckRoutine(Uri url)
        {
            m_url = url;
        }

        public override string Name
        {
            get { return "Resolve the cloud service name " + m_url.Host; }
        }

        protected override void Check()
        {
            Report("dns", "Resolving " + m_url.Host + "...");
            var addresses = Dns.GetHostAddresses(m_url.Host);
            Report("dns", string.Join(", ", addresses.Select(a => a.ToString())));
            ResultState = addresses.Length > 0 ? CheckRoutineResult.Success : CheckRoutineResult.Issues;
            Result = addresses.Length > 0 ? null : "The name resolves to no address.";
        }
    }

    /// <summary>
    /// Tells which proxy the system sends the cloud address through. Skipped when it goes direct.
    /// </summary>
    public class ProxyCheckRoutine : CheckRoutine
    {
        private readonly Uri m_url;

        public ProxyCheckRoutine(Uri url)
        {
            m_url = url;
        }

        public override string Name
        {
            get { return "Check the proxy settings"; }
        }

        protected override void Check()
        {
            var proxy = WebRequest.GetSystemWebProxy();
            if (proxy == null || proxy.IsBypassed(m_url))
            {
                Report("proxy", "No proxy is used for " + m_url);
                ResultState = CheckRoutineResult.Skipped;
                Result = "No proxy is configured.";
                return;
            }

            Report("proxy", "Proxy for " + m_url + ": " + proxy.GetProxy(m_url));
            ResultState = CheckRoutineResult.Success;
        }
    }

    /// <summary>
    /// Sends a request to the cloud service. Any HTTP answer proves the connection; a certificate
    /// the system does not trust is reported as an issue.
    /// </summary>
    public class HttpsCheckRoutine : CheckRoutine
    {
        private readonly Uri m_url;

        public HttpsCheckRoutine(Uri url)
        {
            m_url = url;
        }

        public override string Name
        {
            get { return "Connect to the cloud service " + m_url; }
        }

        protected override void Check()
        {
            Report("http", "Connecting to " + m_url + "...");
            var request = (HttpWebRequest)WebRequest.Create(m_url);
            request.Timeout = 30000;
            SslPolicyErrors sslErrors = SslPolicyErrors.None;
            request.ServerCertificateValidationCallback = (s, cert, chain, errors) =>
            {
                sslErrors = errors;
                return errors == SslPolicyErrors.None;
            };

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)e.Response;
            }
            catch (WebException e)
            {
                Report("http", e.Message, ProgressLevel.Error, e);
                ResultState = CheckRoutineResult.Issues;
                Result = sslErrors != SslPolicyErrors.None ? "The service certificate is not trusted: " + sslErrors : e.Message;
                return;
            }

            using (response)
            {
                Report("http", "HTTP " + (int)response.StatusCode + " " + response.StatusDescription);
            }
            ResultState = CheckRoutineResult.Success;
        }
    }
}
