using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Saas.Common;
using Xunit;
using Zalmevik.Dravonex.Rpc;

namespace Security.Tests.Cloud
{
    /// <summary>
    /// The cloud pushes the SaaS federation settings to the connector (ICloudToProxy.SetConfig
    /// through the RPC registrar), which restarts its federation server on the pushed HTTPS port.
    /// Under Mono the restart itself stops in FedServerHost.Start (MetadataExporter.PolicyVersion is
    /// missing from Mono's System.ServiceModel), so the push's own rules are tested here.
    /// </summary>
    public class SaasTests
    {
        [Fact]
        public void OnlyTheCloudPushesSettingsAndABadPortIsReportedBack()
        {
            var settings = new Dictionary<string, string>
            {
                { "HttpsPort", "port" + Guid.NewGuid().ToString("N") }, { "Version", "7" }, { "ThumbPrints", "AB12" }
            };

            var refused = ConnectorRpcTests.Call(TypeSystem.GetTypeName(typeof(ICloudToProxy)), "SetConfig", c => c.Username = "EXAMPLE\\admin", settings);
            Assert.Contains("RpcClientCredentialValidationException", refused["Exception"].ToString());

            var badPort = ConnectorRpcTests.Call(TypeSystem.GetTypeName(typeof(ICloudToProxy)), "SetConfig", ConnectorRpcTests.FromCloud(), settings);
            Assert.Equal(JTokenType.Object, badPort["Exception"].Type);
            Assert.Contains("FormatException", badPort["Exception"].ToString());
        }

        [Fact]
        public void APushThatDropsASettingIsAppliedAsAChange()
        {
            var settings = new Dictionary<string, string>
            {
                { "HttpsPort", "port" + Guid.NewGuid().ToString("N") }, { "Version", "7" }, { "ThumbPrints", "AB12" }
            };
            var first = ConnectorRpcTests.Call(TypeSystem.GetTypeName(typeof(ICloudToProxy)), "SetConfig", ConnectorRpcTests.FromCloud(), settings);
            Assert.Contains("FormatException", first["Exception"].ToString());

            // Without ThumbPrints the settings differ, so the server is restarted and the bad port
            // is reported again.
            settings.Remove("ThumbPrints");
            var second = ConnectorRpcTests.Call(TypeSystem.GetTypeName(typeof(ICloudToProxy)), "SetConfig", ConnectorRpcTests.FromCloud(), settings);
            Assert.Contains("FormatException", second["Exception"].ToString());
        }

        // Saas.Common's cookie text: a name that ends another cookie's name, and a base64 value.
        [Fact]
        public void CookieValuesAreReadWhole()
        {
            var cookies = new Zalmevik.Saas.Common.HttpClientCookies { RawHttpCookiesFromLastRequest = "sessionid=abc; id=42" };
            Assert.Equal("42", cookies["id", null]);
            var converted = Zalmevik.Saas.Common.HttpClientCookies.ConvertToHttpCookies(new System.Net.Cookie("t", "v=YQ=="));
            Assert.Equal("YQ==", converted.Values["v"]);
        }
    }
}
