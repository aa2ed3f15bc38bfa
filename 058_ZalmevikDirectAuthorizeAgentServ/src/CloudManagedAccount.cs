/*
 * Calls a tenant's cloud REST endpoints on behalf of one Windows user to list vaulted accounts,
 * check out a password and check it back in. The first call to GetClient builds a single
 * HttpClient while impersonating the user. That same call records the tenant host that
 * GetRequestUri puts into every request, so each public method calls GetClient before building a
 * URI. Account lists are cached behind a lock, with a stopwatch tracking their age, and
 * GetDashAAccounts serves the cache while it is younger than the configured limit. Failures reach
 * callers as ZalmevikException with resource messages, except during check-in, whose request
 * failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Security.Principal;
using Zalmevik.DirectAuthorize.Agent.Service.Properties;
using Zalmevik.Garratia;
using Newtonsoft.Json;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Mdm;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using System.Threading.Tasks;
using System.Diagnostics;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Owns a cloned identity and the HttpClient; Dispose releases both and clears the references.
    /// </summary>
    class CloudManagedAccount : IDisposable
    {
        // Endpoint for cloud services
        private const string GET_DASHA_ACCOUNTS = "DashAccount/GetMyDashAAccountsWithCheckout";
        private const string CHECKOUT_PASSWORD = "ServerManage/CheckoutPassword";
        private const string CHECKIN_PASSWORD = "ServerManage/CheckinPassword";

        /// <summary>
        /// A clone owned by this object, so disposing the identity passed to the constructor does
        /// not affect it.
        /// </summary>
        private WindowsIdentity m_user;
        private HttpClient m_client;
        /// <summary>
        /// Stays null until GetClient succeeds, so Tenant returns null before the first request.
        /// </summary>
        private string m_tenant;

        // cached dash A accounts.
        private List<VaultedAccount> m_cachedAccounts;
        /// <summary>
        /// Tracks the age of m_cachedAccounts. It is restarted when the cache is filled and stopped
        /// when the cache is cleared, and a stopped watch counts as no cache.
        /// </summary>
        private Stopwatch m_ageStopwatch = new Stopwatch();
        private object m_lockObj = new object();
        private bool m_disposed = false;

        public CloudManagedAccount(WindowsIdentity user)
        {
            // A null user throws NullReferenceException here.
            m_user = (WindowsIdentity)user.Clone();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_user != null)
                    {
                        m_user.Dispose();
                        m_user = null;
                    }
                    if (m_client != null)
                    {
                        m_client.Dispose();
                        m_client = null;
                    }
                }
            }

            m_disposed = true;
        }

        /// <summary>
        /// The Tenant of current session.
        /// </summary>
        public string Tenant
        {
            get { return m_tenant; }
        }

        /// <summary>
        /// Creates the client only on the first call and returns the same instance afterwards. The
        /// factory chain runs inside the impersonation scope, so authentication happens as m_user
        /// rather than as the service account.
        /// </summary>
        private HttpClient GetClient()
        {
            if (m_client == null)
            {
                Log.Verbose("Creating http client for user {0}", m_user.Name);

                try
                {
                    using (m_user.Impersonate())
                    {
                        var httpClient = new HttpClientFactory().UseConfiguredProxy().AuthenticateIwa();
                        m_client = httpClient.Create();
                        m_tenant = httpClient.Result.ConnectedTenantUri.DnsSafeHost;
                        Log.Verbose("Created http client (tenant: {0})", m_tenant);
                    }
                }
                catch (TaskCanceledException cex)
                {
                    Log.Error("Failed to authenticate through Zalmevik Identity Platform due to timeout. Error: {0}", cex.Message);
                    throw new ZalmevikException(Resources.ErrorConnectCloudTimeout);
                }
                catch (HttpClientFactory.GetOtpException ex)
                {
                    Log.Error("Failed to authenticate through Zalmevik Identity Platform. Error: {0}", ex.Message);
                    // Connector-lookup failures get their own message; any other GetOtpException
                    // falls back to the IWA message.
                    if (ex is HttpClientFactory.RetrieveConnectorException || ex is HttpClientFactory.ConnectorNotFoundException)
                    {
                        throw new ZalmevikException(Resources.ErrorConnectorNotFound);
                    }

                    throw new ZalmevikException(Resources.ErrorConnectCloudIwa);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to authenticate through Zalmevik Identity Platform. Error: {0}\nInnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "<none>");
                    throw new ZalmevikException(Resources.ErrorConnectCloudIwa);
                }
            }

            return m_client;
        }

        private string GetRequestUri(string endpoint)
        {
            // Joins https, the tenant host recorded by GetClient and the endpoint path with
            // slashes, so GetClient must already have run.
            return SafeFormat.Format("https://{0}/{1}", m_tenant, endpoint);
        }

        private StringContent GetContent(object request)
        {
            return new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
        }

        private void SetCachedAccounts(List<VaultedAccount> accounts)
        {
            lock (m_lockObj)
            {
                // Copies into a new list, so later changes to the caller's list do not alter the
                // cache.
                m_cachedAccounts = new List<VaultedAccount>();
                m_cachedAccounts.AddRange(accounts);
                m_ageStopwatch.Restart();
            }
        }

        private List<VaultedAccount> GetCachedAccounts()
        {
            lock (m_lockObj)
            {
                // A hit needs all three: a cached list, a running stopwatch (ClearCachedAccounts
                // stops it) and an age below AgentSettings.RunWithAlternateAccountCacheAge.
                if (m_cachedAccounts != null && m_ageStopwatch.IsRunning && m_ageStopwatch.Elapsed < AgentSettings.RunWithAlternateAccountCacheAge)
                {
                    // Hands out a copy, so callers cannot change the cached list.
                    return new List<VaultedAccount>(m_cachedAccounts);
                }
            }
            // Null signals a cache miss to GetDashAAccounts.
            return null;
        }

        public void ClearCachedAccounts()
        {
            Log.Verbose("Clear the dash A accounts cache");
            lock (m_lockObj)
            {
                m_cachedAccounts = null;
                m_ageStopwatch.Stop();
            }
        }

        /// <summary>
        /// Get a list of dash A accounts for current user.
        /// </summary>
        /// <returns> A list of vaulted accounts.</returns>
        /// <exception cref="ZalmevikException">Thrown when get the response is failed, or http
        /// exception.</exception>
        public List<VaultedAccount> GetDashAAccounts()
        {
            Log.Verbose("Get dash A accounts for current user");
            var accounts = GetCachedAccounts();
            if (accounts != null)
            {
                Log.Verbose("Use the cached dash A accounts for current user");
                return accounts;
            }

            // Called outside the try, so its ZalmevikException reaches the caller unwrapped.
            var client = GetClient();
            try
            {
                // The name filter comes from agent settings and is sent to the server, so
                // filtering happens remotely.
                var request = new GetMyDashAAccountsWithCheckoutRequest { AccountFilter = AgentSettings.RunWithAltAccNameStartFilter };
                using (var response = client.PostAsync(GetRequestUri(GET_DASHA_ACCOUNTS), GetContent(request)).GetAwaiter().GetResult())
                {
                    WebProblemException.CheckResponseMessage(response);
                    var responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    var responseObject = JsonConvert.DeserializeObject<GetMyDashAAccountsWithCheckoutResponse>(responseString);
                    if (responseObject.Success && responseObject.Result != null)
                    {
                        accounts = new List<VaultedAccount>();
                        foreach (var result in responseObject.Result)
                        {
                            var account = new VaultedAccount
                            {
                                ID = result.AccountID,
                                DomainName = result.DomainName,
                                UserName = !string.IsNullOrEmpty(result.Name) ? result.Name : (!string.IsNullOrEmpty(result.SamAccountName) ? result.SamAccountName : result.UserPrincipalName)
                            };

                            // Drops any entry where all three name fields are empty.
                            if (!string.IsNullOrEmpty(account.UserName))
                            {
                                accounts.Add(account);
                            }
                        }

                        // The cache is refreshed only on a successful response, and an empty
                        // result list is cached as well.
                        SetCachedAccounts(accounts);
                    }
                    else
                    {
                        Log.Error("Failed to retrieve the cloud vaulted accounts for user {0}. {1}", m_user.Name, responseObject.Message);
                        throw new ZalmevikException(SafeFormat.Format(Resources.ErrorGetCloudManagedAccounts, responseObject.Message ?? string.Empty));
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                Log.Error("Failed to retrieve the cloud vaulted accounts for user {0}. {1}", m_user.Name, ex.Message);
                throw new ZalmevikException(Resources.ErrorConnectorNotFound);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to retrieve the cloud vaulted accounts for user {0}. {1}", m_user.Name, ex.Message);
                throw new ZalmevikException(SafeFormat.Format(Resources.ErrorGetCloudManagedAccounts, ex.Message));
            }

            // The returned list is the same one passed to SetCachedAccounts, which copied it, so
            // the caller may modify it.
            return accounts;
        }

        /// <summary>
        /// Returns the checked-out password and, through coid, the checkout id that CheckinPassword
        /// takes. Any failure is thrown as a ZalmevikException carrying ErrorCheckoutPassword.
        /// </summary>
        public SecureString CheckoutPassword(string id, out string coid)
        {
            Log.Verbose("Checkout password for account id {0}", id);

            SecureString password = null;
            // coid stays empty unless the server reports success.
            coid = string.Empty;

            // As in GetDashAAccounts, GetClient is called outside the try, so its connection
            // errors keep their own resource message.
            var client = GetClient();
            try
            {
                var request = new CheckoutPasswordRequest { ID = id };
                using (var response = client.PostAsync(GetRequestUri(CHECKOUT_PASSWORD), GetContent(request)).GetAwaiter().GetResult())
                {
                    WebProblemException.CheckResponseMessage(response);
                    var responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    var responseObject = JsonConvert.DeserializeObject<CheckoutPasswordResponse>(responseString);
                    if (responseObject.Success && responseObject.Result != null)
                    {
                        coid = responseObject.Result.COID;
                        password = new SecureString();
                        string stringValue = responseObject.Result.Password;
                        // The plain password is copied one character at a time into a SecureString
                        // for the caller.
                        foreach (char character in stringValue)
                        {
                            password.AppendChar(character);
                        }
                    }
                    else
                    {
                        Log.Error("Failed to checkout password (id: {0}). {1}", id, responseObject.Message);
                        throw new ZalmevikException(responseObject.Message ?? string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to checkout password (id: {0}). {1}", id, ex.Message);
                throw new ZalmevikException(SafeFormat.Format(Resources.ErrorCheckoutPassword, ex.Message));
            }

            return password;
        }

        /// <summary>
        /// Best effort: a failed request or a server-reported failure is only logged. GetClient is
        /// called before the try, though, so a connection failure still throws.
        /// </summary>
        public void CheckinPassword(string coid)
        {
            Log.Verbose("Checkin password with coid {0}", coid);

            var client = GetClient();
            try
            {
                var request = new CheckinPasswordRequest { ID = coid };
                using (var response = client.PostAsync(GetRequestUri(CHECKIN_PASSWORD), GetContent(request)).GetAwaiter().GetResult())
                {
                    WebProblemException.CheckResponseMessage(response);
                    var responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    var responseObject = JsonConvert.DeserializeObject<CheckinPasswordResponse>(responseString);
                    if (responseObject.Success)
                    {
                        Log.Verbose("CheckinPassword succeeded");
                    }
                    else
                    {
                        Log.Warning("CheckinPassword failed (coid: {0})", coid);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to checkin password (coid: {0}). {1}", coid, ex.Message);
            }
        }
    }
}
