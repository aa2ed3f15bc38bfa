using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Zalmevik.Dravonex.Core;

namespace Security.Tests.Dravonex
{
    /// <summary>
    /// 009 HttpClient against an HttpListener on loopback that answers "METHOD body".
    /// </summary>
    public class HttpClientTests : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_baseUrl;

        public HttpClientTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_baseUrl = $"http://127.0.0.1:{port}/";
            m_listener.Prefixes.Add(m_baseUrl);
            m_listener.Start();
            Task.Run(() => Serve());
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_listener.GetContext(); } catch { return; }
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                if (ctx.Request.Url.AbsolutePath == "/missing")
                    ctx.Response.StatusCode = 404;
                byte[] answer = Encoding.UTF8.GetBytes($"{ctx.Request.HttpMethod} {ctx.Request.ContentType} {body}");
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        [Theory]
        [InlineData("POST")]
        [InlineData("PUT")]
        [InlineData("PATCH")]
        public void Upload_SendsBodyWithMethodAndReadsJsonAnswer(string method)
        {
            var client = new HttpClient();
            byte[] body = Encoding.UTF8.GetBytes("{\"a\":1}");
            HttpWebResponse response =
                method == "POST" ? client.POST(m_baseUrl + "api", body, "application/json") :
                method == "PUT" ? client.PUT(m_baseUrl + "api", body, "application/json") :
                client.PATCH(m_baseUrl + "api", body, "application/json");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(method + " application/json {\"a\":1}", HttpClient.GetJsonResponse(response));
        }

        [Fact]
        public void Get_ErrorStatus_Throws()
        {
            var client = new HttpClient();
            Assert.Equal("GET  ", HttpClient.GetJsonResponse(client.GET(m_baseUrl + "api")));

            var ex = Assert.Throws<WebException>(() => client.GET(m_baseUrl + "missing"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ex.Response).StatusCode);
        }
    }
}
