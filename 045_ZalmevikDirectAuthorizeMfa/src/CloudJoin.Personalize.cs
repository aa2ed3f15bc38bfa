using System;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using Newtonsoft.Json;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mdm;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public partial class CloudJoin
    {
        /// <summary>
        /// Personalizes the enrolled device for a user: the signed-in user (IWA) tells the tenant
        /// that the device (its registered id) is now theirs, and the user's SID is kept as the
        /// endpoint's personal SID. userSid null means the signed-in user. Failures throw.
        /// </summary>
        public void PersonalizeEndpoint(string userSid, string deviceId)
        {
            Uri tenant = CalculateTenant();
            if (tenant == null)
            {
                throw new ZalmevikException("No cloud tenant is configured for this computer.");
            }

            HttpClientFactory factory = GetHttpClientFactory().AuthenticateIwa().UseConfiguredProxy();
            using (HttpClient client = factory.Create())
            {
                var request = new PreWinPersonalizeRequest
                {
                    DeviceId = deviceId,
                    OSVersion = Environment.OSVersion.VersionString
                };
                string url = string.Format("https://{0}/Mobile/PreWinPersonalize", factory.Result.ConnectedTenantUri.DnsSafeHost);
                Log.Verbose("Sending personalize request {0} to {1}", request, url);
                using (var response = client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
                {
                    response.EnsureSuccessStatusCode();
                }
            }

            if (userSid == null)
            {
                using (WindowsIdentity user = WindowsIdentity.GetCurrent())
                {
                    userSid = user.User.Value;
                }
            }
            AgentSettings.EndpointPersonalSid = userSid;
        }
    }
}
